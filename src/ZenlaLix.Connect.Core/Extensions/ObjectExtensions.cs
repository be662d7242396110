using System;
using System.IO;
using ZenlaLix.Connect.Core.Helpers;

namespace ZenlaLix.Connect.Core.Extensions
{
    /// <summary>
    /// Extension wrappers over CommonStream, so device code can write "MWH\r\n".GetBytes() and
    /// inputStream.ReadToEnd().
    /// </summary>
    public static class ObjectExtensions
    {
        /// <summary>
        /// Passes a value into a function, so that a conversion can be chained.
        /// </summary>
        public static TResult Into<T, TResult>(this T value, Func<T, TResult> func) => func(value);

        /// <summary>
        /// The bytes of the stream until its end or a read timeout.
        /// </summary>
        public static byte[] ReadToEnd(this Stream stream) => CommonStream.ReadToEnd(stream);

        public static byte[] GetBytes(this string str) => CommonStream.GetBytes(str);
    }
}
