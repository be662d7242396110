/*
 * Turns the entries of an unpacked device archive into a PatDataset. ParseDataFiles sorts entries
 * by extension, parses the one .sss entry through ParseSss into clients, then attaches image
 * entries to assets or tests of the first client by their folder path, only logging other types.
 * ParseSss reads each record and stamps the latest tester record's instrument details onto the
 * tests that follow. Failures other than FriendlyException are rewrapped with a user-facing
 * message. SeawardPrimeTest250Format separately reads a CSV export into one client, with one test
 * per row.
 */
using Ion.Sdk.Ddr;
using NLog;
using ZenlaLix.Connect.Core.Formats.Seaward.Shared;
using ZenlaLix.Connect.Core.Helpers;
using ZenlaLix.Connect.Core.Interfaces;
using ZenlaLix.Connect.Core.Models.Seaward;
using ZenlaLix.Dal;
using ZenlaLix.Dal.Exceptions;
using ZenlaLix.Dal.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using LogLevel = ZenlaLix.Dal.Exceptions.LogLevel;

namespace ZenlaLix.Connect.Core.Formats.Seaward
{
	/// <summary>
	/// Base class for handling Seaward Gold formatted files.
	/// </summary>
	public class SeawardGarTarFormatBase : SeawardFormatBase
	{
		/// <summary>
		/// Shared by all instances; it logs images and entries that are ignored.
		/// </summary>
		private static Logger logger = LogManager.GetCurrentClassLogger();

		[Obsolete("Do not use the parameterless constructor - this is here for reflection only.")]
		public SeawardGarTarFormatBase() : base(new SeawardBaseFormatSettings(false, false))
		{ }

		public SeawardGarTarFormatBase(SeawardBaseFormatSettings settings) : base(settings)
		{ }


		#region ParseDataFiles
		/// <summary>
		/// No entry is removed or rejected for its position; unmatched images and unhandled types
		/// are only logged.
		/// </summary>
		internal PatDataset ParseDataFiles(IList<DeviceDataFile> dataFiles)
		{
			try
			{
				IList<Client>? clients = null;

				// Extensions are compared upper-cased, so "photo.Png" counts as an image; ToLookup
				// keeps each group in input order.
				var filesByType = dataFiles.ToLookup(df => Path.GetExtension(df.Name).ToUpperInvariant() switch
				{
					".SSS" => DeviceDataFileTypeEnum.SSS,
					".JPG" => DeviceDataFileTypeEnum.Image,
					".PNG" => DeviceDataFileTypeEnum.Image,
					".BMP" => DeviceDataFileTypeEnum.Image,
					".HTML" => DeviceDataFileTypeEnum.Report,
					".CONF" => DeviceDataFileTypeEnum.Configuration,
					".TESTSEQUENCES" => DeviceDataFileTypeEnum.TestSequences,
					_ => DeviceDataFileTypeEnum.Unknown,
				});

				// load images assuming the filesByType SSS key is there
				if (!filesByType[DeviceDataFileTypeEnum.SSS].Any())
					throw new Exception("No sss file found in data.");

				// Single throws when there is more than one .sss entry, and the general catch
				// below turns that into a FriendlyException.
				var sssFile = filesByType[DeviceDataFileTypeEnum.SSS].Single();

				int skippedRecords;
				clients = ParseSss(sssFile.Bytes, out skippedRecords);

				foreach (var file in filesByType[DeviceDataFileTypeEnum.Image])
				{
					var path = file.Name.Split('/');

					// Only "site/location/asset/file" (4 parts) and
					// "site/location/asset/date/file" (5 parts) are placed; e.g. "image.jpg" at
					// the root has 1 part and is skipped.
					if (path.Length < 4 || path.Length > 5)
					{
						logger.Warn($"Image {Path.GetDirectoryName(file.Name)} found for unsupported level, ignoring.");
					}
					else
					{
						// Images are matched only against the first client's sites.
						if (!clients.Any())
							throw new FriendlyException("Image {0} found but no tests", Path.GetDirectoryName(file.Name), LogLevel.Warn);

						var site = clients![0].Sites.FirstOrDefault(s => s.Name == path[0]);
						var location = site?.Locations.FirstOrDefault(s => s.Name == path[1]);
						var asset = location?.Assets.FirstOrDefault(s => s.AssetId == path[2]);

						if (asset is null)
						{
							logger.Warn($"Image {Path.GetDirectoryName(file.Name)} found but no matching tests, ignoring.");
						}
						else if (path.Length == 4)
						{
							// The first image in a folder becomes the asset's image; later ones
							// are kept as attached files under their own names.
							if (asset.Image == null)
								asset.Image = file.Bytes;
							else
								asset.Files.Add(ZenlaLix.Dal.File.Create(Path.GetFileName(file.Name), file.Bytes));
						}
						else
						{
							// 5 image is for a test
							var test = asset.Tests.FirstOrDefault(t => t.Date == DateTime.ParseExact(path[3], "yyyy-MM-dd-HH-mm-ss", null));
							// If no test has the folder's date, the first test with no results,
							// person or test codes takes the image. A folder name that does not
							// fit the pattern makes ParseExact throw FormatException, but only
							// when the asset has at least one test.
							test ??= FindEmptyTest(asset); // Workaround for firmer dates

							if (test is null)
							{
								logger.Warn($"Image {Path.GetDirectoryName(file.Name)} found but no matching tests, ignoring.");
							}
							else
							{
								// Same rule as for assets: the first image becomes the test's
								// image and the rest become files.
								if (test.Image == null)
									test.Image = file.Bytes;
								else
									test.Files.Add(ZenlaLix.Dal.File.Create(Path.GetFileName(file.Name), file.Bytes));
							}
						}
					}
				}

				// Report, configuration, test-sequence and unknown entries are parsed no further.
				var unhandledFiles = filesByType.Where(e => e.Key != DeviceDataFileTypeEnum.SSS && e.Key != DeviceDataFileTypeEnum.Image);
				// The warning lists each entry through DeviceDataFile.ToString, giving its name
				// and size.
				if (unhandledFiles.Any())
					logger.Warn("Device data contains files of unhandled type(s): {0}", 
						string.Join("\", \"", unhandledFiles.SelectMany(f => f)));

				// clients is not null here because ParseSss returned it.
				return new PatDataset(clients!) { RecordsSkippedByParser = skippedRecords };
			}
			catch (NotImplementedException ex)
			{
				// NotImplementedException gets its own message; a FriendlyException raised above
				// passes through unchanged, and anything else gets the generic message below.
				throw new FriendlyException("Unable to import file. This file contains additional information that " +
					"cannot be loaded - please get in touch with support.", ex, LogLevel.Error);
			}
			catch (Exception ex) when (!(ex is FriendlyException))
			{
				throw new FriendlyException("Unable to import file. Is this a valid *.tar or *.gar file?", ex, LogLevel.Error);
			}
		}

		/// <summary>
		/// Returns the first test with no results, no person and both test codes null, or null when
		/// no test matches.
		/// </summary>
		private static Test? FindEmptyTest(Asset asset)
		{
			// Safety measure for weird either dates created but not test data, or image
			// files with dates offset
			return asset.Tests.FirstOrDefault(t =>
				!t.TestResults.Any() 
				&& string.IsNullOrEmpty(t.Person)
				&& t.TestCode1 == null
				&& t.TestCode2 == null);
		}

		private IList<Client> ParseSss(byte[] byteArray, out int skippedRecords)
		{
			// skippedRecords comes straight from Sss.GetRecords and ends up as
			// RecordsSkippedByParser.
			var records = Sss.GetRecords(byteArray, out skippedRecords);
			
			var tests = new List<SeawardTest>();

			// Default tester info applies to tests read before any tester record.
			var testerInfo = new TesterInfo();
			var hasTesterInfo = true;

			foreach (var recordBytes in records)
			{
				var stream = new DataStream(recordBytes);

				var responseRecord = ParseRecordStream(stream);

				// Tester records carry no test; each one replaces the instrument details stamped
				// onto every later test, so record order decides which instrument a test gets.
				if (responseRecord is TesterInfo ti)
				{
					testerInfo = ti;
					hasTesterInfo = false; //this ensures we only accept the most recent tester info, tar is assumed to be in date order of tests performed.
				}
				else if (responseRecord is not null)
				{
					// Null records are dropped; any other record that is not tester info is cast
					// to SeawardTest, which throws for any other type.
					SeawardTest seawardTest = (SeawardTest)responseRecord;

					seawardTest.TestInstrumentType = testerInfo.InstrumentType;
					seawardTest.TestInstrumentSerialNumber = testerInfo.InstrumentSerialNumber;

					// An exact, case-sensitive name match marks the test as visual and gives both
					// retest intervals the visual unit.
					if (seawardTest.TestName == "Visual Only")
					{
						seawardTest.FullOrVisual = Models.FullOrVisual.Visual;
						seawardTest.RetestIntervalFull.Unit = RetestPeriodUnitEnum.Visual;
						seawardTest.RetestIntervalVisual.Unit = RetestPeriodUnitEnum.Visual;
					}

					tests.Add(seawardTest);
				}
			}

			// Groups the flat test list into the returned clients.
			return Mapper.Map(tests);
		}

		private object? ParseRecordStream(DataStream stream)
		{
			// Every record must start with byte 0x54 before the shared record reader takes over.
			stream.ReadExpectedByte(0x54);
			return ReadCoreRecord(stream, null, true);
		}


		#endregion
	}


	/// <summary>
	/// Reads a CSV export with a header row; the fingerprint is fixed, so there is nothing to
	/// configure.
	/// </summary>
	public class SeawardPrimeTest250Format: IFormat, IFileFormat
	{
		public string FileExtension => "csv";
		public string Fingerprint => "SeawardPrimeTest250Format";

		/// <summary>
		/// Accepts only its exact fingerprint.
		/// </summary>
		public void ConfigureFromFingerprint(string fingerprint)
		{
			if (fingerprint != this.Fingerprint)
				throw new ArgumentOutOfRangeException(nameof(fingerprint));
		}

		public PatDataset ParseStream(Stream stream, EventHandler<StreamParseProgressEventArgs>? streamParseProgressEvent = null)
		{
			// Every row goes under this one client.
			var clients = new List<Client>();
			var client = new Client();
			clients.Add(client);

			using (var sr = new StreamReader(stream))
			using (var csv = new CsvHelper.CsvReader(sr,
					new CsvHelper.Configuration.CsvConfiguration(System.Globalization.CultureInfo.InvariantCulture)
					{
						HasHeaderRecord = true,
					}))
			{
				try
				{
					// Read followed by ReadHeader takes the first row as the header, so GetField
					// can look up columns by name.
					csv.Read();
					csv.ReadHeader();

					while (csv.Read())
					{
						var test = new Test();

						// Places the test under its site, location and asset in the client;
						// test.Asset is read right after.
						HierarchyHelper.AddTestToHierarchy(
							client,
							test,
							csv.GetField("Asset ID"),
							csv.GetField("Description"),
							csv.GetField("Location"),
							csv.GetField("Site"));

						var asset = test.Asset;
						asset.Make = csv.GetField("Make");
						asset.SerialNumber = csv.GetField("Serial Number");
						// Parsed with the date formats listed in the DateTimeParser field.
						test.Date = DateTimeParser.Parse(csv.GetField("Last Full Test Date"), true);
						// "Number of items" not used yet
						// "Last Visual Test Date" not used yet
						asset.Notes = csv.GetField("Asset Notes");
						// Each measurement reads its "<name> Result", "<name> Value" and "<name>
						// Unit" columns; a blank result column skips it.
						AddTestResult("Earth", test, csv);
						AddTestResult("PE Leakage", test, csv);
						AddTestResult("Touch Leakage", test, csv);
						AddTestResult("Sub Leakage", test, csv);
						AddTestResult("IR", test, csv);
						AddTestResult("Wiring", test, csv);
						// "Polarity" not used yet
						if (!string.IsNullOrWhiteSpace(csv.GetField("User Test Name")))
						{
							// The user result is stored under the row's own user test name, e.g.
							// "Load" instead of "User".
							var testResult = AddTestResult("User", test, csv);
							if (testResult != null)
								testResult.Description = csv.GetField("User Test Name");
						}
					}
				}
				catch (CsvHelper.MissingFieldException ex)
				{
					// Reports the first single-quoted text in the exception message, quotes
					// included. Other failures, such as an unknown status from GetStatusId,
					// propagate unwrapped.
					throw new FriendlyException("Required field missing: {0}",
						Regex.Match(ex.Message, @"'(.*?)'")?.Value,
						ex,
						LogLevel.Warn);
				}
			}

			return new PatDataset(clients);
		}

		/// <summary>
		/// Day-first formats with two- or four-digit years, passed to DateTimeParserHelper.
		/// </summary>
		private readonly DateTimeParserHelper DateTimeParser = new(new List<string>
		{
			"d/M/yyyy",
			"d/M/yy",
			"dd/MM/yy",
			"dd-MM-yy",
		});

		/// <summary>
		/// Returns null and adds nothing when the result column is blank; a missing column makes
		/// GetField throw MissingFieldException.
		/// </summary>
		private static TestResult? AddTestResult(string description, Test test, CsvHelper.CsvReader csvReader)
		{
			if (!string.IsNullOrWhiteSpace(csvReader.GetField(description + " Result")))
			{
				var testResult = new TestResult
				{
					Description = description,
					Result = csvReader.GetField(description + " Value"),
					Unit = csvReader.GetField(description + " Unit"),
					StatusId = GetStatusId(csvReader.GetField(description + " Result")),
				};
				test.TestResults.Add(testResult);

				return testResult;
			}
			else
				return null;
		}

		/// <summary>
		/// Case-insensitive, so "Pass" gives "P" and "FAIL" gives "F"; any other text throws
		/// ArgumentException.
		/// </summary>
		private static string GetStatusId(string value)
		{
			switch (value.ToLowerInvariant())
			{
				case "pass":
					return "P";
				case "fail":
					return "F";
				default:
					throw new ArgumentException("Unrecognised test status.");
			}
		}
	}
}
