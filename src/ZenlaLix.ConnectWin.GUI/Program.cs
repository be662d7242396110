/*
 * Entry point and shared state of the Windows program. Main reads the command line to choose a
 * device, builds the window and its pages, and runs the application. The pages then share the
 * device, the raw stream read from it, and the client list that ParseStream fills from that
 * stream. NewClient makes service clients with a login. A stream that fails to upload is written
 * to a folder by SaveFailedStream, so that UploadFailures can later send it as a report and delete
 * it once the report is accepted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel.Security;
using System.Windows;
using System.Windows.Controls;
using NLog;
using NLog.Targets;
using ZenlaLix.Connect.Core;
using ZenlaLix.Connect.Core.Helpers;
using ZenlaLix.Connect.Core.Interfaces;
using ZenlaLix.ConnectWin.GUI.ConnectServiceReference;
using ZenlaLix.ConnectWin.GUI.Helpers;
using ZenlaLix.ConnectWin.GUI.Properties;
using Client = ZenlaLix.Dal.Client;
using Location = ZenlaLix.Dal.Location;
using Site = ZenlaLix.Dal.Site;

namespace ZenlaLix.ConnectWin.GUI
{
    public static class Program
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        // The custom protocol's links name the device: patguardconnect:SEAWARD_APOLLO
        private const string CustomProtocol = "patguardconnect:";
        // Offers the file step for any device, and the .stream files kept after a failed upload
        private const string ForceFileSwitch = "/forcefile";

        /// <summary>
        /// Folder under the user's settings path where failed streams are kept; it is created only
        /// when a stream is saved.
        /// </summary>
        private static string FailedStreamsPath => Path.Combine(SettingsHelper.BaseSettingsPath, "FailedStreams");

        public static IDevice Device { get; private set; }
        public static MemoryStream DeviceStream { get; set; }
        public static IList<Client> ClientList { get; private set; }
        /// <summary>
        /// Lazily flattens every client's sites and locations into triples. Because it enumerates
        /// ClientList, ParseStream must have run first.
        /// </summary>
        public static IEnumerable<(Client client, Site site, Location location)> Locations =>
            from c in ClientList from s in c.Sites from l in s.Locations select (c, s, l);
        public static string ViewDataUrl { get; set; }
        public static bool WarnOnClose { get; set; }
        public static bool InvokedViaCustomProtocol { get; private set; }
        public static bool ForceFileMode { get; private set; }

        public static PageSwitcher PageSwitcher { get; private set; }
        public static MainPage MainPage { get; private set; }
        public static SettingsPage SettingsPage { get; private set; }
        public static SuccessPage SuccessPage { get; private set; }
        public static ConsolePage ConsolePage { get; private set; }

        [STAThread]
        public static void Main(string[] args)
        {
            string deviceId = null;
            // Arguments are read in order, and each one that is neither the switch nor a protocol
            // link replaces deviceId, so the last device argument or link wins.
            foreach (var arg in args)
            {
                if (arg.StartsWith(CustomProtocol, StringComparison.OrdinalIgnoreCase))
                {
                    InvokedViaCustomProtocol = true;
                    deviceId = Uri.UnescapeDataString(arg.Substring(CustomProtocol.Length)).Trim('/');
                }
                else if (string.Equals(arg, ForceFileSwitch, StringComparison.OrdinalIgnoreCase))
                {
                    ForceFileMode = true;
                }
                else
                {
                    deviceId = arg;
                }
            }

            var app = new App();
            app.InitializeComponent();

            // Ids are compared without regard to case. With no id given, deviceId stays null and
            // matches only a device whose Id is null; otherwise the message is shown and Main
            // returns.
            Device = DevicesAndFormatsManager.Devices(null).FirstOrDefault(d => string.Equals(d.Id, deviceId, StringComparison.OrdinalIgnoreCase));
            if (Device == null)
            {
                MessageBox.Show("No PAT device is known by the id \"" + deviceId + "\".", "PATGuard Cloud Connect");
                return;
            }

            // The pages are created after Device is set and after the window, because SwitchPage
            // navigates the window and RefreshUI shows Program.Device in the status line.
            PageSwitcher = new PageSwitcher();
            MainPage = new MainPage();
            SettingsPage = new SettingsPage();
            SuccessPage = new SuccessPage();
            ConsolePage = new ConsolePage();

            SwitchPage(MainPage);
            MainPage.RefreshUI(true);
            StandaloneUpdateNotificationService.Start(PageSwitcher);

            app.Run(PageSwitcher);
        }

        public static void SwitchPage(UserControl page)
        {
            PageSwitcher.Navigate(page);
        }

        public static void SwitchPage(UserControl page, object state)
        {
            PageSwitcher.Navigate(page, state);
        }

        /// <summary>
        /// Parses <see cref="DeviceStream" /> with the device's format for it into <see cref="ClientList" />.
        /// </summary>
        public static void ParseStream(EventHandler<StreamParseProgressEventArgs> streamParseProgressEvent)
        {
            // GetFormat is given the stream and can move its position, so the stream is rewound
            // before parsing. When GetFormat picks no format, the device's first format is used.
            var format = Device.GetFormat(DeviceStream) ?? Device.Formats.First();
            DeviceStream.Position = 0;
            ClientList = format.ParseStream(DeviceStream, streamParseProgressEvent).Clients;
        }

        public static ConnectClient NewClient(string username, string password)
        {
            // The login is set on the client's credentials. For an endpoint on localhost, the
            // service certificate is not validated.
            var client = new ConnectClient();
            client.ClientCredentials.UserName.UserName = username;
            client.ClientCredentials.UserName.Password = password;
            if (client.Endpoint.Address.Uri.Host == "localhost")
            {
                client.ClientCredentials.ServiceCertificate.Authentication.CertificateValidationMode = X509CertificateValidationMode.None;
            }
            return client;
        }

        /// <summary>
        /// Keeps the stream that failed to upload, to be sent by <see cref="UploadFailures" />.
        /// </summary>
        public static void SaveFailedStream()
        {
            Directory.CreateDirectory(FailedStreamsPath);
            // The file name is the local time as yyyyMMddHHmmss, an underscore, the device id and
            // ".stream". A second save for the same device within the same second overwrites the
            // first.
            File.WriteAllBytes(Path.Combine(FailedStreamsPath, DateTime.Now.ToString("yyyyMMddHHmmss") + "_" + Device.Id + ".stream"), DeviceStream.ToArray());
        }

        /// <summary>
        /// Sends the kept streams (and today's log) to PATGuard Cloud as a report, and deletes them once it took them.
        /// Without a client, one is made with the saved login.
        /// </summary>
        public static void UploadFailures(ConnectClient client, bool includeLog)
        {
            // When there is no folder or no file, there is nothing to send, and the method returns
            // before any client is made.
            var streams = Directory.Exists(FailedStreamsPath) ? Directory.GetFiles(FailedStreamsPath, "*.stream") : new string[0];
            if (streams.Length == 0) return;

            // A client made here is closed or aborted here; a client passed in is left open for
            // its caller.
            var ownClient = client == null;
            if (ownClient) client = NewClient(Settings.Default.Username, Settings.Default.Password);

            try
            {
                var logs = new List<string>();
                // The path of the "file" target is rendered for the current time. A missing target
                // gives null, which File.Exists treats as an absent file.
                var log = LogManager.Configuration?.FindTargetByName<FileTarget>("file")?.FileName.Render(new LogEventInfo { TimeStamp = DateTime.Now });
                if (includeLog && File.Exists(log)) logs.Add(log);

                // Each stream and log is compressed and sent with its file name and the client's
                // username. The stream files are deleted only when the service returns true, so a
                // refused report leaves them in place for the next call.
                if (client.UploadReport(streams.Select(s => UploadStream.Compress(File.ReadAllBytes(s))).ToArray(), streams.Select(Path.GetFileName).ToArray(),
                    logs.Select(l => UploadStream.Compress(ReadShared(l))).ToArray(), logs.Select(Path.GetFileName).ToArray(), client.ClientCredentials.UserName.UserName))
                {
                    foreach (var s in streams) File.Delete(s);
                }
                if (ownClient) client.Close();
            }
            catch (Exception e)
            {
                // Failures are logged and not rethrown, and the stream files are left in place.
                logger.Warn(e, "Could not send the streams that failed to upload.");
                if (ownClient) client.Abort();
            }
        }

        // The log file is open for writing while it is read
        private static byte[] ReadShared(string path)
        {
            using (var file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var bytes = new MemoryStream())
            {
                // The whole file is copied into memory and returned as one byte array.
                file.CopyTo(bytes);
                return bytes.ToArray();
            }
        }
    }
}
