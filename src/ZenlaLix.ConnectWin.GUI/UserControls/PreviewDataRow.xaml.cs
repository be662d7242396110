/*
 * Displays one preview row of client, site and location plus pass, fail and total test counts.
 * Each property reads and writes a label's Content.
 */
using System;
using System.Windows.Controls;

namespace ZenlaLix.ConnectWin.GUI.UserControls
{
    public partial class PreviewDataRow : UserControl
    {
        public PreviewDataRow()
        {
            InitializeComponent();
        }

        public string Client
        {
            get { return ClientValue.Content.ToString(); }
            set { ClientValue.Content = value; }
        }
        public string Site
        {
            get { return SiteValue.Content.ToString(); }
            set { SiteValue.Content = value; }
        }
        public string Location
        {
            get { return LocationValue.Content.ToString(); }
            set { LocationValue.Content = value; }
        }
        /// <summary>
        /// Counts are stored as ints in Content and read back with Convert.ToInt32, which turns
        /// null Content into 0. NumTests is set on its own and is not computed from the pass and
        /// fail counts.
        /// </summary>
        public int NumTestsPass
        {
            get { return Convert.ToInt32(NumTestsPassValue.Content); }
            set { NumTestsPassValue.Content = value; }
        }
        public int NumTestsFail
        {
            get { return Convert.ToInt32(NumTestsFailValue.Content); }
            set { NumTestsFailValue.Content = value; }
        }
        public int NumTests
        {
            get { return Convert.ToInt32(NumTestsValue.Content);}
            set { NumTestsValue.Content = value; }
        }
    }
}
