using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using ZenlaLix.Connect.Core;
using ZenlaLix.Dal;

namespace ZenlaLix.Connect.Tests.Files
{
    /// <summary>
    /// Reads sample files the way the program does (format from its fingerprint, then ParseStream) and describes the result.
    /// </summary>
    internal static class FileSamples
    {
        public static PatDataset Parse(string fingerprint, byte[] file)
            => DevicesAndFormatsManager.GetFormatFromFingerprint(fingerprint).ParseStream(new MemoryStream(file));

        public static PatDataset Parse(string fingerprint, string text) => Parse(fingerprint, Encoding.UTF8.GetBytes(text));

        /// <summary>Each asset as "client/site/location/asset id".</summary>
        public static string[] Paths(PatDataset data)
            => (from c in data.Clients from s in c.Sites from l in s.Locations from a in l.Assets
                select $"{c.Name}/{s.Name}/{l.Name}/{a.AssetId}").ToArray();

        public static Asset Asset(PatDataset data, string assetId)
            => data.Clients.SelectMany(c => c.Sites).SelectMany(s => s.Locations).SelectMany(l => l.Assets).Single(a => a.AssetId == assetId);

        /// <summary>A test's results as "description=result unit:status".</summary>
        public static string[] Results(Test test)
            => test.TestResults.Select(r => $"{r.Description}={r.Result}{(string.IsNullOrEmpty(r.Unit) ? "" : " " + r.Unit)}:{r.StatusId}").ToArray();

        /// <summary>The retest periods as "period unit / visual period unit".</summary>
        public static string Retest(Asset asset)
            => $"{asset.RetestPeriod} {Unit(asset.RetestPeriodUnitId)}" + (asset.RetestPeriodVisual == null ? "" : $" / {asset.RetestPeriodVisual} {Unit(asset.RetestPeriodVisualUnitId)}");

        private static string Unit(int? id) => id switch
        {
            null => "",
            (int)RetestPeriodUnitEnum.Months => "months",
            (int)RetestPeriodUnitEnum.Weeks => "weeks",
            (int)RetestPeriodUnitEnum.Days => "days",
            _ => ((RetestPeriodUnitEnum)id).ToString(),
        };

        /// <summary>A SQLite file holding an Access database's tables, as the OleDb stand-in reads it.</summary>
        public static byte[] AccessDatabase(params string[] statements)
        {
            var path = Path.GetTempFileName();
            try
            {
                using (var connection = new SQLiteConnection($"Data Source={path};Pooling=False"))
                {
                    connection.Open();
                    foreach (var sql in statements)
                        using (var command = new SQLiteCommand(sql, connection))
                            command.ExecuteNonQuery();
                }
                return System.IO.File.ReadAllBytes(path);
            }
            finally
            {
                System.IO.File.Delete(path);
            }
        }
    }
}
