/*
 * Maps one CSV row from a tester export onto string properties through CsvHelper attributes. Name
 * binds each property to its header text. Optional marks columns that may be absent, so a file
 * lacking them still reads and the property stays unset. No value is parsed here; dates,
 * measurements and results remain text for callers. The two methods join the client or location
 * address parts into multi-line text, skipping blank ones.
 */
using CsvHelper.Configuration.Attributes;
using System.Text;

namespace ZenlaLix.Connect.Core.Models.Megger
{
	public class MeggerCsvRecord
	{
		#region Properties
		/// <summary>
		/// Columns without Optional are required: by default CsvHelper fails the read when a
		/// required header is missing from the file.
		/// </summary>
		[Name("PAT Model")]
		public string PATModel { get; set; }

		[Name("PAT Serial Number")]
		public string PATSerialNumber { get; set; }

		[Name("Client Name")]
		public string ClientName { get; set; }

		/// <summary>
		/// The client address lines and postcode are all optional. GetClientAddress joins whichever
		/// of them hold text.
		/// </summary>
		[Optional]
		[Name("Client Address 1")]
		public string ClientAddress1 { get; set; }

		[Optional]
		[Name("Client Address 2")]
		public string ClientAddress2 { get; set; }

		[Optional]
		[Name("Client Address 3")]
		public string ClientAddress3 { get; set; }

		[Optional]
		[Name("Client Address 4")]
		public string ClientAddress4 { get; set; }

		[Optional]
		[Name("Client Postcode")]
		public string ClientPostcode { get; set; }

		/// <summary>
		/// Location name and address parts are optional. GetLocationAddress uses the address lines
		/// and postcode but not the name.
		/// </summary>
		[Optional]
		[Name("Location Name")]
		public string LocationName { get; set; }

		[Optional]
		[Name("Location Address 1")]
		public string LocationAddress1 { get; set; }

		[Optional]
		[Name("Location Address 2")]
		public string LocationAddress2 { get; set; }

		[Optional]
		[Name("Location Address 3")]
		public string LocationAddress3 { get; set; }

		[Optional]
		[Name("Location Address 4")]
		public string LocationAddress4 { get; set; }

		[Optional]
		[Name("Location Postcode")]
		public string LocationPostcode { get; set; }

		/// <summary>
		/// Group columns are required and kept as text. Voltage and class arrive here as plain
		/// values, whereas GroupInfo derives them from bit flags.
		/// </summary>
		[Name("Group Code")]
		public string GroupCode { get; set; }

		[Name("Group Voltage (V)")]
		public string GroupVoltage { get; set; }

		[Name("Group Class")]
		public string GroupClass { get; set; }

		[Name("Group Description")]
		public string GroupDescription { get; set; }

		[Name("Group Extension Lead Flag")]
		public string GroupExtensionLeadFlag { get; set; }

		[Name("Asset ID")]
		public string AssetID { get; set; }

		[Name("Asset Serial Number")]
		public string AssetSerialNumber { get; set; }

		[Name("Asset Description")]
		public string AssetDescription { get; set; }

		[Name("Asset Fuse Rating")]
		public string AssetFuseRating { get; set; }

		[Name("Asset VA Rating")]
		public string AssetVARating { get; set; }

		[Name("Asset Room ID")]
		public string AssetRoomID { get; set; }

		/// <summary>
		/// Frequency and its unit are separate columns. The unit's header names M/W, and the value
		/// is stored without checking it.
		/// </summary>
		[Name("Asset Visual Retest Frequency")]
		public string AssetVisualRetestFrequency { get; set; }

		[Name("Asset Visual Retest Frequency Unit (M/W)")]
		public string AssetVisualRetestFrequencyUnit { get; set; }

		[Name("Asset Retest Frequency (M)")]
		public string AssetRetestFrequency { get; set; }

		[Name("Test Date")]
		public string TestDate { get; set; }

		[Name("Test Time")]
		public string TestTime { get; set; }

		/// <summary>
		/// Each visual item has its own P/F column, kept as the raw text from the file.
		/// </summary>
		[Name("Visual Case P/F")]
		public string VisualCase { get; set; }

		[Name("Visual Plug P/F")]
		public string VisualPlug { get; set; }

		[Name("Visual Lead P/F")]
		public string VisualLead { get; set; }

		[Name("Visual Switch P/F")]
		public string VisualSwitch { get; set; }

		[Name("Visual Socket P/F")]
		public string VisualSocket { get; set; }

		[Name("Visual Environment P/F")]
		public string VisualEnvironment { get; set; }

		[Name("Visual Suitability P/F")]
		public string VisualSuitability { get; set; }

		[Name("Visual Other P/F")]
		public string VisualOther { get; set; }

		[Name("Visual Check Result")]
		public string VisualCheckResult { get; set; }

		/// <summary>
		/// Bond test current and passband apply to all bond measurements in the row.
		/// </summary>
		[Name("Bond Test Current (A)")]
		public string BondTestCurrent { get; set; }

		[Name("Bond Passband (R)")]
		public string BondPassband { get; set; }

		/// <summary>
		/// Only measurement 1 and result 1 are required. Measurements and results 2 to 10 are
		/// optional, so files with fewer bond points still read.
		/// </summary>
		[Name("Bond Measurement 1 (R)")]
		public string BondMeasurement1 { get; set; }

		[Optional]
		[Name("Bond Measurement 2 (R)")]
		public string BondMeasurement2 { get; set; }

		[Optional]
		[Name("Bond Measurement 3 (R)")]
		public string BondMeasurement3 { get; set; }

		[Optional]
		[Name("Bond Measurement 4 (R)")]
		public string BondMeasurement4 { get; set; }

		[Optional]
		[Name("Bond Measurement 5 (R)")]
		public string BondMeasurement5 { get; set; }

		[Optional]
		[Name("Bond Measurement 6 (R)")]
		public string BondMeasurement6 { get; set; }

		[Optional]
		[Name("Bond Measurement 7 (R)")]
		public string BondMeasurement7 { get; set; }

		[Optional]
		[Name("Bond Measurement 8 (R)")]
		public string BondMeasurement8 { get; set; }

		[Optional]
		[Name("Bond Measurement 9 (R)")]
		public string BondMeasurement9 { get; set; }

		[Optional]
		[Name("Bond Measurement 10 (R)")]
		public string BondMeasurement10 { get; set; }

		/// <summary>
		/// Result n pairs with measurement n by number; nothing here checks that both are present.
		/// </summary>
		[Name("Bond Result 1")]
		public string BondResult1 { get; set; }

		[Optional]
		[Name("Bond Result 2")]
		public string BondResult2 { get; set; }

		[Optional]
		[Name("Bond Result 3")]
		public string BondResult3 { get; set; }

		[Optional]
		[Name("Bond Result 4")]
		public string BondResult4 { get; set; }

		[Optional]
		[Name("Bond Result 5")]
		public string BondResult5 { get; set; }

		[Optional]
		[Name("Bond Result 6")]
		public string BondResult6 { get; set; }

		[Optional]
		[Name("Bond Result 7")]
		public string BondResult7 { get; set; }

		[Optional]
		[Name("Bond Result 8")]
		public string BondResult8 { get; set; }

		[Optional]
		[Name("Bond Result 9")]
		public string BondResult9 { get; set; }

		[Optional]
		[Name("Bond Result 10")]
		public string BondResult10 { get; set; }

		[Name("Continuity Passband (R)")]
		public string ContinuityPassband { get; set; }

		/// <summary>
		/// As with bond, only the first continuity measurement and result are required, and 2 to 10
		/// may be missing.
		/// </summary>
		[Name("Continuity Measurement 1 (R)")]
		public string ContinuityMeasurement1 { get; set; }

		[Optional]
		[Name("Continuity Measurement 2 (R)")]
		public string ContinuityMeasurement2 { get; set; }

		[Optional]
		[Name("Continuity Measurement 3 (R)")]
		public string ContinuityMeasurement3 { get; set; }

		[Optional]
		[Name("Continuity Measurement 4 (R)")]
		public string ContinuityMeasurement4 { get; set; }

		[Optional]
		[Name("Continuity Measurement 5 (R)")]
		public string ContinuityMeasurement5 { get; set; }

		[Optional]
		[Name("Continuity Measurement 6 (R)")]
		public string ContinuityMeasurement6 { get; set; }

		[Optional]
		[Name("Continuity Measurement 7 (R)")]
		public string ContinuityMeasurement7 { get; set; }

		[Optional]
		[Name("Continuity Measurement 8 (R)")]
		public string ContinuityMeasurement8 { get; set; }

		[Optional]
		[Name("Continuity Measurement 9 (R)")]
		public string ContinuityMeasurement9 { get; set; }

		[Optional]
		[Name("Continuity Measurement 10 (R)")]
		public string ContinuityMeasurement10 { get; set; }

		[Name("Continuity Result 1")]
		public string ContinuityResult1 { get; set; }

		[Optional]
		[Name("Continuity Result 2")]
		public string ContinuityResult2 { get; set; }

		[Optional]
		[Name("Continuity Result 3")]
		public string ContinuityResult3 { get; set; }

		[Optional]
		[Name("Continuity Result 4")]
		public string ContinuityResult4 { get; set; }

		[Optional]
		[Name("Continuity Result 5")]
		public string ContinuityResult5 { get; set; }

		[Optional]
		[Name("Continuity Result 6")]
		public string ContinuityResult6 { get; set; }

		[Optional]
		[Name("Continuity Result 7")]
		public string ContinuityResult7 { get; set; }

		[Optional]
		[Name("Continuity Result 8")]
		public string ContinuityResult8 { get; set; }

		[Optional]
		[Name("Continuity Result 9")]
		public string ContinuityResult9 { get; set; }

		[Optional]
		[Name("Continuity Result 10")]
		public string ContinuityResult10 { get; set; }

		/// <summary>
		/// Insulation, leakage and VA each have a single required measurement with its passband and
		/// result.
		/// </summary>
		[Name("Insulation Test Voltage (V)")]
		public string InsulationTestVoltage { get; set; }

		[Name("Insulation Passband (M)")]
		public string InsulationPassband { get; set; }

		[Name("Insulation Measurement (M)")]
		public string InsulationMeasurement { get; set; }

		[Name("Insulation Result")]
		public string InsulationResult { get; set; }

		[Name("Leakage Test Type")]
		public string LeakageTestType { get; set; }

		[Name("Leakage Passband (mA)")]
		public string LeakagePassband { get; set; }

		[Name("Leakage Measurement (mA)")]
		public string LeakageMeasurement { get; set; }

		[Name("Leakage Result")]
		public string LeakageResult { get; set; }

		[Name("VA Passband (VA)")]
		public string VAPassband { get; set; }

		[Name("VA Measurement (VA)")]
		public string VAMeasurement { get; set; }

		[Name("VA Result")]
		public string VAResult { get; set; }

		/// <summary>
		/// Flash columns are optional, so an export without a flash section reads without error.
		/// </summary>
		[Optional]
		[Name("Flash Test Voltage (V)")]
		public string FlashTestVoltage { get; set; }

		[Optional]
		[Name("Flash Passband (mA)")]
		public string FlashPassband { get; set; }

		[Optional]
		[Name("Flash Measurement (mA)")]
		public string FlashMeasurement { get; set; }

		[Optional]
		[Name("Flash Result")]
		public string FlashResult { get; set; }

		/// <summary>
		/// Name with two strings accepts either header spelling: with a trailing space or without.
		/// The property binds whichever one the file uses.
		/// </summary>
		[Name("Polarity Test ", "Polarity Test")]
		public string PolarityTest { get; set; }

		[Name("Polarity Result")]
		public string PolarityResult { get; set; }

		/// <summary>
		/// RCD columns are optional and stored without interpretation.
		/// </summary>
		[Optional]
		[Name("RCD Test Type")]
		public string RCDTestType { get; set; }

		[Optional]
		[Name("RCD Passband")]
		public string RCDPassband { get; set; }

		[Optional]
		[Name("RCD Measurement")]
		public string RCDMeasurement { get; set; }

		[Optional]
		[Name("RCD Result")]
		public string RCDResult { get; set; }

		/// <summary>
		/// Notes are optional; an absent column leaves the property null.
		/// </summary>
		[Optional]
		[Name("User Notes")]
		public string UserNotes { get; set; }

		/// <summary>
		/// Repair code, tester and overall status are required columns.
		/// </summary>
		[Name("Repair Code")]
		public string RepairCode { get; set; }

		[Name("Tested by")]
		public string TestedBy { get; set; }

		[Name("Test Overall Status")]
		public string TestOverallStatus { get; set; }

		/// <summary>
		/// The licence column may be missing from the file.
		/// </summary>
		[Optional]
		[Name("Licence Number")]
		public string LicenceNumber { get; set; }
		#endregion

		#region Methods
		/// <summary>
		/// Each non-blank part is appended with AppendLine, and the postcode is prefixed with "Post
		/// Code ". Whitespace-only parts are skipped. For example, Address1 "A" and postcode "P"
		/// give "A", a newline, "Post Code P" and a newline. If every part is blank, the result is
		/// an empty string.
		/// </summary>
		public string GetClientAddress()
		{
			StringBuilder sb = new StringBuilder();
			if (!string.IsNullOrWhiteSpace(ClientAddress1))
				sb.AppendLine(ClientAddress1);
			if (!string.IsNullOrWhiteSpace(ClientAddress2))
				sb.AppendLine(ClientAddress2);
			if (!string.IsNullOrWhiteSpace(ClientAddress3))
				sb.AppendLine(ClientAddress3);
			if (!string.IsNullOrWhiteSpace(ClientAddress4))
				sb.AppendLine(ClientAddress4);
			if (!string.IsNullOrWhiteSpace(ClientPostcode))
				sb.AppendLine("Post Code " + ClientPostcode);
			return sb.ToString();
		}

		/// <summary>
		/// Works like GetClientAddress but uses the Location address fields. A non-empty result
		/// ends with a newline.
		/// </summary>
		public string GetLocationAddress()
		{
			StringBuilder sb = new StringBuilder();
			if (!string.IsNullOrWhiteSpace(LocationAddress1))
				sb.AppendLine(LocationAddress1);
			if (!string.IsNullOrWhiteSpace(LocationAddress2))
				sb.AppendLine(LocationAddress2);
			if (!string.IsNullOrWhiteSpace(LocationAddress3))
				sb.AppendLine(LocationAddress3);
			if (!string.IsNullOrWhiteSpace(LocationAddress4))
				sb.AppendLine(LocationAddress4);
			if (!string.IsNullOrWhiteSpace(LocationPostcode))
				sb.AppendLine("Post Code " + LocationPostcode);
			return sb.ToString();
		}
		#endregion
	}
}
