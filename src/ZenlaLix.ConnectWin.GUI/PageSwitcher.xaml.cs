/*
 * The single window. Navigate replaces its content with a page, optionally passing a state to
 * pages that implement ISwitchable, and closing asks for confirmation while WarnOnClose is set.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using ZenlaLix.ConnectWin.GUI.Interfaces;

namespace ZenlaLix.ConnectWin.GUI
{
    /// <summary>
    /// The program's window: shows one page at a time.
    /// </summary>
    public partial class PageSwitcher : Window
    {
        public PageSwitcher()
        {
            InitializeComponent();
        }

        public void Navigate(UserControl nextPage)
        {
            Content = nextPage;
        }

        public void Navigate(UserControl nextPage, object state)
        {
            // The check runs before the content is replaced, so a page without ISwitchable throws
            // and the current page stays shown.
            var switchable = nextPage as ISwitchable;
            if (switchable == null)
                throw new ArgumentException("The page does not take a state: " + nextPage.GetType().Name);

            Content = nextPage;
            switchable.UtilizeState(state);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The question appears only when WarnOnClose is set, and any answer other than Yes
            // cancels the close.
            if (Program.WarnOnClose && MessageBox.Show(this, "The data read has not been sent to PATGuard Cloud. Close anyway?", "PATGuard Cloud Connect",
                    MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
            {
                e.Cancel = true;
            }
        }
    }
}
