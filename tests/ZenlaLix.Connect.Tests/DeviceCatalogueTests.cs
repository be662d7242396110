/*
 * Checks the device and format catalogue of DevicesAndFormatsManager. Devices builds one device
 * per DeviceTypes entry, each with a distinct id and at least one format, and applies an optional
 * comment-mapping JSON to the Apollo devices. Formats holds one format per FormatTypes entry, and
 * every fingerprint resolves through GetFormatFromFingerprint back to a format with the same
 * fingerprint. A minimal BaseDevice subclass exercises ShowForCustomer.
 */
using System;
using System.Linq;
using Xunit;
using ZenlaLix.Connect.Core;
using ZenlaLix.Connect.Core.Devices.Seaward;
using ZenlaLix.Connect.Core.Formats.Seaward;
using ZenlaLix.Connect.Core.Interfaces;

namespace ZenlaLix.Connect.Tests
{
    public class DeviceCatalogueTests
    {
        /// <summary>
        /// Only the SeawardCommentMapping object is given; Devices(null) leaves
        /// MakeFromCommentFieldIndex at 0, so the 2 seen below shows that the mapping was applied.
        /// </summary>
        private const string MappingJson = "{\"SeawardCommentMapping\":{\"MakeFromCommentFieldIndex\":2,\"NotesFromCommentFieldIndexes\":[0]}}";

        [Fact]
        public void Devices_CreatesEveryDeviceTypeWithItsFormats()
        {
            var devices = DevicesAndFormatsManager.Devices(null).ToList();

            Assert.Equal(DevicesAndFormatsManager.DeviceTypes.Count(), devices.Count);
            Assert.Equal(devices.Count, devices.Select(d => d.Id).Distinct().Count());
            Assert.All(devices, d => Assert.NotEmpty(d.Formats));
        }

        [Fact]
        public void Devices_AppliesTheCustomersSeawardCommentMapping()
        {
            // OfType<Apollo> also yields Apollo subclasses, so the exact-type check picks a plain
            // Apollo rather than a derived model.
            var apollo = DevicesAndFormatsManager.Devices(MappingJson).OfType<Apollo>().First(d => d.GetType() == typeof(Apollo));
            var variant = DevicesAndFormatsManager.Devices(MappingJson).OfType<Apollo_Variant_Model>().Single();
            var plain = DevicesAndFormatsManager.Devices(null).OfType<Apollo_Variant_Model>().Single();

            Assert.Equal(2, apollo.Settings.CommentMappingSettings.MakeFromCommentFieldIndex);
            Assert.Equal(new[] { 0 }, apollo.Settings.CommentMappingSettings.NotesFromCommentFieldIndexes);
            Assert.Equal(2, variant.Settings.CommentMappingSettings.MakeFromCommentFieldIndex);
            Assert.Equal(0, plain.Settings.CommentMappingSettings.MakeFromCommentFieldIndex);
        }

        [Fact]
        public void Formats_RoundTripThroughTheirFingerprints()
        {
            var formats = DevicesAndFormatsManager.Formats.ToList();
            Assert.Equal(DevicesAndFormatsManager.FormatTypes.Count(), formats.Count);

            // A device's formats keep the customer's comment mapping in their fingerprints.
            var apolloFormats = DevicesAndFormatsManager.Devices(MappingJson).OfType<Apollo>().First().Formats;
            // Every fingerprint, from the plain formats and from the mapped device, must parse
            // back to a format whose fingerprint is identical.
            foreach (var format in formats.Concat(apolloFormats))
            {
                var again = DevicesAndFormatsManager.GetFormatFromFingerprint(format.Fingerprint);
                Assert.Equal(format.Fingerprint, again.Fingerprint);
            }
        }

        [Fact]
        public void GetFormatFromFingerprint_RejectsAFingerprintThatNamesNoFormat()
        {
            // The name before the colon picks the format: an unknown name throws
            // InvalidOperationException, while a known name with a suffix it does not accept
            // throws ArgumentOutOfRangeException.
            Assert.Throws<InvalidOperationException>(() => DevicesAndFormatsManager.GetFormatFromFingerprint("NoSuchFormat:x"));
            Assert.Throws<ArgumentOutOfRangeException>(() => DevicesAndFormatsManager.GetFormatFromFingerprint("ZpdFormat:other"));
        }

        [Fact]
        public void ShowForCustomer_HidesDevicesMadeForAnotherCompany()
        {
            var device = new CompanyDevice();

            // ForSpecificCompanyName is compared without regard to case, so "acme ltd" matches
            // "ACME Ltd"; every catalogue device shows for an unrelated customer.
            Assert.True(device.ShowForCustomer("acme ltd"));
            Assert.False(device.ShowForCustomer("Other"));
            Assert.True(DevicesAndFormatsManager.Devices(null).All(d => d.ShowForCustomer("Other")));
        }

        /// <summary>
        /// A device with no formats, used only to give ShowForCustomer a company name to check.
        /// </summary>
        private class CompanyDevice : BaseDevice
        {
            public override string Id => "TEST";
            public override string Manufacturer => "Test";
            public override string Desc => "Test";
            public override System.Collections.Generic.IEnumerable<IFormat> Formats => new IFormat[0];
            public override string ForSpecificCompanyName => "ACME Ltd";
        }
    }
}
