namespace DorreTor.Module.AutoDesk
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Provides settings for "Desktop Components" (Title, position &amp; size)
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct COMPSTATEINFO
    {
        public int dwSize;
        public int iLeft;
        public int iTop;
        public int dwWidth;
        public int dwHeight;
        public CompItemState dwItemState;

        /// <summary>
        /// Computed once from the sequential layout; it changes if fields are added or reordered.
        /// </summary>
        public static readonly int SizeOf = Marshal.SizeOf(typeof(COMPSTATEINFO));
    };
}
