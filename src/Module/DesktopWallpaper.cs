using System.Runtime.InteropServices;

namespace DorreTor.Module
{
    /// <summary>
    /// The desktop wallpaper of each monitor, through the shell's IDesktopWallpaper (Windows 8
    /// and later only).
    /// </summary>
    public static class DesktopWallpaper
    {
        /// <summary>
        /// 显示器数量
        /// </summary>
        public static uint MonitorCount
        {
            get
            {
                IDesktopWallpaper wallpaper = (IDesktopWallpaper)new DesktopWallpaperClass();
                try
                {
                    return wallpaper.GetMonitorDevicePathCount();
                }
                finally
                {
                    Marshal.ReleaseComObject(wallpaper);
                }
            }
        }

        /// <summary>
        /// Sets the picture of one monitor; index counts from 0, as in MonitorCount.
        /// </summary>
        public static void SetWallpaper(uint index, string file)
        {
            IDesktopWallpaper wallpaper = (IDesktopWallpaper)new DesktopWallpaperClass();
            try
            {
                wallpaper.SetWallpaper(wallpaper.GetMonitorDevicePathAt(index), file);
            }
            finally
            {
                Marshal.ReleaseComObject(wallpaper);
            }
        }

        /// <summary>
        /// The first methods of IDesktopWallpaper, in the order of its vtable.
        /// </summary>
        [ComImport, Guid("B92B56A9-8B55-4E14-9A89-0199BBB6F93B"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IDesktopWallpaper
        {
            void SetWallpaper([MarshalAs(UnmanagedType.LPWStr)] string monitorID, [MarshalAs(UnmanagedType.LPWStr)] string wallpaper);

            [return: MarshalAs(UnmanagedType.LPWStr)]
            string GetWallpaper([MarshalAs(UnmanagedType.LPWStr)] string monitorID);

            [return: MarshalAs(UnmanagedType.LPWStr)]
            string GetMonitorDevicePathAt(uint monitorIndex);

            uint GetMonitorDevicePathCount();
        }

        [ComImport, Guid("C2CF3110-460E-4FC1-B9D0-8A1C0C9CC4BD")]
        private class DesktopWallpaperClass
        {
        }
    }
}
