/*
 * Connects a serial reader to a scripted tester through a pair of pseudo-terminals that socat
 * makes in a fresh temporary folder. The constructor blocks until both links exist. Play then
 * starts the Python script on the tester link and waits for its ready line, while the reader opens
 * Port. Dispose ends the script, then socat, then removes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace ZenlaLix.Connect.Tests.Serial
{
    /// <summary>
    /// A tester on a serial port: socat's pseudo-terminal pair, the tester stand-in (stubs/serial-tester) on one end,
    /// <see cref="Port" /> the other.
    /// </summary>
    internal sealed class PtyTester : IDisposable
    {
        private readonly string dir = Directory.CreateTempSubdirectory("serial").FullName;
        private readonly Process socat;
        private Process tester;

        public string Port => Path.Combine(dir, "port");

        public PtyTester()
        {
            socat = Process.Start(new ProcessStartInfo("socat") { ArgumentList = { Link("tester"), Link("port") } });
            var deadline = DateTime.Now.AddSeconds(5);
            // Polls every 10 ms for up to five seconds; an exited socat fails at once instead of
            // waiting out the deadline.
            while (!(File.Exists(Path.Combine(dir, "tester")) && File.Exists(Port)))
            {
                if (DateTime.Now > deadline || socat.HasExited) throw new InvalidOperationException("socat made no pty pair.");
                Thread.Sleep(10);
            }
        }

        /// <summary>Starts the tester's side of <paramref name="download" /> (see tester.py for the protocols).</summary>
        public void Play(string protocol, string download)
        {
            var script = Path.Combine(AppContext.BaseDirectory, "serial-tester", "tester.py");
            tester = Process.Start(new ProcessStartInfo("python3")
            {
                ArgumentList = { script, Path.Combine(dir, "tester"), protocol, download },
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            });
            Assert.Equal("ready", tester.StandardOutput.ReadLine());
        }

        private string Link(string name) => $"pty,raw,echo=0,link={Path.Combine(dir, name)}";

        public void Dispose()
        {
            if (tester != null)
            {
                // Closing its input lets the script end by itself; it is killed only if still
                // running after a second.
                tester.StandardInput.Close();
                if (!tester.WaitForExit(1000)) tester.Kill();
                tester.Dispose();
            }
            socat.Kill();
            socat.WaitForExit();
            socat.Dispose();
            Directory.Delete(dir, true);
        }
    }
}
