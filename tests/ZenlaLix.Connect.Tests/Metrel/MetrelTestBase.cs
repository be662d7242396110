/*
 * Gives the Metrel format tests their shared setup. Each instance switches the thread's culture to
 * the invariant one, and Dispose puts the saved culture back. Zip packs name/text pairs into a
 * rewound in-memory archive, and Results flattens a test's results into one string.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using ZenlaLix.Dal;

namespace ZenlaLix.Connect.Tests.Metrel
{
    /// <summary>
    /// Builds the .padfx zips the Metrel formats read and lists a test's results; Measurement parses numbers with the current culture.
    /// </summary>
    public abstract class MetrelTestBase : IDisposable
    {
        private readonly CultureInfo _culture = CultureInfo.CurrentCulture;
        protected MetrelTestBase() => CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        public void Dispose() => CultureInfo.CurrentCulture = _culture;

        protected static MemoryStream Zip(params (string Name, string Text)[] entries)
        {
            var ms = new MemoryStream();
            // leaveOpen is true, so disposing the archive (which writes its central directory)
            // leaves the MemoryStream usable. Entry writers use UTF-8 without a byte order mark.
            using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
                foreach (var (name, text) in entries)
                    using (var writer = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false)))
                        writer.Write(text);
            ms.Position = 0;
            return ms;
        }

        protected static string Results(Test test) => string.Join(" | ", test.TestResults.Select(r => $"{r.Description}:{r.StatusId}:{r.Result}{r.Unit}:{r.Limit}"));
    }
}
