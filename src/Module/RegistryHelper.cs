using System;
using Microsoft.Win32;

namespace DorreTor.Module
{
    /// <summary>
    /// Values under HKEY_CURRENT_USER\Software\DorreTor. Auto watches that key, so a change made
    /// here (for example by the settings page) reaches the tray window at once.
    /// </summary>
    public static class RegistryHelper
    {
        private const string KeyPath = @"Software\DorreTor";

        /// <summary>
        /// The stored value converted to the type of def, or def when it is missing or can't be
        /// converted.
        /// </summary>
        public static object Get(string name, object def)
        {
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(KeyPath))
                {
                    var value = key == null ? null : key.GetValue(name);
                    if (value == null)
                    {
                        return def;
                    }
                    if (def != null && value.GetType() != def.GetType())
                    {
                        return Convert.ChangeType(value, def.GetType());
                    }
                    return value;
                }
            }
            catch { }
            return def;
        }

        /// <summary>
        /// A long is kept as a QWORD, an int as a DWORD, anything else as its text.
        /// </summary>
        public static void Set(string name, object value)
        {
            try
            {
                using (var key = Registry.CurrentUser.CreateSubKey(KeyPath))
                {
                    if (value is long)
                    {
                        key.SetValue(name, value, RegistryValueKind.QWord);
                    }
                    else if (value is int)
                    {
                        key.SetValue(name, value, RegistryValueKind.DWord);
                    }
                    else
                    {
                        key.SetValue(name, Convert.ToString(value));
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Minutes between automatic wallpaper changes.
        /// </summary>
        public static int Minute
        {
            get { return (int)Get("Minute", 60); }
            set { Set("Minute", value); }
        }

        /// <summary>
        /// Whether the wallpaper changes automatically.
        /// </summary>
        public static bool AutoChanged
        {
            get { return (bool)Get("AutoChanged", false); }
            set { Set("AutoChanged", value); }
        }

        public static bool ShowNotifyIcon
        {
            get { return (bool)Get("ShowNotifyIcon", true); }
        }

        /// <summary>
        /// DateTime ticks of the last automatic change.
        /// </summary>
        public static long LastAutoChangedTime
        {
            get { return (long)Get("LastAutoChangedTime", 0L); }
            set { Set("LastAutoChangedTime", value); }
        }

        public static bool IsShowWeather
        {
            get { return (bool)Get("IsShowWeather", false); }
            set { Set("IsShowWeather", value); }
        }

        public static bool IsShowCalendar
        {
            get { return (bool)Get("IsShowCalendar", false); }
            set { Set("IsShowCalendar", value); }
        }

        public static bool IsShowWeatherTopmost
        {
            get { return (bool)Get("IsShowWeatherTopmost", false); }
        }

        public static bool IsShowCalendarTopmost
        {
            get { return (bool)Get("IsShowCalendarTopmost", false); }
        }

        /// <summary>
        /// The weather area as "id|id|id" (province, city, district); empty, never null, until one
        /// is chosen.
        /// </summary>
        public static string WeatherArea
        {
            get { return (string)Get("WeatherArea", string.Empty); }
            set { Set("WeatherArea", value ?? string.Empty); }
        }

        /// <summary>
        /// Whether the background service stays running when the program exits.
        /// </summary>
        public static bool AutoService
        {
            get { return (bool)Get("AutoService", false); }
        }
    }
}
