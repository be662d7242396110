/*
 * Row shape returned by the GetDataTagDefaults procedure; StoredProcedures fills these properties
 * from result columns of the same names, and nullable ones accept NULL columns.
 */
namespace ZenlaLix.Dal.StoredProcs.ReturnTypes
{
	public class GetDataTagDefaults_Result
	{
		public int Id { get; set; }
		public int? ParentId { get; set; }
		public int Depth { get; set; }
		public string Name { get; set; }
		public int? DefaultRetestPeriod { get; set; }
		public int? DefaultRetestPeriodUnitId { get; set; }
		public int? DefaultRetestPeriodVisual { get; set; }
		public int? DefaultRetestPeriodVisualUnitId { get; set; }
		public int? DefaultInspectionPeriod { get; set; }
		public int? DefaultInspectionPeriodUnitId { get; set; }
		public string DefaultCustomFieldValues { get; set; }
		public string DefaultInspectionCategoriesJson { get; set; }

		/// <summary>
		/// For display and debugging, e.g. Id 5 named Valves gives: Data tag 5: "Valves".
		/// </summary>
		public override string ToString()
		{
			return $"Data tag {Id}: \"{Name}\"";
		}
	}
}
