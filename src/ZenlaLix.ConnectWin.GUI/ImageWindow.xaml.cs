using System;
using System.Windows;
using System.Windows.Media;

namespace ZenlaLix.ConnectWin.GUI
{
    /// <summary>
    /// A test's photo, shown in place of the program's window until it is closed.
    /// </summary>
    public partial class ImageWindow : Window
    {
        public ImageWindow(byte[] image)
        {
            InitializeComponent();
            // The bytes must hold an image that WPF can decode, or ConvertFrom throws.
            Photo.Source = new ImageSourceConverter().ConvertFrom(image) as ImageSource;
        }

        /// <summary>
        /// The program's window comes back once the photo window is closed.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            Program.PageSwitcher.Show();
        }
    }
}
