/*
 * Handles the menu's five entries. Each entry turns its background light grey and switches to a
 * hand cursor on hover, then restores both on leave. Clicking Lead Resistance, Settings, Help or
 * Console first closes the menu through Program.MainPage.ToggleMenu, then opens the chosen page or
 * starts the help link. Exit shuts the application down without touching the menu.
 */
using System.Configuration;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ZenlaLix.ConnectWin.GUI.UserControls
{
    public partial class MainMenu : UserControl
    {
        public MainMenu()
        {
            InitializeComponent();
        }

        /// <summary>
        /// These cursors are static, so every MainMenu instance shares them. The null normal cursor
        /// clears Mouse.OverrideCursor, which lets each element's own cursor apply again.
        /// </summary>
        private static Cursor _hoverCursor = Cursors.Hand;
        private static Cursor _normalCursor = null;
        /// <summary>
        /// The white resting fill and light grey (224, 224, 224) hover fill are created per
        /// instance and reused by every entry.
        /// </summary>
        private SolidColorBrush _backgroundColour = new SolidColorBrush(Color.FromRgb(255, 255, 255));
        private SolidColorBrush _hoverColour = new SolidColorBrush(Color.FromRgb(224, 224, 224));

        #region Exit Canvas
        /// <summary>
        /// Mouse.OverrideCursor is application-wide, so the hand cursor stays until the matching
        /// leave handler resets it.
        /// </summary>
        private void ExitCanvas_MouseEnter(object sender, MouseEventArgs e)
        {
            ExitBackground.Fill = _hoverColour;
            Mouse.OverrideCursor = _hoverCursor;
        }

        private void ExitCanvas_MouseLeave(object sender, MouseEventArgs e)
        {
            ExitBackground.Fill = _backgroundColour;
            Mouse.OverrideCursor = _normalCursor;
        }
        #endregion

        #region Lead Resistance Canvas
        private void LeadResistanceCanvas_MouseEnter(object sender, MouseEventArgs e)
        {
            LeadResistanceBackground.Fill = _hoverColour;
            Mouse.OverrideCursor = _hoverCursor;
        }

        private void LeadResistanceCanvas_MouseLeave(object sender, MouseEventArgs e)
        {
            LeadResistanceBackground.Fill = _backgroundColour;
            Mouse.OverrideCursor = _normalCursor;
        }
        #endregion

        #region Settings Canvas
        private void SettingsCanvas_MouseEnter(object sender, MouseEventArgs e)
        {
            SettingsBackground.Fill = _hoverColour;
            Mouse.OverrideCursor = _hoverCursor;
        }

        private void SettingsCanvas_MouseLeave(object sender, MouseEventArgs e)
        {
            SettingsBackground.Fill = _backgroundColour;
            Mouse.OverrideCursor = _normalCursor;
        }
        #endregion

        #region Help Canvas
        private void HelpCanvas_MouseEnter(object sender, MouseEventArgs e)
        {
            HelpBackground.Fill = _hoverColour;
            Mouse.OverrideCursor = _hoverCursor;
        }

        private void HelpCanvas_MouseLeave(object sender, MouseEventArgs e)
        {
            HelpBackground.Fill = _backgroundColour;
            Mouse.OverrideCursor = _normalCursor;
        }
        #endregion

        #region Console Canvas
        private void ConsoleCanvas_MouseEnter(object sender, MouseEventArgs e)
        {
            ConsoleBackground.Fill = _hoverColour;
            Mouse.OverrideCursor = _hoverCursor;
        }

        private void ConsoleCanvas_MouseLeave(object sender, MouseEventArgs e)
        {
            ConsoleBackground.Fill = _backgroundColour;
            Mouse.OverrideCursor = _normalCursor;
        }
        #endregion

        #region Mouse Down Clicks
        /// <summary>
        /// Creates a new lead resistance page on every click, whereas Settings and Console reuse
        /// the page instances held on Program.
        /// </summary>
        private void LeadResistanceCanvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Program.MainPage.ToggleMenu();
            Program.SwitchPage(new LeadResistancePage());
        }

        private void SettingsCanvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Program.MainPage.ToggleMenu();
            Program.SwitchPage(Program.SettingsPage);
        }

        private void HelpCanvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Program.MainPage.ToggleMenu();
            // Starts whatever the HelpLink entry in the application's configuration file points
            // to, through Process.Start.
            Process.Start(ConfigurationManager.AppSettings["HelpLink"]);
        }

        private void ConsoleCanvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Program.MainPage.ToggleMenu();
            Program.SwitchPage(Program.ConsolePage);
        }

        private void ExitCanvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Ends the application directly without toggling the menu first.
            Application.Current.Shutdown();
        }
        #endregion
    }
}
