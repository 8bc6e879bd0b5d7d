using System;
using System.IO;
using System.Reflection;

namespace DorreTor.Module
{
    /// <summary>
    /// The program's folders. Each getter creates its folder when it is missing.
    /// </summary>
    public static class Folder
    {
        /// <summary>
        /// Settings, caches and logs: %AppData%\DorreTor.
        /// </summary>
        public static string SettingsFolder
        {
            get { return Create(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DorreTor")); }
        }

        /// <summary>
        /// Downloads in progress and scripts: %Temp%\DorreTor.
        /// </summary>
        public static string TempFolder
        {
            get { return Create(Path.Combine(Path.GetTempPath(), "DorreTor")); }
        }

        /// <summary>
        /// Where downloaded wallpapers are saved; chosen in Setup and kept in the registry.
        /// Defaults to My Pictures\爱壁纸.
        /// </summary>
        public static string ImageFolder
        {
            get
            {
                var folder = RegistryHelper.Get("ImageFolder", null) as string;
                if (string.IsNullOrEmpty(folder))
                {
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), "爱壁纸");
                }
                return Create(folder);
            }
            set
            {
                RegistryHelper.Set("ImageFolder", value);
            }
        }

        /// <summary>
        /// Pictures imported by the user, beside the downloaded ones.
        /// </summary>
        public static string ImageIncFolder
        {
            get { return Create(Path.Combine(ImageFolder, "导入")); }
        }

        /// <summary>
        /// The folder of the program itself.
        /// </summary>
        public static string CurrentFolder
        {
            get { return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); }
        }

        private static string Create(string folder)
        {
            try
            {
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
            }
            catch { }
            return folder;
        }
    }
}
