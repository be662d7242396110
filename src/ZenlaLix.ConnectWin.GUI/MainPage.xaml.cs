using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using ZenlaLix.ConnectWin.GUI.UiHandler;

namespace ZenlaLix.ConnectWin.GUI
{
    /// <summary>
    /// The steps: connect to the device or open its file, preview, view assets and attach photos, upload.
    /// </summary>
    public partial class MainPage : UserControl
    {
        private readonly UiHandler.UiHandler uiHandler;

        public MainPage()
        {
            InitializeComponent();
            Header.HeaderText = "PATGuard Cloud Connect";

            StatusUiHandler = new StatusUiHandler();
            // Only the ports present when the page is made are counted. A port added later is not
            // seen.
            uiHandler = new UiHandler.UiHandler(SerialPort.GetPortNames().Length > 0);
            uiHandler.PopulateMainPage(MainPanel);
        }

        public StatusUiHandler StatusUiHandler { get; }

        /// <summary>
        /// The menu flips between shown and collapsed, and the handler is given the new visibility.
        /// </summary>
        public void ToggleMenu()
        {
            Menu.Visibility = Menu.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
            uiHandler.UpdateMenuVisibility(Menu.Visibility);
        }

        /// <param name="showDevice">Shows the device in the status line again, in place of an error.</param>
        public void RefreshUI(bool showDevice)
        {
            // With false, the status line keeps what it already shows, such as an error.
            if (showDevice)
                StatusUiHandler.SetDevice(Program.Device);
        }

        private void ViewError_Click(object sender, RoutedEventArgs e)
        {
            Program.SwitchPage(Program.ConsolePage);
        }
    }
}
