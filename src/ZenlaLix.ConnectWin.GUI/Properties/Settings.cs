using System.Configuration;

namespace ZenlaLix.ConnectWin.GUI.Properties
{
    /// <summary>
    /// The user's saved login and serial port, kept in the user's configuration file.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized returns a wrapper with locked access, since settings are also read from
        /// upload tasks.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// User-scoped values are stored per user by Save, and the defaults apply until then.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Username
        {
            get => (string)this["Username"];
            set => this["Username"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Password
        {
            get => (string)this["Password"];
            set => this["Password"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("COM1")]
        public string COMPort
        {
            get => (string)this["COMPort"];
            set => this["COMPort"] = value;
        }

        /// <summary>
        /// 0 keeps the device's own baud rate.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int BaudRate
        {
            // The settings page only saves values of 0 or more.
            get => (int)this["BaudRate"];
            set => this["BaudRate"] = value;
        }
    }
}
