/*
 * Checks that the GammaPAT device's ES Manager padfx format turns a zipped DataSource.padf XML
 * database, plus its attached files, into clients, sites, locations, assets and tests. Parse finds
 * the single such format through DevicesAndFormatsManager and zips the XML under the name
 * DataSource.padf together with any extra entries. The Kettle fixture covers a full root, site,
 * location and asset chain with properties, two measurements, an inspection, attachments and an
 * instrument entry. The other tests cover ids no lookup knows and a deeper tree that is partly
 * broken.
 */
using System;
using System.Linq;
using Xunit;
using ZenlaLix.Connect.Core;
using ZenlaLix.Connect.Core.Devices.Metrel;
using ZenlaLix.Connect.Core.Formats.Metrel;
using ZenlaLix.Dal;

namespace ZenlaLix.Connect.Tests.Metrel
{
    public class MetrelPadfxESManagerFormatTests : MetrelTestBase
    {
        /// <summary>
        /// Nodes link to their parents through PID, with -1 on the root. Asset a's measurements
        /// point at the instrument entry g1 in the Is section, which the test expects to supply the
        /// instrument type, serial and user. The second R under measurement 1 has no value.
        /// </summary>
        private const string Kettle = @"<Database><Header><Version>1.0</Version><LastSavedDate>16.03.2024 08:00:00</LastSavedDate></Header><Data>
<SO Id='r'><OID>0</OID><N>Acme</N><PID>-1</PID><Ps/></SO>
<SO Id='s'><OID>37</OID><N>Head Office</N><PID>r</PID><Ps/></SO>
<SO Id='l'><OID>37</OID><N>Kitchen</N><PID>s</PID><Ps/></SO>
<SO Id='a'><OID>42</OID><N>Kettle 1</N><PID>l</PID>
 <Ps><P Id='194'><V>PC-001</V></P><P Id='195'><V>Kettle</V></P><P Id='212'><V>Kitchen</V></P><P Id='215'><V>12</V></P><P Id='261'><V>15.03.2024 10:30:00</V></P></Ps>
 <Ms><M><MID>1</MID><IGuId>g1</IGuId><S>0</S><MPs><P Id='5'><V>10 A</V></P></MPs>
   <Ls><P Id='1'><V>0.30 Ohm</V></P><P Id='4'><V>5 s</V></P></Ls><Rs><R Id='1'><V>0.05 Ohm</V><S>0</S></R><R Id='1'><S>0</S></R></Rs></M>
  <M><MID>2</MID><IGuId>g1</IGuId><S>2</S><Ls><P Id='2'><V>1.00 MOhm</V></P></Ls><Rs><R Id='2'><V>0.80 MOhm</V><S>2</S></R></Rs></M>
  <IT><IID>1</IID><S>0</S><DT>15.03.2024 10:35:00</DT></IT></Ms>
 <As><A>photos/a.jpg</A><A>note.txt</A></As><C>Lid loose</C></SO>
</Data><Is><I><IGuId>g1</IGuId><N>GammaPAT</N><MiN>MI 3360</MiN><SN>12345678</SN><U>J. Smith</U></I></Is></Database>";

        /// <summary>
        /// Prepend places DataSource.padf ahead of the caller's files in the array handed to Zip.
        /// </summary>
        private static PatDataset Parse(string padf, params (string, string)[] files) =>
            DevicesAndFormatsManager.Devices(null).OfType<GammaPAT>().Single().Formats.OfType<MetrelPadfxESManagerFormat>().Single()
                .ParseStream(Zip(files.Prepend(("DataSource.padf", padf)).ToArray()));

        [Fact]
        public void GammaPAT_ReadsAnESManagerPadfxWithNamesUnitsAndLimitsFromTheTables()
        {
            // The two extra entries match the names in the As list. The test expects note.txt's
            // text to become the test's notes and photos/a.jpg to supply the image bytes.
            var data = Parse(Kettle, ("photos/a.jpg", "JPEG"), ("note.txt", "Fuse 13A"));

            var client = data.Clients.Single();
            var location = client.Sites.Single().Locations.Single();
            Assert.Equal(("Acme", "Head Office", "Kitchen"), (client.Name, client.Sites.Single().Name, location.Name));
            var asset = location.Assets.Single();
            Assert.Equal(("PC-001", "Kettle", 12, 1, "Lid loose"), (asset.AssetId, asset.Description, asset.RetestPeriod, asset.RetestPeriodUnitId, asset.Notes));

            var test = asset.Tests.Single();
            Assert.Equal((new DateTime(2024, 3, 15, 10, 35, 0), "Continuity, Insulation resistance", "GammaPAT MI 3360", "12345678", "J. Smith", "Fuse 13A", "JPEG"),
                (test.Date, test.Name, test.InstrumentType, test.InstrumentSerial, test.Person, test.Notes, System.Text.Encoding.UTF8.GetString(test.Image)));
            Assert.Equal("Continuity - Test duration:I::5 s | Continuity - R PE:P:0.05Ohm:0.30 Ohm | Continuity - R PE:S:Ohm:0.30 Ohm | Insulation resistance - R ISO:F:0.80MOhm:1.00 MOhm | " +
                "Visual inspection:P:: | Continuity - Test current:I:10 A:", Results(test));
        }

        [Fact]
        public void Lookups_OfUnknownIdsFallBackToGeneralNames()
        {
            // An unknown node kind holding measurements is an appliance; unknown result ids are skipped.
            var data = Parse(@"<Database><Data><SO Id='r'><OID>77</OID><N>Acme</N><PID>-1</PID><Ps/></SO>
<SO Id='a'><OID>99</OID><N>PC-009</N><PID>r</PID><Ps/><Ms><M><MID>99</MID><S>2</S><MPs><P Id='99'><V>y</V></P></MPs><Ls><P Id='99'><V>x</V></P></Ls>
<Rs><R Id='99'><V>1</V></R></Rs></M><IT><IID>99</IID><S>2</S><DT>bad</DT></IT></Ms></SO></Data></Database>");

            // The root's OID differs from the fixture above, yet it still becomes a client named
            // Acme, while the site and location names stay null.
            var client = data.Clients.Single();
            var asset = client.Sites.Single().Locations.Single().Assets.Single();
            // The asset has no property rows, so its N value is expected as both the asset id and
            // the description.
            Assert.Equal(("Acme", null, null, "PC-009", "PC-009"), (client.Name, client.Sites.Single().Name, client.Sites.Single().Locations.Single().Name, asset.AssetId, asset.Description));
            var test = asset.Tests.Single();
            // With only an unknown measurement and an inspection whose DT cannot be read, the test
            // is expected to be named Visual Only and dated 1 January 2000.
            Assert.Equal(("Visual Only", new DateTime(2000, 1, 1)), (test.Name, test.Date));
            Assert.Equal("Unknown:I::x | Visual:F:: | Unknown:I:y:", Results(test));
        }

        [Fact]
        public void Tree_JoinsDeepLocationsAndMergesOneAssetsTests()
        {
            // Node l has a C value, and the expected location name joins Floor 1 with that value
            // rather than with l's own N. Node x points at a parent id that no node has.
            var data = Parse(@"<Database><Data><SO Id='r'><OID>0</OID><N>Acme</N><PID>-1</PID><Ps/></SO>
<SO Id='s'><OID>37</OID><N>HQ</N><PID>r</PID><Ps/></SO><SO Id='f'><OID>37</OID><N>Floor 1</N><PID>s</PID><Ps/></SO>
<SO Id='l'><OID>37</OID><N>Node</N><PID>f</PID><Ps/><C>Kitchen</C></SO><SO Id='x'><OID>37</OID><N>Lost</N><PID>none</PID><Ps/></SO>
<SO Id='a1'><OID>42</OID><N>PC-001</N><PID>l</PID><Ps><P Id='261'><V>15.03.2024</V></P></Ps></SO>
<SO Id='a2'><OID>43</OID><N>PC-001</N><PID>l</PID><Ps><P Id='261'><V>15.03.2025</V></P><P Id='259'><V>J. Smith</V></P><P Id='215'><V>12</V></P></Ps></SO>
<SO Id='a3'><OID>42</OID><N>PC-001</N><PID>l</PID><Ps/></SO></Data></Database>");

            var site = data.Clients.Single().Sites.Single();
            Assert.Equal("HQ", site.Name);
            // Nodes a1, a2 and a3 share the name PC-001 in one location and are expected to merge
            // into one asset. It holds two tests, from a1 and a2, and none from a3, which has no
            // properties.
            var asset = site.Locations.Single(l => l.Name == "Floor 1 / Kitchen").Assets.Single();
            Assert.Equal(new[] { (new DateTime(2024, 3, 15), (string)null), (new DateTime(2025, 3, 15), "J. Smith") }, asset.Tests.Select(t => (t.Date, t.Person)));
            // Only a2 carries a retest period, and the merged asset is expected to take it.
            Assert.Equal((12, 1), (asset.RetestPeriod, asset.RetestPeriodUnitId));
            Assert.DoesNotContain(site.Locations, l => l.Name == "Lost");
        }
    }
}
