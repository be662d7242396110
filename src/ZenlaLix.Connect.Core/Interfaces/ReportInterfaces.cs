/*
 * Progress payloads for record parsing and stream reading, each formatted as text for display.
 */
namespace ZenlaLix.Connect.Core.Interfaces
{
	public struct StreamParseProgressEventArgs
	{
		public int currentRecord;
		public int totalRecords;

		public override string ToString()
		{
			return currentRecord.ToString() + "/" + totalRecords.ToString() + " records";
		}
	}

	public struct StreamReadProgressEventArgs
	{
		public string unit;
		public long? currentCount;
		public long? totalCount;

		public override string ToString()
		{
			// With no total, only the count and unit print. For example, 512 and "KB" give "512
			// KB". Trim drops the leading space when the count is null too.
			if (totalCount.HasValue == false)
				return ((currentCount.HasValue == false ? "" : currentCount.ToString()) + " " + unit).Trim();
			else
				return string.Format("{0}/{1} {2}", currentCount, totalCount, unit).Trim();
		}
	}
}
