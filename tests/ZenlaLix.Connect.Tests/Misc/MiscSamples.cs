/*
 * Shared helpers for the miscellaneous format tests. Text builds an ASCII, CRLF-terminated stream
 * from lines, and ParseWithDevice and ParseWithFingerprint look up a format through
 * DevicesAndFormatsManager and parse a stream with it. Results, Assets and Paths flatten the
 * parsed client, site, location and asset tree into values that assertions can compare.
 * InvariantCultureTests saves the current culture when a test instance is built and puts it back
 * on Dispose.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using ZenlaLix.Connect.Core;
using ZenlaLix.Dal;

namespace ZenlaLix.Connect.Tests.Misc
{
    internal static class MiscSamples
    {
        /// <summary>
        /// Every line, the last one included, ends with CRLF.
        /// </summary>
        public static MemoryStream Text(params string[] lines) => new MemoryStream(Encoding.ASCII.GetBytes(string.Join("\r\n", lines) + "\r\n"));

        /// <summary>
        /// Single throws unless exactly one device has this id and that device has exactly one
        /// format.
        /// </summary>
        public static PatDataset ParseWithDevice(string deviceId, Stream stream) =>
            DevicesAndFormatsManager.Devices(null).Single(d => d.Id == deviceId).Formats.Single().ParseStream(stream);

        public static PatDataset ParseWithFingerprint(string fingerprint, Stream stream) =>
            DevicesAndFormatsManager.GetFormatFromFingerprint(fingerprint).ParseStream(stream);

        /// <summary>"Description Status Result Unit Limit Output" of each result, blanks left out.</summary>
        public static string[] Results(Test test) => test.TestResults
            .Select(r => string.Join(" ", new[] { r.Description, r.StatusId, r.Result, r.Unit, r.Limit, r.Output }.Where(s => !string.IsNullOrEmpty(s))))
            .ToArray();

        /// <summary>
        /// Walks clients, sites and locations in the same nesting order as Paths, so the asset
        /// sequence lines up with the path array.
        /// </summary>
        public static IEnumerable<Asset> Assets(PatDataset data) =>
            data.Clients.SelectMany(c => c.Sites).SelectMany(s => s.Locations).SelectMany(l => l.Assets);

        /// <summary>"Client/Site/Location/AssetId" of each asset.</summary>
        public static string[] Paths(PatDataset data) =>
            (from c in data.Clients from s in c.Sites from l in s.Locations from a in l.Assets
             select $"{c.Name}/{s.Name}/{l.Name}/{a.AssetId}").ToArray();
    }

    /// <summary>The formats print and parse numbers with the current culture: the tests run in the invariant one.</summary>
    public abstract class InvariantCultureTests : IDisposable
    {
        private readonly CultureInfo _culture = CultureInfo.CurrentCulture;
        protected InvariantCultureTests() => CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        public void Dispose() => CultureInfo.CurrentCulture = _culture;
    }
}
