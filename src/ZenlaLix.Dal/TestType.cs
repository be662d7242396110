/*
 * A fixed set of named test kinds, built as a sealed class with a private constructor, so the only
 * instances are the static readonly fields declared here. ToString returns the display name, which
 * is ordinary text with spaces and punctuation, not the field identifier. Equality is not
 * overridden, so two fields are equal only if they are the same object. Several fields share the
 * same name text, for example Continuity and PAT410_Continuity, so comparing Name strings cannot
 * tell them apart while comparing references can.
 */
using System;

namespace ZenlaLix.Dal
{
    /// <summary>
    /// Describes a type of test that can be reported upon.
    /// </summary>
    public sealed class TestType
    {
        /// <summary>
        /// Readonly and set once in the constructor, so an instance's text cannot change after the
        /// static fields are created.
        /// </summary>
        public readonly string Name;

        /// <summary>
        /// With no access modifier the constructor is private, so outside code can only use the
        /// fields below and cannot add new test types.
        /// </summary>
        TestType(string name)
        {
            this.Name = name;
        }

        /// <summary>
        /// String formatting of a TestType yields its display text, for example EarthContinuity
        /// formats as "Earth Continuity".
        /// </summary>
        public override string ToString() => Name;

        /// <summary>
        /// Static readonly fields are created once, when the type is first used, and can never be
        /// reassigned, so each field always refers to the same instance.
        /// </summary>
        public static readonly TestType Insulation = new TestType("Insulation");
        public static readonly TestType Load = new TestType("Load");
        public static readonly TestType Visual = new TestType("Visual");
        public static readonly TestType Polarity = new TestType("Polarity");
        public static readonly TestType Continuity = new TestType("Continuity");
        /// <summary>
        /// The display text contains a space where the field name does not, so matching against
        /// imported or stored text must use Name, not the field name.
        /// </summary>
        public static readonly TestType EarthContinuity = new TestType("Earth Continuity");
        public static readonly TestType Earth = new TestType("Earth");
        public static readonly TestType EarthCurrent = new TestType("Earth Current");
        public static readonly TestType Leakage = new TestType("Leakage");
        public static readonly TestType LeakageVoltage = new TestType("Leakage Voltage");
        public static readonly TestType SubLeakage = new TestType("Sub Leakage");
        public static readonly TestType Operation = new TestType("Operation");
        /// <summary>
        /// This group's names are full questions, including the dash and the trailing question
        /// mark; matching code must use the exact text.
        /// </summary>
        public static readonly TestType VisualEnvironment = new TestType("Visual - Environment OK?");
        public static readonly TestType VisualMainsLead = new TestType("Visual - Mains Lead OK?");
        public static readonly TestType VisualMainsPlug = new TestType("Visual - Mains Plug OK?");
        public static readonly TestType VisualOnOffSwitch = new TestType("Visual - On/Off Switch OK?");
        public static readonly TestType VisualCase = new TestType("Visual - Case OK?");
        public static readonly TestType VisualSuitability = new TestType("Visual - Suitability OK?");
        public static readonly TestType VisualEverythingElse = new TestType("Visual - Everything Else OK?");
        public static readonly TestType VisualSupplySocket = new TestType("Visual - Supply Socket OK?");
        /// <summary>
        /// Flash shares its name text with PAT410_Flash below, so the two are distinct instances
        /// with identical ToString output.
        /// </summary>
        public static readonly TestType Flash = new TestType("Flash");

        // PAT410 values
        public static readonly TestType PAT410_Continuity = new TestType("Continuity");
        /// <summary>
        /// The PAT410_ fields form a separate group whose Name strings often repeat earlier ones:
        /// PAT410_Insulation and Insulation both read "Insulation", and PAT410_Load and Load both
        /// read "Load", yet each pair is two different objects.
        /// </summary>
        public static readonly TestType PAT410_ContinuityCurrent = new TestType("Continuity Current");
        public static readonly TestType PAT410_Bond = new TestType("Bond");
        public static readonly TestType PAT410_BondCurrent = new TestType("Bond Current");
        public static readonly TestType PAT410_Insulation = new TestType("Insulation");
        public static readonly TestType PAT410_InsulationVoltage = new TestType("Insulation Voltage");
        /// <summary>
        /// PAT410_Leakage and PAT410_LeakageVoltage repeat the text of Leakage and LeakageVoltage
        /// above; only the field reference tells them apart.
        /// </summary>
        public static readonly TestType PAT410_Leakage = new TestType("Leakage");
        public static readonly TestType PAT410_LeakageVoltage = new TestType("Leakage Voltage");
        public static readonly TestType PAT410_TouchLeakage = new TestType("Touch Leakage");
        public static readonly TestType PAT410_TouchLeakageVoltage = new TestType("Touch Leakage Voltage");
        public static readonly TestType PAT410_Load = new TestType("Load");
        public static readonly TestType PAT410_Flash = new TestType("Flash");
        public static readonly TestType PAT410_FlashVoltage = new TestType("Flash Voltage");
        public static readonly TestType PAT410_Polarity = new TestType("Polarity");
        /// <summary>
        /// "RCD" here is also the name of the RCD field near the end, so a lookup by name alone
        /// cannot choose between the two.
        /// </summary>
        public static readonly TestType PAT410_RCD = new TestType("RCD");
        /// <summary>
        /// The PAT410 visual names have no dash or question mark, unlike the earlier visual group,
        /// so the same check can carry different text in each group.
        /// </summary>
        public static readonly TestType PAT410_VisualCase = new TestType("Visual Case");
        public static readonly TestType PAT410_VisualPlug = new TestType("Visual Plug");
        public static readonly TestType PAT410_VisualLead = new TestType("Visual Lead");
        public static readonly TestType PAT410_VisualSwitch = new TestType("Visual Switch");
        public static readonly TestType PAT410_VisualSocket = new TestType("Visual Socket");
        public static readonly TestType PAT410_VisualEnvironment = new TestType("Visual Environment");
        public static readonly TestType PAT410_VisualSuitability = new TestType("Visual Suitability");
        public static readonly TestType PAT410_VisualOther = new TestType("Visual Other");
        public static readonly TestType PAT410_VisualCheck = new TestType("Visual Check");
        public static readonly TestType PAT410_VisualContinuedUse = new TestType("Visual Continued Use");

        // PAT320 values
        public static readonly TestType IecLeadPolarity = new TestType("IEC Lead Polarity");
        /// <summary>
        /// These fields continue the group that starts with IecLeadPolarity; some names here are
        /// new, while others repeat names from the PAT410 group further down.
        /// </summary>
        public static readonly TestType TouchCurrent = new TestType("Touch Current");
        public static readonly TestType LoadCurrent = new TestType("Load Current");
        public static readonly TestType PEConductorCurrent = new TestType("PE Conductor Current");
        public static readonly TestType IecLeadContinuity = new TestType("IEC Lead Continuity");
        public static readonly TestType InsulationResistance = new TestType("Insulation Resistance");
        public static readonly TestType InsulationPointToPoint = new TestType("Insulation Point to Point");
        public static readonly TestType InsulationPointToPointVoltage = new TestType("Insulation Point to Point Voltage");
        /// <summary>
        /// These names contain a degree sign, so any file or column storing Name must keep
        /// non-ASCII text intact for a comparison to match.
        /// </summary>
        public static readonly TestType RcdTripTime0Deg = new TestType("RCD Trip Time 0°");
        public static readonly TestType RcdTripTime180Deg = new TestType("RCD Trip Time 180°");

        /// <summary>
        /// RCDTripTimeTypeA and RCDTripTimeTypeB both carry "RCD Trip Time", so their ToString
        /// output is the same and only the field reference distinguishes them.
        /// </summary>
        public static readonly TestType RCDTripTimeTypeA = new TestType("RCD Trip Time");
        public static readonly TestType RCDTripTimeTypeB = new TestType("RCD Trip Time");
        public static readonly TestType RCDTripTimeCurrentPortable = new TestType("RCD Trip Time Current (Portable)");
        public static readonly TestType RCDTripTimeCurrentFixed = new TestType("RCD Trip Time Current (Fixed)");
        public static readonly TestType RcdTripTimeAngleFixed = new TestType("RCD Trip Time Angle (Fixed)");

        public static readonly TestType LiveVoltage = new TestType("Live Voltage");
        public static readonly TestType NeutralVoltage = new TestType("Neutral Voltage");
        public static readonly TestType LineToNeutralVoltage = new TestType("Line To Neutral Voltage");
        public static readonly TestType ClassILeakage = new TestType("Class I Leakage");
        public static readonly TestType ClassIILeakage = new TestType("Class II Leakage");
        public static readonly TestType SubstituteLeakage = new TestType("Substitute Leakage");
        /// <summary>
        /// The name text includes mixed case and a hyphenated suffix, and it must be matched
        /// exactly as written.
        /// </summary>
        public static readonly TestType EarthBond200mAPtPt = new TestType("Earth Bond 200mA Pt-Pt");
        public static readonly TestType EarthBond3Phase = new TestType("Earth Bond 3 Phase");
        public static readonly TestType ThreePhaseLeakage = new TestType("3 Phase Leakage");
        /// <summary>
        /// This third visual group puts the checked item in brackets, a style different from both
        /// earlier visual groups.
        /// </summary>
        public static readonly TestType VisualFlexibleCord = new TestType("Visual (Flexible Cord)");
        public static readonly TestType VisualCoverGuards = new TestType("Visual (Cover/Guards)");
        public static readonly TestType VisualPlugs = new TestType("Visual (Plugs)");
        public static readonly TestType VisualOutletSockets = new TestType("Visual (Outlet Sockets)");
        public static readonly TestType VisualAccessories = new TestType("Visual (Accessories)");
        public static readonly TestType VisualConnectors = new TestType("Visual (Connectors)");
        public static readonly TestType VisualMaxLoadLabel = new TestType("Visual (Max Load label)");
        public static readonly TestType VisualControls = new TestType("Visual (Controls)");
        public static readonly TestType VisualSafetyDevices = new TestType("Visual (Safety Devices)");
        public static readonly TestType VisualVentilation = new TestType("Visual (Ventilation)");
        public static readonly TestType SocketTest = new TestType("Socket Test");
        /// <summary>
        /// ContinuityCurrent and InsulationVoltage repeat the text of PAT410_ContinuityCurrent and
        /// PAT410_InsulationVoltage, so they are distinct instances with equal names.
        /// </summary>
        public static readonly TestType ContinuityCurrent = new TestType("Continuity Current");
        public static readonly TestType InsulationVoltage = new TestType("Insulation Voltage");
        /// <summary>
        /// "Sub Leakage Voltage" extends the name of SubLeakage above; the two are separate
        /// entries.
        /// </summary>
        public static readonly TestType SubLeakageVoltage = new TestType("Sub Leakage Voltage");
        public static readonly TestType Functional = new TestType("Functional");
        public static readonly TestType ClampCurrent = new TestType("Clamp Current");
        /// <summary>
        /// The plus and minus signs in brackets are part of the name, so a name comparison must
        /// keep them.
        /// </summary>
        public static readonly TestType RCDPlus = new TestType("RCD (+)");
        public static readonly TestType RCDMinus = new TestType("RCD (-)");
        public static readonly TestType RCD = new TestType("RCD");
        /// <summary>
        /// TouchLeakage and TouchLeakageVoltage repeat the text of PAT410_TouchLeakage and
        /// PAT410_TouchLeakageVoltage.
        /// </summary>
        public static readonly TestType TouchLeakage = new TestType("Touch Leakage");
        public static readonly TestType TouchLeakageVoltage = new TestType("Touch Leakage Voltage");
        /// <summary>
        /// The field names are shortened but Name holds the full text "Differential Leakage", so
        /// text matching must use that full text.
        /// </summary>
        public static readonly TestType DiffLeakage = new TestType("Differential Leakage");
        public static readonly TestType DiffLeakageVoltage = new TestType("Differential Leakage Voltage");
        public static readonly TestType LoadPower = new TestType("Load Power");
        public static readonly TestType LoadPowerDuration = new TestType("Load Power Duration");
    }
}
