namespace ZenlaLix.Dal
{
    public class Measurement
    {
        public string Comparer;
        public float Value;
        public string NonNumericMeasurement; // non-null means measurement is NOT a number.
        public string Unit;

        // Keep the original value so that it can be reported.
        public string OriginalText;

        /// <summary>
        /// Parses text such as "&gt; 2.5 Ohms" into Comparer "&gt;", Value 2.5 and Unit "Ohm". Text
        /// with no numeric start is kept whole in NonNumericMeasurement.
        /// </summary>
        public Measurement(string text)
        {
            OriginalText = text;
            // Null or empty text leaves NonNumericMeasurement null, so ToString and
            // ComparerAndValue hand back OriginalText unchanged.
            if (string.IsNullOrEmpty(text))
            {
                Comparer = null;
                Value = 0;
                Unit = null;
                NonNumericMeasurement = null;
                return;
            }

            string temp = text;

            // Strip out AC/DC at the end if any.
            if (temp.EndsWith(" dc") || temp.EndsWith(" ac"))
                temp = temp.Substring(0, temp.Length - 3);

            // Spaces are removed only after the " dc"/" ac" check, because that check relies on
            // the space before the suffix.
            temp = temp.Replace(" ", "");

            // Find comparers.
            if (temp.StartsWith("<") || temp.StartsWith(">"))
            {
                Comparer = temp.Substring(0, 1);
                temp = temp.Substring(1);
            }
            else
            {
                Comparer = "";
            }

            // Find value by looking at various lengths of string start.
            int length = temp.Length;
            // Tries the longest prefix first and shrinks it one character at a time, so "12.5mA"
            // stops at "12.5". float.TryParse uses the current culture, so the decimal separator
            // it accepts depends on the thread culture. Each failed attempt sets Value to 0.
            while (length > 0 && !float.TryParse(temp.Substring(0, length), out Value))
            {
                length--;
            }
            // No prefix parsed. Comparer is reset to null here, unlike the "" used for a parsed
            // value with no comparer.
            if (length == 0)
            {
                Comparer = null;
                Value = 0;
                Unit = null;

                // Store the non-numeric string in the measurement.
                NonNumericMeasurement = OriginalText;

                return;
            }

            // Remains is the unit!
            Unit = temp.Substring(length);

            // Reformat units to discard plurals.
            if (Unit.EndsWith("s") && Unit.Length > 2) Unit = Unit.Substring(0, Unit.Length - 1);
            // Runs after the plural strip, so "ohms" also ends up as "Ohm". The Length > 2 guard
            // above leaves two-letter units such as "ms" intact.
            if (Unit.Equals("ohm")) Unit = "Ohm";
            if (Unit.Equals("kVA")) Unit = "KVA";
        }

        //  This function needed as as we wish to store non-numeric values in an extra string storage.  Everything is currently stored in the measurement class
        public override string ToString()
        {
            // If the value was originally an empty string, return the empty string.
            if (string.IsNullOrEmpty(OriginalText))
                return OriginalText;

            // If we couldn't parse the number, return the NonNumbericMeasurement.
            if (NonNumericMeasurement != null)
                return NonNumericMeasurement;

            // Otherwise, return the value formatted as a string with its unit.
            return Comparer + Value.ToString() + Unit;
        }

        /// <summary>
        /// Same as ToString but without the unit. Value.ToString() reformats the number, so "2.50"
        /// comes back as "2.5".
        /// </summary>
        public string ComparerAndValue()
        {
            // If the value was originally an empty string, return the empty string.
            if (string.IsNullOrEmpty(OriginalText))
                return OriginalText;

            // If we couldn't parse the number, return the NonNumbericMeasurement.
            if (NonNumericMeasurement != null)
                return NonNumericMeasurement;

            // Otherwise, return the value formatted as a string.
            return Comparer + Value.ToString();
        }
    }
}
