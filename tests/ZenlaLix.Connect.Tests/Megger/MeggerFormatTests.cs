/*
 * Exercises the Megger formats end to end. These are the CSV export and the SQLite database that
 * PAT410 detects, the Pat4DV serial download read from a fake tester, and the database the writer
 * produces and then reads back. Datasets are built in code from one client, site, location and
 * kettle with one test group, and results are compared as bar-joined strings from R. Tests that
 * write a database edit it with SQL before parsing it back through the device. Each test gets its
 * own temporary directory and runs under the invariant culture, and Dispose undoes both.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using File = System.IO.File;
using ZenlaLix.Connect.Core.Devices.Megger;
using ZenlaLix.Connect.Core.Formats;
using ZenlaLix.Connect.Core.Formats.Megger;
using ZenlaLix.Dal;

namespace ZenlaLix.Connect.Tests.Megger
{
    /// <summary>
    /// xUnit creates an instance for each test and calls Dispose after it, so the culture and
    /// directory set up in the constructor belong to that one test.
    /// </summary>
    public sealed class MeggerFormatTests : IDisposable
    {
        /// <summary>
        /// The culture in force before the test, restored in Dispose even if the test changed it.
        /// </summary>
        private readonly CultureInfo _culture = CultureInfo.CurrentCulture;
        /// <summary>
        /// A new Guid for each instance keeps separate tests from sharing a directory.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "megger-" + Guid.NewGuid());

        public MeggerFormatTests()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            CultureInfo.CurrentCulture = _culture;
            // Deletes recursively, removing every database the test wrote.
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Opens a sample from Samples/Megger under the test assembly's base directory.
        /// </summary>
        private static Stream Sample(string name) => File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Samples", "Megger", name));

        /// <summary>
        /// Description, status, result, unit, limit and output, separated by bars; a null field
        /// prints as empty.
        /// </summary>
        private static string R(TestResult r) => $"{r.Description}|{r.StatusId}|{r.Result}|{r.Unit}|{r.Limit}|{r.Output}";

        /// <summary>
        /// Single at each level fails the test if the parse produced more than one client, site,
        /// location or asset.
        /// </summary>
        private static Asset OnlyAsset(PatDataset data) => data.Clients.Single().Sites.Single().Locations.Single().Assets.Single();

        /// <summary>
        /// The client address has three CRLF lines. The site address is optional, so the round-trip
        /// test can pass a longer one.
        /// </summary>
        private static PatDataset Dataset(Asset asset, string siteAddress = null) => new PatDataset(new List<Client>
        {
            new Client { Name = "Acme Ltd", Address = "1 High Street\r\nTown\r\nAB1 2CD", Sites = { new Site { Name = "Head Office", Address = siteAddress, Locations = { new Location { Name = "Kitchen", Assets = { asset } } } } } }
        })
        {
            // One group, IT, with a bond test repeated twice and a leakage test, placed at
            // position 3 of category 1.
            TestGroups = new List<MeggerGroup>
            {
                new MeggerGroup
                {
                    Name = "IT", Description = "Kettles", Class = 1, VoltageOutput = 230, MeggerGroupTests = new List<MeggerGroupTest>
                    {
                        new MeggerGroupTest { TestType = (int)MeggerTestResultType.Bond, Repetition = 2, SubType = 0, Limit = 0.1 },
                        new MeggerGroupTest { TestType = (int)MeggerTestResultType.Leakage, Duration = 5, SubType = 1, Limit = 0.75 }
                    }
                }
            },
            TestGroupPositions = new List<MeggerGroupPosition> { new MeggerGroupPosition { GroupName = "IT", Category = 1, Position = 3 } }
        };

        /// <summary>
        /// Unit 1 is months and unit 2 is weeks, as the retest cases use them. The visual period
        /// stays unset unless it is given.
        /// </summary>
        private static Asset Kettle(int? period = 12, int? unit = 1, int? visual = null, int? visualUnit = null) => new Asset
        {
            AssetId = "A001", Description = "Kettle", SerialNumber = "SN9", Fuse = 13, Notes = "Load VA Rating: 2000", TestGroup = "IT", ClassId = 1,
            RetestPeriod = period, RetestPeriodUnitId = unit, RetestPeriodVisual = visual, RetestPeriodVisualUnitId = visualUnit
        };

        /// <summary>
        /// Runs each statement in turn on one connection to an existing database file.
        /// </summary>
        private static void Sql(string file, params string[] statements)
        {
            using var con = new SQLiteConnection("Data Source=" + file);
            con.Open();
            foreach (var statement in statements) new SQLiteCommand(statement, con).ExecuteNonQuery();
        }

        /// <summary>
        /// Copies the file into memory, checks that PAT410 detects it as the SQLite format, and
        /// then parses the same stream it inspected.
        /// </summary>
        private static PatDataset ParseThroughDevice(string file)
        {
            using var stream = new MemoryStream(File.ReadAllBytes(file));
            var format = new PAT410().GetFormat(stream);
            Assert.IsType<MeggerSqliteDbFormat>(format);
            return format.ParseStream(stream);
        }

        [Fact]
        public void PAT410_GetFormat_ParsesACsvExport()
        {
            using var stream = Sample("pat4xx.csv");
            var format = new PAT410().GetFormat(stream);
            // PAT410 recognises the CSV from the stream's content and returns the CSV format.
            Assert.IsType<MeggerCsvFormat>(format);

            var client = format.ParseStream(stream).Clients.Single();
            var site = client.Sites.Single();
            // The sample has more than one location, so the kettle is looked up under Kitchen.
            var asset = site.Locations.Single(l => l.Name == "Kitchen").Assets.Single();
            // The address lines are joined with Environment.NewLine, and the client's postcode
            // stays in the address behind a 'Post Code' label.
            Assert.Equal($"1 High Street{Environment.NewLine}Post Code AB1 2CD{Environment.NewLine}", client.Address);
            Assert.Equal(("Head Office", "AB1 3EF"), (site.Name, site.Postcode));
            Assert.Equal(("A001", "SN9", "Kettle", 13.0, 1), (asset.AssetId, asset.SerialNumber, asset.Description, asset.Fuse, asset.ClassId));
            // Retest in months; the visual retest's "W" is weeks.
            Assert.Equal((12, 1, 2, 2), (asset.RetestPeriod, asset.RetestPeriodUnitId, asset.RetestPeriodVisual, asset.RetestPeriodVisualUnitId));

            // First and Last rely on the tests keeping the sample's row order.
            var first = asset.Tests.First();
            Assert.Equal(new DateTime(2024, 3, 5, 14, 30, 0), first.Date);
            Assert.Equal(("PAT450", "101234", "IT", "JS", "Lid loose"), (first.InstrumentType, first.InstrumentSerial, first.TestCode1, first.Person, first.Notes));
            Assert.Equal(new[]
            {
                "Bond|P|.05|Ohms|0.10|", "Bond|P|.07|Ohms|0.10|", "Bond Current|I|25|A||",
                "Insulation|P|>299|MOhms|1.00|", "Insulation Voltage|I|500|V||",
                "Touch Leakage|P|.12|mA|0.25|", "Touch Leakage Voltage|I|230|V||",
                "Load|P|1.2|KVa|3.00|", "Polarity|P||||",
                "Visual Case|P||||", "Visual Plug|P||||", "Visual Lead|P||||", "Visual Switch|P||||", "Visual Socket|P||||",
                "Visual Environment|P||||", "Visual Suitability|P||||", "Visual Other|F||||", "Visual Check|P||||"
            }, first.TestResults.Select(R));
            // Skipped and empty results are left out.
            Assert.Equal(new[] { "Bond|F|.9|Ohms|0.10|", "Bond Current|I|25|A||", "Polarity|P||||" }, asset.Tests.Last().TestResults.Select(R));
        }

        [Fact]
        public void Pat4DV_ReadsTheSerialDownloadAndParsesIt()
        {
            // Each queued line is one reply to the device. The A lines carry the two tests, and
            // '~' ends the download.
            var tester = new FakePat4(
                "C,1,Acme Ltd,1 High Street,Town,AB1 2CD",
                "S,1,1,0,Head Office,2 Mill Lane,Town,AB1 3EF",
                // group IT: 230V class I, tests visual, continuity, polarity, bond, insulation, operation, leakage; limit codes 1, 3, 1, 7, 3
                "G,IT,2,Kettles,127,1,3,1,7,3",
                "U,1,JS",
                "P,PRE",
                "D,10,1,A001,IT,SN9,Kettle,Kitchen,0,0,12,0,160",
                "A,10,050324,1430,1,24,254,0.05,0.07,-,>,1.2,4.1,0,0",
                "A,10,060325,0905,1,0,-,-,-,-,-,>,>,0,4",
                "~");
            var device = new Pat4DV();
            // The fake is passed as both arguments, so what the device sends and what it reads go
            // through the same object.
            var stream = device.ReadStream(tester, tester);
            // Rewinds the captured download so ParseStream reads it from its first byte.
            stream.Position = 0;

            var data = device.Formats.Single().ParseStream(stream);

            // One 'S' and then nine carriage returns, one for each queued line including '~', show
            // that the device asked for each line exactly once.
            Assert.Equal("S" + new string('\r', 9), tester.Sent.ToString());
            var client = data.Clients.Single();
            var site = client.Sites.Single();
            var asset = OnlyAsset(data);
            Assert.Equal(("Acme Ltd", "1 High Street\r\nTown\r\nAB1 2CD"), (client.Name, client.Address));
            Assert.Equal(("Head Office", "2 Mill Lane\r\nTown\r\nAB1 3EF", "Kitchen"), (site.Name, site.Address, site.Locations.Single().Name));
            // The D line supplies the asset, and its location name becomes the site's only
            // location.
            Assert.Equal(("A001", "SN9", "Kettle", 12, 1, 13.0, 1), (asset.AssetId, asset.SerialNumber, asset.Description, asset.RetestPeriod, asset.RetestPeriodUnitId, asset.Fuse, asset.ClassId));

            // The A line's date and time fields become the test's DateTime, and the group and user
            // fill TestCode1 and Person.
            var test = asset.Tests.First();
            Assert.Equal((new DateTime(2024, 3, 5, 14, 30, 0), "IT", "JS"), (test.Date, test.TestCode1, test.Person));
            Assert.Equal(new[]
            {
                // continuity is the last reading made, against the earth bond limit as the group tests earth bond
                "Polarity|P||||", "Continuity|P|.07|Ohm|0.10|", "Insulation|P|>50|MOhm|1.00|", "Load|P|1.2|KVA|3000|", "Leakage|F|4.1|mA|3.50|",
                "Visual - Environment OK?|F||||", "Visual - Mains Lead OK?|P||||", "Visual - Mains Plug OK?|P||||", "Visual - On/Off Switch OK?|P||||",
                "Visual - Case OK?|P||||", "Visual - Everything Else OK?|P||||", "Visual - Suitability OK?|P||||", "Visual - Supply Socket OK?|P||||", "Visual|F||||"
            }, test.TestResults.Select(R));
            // "-" marks a test not made, ">" a reading out of range.
            Assert.Equal(new[] { "Polarity|F||||", "Load|F|>3000|KVA|3000|", "Leakage|F|>|mA|3.50|" }, asset.Tests.Last().TestResults.Select(R));
            // A group line that differs only in its fifth field is expected to report polarity and
            // insulation tests but no earth-leakage test.
            var polarityAndInsulation = new Core.Models.Megger.GroupInfo("G,IT,2,Kettles,20,1,3,1,7,3".Split(','));
            Assert.Equal((true, true, false), (polarityAndInsulation.HasTestPolarity, polarityAndInsulation.HasTestInsulation, polarityAndInsulation.HasTestEarthLeak));

            // Rereads the same bytes under a culture whose decimal separator is a comma. Both
            // sequences are enumerated inside Assert.Equal after the switch, so the check compares
            // parsed values printed under one culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            Assert.Equal(test.TestResults.Select(R), OnlyAsset(device.Formats.Single().ParseStream(new MemoryStream(stream.ToArray()))).Tests.First().TestResults.Select(R));
        }

        [Fact]
        public void PAT410_ParsesTheTestersDatabaseWithItsTestsAndResults()
        {
            // Writes the upload database. The file name drops the space and '!' from the given
            // name.
            var file = new PAT410().UploadFormat.Write(Dataset(Kettle()), _dir, "Acme Ltd!");
            Assert.Equal(Path.Combine(_dir, "AcmeLtd.db"), file);
            // The test date is stored as Unix seconds in UTC, so it reads back as the same
            // wall-clock time.
            var date = new DateTimeOffset(2024, 3, 5, 14, 30, 0, TimeSpan.Zero).ToUnixTimeSeconds();
            // Adds one test and its individual results to the written database, column by column.
            Sql(file,
                $"INSERT INTO TestResult VALUES(1, 1, {date}, 1, 0, 'Lid loose', 'JS', NULL)",
                "INSERT INTO IndividualTestResult VALUES(1, NULL, 1, 1, 0, 0, 1, 0)",
                "INSERT INTO IndividualTestResult VALUES(2, '0.05', 1, 1, 0, 0.1, 1, 0)",
                "INSERT INTO IndividualTestResult VALUES(5, '0.80', 1, 2, 1, 0.75, 1, 0)",
                "INSERT INTO IndividualTestResult VALUES(6, '1200', 1, 1, 0, 0, 1, 0)",
                "INSERT INTO IndividualTestResult VALUES(9, NULL, 1, 3, 0, 0, 1, 0)");

            var data = ParseThroughDevice(file);

            var test = OnlyAsset(data).Tests.Single();
            // The test name joins the group's description and name as 'Kettles [IT]'.
            Assert.Equal((new DateTime(2024, 3, 5, 14, 30, 0), "Lid loose", "JS", "Kettles [IT]"), (test.Date, test.Notes, test.Person, test.Name));
            // An Output Voltage row comes from the group's 230 V setting. The 0.80 leakage reading
            // against the 0.75 limit is expected as F, and the RCD row is S.
            Assert.Equal(new[]
            {
                "Output Voltage|I||||230V", "Visual|P||||", "Bond|P|0.05||0.1|", "Leakage|F|0.80||0.75|", "Load|P|1200|||", "RCD|S||||"
            }, test.TestResults.Select(R));
        }

        [Theory]
        [InlineData(MeggerFileVersion.v1_04)]
        [InlineData(MeggerFileVersion.v1_05)]
        public void WriteStream_WritesADatabaseThatParsesBackTheSame(MeggerFileVersion version)
        {
            // A site address of five lines plus a postcode, more lines than the database holds.
            var written = Dataset(Kettle(12, 1, 3, 1), "a\r\nb\r\nc\r\nd\r\ne\r\nAB1 3EF");

            // Writes the dataset to a stream for the given file version, then lets PAT410 detect
            // the format before parsing.
            var stream = new MeggerSqliteDbFormat(version).WriteStream(written);
            var data = new PAT410().GetFormat(stream).ParseStream(stream);

            var client = data.Clients.Single();
            var site = client.Sites.Single();
            Assert.Equal(("Acme Ltd", "1 High Street\r\nTown\r\nAB1 2CD"), (client.Name, client.Address));
            // The database holds four address lines and a postcode: further lines join the fourth.
            Assert.Equal(("Head Office", "a\r\nb\r\nc\r\nd, e\r\nAB1 3EF"), (site.Name, site.Address));
            var asset = OnlyAsset(data);
            var kettle = OnlyAsset(written);
            Assert.Equal(
                (kettle.AssetId, kettle.Description, kettle.SerialNumber, kettle.Fuse, kettle.Notes, kettle.TestGroup, kettle.ClassId, kettle.RetestPeriod, kettle.RetestPeriodUnitId, kettle.RetestPeriodVisual, kettle.RetestPeriodVisualUnitId),
                (asset.AssetId, asset.Description, asset.SerialNumber, asset.Fuse, asset.Notes, asset.TestGroup, asset.ClassId, asset.RetestPeriod, asset.RetestPeriodUnitId, asset.RetestPeriodVisual, asset.RetestPeriodVisualUnitId));
            // The written dataset has no tests, so none come back.
            Assert.Empty(asset.Tests);

            // The tester's own "(SELECT)" group is added for assets without a group.
            Assert.Equal(new[] { "IT", "(SELECT)" }, data.TestGroups.Select(g => g.Name));
            var group = data.TestGroups[0];
            Assert.Equal(("Kettles", (byte)1, 230), (group.Description, group.Class, group.VoltageOutput));
            // Group tests are compared in order, field by field, as tuples.
            Assert.Equal(written.TestGroups[0].MeggerGroupTests.Select(t => (t.TestType, t.Duration, t.Repetition, t.SubType, t.Limit)),
                group.MeggerGroupTests.Select(t => (t.TestType, t.Duration, t.Repetition, t.SubType, t.Limit)));
            Assert.Equal(("IT", 1, 3), data.TestGroupPositions.Select(p => (p.GroupName, p.Category, p.Position)).Single());
        }

        /// <summary>
        /// Each case gives the period written, the RetestFrequency code stored and what is read
        /// back. A visual period equal to the full one is dropped on reading. For example, 26 weeks
        /// is stored as 6 and read back as 6 months, so weeks do not come back as weeks.
        /// </summary>
        [Theory]
        [InlineData(12, 1, null, null, 12, 12, null, 0)]   // months
        [InlineData(26, 2, null, null, 6, 6, null, 0)]     // weeks, written as months
        [InlineData(12, 1, 12, 1, 12, 12, null, 0)]       // a visual retest as often as the full one needs no code
        [InlineData(26, 2, 26, 2, 6, 6, null, 0)]         // also in weeks
        [InlineData(12, 1, 3, 1, 216, 12, 3, 1)]          // full and visual retests in months
        public void RetestFrequency_IsEncodedAndDecodedThroughItsCodes(int period, int unit, int? visual, int? visualUnit, long code, int readPeriod, int? readVisual, int readVisualUnit)
        {
            var file = new MeggerSqliteDbFormat().Write(Dataset(Kettle(period, unit, visual, visualUnit)), _dir, "retest");

            using (var con = new SQLiteConnection("Data Source=" + file))
            {
                con.Open();
                // ExecuteScalar returns the INTEGER column as a long, matching the long code
                // parameter.
                Assert.Equal(code, new SQLiteCommand("SELECT RetestFrequency FROM Asset", con).ExecuteScalar());
            }
            var asset = OnlyAsset(ParseThroughDevice(file));
            Assert.Equal((readPeriod, 1, readVisual, readVisualUnit), (asset.RetestPeriod, asset.RetestPeriodUnitId, asset.RetestPeriodVisual, asset.RetestPeriodVisualUnitId));
        }

        [Fact]
        public void Write_RefusesARetestFrequencyTheTesterCannotHold()
        {
            var format = new MeggerSqliteDbFormat();

            // A 12-month full retest with a 2-month visual retest has no code. The error names the
            // asset and wraps an exception of the same type.
            var ex = Assert.Throws<UnencodableRetestPeriodException>(() => format.Write(Dataset(Kettle(12, 1, 2, 1)), _dir, "a"));
            Assert.StartsWith("Asset A001: Cannot encode this retest frequency", ex.Message);
            Assert.IsType<UnencodableRetestPeriodException>(ex.InnerException);
            // A 200-month full period throws ArgumentOutOfRangeException instead.
            Assert.Throws<ArgumentOutOfRangeException>(() => format.Write(Dataset(Kettle(200)), _dir, "b"));
        }

        [Fact]
        public void Read_RejectsCodesItDoesNotKnow()
        {
            var format = new MeggerSqliteDbFormat();
            var unknownResult = format.Write(Dataset(Kettle()), _dir, "result");
            // A result row whose type code the reader does not know.
            Sql(unknownResult, "INSERT INTO TestResult VALUES(1, 1, 0, 1, 0, NULL, NULL, NULL)", "INSERT INTO IndividualTestResult VALUES(2, '0.05', 1, 4, 0, 0, 1, 0)");
            var unknownRetest = format.Write(Dataset(Kettle()), _dir, "retest");
            // A RetestFrequency code the reader does not know.
            Sql(unknownRetest, "UPDATE Asset SET RetestFrequency = 229");

            // Both unknown codes are refused with NotImplementedException rather than skipped.
            Assert.Throws<NotImplementedException>(() => ParseThroughDevice(unknownResult));
            Assert.Throws<NotImplementedException>(() => ParseThroughDevice(unknownRetest));
        }

        [Fact]
        public void Formats_RejectAFileOfTheWrongKind()
        {
            using var csv = Sample("pat4xx.csv");
            using var download = new MemoryStream(Encoding.ASCII.GetBytes("C,1,Acme Ltd,a,b,c\r\nX,1\r\n~"));

            // Each format gets another format's input. The CSV export is not a SQLite database,
            // the Pat4DV parser meets a row type it does not know, and the download text lacks the
            // CSV export's headers.
            Assert.Throws<ArgumentException>(() => new MeggerSqliteDbFormat().ParseStream(csv));
            Assert.Equal("Unknown row type.", Assert.Throws<Exception>(() => new MeggerPat4DVFormat().ParseStream(csv)).Message);
            Assert.Throws<CsvHelper.HeaderValidationException>(() => new MeggerCsvFormat().ParseStream(download));
        }

        /// <summary>A PAT4 on a serial line: it answers each carriage return with its next line.</summary>
        private sealed class FakePat4 : Stream
        {
            /// <summary>
            /// Replies still to be sent, each ending in CRLF except the final '~'.
            /// </summary>
            private readonly Queue<string> _lines;
            /// <summary>
            /// The reply being read, and how far into it Read has got.
            /// </summary>
            private byte[] _pending = new byte[0];
            private int _position;
            /// <summary>
            /// Everything the device under test wrote, in order.
            /// </summary>
            public readonly StringBuilder Sent = new StringBuilder();

            public FakePat4(params string[] lines) => _lines = new Queue<string>(lines.Select(l => l == "~" ? l : l + "\r\n"));

            public override int Read(byte[] buffer, int offset, int count)
            {
                // Returns at most what remains of the current reply. Once that is used up, Read
                // returns 0 until another carriage return is written.
                var n = Math.Min(count, _pending.Length - _position);
                Array.Copy(_pending, _position, buffer, offset, n);
                _position += n;
                return n;
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                var text = Encoding.ASCII.GetString(buffer, offset, count);
                Sent.Append(text);
                // Only a write of exactly '\r' loads the next reply. Dequeue throws once the queue
                // is empty, so the device must not ask for more after '~'.
                if (text == "\r") (_pending, _position) = (Encoding.ASCII.GetBytes(_lines.Dequeue()), 0);
            }

            public override bool CanRead => true;
            public override bool CanSeek => false;
            public override bool CanWrite => true;
            /// <summary>
            /// Length, Position, Seek and SetLength are unsupported, as on a serial line.
            /// </summary>
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public override void Flush() { }
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
        }
    }
}
