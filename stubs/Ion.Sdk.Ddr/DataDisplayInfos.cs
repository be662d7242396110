// Stand-in for Metrel's Ion.Sdk.Ddr (not served): the DataDisplayInfos tables of ids, names and units
// that the Metrel formats look up.
using System.Collections.Generic;

namespace Ion.Sdk.Ddr
{
    public static class DataDisplayInfos
    {
        // Kinds of node in the ES Manager tree (the SO element's OID).
        public static readonly List<DataDisplayInfo> StructureObjectInfoList = new List<DataDisplayInfo>
        {
            new DataDisplayInfo(0, "Root"),
            new DataDisplayInfo(36, "Customer"),
            new DataDisplayInfo(37, "Node"),
            new DataDisplayInfo(42, "APPLIANCE_full_description"),
            new DataDisplayInfo(43, "APPLIANCE_short_description"),
        };

        // A node's parameters (the P elements of Ps).
        public static readonly List<DataDisplayInfo> ParameterInfoList = new List<DataDisplayInfo>
        {
            new DataDisplayInfo(194, "Inventary_No_of_appliance"),
            new DataDisplayInfo(195, "Appliance_name"),
            new DataDisplayInfo(212, "Location_of_appliance"),
            new DataDisplayInfo(215, "Retest_period_in_months"),
            new DataDisplayInfo(237, "Name"),
            new DataDisplayInfo(238, "Description"),
            new DataDisplayInfo(257, "Retest_date"),
            new DataDisplayInfo(258, "User_Name"),
            new DataDisplayInfo(259, "Inspector"),
            new DataDisplayInfo(261, "Test_Date"),
        };

        public static readonly List<DataDisplayInfo> MeasurementInspectionInfoList = new List<DataDisplayInfo>
        {
            new DataDisplayInfo(1, "Visual_inspection"),
        };

        public static readonly List<DataDisplayInfo> MeasurementInfoList = new List<DataDisplayInfo>
        {
            new DataDisplayInfo(1, "Continuity"),
            new DataDisplayInfo(2, "Insulation_resistance"),
            new DataDisplayInfo(3, "Substitute_leakage"),
        };

        public static readonly List<DataDisplayInfo> MeasurementResultInfoList = new List<DataDisplayInfo>
        {
            new DataDisplayInfo(1, "R_PE", "Ohm"),
            new DataDisplayInfo(2, "R_ISO", "Ohm"),
            new DataDisplayInfo(3, "I_sub", "mA"),
            new DataDisplayInfo(4, "Visual_inspection_result"),
        };

        public static readonly List<DataDisplayInfo> MeasurementResultLimitInfoList = new List<DataDisplayInfo>
        {
            new DataDisplayInfo(1, "R_PE_limit", "Ohm"),
            new DataDisplayInfo(2, "R_ISO_limit", "Ohm"),
            new DataDisplayInfo(3, "I_sub_limit", "mA"),
            new DataDisplayInfo(4, "Test_duration", "s"),
        };

        public static readonly List<DataDisplayInfo> MeasurementParameterInfoList = new List<DataDisplayInfo>
        {
            new DataDisplayInfo(1, "DateTime"),
            new DataDisplayInfo(2, "Measurement_ID"),
            new DataDisplayInfo(3, "Comment_1"),
            new DataDisplayInfo(5, "Test_current"),
        };
    }

    public class DataDisplayInfo
    {
        public DataDisplayInfo(int id, string name, string unit = null)
        {
            Id = id;
            Name = name;
            Unit = unit == null ? null : new Unit { Name = unit };
        }

        public int Id { get; }
        public string Name { get; }
        public Unit Unit { get; }
    }

    public class Unit
    {
        public string Name { get; set; }
    }
}
