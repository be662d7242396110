using Newtonsoft.Json;
using ZenlaLix.Dal.Attributes;

namespace ZenlaLix.Dal
{
    //Import Asset model is an extension of the asset model with the addition of needed but unmapped meta data
    public class ImportAsset : Asset
    {
        /// <summary>
        ///  Idiosyncratic ImportAsset option - as we need a tri-value field - "Override" - "Ignore" - "Not Set" in order to give us control, rather than stick to the asset setting
        /// </summary>
        [DoesNotMapToDBDataField]
        [JsonIgnore]
        public bool? OptionUpdateAsset { get; set; }
    }
}
