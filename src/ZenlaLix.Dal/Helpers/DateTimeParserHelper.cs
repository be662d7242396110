/*
 * Parses date/time text against a fixed list of exact formats using the invariant culture. Each
 * call tries the formats in turn until one matches, and throws a FriendlyException naming every
 * format if none does. The index of the last matching format is kept between calls, so a run of
 * inputs in the same format matches on the first try.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ZenlaLix.Dal.Exceptions;

namespace ZenlaLix.Dal.Helpers
{
    public class DateTimeParserHelper
    {
        private readonly IList<string> _formats;
        private readonly DateTimeStyles _dateTimeStyles;
        /// <summary>
        /// Index into _formats where the next Parse starts; after a successful match it is left
        /// pointing at that format.
        /// </summary>
        private int _currentFormat = 0;

        public DateTimeParserHelper(IList<string> formats, DateTimeStyles dateTimeStyles = DateTimeStyles.None)
        {
            // Parse indexes _formats[_currentFormat] and wraps with the count, so it needs at
            // least one format.
            if (formats == null || formats.Count() == 0)
                throw new ArgumentException();
            _formats = formats;
            _dateTimeStyles = dateTimeStyles;
        }

        public DateTime Parse(string dateTimeString, bool trimInput = true)
        {
            if (trimInput)
                dateTimeString = dateTimeString.Trim();

            int attempts = 0;

            // Tries each format once, starting at _currentFormat and wrapping round. With three
            // formats and _currentFormat 2, it tries 2, 0 and 1, and then stops after three
            // attempts.
            do
            {
                DateTime result;
                if (DateTime.TryParseExact(dateTimeString, _formats[_currentFormat], CultureInfo.InvariantCulture, _dateTimeStyles, out result))
                    return result;

                attempts++;
                _currentFormat = (_currentFormat + 1) % _formats.Count;
            } while (attempts < _formats.Count);

            var formats = string.Join("\", \"", _formats);
            // The formats are joined so the message reads like "a", "b", "c".
            throw new FriendlyException("Could not interpret \"{0}\" as a date/time. Format needs to be one of the following: \"{1}\".", dateTimeString, formats, LogLevel.Warn);
        }
    }
}
