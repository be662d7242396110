/*
 * User control that shows the lines held by the in-memory NLog target named "console", reloading
 * them each time the page is loaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NLog;
using NLog.Targets;

namespace ZenlaLix.ConnectWin.GUI
{
    /// <summary>
    /// The program's log messages (the "console" target of the NLog configuration).
    /// </summary>
    public partial class ConsolePage : UserControl
    {
        public ConsolePage()
        {
            InitializeComponent();
            Header.HeaderText = "Console";
            Header.SetButtonBack();
        }

        private void ConsolePage_Loaded(object sender, RoutedEventArgs e)
        {
            // A missing configuration or target gives an empty view instead of an error. Scrolling
            // to the end brings the newest line into view.
            var target = LogManager.Configuration?.FindTargetByName<MemoryTarget>("console");
            Log.Text = target == null ? string.Empty : string.Join(Environment.NewLine, target.Logs);
            Log.ScrollToEnd();
        }
    }
}
