/*
 * Empties the WinINet URL cache by calling wininet through P/Invoke. ClearCache first walks the
 * cache groups, deleting each with a flag that also flushes its entries. It then walks the
 * remaining cache entries and deletes each one by its source URL. Entry data lands in an unmanaged
 * buffer whose size comes from a first probe call, and the buffer is grown when the API reports a
 * larger entry. The class is marked Obsolete, so the compiler warns at each use.
 */
using System;
using System.Runtime.InteropServices;

namespace DorreTor.Module
{
    [Obsolete]
    public class IECache
    {
        /// <summary>
        /// Returns a find handle and writes the first group id into lpGroupId. With SetLastError
        /// set, Marshal.GetLastWin32Error reads the error each call leaves behind, which ClearCache
        /// checks after these calls.
        /// </summary>
        [DllImport(@"wininet", 
   SetLastError = true,
   CharSet = CharSet.Auto,
   EntryPoint = "FindFirstUrlCacheGroup",
   CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr FindFirstUrlCacheGroup(
     int dwFlags,
     int dwFilter,
     IntPtr  lpSearchCondition,
     int dwSearchCondition,
     ref long  lpGroupId,
     IntPtr lpReserved);
        [DllImport(@"wininet", 
   SetLastError = true,
   CharSet = CharSet.Auto,
   EntryPoint = "FindNextUrlCacheGroup",
   CallingConvention = CallingConvention.StdCall)]
        public static extern bool  FindNextUrlCacheGroup(
     IntPtr hFind,
     ref long lpGroupId,
     IntPtr lpReserved);
        [DllImport(@"wininet", 
   SetLastError = true,
   CharSet = CharSet.Auto,
   EntryPoint = "DeleteUrlCacheGroup",
   CallingConvention = CallingConvention.StdCall)]
        public static extern bool  DeleteUrlCacheGroup(
     long  GroupId,
     int  dwFlags,
     IntPtr lpReserved);
        /// <summary>
        /// Binds to the ANSI entry point by name. The entry is written into the caller's buffer,
        /// and the size argument goes in as the buffer capacity and comes back as the size the
        /// entry needs.
        /// </summary>
        [DllImport(@"wininet", 
   SetLastError = true,
   CharSet = CharSet.Auto,
   EntryPoint = "FindFirstUrlCacheEntryA",
   CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr FindFirstUrlCacheEntry(
     [MarshalAs(UnmanagedType.LPTStr)] string  lpszUrlSearchPattern,
     IntPtr  lpFirstCacheEntryInfo,
     ref int  lpdwFirstCacheEntryInfoBufferSize);
        [DllImport(@"wininet", 
   SetLastError = true,
   CharSet = CharSet.Auto,
   EntryPoint = "FindNextUrlCacheEntryA",
   CallingConvention = CallingConvention.StdCall)]
        public static extern bool  FindNextUrlCacheEntry(
     IntPtr hFind,
     IntPtr lpNextCacheEntryInfo,
     ref int lpdwNextCacheEntryInfoBufferSize);
        [DllImport(@"wininet", 
   SetLastError = true,
   CharSet = CharSet.Auto,
   EntryPoint = "DeleteUrlCacheEntryA",
   CallingConvention = CallingConvention.StdCall)]
        public static extern bool  DeleteUrlCacheEntry(
     IntPtr  lpszUrlName);
        [DllImport(@"wininet", 
   SetLastError = true,
   CharSet = CharSet.Auto,
   EntryPoint = "FindCloseUrlCache",
   CallingConvention = CallingConvention.StdCall)]
        public static extern bool  FindCloseUrlCache(
     IntPtr hFind);
        /// <summary>
        /// Mirrors the head of an ANSI cache entry in 80 bytes at fixed offsets, each pointer field
        /// taking 4 bytes. dwReserved and dwExemptDelta share offset 76 as a union. The strings
        /// these pointers refer to lie in the same buffer after this head.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 80)]
        public struct INTERNET_CACHE_ENTRY_INFOA
        {
            [FieldOffset(0)]
            public uint dwStructSize;
            [FieldOffset(4)]
            public IntPtr lpszSourceUrlName;
            [FieldOffset(8)]
            public IntPtr lpszLocalFileName;
            [FieldOffset(12)]
            public uint CacheEntryType;
            [FieldOffset(16)]
            public uint dwUseCount;
            [FieldOffset(20)]
            public uint dwHitRate;
            [FieldOffset(24)]
            public uint dwSizeLow;
            [FieldOffset(28)]
            public uint dwSizeHigh;
            [FieldOffset(32)]
            public System.Runtime.InteropServices.ComTypes.FILETIME LastModifiedTime;
            [FieldOffset(40)]
            public System.Runtime.InteropServices.ComTypes.FILETIME ExpireTime;
            [FieldOffset(48)]
            public System.Runtime.InteropServices.ComTypes.FILETIME LastAccessTime;
            [FieldOffset(56)]
            public System.Runtime.InteropServices.ComTypes.FILETIME LastSyncTime;
            [FieldOffset(64)]
            public IntPtr lpHeaderInfo;
            [FieldOffset(68)]
            public uint dwHeaderInfoSize;
            [FieldOffset(72)]
            public IntPtr lpszFileExtension;
            [FieldOffset(76)]
            public uint dwReserved;
            [FieldOffset(76)]
            public uint dwExemptDelta;
        };

        /// <summary>
        /// 清空IE临时文件夹
        /// </summary>
        public static void ClearCache()
        {
            //   Indicates that all of the cache groups in the user's system should be enumerated 
            long lhGroupId = 0;
            int CACHEGROUP_SEARCH_ALL = 0x0;
            IntPtr hFind = IntPtr.Zero;
            //   Indicates to flush the cache entries that are associated with the cache group 
            int CACHEGROUP_FLAG_FLUSHURL_ONDELETE = 0x2;
            //   File not found. 
            int ERROR_FILE_NOT_FOUND = 0x2;

            int dwEntrySize = 0;
            hFind = FindFirstUrlCacheGroup(CACHEGROUP_SEARCH_ALL, 0x0, IntPtr.Zero, 0x0, ref lhGroupId, IntPtr.Zero);

            //   NO_MORE_ITEMS
            if (hFind != IntPtr.Zero && 0x0000103 == Marshal.GetLastWin32Error())
                return;

            bool hasNextGroup = true;
            do
            {
                // The error read here comes from the latest wininet call. Either the no-more-items
                // code or ERROR_FILE_NOT_FOUND ends the group walk before any delete.
                if (0x0000103 == Marshal.GetLastWin32Error()
                    || ERROR_FILE_NOT_FOUND == Marshal.GetLastWin32Error()) break;


                DeleteUrlCacheGroup(lhGroupId, CACHEGROUP_FLAG_FLUSHURL_ONDELETE, IntPtr.Zero);


                // Whatever the delete gives, the loop moves to the next group, and it ends when
                // there is no next group.
                hasNextGroup = FindNextUrlCacheGroup(hFind, ref lhGroupId, IntPtr.Zero);

            } while (hasNextGroup);
            // The group handle is closed before hFind is reused for the entry walk.
            FindCloseUrlCache(hFind);

            // start enumerate

            hFind = FindFirstUrlCacheEntry(null, IntPtr.Zero, ref dwEntrySize);
            // The first call passes no buffer and a size of 0, so it fetches no entry and only
            // writes the needed size into dwEntrySize.
            if (hFind != IntPtr.Zero && 0x0000103 == Marshal.GetLastWin32Error())
                return;


            INTERNET_CACHE_ENTRY_INFOA structcache;

            // The capacity is kept apart because every call overwrites dwEntrySize. For example, a
            // probe that reports 600 gives a 600-byte block and a saved size of 600.
            int dwSavedEntrySize = dwEntrySize;
            IntPtr hMem = Marshal.AllocHGlobal(dwEntrySize);
            hFind = FindFirstUrlCacheEntry(null, hMem, ref dwEntrySize);

            bool succeeded = false;
            while (true)
            {
                // Copies only the fixed head; lpszSourceUrlName still points into hMem, so the
                // buffer must hold this entry until it is deleted.
                structcache = (INTERNET_CACHE_ENTRY_INFOA)Marshal.PtrToStructure(hMem, typeof(INTERNET_CACHE_ENTRY_INFOA));
                if (0x0000103 == Marshal.GetLastWin32Error())
                    break;

                // Reset to the allocated capacity, because the API reads this value as the buffer
                // size on the next call.
                dwEntrySize = dwSavedEntrySize;
                // Deletes the entry by its source URL pointer; a false result leads to fetching
                // the next entry into the same buffer.
                succeeded = DeleteUrlCacheEntry(structcache.lpszSourceUrlName);
                if (!succeeded)
                    succeeded = FindNextUrlCacheEntry(hFind, hMem, ref dwEntrySize);

                if (!succeeded && 0x0000103 == Marshal.GetLastWin32Error()) break;
                if (!succeeded)
                {
                    // A failed fetch that reports a needed size above capacity grows the block and
                    // retries. For example, capacity 600 and a need of 900 reallocate hMem to 900
                    // and raise the saved size to 900.
                    if (dwEntrySize > dwSavedEntrySize)
                    {
                        dwSavedEntrySize = dwEntrySize;
                        hMem = Marshal.ReAllocHGlobal(hMem, (System.IntPtr)dwSavedEntrySize);
                        succeeded = FindNextUrlCacheEntry(hFind, hMem, ref dwEntrySize);
                    }
                }
            }
            FindCloseUrlCache(hFind);
            // Frees the block that hMem points to after any reallocation; the early return above
            // happens before anything is allocated.
            Marshal.FreeHGlobal(hMem);
        }

    }
}
