/*
 * User control that lists each client, site and location from Program.Locations, with the counts
 * of passed, failed and all tests across the location's assets. The rows are built once, in the
 * constructor.
 */
using System.Linq;
using System.Windows.Controls;
using ZenlaLix.ConnectWin.GUI.UserControls;

namespace ZenlaLix.ConnectWin.GUI
{
    /// <summary>
    /// The data read, one row for each location with its passed, failed and total tests.
    /// </summary>
    public partial class PreviewPage : UserControl
    {
        public PreviewPage()
        {
            InitializeComponent();
            Header.HeaderText = "Preview";
            Header.SetButtonBack();

            // Program.Locations enumerates Program.ClientList, so ClientList must be set before
            // this page is constructed.
            foreach (var (client, site, location) in Program.Locations)
            {
                // The tests are gathered into a list because they are counted three times. A test
                // whose overall result is neither "P" nor "F" counts only in the total: 3 passes,
                // 1 fail and 1 other give 3, 1 and 5.
                var tests = location.Assets.SelectMany(a => a.Tests).ToList();
                Rows.Children.Add(new PreviewDataRow
                {
                    Client = client.Name,
                    Site = site.Name,
                    Location = location.Name,
                    NumTestsPass = tests.Count(t => t.GetOverallResult() == "P"),
                    NumTestsFail = tests.Count(t => t.GetOverallResult() == "F"),
                    NumTests = tests.Count
                });
            }
        }
    }
}
