/*
 * Parses an instrument download into a PatDataset of clients. The text is split into blocks at
 * blank lines: the first block supplies the model and serial stamped on every test, the last must
 * be a lone END OF DATA line, and each block between them is one test. Within a test block, eight
 * fixed header lines are read in order, then a cursor walks optional sections and advances only
 * when a section's identifier matches at the cursor. A block with any line left over is rejected,
 * and each accepted test is passed to HierarchyHelper with its app number, comment, location, site
 * and address.
 */
using ZenlaLix.Connect.Core.Interfaces;
using ZenlaLix.Dal;
using ZenlaLix.Dal.Helpers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace ZenlaLix.Connect.Core.Formats
{
    public class FlukeFormat : IFormat, IFileFormat
    {
        public string FileExtension => "flk";

        public string Fingerprint => "FlukeFormat";

        public void ConfigureFromFingerprint(string fingerprint)
        {
            // Only this class's own fingerprint is accepted; any other value throws.
            if (fingerprint != Fingerprint) throw new ArgumentOutOfRangeException("fingerprint");
        }

        public PatDataset ParseStream(Stream stream, EventHandler<StreamParseProgressEventArgs> streamParseProgressEvent)
        {
            var clients = new List<Client>();
            // get the whole file
            var records = GetRecords(stream);
            // first block has top level info
            var topblock = records.First();
            // Model and serial stay empty when the top block has no MODEL or SN line. Every line
            // of the block is scanned, so a repeated identifier keeps its last value.
            string model = "";
            string serial = "";
            for (int i = 0; i < topblock.Count; i++)
            {
                TryReadLine(topblock, i, "MODEL", ref model);
                TryReadLine(topblock, i, "SN", ref serial);
            }
            var bottomblock = records.Last();
            // The last block must hold exactly one line reading END OF DATA, so a truncated
            // download fails here rather than yielding partial tests.
            if (bottomblock.Count != 1 || bottomblock.Single() != "END OF DATA") throw new Exception("Data not terminated correctly. Was the download interrupted?");

            // Drops the top and bottom blocks. With only two blocks the list is empty, and with a
            // single block Take(-1) also yields nothing.
            var entries = records.Skip(1).Take(records.Count - 2).ToList();

            foreach (var e in entries)
            {
                // The first eight lines must appear in this order with these identifiers, or
                // ReadLine throws. TEST NUMBER is used only for progress reporting.
                int currRecord = int.Parse(ReadLine(e, 0, "TEST NUMBER"));
                var date = ReadLine(e, 1, "DATE");
                var qrId = ReadLine(e, 2, "APP NO");
                var testMode = ReadLine(e, 3, "TEST MODE");
                var site = ReadLine(e, 4, "SITE");
                // The site address lines are read untrimmed so that Right can cut them by
                // character position.
                var address1 = ReadLine(e, 5, "SITE1", false);
                var address2 = ReadLine(e, 6, "SITE2", false);
                var user = ReadLine(e, 7, "USER");

                // Keeps up to eight characters from index 4 of each address line. A value of
                // 0123456789AB gives 456789AB; a value shorter than four characters is kept whole,
                // and one of exactly four gives an empty piece.
                var address = (Right(address1, 4, 8) + Right(address2, 4, 8)).Trim();
                // The date must be a two-digit day, a three-letter month and a two-digit year in
                // the invariant culture, or ParseExact throws.
                var test = new Test
                {
                    Date = DateTime.ParseExact(date, "dd-MMM-yy", CultureInfo.InvariantCulture),
                    Person = user,
                    Name = testMode,
                    InstrumentType = "Fluke " + model,
                    InstrumentSerial = serial
                };
                // Optional sections begin after the eight header lines. Each Try helper below
                // moves this cursor past the lines it consumes and leaves it unchanged when its
                // identifier is absent, so the sections must appear in this order.
                int nextLineNumber = 8;
                TryReadSimpleTestResult("VISUAL CHECK", "Visual check", e, test, ref nextLineNumber);
                TryReadSimpleTestResult("LEAD CONTINUITY", "Lead Continuity", e, test, ref nextLineNumber);
                string outputGround = "";
                // An optional BOND RANGE line becomes the Output of the earth result; without it,
                // Output is an empty string.
                if (TryReadLine(e, nextLineNumber, "BOND RANGE", ref outputGround))
                {
                    nextLineNumber++;
                }
                TryReadTestWithLimitResult("EARTH", "Earth Bond", e, test, ref nextLineNumber, outputGround);
                string outputInsulation = "";
                // INS 1 and INS 2 lines also start with "INS ", so they are excluded here and left
                // for the numbered readings below. A plain INS line supplies the voltage used as
                // Output for both readings.
                if (!LineStartsWith(e, nextLineNumber, "INS 1", "INS 2") && TryReadLine(e, nextLineNumber, "INS", ref outputInsulation))
                {
                    nextLineNumber++;
                }
                string insulation1 = "";
                // Each insulation reading spans its value line and a LIMIT line, so the cursor
                // moves by two.
                if (TryReadLine(e, nextLineNumber, "INS 1", ref insulation1))
                {
                    test.TestResults.Add(GetInsulationTestResult(e, nextLineNumber, insulation1, outputInsulation));
                    nextLineNumber += 2;
                }
                // Defaults passed on when the block has no LOC or DES section.
                var hvLocation = "Unknown Location";
                var hvComment = "";
                string insulation2 = "";
                if (TryReadLine(e, nextLineNumber, "INS 2", ref insulation2))
                {
                    test.TestResults.Add(GetInsulationTestResult(e, nextLineNumber, insulation2, outputInsulation));
                    nextLineNumber += 2;
                }
                // PN CONTINUITY is tried both before and after TOUCH, so it is accepted in either
                // position.
                TryReadSimpleTestResult("PN CONTINUITY", "PN Continuity", e, test, ref nextLineNumber);
                TryReadTestWithLimitResult("TOUCH", "Touch Current", e, test, ref nextLineNumber);
                TryReadSimpleTestResult("PN CONTINUITY", "PN Continuity", e, test, ref nextLineNumber);
                TryReadTestWithLimitResult("LOAD", "Load VA", e, test, ref nextLineNumber);
                TryReadTestWithLimitResult("CURRENT", "Load Current", e, test, ref nextLineNumber);
                TryReadTestWithLimitResult("LKGE", "Leakage", e, test, ref nextLineNumber);
                // No output is passed for the RCD result, so its Output stays null.
                TryReadRCDTestWithLimitResult(e, test, ref nextLineNumber);

                // The prefix checked here has two spaces, and ReadLine with "DES1 " also needs two
                // because TryReadLine appends one. The three lines are joined untrimmed and
                // trimmed as a whole. Once DES1 is seen, DES2 and DES3 must follow or ReadLine
                // throws.
                if (LineStartsWith(e, nextLineNumber, "DES1  "))
                {
                    hvComment = (ReadLine(e, nextLineNumber, "DES1 ", false) + ReadLine(e, nextLineNumber + 1, "DES2 ", false) + ReadLine(e, nextLineNumber + 2, "DES3 ", false)).Trim();
                    nextLineNumber += 3;
                }

                // Unlike the description lines, each location line is trimmed before joining.
                if (LineStartsWith(e, nextLineNumber, "LOC1  "))
                {
                    hvLocation = (ReadLine(e, nextLineNumber, "LOC1 ") + ReadLine(e, nextLineNumber + 1, "LOC2 ")).Trim();
                    nextLineNumber += 2;
                }
                test.Notes = string.Empty;
                // TEXT1 and TEXT2 are joined untrimmed and then trimmed together; Notes stay empty
                // without them.
                if (LineStartsWith(e, nextLineNumber, "TEXT1 "))
                {
                    test.Notes = (ReadLine(e, nextLineNumber, "TEXT1", false) + ReadLine(e, nextLineNumber + 1, "TEXT2", false)).Trim();
                    nextLineNumber += 2;
                }
                // Every line must have been consumed. A section out of order or an unknown
                // identifier leaves the cursor short, and that line's text is reported.
                if (nextLineNumber != e.Count)
                    throw new InvalidDataException("Unrecognised line: \"" + e[nextLineNumber] + "\"");

                HierarchyHelper.AddTestToHierarchy(clients, test, qrId, hvComment, hvLocation, site, address);
                // The current record is the TEST NUMBER from the file, not the loop position,
                // measured against the count of test blocks.
                streamParseProgressEvent?.Invoke(this, new StreamParseProgressEventArgs { currentRecord = currRecord, totalRecords = entries.Count });
            }

            return new PatDataset(clients);
        }

        /// <summary>
        /// Past the end of the record the line reads as empty and nothing matches. Unlike
        /// TryReadLine, no space is appended to the matches.
        /// </summary>
        private bool LineStartsWith(List<string> record, int lineNumber, params string[] matches)
        {
            var lineValue = TryAccessRecord(record, lineNumber);
            return matches.Any(m => lineValue.StartsWith(m));
        }

        /// <summary>
        /// Runs of blank lines count as one separator because empty blocks are never added. A final
        /// block with no blank line after it is still kept.
        /// </summary>
        private static List<List<string>> GetRecords(Stream stream)
        {
            var sr = new StreamReader(stream);
            var contents = sr.ReadToEnd();
            // strip null internal characters to remove dependency on System.Text.Encoding
            contents = contents.Replace("\0", "");
            // CRLF is listed first so it splits once; otherwise each CRLF would leave an empty
            // line between CR and LF and end the block after every line.
            string[] crlfs = { "\r\n", "\r", "\n" };
            var lines = contents.Split(crlfs, StringSplitOptions.None);

            var records = new List<List<string>>();
            var newRecord = new List<string>();
            foreach (var line in lines)
            {
                if (line == "")
                {
                    if (newRecord.Count > 0)
                    {
                        records.Add(newRecord);
                        newRecord = new List<string>();
                    }
                    continue;
                }

                newRecord.Add(line);
            }
            if (newRecord.Count > 0)
                records.Add(newRecord);
            return records;
        }

        /// <summary>
        /// Returns an empty string for a null record, an index past the end or a null line, so
        /// callers can test prefixes without bounds checks.
        /// </summary>
        private static string TryAccessRecord(List<string> record, int lineNumber)
        {
            if (record != null && lineNumber < record.Count)
                return record[lineNumber] ?? "";
            return string.Empty;
        }

        /// <summary>
        /// Matches only when the identifier is followed by a space, and the value is everything
        /// after that one space. For identifier SN and line "SN  12345", the value is " 12345",
        /// which trims to "12345". On no match, val is left as it was, which is how callers keep
        /// their defaults.
        /// </summary>
        private static bool TryReadLine(List<string> record, int lineNumber, string identifier, ref string val, bool trim = true)
        {
            string lineValue = TryAccessRecord(record, lineNumber);
            if (lineValue.StartsWith(identifier + " "))
            {
                val = lineValue.Substring(identifier.Length + 1); // assume one space
                if (trim) val = val.Trim();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Mandatory form of TryReadLine: a missing or mismatched line throws InvalidDataException
        /// naming the identifier.
        /// </summary>
        private static string ReadLine(List<string> record, int lineNumber, string identifier, bool trim = true)
        {
            string val = "";
            if (!TryReadLine(record, lineNumber, identifier, ref val, trim))
                throw new InvalidDataException("Line did not start with expected identifier \"" + identifier + "\".");
            return val;
        }
        /// <summary>
        /// Consumes one line when present and stores the rest of the line as the status unchanged.
        /// </summary>
        private static void TryReadSimpleTestResult(string testIdentifier, string testName, List<string> record, Test test, ref int lineNumber)
        {
            string status = "";
            if (TryReadLine(record, lineNumber, testIdentifier, ref status))
            {
                test.TestResults.Add(new TestResult { Description = testName, StatusId = status });
                lineNumber++;
            }
        }
        /// <summary>
        /// The value line is split on single spaces into result, unit and status, and the following
        /// line must be LIMIT. "EARTH 0.12 Ohm PASS" gives result 0.12, unit Ohm and status PASS.
        /// Two spaces between fields would shift the indices, and fewer than three fields throws.
        /// </summary>
        private static void TryReadTestWithLimitResult(string testIdentifier, string testName, List<string> record, Test test, ref int lineNumber, string output = null)
        {
            if (testIdentifier == "RCD") return; // currently doesn't record rcd data.
            string status = "";
            if (TryReadLine(record, lineNumber, testIdentifier, ref status))
            {
                string[] parts = status.Split(' ');
                test.TestResults.Add(new TestResult
                {
                    Description = testName,
                    Result = parts[0],
                    Limit = ReadLine(record, lineNumber + 1, "LIMIT"),
                    Output = output,
                    StatusId = parts[2],
                    Unit = parts[1]
                });
                lineNumber += 2;
            }
        }
        /// <summary>
        /// Reads a dial line at the cursor, a timing line after it and a LIMIT line after that. A
        /// dial value of four fields ending in DEG names the result, so "RCD 30 mA 180 DEG" gives
        /// "RCD Trip Time 180°"; otherwise the label is RCD. Only a timing line one line after the
        /// cursor creates a result and moves the cursor by three, so a lone RCD line is not
        /// consumed.
        /// </summary>
        private static void TryReadRCDTestWithLimitResult(List<string> record, Test test, ref int lineNumber, string output = null)
        {
            if (lineNumber >= record.Count)
                return;

            // if there, test will be for the dial, and the next line for the timing test
            string statusDial = "";
            string label = "RCD"; // default label if no test identifier found.
            if (TryReadLine(record, lineNumber, "RCD", ref statusDial))
            {
                string[] parts = statusDial.Split(' ');

                if (parts.Length == 4 && parts[3] == "DEG")
                {
                    label = "RCD Trip Time " + parts[2] + "°";
                }
            }

            string statusTime = "";
            if (TryReadLine(record, lineNumber + 1, "RCD", ref statusTime))
            {
                string[] parts = statusTime.Split(' ');
                test.TestResults.Add(new TestResult
                {
                    Description = label,
                    Result = parts[0],
                    Limit = ReadLine(record, lineNumber + 2, "LIMIT"),
                    Output = output,
                    StatusId = parts[2],
                    Unit = parts[1]
                });
                lineNumber += 3;
            }
        }
        /// <summary>
        /// Uses the same layout as the limit results: the value line gives result, unit and status,
        /// and LIMIT is on the next line. Output carries the voltage from the plain INS line, which
        /// is empty when there was none.
        /// </summary>
        private static TestResult GetInsulationTestResult(List<string> record, int lineNumber, string insulation, string insulationVoltage)
        {
            string[] parts = insulation.Split(' ');
            return new TestResult
            {
                Description = "Insulation",
                Result = parts[0],
                Limit = ReadLine(record, lineNumber + 1, "LIMIT"),
                Output = insulationVoltage,
                StatusId = parts[2],
                Unit = parts[1]
            };
        }
        /// <summary>
        /// Returns up to length characters starting at startIndex. Text shorter than startIndex
        /// comes back whole rather than empty.
        /// </summary>
        private string Right(string text, int startIndex, int length)
        {
            if (text.Length < startIndex)
                return text;
            text = text.Substring(startIndex);
            int safeLength = Math.Min(text.Length, length);
            if (safeLength == 0)
                return text;
            return text.Substring(0, safeLength);
        }

    }


}
