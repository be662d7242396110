/*
 * Drives the three action rows of the main page: preview, view assets and send data. The
 * constructor creates the rows and a 200 ms timer, and DefaultUi fills in their text and icons,
 * wires each button to its click handler and leaves every row disabled. The preview and attach
 * handlers mark their row done and switch page. The send handler first gets working credentials,
 * then locks the main page, starts the icon animation and runs Upload on a background task. Upload
 * sends the compressed client data and marshals its final UI changes back through the dispatcher.
 */
using NLog;
using System;
using System.Configuration;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using ZenlaLix.Connect.Core.Helpers;
using ZenlaLix.Connect.Core.UI.Theme;
using ZenlaLix.ConnectWin.GUI.Helpers;
using ZenlaLix.ConnectWin.GUI.UserControls;

namespace ZenlaLix.ConnectWin.GUI.UiHandler
{
    public abstract class BaseUiHandler
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        #region Variables

        /// <summary>
        /// Rows of the main page that the handler owns; a derived handler is expected to place
        /// them.
        /// </summary>
        protected MainPageRow previewRow;
        protected MainPageRow attachRow;
        protected MainPageRow uploadRow;

        /// <summary>
        /// Tracks which of the two transfer icons is showing, so each tick of the timer can swap to
        /// the other.
        /// </summary>
        protected bool uploadIconMirrored;
        /// <summary>
        /// Ticks every 200 ms while an upload runs, so the icon flips five times a second and a
        /// full cycle takes 400 ms.
        /// </summary>
        protected Timer animateTimer;

        #endregion

        #region Constructor

        public BaseUiHandler()
        {
            previewRow = new MainPageRow();
            attachRow = new MainPageRow();
            uploadRow = new MainPageRow();

            animateTimer = new Timer(200);
            animateTimer.Elapsed += AnimateTransferIcon;
        }

        #endregion

        /// <summary>
        /// Walks the client, site, location, asset and test hierarchy in Program.ClientList and
        /// totals each level. The five totals go into the preview row's three bold lines, and the
        /// plain lines are blanked. For example, one client with two sites, each holding three
        /// locations, shows "1 Client, 2 Sites" and "6 Locations".
        /// </summary>
        protected void ShowPreviewInfo()
        {
            int clients = 0;
            int sites = 0;
            int locations = 0;
            int assets = 0;
            int tests = 0;
            clients = Program.ClientList.Count;
            foreach (Dal.Client c in Program.ClientList)
            {
                sites += c.Sites.Count;
                foreach (Dal.Site s in c.Sites)
                {
                    locations += s.Locations.Count;
                    foreach (Dal.Location l in s.Locations)
                    {
                        assets += l.Assets.Count;
                        foreach (Dal.Asset a in l.Assets)
                        {
                            tests += a.Tests.Count;
                        }
                    }
                }
            }

            previewRow.SetBoldDescriptionLine1(Pluralise(clients, "Client") + ", " + Pluralise(sites, "Site"));
            previewRow.SetDescriptionLine1("");
            previewRow.SetBoldDescriptionLine2(Pluralise(locations, "Location"));
            previewRow.SetDescriptionLine2("");
            previewRow.SetBoldDescriptionLine3(Pluralise(assets, "Asset") + ", " + Pluralise(tests, "Test"));
            previewRow.SetDescriptionLine3("");
        }

        /// <summary>
        /// Adds "s" for any count other than one, so 0 gives "0 Tests" and 1 gives "1 Test".
        /// </summary>
        private string Pluralise(int count, string itemDescription)
        {
            return count.ToString() + " " + itemDescription + (count != 1 ? "s" : "");
        }

        /// <summary>
        /// Resets all three rows to their idle text and icons. It binds each button to its handler
        /// and disables every row.
        /// </summary>
        protected virtual void DefaultUi()
        {
            previewRow.SetBoldDescriptionLine1(null);
            previewRow.SetDescriptionLine1(null);
            previewRow.SetBoldDescriptionLine3(null);
            previewRow.SetDescriptionLine3(null);
            previewRow.SetBoldDescriptionLine2("Preview Data");
            previewRow.SetDescriptionLine2(string.Empty);
            previewRow.SetButtonText("Preview Data");
            previewRow.SetButtonIconSource("/Resources/Icons/White/preview.png");
            previewRow.SetClickFunction(this.PreviewClick);
            previewRow.SetEnabled(false);

            attachRow.SetBoldDescriptionLine2("View Assets");
            attachRow.SetDescriptionLine2("and attach photos");
            attachRow.SetButtonText("View Assets");
            attachRow.SetButtonIconSource("/Resources/Icons/White/attach.png");
            attachRow.SetClickFunction(this.AttachClick);
            attachRow.SetEnabled(false);

            uploadRow.SetBoldDescriptionLine2("Send Data");
            uploadRow.SetDescriptionLine2("to PATGuard Cloud");
            uploadRow.SetButtonText("Transfer Data");
            uploadRow.SetButtonIconSource("/Resources/Icons/White/transfer.png");
            uploadRow.SetClickFunction(this.UploadClick);
            uploadRow.SetEnabled(false);
        }

        /// <summary>
        /// Marks the preview row as done and greyed before opening the preview page.
        /// </summary>
        private void PreviewClick()
        {
            previewRow.SetIndicatorColor(IndicatorTheme.Success);
            previewRow.SetBackgroundColor(BackgroundTheme.Disabled);
            Program.SwitchPage(new PreviewPage());
        }

        private void AttachClick()
        {
            attachRow.SetIndicatorColor(IndicatorTheme.Success);
            attachRow.SetBackgroundColor(BackgroundTheme.Disabled);
            Program.SwitchPage(new ImagesPage());
        }

        /// <summary>
        /// Runs on the UI thread. Stored username and password skip the login loop entirely.
        /// Otherwise the loop repeats until the dialog returns two non-empty values that pass the
        /// connection test, or until the user cancels, which abandons the upload.
        /// </summary>
        private async void UploadClick()
        {
            string username = Properties.Settings.Default.Username;
            string password = Properties.Settings.Default.Password;

            while (String.IsNullOrEmpty(username) || String.IsNullOrEmpty(password))
            {
                ConnectionDialog dialog = new ConnectionDialog(username);

                if (!dialog.ShowDialog().GetValueOrDefault())
                    return; //cancelled

                username = dialog.Username;
                // Puts the entered username into the NLog "user" variable so that later log lines
                // carry it.
                NLog.LogManager.Configuration.Variables["user"] = username;

                password = dialog.Password;

                //Validate the login
                if (String.IsNullOrEmpty(username) || String.IsNullOrEmpty(password))
                {
                    MessageBox.Show("Username or password cannot be empty", "Information");
                    continue;
                }

                ConnectionTestResult result = null;

                TestingDialog testingDialog = new TestingDialog();
                testingDialog.Show();

                // Runs the connection test on the thread pool so the UI thread stays free while
                // the testing dialog is showing.
                Task<ConnectionTestResult> testConnectionTask = Task<ConnectionTestResult>.Factory.StartNew(() =>
                {
                    return testingDialog.Test(username, password);
                }); 
                try
                {
                    result = await testConnectionTask;
                }
                catch { }
                
                testingDialog.Hide();

                // A failed test clears both values, which keeps the loop going for another
                // attempt.
                if (testConnectionTask.IsFaulted || !result.TestResult)
                {
                    username = null;
                    password = null;
                    MessageBox.Show(result?.ErrorMessage ?? testConnectionTask.Exception?.Message ?? "Unknown error", "Error");
                }
                //Save the login if requested, once it is valid
                else if (dialog.Remember)
                {
                    Properties.Settings.Default.Username = username;
                    Properties.Settings.Default.Password = password;
                    Program.SettingsPage.SetUsername(username);
                    Program.SettingsPage.SetPassword(password);
                    Properties.Settings.Default.Save();
                }

                result = null;
            }

            CursorHelper.SetWait();
            BeginAnimateTransferIcon();

            // Set layout for uploading
            previewRow.SetIndicatorColor(IndicatorTheme.Success);
            previewRow.SetBackgroundColor(BackgroundTheme.Disabled);
            attachRow.SetIndicatorColor(IndicatorTheme.Success);
            attachRow.SetBackgroundColor(BackgroundTheme.Disabled);
            uploadRow.SetBoldDescriptionLine2("Uploading Data ...");
            uploadRow.SetDescriptionLine2("");
            uploadRow.SetEnabled(false);

            // Prevent user navigating away from page and breaking import
            Program.MainPage.IsEnabled = false;

            // Upload blocks on the service call, so it runs off the UI thread. Every UI change it
            // makes therefore goes through the dispatcher.
            new Task(() =>
            {
                Upload(username, password);
            }).Start();
        }

        /// <summary>
        /// Runs on a background task. It serialises Program.ClientList to XML, compresses it and
        /// sends it with the username and the device description. The outcome is recorded in
        /// errorMessage, successMessage and logLevel, and the final step reads these back. An empty
        /// errorMessage counts as success.
        /// </summary>
        private void Upload(string username, string password)
        {
            byte[] stream = null;

            // Setup the client
            ConnectServiceReference.ConnectClient client = new ConnectServiceReference.ConnectClient();
            client.ClientCredentials.UserName.UserName = username;
            client.ClientCredentials.UserName.Password = password;
            if (client.Endpoint.Address.Uri.Host == "localhost")
            {
                client.ClientCredentials.ServiceCertificate.Authentication.CertificateValidationMode = System.ServiceModel.Security.X509CertificateValidationMode.None;
            }

            string errorMessage = string.Empty;
            string successMessage = "Your test results are now loaded into PATGuard Cloud.";
            LogLevel logLevel = LogLevel.Error;

            // Upload
            try
            {
                // The bytes are built inside the try, so a failure while preparing or compressing
                // the data is handled like a failed send.
                stream = UploadStream.Compress(UploadStream.PrepareXml(Program.ClientList));

                string viewDataUrl = null;
                client.Upload(stream, username, Program.Device.Manufacturer + " " + Program.Device.Desc, out viewDataUrl);

                // Keeps the link returned by the service in Program.ViewDataUrl.
                Program.ViewDataUrl = viewDataUrl;

                // Upload anything that has previously failed. 
                Task.Factory.StartNew(() =>
                {
                    Program.UploadFailures(client, true);
                    client.Close();
                });
            }
            catch (ProtocolException ex) when (ex.Message == "The remote server returned an unexpected response: (524) Origin Time-out.")
            {
                client.Abort();
                successMessage = "Your data has been received and is still being processed. Processing should complete in the next few minutes. Please check the Import History page or the Organiser page to see your data once complete.";
            }
            catch (System.ServiceModel.Security.MessageSecurityException ex) when (ex.InnerException is FaultException)
            {
                logger.Warn(ex);
                logLevel = LogLevel.Warn;
                errorMessage = ex.InnerException.Message;
                client.Abort();
            }
            catch (EndpointNotFoundException ex)
            {
                logger.Fatal(ex);
                errorMessage = "Please check your connection";
                client.Abort();
            }
            catch (Exception ex)
            {
                logger.Fatal(ex);
                if (ex.InnerException != null)
                    errorMessage = ex.InnerException.Message;
                else
                    errorMessage = ex.Message;
                client.Abort();

                if (Program.DeviceStream != null)
                {
                    try
                    {
                        Program.SaveFailedStream();
                    }
                    catch (Exception f)
                    {
                        logger.Error(f, "Could not save stream which failed to upload.");
                    }                    

                    try
                    {
                        Task.Factory.StartNew(() =>
                        {
                            Program.UploadFailures(null,true);
                        });
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            finally
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // Allow user to navigate away from page
                    Program.MainPage.IsEnabled = true;

                    CursorHelper.SetArrow();
                    EndAnimateTransferIcon();
                });
            }

            // Refresh UI
            Application.Current.Dispatcher.Invoke(() =>
            {
                // On error the send row is enabled again for another attempt, and the message is
                // logged at the chosen level and shown.
                if (errorMessage != string.Empty)
                {
                    uploadRow.SetBoldDescriptionLine2("SEND DATA");
                    uploadRow.SetDescriptionLine2("to PATGuard Cloud");
                    uploadRow.SetEnabled(true);
                    uploadRow.SetIndicatorColor(IndicatorTheme.Error);
                    logger.Log(logLevel, errorMessage);
                    SetUIError(uploadRow, errorMessage);
                }
                else
                {
                    uploadRow.SetIndicatorColor(IndicatorTheme.Success);
                    uploadRow.SetBackgroundColor(BackgroundTheme.Disabled);
                    uploadRow.SetBoldDescriptionLine2("Data Uploaded.");
                    uploadRow.SetDescriptionLine2("");

                    // Clears the close warning once the data is in.
                    Program.WarnOnClose = false;
                    // When the app was started through its custom protocol, it reports success and
                    // shuts down.
                    if (Program.InvokedViaCustomProtocol)
                    {
                        MessageBox.Show(successMessage + " PATGuard Cloud Connect will now close." + "\r\r" + "Launch PATGuard Cloud Connect from the Start menu if you want it to stay open after uploading.", "Success", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                        Application.Current.Shutdown();
                    }

                    Program.SwitchPage(Program.SuccessPage, successMessage);
                }
            });
        }

        /// <summary>
        /// Dispatches to the UI thread, so callers on any thread can use it. It sets the status bar
        /// error and marks the given row with "Error." and the error indicator.
        /// </summary>
        protected void SetUIError(MainPageRow row, string message)
        {
            Application.Current.Dispatcher.Invoke(new Action<MainPageRow, string>((MainPageRow r, string m) => {
                Program.MainPage.StatusUiHandler.SetError(m);
                r.SetBoldDescriptionLine3("Error.");
                r.SetDescriptionLine3("");
                r.SetIndicatorColor(IndicatorTheme.Error);
            }), row, message);
        }

        protected void BeginAnimateTransferIcon()
        {
            animateTimer.Start();
        }

        /// <summary>
        /// Timer callback that swaps between the normal and mirrored transfer icons on each tick.
        /// </summary>
        protected void AnimateTransferIcon(object sender, ElapsedEventArgs e)
        {
            if (uploadIconMirrored)
            {
                uploadRow.SetButtonIconSource("/Resources/Icons/White/transfer.png");
                uploadIconMirrored = false;
            }
            else
            {
                uploadRow.SetButtonIconSource("/Resources/Icons/White/transfer_mirror.png");
                uploadIconMirrored = true;
            }
        }

        protected void EndAnimateTransferIcon()
        {
            animateTimer.Stop();
        }
    }
}
