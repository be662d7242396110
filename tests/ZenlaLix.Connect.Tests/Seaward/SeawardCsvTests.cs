/*
 * Checks the Seaward CSV formats by instantiating the device classes directly and parsing
 * LF-separated UTF-8 text. PrimeTest250 columns map onto site, location, asset and one result per
 * filled test column. The obsolete MemoryPat rows become assets whose descriptions, classes, ids
 * and results are derived from each row.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using ZenlaLix.Connect.Core.Devices.Seaward;
using ZenlaLix.Dal;
using ZenlaLix.Dal.Exceptions;

namespace ZenlaLix.Connect.Tests.Seaward
{
    public class SeawardCsvTests
    {
        private static MemoryStream Csv(params string[] lines) => new MemoryStream(Encoding.UTF8.GetBytes(string.Join("\n", lines)));

        /// <summary>
        /// Unlike the Misc helper, result and unit are joined with no space and trailing blanks are
        /// trimmed, so a status-only result prints as Wiring P.
        /// </summary>
        private static string[] Results(Test test) => test.TestResults.Select(r => $"{r.Description} {r.StatusId} {r.Result}{r.Unit} {r.Limit}".Trim()).ToArray();

        private const string PrimeTest250Header = "Asset ID,Description,Site,Location,Make,Serial Number,Last Full Test Date,Asset Notes," +
            "Earth Result,Earth Value,Earth Unit,PE Leakage Result,PE Leakage Value,PE Leakage Unit,Touch Leakage Result,Touch Leakage Value,Touch Leakage Unit," +
            "Sub Leakage Result,Sub Leakage Value,Sub Leakage Unit,IR Result,IR Value,IR Unit,Wiring Result,Wiring Value,Wiring Unit,User Test Name,User Result,User Value,User Unit";

        [Fact]
        public void PrimeTest250_CsvParsesIntoAssetsAndResults()
        {
            // The dates 5/3/2024 and 06-03-24 are both read day first, giving 5 and 6 March 2024.
            var data = new PrimeTest250().Formats.Single().ParseStream(Csv(PrimeTest250Header,
                "A1,Kettle,Main,Office,Acme,SN9,5/3/2024,Cord worn,Pass,0.05,Ohm,,,,,,,,,,Pass,>99.9,MOhm,Pass,,,Flash,Fail,3.5,mA",
                "A2,Drill,Main,Yard,Bosch,SN7,06-03-24,,,,,Fail,1.2,mA,,,,,,,,,,,,,,,,"));

            var site = data.Clients.Single().Sites.Single();
            var kettle = site.Locations.Single(l => l.Name == "Office").Assets.Single();
            var drill = site.Locations.Single(l => l.Name == "Yard").Assets.Single();
            Assert.Equal(("Main", "Kettle", "Acme", "SN9", "Cord worn"), (site.Name, kettle.Description, kettle.Make, kettle.SerialNumber, kettle.Notes));
            Assert.Equal(new[] { new DateTime(2024, 3, 5), new DateTime(2024, 3, 6) }, new[] { kettle, drill }.Select(a => a.Tests.Single().Date));
            // Empty test columns produce no result, and a status with no value gives a status-only
            // result. The User Test Name, Flash, becomes the description of the user result.
            Assert.Equal(new[] { "Earth P 0.05Ohm", "IR P >99.9MOhm", "Wiring P", "Flash F 3.5mA" }, Results(kettle.Tests.Single()));
            // The drill row fills only the PE Leakage columns, so it gets one result.
            Assert.Equal(new[] { "PE Leakage F 1.2mA" }, Results(drill.Tests.Single()));
        }

        [Fact]
        public void PrimeTest250_RejectsACsvWithoutItsColumns()
        {
            var error = Assert.Throws<FriendlyException>(() => new PrimeTest250().Formats.Single().ParseStream(Csv("Id,Name", "1,Kettle")));

            // Only part of the message is checked.
            Assert.Contains("Required field missing", error.Message);
        }

#pragma warning disable CS0612 // the MemoryPAT is kept for its old files
        [Fact]
        public void MemoryPat_CsvParsesIntoAssetsAndResults()
        {
            var data = new MemoryPat().Formats.Single().ParseStream(Csv(
                "No,Type,Time,Power,Length,Earth,Earth Result,IR Voltage,IR,IR Result,Polarity",
                "1,Power Cord,10:00,,5,0.12,Pass,500,>99,Pass,Pass",
                "2,Class 2,10:05,1.2kW,,,,250,50.5,Fail,"));
#pragma warning restore CS0612

            var assets = data.Clients.Single().Sites.Single().Locations.Single().Assets.ToList();
            // The Length column is added to the type in metres. A Class 2 type gets the word
            // device and ClassId 2, while the power cord has no class.
            Assert.Equal(new[] { "Power Cord (5m)", "Class 2 device" }, assets.Select(a => a.Description));
            Assert.Equal(new int?[] { null, 2 }, assets.Select(a => a.ClassId));
            // With no asset id column, the id is a timestamp followed by the row number padded to
            // four digits.
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d test 0002$", assets[1].AssetId);
            // The earth result carries a limit of 0.2 Ohm, and the IR voltage goes into the
            // description.
            Assert.Equal(new[] { "Earth Continuity P 0.12mOhm 0.2 Ohm", "Insulation Resistance (500V) P >99MOhm", "Polarity P" }, Results(assets[0].Tests.Single()));
            // The Power column goes into the test notes rather than a result.
            Assert.Equal("Power 1.2kW", assets[1].Tests.Single().Notes);
            // Row 2 has no earth value and an empty polarity, so insulation is its only result.
            Assert.Equal(new[] { "Insulation Resistance (250V) F 50.5MOhm" }, Results(assets[1].Tests.Single()));
        }
    }
}
