/*
 * User control for editing the saved login, serial port and baud rate. It fills its boxes from
 * Settings.Default when constructed, and Save writes them back after checking the baud rate.
 * SetUsername and SetPassword let other code fill the login boxes.
 */
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using ZenlaLix.ConnectWin.GUI.Properties;

namespace ZenlaLix.ConnectWin.GUI
{
    /// <summary>
    /// The saved login and the serial port the device is on.
    /// </summary>
    public partial class SettingsPage : UserControl
    {
        public SettingsPage()
        {
            InitializeComponent();
            Header.HeaderText = "Settings";
            Header.SetButtonBack();

            // Port names are read once, when the page is built, so ports attached later are not
            // listed.
            COMPortBox.ItemsSource = SerialPort.GetPortNames();
            // 0 is offered so the device's own baud rate can be kept.
            BaudRateBox.ItemsSource = new[] { 0, 1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200 };

            SetUsername(Settings.Default.Username);
            SetPassword(Settings.Default.Password);
            COMPortBox.Text = Settings.Default.COMPort;
            BaudRateBox.Text = Settings.Default.BaudRate.ToString();
        }

        public void SetUsername(string username)
        {
            UsernameBox.Text = username;
        }

        public void SetPassword(string password)
        {
            PasswordBox.Password = password;
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // Text that is not an integer, or that is negative, stops the save before any setting
            // changes. 0 and any positive value, listed or not, are accepted.
            if (!int.TryParse(BaudRateBox.Text, out var baudRate) || baudRate < 0)
            {
                MessageBox.Show("The baud rate must be a whole number.", "Settings");
                return;
            }

            Settings.Default.Username = UsernameBox.Text;
            Settings.Default.Password = PasswordBox.Password;
            Settings.Default.COMPort = COMPortBox.Text;
            Settings.Default.BaudRate = baudRate;
            // Save persists all four values to the user's configuration together.
            Settings.Default.Save();
            MessageBox.Show("Settings saved.", "Settings");
        }
    }
}
