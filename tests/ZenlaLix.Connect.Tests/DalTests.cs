/*
 * Checks the data layer's duplicate merging, pruning and counting on small in-memory trees, then
 * the hierarchy, date, status, measurement and file helpers. T makes a test with one result per
 * status letter, and A, L, S and C wrap children into asset, location, site and client nodes whose
 * Guids come from G, so ids and their order follow small integers. Each test builds its own data
 * and shares no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using ZenlaLix.Dal;
using ZenlaLix.Dal.Exceptions;
using ZenlaLix.Dal.Helpers;
using DalFile = ZenlaLix.Dal.File;

namespace ZenlaLix.Connect.Tests
{
    // Measurement parses and prints numbers with the current culture.
    public sealed class DalTests : Misc.InvariantCultureTests
    {

        /// <summary>
        /// Only the first Guid field is set, so G(1) &lt; G(4) &lt; G(9), which the ordering checks
        /// assume.
        /// </summary>
        private static Guid G(int n) => new Guid(n, 0, 0, new byte[8]);

        /// <summary>
        /// "PPF" gives three results, "" gives none, and the default gives one pass. A new Test
        /// must already have a non-null TestResults.
        /// </summary>
        private static Test T(string statuses = "P")
        {
            var test = new Test { Id = Guid.NewGuid() };
            foreach (var s in statuses) test.TestResults.Add(new TestResult { StatusId = s.ToString() });
            return test;
        }

        private static Asset A(int id, string assetId, params Test[] tests) => Add(new Asset { Id = G(id), AssetId = assetId }, a => a.Tests, tests);
        private static Location L(int id, string name, params Asset[] assets) => Add(new Location { Id = G(id), Name = name }, l => l.Assets, assets);
        private static Site S(int id, string name, params Location[] locations) => Add(new Site { Id = G(id), Name = name }, s => s.Locations, locations);
        private static Client C(int id, string name, params Site[] sites) => Add(new Client { Id = G(id), Name = name }, c => c.Sites, sites);

        /// <summary>
        /// The lambda picks which collection to fill, so one helper serves every level.
        /// </summary>
        private static TNode Add<TNode, TChild>(TNode node, Func<TNode, ICollection<TChild>> children, TChild[] items)
        {
            foreach (var item in items) children(node).Add(item);
            return node;
        }

        [Fact]
        public void HandleDuplicateDescendants_MergesIntoLowestIdAndCascades()
        {
            var test = T();
            // Site 9 "main " pairs with site 1 "Main", although IsSameNodeName treats a trailing
            // space as different. Expected: site 9 folds into site 1, the lowest id; KITCHEN (8)
            // folds into Kitchen (2); a1 (7) folds into A1 (3), which receives this test. Hall
            // moves across after Kitchen.
            var dup = S(9, "main ", L(8, "KITCHEN", A(7, "a1", test)), L(6, "Hall"));
            var keep = S(1, "Main", L(2, "Kitchen", A(3, "A1")));
            var client = C(1, "C", dup, keep, S(4, "Annex"));

            var removed = new PatDataset("d", new List<Client> { client }).HandleDuplicateDescendants();

            // Removals come back as (type, id) pairs with parents first, and the survivors keep
            // their own spelling.
            Assert.Equal(new[] { Tuple.Create(typeof(Site), G(9)), Tuple.Create(typeof(Location), G(8)), Tuple.Create(typeof(Asset), G(7)) }, removed);
            Assert.Equal(new[] { keep.Id, G(4) }, client.Sites.Select(s => s.Id).OrderBy(g => g));
            Assert.Equal(new[] { "Kitchen", "Hall" }, keep.Locations.Select(l => l.Name));
            Assert.Same(test, keep.Locations.First().Assets.Single().Tests.Single());
        }

        [Fact]
        public void HandleDuplicateDescendants_KeepsOneCopyOfTheResultsOfIdenticalTests()
        {
            var asset = A(1, "A1", T("PPF"), T("PPF"));
            var data = new PatDataset("d", new List<Client> { C(1, "C", S(1, "S", L(1, "L", asset))) });

            data.HandleDuplicateDescendants();

            // Identical result sequences collapse into one test, leaving three results, not six.
            Assert.Equal("PPF", string.Concat(asset.Tests.Single().TestResults.Select(r => r.StatusId)));
            Assert.Equal(3, data.GetItemCounts()["TestResult"]);
        }

        [Fact]
        public void HandleDuplicateDescendants_GroupsNullIdentifiersTogether()
        {
            var data = new PatDataset("d", new List<Client> { C(5, null), C(4, null), C(3, "NULL") });

            var removed = data.HandleDuplicateDescendants();

            // Both null names group together, so client 5 goes and client 4 stays. The text "NULL"
            // is not treated as null, and the original order is kept.
            Assert.Equal(new[] { Tuple.Create(typeof(Client), G(5)) }, removed);
            Assert.Equal(new[] { G(4), G(3) }, data.Clients.Select(c => c.Id));
        }

        [Fact]
        public void PruneAssetsWithoutTests_DropsResultlessTestsThenEmptyAssets()
        {
            var tested = A(1, "A1", T(), T(""));
            var resultless = A(2, "A2");
            // T("") has no results, so tested loses it. A2, whose only test is that kind, is
            // removed along with A3, which has no tests.
            resultless.Tests = new[] { T("") };
            var location = L(1, "L");
            location.Assets = new[] { tested, resultless, A(3, "A3") };

            var removed = new PatDataset("d", new List<Client> { C(1, "C", S(1, "S", location)) }).PruneAssetsWithoutTests();

            Assert.Equal(new[] { G(2), G(3) }, removed);
            Assert.Same(tested, location.Assets.Single());
            Assert.Single(tested.Tests);
        }

        [Fact]
        public void PruneEntitiesWithoutAssets_RemovesEmptyLocationsSitesAndClients()
        {
            var site = S(1, "S1", L(1, "Full", A(1, "A1")), L(2, "Empty"));
            var data = new PatDataset(new[] { C(1, "C1", site, S(2, "S2", L(3, "Empty"))), C(2, "C2") });

            // Expected: location Empty (2) goes, S2 goes once its only location is gone, and C2
            // goes for having no sites.
            data.PruneEntitiesWithoutAssets();

            Assert.Equal(G(1), data.Clients.Single().Id);
            Assert.Same(site, data.Clients.Single().Sites.Single());
            Assert.Equal("Full", site.Locations.Single().Name);
        }

        [Fact]
        public void GetSummaryDescription_CountsEveryLevel()
        {
            var clients = new List<Client>();
            // Both calls name the same location, site and client, so the tree holds one of each
            // with two assets.
            HierarchyHelper.AddTestToHierarchy(clients, T("PF"), "A1", null, "L", "S", "C");
            HierarchyHelper.AddTestToHierarchy(clients, T("P"), "A2", null, "L", "S", "C");
            clients[0].Sites.First().Locations.First().Assets.First().Repairs.Add(new Repair());
            var data = new PatDataset("d", clients);

            // Counts come in the order clients, sites, locations, assets, tests, results, then the
            // one repair added above. The summary leaves repairs out.
            Assert.Equal(new[] { 1, 1, 1, 2, 2, 3, 1 }, data.GetItemCounts().Values);
            Assert.Equal("1 Clients / 1 Sites / 1 Locations / 2 Assets / 2 Tests / 3 Test Results", data.GetSummaryDescription(" / "));
        }

        [Fact]
        public void AddTestToHierarchy_ReusesNodesByNameIgnoringCase()
        {
            var clients = new List<Client>();
            Test first = T(), second = T();

            // The names differ only in case, so the second call reuses every node. CustomerId 7
            // stays although it is not passed again, "Big drill" replaces "Drill", the test is
            // appended and second.Asset is set. The third call adds location Other under the same
            // site.
            HierarchyHelper.AddTestToHierarchy(clients, first, "A1", "Drill", "Loc", "Site", "Client", 7);
            HierarchyHelper.AddTestToHierarchy(clients, second, "a1", "Big drill", "LOC", "site", "CLIENT");
            HierarchyHelper.AddTestToHierarchy(clients, T(), "A2", null, "Other", "Site", "Client");

            var site = clients.Single().Sites.Single();
            Assert.Equal(7, site.CustomerId);
            Assert.Equal(new[] { "Loc", "Other" }, site.Locations.Select(l => l.Name));
            var asset = site.Locations.First().Assets.Single();
            Assert.Equal("Big drill", asset.Description);
            Assert.Equal(new[] { first, second }, asset.Tests);
            Assert.Same(asset, second.Asset);
        }

        [Fact]
        public void AddTestToHierarchy_RejectsEmptyAssetId()
        {
            // A whitespace-only asset id is refused at Warn level, not the default Error.
            var ex = Assert.Throws<FriendlyException>(() =>
                HierarchyHelper.AddTestToHierarchy(new List<Client>(), T(), " ", null, "L", "S", "C"));
            Assert.Equal(LogLevel.Warn, ex.LogLevel);
        }

        /// <summary>
        /// Case is ignored but spaces are not, and null matches whitespace-only text.
        /// </summary>
        [Theory]
        [InlineData("Main", "MAIN", true)]
        [InlineData("Main", "Main ", false)]
        [InlineData(null, " ", true)]
        [InlineData(null, "Main", false)]
        [InlineData("Main", "", false)]
        public void IsSameNodeName(string a, string b, bool expected) => Assert.Equal(expected, HierarchyHelper.IsSameNodeName(a, b));

        [Fact]
        public void DateTimeParser_FallsBackThroughFormats()
        {
            var parser = new DateTimeParserHelper(new[] { "dd/MM/yyyy HH:mm", "yyyy-MM-dd" });

            // Input is trimmed by default and the formats are tried in order, so " 2024-03-05 "
            // fails the first format and matches the second.
            Assert.Equal(new DateTime(2024, 3, 5), parser.Parse(" 2024-03-05 "));
            Assert.Equal(new DateTime(2024, 3, 5, 10, 30, 0), parser.Parse("05/03/2024 10:30"));
        }

        [Theory]
        [InlineData("yesterday", true)]
        [InlineData(" 2024-03-05", false)]
        public void DateTimeParser_ThrowsFriendlyWhenNoFormatFits(string input, bool trim)
        {
            // With trim false the leading space stays and no format fits. The message quotes the
            // input as given and lists every format.
            var parser = new DateTimeParserHelper(new[] { "dd/MM/yyyy", "yyyy-MM-dd" });

            var ex = Assert.Throws<FriendlyException>(() => parser.Parse(input, trim));

            Assert.Equal($"Could not interpret \"{input}\" as a date/time. Format needs to be one of the following: \"dd/MM/yyyy\", \"yyyy-MM-dd\".", ex.Message);
            Assert.Equal(LogLevel.Warn, ex.LogLevel);
        }

        /// <summary>
        /// Building a parser with no formats throws at once, not on the first Parse.
        /// </summary>
        [Fact]
        public void DateTimeParser_RequiresFormats() => Assert.Throws<ArgumentException>(() => new DateTimeParserHelper(new string[0]));

        [Theory]
        [InlineData("Pass", "P")]
        [InlineData("FAIL", "F")]
        [InlineData("information", "I")]
        [InlineData("Repair", "R")]
        [InlineData("skip", "S")]
        public void TestStatus_ParseMapsDescriptionToCode(string description, string code)
        {
            // Matching ignores case, and each code's Description parses back to that code.
            Assert.Equal(code, TestStatus.Parse(description));
            Assert.Equal(code, TestStatus.Parse(new TestStatus(code).Description));
        }

        [Fact]
        public void TestStatus_ParseRejectsUnknownDescription() => Assert.Throws<ArgumentException>(() => TestStatus.Parse("Maybe"));

        /// <summary>
        /// Any F wins, even after a P ("PIF" gives F); otherwise any P gives P. Results of only I,
        /// R or S, or none at all, give null, shown as N/A.
        /// </summary>
        [Theory]
        [InlineData("PIF", "F", "Fail")]
        [InlineData("IPS", "P", "Pass")]
        [InlineData("IRS", null, "N/A")]
        [InlineData("", null, "N/A")]
        public void Test_OverallResult_FailBeatsPass(string statuses, string expected, string description)
        {
            var test = T(statuses);
            Assert.Equal(expected, test.GetOverallResult());
            Assert.Equal(description, test.OverallResultDescription);
        }

        [Theory]
        [InlineData("< 0.5 MOhms dc", "<", 0.5, "MOhm", "<0.5MOhm")]
        [InlineData(">299MOhm", ">", 299, "MOhm", ">299MOhm")]
        [InlineData("0.12 ohms", "", 0.12, "Ohm", "0.12Ohm")]
        [InlineData("1.5 kVA", "", 1.5, "KVA", "1.5KVA")]
        [InlineData("20 ms", "", 20, "ms", "20ms")]
        [InlineData("0.3 s", "", 0.3, "s", "0.3s")]
        [InlineData("230 V ac", "", 230, "V", "230V")]
        public void Measurement_SplitsComparerValueAndUnit(string text, string comparer, double value, string unit, string shown)
        {
            // Trace of "< 0.5 MOhms dc": comparer "<", value 0.5, and unit MOhm with the plural s
            // and dc dropped, printed as "<0.5MOhm". "ohms" becomes Ohm and "kVA" becomes KVA, but
            // "ms" stays as it is; with no comparer the result is "".
            var m = new Measurement(text);

            Assert.Equal(comparer, m.Comparer);
            Assert.Equal(value, m.Value, 4);
            Assert.Equal(unit, m.Unit);
            Assert.Null(m.NonNumericMeasurement);
            Assert.Equal(shown, m.ToString());
        }

        [Theory]
        [InlineData("Pass", "Pass")]
        [InlineData("", null)]
        [InlineData(null, null)]
        public void Measurement_KeepsNonNumericText(string text, string nonNumeric)
        {
            // Non-numbers leave Comparer and Unit null rather than "", and Value 0. "" and null
            // leave NonNumericMeasurement null, yet ToString and ComparerAndValue return the input
            // unchanged.
            var m = new Measurement(text);

            Assert.Null(m.Comparer);
            Assert.Null(m.Unit);
            Assert.Equal(0, m.Value);
            Assert.Equal(nonNumeric, m.NonNumericMeasurement);
            Assert.Equal(text, m.ToString());
            Assert.Equal(text, m.ComparerAndValue());
        }

        [Theory]
        [InlineData("Photo.JPG", "image/jpeg")]
        [InlineData("plug.png", "image/png")]
        [InlineData("report.pdf", "application/octet-stream")]
        [InlineData("noextension", "application/octet-stream")]
        public void File_Create_InfersContentType(string name, string contentType)
        {
            // Extension matching ignores case. Anything but jpeg and png here falls back to
            // octet-stream, and the size follows the byte count.
            var file = DalFile.Create(name, new byte[] { 1, 2, 3 });

            Assert.Equal(contentType, file.ContentType);
            Assert.Equal(name, file.Filename);
            Assert.Equal(3, file.FileSize);
            Assert.Equal(3, file.IncomingBytes.Length);
        }

        /// <summary>
        /// Only the two listed headers give an extension; other headers and a single byte give
        /// null.
        /// </summary>
        [Theory]
        [InlineData("89504E47", "png")]
        [InlineData("FFD8FFE0", "jpg")]
        [InlineData("25504446", null)]
        [InlineData("89", null)]
        public void File_InferImageExtension_ReadsMagicBytes(string hex, string expected) =>
            Assert.Equal(expected, DalFile.InferImageExtension(Convert.FromHexString(hex)));
    }
}
