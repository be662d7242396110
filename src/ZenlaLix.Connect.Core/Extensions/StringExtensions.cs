/*
 * Text helpers that cap a string's length and turn blank text into null.
 */
namespace ZenlaLix.Connect.Core.Extensions
{
    public static class StringExtensions
    {
        public static string HardTruncate(this string value, int maxLength)
        {
            if (string.IsNullOrEmpty(value)) return value;
            // Null and empty pass through unchanged; a negative maxLength makes Substring throw.
            return value.Length <= maxLength ? value : value.Substring(0, maxLength);
        }

        public static string NullIfWhitespace(this string value)
            => string.IsNullOrWhiteSpace(value) ? null : value;
    }
}
