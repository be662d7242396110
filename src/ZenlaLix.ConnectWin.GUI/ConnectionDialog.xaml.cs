/*
 * Login dialog for an upload. It opens with the given username filled in, and once OK sets a true
 * dialog result, the caller reads the typed username, password and remember choice.
 */
using System.Windows;

namespace ZenlaLix.ConnectWin.GUI
{
    /// <summary>
    /// Asks for the PATGuard Cloud login before an upload.
    /// </summary>
    public partial class ConnectionDialog : Window
    {
        public ConnectionDialog(string username)
        {
            InitializeComponent();
            UsernameBox.Text = username;
        }

        public string Username => UsernameBox.Text;
        public string Password => PasswordBox.Password;
        /// <summary>
        /// IsChecked is a nullable bool, so only a ticked box gives true; an unticked or
        /// indeterminate box gives false.
        /// </summary>
        public bool Remember => RememberBox.IsChecked == true;

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
