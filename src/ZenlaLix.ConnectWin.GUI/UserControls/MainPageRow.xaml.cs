using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ZenlaLix.Connect.Core.UI.Theme;
using ZenlaLix.ConnectWin.GUI.Helpers;

namespace ZenlaLix.ConnectWin.GUI.UserControls
{
    /// <summary>
    /// One step on the main page: its indicator, up to three lines of description and its button.
    /// </summary>
    public partial class MainPageRow : UserControl
    {
        /// <summary>
        /// Set by the UI handler and swapped as the step changes, e.g. from Connect to Disconnect.
        /// </summary>
        private Action clickFunction;

        public MainPageRow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Makes room on the left for the main menu while it is open.
        /// </summary>
        public Visibility MenuVisibility
        {
            get { return MenuSpace.Visibility; }
            set { MenuSpace.Visibility = value; }
        }

        /// <summary>
        /// Null becomes empty, so passing null clears a line.
        /// </summary>
        public void SetBoldDescriptionLine1(string text) { BoldLine1.Text = text ?? string.Empty; }
        public void SetDescriptionLine1(string text) { Line1.Text = text ?? string.Empty; }
        public void SetBoldDescriptionLine2(string text) { BoldLine2.Text = text ?? string.Empty; }
        public void SetDescriptionLine2(string text) { Line2.Text = text ?? string.Empty; }
        public void SetBoldDescriptionLine3(string text) { BoldLine3.Text = text ?? string.Empty; }
        public void SetDescriptionLine3(string text) { Line3.Text = text ?? string.Empty; }

        /// <summary>
        /// A step without button text (such as pressing send on the device) shows no button.
        /// </summary>
        public void SetButtonText(string text)
        {
            ButtonText.Text = text;
            // Hidden rather than Collapsed, so the button keeps its space in the layout.
            RowButton.Visibility = string.IsNullOrEmpty(text) ? Visibility.Hidden : Visibility.Visible;
        }

        // Also called from the upload animation's timer thread
        public void SetButtonIconSource(string path)
        {
            // The leading slash is trimmed, so "/Resources/..." and "Resources/..." load the same
            // file.
            Dispatcher.Invoke(() => ButtonIcon.Source = BitmapHelper.GetLocalImage(path.TrimStart('/')));
        }

        public void SetClickFunction(Action function)
        {
            clickFunction = function;
        }

        public void SetEnabled(bool enabled)
        {
            RowButton.IsEnabled = enabled;
            // Overwrites the indicator, background and button colours. Callers that want Success
            // must set it after this call.
            SetIndicatorColor(enabled ? IndicatorTheme.Enabled : IndicatorTheme.Disabled);
            SetBackgroundColor(enabled ? BackgroundTheme.Enabled : BackgroundTheme.Disabled);
            SetButtonColor(enabled ? ButtonTheme.Enabled : ButtonTheme.Disabled);
        }

        public void SetIndicatorColor(Xamarin.Forms.Color color)
        {
            Indicator.Fill = new SolidColorBrush(ColorHelper.Convert(color));
        }

        public void SetBackgroundColor(Xamarin.Forms.Color color)
        {
            RowGrid.Background = new SolidColorBrush(ColorHelper.Convert(color));
        }

        public void SetButtonColor(Xamarin.Forms.Color color)
        {
            RowButton.Background = new SolidColorBrush(ColorHelper.Convert(color));
        }

        private void RowButton_Click(object sender, RoutedEventArgs e)
        {
            // With no handler set, the click does nothing.
            clickFunction?.Invoke();
        }
    }
}
