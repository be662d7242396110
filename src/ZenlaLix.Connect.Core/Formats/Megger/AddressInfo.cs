using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace ZenlaLix.Connect.Core.Formats.Megger
{
    /// <summary>
    /// An address as the Megger database holds it (four lines and a postcode), and as one multi-line field.
    /// </summary>
    public class AddressInfo
    {
        private static readonly Regex PostcodePattern = new Regex(@"^[A-Z]{1,2}[0-9][A-Z0-9]? ?[0-9][A-Z]{2}$", RegexOptions.IgnoreCase);

        public string Line1 { get; }
        public string Line2 { get; }
        public string Line3 { get; }
        public string Line4 { get; }
        public string Postcode { get; }

        public AddressInfo(string line1, string line2, string line3, string line4, string postcode)
        {
            Line1 = line1;
            Line2 = line2;
            Line3 = line3;
            Line4 = line4;
            Postcode = postcode;
        }

        /// <summary>
        /// Splits a single address field into lines; a last line that is a postcode becomes the postcode,
        /// and lines past the fourth are kept on the fourth.
        /// </summary>
        public AddressInfo(string singleField)
        {
            // Lines are trimmed and blank or whitespace-only lines dropped, so null, empty or
            // blank input leaves every property null.
            var lines = (singleField ?? "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Trim()).Where(l => l != "").ToList();
            // Only the last line is tested against the postcode pattern, which matches shapes such
            // as "AB1 2CD" or "a12bc" in any case. A postcode on an earlier line stays an address
            // line.
            if (lines.Count > 0 && PostcodePattern.IsMatch(lines[lines.Count - 1]))
            {
                Postcode = lines[lines.Count - 1];
                lines.RemoveAt(lines.Count - 1);
            }
            Line1 = lines.ElementAtOrDefault(0);
            Line2 = lines.ElementAtOrDefault(1);
            Line3 = lines.ElementAtOrDefault(2);
            // Extra lines fold into Line4, e.g. six non-postcode lines a to f give Line4 "d, e,
            // f".
            Line4 = lines.Count > 3 ? string.Join(", ", lines.Skip(3)) : null;
        }

        /// <summary>
        /// Blank parts are skipped so no empty rows appear. An all-blank address gives null rather
        /// than "".
        /// </summary>
        public string ToSingleField()
        {
            var field = string.Join("\r\n", new[] { Line1, Line2, Line3, Line4, Postcode }.Where(l => !string.IsNullOrWhiteSpace(l)).Select(l => l.Trim()));
            return field == "" ? null : field;
        }
    }
}
