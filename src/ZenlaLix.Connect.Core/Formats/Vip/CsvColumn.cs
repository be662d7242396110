namespace ZenlaLix.Connect.Core.Formats.Vip
{
    /// <summary>
    /// The columns of a VIP CSV export, in file order.
    /// </summary>
    public enum CsvColumn
    {
        /// <summary>
        /// Each member's position is used as the row index, so reordering or inserting members
        /// shifts every read.
        /// </summary>
        Site,
        Location,
        AssetId,
        Description,
        Make,
        Model,
        SerialNumber,
        Class,
        Voltage,
        Amps,
        Wattage,
        LastTestDate,
        OverallResult,
        TestedBy,
        EarthTestName,
        EarthTestResult,
        InsulationTest,
        InsultationTestResult,
        FuseTest,
        FuseTestResult,
        VisualTest,
        VisualTestResult
    }
}
