/*
 * Runs Example.Program.Main in-process with a device id or format fingerprint and a file path,
 * collects its console output, and checks the exit codes: 0 when the file is read, 1 when the
 * named device cannot read it, 2 when the first argument names no device or format.
 */
using System;
using System.IO;
using Xunit;

namespace ZenlaLix.Connect.Tests
{
    public class ExampleTests
    {
        private static readonly string Kt77 = Path.Combine(AppContext.BaseDirectory, "Samples", "Serial", "KT77.txt");

        [Fact]
        public void Example_ReadsAnExportFileAndFailsOnOneOfAnotherKind()
        {
            var output = Output(() =>
            {
                Assert.Equal(0, Example.Program.Main(new[] { "KEWTECH_KT77", Kt77 }));
                Assert.Equal(1, Example.Program.Main(new[] { "MEGGER_PAT410", Kt77 }));
                Assert.Equal(2, Example.Program.Main(new[] { "NO_SUCH_DEVICE", Kt77 }));
            });
            // The upload payload line appears for runs by device id but not, as the second test
            // shows, for runs by format fingerprint.
            Assert.Contains("      Asset PAT001 KETTLE", output);
            Assert.Contains("Upload payload:", output);
        }

        [Fact]
        public void Example_ReadsAFileByTheFingerprintOfAFormatNoDeviceLists()
        {
            var trio = Path.GetTempFileName();
            System.IO.File.WriteAllText(trio, "TRIO PAT export\r\nCustomer,Site,Location,User,No,Date,Time,Description,Asset,Visual,Tag,Current,Type,Result,Insulation,Leakage,Earth,-,Trip 0,Trip 180,Notes,Instrument,Serial,Retest,Next\r\n"
                + "Acme,Head Office,Kitchen,Tom,1,01/03/2024,9:30,Kettle,A1,P,T1,0,0,P,299,0.2,0.05,0,0,0,ok,TRIO,SN1,12,01/03/2025\r\n");
            try
            {
                var output = Output(() =>
                {
                    Assert.Equal(0, Example.Program.Main(new[] { "TrioFormat", trio }));
                    // A known format name with a suffix it does not accept gets the same exit code
                    // as an unknown device.
                    Assert.Equal(2, Example.Program.Main(new[] { "TrioFormat:other", trio }));
                });
                Assert.Contains("      Asset A1 Kettle", output);
                Assert.DoesNotContain("Upload payload:", output);
            }
            finally
            {
                System.IO.File.Delete(trio);
            }
        }

        /// <summary>
        /// Swaps Console.Out for a StringWriter and restores the previous writer in finally, so a
        /// failing assertion inside runs still leaves later output going to the console.
        /// </summary>
        private static string Output(Action runs)
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                runs();
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }
    }
}
