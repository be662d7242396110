using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using ZenlaLix.ConnectWin.GUI.Interfaces;

namespace ZenlaLix.ConnectWin.GUI
{
    /// <summary>
    /// Shown once the data is uploaded: the message it is given, and a link to the data in PATGuard Cloud.
    /// </summary>
    public partial class SuccessPage : UserControl, ISwitchable
    {
        public SuccessPage()
        {
            InitializeComponent();
            Header.HeaderText = "Success";
            Header.SetButtonBack();
        }

        public void UtilizeState(object state)
        {
            // A state that is not a string shows no message.
            Message.Text = state as string;
            // The link shows only when the upload returned a URL.
            ViewData.Visibility = string.IsNullOrEmpty(Program.ViewDataUrl) ? Visibility.Collapsed : Visibility.Visible;
        }

        private void ViewData_Click(object sender, RoutedEventArgs e)
        {
            // The URL opens with the system's default handler for it.
            Process.Start(Program.ViewDataUrl);
        }
    }
}
