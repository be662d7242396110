using System;
using System.Globalization;
using ZenlaLix.Connect.Core.Formats.Shared;

namespace ZenlaLix.Connect.Core.Extensions
{
    public static partial class IEnumerableExtensions
    {
        /// <summary>
        /// A value as one CSV field: empty for null, quoted where needed.
        /// </summary>
        public static string ToCsvValue(this object value)
            => Convert.ToString(value, CultureInfo.InvariantCulture).ToCsvField();
    }
}
