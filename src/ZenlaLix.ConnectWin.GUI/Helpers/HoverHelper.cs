using System.Windows;
using System.Windows.Input;

namespace ZenlaLix.ConnectWin.GUI.Helpers
{
    /// <summary>
    /// Shows that a clickable image is under the mouse.
    /// </summary>
    public static class HoverHelper
    {
        /// <summary>
        /// The cursor override applies to the whole program, so MouseLeave must follow to clear it.
        /// </summary>
        public static void MouseEnter(UIElement element)
        {
            element.Opacity = 0.7;
            Mouse.OverrideCursor = Cursors.Hand;
        }

        public static void MouseLeave(UIElement element)
        {
            element.Opacity = 1;
            Mouse.OverrideCursor = null;
        }
    }
}
