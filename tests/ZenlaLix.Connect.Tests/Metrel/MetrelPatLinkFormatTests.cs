/*
 * Checks the PatLink CSV format, fetched by its fingerprint name. It reads a header row and one
 * row per test, with the project as client, the building as site and the Location column as
 * location. Rows sharing a tag merge into one asset with one test per row. Test columns such as
 * Visual, Earth bond, Insulation and LN cross hold either a value followed by a status, or a
 * status alone.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using ZenlaLix.Connect.Core;
using ZenlaLix.Dal;
using ZenlaLix.Dal.Exceptions;

namespace ZenlaLix.Connect.Tests.Metrel
{
    public class MetrelPatLinkFormatTests
    {
        /// <summary>
        /// The first row's retest date is one year after its test date and carries an offset; the
        /// test expects a 12-month period. The second row has no retest date, a .000 fraction on
        /// its time and a Skip status.
        /// </summary>
        private const string Csv = "Project,Building,Tag,Name,Status,User,Test date,Retest date,Location,Activity,Comment,Repair,Visual,Earth bond,Insulation,LN cross,Make,Serial #\r\n" +
            "Acme,HQ,PC-001,Kettle,Pass,J. Smith,2024-03-15T10:30:00,2025-03-15T00:00:00+01:00,Kitchen,PAT,Lid loose,,Pass,0.05ohm   Pass,>299Mohm   Pass,---,Bosch,SN1\r\n" +
            "Acme,HQ,PC-001,Kettle,Fail,J. Smith,2024-09-15T10:30:00.000,,Kitchen,PAT,,,Fail,Skip,0.50Mohm   Fail,LN cross   Pass,Bosch,SN1\r\n";

        private static PatDataset Parse(string text) =>
            DevicesAndFormatsManager.GetFormatFromFingerprint("MetrelPatLinkFormat").ParseStream(new MemoryStream(Encoding.UTF8.GetBytes(text)));

        [Fact]
        public void PatLink_ReadsProjectsBuildingsLocationsAndEachTestsResults()
        {
            var client = Parse(Csv).Clients.Single();
            var location = client.Sites.Single().Locations.Single();
            Assert.Equal(("Acme", "HQ", "Kitchen"), (client.Name, client.Sites.Single().Name, location.Name));

            var asset = location.Assets.Single();
            Assert.Equal(("PC-001", "Kettle", "Bosch", "SN1", 12, 1), (asset.AssetId, asset.Description, asset.Make, asset.SerialNumber, asset.RetestPeriod, asset.RetestPeriodUnitId));
            // Pass, Fail and Skip are expected back as P, F and S. The --- cell stays as a result
            // with status S, and the > is dropped from >299Mohm.
            Assert.Equal(new[]
            {
                "2024-03-15 10:30 J. Smith PAT Lid loose: Visual P | Earth bond P 0.05ohm | Insulation P 299Mohm | LN cross S ---",
                "2024-09-15 10:30 J. Smith PAT : Visual F | Earth bond S | Insulation F 0.50Mohm | LN cross P",
            }, asset.Tests.Select(t => $"{t.Date:yyyy-MM-dd HH:mm} {t.Person} {t.Name} {t.Notes}: " +
                string.Join(" | ", t.TestResults.Select(r => $"{r.Description} {r.StatusId} {r.Result}{r.Unit}".Trim()))));
        }

        [Fact]
        public void PatLink_RefusesAFileOfAnotherKindAndAnUnknownStatus()
        {
            // Text starting with a zip signature, and a status word outside the known ones, are
            // both expected to raise FriendlyException.
            Assert.Throws<FriendlyException>(() => Parse("PK\u0003\u0004 not a csv"));
            Assert.Throws<FriendlyException>(() => Parse(Csv.Replace("0.05ohm   Pass", "0.05ohm   Maybe")));
        }
    }
}
