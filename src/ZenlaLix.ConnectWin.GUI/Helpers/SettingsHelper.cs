using System;
using System.IO;

namespace ZenlaLix.ConnectWin.GUI.Helpers
{
    /// <summary>
    /// Each read builds the path again; nothing here creates the folder.
    /// </summary>
    public static class SettingsHelper
    {
        /// <summary>
        /// The folder of the files the program keeps for the user.
        /// </summary>
        public static string BaseSettingsPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZenlaLix", "PATGuard Cloud Connect");
    }
}
