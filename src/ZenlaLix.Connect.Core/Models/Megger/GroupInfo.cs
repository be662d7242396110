/*
 * Decodes one group row, an array of string fields, into fixed group settings, all in the
 * constructor. Fields 1 and 3 are copied as name and description. Fields 2 and 4 are parsed as
 * bytes and unpacked bit by bit into mains voltage, class and the selected tests. Fields 5 to 9
 * are codes mapped through eight-entry lookup tables to test limits. Each lookup keeps only the
 * code's low three bits, so any integer code picks an entry.
 */
using ZenlaLix.Connect.Core.Extensions;

namespace ZenlaLix.Connect.Core.Models.Megger
{
	public class GroupInfo
	{
		public string Name { get; private set; }
		public string Description { get; private set; }
		public int MainsVoltage { get; private set; }
		public int ClassId { get; private set; }
		public bool HasTestVisual { get; private set; }
		public bool HasTestEarthCont { get; private set; }
		public bool HasTestPolarity { get; private set; }
		public bool HasTestEarthBond { get; private set; }
		public bool HasTestInsulation { get; private set; }
		public bool HasTestOperation { get; private set; }
		public bool HasTestEarthLeak { get; private set; }
		public bool HasTestFlash { get; private set; }
		public int EarthBondLoadAmps { get; private set; }
		public float EarthBondLimitMaxOhm { get; private set; }
		public float ContinuityLimitMaxOhm { get; private set; }
		public float InsulationLimitMinMOhm { get; private set; }
		public float OperationLimitMaxVA { get; private set; }
		public float EarthLeakLimitMaxmA { get; private set; }

		/// <summary>
		/// Needs at least ten fields; a shorter array throws IndexOutOfRangeException, and
		/// non-numeric codes throw from Parse.
		/// </summary>
		public GroupInfo(string[] groupRow)
		{
			Name = groupRow[1];
			Description = groupRow[3];

			// byte.Parse rejects values above 255. If bit 0 is set the voltage is 110, otherwise
			// 230. If bit 1 is set the class is 1, otherwise 2. For example, "3" gives 110 V,
			// class 1.
			byte settings = byte.Parse(groupRow[2]);
			MainsVoltage = settings.Bit(0) ? 110 : 230;
			ClassId = settings.Bit(1) ? 1 : 2;

			// Bit n enables one test, from bit 0 for visual to bit 7 for flash. For example, "9"
			// (binary 1001) enables visual and earth bond only.
			byte testsSelected = byte.Parse(groupRow[4]);
			HasTestVisual = testsSelected.Bit(0);
			HasTestEarthCont = testsSelected.Bit(1);
			HasTestPolarity = testsSelected.Bit(2);
			HasTestEarthBond = testsSelected.Bit(3);
			HasTestInsulation = testsSelected.Bit(4);
			HasTestOperation = testsSelected.Bit(5);
			HasTestEarthLeak = testsSelected.Bit(6);
			HasTestFlash = testsSelected.Bit(7);

			EarthBondLimitMaxOhm = GetEarthBondLimitMaxOhm(groupRow[5]);
			ContinuityLimitMaxOhm = GetContinuityLimitMaxOhm(groupRow[6]);
			InsulationLimitMinMOhm = GetInsulationLimitMinMOhm(groupRow[7]);
			OperationLimitMaxVA = GetOperationLimitMaxVA(groupRow[8]);
			EarthLeakLimitMaxmA = GetEarthLeakLimitmA(groupRow[9]);
		}

		private float GetInsulationLimitMinMOhm(string code) =>
			new float[] {
				0.5f,
				1f,
				2f,
				5f,
				7f,
				10f,
				20f,
				50f }
			/// <summary>
			/// Masking with 0b111 keeps the index within 0 to 7. For example, code 10 reads entry
			/// 2, which is 2, and a negative code such as -10 reads entry 6.
			/// </summary>
			[int.Parse(code) & 0b111];

		private float GetContinuityLimitMaxOhm(string code) =>
			new float[] {
				0.1f,
				0.5f,
				0.8f,
				1f,
				1.5f,
				2f,
				5f,
				10f}
			[int.Parse(code) & 0b111];

		private float GetOperationLimitMaxVA(string code) =>
			new float[] {
				50f,
				200f,
				500f,
				1000f,
				1500f,
				2000f,
				2500f,
				3000f}
			[int.Parse(code) & 0b111];

		private float GetEarthLeakLimitmA(string code) =>
			new float[] {
				0.5f,
				1f,
				2f,
				3.5f,
				5f,
				7.5f,
				10f,
				15f}
			[int.Parse(code) & 0b111];

		private float? GetFlashTestLimitmA(string code) =>
			new float[] {
				0.2f,
				0.5f,
				0.75f,
				1f,
				1.5f,
				2f,
				2.5f,
				3f}
			[int.Parse(code) & 0b111];

		private float GetEarthBondLimitMaxOhm(string code) =>
			new float[] {
				0.05f,
				0.1f,
				0.2f,
				0.5f,
				0.75f,
				1f,
				1.5f,
				2f}
			[int.Parse(code) & 0b111];
	}
}
