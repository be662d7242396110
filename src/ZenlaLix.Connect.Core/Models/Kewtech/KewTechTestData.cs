/*
 * Holds one test record with every field kept as an unparsed string, so values, units and pass
 * texts are stored exactly as read.
 */
namespace ZenlaLix.Connect.Core.Models.Kewtech
{
	public class KewTechTestData
	{
		/// <summary>
		/// Number and Date are strings too, so no format is enforced and a blank stays blank rather
		/// than failing.
		/// </summary>
		public string Number { get; set; }
		public string Date { get; set; }
		public string AppNo { get; set; }
		public string Description { get; set; }
		public string Location { get; set; }
		public string Freq { get; set; }
		public string Mode { get; set; }
		public string VisualPass { get; set; }
		public string LeadPass { get; set; }
		public string Text { get; set; }
		public string Site { get; set; }
		/// <summary>
		/// From here each test is a group of up to three strings: the value, its unit in the
		/// matching UOM property, and its pass text.
		/// </summary>
		public string EarthCurrent { get; set; }
		public string EarthCurrentUOM { get; set; }
		public string Earth { get; set; }
		public string EarthUOM { get; set; }
		public string EarthPass { get; set; }
		public string Ins { get; set; }
		public string InsUOM { get; set; }
		public string InsPass { get; set; }
		public string Flash { get; set; }
		public string FlashUOM { get; set; }
		public string FlashPass { get; set; }
		public string Load { get; set; }
		public string LoadUOM { get; set; }
		public string LoadPass { get; set; }
		public string Lkge { get; set; }
		public string LkgeUOM { get; set; }
		public string LkgePass { get; set; }
		public string TLeak { get; set; }
		public string TLeakUOM { get; set; }
		public string TLeakPass { get; set; }
		public string User { get; set; }
	}
}
