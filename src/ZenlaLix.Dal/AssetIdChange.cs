/*
 * Pairs an old and a new AssetId; ToString renders them as "A1 => A2".
 */
namespace ZenlaLix.Dal
{
    public struct AssetIdChange
    {
        public string OldAssetId { get; set; }
        public string NewAssetId { get; set; }

        public override string ToString()
        {
            return OldAssetId + " => " + NewAssetId;
        }
    }
}
