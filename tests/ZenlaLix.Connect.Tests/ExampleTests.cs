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
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                Assert.Equal(0, Example.Program.Main(new[] { "KEWTECH_KT77", Kt77 }));
                Assert.Equal(1, Example.Program.Main(new[] { "MEGGER_PAT410", Kt77 }));
                Assert.Equal(2, Example.Program.Main(new[] { "NO_SUCH_DEVICE", Kt77 }));
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("      Asset PAT001 KETTLE", output.ToString());
            Assert.Contains("Upload payload:", output.ToString());
        }
    }
}
