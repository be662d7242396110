// Stand-in for Metrel's Ion.Sdk.Ddr (not served): the DataDisplayInfos tables of ids, names and units
// that the Metrel formats look up.
namespace Ion.Sdk.Ddr
{
    public static class DataDisplayInfos
    {
    }
}
