/*
 * Shows either the connected device or an error in the main page's status bar. Each method sets
 * the label, the text and their colour, and shows or hides the ViewError control to match.
 */
using System.Windows;
using System.Windows.Media;
using NLog;
using ZenlaLix.Connect.Core.Interfaces;

namespace ZenlaLix.ConnectWin.GUI.UiHandler
{
    public class StatusUiHandler
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The text comes from Program.Device, the manufacturer followed by the description, and is
        /// logged as well. The text is shown in black and ViewError is hidden.
        /// </summary>
        public void SetDevice(IDevice device)
        {
            var deviceStatus = Program.Device.Manufacturer + " " + Program.Device.Desc;
            logger.Info("Device is: "  + deviceStatus);
            Program.MainPage.StatusText.Foreground = new SolidColorBrush(Colors.Black);
            Program.MainPage.StatusLabel.Foreground = new SolidColorBrush(Colors.Black);
            Program.MainPage.StatusText.Text = deviceStatus;
            Program.MainPage.StatusLabel.Text = "Device:";
            Program.MainPage.ViewError.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Puts the label and the text in one fixed error colour, sets the message and reveals
        /// ViewError.
        /// </summary>
        public void SetError(string errorText)
        {
            Program.MainPage.StatusText.Foreground = new SolidColorBrush(Color.FromRgb(0xE4, 0x23, 0x28));
            Program.MainPage.StatusLabel.Foreground = new SolidColorBrush(Color.FromRgb(0xE4, 0x23, 0x28));
            Program.MainPage.StatusText.Text = errorText;
            Program.MainPage.StatusLabel.Text = "Error:";
            Program.MainPage.ViewError.Visibility = Visibility.Visible;
        }
    }
}
