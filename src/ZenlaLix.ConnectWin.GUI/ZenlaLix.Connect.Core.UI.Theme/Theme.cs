using Xamarin.Forms;

namespace ZenlaLix.Connect.Core.UI.Theme
{
    /// <summary>
    /// The colour of a step's indicator on the main page.
    /// </summary>
    public static class IndicatorTheme
    {
        public static readonly Color Enabled = Color.FromRgb(0x00, 0x7A, 0xC3);
        public static readonly Color Disabled = Color.FromRgb(0xBD, 0xBD, 0xBD);
        public static readonly Color Success = Color.FromRgb(0x3C, 0xA5, 0x4A);
        public static readonly Color Error = Color.FromRgb(0xE4, 0x23, 0x28);
    }

    /// <summary>
    /// The background of a step: white while it can be used, grey once it is done or out of use.
    /// </summary>
    public static class BackgroundTheme
    {
        public static readonly Color Enabled = Color.FromRgb(0xFF, 0xFF, 0xFF);
        public static readonly Color Disabled = Color.FromRgb(0xF2, 0xF2, 0xF2);
    }

    /// <summary>
    /// The colour of a step's button.
    /// </summary>
    public static class ButtonTheme
    {
        /// <summary>
        /// Holds the same value as IndicatorTheme.Enabled, but the two are separate fields, so
        /// changing one leaves the other as it is.
        /// </summary>
        public static readonly Color Enabled = Color.FromRgb(0x00, 0x7A, 0xC3);
        public static readonly Color Disabled = Color.FromRgb(0x9E, 0x9E, 0x9E);
    }
}
