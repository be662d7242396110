/*
 * Dialog shown while a login is checked. Test builds a service client with that login, asks the
 * service whether it accepts the login, and turns the answer or any exception into a
 * ConnectionTestResult.
 */
using System;
using System.ServiceModel;
using System.Windows;

namespace ZenlaLix.ConnectWin.GUI
{
    /// <summary>
    /// Shown while a login is checked with PATGuard Cloud.
    /// </summary>
    public partial class TestingDialog : Window
    {
        public TestingDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Checks the login with the service's TestConnection. Runs off the UI thread.
        /// </summary>
        public ConnectionTestResult Test(string username, string password)
        {
            var client = Program.NewClient(username, password);
            try
            {
                // A false answer keeps TestResult false and adds a message naming the username.
                // The client is closed only on this path.
                var result = new ConnectionTestResult { TestResult = client.TestConnection(username) };
                if (!result.TestResult)
                    result.ErrorMessage = "PATGuard Cloud did not accept the login for " + username + ".";
                client.Close();
                return result;
            }
            catch (Exception e)
            {
                client.Abort();
                // On any exception the client is aborted and TestResult stays false. An
                // unreachable endpoint gives a fixed hint; otherwise the inner exception's message
                // is preferred over the outer one.
                return new ConnectionTestResult
                {
                    ErrorMessage = e is EndpointNotFoundException ? "Please check your connection" : e.InnerException?.Message ?? e.Message
                };
            }
        }
    }

    /// <summary>
    /// Outcome of Test: TestResult is true only when the service accepted the login, and
    /// ErrorMessage is null on success.
    /// </summary>
    public class ConnectionTestResult
    {
        public bool TestResult { get; set; }
        public string ErrorMessage { get; set; }
    }
}
