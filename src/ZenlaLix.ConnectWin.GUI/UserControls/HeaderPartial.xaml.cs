/*
 * Code behind for the page header control. It turns a header title into an image path, switches
 * between the settings and back buttons, and handles the logo and both buttons. The logo opens the
 * AppLink setting. The back button returns to a refreshed main page, and the settings button
 * toggles the main page menu.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using NLog;

using ZenlaLix.ConnectWin.GUI.Helpers;
using System.Diagnostics;
using System.Configuration;

namespace ZenlaLix.ConnectWin.GUI.UserControls
{
    /// <summary>
    /// Interaction logic for HeaderPartial.xaml
    /// </summary>
    public partial class HeaderPartial : UserControl
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public HeaderPartial()
        {
            InitializeComponent();
        }

        public string HeaderText
        {
            // Lower-cases the title and swaps spaces for underscores, so "Main Page" loads
            // Resources/Images/main_page_header.png.
            set => this.HeaderImage.Source = BitmapHelper.GetLocalImage(@"Resources/Images/" + value.ToLower().Replace(@" ", @"_") + @"_header.png", true);
        }
        /// <summary>
        /// Swaps the settings button for the back button on pages below the main one.
        /// </summary>
        public void SetButtonBack()
        {
            SettingsButton.Visibility = System.Windows.Visibility.Collapsed;
            BackButton.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Hidden keeps the button's layout space, unlike the Collapsed state used when the back
        /// button is shown.
        /// </summary>
        public void HideButton()
        {
            SettingsButton.Visibility = System.Windows.Visibility.Hidden;
        }

        // Launch site 
        private void Logo_MouseLeave(object sender, MouseEventArgs e)
        {
            HoverHelper.MouseLeave(Logo);
        }

        private void Logo_MouseEnter(object sender, MouseEventArgs e)
        {
            HoverHelper.MouseEnter(Logo);
        }

        private void Logo_ButtonDown()
        {
            // Opens whatever the AppLink app setting holds through the shell.
            Process.Start(ConfigurationManager.AppSettings["AppLink"]);
        }

        private void Logo_MouseDown(object sender, MouseEventArgs e)
        {
            this.Logo_ButtonDown();
            e.Handled = true;
        }

        /// <summary>
        /// Stylus and touch presses on the logo and on both buttons are only marked handled, so
        /// they travel no further up the element tree.
        /// </summary>
        private void Logo_StylusDown(object sender, StylusDownEventArgs e)
        {
            e.Handled = true;
        }

        private void Logo_TouchDown(object sender, TouchEventArgs e)
        {
            e.Handled = true;
        }

        private void Back_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Refreshes the main page before it becomes the current page again.
            Program.MainPage.RefreshUI(true);
            Program.SwitchPage(Program.MainPage);
            e.Handled = true;
        }

        private void Back_StylusDown(object sender, StylusDownEventArgs e)
        {
            e.Handled = true;
        }

        private void Back_TouchDown(object sender, TouchEventArgs e)
        {
            e.Handled = true;
        }

        private void Settings_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            e.Handled = true;
            Program.MainPage.ToggleMenu();
        }

        private void Settings_StylusDown(object sender, StylusDownEventArgs e)
        {
            e.Handled = true;
        }

        private void Settings_TouchDown(object sender, TouchEventArgs e)
        {
            e.Handled = true;
        }
    }
}
