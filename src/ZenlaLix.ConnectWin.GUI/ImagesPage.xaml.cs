using System.Windows.Controls;
using ZenlaLix.ConnectWin.GUI.UserControls;

namespace ZenlaLix.ConnectWin.GUI
{
    /// <summary>
    /// The assets read, one row for each test, where a photo can be attached to the test.
    /// </summary>
    public partial class ImagesPage : UserControl
    {
        public ImagesPage()
        {
            InitializeComponent();
            Header.HeaderText = "Assets";
            Header.SetButtonBack();

            // There is one row per test rather than per asset: an asset with three tests gives
            // three rows, and one with no tests gives none.
            foreach (var (_, site, location) in Program.Locations)
                foreach (var asset in location.Assets)
                    foreach (var test in asset.Tests)
                        Rows.Children.Add(new ImagesDataRow(site.Name, location.Name, asset.Description, asset.AssetId, test));
        }
    }
}
