/*
 * Drives the main page's step rows for getting device data, either from a file or through a
 * COMReader on a configured port, and then enables the preview, attach and upload rows from the
 * base class. DefaultUi resets the connect, send and open-file rows. ConnectClick starts the
 * reader on a background task and turns the connect row into a disconnect action, while the
 * reader's events update rows through the WPF dispatcher. Both paths put the stream in
 * Program.DeviceStream and call Program.ParseStream before the later rows are enabled. Failures
 * are logged and shown on the row whose step failed.
 */
using Microsoft.Win32;
using ZenlaLix.Connect.Core.Interfaces;
using ZenlaLix.Connect.Core.Models;
using ZenlaLix.Connect.Core.UI;
using ZenlaLix.Connect.Core.UI.Theme;
using ZenlaLix.Connect.Core.Windows.Readers;
using ZenlaLix.ConnectWin.GUI.Helpers;
using ZenlaLix.ConnectWin.GUI.Properties;
using ZenlaLix.ConnectWin.GUI.UserControls;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ZenlaLix.ConnectWin.GUI.UiHandler
{
    public class UiHandler : BaseUiHandler
    {
        /// <summary>
        /// Step rows owned by this handler; PopulateMainPage decides which of them appear, and
        /// DefaultUi restores their text, colors and click handlers.
        /// </summary>
        private MainPageRow openFileRow;
        private MainPageRow connectRow;
        private MainPageRow sendRow;

        /// <summary>
        /// Created anew on each ConnectClick and read by the completion and disconnect handlers,
        /// which therefore run only after a connect.
        /// </summary>
        private COMReader comReader;

        /// <summary>
        /// Set once in the constructor; when false, DefaultUi shows the connect row disabled.
        /// </summary>
        private bool isComOK;

        /// <summary>
        /// Replaced on each ConnectClick; its token goes both to the background task and to the
        /// reader, and DisconnectClick cancels it.
        /// </summary>
        private CancellationTokenSource readStreamCancellationTokenSource;

        public UiHandler(bool isComOK = true)
        {
            // The rows must exist before DefaultUi runs, because DefaultUi writes to all three and
            // reads isComOK.
            openFileRow = new MainPageRow();
            this.isComOK = isComOK;

            connectRow = new MainPageRow();
            sendRow = new MainPageRow();

            DefaultUi();
        }

        /// <summary>
        /// Applies one visibility to the menus of all six rows, the three owned here and the three
        /// from the base class.
        /// </summary>
        public void UpdateMenuVisibility(System.Windows.Visibility menuVisibility)
        {
            openFileRow.MenuVisibility = menuVisibility;
            connectRow.MenuVisibility = menuVisibility;
            sendRow.MenuVisibility = menuVisibility;
            previewRow.MenuVisibility = menuVisibility;
            attachRow.MenuVisibility = menuVisibility;
            uploadRow.MenuVisibility = menuVisibility;
        }

        protected override void DefaultUi()
        {
            // Base rows are reset first; the connect row then gets its default text and its click
            // goes back to ConnectClick, undoing the disconnect state ConnectClick sets.
            base.DefaultUi();
            connectRow.SetBoldDescriptionLine1("");
            connectRow.SetDescriptionLine1("");
            connectRow.SetBoldDescriptionLine2("CONNECT");
            connectRow.SetDescriptionLine2("to PAT device");
            connectRow.SetBoldDescriptionLine3("");
            connectRow.SetDescriptionLine3("");
            connectRow.SetButtonText("Connect");
            connectRow.SetButtonIconSource("/Resources/Icons/White/connect.png");
            connectRow.SetClickFunction(ConnectClick);

            if (isComOK) //comports exist
            {
                connectRow.SetIndicatorColor(IndicatorTheme.Enabled);
                connectRow.SetBackgroundColor(BackgroundTheme.Disabled);
                connectRow.SetButtonColor(ButtonTheme.Disabled);
                connectRow.SetEnabled(true);
            }
            else //no comports exist
            {
                connectRow.SetIndicatorColor(IndicatorTheme.Disabled);
                connectRow.SetEnabled(false);
            }

            sendRow.SetBoldDescriptionLine2("PRESS SEND");
            sendRow.SetDescriptionLine2("on PAT device");
            sendRow.SetButtonText("");
            // The send row starts enabled only when the device expects Send before connecting; for
            // AfterConnect, ConnectClick enables it later.
            sendRow.SetEnabled(Program.Device.SendOnDeviceStep == SendOnDeviceStep.BeforeConnect);

            // The "or " prefix appears only when both the connect and file paths are offered,
            // giving "or READ" beneath the connect row.
            openFileRow.SetBoldDescriptionLine2((CanConnectToDevice && CanReadFromFile ? "or " : "") + "READ");
            openFileRow.SetDescriptionLine2("from PAT file");
            openFileRow.SetButtonText("Open File");
            openFileRow.SetButtonIconSource("/Resources/Icons/White/file.png");
            openFileRow.SetIndicatorColor(IndicatorTheme.Enabled);
            openFileRow.SetClickFunction(OpenFileClick);
            openFileRow.SetEnabled(true);
        }

        private void OpenFileClick()
        {
            OpenFileDialog dialog = new OpenFileDialog();
            // Builds one semicolon-separated pattern from the extensions of the device's file
            // formats, e.g. extensions a and b give "*.a;*.b".
            string filters = string.Join(";", Program.Device.Formats.Where(f =>
                    f is IFileFormat)
                .Select(f =>
                    ((IFileFormat)f).FileExtension)
                .Select(e =>
                    "*." + e));

            // Filter entries alternate label and pattern separated by '|'; the stream entry
            // appears only in forced file mode, and All Files is always last.
            dialog.Filter = Program.Device.Desc + " files|" + filters + "|" + (Program.ForceFileMode ? "Streams|*.stream|" : "") + "All Files|*.*";

            if (dialog.ShowDialog() == true)
            {
                CursorHelper.SetWait();

                FileReader fileReader = new FileReader(Program.Device, dialog.FileName);

                try
                {
                    fileReader.ReadStreamAsync(default(CancellationToken));
                    Program.DeviceStream = fileReader.DeviceStream;
                    // Parse progress goes to StreamParseProgressEvent, which writes to the connect
                    // row even on this file path.
                    Program.ParseStream(StreamParseProgressEvent);
                }
                catch (Exception e)
                {
                    // On a read or parse failure the error shows on the open-file row, the cursor
                    // is restored and the later rows stay disabled.
                    HandleStepError(e, openFileRow);
                    CursorHelper.SetArrow();
                    return;
                }

                //update connect and send steps
                sendRow.SetIndicatorColor(IndicatorTheme.Disabled);
                sendRow.SetBackgroundColor(BackgroundTheme.Disabled);
                connectRow.SetIndicatorColor(IndicatorTheme.Disabled);
                connectRow.SetBackgroundColor(BackgroundTheme.Disabled);

                //update download step
                openFileRow.SetIndicatorColor(IndicatorTheme.Success);
                openFileRow.SetBackgroundColor(BackgroundTheme.Disabled);

                //show UI for other backend operations
                previewRow.SetEnabled(true);

                attachRow.SetEnabled(true);

                uploadRow.SetEnabled(true);

                ShowPreviewInfo();
                // Set once data is loaded; DisconnectClick clears it again.
                Program.WarnOnClose = true;

                CursorHelper.SetArrow();
            }
        }

        /// <summary>
        /// Raised by the COMReader, possibly off the UI thread, so row changes go through
        /// Dispatcher.Invoke; args.ToString() supplies the progress text.
        /// </summary>
        private void StreamReadProgressEvent(object sender, StreamReadProgressEventArgs args)
        {
            CursorHelper.SetWait();

            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (Program.Device.SendOnDeviceStep == SendOnDeviceStep.AfterConnect) //hide and show send step
                {
                    sendRow.SetEnabled(false);
                    sendRow.SetIndicatorColor(IndicatorTheme.Success);
                }

                connectRow.SetBoldDescriptionLine3("Reading from device");
                connectRow.SetDescriptionLine3(args.ToString());
            }));
        }

        /// <summary>
        /// Used as the parse callback on both the file and the port path.
        /// </summary>
        private void StreamParseProgressEvent(object sender, StreamParseProgressEventArgs args)
        {
            CursorHelper.SetWait();

            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                connectRow.SetBoldDescriptionLine2("Device read");
                connectRow.SetBoldDescriptionLine3("Checking data");
                connectRow.SetDescriptionLine3(args.ToString());
            }));
        }

        /// <summary>
        /// Runs when the COMReader finishes; the finally restores the cursor on every exit,
        /// including the early return after a parse error.
        /// </summary>
        private void StreamReadCompletedEvent(object sender, EventArgs args)
        {
            try
            {
                CursorHelper.SetWait();
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    connectRow.SetBoldDescriptionLine3("Device read");
                    connectRow.SetDescriptionLine3("Checking data");
                }));

                try
                {
                    Program.DeviceStream = comReader.DeviceStream;
                    // Parsing runs on the thread that raised the event, outside the dispatcher, so
                    // only the row updates are marshalled.
                    Program.ParseStream(StreamParseProgressEvent);
                }
                catch (Exception e)
                {
                    HandleStepError(e, connectRow);
                    return;
                }

                //show download step update
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    sendRow.SetEnabled(false);
                    sendRow.SetIndicatorColor(IndicatorTheme.Success);

                    connectRow.SetBoldDescriptionLine2("");
                    connectRow.SetDescriptionLine2("");
                    connectRow.SetBoldDescriptionLine3("Device read and data checked");
                    connectRow.SetDescriptionLine3("");

                    //show UI for other backend operations
                    previewRow.SetEnabled(true);
                    ShowPreviewInfo();

                    attachRow.SetEnabled(true);

                    uploadRow.SetEnabled(true);
                }));
            }
            finally
            {
                CursorHelper.SetArrow();
            }
        }

        /// <summary>
        /// Logs the full exception and shows a generic message on the given row; shared by the file
        /// and the port path.
        /// </summary>
        private void HandleStepError(Exception e, MainPageRow row)
        {
            NLog.LogManager.GetCurrentClassLogger().Error(e, "Error when downloading from device.");
            SetUIError(row, "Please check console for further info");
        }

        /// <summary>
        /// Cancels the pending read, closes the port and returns every row to its default; it is
        /// attached to the connect row only after ConnectClick has created the reader and the token
        /// source.
        /// </summary>
        private void DisconnectClick()
        {
            readStreamCancellationTokenSource.Cancel();
            comReader.Close();
            Program.WarnOnClose = false;
            DefaultUi();
        }

        /// <summary>
        /// The open-file row is disabled first, so a session uses only one data source.
        /// </summary>
        private void ConnectClick()
        {
            //hide openfile step
            openFileRow.SetIndicatorColor(IndicatorTheme.Disabled);
            openFileRow.SetBackgroundColor(BackgroundTheme.Disabled);
            openFileRow.SetEnabled(false);

            if (Program.Device.SendOnDeviceStep == SendOnDeviceStep.BeforeConnect) //hide and show send step
            {
                sendRow.SetEnabled(false);
                sendRow.SetIndicatorColor(IndicatorTheme.Success);
            }

            //set up UI that device is connected
            Program.MainPage.StatusUiHandler.SetDevice(Program.Device);
            CursorHelper.SetWait();

            // A BaudRate setting of 0 is passed as null, while any other value such as 9600 is
            // passed unchanged.
            comReader = new COMReader(Program.Device,
                            Settings.Default.COMPort,
                            Settings.Default.BaudRate != 0 ? Settings.Default.BaudRate : null as int?);
            // Handlers are attached before the read starts, so no progress or completion event is
            // missed.
            comReader.StreamReadProgressEvent += StreamReadProgressEvent;
            comReader.StreamReadCompletedEvent += StreamReadCompletedEvent;

            readStreamCancellationTokenSource = new CancellationTokenSource();
            var ct = readStreamCancellationTokenSource.Token;
            // Opening and reading run on a thread-pool task to keep the UI thread responsive; if
            // the token is cancelled before the task starts, the task does not run.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    comReader.Open();
                }
                catch (Exception e)
                {
                    // A failed open is reported with the configured port name, and no read is
                    // attempted.
                    var message = Settings.Default.COMPort + " could not be opened. Check connection or select a different port.";
                    NLog.LogManager.GetCurrentClassLogger().Warn(e, message);
                    SetUIError(connectRow, message);
                    return;
                }

                try
                {
                    comReader.ReadStreamAsync(ct); //async read
                }
                catch (Exception e)
                {
                    HandleStepError(e, connectRow);
                }
            }, ct);

            // The cursor is restored as soon as the task is queued; the reader's event handlers
            // set the wait cursor again when events arrive.
            CursorHelper.SetArrow();

            //download step
            connectRow.SetBoldDescriptionLine1("DISCONNECT");
            connectRow.SetDescriptionLine1("from PAT device");
            connectRow.SetBoldDescriptionLine2("");
            connectRow.SetDescriptionLine2("");
            connectRow.SetBoldDescriptionLine3("Waiting for device...");
            connectRow.SetDescriptionLine3("");

            // From here the row's button calls DisconnectClick, which restores ConnectClick
            // through DefaultUi.
            connectRow.SetButtonText("Start Again");
            connectRow.SetButtonIconSource("/Resources/Icons/White/disconnect.png");
            connectRow.SetIndicatorColor(IndicatorTheme.Success);
            connectRow.SetClickFunction(DisconnectClick);
            connectRow.SetBackgroundColor(BackgroundTheme.Disabled);

            // For AfterConnect devices the send row is enabled only once the connect step has
            // started.
            if (Program.Device.SendOnDeviceStep == SendOnDeviceStep.AfterConnect) //hide and show send step
            {
                sendRow.SetEnabled(true);
            }
        }

        public void PopulateMainPage(System.Windows.Controls.Primitives.UniformGrid mainPanel)
        {
            // Row order follows SendOnDeviceStep: BeforeConnect puts send above connect,
            // AfterConnect below it; rows for unsupported paths are left out.
            if (CanConnectToDevice)
            {
                if (Program.Device.SendOnDeviceStep == SendOnDeviceStep.BeforeConnect)
                {
                    mainPanel.Children.Add(sendRow);
                }                
                mainPanel.Children.Add(connectRow);
                if (Program.Device.SendOnDeviceStep == SendOnDeviceStep.AfterConnect)
                {
                    mainPanel.Children.Add(sendRow);
                }
            }

            if (CanReadFromFile)
            {
                mainPanel.Children.Add(openFileRow);
            }

            //these are always shown
            mainPanel.Children.Add(previewRow);
            mainPanel.Children.Add(attachRow);
            mainPanel.Children.Add(uploadRow);
        }

        private static bool CanConnectToDevice
        {
            get
            {
                // True when the interface flags include RS232 or USB, e.g. a device flagged USB
                // alone qualifies.
                return Program.Device.CommunicationsInterface.HasFlag(CommunicationsInterface.RS232) ||
                    Program.Device.CommunicationsInterface.HasFlag(CommunicationsInterface.USB);
            }
        }

        private static bool CanReadFromFile
        {
            get
            {
                // ForceFileMode offers the file path even when the device has no file format.
                return Program.Device.Formats.Any(f => f is IFileFormat) || Program.ForceFileMode;
            }
        }
    }
}
