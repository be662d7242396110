/*
 * Parses a CSV file with a header row in which each record is one tested asset. All the assets go
 * into a single new client, site and location. Every asset and test in a run shares one timestamp,
 * taken when parsing starts, which is used both in the generated asset ids and as the test date.
 * Column 1 selects the asset kind, and the remaining columns become earth continuity, insulation
 * and polarity results. Pass and fail text is mapped through GetStatusId.
 */
using CsvHelper.Configuration.Attributes;
using ZenlaLix.Connect.Core.Models.MemoryPat;
using System.IO;
using System.Linq;
using System;
using ZenlaLix.Dal;
using ZenlaLix.Connect.Core.Interfaces;
using ZenlaLix.Connect.Core.Tools;
using System.Collections.Generic;
using NLog;

namespace ZenlaLix.Connect.Core.Formats
{
    public class MemoryPatFormat : IFormat, IFileFormat
    {
        public string FileExtension => "csv";
        public string Fingerprint => "MemoryPatFormat";

        public void ConfigureFromFingerprint(string fingerprint)
        {
            if (fingerprint != Fingerprint)
                throw new ArgumentOutOfRangeException("fingerprint");
        }

        public PatDataset ParseStream(Stream stream, EventHandler<StreamParseProgressEventArgs> streamParseProgressEvent = null)
        {
            var data = new List<String[]>();
            using (var sr = new StreamReader(stream))
            using (var parser = new CsvHelper.CsvReader(sr, new CsvHelper.Configuration.CsvConfiguration(System.Globalization.CultureInfo.InvariantCulture) { HasHeaderRecord = true }))
            {
                // The first record is read and discarded as the header; every later record is
                // kept.
                parser.Read();//ignore header
                while (parser.Read())
                    data.Add(parser.Context.Record.ToArray());
            }

            // The file carries no client, site or location data, so one unnamed client, site and
            // location receive every asset.
            var clients = new List<Client>();
            var client = new Client();
            clients.Add(client);
            var site = new Site();
            client.Sites.Add(site);
            var location = new Location();
            site.Locations.Add(location);

            var date = DateTime.Now;
            var logger = LogManager.GetCurrentClassLogger();
            foreach (var row in data.AsEnumerable())
            {
                Asset asset = new Asset()
                {
                    AssetId = $"{date:yyyy-MM-dd HH:mm:ss} test {int.Parse(row[0]):0000}"
                };
                switch (row[1])
                {
                    case "Power Cord":
                        asset.Description = "Power Cord (" + row[4] + "m)";
                        break;
                    case "Class 1":
                        asset.Description = "Class 1 device";
                        asset.ClassId = 1;
                        break;
                    case "Class 2":
                        asset.Description = "Class 2 device";
                        asset.ClassId = 2;
                        break;
                    default:
                        // Unknown kinds are only logged. The asset is still added, with no
                        // description or class.
                        logger.Warn("Unknown Test type: " + row[1]);
                        break;
                }
                location.Assets.Add(asset);

                Test test = new Test()
                {
                    Date = date
                };
                asset.Tests.Add(test);

                if (row[3] != "")
                    test.Notes = "Power " + row[3];

                // Earth continuity is recorded only when column 5 has a reading.
                if (row[5] != "")
                {
                    String limit;
                    // Column 4 (the cord length in metres for power cords) selects the limit: 1
                    // gives 0.1 Ohm, then each further 5 adds 0.1, up to 50 → 1.1 Ohm. Unlisted
                    // values give a null limit, and non-numeric text throws.
                    switch (int.Parse(row[4]))
                    {
                        case 1:
                            limit = "0.1 Ohm";
                            break;
                        case 5:
                            limit = "0.2 Ohm";
                            break;
                        case 10:
                            limit = "0.3 Ohm";
                            break;
                        case 15:
                            limit = "0.4 Ohm";
                            break;
                        case 20:
                            limit = "0.5 Ohm";
                            break;
                        case 25:
                            limit = "0.6 Ohm";
                            break;
                        case 30:
                            limit = "0.7 Ohm";
                            break;
                        case 35:
                            limit = "0.8 Ohm";
                            break;
                        case 40:
                            limit = "0.9 Ohm";
                            break;
                        case 45:
                            limit = "1.0 Ohm";
                            break;
                        case 50:
                            limit = "1.1 Ohm";
                            break;
                        default:
                            limit = null;
                            break;
                    }
                    test.TestResults.Add(new TestResult { Description = "Earth Continuity", StatusId = GetStatusId(row[6]), Result = row[5], Unit = "mOhm", Limit = limit });
                }

                // Insulation is always added. Its description includes the test voltage from
                // column 7, for example "Insulation Resistance (500V)".
                test.TestResults.Add(new TestResult { Description = "Insulation Resistance (" + row[7] + "V)", StatusId = GetStatusId(row[9]), Result = row[8], Unit = "MOhm" });
                // Polarity is added only when its column is non-empty.
                if (row[10] != "")
                {
                    test.TestResults.Add(new TestResult { Description = "Polarity", StatusId = GetStatusId(row[10]) });
                }
            }

            return new PatDataset(clients);
        }

        /// <summary>
        /// Case-insensitive: "PASS" and "pass" both give "P". Any other text, including empty,
        /// gives a null status rather than an error.
        /// </summary>
        private static string GetStatusId(string value)
        {
            switch (value.ToLowerInvariant())
            {
                case "pass":
                    return "P";
                case "fail":
                    return "F";
                default:
                    return null;
            }
        }

    }
}
