/*
 * User control where the user picks a conductor size and types a length. The page shows the
 * resistance that LeadResistanceHelper gives for that size and length.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using ZenlaLix.Connect.Core.Helpers;

namespace ZenlaLix.ConnectWin.GUI
{
    /// <summary>
    /// The earth continuity limit of a lead from its conductor size and length (<see cref="LeadResistanceHelper" />).
    /// </summary>
    public partial class LeadResistancePage : UserControl
    {
        public LeadResistancePage()
        {
            InitializeComponent();
            Header.HeaderText = "Lead Resistance";
            Header.SetButtonBack();
            SizeBox.ItemsSource = LeadResistanceHelper.GetKeys();
        }

        private void Input_Changed(object sender, RoutedEventArgs e)
        {
            // A result is shown only when the selected item is a double and the length parses as a
            // non-negative number in the current culture; otherwise the label is cleared. In a
            // culture that uses a decimal comma, "2,5" parses as 2.5. A null LengthBox reads as
            // unparsable.
            Resistance.Content = SizeBox.SelectedItem is double size && double.TryParse(LengthBox?.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out var length) && length >= 0
                ? LeadResistanceHelper.GetResistance(size, length).ToString(CultureInfo.CurrentCulture)
                : string.Empty;
        }
    }
}
