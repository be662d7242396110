/*
 * Turns a Xamarin.Forms colour, whose channels are 0 to 1 doubles, into a WPF Color.
 */
using System.Windows.Media;

namespace ZenlaLix.ConnectWin.GUI.Helpers
{
    public static class ColorHelper
    {
        public static Color Convert(Xamarin.Forms.Color color)
        {
            // The byte cast truncates, so a channel of 0.5 becomes 127 (from 127.5).
            return Color.FromArgb
            (
                (byte)(color.A * 255),
                (byte)(color.R * 255),
                (byte)(color.G * 255),
                (byte)(color.B * 255)
            );
        }
    }
}
