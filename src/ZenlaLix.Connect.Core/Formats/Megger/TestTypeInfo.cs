/*
 * Value type describing a test type: its description, extended-description and results table
 * names, and an optional default interval with unit.
 */
namespace ZenlaLix.Connect.Core.Formats.Megger
{
	struct TestTypeInfo
	{
		public string Description;
		public string ExtendedDescriptionTable;
		public string ResultsTable;
		public int? DefaultTestInterval;
		public string TestIntervalUnit;

		/// <summary>
		/// Null Description yields an empty string.
		/// </summary>
		public override string ToString() => Description ?? "";
	}
}
