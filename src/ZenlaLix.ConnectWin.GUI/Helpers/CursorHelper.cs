/*
 * Static helpers that switch the whole program's cursor between the wait cursor and the normal one
 * by setting the mouse override on the UI thread.
 */
using System.Windows;
using System.Windows.Input;

namespace ZenlaLix.ConnectWin.GUI.Helpers
{
    /// <summary>
    /// Sets the program's cursor from any thread.
    /// </summary>
    public static class CursorHelper
    {
        public static void SetWait()
        {
            Set(Cursors.Wait);
        }

        public static void SetArrow()
        {
            Set(null);
        }

        private static void Set(Cursor cursor)
        {
            // Invoke runs the change on the application's dispatcher and blocks the calling thread
            // until it is done. A null cursor clears the override.
            Application.Current.Dispatcher.Invoke(() => Mouse.OverrideCursor = cursor);
        }
    }
}
