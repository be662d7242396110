/*
 * Turns a pair of ten-character test codes into typed settings for a series of tests (earth bond,
 * insulation, substitute, load and touch leakage, flash) and formats some of them as limit
 * strings. The constructor checks both lengths, then passes each character of the first code to
 * its own private parser, in order. A character of the second code is parsed only when the
 * matching character of the first code is not '0'. Each parser maps one character through a switch
 * to fixed values and throws ArgumentOutOfRangeException on anything else, so a bad character
 * stops construction. Once built, the object is read-only; the GetFriendly methods and the static
 * GetLimit read the parsed properties, and two of them read raw characters of the first code
 * directly.
 */
using System;

namespace ZenlaLix.Connect.Core.Models.Seaward
{
    /// <summary>
    /// Immutable view of one code pair: every setter is private and runs only during construction.
    /// A property whose parser is skipped by the constructor keeps its default value of 0, false or
    /// null.
    /// </summary>
    public class Testcode
    {
        //
        // Seaward Code Standard
        //

        #region public members

        // Master testcode
        public string Testcode1 { get; private set; }

        // Additional options testcode
        public string Testcode2 { get; private set; }

        /// <summary>
        /// Set by the first character of Testcode1: true for 'J', 'K', 'N' and 'O'.
        /// </summary>
        public bool PolarityTest { get; private set; }

        /// <summary>
        /// Set by the first character of Testcode1: true for 'I', 'K', 'M' and 'O'.
        /// </summary>
        public bool VisualInspection { get; private set; }

        /// <summary>
        /// Either 230 ('H' to 'K') or 115 ('L' to 'O'), taken from the first character of
        /// Testcode1.
        /// </summary>
        public int Voltage { get; private set; }

        /// <summary>
        /// True only when character index 1 of Testcode1 is '0'. That same character also decides
        /// whether the earth bond duration and test count are parsed.
        /// </summary>
        public bool EarthBondSkip { get; private set; }

        /// <summary>
        /// 0 when skipped, 1 to 9 for the digits, or 1.5 to 9.5 in steps of one for 'A' to 'I'.
        /// GetFriendlyEarthBondLimit multiplies it by EarthBondMultiplier.
        /// </summary>
        public float EarthBondFaultLimitMilliOhm { get; private set; }

        /// <summary>
        /// One of 1, 10, 100 or 1000, repeating in that order across each group of four codes in
        /// character index 2. It decides the unit used by GetFriendlyEarthBondLimit.
        /// </summary>
        public int EarthBondMultiplier { get; private set; }

        /// <summary>
        /// Its unit comes from EarthBondCurrentUnit: 4, 10 or 25 with "A", 100 with "mA AC", or 200
        /// with "mA".
        /// </summary>
        public int EarthBondCurrent { get; private set; }

        /// <summary>
        /// One of "A", "mA AC" or "mA". Only the 200 current uses "mA".
        /// </summary>
        public string EarthBondCurrentUnit { get; private set; }

        /// <summary>
        /// Empty for the AC codes ('1' to 'H'). For the DC codes it is "+" for 'I' to 'L', "-" for
        /// 'M' to 'P' and "+-" for 'Q' to 'T'.
        /// </summary>
        public string EarthBondCurrentSign { get; private set; }

        /// <summary>
        /// True only for character index 3 of Testcode1 being '0'. In that case InsulationMegaOhm
        /// and InsulationVoltageDC are both 0, and the insulation duration and count are not
        /// parsed.
        /// </summary>
        public bool InsulationSkip { get; private set; }

        /// <summary>
        /// One of 0.5, 1, 2, 4, 7, 10 or 50, or 0 when skipped. GetFriendlyInsulationLimit prints
        /// it followed by "MOhm".
        /// </summary>
        public float InsulationMegaOhm { get; private set; }

        /// <summary>
        /// Either 250 or 500, or 0 when insulation is skipped.
        /// </summary>
        public int InsulationVoltageDC { get; private set; }

        /// <summary>
        /// True when character index 4 of Testcode1 is '0'. That also stops the substitute leakage
        /// duration and count from being parsed out of Testcode2.
        /// </summary>
        public bool SubLeakageSkip { get; private set; }

        /// <summary>
        /// Ranges from 0.25 to 15 for the digits '1' to '9', where '9' gives 1. It is 0 when
        /// skipped.
        /// </summary>
        public float SubLeakageMilliAmp { get; private set; }

        /// <summary>
        /// True only for character index 6 of Testcode1 being '0'. Character index 6 also decides
        /// whether the load leakage duration and count are parsed.
        /// </summary>
        public bool LeakageSkip { get; private set; }

        /// <summary>
        /// Character 'B' stores -1, so GetFriendlyLeakageLimit returns "-1mA" for that code. Every
        /// other accepted value is 0 or positive.
        /// </summary>
        public float LeakageMilliAmp { get; private set; }

        /// <summary>
        /// True when character index 7 of Testcode1 is '0'. In that case the touch leakage duration
        /// and count stay at their defaults.
        /// </summary>
        public bool TouchLeakageSkip { get; private set; }

        public float TouchLeakageMilliAmp { get; private set; }

        /// <summary>
        /// Remains 0 whenever EarthBondSkip is true, because the duration character (index 8) is
        /// then never parsed.
        /// </summary>
        public int EarthBondTestDurationSeconds { get; private set; }

        /// <summary>
        /// Always one of 0, 0.1, 0.2, 0.3 or 0.4, paired with a duration by character index 8.
        /// Nothing in this class adds it to any other value.
        /// </summary>
        public float EarthBondTestDurationAddToEarthBondLimit { get; private set; }

        /// <summary>
        /// Only '1' to '4' set it (2, 5, 10 or 30). The codes '5' to 'C' are accepted but leave it
        /// at 0.
        /// </summary>
        public int InsulationTestDurationSeconds { get; private set; }

        /// <summary>
        /// Set from the letters 'Q' to 'T' in Testcode2 index 0, not from digits. It remains 0 when
        /// substitute leakage is skipped.
        /// </summary>
        public int SubLeakageTestDurationSeconds { get; private set; }

        /// <summary>
        /// Remains 0 both when FlashTestDurationNA is true and when Testcode1 index 5 is '0', since
        /// that character gates the parse.
        /// </summary>
        public int FlashTestDurationSeconds { get; private set; }

        /// <summary>
        /// True only when Testcode2 index 1 is '0' and the parse actually ran. An unparsed field is
        /// also false, so false alone does not mean a duration was given.
        /// </summary>
        public bool FlashTestDurationNA { get; private set; }

        /// <summary>
        /// Limited values go from 2 to 180 seconds. The unlimited code '8' stores 0 here, so check
        /// LeakageLoadTestDurationIsUnlimited before using this value.
        /// </summary>
        public int LeakageLoadTestDurationSeconds { get; private set; }

        public bool LeakageLoadTestDurationIsUnlimited { get; private set; }

        /// <summary>
        /// Uses the same table as the load leakage duration. Code '8' gives unlimited with 0
        /// seconds.
        /// </summary>
        public int TouchLeakageTestDurationSeconds { get; private set; }

        public bool TouchLeakageTestDurationIsUnlimited { get; private set; }

        /// <summary>
        /// Both '0' and '1' give 1. Codes '6' to 'A' step by five from 10 up to 30, and the
        /// unlimited code 'B' stores 0.
        /// </summary>
        public int EarthBondTestsCount { get; private set; }

        public bool EarthBondTestsCountIsUnlimited { get; private set; }

        /// <summary>
        /// Uses the same table as EarthBondTestsCount, read from Testcode2 index 5. It is only
        /// parsed when insulation is not skipped.
        /// </summary>
        public int InsulationTestsCount { get; private set; }

        public bool InsulationTestsCountIsUnlimited { get; private set; }

        /// <summary>
        /// Uses the same table as EarthBondTestsCount, read from Testcode2 index 6.
        /// </summary>
        public int SubstituteLeakageTestsCount { get; private set; }

        public bool SubstituteLeakageTestsCountIsUnlimited { get; private set; }

        /// <summary>
        /// Has no unlimited flag: the parser accepts only '0' to 'A', and 'B' throws.
        /// </summary>
        public int LoadLeakageTestsCount { get; private set; }

        /// <summary>
        /// Its unlimited code is 'U', not 'B' as in the other count tables.
        /// </summary>
        public int TouchLeakageTestsCount { get; private set; }

        public bool TouchLeakageTestsCountIsUnlimited { get; private set; }

        /// <summary>
        /// Get a friendly version of the earth bond limit using the testcode.
        /// </summary>
        /// <returns>A friendly limit value as string.</returns>
        public string GetFriendlyEarthBondLimit()
        {
            // A multiplier below 1000 keeps the product in milliohms. For example, limit code '5'
            // with multiplier code '2' gives 5 × 10 = 50, so the result is "50mOhm". An earth bond
            // that was skipped gives 0 × multiplier, which is "0mOhm".
            if (this.EarthBondMultiplier < 1000)
            {
                return $"{EarthBondFaultLimitMilliOhm * EarthBondMultiplier}mOhm";
            }

            // Only multiplier 1000 gets here. The float product is divided by 1000 and shown in
            // ohms: limit 'A' (1.5) with multiplier code '4' gives 1.5 × 1000 / 1000 = 1.5, so
            // "1.5Ohm". The float is formatted with the current culture.
            return (EarthBondFaultLimitMilliOhm * EarthBondMultiplier / 1000) + "Ohm";
        }

        /// <summary>
        /// Get a friendly version of the leakage limit using the testcode.
        /// </summary>
        /// <returns></returns>
        public string GetFriendlyLeakageLimit()
        {
            // Prints the stored value unchanged with the current culture's number format, so 2.25
            // gives "2.25mA" and a skipped test gives "0mA".
            return $"{LeakageMilliAmp}mA";
        }

        /// <summary>
        /// Get a friendly version of the insulation limit using the testcode.
        /// </summary>
        /// <returns></returns>
        public string GetFriendlyInsulationLimit()
        {
            // A skipped insulation test prints "0MOhm", because the parser sets the value to 0.
            return $"{InsulationMegaOhm}MOhm";
        }

        /// <summary>
        /// Entry i lines up with the i-th character of "01234" in GetFriendlyFlashLimit. Reordering
        /// or adding entries changes which code maps to which limit.
        /// </summary>
        private static readonly double[] FlashLimits = { 0.0, 1.0, 1.5, 2.0, 2.25 };

        /// <summary>
        /// Get a friendly version of the flash limit using the testcode.
        /// </summary>
        /// <returns></returns>
        public string GetFriendlyFlashLimit()
        {
            // Reads the raw character at index 5 of Testcode1, which is not stored in any
            // property. IndexOf turns '0' to '4' into 0 to 4 and returns -1 for any other
            // character. A null or short Testcode1 also gives -1, because the lifted comparison
            // with null is false.
            int i = Testcode1?.Length > 5 ? "01234".IndexOf(Testcode1[5]) : -1;
            // Example: a character '3' gives index 3, so FlashLimits[3] = 2.0, formatted as "2mA".
            // A character '0' gives "0mA". Any other character gives null.
            return i >= 0 ? $"{FlashLimits[i]}mA" : null;
        }

        /// <summary>
        /// Get a friendly version of the substitute leakage limit using the testcode.
        /// </summary>
        /// <returns></returns>
        public string GetFriendlySubstituteLeakageLimit()
        {
            return $"{SubLeakageMilliAmp}mA";
        }

        /// <summary>
        /// Get a friendly version of the RCD trip time limit using the testcode.
        /// </summary>
        /// <returns></returns>
        public string GetFriendlyRcdTripTimeLimit()
        {
            // Reads character index 9 of Testcode1 directly. The constructor sends that character
            // to the insulation duration parser, which accepts '5' to 'C' without storing
            // anything.
            if (Testcode1?.Length > 9)
            {
                // Characters '1' to '4' and any other value fall through to the null result below.
                switch (Testcode1[9])
                {
                    case '5':
                    case '6':
                    case '7':
                    case '8':
                        return "200ms";

                    case '9':
                    case 'A':
                    case 'B':
                    case 'C':
                        return "300ms";
                }
            }

            // Null means there is no RCD trip time limit for this code. GetLimit passes it on
            // unchanged.
            return null;
        }

        #endregion public members

        #region constructors

        /// <summary>
        /// Builds every property from the two codes. If anything throws, no object is produced. A
        /// null argument fails at the first Length access with a NullReferenceException, not the
        /// range exception.
        /// </summary>
        public Testcode(string testcode1, string testcode2)
        {
            // Checks length before any indexing, so every fixed index from 0 to 9 below stays in
            // range. Content is not checked here; the parsers reject unknown characters one by
            // one, and their switches are case-sensitive, so lowercase letters throw.
            if (testcode1.Length != 10)
                throw new ArgumentOutOfRangeException(nameof(testcode1), testcode1, "Testcode length must be 10.");

            if (testcode2.Length != 10)
                throw new ArgumentOutOfRangeException(nameof(testcode2), testcode2, "Testcode length must be 10.");

            // The raw strings are kept because GetFriendlyFlashLimit and
            // GetFriendlyRcdTripTimeLimit read characters from Testcode1 directly.
            Testcode1 = testcode1;
            Testcode2 = testcode2;

            // The gate flags below are computed from the raw characters before any parser runs. A
            // '0' in index 1, 3, 4, 5, 6 or 7 turns off that test's duration parse and, for most
            // tests, its count parse too.
            var testcode1Chars = testcode1.ToCharArray();

            // 1st digit
            var gotEarthBondTestDurationChar = testcode1Chars[1] != '0';

            // 3rd digit
            var gotInsulationTestDurationChar = testcode1Chars[3] != '0';

            // 4th digit
            var gotSubLeakageTestDurationChar = testcode1Chars[4] != '0';

            // 5th digit
            var gotFlashTestDurationChar = testcode1Chars[5] != '0';

            // 6th digit
            var gotLeakageLoadTestDurationChar = testcode1Chars[6] != '0';

            // 7th digit
            var gotTouchLeakageTestDurationChar = testcode1Chars[7] != '0';

            // The eight characters at indices 0 to 7 are always parsed, in order. The first
            // unknown character throws, and later characters are not examined.
            code1Digit1VisInspPol(testcode1Chars[0]);
            code1Digit2EarthBond(testcode1Chars[1]);
            code1Digit3EarthBondMultiCurrent(testcode1Chars[2]);
            code1Digit4Insulation(testcode1Chars[3]);
            code1Digit5SubLeakage(testcode1Chars[4]);
            // Passes index 5 to a no-op, so any character is accepted there. Its value still
            // matters through gotFlashTestDurationChar and GetFriendlyFlashLimit.
            code1Digit6Unused(testcode1Chars[5]);
            code1Digit7Leakage(testcode1Chars[6]);
            code1Digit8TouchLeakage(testcode1Chars[7]);
            // Index 8 is validated only when the earth bond test is present. With index 1 = '0',
            // even an invalid character at index 8 is accepted.
            if (gotEarthBondTestDurationChar)
                code1Digit9EarthBondTestDuration(testcode1Chars[8]);
            // Likewise, index 9 is checked only when insulation is present.
            if (gotInsulationTestDurationChar)
                code1Digit10InsulationTestDuration(testcode1Chars[9]);

            // Testcode2 holds no settings of its own. Each of its characters is a duration or
            // count for a test that Testcode1 switched on.
            var testcode2Chars = testcode2.ToCharArray();

            // Testcode2 index 0 uses the letters 'Q' to 'T', so a '0' there throws whenever
            // substitute leakage is enabled.
            if (gotSubLeakageTestDurationChar)
                code2Digit1SubLeakageTestDuration(testcode2Chars[0]);
            if (gotFlashTestDurationChar)
                code2Digit2FlashTestDuration(testcode2Chars[1]);
            if (gotLeakageLoadTestDurationChar)
                code2Digit3LeakageLoadTestDuration(testcode2Chars[2]);
            // Touch leakage controls two characters of Testcode2: index 3 (duration) and index 9
            // (count).
            if (gotTouchLeakageTestDurationChar)
            {
                code2Digit4TouchLeakageTestDuration(testcode2Chars[3]);
                code2Digit10TouchLeakageTestsCount(testcode2Chars[9]);
            }

            // The count characters at indices 4 to 6 share their gate flags with the duration
            // parses above, so a skipped test leaves both duration and count at 0.
            if (gotEarthBondTestDurationChar)
                code2Digit5EarthBondTestsCount(testcode2Chars[4]);
            if (gotInsulationTestDurationChar)
                code2Digit6InsulationTestsCount(testcode2Chars[5]);
            if (gotSubLeakageTestDurationChar)
                code2Digit7SubstituteLeakageTestsCount(testcode2Chars[6]);
            // Index 7 goes to a no-op parser and is never validated.
            code2Digit8Unused(testcode2Chars[7]);
            // Index 8 is parsed only when load leakage is enabled, so with index 6 of Testcode1 =
            // '0' the count stays 0, not 1.
            if (gotLeakageLoadTestDurationChar)
                code2Digit9LoadLeakageTestsCount(testcode2Chars[8]);
        }

        #endregion constructors

        #region private parsers

        /// <summary>
        /// Each of the eight letters is one combination of visual inspection, polarity test and
        /// voltage. The letters 'H' to 'K' use 230 and 'L' to 'O' use 115. Inside each group the
        /// order is: neither, inspection only, polarity only, both.
        /// </summary>
        private void code1Digit1VisInspPol(char c)
        {
            switch (c)
            {
                case 'H':
                    this.VisualInspection = false;
                    this.PolarityTest = false;
                    this.Voltage = 230;
                    break;

                case 'I':
                    this.VisualInspection = true;
                    this.PolarityTest = false;
                    this.Voltage = 230;
                    break;

                case 'J':
                    this.VisualInspection = false;
                    this.PolarityTest = true;
                    this.Voltage = 230;
                    break;

                case 'K':
                    this.VisualInspection = true;
                    this.PolarityTest = true;
                    this.Voltage = 230;
                    break;

                case 'L':
                    this.VisualInspection = false;
                    this.PolarityTest = false;
                    this.Voltage = 115;
                    break;

                case 'M':
                    this.VisualInspection = true;
                    this.PolarityTest = false;
                    this.Voltage = 115;
                    break;

                case 'N':
                    this.VisualInspection = false;
                    this.PolarityTest = true;
                    this.Voltage = 115;
                    break;

                case 'O':
                    this.VisualInspection = true;
                    this.PolarityTest = true;
                    this.Voltage = 115;
                    break;

                default:
                    // Any other character, including digits and lowercase letters, aborts
                    // construction.
                    throw new ArgumentOutOfRangeException(nameof(c), c, "Unrecognised code.");
            }
        }

        /// <summary>
        /// Sets EarthBondSkip and EarthBondFaultLimitMilliOhm together, so the two always agree.
        /// </summary>
        private void code1Digit2EarthBond(char c)
        {
            switch (c)
            {
                case '0':
                    this.EarthBondSkip = true;
                    this.EarthBondFaultLimitMilliOhm = 0;
                    break;

                case '1':
                case '2':
                case '3':
                case '4':
                case '5':
                case '6':
                case '7':
                case '8':
                case '9':
                    this.EarthBondSkip = false;
                    // Turns the digit character into its number: '7' gives 7.
                    this.EarthBondFaultLimitMilliOhm = int.Parse(c.ToString());
                    break;

                // Letters 'A' to 'I' cover the half-steps 1.5 to 9.5, so every limit from 1 to 9.5
                // in steps of 0.5 has a code.
                case 'A':
                    this.EarthBondSkip = false;
                    this.EarthBondFaultLimitMilliOhm = 1.5f;
                    break;

                case 'B':
                    this.EarthBondSkip = false;
                    this.EarthBondFaultLimitMilliOhm = 2.5f;
                    break;

                case 'C':
                    this.EarthBondSkip = false;
                    this.EarthBondFaultLimitMilliOhm = 3.5f;
                    break;

                case 'D':
                    this.EarthBondSkip = false;
                    this.EarthBondFaultLimitMilliOhm = 4.5f;
                    break;

                case 'E':
                    this.EarthBondSkip = false;
                    this.EarthBondFaultLimitMilliOhm = 5.5f;
                    break;

                case 'F':
                    this.EarthBondSkip = false;
                    this.EarthBondFaultLimitMilliOhm = 6.5f;
                    break;

                case 'G':
                    this.EarthBondSkip = false;
                    this.EarthBondFaultLimitMilliOhm = 7.5f;
                    break;

                case 'H':
                    this.EarthBondSkip = false;
                    this.EarthBondFaultLimitMilliOhm = 8.5f;
                    break;

                case 'I':
                    this.EarthBondSkip = false;
                    this.EarthBondFaultLimitMilliOhm = 9.5f;
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(c), c, "Unrecognised code.");
            }
        }

        /// <summary>
        /// This character is parsed even when the earth bond is skipped, so it must be a valid code
        /// ('1' to '8' or 'A' to 'T'). '0' and '9' throw.
        /// </summary>
        private void code1Digit3EarthBondMultiCurrent(char c)
        {
            switch (c)
            {
                #region AC
                // - AC

                case '1':
                    this.EarthBondMultiplier = 1;
                    this.EarthBondCurrent = 4;
                    this.EarthBondCurrentUnit = "A";
                    this.EarthBondCurrentSign = "";
                    break;

                case '2':
                    this.EarthBondMultiplier = 10;
                    this.EarthBondCurrent = 4;
                    this.EarthBondCurrentUnit = "A";
                    this.EarthBondCurrentSign = "";
                    break;

                case '3':
                    this.EarthBondMultiplier = 100;
                    this.EarthBondCurrent = 4;
                    this.EarthBondCurrentUnit = "A";
                    this.EarthBondCurrentSign = "";
                    break;

                case '4':
                    this.EarthBondMultiplier = 1000;
                    this.EarthBondCurrent = 4;
                    this.EarthBondCurrentUnit = "A";
                    this.EarthBondCurrentSign = "";
                    break;

                case '5':
                    this.EarthBondMultiplier = 1;
                    this.EarthBondCurrent = 10;
                    this.EarthBondCurrentUnit = "A";
                    this.EarthBondCurrentSign = "";
                    break;

                case '6':
                    this.EarthBondMultiplier = 10;
                    this.EarthBondCurrent = 10;
                    this.EarthBondCurrentUnit = "A";
                    this.EarthBondCurrentSign = "";
                    break;

                case '7':
                    this.EarthBondMultiplier = 100;
                    this.EarthBondCurrent = 10;
                    this.EarthBondCurrentUnit = "A";
                    this.EarthBondCurrentSign = "";
                    break;

                case '8':
                    this.EarthBondMultiplier = 1000;
                    this.EarthBondCurrent = 10;
                    this.EarthBondCurrentUnit = "A";
                    this.EarthBondCurrentSign = "";
                    break;

                case 'A':
                    this.EarthBondMultiplier = 1;
                    this.EarthBondCurrent = 25;
                    this.EarthBondCurrentUnit = "A";
                    this.EarthBondCurrentSign = "";
                    break;

                case 'B':
                    this.EarthBondMultiplier = 10;
                    this.EarthBondCurrent = 25;
                    this.EarthBondCurrentUnit = "A";
                    this.EarthBondCurrentSign = "";
                    break;

                case 'C':
                    this.EarthBondMultiplier = 100;
                    this.EarthBondCurrent = 25;
                    this.EarthBondCurrentUnit = "A";
                    this.EarthBondCurrentSign = "";
                    break;

                case 'D':
                    this.EarthBondMultiplier = 1000;
                    this.EarthBondCurrent = 25;
                    this.EarthBondCurrentUnit = "A";
                    this.EarthBondCurrentSign = "";
                    break;

                case 'E':
                    this.EarthBondMultiplier = 1;
                    this.EarthBondCurrent = 100;
                    this.EarthBondCurrentUnit = "mA AC";
                    this.EarthBondCurrentSign = "";
                    break;

                case 'F':
                    this.EarthBondMultiplier = 10;
                    this.EarthBondCurrent = 100;
                    this.EarthBondCurrentUnit = "mA AC";
                    this.EarthBondCurrentSign = "";
                    break;

                case 'G':
                    this.EarthBondMultiplier = 100;
                    this.EarthBondCurrent = 100;
                    this.EarthBondCurrentUnit = "mA AC";
                    this.EarthBondCurrentSign = "";
                    break;

                case 'H':
                    this.EarthBondMultiplier = 1000;
                    this.EarthBondCurrent = 100;
                    this.EarthBondCurrentUnit = "mA AC";
                    this.EarthBondCurrentSign = "";
                    break;

                #endregion AC
                #region DC

                // - DC

                case 'I':
                    this.EarthBondMultiplier = 1;
                    this.EarthBondCurrent = 200;
                    this.EarthBondCurrentUnit = "mA";
                    this.EarthBondCurrentSign = "+";
                    break;

                case 'J':
                    this.EarthBondMultiplier = 10;
                    this.EarthBondCurrent = 200;
                    this.EarthBondCurrentUnit = "mA";
                    this.EarthBondCurrentSign = "+";
                    break;

                case 'K':
                    this.EarthBondMultiplier = 100;
                    this.EarthBondCurrent = 200;
                    this.EarthBondCurrentUnit = "mA";
                    this.EarthBondCurrentSign = "+";
                    break;

                case 'L':
                    this.EarthBondMultiplier = 1000;
                    this.EarthBondCurrent = 200;
                    this.EarthBondCurrentUnit = "mA";
                    this.EarthBondCurrentSign = "+";
                    break;

                case 'M':
                    this.EarthBondMultiplier = 1;
                    this.EarthBondCurrent = 200;
                    this.EarthBondCurrentUnit = "mA";
                    this.EarthBondCurrentSign = "-";
                    break;

                case 'N':
                    this.EarthBondMultiplier = 10;
                    this.EarthBondCurrent = 200;
                    this.EarthBondCurrentUnit = "mA";
                    this.EarthBondCurrentSign = "-";
                    break;

                case 'O':
                    this.EarthBondMultiplier = 100;
                    this.EarthBondCurrent = 200;
                    this.EarthBondCurrentUnit = "mA";
                    this.EarthBondCurrentSign = "-";
                    break;

                case 'P':
                    this.EarthBondMultiplier = 1000;
                    this.EarthBondCurrent = 200;
                    this.EarthBondCurrentUnit = "mA";
                    this.EarthBondCurrentSign = "-";
                    break;

                case 'Q':
                    this.EarthBondMultiplier = 1;
                    this.EarthBondCurrent = 200;
                    this.EarthBondCurrentUnit = "mA";
                    this.EarthBondCurrentSign = "+-";
                    break;

                case 'R':
                    this.EarthBondMultiplier = 10;
                    this.EarthBondCurrent = 200;
                    this.EarthBondCurrentUnit = "mA";
                    this.EarthBondCurrentSign = "+-";
                    break;

                case 'S':
                    this.EarthBondMultiplier = 100;
                    this.EarthBondCurrent = 200;
                    this.EarthBondCurrentUnit = "mA";
                    this.EarthBondCurrentSign = "+-";
                    break;

                case 'T':
                    this.EarthBondMultiplier = 1000;
                    this.EarthBondCurrent = 200;
                    this.EarthBondCurrentUnit = "mA";
                    this.EarthBondCurrentSign = "+-";
                    break;
                #endregion DC

                default:
                    throw new ArgumentOutOfRangeException(nameof(c), c, "Unrecognised code.");
            }
        }

        /// <summary>
        /// Sets skip, resistance and voltage together. Code '0' zeroes both numbers.
        /// </summary>
        private void code1Digit4Insulation(char c)
        {
            switch (c)
            {
                case '0':
                    this.InsulationSkip = true;
                    this.InsulationMegaOhm = 0;
                    this.InsulationVoltageDC = 0;
                    break;

                #region 250V

                // - 250V

                case '1':
                    this.InsulationSkip = false;
                    this.InsulationMegaOhm = 0.5f;
                    this.InsulationVoltageDC = 250;
                    break;

                case '2':
                    this.InsulationSkip = false;
                    this.InsulationMegaOhm = 1;
                    this.InsulationVoltageDC = 250;
                    break;

                case '3':
                    this.InsulationSkip = false;
                    this.InsulationMegaOhm = 2;
                    this.InsulationVoltageDC = 250;
                    break;

                case '4':
                    this.InsulationSkip = false;
                    this.InsulationMegaOhm = 4;
                    this.InsulationVoltageDC = 250;
                    break;

                case '5':
                    this.InsulationSkip = false;
                    this.InsulationMegaOhm = 7;
                    this.InsulationVoltageDC = 250;
                    break;

                #endregion 250V
                #region 500V

                // - 500V

                case '6':
                    this.InsulationSkip = false;
                    this.InsulationMegaOhm = 0.5f;
                    this.InsulationVoltageDC = 500;
                    break;

                case '7':
                    this.InsulationSkip = false;
                    this.InsulationMegaOhm = 1;
                    this.InsulationVoltageDC = 500;
                    break;

                case '8':
                    this.InsulationSkip = false;
                    this.InsulationMegaOhm = 2;
                    this.InsulationVoltageDC = 500;
                    break;

                case '9':
                    this.InsulationSkip = false;
                    this.InsulationMegaOhm = 4;
                    this.InsulationVoltageDC = 500;
                    break;

                case 'A':
                    this.InsulationSkip = false;
                    this.InsulationMegaOhm = 7;
                    this.InsulationVoltageDC = 500;
                    break;

                #endregion 500V

                // 'B' to 'E' add the higher resistances: 10 and 50 at 250, then 10 and 50 at 500.
                case 'B':
                    this.InsulationSkip = false;
                    this.InsulationMegaOhm = 10;
                    this.InsulationVoltageDC = 250;
                    break;

                case 'C':
                    this.InsulationSkip = false;
                    this.InsulationMegaOhm = 50;
                    this.InsulationVoltageDC = 250;
                    break;

                case 'D':
                    this.InsulationSkip = false;
                    this.InsulationMegaOhm = 10;
                    this.InsulationVoltageDC = 500;
                    break;

                case 'E':
                    this.InsulationSkip = false;
                    this.InsulationMegaOhm = 50;
                    this.InsulationVoltageDC = 500;
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(c), c, "Unrecognised code.");
            }
        }

        /// <summary>
        /// Code '9' maps to 1, which is outside the ascending order of '1' to '8'. Letters are not
        /// accepted.
        /// </summary>
        private void code1Digit5SubLeakage(char c)
        {
            switch (c)
            {
                case '0':
                    this.SubLeakageSkip = true;
                    this.SubLeakageMilliAmp = 0;
                    break;

                case '1':
                    this.SubLeakageSkip = false;
                    this.SubLeakageMilliAmp = 0.25f;
                    break;

                case '2':
                    this.SubLeakageSkip = false;
                    this.SubLeakageMilliAmp = 0.5f;
                    break;

                case '3':
                    this.SubLeakageSkip = false;
                    this.SubLeakageMilliAmp = 0.75f;
                    break;

                case '4':
                    this.SubLeakageSkip = false;
                    this.SubLeakageMilliAmp = 2.5f;
                    break;

                case '5':
                    this.SubLeakageSkip = false;
                    this.SubLeakageMilliAmp = 3.5f;
                    break;

                case '6':
                    this.SubLeakageSkip = false;
                    this.SubLeakageMilliAmp = 7;
                    break;

                case '7':
                    this.SubLeakageSkip = false;
                    this.SubLeakageMilliAmp = 9.9f;
                    break;

                case '8':
                    this.SubLeakageSkip = false;
                    this.SubLeakageMilliAmp = 15;
                    break;

                case '9':
                    this.SubLeakageSkip = false;
                    this.SubLeakageMilliAmp = 1;
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(c), c, "Unrecognised code.");
            }
        }

        /// <summary>
        /// Unused digit.
        /// </summary>
        /// <param name="c"></param>
        private void code1Digit6Unused(char c)
        {
        }

        /// <summary>
        /// Accepts '0' to '9' plus 'A' (1) and 'B' (-1). The -1 is stored as given and appears in
        /// GetFriendlyLeakageLimit.
        /// </summary>
        private void code1Digit7Leakage(char c)
        {
            switch (c)
            {
                case '0':
                    this.LeakageSkip = true;
                    this.LeakageMilliAmp = 0;
                    break;

                case '1':
                    this.LeakageSkip = false;
                    this.LeakageMilliAmp = 0.25f;
                    break;

                case '2':
                    this.LeakageSkip = false;
                    this.LeakageMilliAmp = 0.5f;
                    break;

                case '3':
                    this.LeakageSkip = false;
                    this.LeakageMilliAmp = 0.75f;
                    break;

                case '4':
                    this.LeakageSkip = false;
                    this.LeakageMilliAmp = 1.5f;
                    break;

                case '5':
                    this.LeakageSkip = false;
                    this.LeakageMilliAmp = 2.25f;
                    break;

                case '6':
                    this.LeakageSkip = false;
                    this.LeakageMilliAmp = 2.5f;
                    break;

                case '7':
                    this.LeakageSkip = false;
                    this.LeakageMilliAmp = 3f;
                    break;

                case '8':
                    this.LeakageSkip = false;
                    this.LeakageMilliAmp = 3.5f;
                    break;

                case '9':
                    this.LeakageSkip = false;
                    this.LeakageMilliAmp = 9.9f;
                    break;

                case 'A':
                    this.LeakageSkip = false;
                    this.LeakageMilliAmp = 1f;
                    break;

                case 'B':
                    this.LeakageSkip = false;
                    this.LeakageMilliAmp = -1;
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(c), c, "Unrecognised code.");
            }
        }

        /// <summary>
        /// Only four codes: '0' skip, then 0.25, 0.5 and 1. Any character from '4' up throws.
        /// </summary>
        private void code1Digit8TouchLeakage(char c)
        {
            switch (c)
            {
                case '0':
                    this.TouchLeakageSkip = true;
                    this.TouchLeakageMilliAmp = 0;
                    break;

                case '1':
                    this.TouchLeakageSkip = false;
                    this.TouchLeakageMilliAmp = 0.25f;
                    break;

                case '2':
                    this.TouchLeakageSkip = false;
                    this.TouchLeakageMilliAmp = 0.5f;
                    break;

                case '3':
                    this.TouchLeakageSkip = false;
                    this.TouchLeakageMilliAmp = 1f;
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(c), c, "Unrecognised code.");
            }
        }

        /// <summary>
        /// Each code picks a duration and an added value. '1' to '4' give 2, 5, 10 and 30 seconds
        /// with 0 added. Each later group of four repeats those durations with 0.1, 0.2, 0.3 and
        /// 0.4 added. Example: 'F' is in the fourth group at position three, so 10 seconds and 0.3.
        /// '0' throws.
        /// </summary>
        private void code1Digit9EarthBondTestDuration(char c)
        {
            switch (c)
            {
                #region primary

                // 2 sec

                case '1':
                    this.EarthBondTestDurationSeconds = 2;
                    this.EarthBondTestDurationAddToEarthBondLimit = 0f;
                    break;

                // 5 sec

                case '2':
                    this.EarthBondTestDurationSeconds = 5;
                    this.EarthBondTestDurationAddToEarthBondLimit = 0f;
                    break;

                // 10 sec

                case '3':
                    this.EarthBondTestDurationSeconds = 10;
                    this.EarthBondTestDurationAddToEarthBondLimit = 0f;
                    break;

                // 30 sec

                case '4':
                    this.EarthBondTestDurationSeconds = 30;
                    this.EarthBondTestDurationAddToEarthBondLimit = 0f;
                    break;

                #endregion primary
                #region secondary

                // 0.1V +

                // 2 sec

                case '5':
                    this.EarthBondTestDurationSeconds = 2;
                    this.EarthBondTestDurationAddToEarthBondLimit = 0.1f;
                    break;

                // 5 sec

                case '6':
                    this.EarthBondTestDurationSeconds = 5;
                    this.EarthBondTestDurationAddToEarthBondLimit = 0.1f;
                    break;

                // 10 sec

                case '7':
                    this.EarthBondTestDurationSeconds = 10;
                    this.EarthBondTestDurationAddToEarthBondLimit = 0.1f;
                    break;

                // 30 sec

                case '8':
                    this.EarthBondTestDurationSeconds = 30;
                    this.EarthBondTestDurationAddToEarthBondLimit = 0.1f;
                    break;

                // 0.2V +

                // 2 sec

                case '9':
                    this.EarthBondTestDurationSeconds = 2;
                    this.EarthBondTestDurationAddToEarthBondLimit = 0.2f;
                    break;

                // 5 sec

                case 'A':
                    this.EarthBondTestDurationSeconds = 5;
                    this.EarthBondTestDurationAddToEarthBondLimit = 0.2f;
                    break;

                // 10 sec

                case 'B':
                    this.EarthBondTestDurationSeconds = 10;
                    this.EarthBondTestDurationAddToEarthBondLimit = 0.2f;
                    break;

                // 30 sec

                case 'C':
                    this.EarthBondTestDurationSeconds = 30;
                    this.EarthBondTestDurationAddToEarthBondLimit = 0.2f;
                    break;

                // 0.3V +

                // 2 sec

                case 'D':
                    this.EarthBondTestDurationSeconds = 2;
                    this.EarthBondTestDurationAddToEarthBondLimit = 0.3f;
                    break;

                // 5 sec

                case 'E':
                    this.EarthBondTestDurationSeconds = 5;
                    this.EarthBondTestDurationAddToEarthBondLimit = 0.3f;
                    break;

                // 10 sec

                case 'F':
                    this.EarthBondTestDurationSeconds = 10;
                    this.EarthBondTestDurationAddToEarthBondLimit = 0.3f;
                    break;

                // 30 sec

                case 'G':
                    this.EarthBondTestDurationSeconds = 30;
                    this.EarthBondTestDurationAddToEarthBondLimit = 0.3f;
                    break;

                // 0.4V +

                // 2 sec

                case 'H':
                    this.EarthBondTestDurationSeconds = 2;
                    this.EarthBondTestDurationAddToEarthBondLimit = 0.4f;
                    break;

                // 5 sec

                case 'I':
                    this.EarthBondTestDurationSeconds = 5;
                    this.EarthBondTestDurationAddToEarthBondLimit = 0.4f;
                    break;

                // 10 sec

                case 'J':
                    this.EarthBondTestDurationSeconds = 10;
                    this.EarthBondTestDurationAddToEarthBondLimit = 0.4f;
                    break;

                // 30 sec

                case 'K':
                    this.EarthBondTestDurationSeconds = 30;
                    this.EarthBondTestDurationAddToEarthBondLimit = 0.4f;
                    break;
                #endregion secondary

                default:
                    throw new ArgumentOutOfRangeException(nameof(c), c, "Unrecognised code.");
            }
        }

        /// <summary>
        /// Only '1' to '4' set a duration. '5' to 'C' pass validation and store nothing, so
        /// InsulationTestDurationSeconds stays 0.
        /// </summary>
        private void code1Digit10InsulationTestDuration(char c)
        {
            switch (c)
            {
                case '1':
                    this.InsulationTestDurationSeconds = 2;
                    break;

                case '2':
                    this.InsulationTestDurationSeconds = 5;
                    break;

                case '3':
                    this.InsulationTestDurationSeconds = 10;
                    break;

                case '4':
                    this.InsulationTestDurationSeconds = 30;
                    break;

                case '5':
                case '6':
                case '7':
                case '8':
                case '9':
                case 'A':
                case 'B':
                case 'C':
                    // These characters are accepted here because GetFriendlyRcdTripTimeLimit reads
                    // the same position to pick a 200ms or 300ms limit.
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(c), c, "Unrecognised code.");
            }
        }

        /// <summary>
        /// Uses letters where the other duration tables use digits. The mapping 'Q', 'R', 'S', 'T'
        /// gives 2, 5, 10 and 30 seconds.
        /// </summary>
        private void code2Digit1SubLeakageTestDuration(char c)
        {
            switch (c)
            {
                case 'Q':
                    this.SubLeakageTestDurationSeconds = 2;
                    break;

                case 'R':
                    this.SubLeakageTestDurationSeconds = 5;
                    break;

                case 'S':
                    this.SubLeakageTestDurationSeconds = 10;
                    break;

                case 'T':
                    this.SubLeakageTestDurationSeconds = 30;
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(c), c, "Unrecognised code.");
            }
        }

        /// <summary>
        /// Runs only when Testcode1 index 5 is not '0'. Code '0' here still marks the flash
        /// duration as not applicable.
        /// </summary>
        private void code2Digit2FlashTestDuration(char c)
        {
            switch (c)
            {
                case '0':
                    this.FlashTestDurationNA = true;
                    this.FlashTestDurationSeconds = 0;
                    break;

                case '1':
                    this.FlashTestDurationNA = false;
                    this.FlashTestDurationSeconds = 2;
                    break;

                case '2':
                    this.FlashTestDurationNA = false;
                    this.FlashTestDurationSeconds = 5;
                    break;

                case '3':
                    this.FlashTestDurationNA = false;
                    this.FlashTestDurationSeconds = 10;
                    break;

                case '4':
                    this.FlashTestDurationNA = false;
                    this.FlashTestDurationSeconds = 30;
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(c), c, "Unrecognised code.");
            }
        }

        /// <summary>
        /// Codes '1' to '7' give durations from 2 to 180 seconds. '8' marks the duration as
        /// unlimited and stores 0, and '0' throws.
        /// </summary>
        private void code2Digit3LeakageLoadTestDuration(char c)
        {
            switch (c)
            {
                case '1':
                    this.LeakageLoadTestDurationIsUnlimited = false;
                    this.LeakageLoadTestDurationSeconds = 2;
                    break;

                case '2':
                    this.LeakageLoadTestDurationIsUnlimited = false;
                    this.LeakageLoadTestDurationSeconds = 5;
                    break;

                case '3':
                    this.LeakageLoadTestDurationIsUnlimited = false;
                    this.LeakageLoadTestDurationSeconds = 10;
                    break;

                case '4':
                    this.LeakageLoadTestDurationIsUnlimited = false;
                    this.LeakageLoadTestDurationSeconds = 30;
                    break;

                case '5':
                    this.LeakageLoadTestDurationIsUnlimited = false;
                    this.LeakageLoadTestDurationSeconds = 60;
                    break;

                case '6':
                    this.LeakageLoadTestDurationIsUnlimited = false;
                    this.LeakageLoadTestDurationSeconds = 120;
                    break;

                case '7':
                    this.LeakageLoadTestDurationIsUnlimited = false;
                    this.LeakageLoadTestDurationSeconds = 180;
                    break;

                case '8':
                    this.LeakageLoadTestDurationIsUnlimited = true;
                    this.LeakageLoadTestDurationSeconds = 0;
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(c), c, "Unrecognised code.");
            }
        }

        /// <summary>
        /// Matches the load leakage duration table code for code, but sets the touch leakage
        /// properties.
        /// </summary>
        private void code2Digit4TouchLeakageTestDuration(char c)
        {
            switch (c)
            {
                case '1':
                    this.TouchLeakageTestDurationIsUnlimited = false;
                    this.TouchLeakageTestDurationSeconds = 2;
                    break;

                case '2':
                    this.TouchLeakageTestDurationIsUnlimited = false;
                    this.TouchLeakageTestDurationSeconds = 5;
                    break;

                case '3':
                    this.TouchLeakageTestDurationIsUnlimited = false;
                    this.TouchLeakageTestDurationSeconds = 10;
                    break;

                case '4':
                    this.TouchLeakageTestDurationIsUnlimited = false;
                    this.TouchLeakageTestDurationSeconds = 30;
                    break;

                case '5':
                    this.TouchLeakageTestDurationIsUnlimited = false;
                    this.TouchLeakageTestDurationSeconds = 60;
                    break;

                case '6':
                    this.TouchLeakageTestDurationIsUnlimited = false;
                    this.TouchLeakageTestDurationSeconds = 120;
                    break;

                case '7':
                    this.TouchLeakageTestDurationIsUnlimited = false;
                    this.TouchLeakageTestDurationSeconds = 180;
                    break;

                case '8':
                    this.TouchLeakageTestDurationIsUnlimited = true;
                    this.TouchLeakageTestDurationSeconds = 0;
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(c), c, "Unrecognised code.");
            }
        }

        /// <summary>
        /// '0' and '1' both give one test. 'B' marks the count as unlimited and stores 0 in the
        /// count.
        /// </summary>
        private void code2Digit5EarthBondTestsCount(char c)
        {
            switch (c)
            {
                case '0':
                case '1':
                    this.EarthBondTestsCountIsUnlimited = false;
                    this.EarthBondTestsCount = 1;
                    break;

                case '2':
                    this.EarthBondTestsCountIsUnlimited = false;
                    this.EarthBondTestsCount = 2;
                    break;

                case '3':
                    this.EarthBondTestsCountIsUnlimited = false;
                    this.EarthBondTestsCount = 3;
                    break;

                case '4':
                    this.EarthBondTestsCountIsUnlimited = false;
                    this.EarthBondTestsCount = 4;
                    break;

                case '5':
                    this.EarthBondTestsCountIsUnlimited = false;
                    this.EarthBondTestsCount = 5;
                    break;

                case '6':
                    this.EarthBondTestsCountIsUnlimited = false;
                    this.EarthBondTestsCount = 10;
                    break;

                case '7':
                    this.EarthBondTestsCountIsUnlimited = false;
                    this.EarthBondTestsCount = 15;
                    break;

                case '8':
                    this.EarthBondTestsCountIsUnlimited = false;
                    this.EarthBondTestsCount = 20;
                    break;

                case '9':
                    this.EarthBondTestsCountIsUnlimited = false;
                    this.EarthBondTestsCount = 25;
                    break;

                case 'A':
                    this.EarthBondTestsCountIsUnlimited = false;
                    this.EarthBondTestsCount = 30;
                    break;

                case 'B':
                    this.EarthBondTestsCountIsUnlimited = true;
                    this.EarthBondTestsCount = 0;
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(c), c, "Unrecognised code.");
            }
        }

        /// <summary>
        /// Same table as the earth bond count, for the insulation count properties.
        /// </summary>
        private void code2Digit6InsulationTestsCount(char c)
        {
            switch (c)
            {
                case '0':
                case '1':
                    this.InsulationTestsCountIsUnlimited = false;
                    this.InsulationTestsCount = 1;
                    break;

                case '2':
                    this.InsulationTestsCountIsUnlimited = false;
                    this.InsulationTestsCount = 2;
                    break;

                case '3':
                    this.InsulationTestsCountIsUnlimited = false;
                    this.InsulationTestsCount = 3;
                    break;

                case '4':
                    this.InsulationTestsCountIsUnlimited = false;
                    this.InsulationTestsCount = 4;
                    break;

                case '5':
                    this.InsulationTestsCountIsUnlimited = false;
                    this.InsulationTestsCount = 5;
                    break;

                case '6':
                    this.InsulationTestsCountIsUnlimited = false;
                    this.InsulationTestsCount = 10;
                    break;

                case '7':
                    this.InsulationTestsCountIsUnlimited = false;
                    this.InsulationTestsCount = 15;
                    break;

                case '8':
                    this.InsulationTestsCountIsUnlimited = false;
                    this.InsulationTestsCount = 20;
                    break;

                case '9':
                    this.InsulationTestsCountIsUnlimited = false;
                    this.InsulationTestsCount = 25;
                    break;

                case 'A':
                    this.InsulationTestsCountIsUnlimited = false;
                    this.InsulationTestsCount = 30;
                    break;

                case 'B':
                    this.InsulationTestsCountIsUnlimited = true;
                    this.InsulationTestsCount = 0;
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(c), c, "Unrecognised code.");
            }
        }

        /// <summary>
        /// Same table as the earth bond count, for the substitute leakage count properties.
        /// </summary>
        private void code2Digit7SubstituteLeakageTestsCount(char c)
        {
            switch (c)
            {
                case '0':
                case '1':
                    this.SubstituteLeakageTestsCountIsUnlimited = false;
                    this.SubstituteLeakageTestsCount = 1;
                    break;

                case '2':
                    this.SubstituteLeakageTestsCountIsUnlimited = false;
                    this.SubstituteLeakageTestsCount = 2;
                    break;

                case '3':
                    this.SubstituteLeakageTestsCountIsUnlimited = false;
                    this.SubstituteLeakageTestsCount = 3;
                    break;

                case '4':
                    this.SubstituteLeakageTestsCountIsUnlimited = false;
                    this.SubstituteLeakageTestsCount = 4;
                    break;

                case '5':
                    this.SubstituteLeakageTestsCountIsUnlimited = false;
                    this.SubstituteLeakageTestsCount = 5;
                    break;

                case '6':
                    this.SubstituteLeakageTestsCountIsUnlimited = false;
                    this.SubstituteLeakageTestsCount = 10;
                    break;

                case '7':
                    this.SubstituteLeakageTestsCountIsUnlimited = false;
                    this.SubstituteLeakageTestsCount = 15;
                    break;

                case '8':
                    this.SubstituteLeakageTestsCountIsUnlimited = false;
                    this.SubstituteLeakageTestsCount = 20;
                    break;

                case '9':
                    this.SubstituteLeakageTestsCountIsUnlimited = false;
                    this.SubstituteLeakageTestsCount = 25;
                    break;

                case 'A':
                    this.SubstituteLeakageTestsCountIsUnlimited = false;
                    this.SubstituteLeakageTestsCount = 30;
                    break;

                case 'B':
                    this.SubstituteLeakageTestsCountIsUnlimited = true;
                    this.SubstituteLeakageTestsCount = 0;
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(c), c, "Unrecognised code.");
            }
        }

        private void code2Digit8Unused(char c)
        {
        }

        /// <summary>
        /// Same table as the other counts up to 'A' (30), with no unlimited code, so 'B' throws.
        /// </summary>
        private void code2Digit9LoadLeakageTestsCount(char c)
        {
            switch (c)
            {
                case '0':
                case '1':
                    this.LoadLeakageTestsCount = 1;
                    break;

                case '2':
                    this.LoadLeakageTestsCount = 2;
                    break;

                case '3':
                    this.LoadLeakageTestsCount = 3;
                    break;

                case '4':
                    this.LoadLeakageTestsCount = 4;
                    break;

                case '5':
                    this.LoadLeakageTestsCount = 5;
                    break;

                case '6':
                    this.LoadLeakageTestsCount = 10;
                    break;

                case '7':
                    this.LoadLeakageTestsCount = 15;
                    break;

                case '8':
                    this.LoadLeakageTestsCount = 20;
                    break;

                case '9':
                    this.LoadLeakageTestsCount = 25;
                    break;

                case 'A':
                    this.LoadLeakageTestsCount = 30;
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(c), c, "Unrecognised code.");
            }
        }

        /// <summary>
        /// Reads Testcode2 index 9 and runs only when touch leakage is enabled. 'U' is the
        /// unlimited code and stores 0 in the count.
        /// </summary>
        private void code2Digit10TouchLeakageTestsCount(char c)
        {
            switch (c)
            {
                case '0':
                case '1':
                    this.TouchLeakageTestsCountIsUnlimited = false;
                    this.TouchLeakageTestsCount = 1;
                    break;

                case '2':
                    this.TouchLeakageTestsCountIsUnlimited = false;
                    this.TouchLeakageTestsCount = 2;
                    break;

                case '3':
                    this.TouchLeakageTestsCountIsUnlimited = false;
                    this.TouchLeakageTestsCount = 3;
                    break;

                case '4':
                    this.TouchLeakageTestsCountIsUnlimited = false;
                    this.TouchLeakageTestsCount = 4;
                    break;

                case '5':
                    this.TouchLeakageTestsCountIsUnlimited = false;
                    this.TouchLeakageTestsCount = 5;
                    break;

                case '6':
                    this.TouchLeakageTestsCountIsUnlimited = false;
                    this.TouchLeakageTestsCount = 10;
                    break;

                case '7':
                    this.TouchLeakageTestsCountIsUnlimited = false;
                    this.TouchLeakageTestsCount = 15;
                    break;

                case '8':
                    this.TouchLeakageTestsCountIsUnlimited = false;
                    this.TouchLeakageTestsCount = 20;
                    break;

                case '9':
                    this.TouchLeakageTestsCountIsUnlimited = false;
                    this.TouchLeakageTestsCount = 25;
                    break;

                case 'A':
                    this.TouchLeakageTestsCountIsUnlimited = false;
                    this.TouchLeakageTestsCount = 30;
                    break;

                case 'U':
                    this.TouchLeakageTestsCountIsUnlimited = true;
                    this.TouchLeakageTestsCount = 0;
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(c), c, "Unrecognised code.");
            }
        }

        #endregion private parsers

        /// <summary>
        /// Get the Seaward Apollo limit value for a certain test descriptiom.
        /// </summary>
        /// <param name="testDescription"></param>
        /// <returns></returns>
        public static string GetLimit(string testDescription, Testcode testcode)
        {
            // Returns null before touching testDescription, so a null description is allowed only
            // when testcode is also null. Otherwise a null description throws at ToLowerInvariant.
            if (testcode == null)
                return null;

            // Any description that starts with "visual" in lowercase gives null. The check runs
            // before trimming, so one with leading spaces reaches the switch instead.
            if (testDescription.ToLowerInvariant().StartsWith("visual"))
                return null;

            // Matching ignores case and surrounding whitespace: " Class I Leakage " becomes "class
            // i leakage" and returns GetFriendlyLeakageLimit. Inner spacing and characters must
            // match exactly.
            switch (testDescription.ToLowerInvariant().Trim())
            {
                case "earth":
                    return testcode.GetFriendlyEarthBondLimit();

                case "insulation":
                    return testcode.GetFriendlyInsulationLimit();

                case "leakage":
                case "class i leakage":
                case "class ii leakage":
                    return testcode.GetFriendlyLeakageLimit();

                case "substitute leakage":
                    return testcode.GetFriendlySubstituteLeakageLimit();

                // The flash and RCD trip time results can be null, depending on the raw characters
                // of Testcode1.
                case "flash":
                    return testcode.GetFriendlyFlashLimit();

                case "rcd trip time":
                    return testcode.GetFriendlyRcdTripTimeLimit();

                // These known descriptions have no limit and return the same null as the default
                // branch. Only the six cases above can return a string, and "rcd trip time 0°" or
                // "touch leakage" are not among them.
                case "touch leakage":
                case "visual":
                case "polarity":
                case "earth continuity":
                case "earth current":
                case "load":
                case "insulation voltage":
                case "leakage voltage":
                case "trip time":
                case "trip test":
                case "rcd trip time 0°":
                case "rcd trip time 180°":
                case "timetest":
                case "repair plug":
                case "":
                case "ok":
                case "orange":
                case "yellow":
                case "blue":
                case "zzdebug":
                    return null;

                default:
                    return null;
            }
        }
    }
}
