/*
 * Maps each DraveNexCsvRow property to a CSV column by header name for CsvHelper. Every mapping
 * accepts any of its listed alternative headers, so one row type reads files that use either
 * header set. Every mapping is also Optional, so an absent column leaves the property at its
 * default instead of failing the read.
 */
using CsvHelper.Configuration;

namespace ZenlaLix.Connect.Core.Formats
{
    public class DraveNexCsvRowMap : ClassMap<DraveNexCsvRow>
    {
        public DraveNexCsvRowMap()
        {
            Map(m => m.TestCategory).Name("Test Category", "product_category").Optional();
            Map(m => m.SubCategory).Name("Sub Category", "product_subcategory").Optional();
            Map(m => m.Standard).Name("Standard", "zblank1").Optional();
            Map(m => m.ProcedureReference).Name("Procedure Reference", "zblank2").Optional();
            // Three header spellings are accepted here; CsvHelper uses the first of them found in
            // the header row.
            Map(m => m.AssetId).Name("Asset Number", "Asset ID", "Client Asset ID").Optional();
            Map(m => m.TestDate).Name("Tested", "Last Tested Date").Optional();
            Map(m => m.Result).Name("Result", "Last Tested Result").Optional();
            Map(m => m.RetestInterval).Name("Interval").Optional();
            Map(m => m.TestComment).Name("Comments", "Last Tested Comment").Optional();
            Map(m => m.Person).Name("Technician", "Tested By").Optional();
            Map(m => m.CalibrationCertificate).Name("Calibration Certificate", "Cal Cert").Optional();
            Map(m => m.PedOhms).Name("Ohms (PED)", "Ohms").Optional();
            Map(m => m.TestVoltage).Name("Test Voltage").Optional();
            Map(m => m.WetTestCompleted).Name("Wet Test Complete", "Wet_Stick_Tested").Optional();
        }
    }
}
