/*
 * Sequential interop structure whose two booleans marshal as 4-byte Win32 BOOL values; SizeOf
 * caches its marshalled size for filling dwSize before a native call.
 */
namespace DorreTor.Module.AutoDesk
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Temporary settings structure for SetDesktopItemOptions
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct COMPONENTSOPT
    {
        public int dwSize;
        [MarshalAs(UnmanagedType.Bool)]
        public bool fEnableComponents;
        [MarshalAs(UnmanagedType.Bool)]
        public bool fActiveDesktop;

        public static readonly int SizeOf = Marshal.SizeOf(typeof(COMPONENTSOPT));
    };
}
