/*
 * Checks how the formats handle bad input: a file missing a column, sheet or header the format
 * needs; a date that fits none of the format's patterns; and a file of another kind altogether.
 * The first two are theories fed from member data. Each case pairs a fingerprint and file bytes
 * with the message the user must be shown through a FriendlyException.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Text;
using ExcelDataReader.Exceptions;
using Xunit;
using ZenlaLix.Dal.Exceptions;
using static ZenlaLix.Connect.Tests.Files.FileSamples;

namespace ZenlaLix.Connect.Tests.Files
{
    /// <summary>
    /// The rules the file formats share: columns found by their headers, dates, and the errors a user is shown.
    /// </summary>
    public class FormatRuleTests
    {
        /// <summary>
        /// This header lacks a Class column. The bad-date case appends ',Class' and a value, so
        /// that only its date is wrong.
        /// </summary>
        private const string Safety1stHeader = "Site,Location,Asset Number,Description,Make & Model,Serial Number,Asset Type,Asset Status,Category,Last Test,Last Date,Last Result,Next Test,Next Date,Reference,LinkedTo";
        /// <summary>
        /// The bad-date case appends ',User' to this header, with a matching value in its row.
        /// </summary>
        private const string WinPatsHeader = "Customer,Site,Location,SubLocation,Equipment Category,Barcode,Make,Model,Description,Asset No,Serial No,Current Status,Last Test Date,Frequency,Test Due,Test Sequence,Comments";

        /// <summary>
        /// Lines are joined with CRLF and no trailing newline, so Text("") gives an empty file.
        /// </summary>
        private static byte[] Text(params string[] lines) => Encoding.UTF8.GetBytes(string.Join("\r\n", lines));

        /// <summary>
        /// Follows InnerException down to the deepest exception, returning e itself when it has no
        /// inner one.
        /// </summary>
        private static Exception Innermost(Exception e) => e.InnerException == null ? e : Innermost(e.InnerException);

        /// <summary>Files missing what their format needs: the user is told which column, sheet or header.</summary>
        public static IEnumerable<object[]> MissingColumns => new[]
        {
            new object[] { "Safety1stXpressCsvFormat", Text(Safety1stHeader, "S,L,A1,D,M,SN,T,St,C,Full,2024-03-01,Pass,Full,2025-03-01,,"), "A required CSV field ('Class') was missing" },
            new object[] { "WinPatsCsvFormat", Text(WinPatsHeader, "Acme,S,L,NA,,QR1,,,D,A1,S1,Pass,1/3/2024,1y,,Full,ok"), "Error when reading line 1." },
            new object[] { "CsvSimpleFormat", Text("Asset,Test Date", "A1,01/03/2024"), "The first row must be a header row and must contain at least an \"Asset Id\" header." },
            new object[] { "CsvSimpleFormat", Text("Asset Id,Earth Value,Earth Result", "A1,0.1,Pass"), "The column Earth Value must be followed immediately by the column(s) Earth Unit & Earth Result." },
            new object[] { "TrioFormat", Text("TRIO PAT export", "Customer,Site,Location"), "Trio CSV file should have at least 25 columns" },
            new object[] { "TrioFormat", Text("TRIO PAT export", "Customer,Site,Location", "Acme,Head Office,Kitchen"), "Trio CSV file should have at least 25 columns" },
            new object[] { "TrioFormat", Text(""), "Trio CSV file should have at least 25 columns" },
            new object[] { "CsvSimpleFormat", Text("Asset Id,Test Date,Earth Value,Earth Unit,Earth Result", "A1,01/03/2024,0.1,Ohm,"), "Value  must start with P, F, I or S (for Pass, Fail, Ignore and Skip)." },
            new object[] { "DraveNexCsvFormat:Csv", Text("Asset,Tested,Result", "G1,1/3/24,Pass"), "Asset Number cannot be blank." },
            new object[] { "FastTagFormat:IsInHouse:False", Xlsx(("Owners", new[] { new object[] { "Id" } }), ("Items", new[] { new object[] { "Id" } })), "FastTag xlsx files must have a sheet called Tests." },
            new object[] { "ExcelSimpleFormat", Xlsx(("Sheet1", new[] { new object[] { "Asset Id" } }), ("Sheet2", new[] { new object[] { "Asset Id" } })), "When the Excel workbook contains more than one worksheet, there must be exactly one with any of the following names: \"PAT Export\", \"ZenlaLix_Data\"." },
            new object[] { "SonelExcelFormat", Xlsx(("PAT Export", new[] { new object[] { "Sonel" }, new object[] { "Test date", "ID" }, new object[] { "01/03/2024", "A1" } })), "Column 'Localization' does not belong to table PAT Export." },
        };

        /// <summary>
        /// A missing column can surface at any depth of wrapping, so the expected message may match
        /// the outer, inner or innermost exception. The three Trio cases show that a header-only
        /// file, a short data row and an empty file all give the same column-count message.
        /// </summary>
        [Theory]
        [MemberData(nameof(MissingColumns))]
        public void AMissingColumnIsAFriendlyError(string fingerprint, byte[] file, string message)
        {
            var error = Assert.Throws<FriendlyException>(() => Parse(fingerprint, file));

            // InnerException?.Message is null when there is no inner exception, and a null entry
            // simply never matches.
            Assert.Contains(message, new[] { error.Message, error.InnerException?.Message, Innermost(error).Message });
        }

        /// <summary>A date none of the format's patterns fits, in each format's own date column.</summary>
        public static IEnumerable<object[]> BadDates => new[]
        {
            new object[] { "VipFormat", Text("S,L,A1,Kettle,,,,1,,,,2024-03-01,PASS,Tom,EARTH,0.05,INSULATION >,299,P-N FUSE OK,Y,VISUAL CHECK OK,Y"), "Problem while reading row 1." },
            new object[] { "Safety1stXpressCsvFormat", Text(Safety1stHeader + ",Class", "S,L,A1,D,M,SN,T,St,C,Full,01/03/2024,Pass,Full,2025-03-01,,,I"), "Error when reading row 2." },
            new object[] { "WinPatsCsvFormat", Text(WinPatsHeader + ",User", "Acme,S,L,NA,,QR1,,,D,A1,S1,Pass,2024-03-01,1y,,Full,ok,Tom"), "Error when reading line 1." },
            new object[] { "CsvSimpleFormat", Text("Asset Id,Test Date", "A1,2024.03.01"), "There was a problem in row 2." },
            new object[] { "ExcelSimpleFormat", Xlsx(("PAT Export", new[] { new object[] { "Asset Id", "Test Date" }, new object[] { "A1", true } })), "There was a problem in row 2." },
        };

        [Theory]
        [MemberData(nameof(BadDates))]
        public void ABadDateIsAFriendlyErrorNamingItsRow(string fingerprint, byte[] file, string message)
        {
            var error = Assert.Throws<FriendlyException>(() => Parse(fingerprint, file));

            Assert.Equal(message, error.Message);
            // The deepest exception's ToString is the failure message, so a wrong type shows its
            // whole stack.
            Assert.True(Innermost(error) is FriendlyException || Innermost(error) is FormatException, Innermost(error).ToString());
        }

        [Fact]
        public void AFileOfTheWrongKindIsRefused()
        {
            var csv = Text("Asset Id,Test Date", "A1,01/03/2024");
            var xlsx = Xlsx(("PAT Export", new[] { new object[] { "Asset Id" }, new object[] { "A1" } }));

            // An Access format opens only a database.
            Assert.ThrowsAny<DbException>(() => Parse("PatGuardFormat", csv));
            // ThrowsAny accepts any DbException subclass, so these checks hold whichever database
            // provider reads the bytes.
            Assert.ThrowsAny<DbException>(() => Parse("MeggerPowersuiteFormat", xlsx));
            // The Excel formats read only workbooks.
            Assert.Throws<InvalidDataException>(() => Parse("ExcelSimpleFormat", csv));
            // ExcelSimple fails on CSV text with InvalidDataException, while the Sonel and Xls
            // readers refuse it with a HeaderException.
            Assert.Throws<HeaderException>(() => Parse("SonelExcelFormat", csv));
            Assert.Throws<HeaderException>(() => Parse("DraveNexCsvFormat:Xls", csv));
            // A CSV format refuses another format's CSV.
            Assert.Throws<FriendlyException>(() => Parse("SimplyPatsCsvFormat:SimplyPats", csv));
            // The KewTech variant checks cell A1, which here holds the SimplyPats title, so the
            // inner message names the text it expected there.
            Assert.Equal("Cell A1 must be \"Kewtech App Version\".", Assert.Throws<FriendlyException>(() => Parse("SimplyPatsCsvFormat:KewTech", Text("SimplyPats App Version,2.1", "Acme", "Acme"))).InnerException.Message);
        }
    }
}
