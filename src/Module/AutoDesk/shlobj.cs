namespace DorreTor.Module.AutoDesk
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Provides Desktop specific settings (ActiveDesktop &amp; co)
    /// </summary>
    public class shlobj
    {
        #region Desktop

        public static readonly Guid CLSID_ActiveDesktop = new Guid("{75048700-EF1F-11D0-9888-006097DEACF9}");

        /// <summary>
        /// Get the active desktop object (to manipulate wallpaper and "Desktop Components")
        /// </summary>
        /// <returns>Active desktop</returns>
        public static IActiveDesktop GetActiveDesktop()
        {
            // Resolves the COM class from its CLSID. The cast below throws if the created object
            // does not support IActiveDesktop.
            Type desktopType = Type.GetTypeFromCLSID(CLSID_ActiveDesktop);
            return (IActiveDesktop)Activator.CreateInstance(desktopType);
        }
        #endregion
    }
}
