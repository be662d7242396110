/*
 * An Apollo variant whose default comment mapping takes make, model, serial number and type from
 * comments 0 to 3. Visual inspection also comes from comment 3. A customer mapping, when present,
 * replaces these defaults as a whole.
 */
using ZenlaLix.Connect.Core.Formats.Seaward.Shared;

namespace ZenlaLix.Connect.Core.Devices.Seaward
{
    public class Apollo_Variant_Model : Apollo
    {
        public override string Id => "SEAWARD_APOLLO_VARIANT_MODEL";
        public override string Desc => "Apollo 400/500/600/400+/500+/600+ (Model info from Notes)";
        public override bool IsVariant => true;

        public Apollo_Variant_Model(CustomerDeviceSettings settings = null) : base(settings)
        {
            var cmSettings = settings?.SeawardCommentMapping ?? new SeawardCommentMappingSettings(
                    applianceMakeComment: 0,
                    applianceModelComment: 1,
                    applianceSerialNumberComment: 2,
                    applianceTypeComment: 3,
                    randomComment: null,
                    randomFixedComment: null,
                    visualInspectionComment: 3
                    );

            // This overwrites the Settings built by the base constructor. Formats reads Settings
            // on each access, so every format it creates uses this mapping.
            Settings = new SeawardBaseFormatSettings(false, false, cmSettings);
        }
    }
}
