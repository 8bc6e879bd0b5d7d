/*
 * Downloads a wallpaper and makes it the lock screen picture. DownloadAndSetupLock either uses a
 * local picture at once or passes the item to Download; the completion handler unpacks the packed
 * state and calls the callback, which then runs SetLockScreen. SetLockScreen saves the picture as
 * a jpg in the settings folder and points the machine-wide LockScreenImage policy at that file,
 * reporting the outcome as a bool.
 */
using DorreTor.Api;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.IO;
using System.Net;

namespace DorreTor.Module
{
    public partial class Global
    {
        /// <summary>
        /// 下载完成：取出 Download 打包的 {action, file, item, args}，回调 action({succeeded, file, item}, args)
        /// </summary>
        void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            (sender as WebClient).Dispose();

            dynamic state = e.UserState;
            Action<dynamic, dynamic> action = state.action;
            string file = state.file;
            ApiItem item = state.item;

            // A cancelled download and one that ended with an error both report succeeded as
            // false; file and item go back unchanged so the callback can find the saved picture.
            action(new { succeeded = e.Error == null && !e.Cancelled, file = file, item = item }, state.args);
        }

        /// <summary>
        /// 下载并设置锁屏壁纸，done 得到是否成功
        /// </summary>
        public void DownloadAndSetupLock(ApiItem item, Action<bool> done)
        {
            if (string.IsNullOrEmpty(item.image.original))
            {
                // 本地壁纸直接使用
                done(SetLockScreen(item.image.small));
                return;
            }

            Download(item, (obj, args) =>
            {
                // The && skips SetLockScreen when the download failed, so done(false) leaves the
                // lock screen untouched.
                bool succeeded = obj.succeeded && SetLockScreen((string)obj.file);
                done(succeeded);
            });
        }

        /// <summary>
        /// 设置锁屏壁纸：图片存为 jpg 后写入系统个性化策略 LockScreenImage（需要管理员权限）
        /// </summary>
        public static bool SetLockScreen(string file)
        {
            try
            {
                // 每次换一个文件名，系统才会重新读取锁屏图片
                foreach (var old in Directory.GetFiles(Folder.SettingsFolder, "lockscreen*.jpg"))
                {
                    File.Delete(old);
                }
                // The current ticks give each call a name that differs from the files just
                // deleted.
                string lockfile = Path.Combine(Folder.SettingsFolder, string.Format("lockscreen{0}.jpg", DateTime.Now.Ticks));
                if (!Common.ConvertImageToJpeg(file, lockfile))
                {
                    return false;
                }

                // Writing under HKEY_LOCAL_MACHINE throws without write rights, and the catch
                // below turns that into false.
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Policies\Microsoft\Windows\Personalization"))
                {
                    key.SetValue("LockScreenImage", lockfile);
                }
                return true;
            }
            catch
            {
                // Any exception here, whether from deleting, converting or writing the registry,
                // comes back as false and is never thrown to the caller.
                return false;
            }
        }
    }
}
