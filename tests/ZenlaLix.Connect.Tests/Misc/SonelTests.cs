/*
 * Tests the two Sonel readers. The serial format is fed hand-built binary downloads: an 8-byte
 * instrument id followed by fixed 262-byte memory records that Record lays out field by field. The
 * fingerprint tells the format those two lengths. The file format is fed a real SQLite database
 * that Database builds from a SQL script of Tree, Tests and Value tables, and the Theory appends
 * one SQL change to provoke each error message.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using static ZenlaLix.Connect.Tests.Misc.MiscSamples;

namespace ZenlaLix.Connect.Tests.Misc
{
    public sealed class SonelTests : InvariantCultureTests
    {
        /// <summary>
        /// The trailing space makes the id exactly 8 ASCII bytes, the DeviceIdentificationLength
        /// named in the fingerprint.
        /// </summary>
        private const string Id = "PAT-806 ";
        private const string SerialFingerprint = "SonelSerialFormat:DeviceIdentificationLength:8, MemoryResultLength:262";

        // Result flag bits (FieldStructure's UlResult) and measure types (UcMeasureType).
        private const int EyePass = 0, RpeFail = 3, Riso500Pass = 8, IsubPass = 10, Pass = 28, Fail = 29;

        /// <summary>One 262-byte memory record: flags, test type, measurements (type, limit, value), date, retest, bank and cell.</summary>
        private static byte[] Record(byte testType, int[] flags, byte bank, byte cell, params (byte type, uint limit, float value)[] measurements)
        {
            // The size matches MemoryResultLength in the fingerprint, and bytes not set below stay
            // zero.
            var r = new byte[262];
            // Each flag is a bit index OR'ed into one mask, written at offset 4 in the machine's
            // byte order. For ClassOne the bits 0, 3, 8 and 29 give 1 + 8 + 256 + 0x20000000 =
            // 0x20000109.
            BitConverter.GetBytes(flags.Aggregate(0u, (m, f) => m | 1u << f)).CopyTo(r, 4);
            // Byte 8 holds the number of measurement slots in use, the count the error message
            // calls ucCounter.
            r[8] = (byte)measurements.Length;
            r[9] = testType;
            // Slot i starts at 18 + 20 * i, with the type at +0, a uint limit at +4 and a float
            // value at +8, so the second slot begins at byte 38.
            for (int i = 0; i < measurements.Length; i++)
            {
                r[18 + i * 20] = measurements[i].type;
                BitConverter.GetBytes(measurements[i].limit).CopyTo(r, 18 + i * 20 + 4);
                BitConverter.GetBytes(measurements[i].value).CopyTo(r, 18 + i * 20 + 8);
            }
            // Read against the comment, the fields run seconds, minutes, hours, day, month and the
            // year less 2000.
            new byte[] { 30, 15, 9, 5, 3, 24 }.CopyTo(r, 252); // 09:15:30 on 5 March 2024
            // The retest period of 12 is stored as a ushort at offset 258 and comes back as 12
            // with unit id 1.
            BitConverter.GetBytes((ushort)12).CopyTo(r, 258);
            // Bank and cell become the asset id, as in Bank 1, cell 2.
            r[260] = bank;
            r[261] = cell;
            return r;
        }

        /// <summary>
        /// A download is 8 + 262 * n bytes, and any other length fails the length check.
        /// </summary>
        private static byte[] Download(params byte[][] records) => Encoding.ASCII.GetBytes(Id).Concat(records.SelectMany(r => r)).ToArray();

        /// <summary>
        /// ClassOne has test type 2 (Class I), a failing RPE of 0.5 against a limit of 300 and an
        /// insulation value of 2.5e8. ClassTwo has type 3 and one ISUB value of 0.0009765625, which
        /// is 2 to the power -10 and so exact in a float.
        /// </summary>
        private static readonly byte[] ClassOne = Record(2, new[] { EyePass, RpeFail, Riso500Pass, Fail }, 1, 2, (1, 0, 0), (2, 300, 0.5f), (5, 1000, 2.5e8f));
        private static readonly byte[] ClassTwo = Record(3, new[] { EyePass, IsubPass, Pass }, 1, 3, (1, 0, 0), (6, 1000, 0.0009765625f));

        [Fact]
        public void SonelSerial_ReadsFixedLengthRecordsWithTheLengthsOfItsFingerprint()
        {
            var data = ParseWithFingerprint(SerialFingerprint, new MemoryStream(Download(ClassOne, ClassTwo)));

            // Client, site and location come out empty, so each path starts with three slashes.
            Assert.Equal(new[] { "///Bank 1, cell 2", "///Bank 1, cell 3" }, Paths(data));
            var asset = Assets(data).First();
            Assert.Equal((12, 1), (asset.RetestPeriod.Value, asset.RetestPeriodUnitId.Value));
            var test = asset.Tests.Single();
            Assert.Equal(("Class I", new DateTime(2024, 3, 5, 9, 15, 30), Id), (test.Name, test.Date, test.InstrumentType));
            // Values are stored in base units and shown scaled: 0.5 ohm prints as 500 mOhm and
            // 2.5e8 ohm as 250000 KOhm. The limits 300 and 1000 are printed as stored, with the
            // same unit.
            Assert.Equal(new[] { "Visual inspection P", "RPE 200mA F 500 mOhm 300 mOhm", "RISO 500V P 250000 KOhm 1000 KOhm" }, Results(test));
            // 0.0009765625 A times 1,000,000 gives exactly 976.5625 μA.
            Assert.Equal(new[] { "Visual inspection P", "ISUB P 976.5625 μA 1000 μA" }, Results(Assets(data).Last().Tests.Single()));
        }

        [Fact]
        public void SonelSerial_RejectsRecordsThatDisagreeWithThemselves()
        {
            Func<byte[], Action> parse = bytes => () => ParseWithFingerprint(SerialFingerprint, new MemoryStream(bytes));
            // Dropping one byte leaves 269 bytes, and 269 - 8 = 261 is not a multiple of 262.
            Assert.Equal("Unexpected stream length.", Assert.Throws<ArgumentException>(parse(Download(ClassOne).Skip(1).ToArray())).Message);

            // The overall Fail flag is set while the only measurement, the visual check, passes.
            var overall = Record(3, new[] { EyePass, Fail }, 1, 1, (1, 0, 0));
            Assert.Equal("Overall result data disagrees with individual results.", Assert.Throws<Exception>(parse(Download(overall))).Message);

            // Cloning keeps the shared ClassTwo array intact for the other tests. The counter now
            // says one slot while two slots hold measurements.
            var beyondCounter = (byte[])ClassTwo.Clone();
            beyondCounter[8] = 1;
            Assert.Equal("Found test results beyond ucCounter.", Assert.Throws<ArgumentException>(parse(Download(beyondCounter))).Message);
        }
    
        /// <summary>
        /// Column layout shared by every Value table. A row's TES_ID links it to a Tests row, and
        /// Verdict holds 1, 0 or -1.
        /// </summary>
        private const string Values = "(ID INTEGER, TES_ID INTEGER, Verdict INTEGER, Value TEXT, Lim TEXT, V5 TEXT, V6 TEXT, Output TEXT)";

        // The .client database: Tree (client > site > location > sub-location > asset), Tests and one Value table a test type.
        private static readonly string ClientFile = $@"
CREATE TABLE Tree (TREk_1_ID INTEGER, TRE_ParentID INTEGER, TRE_ElementType INTEGER, TRE_Index INTEGER, TRE_ShortName TEXT, TRE_Name TEXT, TRE_State INTEGER,
  {string.Join(", ", Enumerable.Range(1, 17).Select(i => $"TRE_Value{i} TEXT"))}, TRE_XMLData TEXT);
INSERT INTO Tree (TREk_1_ID, TRE_ParentID, TRE_ElementType, TRE_ShortName, TRE_Name, TRE_Value1, TRE_Value2, TRE_Value3, TRE_Value4, TRE_Value5, TRE_Value6) VALUES
  (1, 0, 0, 'ACME', 'Acme Ltd', '1 High St', 'AB1 2CD', 'London', '0123', 'a@acme.test', 'Ann');
INSERT INTO Tree (TREk_1_ID, TRE_ParentID, TRE_ElementType, TRE_ShortName, TRE_Name) VALUES (2, 1, 1, 'HQ', 'Object'), (3, 2, 1, 'Kitchen', NULL), (4, 3, 1, 'Shelf', '');
INSERT INTO Tree (TREk_1_ID, TRE_ParentID, TRE_ElementType, TRE_ShortName, TRE_Name, {string.Join(", ", Enumerable.Range(2, 15).Select(i => $"TRE_Value{i}"))}) VALUES
  (5, 4, 2, 'A001', 'Kettle', 'SN1', 'Acme', 'K2', '2019', '1', '', '12', '', '', '', '', 'Cord', 'worn', '', ''),
  (6, 1, 2, 'B002', NULL, '', '', '', NULL, '3', '', 'x', '', '', '', '', '', '', '', '');
CREATE TABLE Tests (TESk_1_ID INTEGER, TRE_ID INTEGER, TES_DateTime DATETIME, TES_Evaluate INTEGER, TES_Meter TEXT, TES_Inspector TEXT, TES_Description TEXT, TES_TestList TEXT);
INSERT INTO Tests VALUES (1, 5, '2024-03-05 09:15:30', -1, 'PAT-820', 'JB', '', 'ValueVisualInspection;ValueRPE;ValueRISO'),
  (2, 6, '2024-03-06 10:00:00', 0, 'PAT-820', 'JB', '', 'ValueIdelta');
CREATE TABLE ValueVisualInspection {Values}; INSERT INTO ValueVisualInspection (ID, TES_ID, Verdict) VALUES (1, 1, 1);
CREATE TABLE ValueRPE {Values}; INSERT INTO ValueRPE VALUES (1, 1, -1, '0.52 Ohm', '0.30', '', '', '');
CREATE TABLE ValueRISO {Values}; INSERT INTO ValueRISO VALUES (1, 1, 1, '>599 MOhm', '2.00', '', '', '500 V');
CREATE TABLE ValueIdelta {Values}; INSERT INTO ValueIdelta VALUES (1, 2, 0, '0.05 mA', '0.75', '', '', '');";

        /// <summary>
        /// Runs the script against a temporary file, returns the file's bytes as a MemoryStream,
        /// and deletes the file even if the script throws.
        /// </summary>
        private static MemoryStream Database(string sql)
        {
            var path = Path.GetTempFileName();
            try
            {
                using (var connection = new SQLiteConnection($"Data Source={path}"))
                {
                    connection.Open();
                    using (var command = new SQLiteCommand(sql, connection)) command.ExecuteNonQuery();
                }
                // Clearing the pools closes any pooled connection still holding the file before it
                // is read and deleted.
                SQLiteConnection.ClearAllPools();
                return new MemoryStream(File.ReadAllBytes(path));
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void SonelFile_ReadsTheClientDatabaseTreeAndTests()
        {
            var data = ParseWithFingerprint("SonelFileFormat", Database(ClientFile));

            // The site takes the short name HQ rather than TRE_Name, and the Shelf node under
            // Kitchen is joined into the location name as Kitchen / Shelf. B002, whose parent is
            // the client itself, gets Default for both site and location.
            Assert.Equal(new[] { "Acme Ltd/HQ/Kitchen / Shelf/A001", "Acme Ltd/Default/Default/B002" }, Paths(data));
            var client = data.Clients.Single();
            // The address is built from Value1, Value3 and Value2, as street, town and then
            // postcode.
            Assert.Equal(("1 High St, London AB1 2CD", "0123", "a@acme.test", "Ann"), (client.Address, client.Phone, client.Email, client.ContactName));
            var kettle = Assets(data).First();
            // Make joins Value3 and Value4, and class and retest come from Value6 and Value8. The
            // notes put the Value5 year first, followed by the Value13 and Value14 lines, all
            // separated by CRLF.
            Assert.Equal(("Kettle", "SN1", "Acme K2", 1, 12, "Year of manufacture: 2019\r\nCord\r\nworn"),
                (kettle.Description, kettle.SerialNumber, kettle.Make, kettle.ClassId.Value, kettle.RetestPeriod.Value, kettle.Notes));
            var test = kettle.Tests.Single();
            Assert.Equal((new DateTime(2024, 3, 5, 9, 15, 30), "PAT-820", "JB"), (test.Date, test.InstrumentType, test.Person));
            // TES_Evaluate -1 becomes Overall result F, and each Verdict maps 1, -1 and 0 to P, F
            // and I. TES_TestList names the Value tables whose rows become results, in that order.
            Assert.Equal(new[] { "Overall result F", "Visual P", "RPE F 0.52 Ohm 0.30", "RISO P >599 MOhm 2.00 500 V" }, Results(test));
            var other = Assets(data).Last();
            // B002 has no TRE_Name, so its short name becomes the description. Its class value 3
            // and retest value x both come back as null.
            Assert.Equal(("B002", null, null), (other.Description, other.ClassId, other.RetestPeriod));
            Assert.Equal(new[] { "Overall result I", "IDelta I 0.05 mA 0.75" }, Results(other.Tests.Single()));
        }

        [Theory]
        [InlineData(null, "Stream must be an SQLite database.")]
        [InlineData("UPDATE Tests SET TES_TestList = 'ValuePower' WHERE TESk_1_ID = 2", "Unhandled test \"ValuePower\".")]
        [InlineData("DELETE FROM ValueIdelta", "No ValueIdelta result for test 2 found.")]
        [InlineData("UPDATE ValueIdelta SET Verdict = 2", "Value of verdict column 2 must be 1, 0 or -1 but is 2.")]
        [InlineData("UPDATE Tree SET TRE_ShortName = 'Kitchen', TRE_ParentID = 2 WHERE TREk_1_ID = 4",
            "Names of type Location must be unique within a parent of type Site. Found duplicate \"Acme Ltd / HQ / Kitchen\".")]
        [InlineData("INSERT INTO Tree (TREk_1_ID, TRE_ParentID, TRE_ElementType, TRE_ShortName) VALUES (7, 3, 1, 'Shelf')",
            "Names of type Location must be unique within a parent of type Site. Found duplicate \"Acme Ltd / HQ / Kitchen / Shelf\".")]
        public void SonelFile_RejectsWhatItCannotRead(string change, string message)
        {
            // A null change stands for a stream of plain text rather than a database, and every
            // other change is SQL appended after the fixture script. The two duplicate cases
            // either move Shelf under HQ as a second Kitchen or add a second Shelf under Kitchen.
            var ex = Assert.ThrowsAny<Exception>(() => ParseWithFingerprint("SonelFileFormat", change == null ? Text("SQLite format 2") : Database(ClientFile + change)));
            Assert.Equal(message, ex.Message);
        }
    }
}
