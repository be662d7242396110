/*
 * Decodes a tester's binary download, record by record, into tester details and per-item test
 * results, and provides the matching encoders for measurement values and the four-line comment
 * field. ReadCoreRecord reads a record prefix and dispatches on the record type. A test record is
 * read as fixed-width text fields, then retest intervals, the raw test sequence, and a list of
 * coded test details ending at 0xFF. Every reader advances the same DataStream, so calls must
 * follow the byte layout exactly; reading one field too many or too few shifts every field after
 * it. The settings passed to the constructor decide which comment lines fill which test
 * properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenlaLix.Dal;
using ZenlaLix.Connect.Core.Helpers;
using ZenlaLix.Connect.Core.Extensions;
using ZenlaLix.Connect.Core.Models.Seaward;
using ZenlaLix.Connect.Core.Models;

namespace ZenlaLix.Connect.Core.Formats.Seaward.Shared
{
	public class SeawardFormatBase
	{
		/// <summary>
		/// Supplies the comment mapping used by ParseCommentFields and exposed through
		/// CommentMappingSettings.
		/// </summary>
		protected readonly SeawardBaseFormatSettings _settings;

		public SeawardFormatBase(SeawardBaseFormatSettings settings)
		{
			_settings = settings;
		}

		/// <summary>
		/// Returns a TesterInfo for a header record, a SeawardTest for a test record, or null for
		/// the end-of-data record, so callers loop until null. The prefix is a little-endian
		/// length, a little-endian counter and two zero bytes; for example, length bytes 0x10, 0x01
		/// give 16 + 256 = 272.
		/// </summary>
		protected object ReadCoreRecord(DataStream stream, int? endPos = null, bool hasVisualRetestPeriod = false)
		{
			int recordLength1 = stream.ReadByte();
			int recordLength2 = stream.ReadByte();
			int recordLength = recordLength1 + (recordLength2 * 256);
			ushort recordCounter = (ushort)(stream.ReadByte("Byte") + (stream.ReadByte("Byte") * 256));
			stream.ReadExpectedByte(0);
			stream.ReadExpectedByte(0);

			byte recordType = stream.ReadByte("Record identifier");
			switch (recordType)
			{
				case 0x55: //header
					return ReadHeaderRecord(stream);
				case 0x01: //test
					return ReadTestRecord(stream, endPos, hasVisualRetestPeriod);
				case 0xAA: //end of data
					stream.ReadExpectedByte(0xFF);
					return null;
				default:
					// Any other identifier throws, because the size of an unknown record is not
					// read and the stream cannot be realigned.
					throw new NotImplementedException("Unknown record identifier.");
			}
		}

		/// <summary>
		/// Reads two 20-character text fields and then requires the 0xFF delimiter, so a header of
		/// the wrong length fails here instead of corrupting the next record.
		/// </summary>
		protected static TesterInfo ReadHeaderRecord(DataStream stream)
		{
			var testerInfo = new TesterInfo
			{
				InstrumentType = "Seaward " + stream.ReadTextField(20),
				InstrumentSerialNumber = stream.ReadTextField(20),
			};

			//Record delimiter
			stream.ReadExpectedByte(255);
			return testerInfo;
		}

		/// <summary>
		/// endPos lets the caller skip trailing padding to the next record boundary, and
		/// hasVisualRetestPeriod selects which of the two test-record layouts follows the test
		/// name.
		/// </summary>
		protected SeawardTest ReadTestRecord(DataStream stream, int? endPos = null, bool hasVisualRetestPeriod = false)
		{
			var status = GetStatus(stream.ReadByte());
			var test = new SeawardTest();
			test.AssetId = stream.ReadTextField(16).Trim();
			test.Description = stream.ReadTextField(64).Trim();
			test.Site = stream.ReadTextField(16).Trim();
			test.Location = stream.ReadTextField(16).Trim();
			byte[] dateTimeBytes = stream.ReadBytes(7);
			// Date is set only when the seven bytes parse to a DateTime; otherwise it keeps its
			// default.
			if (Sss.ParseDateTimeBytes(dateTimeBytes) is DateTime date)
				test.Date = date;
			test.Person = stream.ReadTextField(16).Trim();
			// A null comment field becomes four null lines, so any properties mapped from comment
			// lines are set to null instead of being skipped.
			var comments = stream.ReadTextField(128)?.Split('\n') ?? new string[4];
			// Runs after Description and Person are read, so a mapping that points at a comment
			// line overwrites those fixed-field values.
			ParseCommentFields(test, comments);

			long hasRetest = stream.ReadByte();
			bool hasRetestPeriod;
			switch (hasRetest)
			{
				case 0x01: hasRetestPeriod = false; break;
				case 0x02: hasRetestPeriod = true; break;
				default: throw new Exception("Unknown 'has retest' code.");
			}

			byte retestCode = stream.ReadByte("Test period in months, or in weeks if 0x80 bit is set.");
			var retestInterval = ParseRetestInterval(retestCode);
			// Without a retest period, the full interval gets a null number in years; the parsed
			// retestInterval is still used for the single-period layout below.
			test.RetestIntervalFull = hasRetestPeriod ? retestInterval : new RetestInterval(null, RetestPeriodUnitEnum.Years);

			test.TestName = stream.ReadTextField(30).Trim();

			// Normal sticker file format comes in two types - these bytes differentiate which it is
			if (hasVisualRetestPeriod)
			{
				// Sticker file format with 'visual test' retest period
				byte retestCode2 = stream.ReadByte();
				// The visual-period layout reads one more interval byte and then skips 15 bytes.
				test.RetestIntervalVisual = ParseRetestInterval(retestCode2);
				byte[] unknownBytes1 = stream.ReadBytes(15);
			}
			else
			{
				// Sticker file format with single retest period
				SetIntervalsFromSingleInterval(test, retestInterval.Number, test.RetestIntervalFull.Unit);
				// This layout reads a 16-character field here that is not stored on the test.
				string testerId = stream.ReadTextField(16);
			}

			test.TestSequence = ReadTestSequence(stream);

			// Skipped tests carry no detail list in the stream, so nothing is read and the list
			// stays empty.
			if (status != TestStatus.Skip)
			{
				test.TestDetails = ReadTestDetailsTypeB(stream);
				test.FullOrVisual = GetFullOrVisual(test.TestDetails);
			}
			else
				test.TestDetails = new List<TestDetail>();

			// Padding is skipped only in the single-period layout and only when the caller gave an
			// end position.
			if (!hasVisualRetestPeriod)
				if (endPos != null)
					while (stream.Position < endPos)
						stream.ReadByte("Byte"); //skip padding bytes

			return test;
		}

		/// <summary>
		/// The high bit selects weeks and the low seven bits give the count: 0x84 (132) gives 4
		/// weeks, while 12 gives 12 months.
		/// </summary>
		private RetestInterval ParseRetestInterval(int intervalCode)
		{
			switch (intervalCode & 0x80)
			{
				case 0x80:
					return new RetestInterval(intervalCode - 0x80, RetestPeriodUnitEnum.Weeks);
				default:
					return new RetestInterval(intervalCode, RetestPeriodUnitEnum.Months);
			}
		}

		/// <summary>
		/// 0xFF means skipped; otherwise only the low two bits count, so 0x05 gives Pass and both 2
		/// and 3 give Fail.
		/// </summary>
		protected static TestStatus GetStatus(byte value)
		{
			if (value == 0xFF) return TestStatus.Skip;

			switch (value & 0b00000011)
			{
				case 0: return TestStatus.Information;
				case 1: return TestStatus.Pass;
				case 2: return TestStatus.Fail;
				case 3: return TestStatus.Fail;
				default: throw new ArgumentOutOfRangeException("value", "Unknown status code.");
			}
		}

		/// <summary>
		/// Null or empty values are returned unchanged, which the callers rely on when optional
		/// test properties are missing.
		/// </summary>
		static string Truncate(string value, int maxLength) => string.IsNullOrEmpty(value) ? value : value.Length <= maxLength ? value : value.Substring(0, maxLength);

		/// <summary>
		/// Builds four '\n'-terminated lines, the reverse of ParseCommentFields. For each slot the
		/// first matching mapping wins, in the order description, make, model, serial, person,
		/// repair, notes. With NotesFromCommentFieldIndexes {2, 3} and notes "a\r\nb", slot 2 gets
		/// "a" and slot 3 gets "b". Unmapped slots, null values and missing note lines become empty
		/// lines, and every line is cut to 31 characters.
		/// </summary>
		internal static string GenerateCommentField(SeawardTest test, SeawardCommentMappingSettings mapping)
		{
			mapping = mapping ?? new SeawardCommentMappingSettings();
			string field = "";
			string[] notes = test.Notes?.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
			for (int i = 0; i < 4; i++)
			{
				if (mapping.DescriptionFromCommentFieldIndex == i) field += Truncate(test.Description, 31) + "\n";
				else if (mapping.MakeFromCommentFieldIndex == i) field += Truncate(test.Make, 31) + "\n";
				else if (mapping.ModelFromCommentFieldIndex == i) field += Truncate(test.Model, 31) + "\n";
				else if (mapping.SerialFromCommentFieldIndex == i) field += Truncate(test.SerialNumber, 31) + "\n";
				else if (mapping.PersonFromCommentFieldIndex == i) field += Truncate(test.Person, 31) + "\n";
				else if (mapping.RepairFromCommentFieldIndex == i) field += Truncate(test.Repair, 31) + "\n";
				else if (Array.IndexOf(mapping.NotesFromCommentFieldIndexes, i) is int j && j >= 0 && j < notes?.Length) field += Truncate(notes[j], 31) + "\n";
				else field += "\n";
			}
			return field;
		}

		/// <summary>
		/// Exposes the mapping from the constructor's settings so that GenerateCommentField can be
		/// called with the same mapping used for parsing.
		/// </summary>
		internal SeawardCommentMappingSettings CommentMappingSettings => _settings.CommentMappingSettings;

		protected void ParseCommentFields(SeawardTest test, string[] comments)
		{
			// Sets a property only when its index is configured and the comments array has that
			// many lines.
			void setIf(Action<string> setter, int? fieldIndex)
			{
				if (fieldIndex is int x && comments.Length > x) setter(comments[x]);
			}
			setIf(v => test.Description = v, _settings.CommentMappingSettings.DescriptionFromCommentFieldIndex);
			setIf(v => test.Make = v, _settings.CommentMappingSettings.MakeFromCommentFieldIndex);
			setIf(v => test.Model = v, _settings.CommentMappingSettings.ModelFromCommentFieldIndex);
			setIf(v => test.SerialNumber = v, _settings.CommentMappingSettings.SerialFromCommentFieldIndex);
			setIf(v => test.Person = v, _settings.CommentMappingSettings.PersonFromCommentFieldIndex);
			setIf(v => test.Repair = v, _settings.CommentMappingSettings.RepairFromCommentFieldIndex);
			// Notes are taken only when every configured index exists. The chosen lines are joined
			// with CRLF in configuration order, and trailing CR, LF and spaces are then trimmed.
			if (_settings.CommentMappingSettings.NotesFromCommentFieldIndexes.Length > 0 && comments.Length > _settings.CommentMappingSettings.NotesFromCommentFieldIndexes.Max())
				test.Notes = string.Join("\r\n", _settings.CommentMappingSettings.NotesFromCommentFieldIndexes.Select(i => comments[i]).ToArray()).TrimEnd("\r\n ".ToCharArray());
		}

		/// <summary>
		/// The length is two little-endian bytes, and exactly that many bytes are returned
		/// unparsed.
		/// </summary>
		protected static byte[] ReadTestSequence(DataStream stream)
		{
			int recordLength1 = stream.ReadByte();
			int recordLength2 = stream.ReadByte();

			int recordLength = recordLength1 + (recordLength2 * 256);
			return stream.ReadBytes(recordLength);
		}

		/// <summary>
		/// A nonzero count in years becomes a full interval of 0 years and a visual interval of
		/// that count in months: (1, Years) gives Full (0, Years) and Visual (1, Months). Any other
		/// input sets both intervals to the same value.
		/// </summary>
		protected void SetIntervalsFromSingleInterval(SeawardTest test, int? testInterval, RetestPeriodUnitEnum testIntervalType)
		{
			if (testIntervalType == RetestPeriodUnitEnum.Years && testInterval != null && testInterval != 0)
			{
				test.RetestIntervalFull = new RetestInterval(0, RetestPeriodUnitEnum.Years);
				test.RetestIntervalVisual = new RetestInterval(testInterval, RetestPeriodUnitEnum.Months);
			}
			else
			{
				test.RetestIntervalFull = new RetestInterval(testInterval, testIntervalType);
				test.RetestIntervalVisual = new RetestInterval(testInterval, testIntervalType);
			}
		}

		/// <summary>
		/// Reads coded entries until the 0xFF terminator. Each code fixes its own payload size, so
		/// an unknown code throws rather than guessing how many bytes to skip.
		/// </summary>
		protected static List<TestDetail> ReadTestDetailsTypeB(DataStream stream)
		{
			var results = new List<TestDetail>();
			for (byte testCode = stream.ReadByte(); testCode != 0xFF; testCode = stream.ReadByte())
			{
				switch (testCode)
				{
					case 0x01:
						{
							var status = GetStatus(stream.ReadByte());
							results.Add(new TestDetail(TestType.Visual, status));
							break;
						}
					case 0x0E:
						results.Add(Read3BytesTest(stream, TestType.EarthBond3Phase, "Ohm"));
						break;
					case 0x11:
						results.Add(Read3BytesTest(stream, TestType.EarthContinuity, "Ohm"));
						break;
					case 0x16:
						results.Add(Read3BytesTest(stream, TestType.IecLeadContinuity, "Ohm"));
						break;
					case 0x18:
						results.Add(Read3BytesTest(stream, TestType.EarthBond200mAPtPt, "Ohm"));
						break;
					case 0x20:
						// Insulation codes carry a two-byte test voltage before the three-byte
						// resistance, and both are added as separate details.
						results.Add(new TestDetail(TestType.InsulationVoltage, TestStatus.Information, ReadFloatValue(stream).ToString(), "V"));
						results.Add(Read3BytesTest(stream, TestType.Insulation, "MOhm"));
						break;
					case 0x21:
						results.Add(Read3BytesTest(stream, TestType.InsulationResistance, "MOhm"));
						break;
					case 0x22:
						results.Add(new TestDetail(TestType.InsulationPointToPointVoltage, TestStatus.Information, ReadFloatValue(stream).ToString(), "V"));
						results.Add(Read3BytesTest(stream, TestType.InsulationPointToPoint, "MOhm"));
						break;
					case 0x40:
						results.Add(Read3BytesTest(stream, TestType.TouchCurrent, "mA"));
						break;
					case 0x47:
						// The helper adds the result itself, so no Add call is made here.
						ReadAndAddRcdTripTimeResult(stream, results, TestType.RCDTripTimeTypeA);
						break;
					case 0x53:
						results.Add(Read3BytesTest(stream, TestType.PEConductorCurrent, "mA"));
						break;
					case 0x54:
						results.Add(Read3BytesTest(stream, TestType.ThreePhaseLeakage, "mA"));
						break;
					case 0x83:
						results.Add(Read3BytesTest(stream, TestType.SubstituteLeakage, "mA"));
						break;
					// One byte gives the polarity outcome, and any unlisted nonzero code becomes a
					// Fail with empty text.
					case 0x91:
						{
							var code = stream.ReadByte();
							switch (code)
							{
								case 0x00:
									results.Add(new TestDetail(TestType.IecLeadPolarity, TestStatus.Information));
									break;
								case 0x01:
									results.Add(new TestDetail(TestType.IecLeadPolarity, TestStatus.Pass));
									break;
								case 0x02:
									results.Add(new TestDetail(TestType.IecLeadPolarity, TestStatus.Fail, "Live Open"));
									break;
								case 0x03:
									results.Add(new TestDetail(TestType.IecLeadPolarity, TestStatus.Fail, "Live / Neutral reversed"));
									break;
								case 0x04:
									results.Add(new TestDetail(TestType.IecLeadPolarity, TestStatus.Fail, "Live / Neutral short"));
									break;
								case 0x06:
									results.Add(new TestDetail(TestType.IecLeadPolarity, TestStatus.Fail, "Live / Neutral Open"));
									break;
								default:
									results.Add(new TestDetail(TestType.IecLeadPolarity, TestStatus.Fail, ""));
									break;
							}
							break;
						}
					case 0x92:
						results.Add(Read3BytesTest(stream, TestType.LiveVoltage, "V"));
						break;
					case 0x93:
						results.Add(Read3BytesTest(stream, TestType.NeutralVoltage, "V"));
						break;
					case 0x94:
						results.Add(Read3BytesTest(stream, TestType.LineToNeutralVoltage, "V"));
						break;
					case 0x96:
						results.Add(Read3BytesTest(stream, TestType.LoadCurrent, "A"));
						break;
					case 0x98:
						results.Add(Read3BytesTest(stream, TestType.RcdTripTime0Deg, "ms"));
						break;
					case 0x99:
						results.Add(Read3BytesTest(stream, TestType.RcdTripTime180Deg, "ms"));
						break;
					case 0x9A:
						results.Add(Read3BytesTest(stream, TestType.RCDTripTimeCurrentPortable, "mA"));
						break;
					case 0x9B:
						{
							// The value uses the usual three-byte layout with status in byte 2,
							// and bits 2–3 of its lower half byte encode the angle. For example,
							// 0x09 gives a lower half byte of 9, which is 2 after the shift, so
							// the angle is 180; the low bits 01 give Pass.
							byte[] threeByteEncoded = stream.ReadBytes(3);
							results.Add(Read3BytesTest(TestType.RCDTripTimeCurrentFixed.ToString(), threeByteEncoded[2], threeByteEncoded[0], threeByteEncoded[1], "mA"));
							string rcdAngle;
							switch (threeByteEncoded[2].LowerHalfByte() >> 2)
							{
								case 0x00:
									rcdAngle = "0";
									break;
								case 0x02:
									rcdAngle = "180";
									break;
								default:
									throw new ArgumentException("Unknown RCD Trip Time Angle code");
							}
							results.Add(new TestDetail(TestType.RcdTripTimeAngleFixed, TestStatus.Information, rcdAngle, "degrees", null));
							break;
						}
					case 0x9C:
						{
							var status = GetStatus(stream.ReadByte());
							results.Add(new TestDetail(TestType.SocketTest, status));
							break;
						}
					case 0xC0:
						ReadAndAddRcdTripTimeResult(stream, results, TestType.RCDTripTimeTypeB);
						break;
					// User-defined check: a 41-character name with newlines turned into spaces,
					// one byte that is read but not used, material and limit text, and a status
					// byte, with no numeric value.
					case 0xFC:
						{
							string testName = stream.ReadTextField(41).Replace('\n', ' ');
							byte lowerHalfByte = stream.ReadByte();
							string materialType = stream.ReadTextField(13);
							string limit = stream.ReadTextField(31);
							byte status = stream.ReadByte();
							results.Add(new TestDetail(testName, GetStatus(status), limit, materialType));
							break;
						}
					// The name and unit come from the record itself, followed by the usual
					// three-byte value.
					case 0xFD:
						{
							var testName = stream.ReadTextField(16).Replace('\n', ' ');
							var unit = stream.ReadTextField(16);
							results.Add(Read3BytesTest(stream, testName, unit));
							break;
						}
					default:
						throw new NotImplementedException("Unknown test code.");
				}
			}
			return results;
		}

		/// <summary>
		/// Adds the trip time to the list itself. A suffix is appended to its type name only when
		/// earlier "RCD Trip Time" entries all end in "(Fixed)" or all end in "(Portable)". For
		/// example, a single earlier "... (Portable)" entry gives " (Portable)", while mixed or
		/// unsuffixed entries leave the name unchanged.
		/// </summary>
		private static TestDetail ReadAndAddRcdTripTimeResult(DataStream stream, List<TestDetail> precedingResults, TestType rcdTripTimeTestType)
		{
			var rcdTripTimeResult = Read3BytesTest(stream, rcdTripTimeTestType, "ms");
			var testTypesFollowed = precedingResults
				.Where(i => i.TestType.StartsWith("RCD Trip Time"))
				.GroupBy(i =>
					i.TestType.EndsWith("(Fixed)") ? "Fixed" :
					i.TestType.EndsWith("(Portable)") ? "Portable" :
					(string)null)
				.Select(g => g.Key)
				.ToList();
			if (testTypesFollowed.Count == 1 && testTypesFollowed.Single() != null)
				rcdTripTimeResult.TestType += " (" + testTypesFollowed.Single() + ")";
			precedingResults.Add(rcdTripTimeResult);
			return rcdTripTimeResult;
		}

		protected static TestDetail Read3BytesTest(DataStream stream, TestType testType, string unit) => Read3BytesTest(stream, testType.ToString(), unit);

		/// <summary>
		/// Byte 0 is the low value byte, byte 1 holds the scale and upper value bits, and byte 2
		/// holds the status and comparison.
		/// </summary>
		protected static TestDetail Read3BytesTest(DataStream stream, string testType, string unit)
		{
			var threeByteEncoded = stream.ReadBytes(3);
			return Read3BytesTest(testType, threeByteEncoded[2], threeByteEncoded[0], threeByteEncoded[1], unit);
		}

		/// <summary>
		/// This overload reads the status/comparison byte first, unlike the overload above, which
		/// takes the status from the third byte.
		/// </summary>
		protected static TestDetail Read3BytesTest(TestType testType, DataStream stream, string unit, string limit = null)
		{
			byte statusAndComparisonByte = stream.ReadByte();
			byte lowerValueByte = stream.ReadByte();
			byte scaleAndUpperValueByte = stream.ReadByte();

			return Read3BytesTest(testType, statusAndComparisonByte, scaleAndUpperValueByte, lowerValueByte, unit, limit);
		}

		protected static TestDetail Read3BytesTest(TestType testType, byte statusAndComparisonByte, byte lowerValueByte, byte scaleAndUpperValueByte, string unit, string limit = null) =>
			Read3BytesTest(testType.ToString(), statusAndComparisonByte, lowerValueByte, scaleAndUpperValueByte, unit, limit);

		/// <summary>
		/// The status comes from the lower half byte and the comparison prefix from the upper half
		/// byte, so 0x11 with value 3 gives Pass and "&lt;3". A null unit yields a status-only
		/// detail without decoding a value. A lower half byte of 0x04 (Information) with value 0
		/// stores a null result.
		/// </summary>
		protected static TestDetail Read3BytesTest(string testType, byte statusAndComparisonByte, byte lowerValueByte, byte scaleAndUpperValueByte, string unit, string limit = null)
		{
			var status = GetStatus(statusAndComparisonByte.LowerHalfByte());

			if (unit == null)
				return new TestDetail(testType, status);

			float value = ParseFloatValue(lowerValueByte, scaleAndUpperValueByte);
			string comparison = GetComparison(statusAndComparisonByte.UpperHalfByte());
			string result = comparison + value;

			if (statusAndComparisonByte.LowerHalfByte() == 0x04)
			{
				if (value == 0)
					result = null;
			}

			return new TestDetail(testType, status, result, unit, limit);
		}

		public static float ReadFloatValue(DataStream stream)
		{
			byte[] bytes = stream.ReadBytes(2);
			return ParseFloatValue(bytes[0], bytes[1]);
		}

		/// <summary>
		/// The result is upper value bits × 256 + low byte, scaled by 10^-decimalPlaces: 2 places,
		/// upper 1 and low 44 give (256 + 44) / 100 = 3.0. The value field holds at most 16383.
		/// </summary>
		public static float ParseFloatValue(byte lowerValueByte, byte scaleAndUpperValueByte)
		{
			byte decimalPlaces = scaleAndUpperValueByte.BitEncodedNumber(0, 2);
			float rawValue = scaleAndUpperValueByte.BitEncodedNumber(2, 6) * 256 + lowerValueByte;
			return (float)(rawValue * System.Math.Pow(10.0, -decimalPlaces));
		}

		/// <summary>
		/// Puts the decimal places in the top two bits and the value's high bits in the low six
		/// bits. For 0.25 that is 2 places and 25, giving a low byte of 0x19 and a scale byte of
		/// 0x80. More than 3 places, or a scaled value above 16383, loses bits in the byte casts.
		/// </summary>
		public static void EncodeTestValue(float value, out byte lowerValueByte, out byte scaleAndUpperValueByte)
		{
			int decimalPlaces = GetDecimalPlaces((decimal)value);

			int valueInt = (int)System.Math.Round(value * System.Math.Pow(10.0, decimalPlaces));

			lowerValueByte = (byte)valueInt;
			scaleAndUpperValueByte = (byte)((valueInt >> 8) | (decimalPlaces << 6));
		}

		/// <summary>
		/// Counts the digits after the point by repeatedly multiplying the fractional part by 10
		/// and dropping the integer part: 1.25 gives 0.25, then 0.5, then 0, so 2.
		/// </summary>
		public static int GetDecimalPlaces(decimal n)
		{
			n = System.Math.Abs(n); //make sure it is positive.
			n -= (int)n;       //remove the integer part of the number.
			var decimalPlaces = 0;
			while (n > 0)
			{
				decimalPlaces++;
				n *= 10;
				n -= (int)n;
			}
			return decimalPlaces;
		}

		/// <summary>
		/// Only half-byte codes are valid; 0 means an exact value, and codes from 4 to 15 give "?".
		/// </summary>
		protected static string GetComparison(byte value)
		{
			if (value > 0x0F) throw new Exception("Parameter must be half byte and so cannot exceed 15.");

			switch (value)
			{
				case 0x00: return "";
				case 0x01: return "<";
				case 0x02: return ">";
				case 0x03: return "<>?";
				default: return "?";
			}
		}

		/// <summary>
		/// Returns Full if any result is Full, otherwise the first result's value that isn't
		/// Undefined; for example, [Visual, Full] gives Full, and an empty list gives Undefined.
		/// </summary>
		protected static FullOrVisual GetFullOrVisual(List<TestDetail> results)
		{
			var fullOrVisual = FullOrVisual.Undefined;
			foreach (var result in results)
			{
				if (fullOrVisual == FullOrVisual.Undefined)
					fullOrVisual = result.FullOrVisual;

				if (result.FullOrVisual == FullOrVisual.Full)
					fullOrVisual = FullOrVisual.Full;
			}
			return fullOrVisual;
		}
	}
}
