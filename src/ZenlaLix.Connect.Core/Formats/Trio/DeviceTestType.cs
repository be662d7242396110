/*
 * Defines a fixed set of device test types for the Trio format. Each one is a single shared
 * instance that pairs a numeric code with a display name and optional limit text. The constructor
 * is private, so instances exist only in the static fields below. Callers compare them by
 * reference and look them up from a device code through GetByCode. Limits are held as display
 * strings with their units, and any limit a type does not set stays null.
 */
namespace ZenlaLix.Connect.Core.Formats.Trio
{
    using System;

    public sealed class DeviceTestType
    {
        /// <summary>
        /// Display text for this test type, also returned by ToString.
        /// </summary>
        public readonly String Name;

        /// <summary>
        /// Numeric code the device uses for this test type; it matches the GetByCode case that
        /// returns this instance.
        /// </summary>
        public readonly int code;

        /// <summary>
        /// The limit properties have private setters, so only the object initializers on the static
        /// fields fill them. For example, EarthedAppliance gets four values, while Class1_250V gets
        /// none and keeps null in each.
        /// </summary>
        public String LimitEarthContinuity { get; private set; }

        public String EarthContinuityCurrent { get; private set; }

        public String LimitInsulationResistance { get; private set; }

        public String LimitLeakageCurrent { get; private set; }

        public String LimitRcdTripTime { get; private set; }

        /// <summary>
        /// Codes run from 0 to 17 without gaps; a new type needs a matching case in GetByCode, or a
        /// lookup of its code will throw.
        /// </summary>
        public static readonly DeviceTestType EarthedAppliance = new DeviceTestType(0, "Earthed Appliance") { LimitEarthContinuity="1 Ohm", EarthContinuityCurrent="200 mA", LimitInsulationResistance="1 MOhm", LimitLeakageCurrent="5 mA" };
        public static readonly DeviceTestType DoubleInsulated = new DeviceTestType(1, "Double Insulated") { LimitInsulationResistance="1 MOhm", LimitLeakageCurrent="1 mA" };
        public static readonly DeviceTestType Leads = new DeviceTestType(2, "Leads") { LimitInsulationResistance="1 MOhm", LimitEarthContinuity="1 Ohm", EarthContinuityCurrent="200 mA" };
        public static readonly DeviceTestType Class1_250V = new DeviceTestType(3, "Class 1 250V");
        public static readonly DeviceTestType Class2_250V = new DeviceTestType(4, "Class 2 250V");
        public static readonly DeviceTestType Class1_RunTest = new DeviceTestType(5, "Class 1 Run Test") { LimitLeakageCurrent = "5 mA" };
        public static readonly DeviceTestType Class2_RunTest = new DeviceTestType(6, "Class 2 Run Test") { LimitLeakageCurrent = "1 mA" };
        public static readonly DeviceTestType EarthOnlyTest = new DeviceTestType(7, "Earth only test");
        public static readonly DeviceTestType MIMSRunTest = new DeviceTestType(8, "MIMS Run Test");
        public static readonly DeviceTestType EPOD_250V = new DeviceTestType(9, "EPOD 250V");
        public static readonly DeviceTestType _10mAPortableRCD = new DeviceTestType(10, "10mA Portable RCD") { LimitInsulationResistance="1 MOhm", LimitEarthContinuity="1 Ohm", EarthContinuityCurrent="200 mA" };
        /// <summary>
        /// Same settings as the 10mA portable type, except that the earth continuity limit is 10
        /// Ohm instead of 1 Ohm.
        /// </summary>
        public static readonly DeviceTestType _30mAPortableRCD = new DeviceTestType(11, "30mA Portable RCD") { LimitInsulationResistance="1 MOhm", LimitEarthContinuity="10 Ohm", EarthContinuityCurrent="200 mA" };
        /// <summary>
        /// The fixed RCD types set only a trip time limit: 40 ms for 10 mA and 300 ms for 30 mA.
        /// </summary>
        public static readonly DeviceTestType _10mAFixedRCD = new DeviceTestType(12, "10mA Fixed RCD") { LimitRcdTripTime = "40 ms" };
        public static readonly DeviceTestType _30mAFixedRCD = new DeviceTestType(13, "30mA Fixed RCD") { LimitRcdTripTime = "300 ms" };
        public static readonly DeviceTestType PiezoRunTest = new DeviceTestType(14, "PIEZO Run Test");
        public static readonly DeviceTestType _3PinClassIIRun = new DeviceTestType(15, "3 pin Class II Run");
        public static readonly DeviceTestType LongClassIRun = new DeviceTestType(16, "Long Class I Run");
        public static readonly DeviceTestType _3PhaseRunTest = new DeviceTestType(17, "3 Phase run test") { LimitLeakageCurrent = "5 mA" };

        private DeviceTestType(int code, string name)
        {
            this.Name = name;
            this.code = code;
        }

        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Maps a device code to its shared instance, so 12 returns _10mAFixedRCD; any code outside
        /// 0 to 17 throws ArgumentOutOfRangeException.
        /// </summary>
        public static DeviceTestType GetByCode(int code)
        {
            switch (code)
            {
                case 0: return EarthedAppliance;
                case 1: return DoubleInsulated;
                case 2: return Leads;
                case 3: return Class1_250V;
                case 4: return Class2_250V;
                case 5: return Class1_RunTest;
                case 6: return Class2_RunTest;
                case 7: return EarthOnlyTest;
                case 8: return MIMSRunTest;
                case 9: return EPOD_250V;
                case 10: return _10mAPortableRCD;
                case 11: return _30mAPortableRCD;
                case 12: return _10mAFixedRCD;
                case 13: return _30mAFixedRCD;
                case 14: return PiezoRunTest;
                case 15: return _3PinClassIIRun;
                case 16: return LongClassIRun;
                case 17: return _3PhaseRunTest;
            }

            throw new ArgumentOutOfRangeException(nameof(code));
        }
    }
}
