namespace DorreTor.Module.AutoDesk
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Temporary settings structure for GetWallpaperOptions and SetWallpaperOptions
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct WALLPAPEROPT
    {
        /// <summary>
        /// Computed once from the marshaled layout of this struct.
        /// </summary>
        public static readonly int SizeOf = Marshal.SizeOf(typeof(WALLPAPEROPT));
    }
}
