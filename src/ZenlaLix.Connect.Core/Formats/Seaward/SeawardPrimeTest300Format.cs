namespace ZenlaLix.Connect.Core.Formats.Seaward
{
    using Connect.Core.Extensions;
    using Connect.Core.Helpers;
    using Connect.Core.Interfaces;
    using Connect.Core.Models;
    using Connect.Core.Models.Seaward;
    using Dal;
    using Formats.Seaward.Shared;
    using NLog;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Handler for Seaward <i>PrimeTest 300 Series</i> STREAM (*.xls) records, supporting the <seealso cref="IFormat"/> interface allowing for conversion into native objects.
    /// </summary>
    /// <seealso cref="Shared.SeawardFormatBase" />
    public class SeawardPrimeTest300Format : SeawardStreamFormat
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SeawardPrimeTest300Format"/> class.
        /// </summary>
        public SeawardPrimeTest300Format() 
            : base(new SeawardBaseFormatSettings(mergeLeakageClassIAndIITests: false, visualCoverGuardsImpliesCordAndPlug: false))
        { }

        /// <summary>
        /// Gets a descriptive single-line summary of the format and it's relevant settings.
        /// </summary>
        /// <value>
        /// The format name and descriptor.
        /// </value>
        public string FormatAndSettingsDescriptor => $"SeawardPrimeTest300Format";

        /// <summary>
        /// Parses a stream of data in a proprietary format to a native dataset.
        /// </summary>
        /// <param name="stream">A stream of Seaward 'STREAM' format data from a PrimeTest 300 Series machine.</param>
        /// <param name="streamParseProgressEvent">Optional event handler for reporting stream parse progresss.</param>
        /// <returns>
        /// A native dataset containing a 'parsed' representation of the source data.
        /// </returns>
        public override PatDataset ParseStream(Stream stream, EventHandler<StreamParseProgressEventArgs> streamParseProgressEvent = null)
        {
            // make a byte array, and copy the whole stream over.
            var rawRecords = CommonStream.ReadToEnd(stream);

            // Records are split before unescaping: escaped 0x02 and 0x03 inside a record only
            // become real bytes once decoded, so doing these steps the other way round would cut
            // records in the wrong places.
            var records = GetRecords(rawRecords);

            records = Unescape(records);

            // by default the expected record number is 4.
            // this increments 4 -> 5 -> 6 then resets back to 4
            // and sometimes is *way off*.
            byte expectedRecordNumber = 4;

            var tests = new List<SeawardTest>();
            var testerInfo = default(TesterInfo);
            var isFirstRecord = true;

            foreach (var r in records)
            {
                var recordStream = new DataStream(r);
                var test = ParseRecordStream(recordStream, expectedRecordNumber);

                // The first record is cast to TesterInfo and throws if it is anything else; its
                // instrument fields are copied to every later test.
                if (isFirstRecord)
                {
                    // first record contains tester info
                    testerInfo = (TesterInfo)test;
                    isFirstRecord = false;
                } else if (test != null)
                {
                    // Seaward (Prime) assign the same instrument serial number to every test they file
                    var seawardTest = (SeawardTest)test;
                    seawardTest.TestInstrumentType = testerInfo.InstrumentType;
                    seawardTest.TestInstrumentSerialNumber = testerInfo.InstrumentSerialNumber;
                    tests.Add(seawardTest);
                }

                expectedRecordNumber = IncrRecNumber(expectedRecordNumber);
            }

            var clients = Mapper.Map(tests);

            return new PatDataset(clients);
        }

        private object ParseRecordStream(DataStream stream, byte expectedRecordNumber)
        {            
            // Layout: start byte 2, record number, two-byte length, one further byte, core record,
            // one footer byte, end byte 3.
            stream.ReadExpectedByte(2, "Start of record");
            var recordNumber =  stream.ReadByte("Record number");

            // Little-endian, low byte first: 0x10 then 0x01 give 16 + 256 = 272. C# evaluates the
            // two reads left to right.
            var recordLen = stream.ReadByte() + 256 * stream.ReadByte();
            var endOfRecord = stream.Position + recordLen;


            // don't know yet
            var unk = stream.ReadByte("84, sometimes 83?");
            // endOfRecord bounds how far the core reader may read.
            var result = ReadCoreRecord(stream, endOfRecord, hasVisualRetestPeriod: false);

            // read up to record footer.
            stream.ReadByte("Footer byte 1"); // "C4", "A4", etc.

            // read end of record
            stream.ReadExpectedByte(3, "End of record.");
            return result;
        }

        private List<byte[]> GetRecords(byte[] source)
        {
            var result = new List<byte[]>();
            var record = new List<byte>();
            foreach (var currentByte in source)
            {
                // A start byte while bytes are pending closes those bytes as a record of their
                // own.
                if (currentByte == 0x2 && record.Count > 0)
                {
                    result.Add(record.ToArray());
                    record = new List<byte>();
                }

                record.Add(currentByte);
                // The end byte stays in the record; bytes after the last end byte are never added.
                if (currentByte == 0x3)
                {
                    result.Add(record.ToArray());
                    record = new List<byte>();
                }
            }

            return result;
        }

        private byte[] Unescape(byte[] source)
        {
            var result = new List<byte>();
            for (var i = 0; i < source.Length;)
            {
                var currentByte = source[i];
                i++;
                // 0x7F escapes the next byte: 0xF2 gives 0x02, 0xF3 gives 0x03, 0x7F gives itself,
                // and any other value is kept with the escape byte dropped.
                if (currentByte == 0x7F)
                {
                    var escapedValue = source[i];
                    i++;
                    switch (escapedValue)
                    {
                        case 0xF2:
                            result.Add(0x2);
                            break;
                        case 0xF3:
                            result.Add(0x3);
                            break;
                        case 0x7F:
                            result.Add(0x7F);
                            break;
                        default:
                            result.Add(escapedValue);
                            break;
                    }
                }
                else
                    result.Add(currentByte);
            }

            return result.ToArray();
        }

        private List<byte[]> Unescape(List<byte[]> records)
        {
            var result = new List<byte[]>();
            foreach (var r in records)
            {
                result.Add(Unescape(r));
            }

            return result;
        }

        /// <summary>
        /// Increments the record number, then sets to four if needed.
        /// Some odd behaviour here as (sometimes) Seaward's record numbers go off the deep end.
        /// </summary>
        /// <param name="expectedRecordNumber">The expected record number.</param>
        /// <returns></returns>
        private byte IncrRecNumber(byte expectedRecordNumber)
        {
            expectedRecordNumber++;
            // Counts from 4 up to 0x7E; the step that would reach 0x7F resets to 4, so 0x7E is
            // followed by 4.
            if (expectedRecordNumber == 0x7F) expectedRecordNumber = 4;
            return expectedRecordNumber;
        }
    }
}
