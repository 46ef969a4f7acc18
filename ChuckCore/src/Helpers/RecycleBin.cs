/*
 * Wraps two shell32 calls that report the recycle bin's total size and item count and one that
 * empties it. Each query builds a fresh SHQUERYRBINFO, sets cbSize, and passes a null root path.
 * Nothing is cached, so every call asks the shell again.
 */
namespace ChuckCore.Helpers
{
    using System;
    using System.Runtime.InteropServices;

    public class RecycleBin
    {
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern Int32 SHQueryRecycleBin([MarshalAs(UnmanagedType.LPTStr)] string pszRootPath,
            ref SHQUERYRBINFO pSHQueryRBInfo);

        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
        public struct SHQUERYRBINFO
        {
            public Int32 cbSize;
            public UInt64 i64Size;
            public UInt64 i64NumItems;
        }

        public long GetSize()
        {
            var sHQueryRBInfo = new SHQUERYRBINFO();
            // cbSize must be set before the call, because the shell uses it to check the structure
            // layout. With Pack = 1 the size is 4 + 8 + 8 = 20 bytes.
            sHQueryRBInfo.cbSize = Marshal.SizeOf(sHQueryRBInfo.GetType());
            Int32 hr = SHQueryRecycleBin(null, ref sHQueryRBInfo);
            // The UInt64 is cast to long without a checked context.
            return (long)sHQueryRBInfo.i64Size;
        }

        public int GetCount()
        {
            var sHQueryRBInfo = new SHQUERYRBINFO();
            sHQueryRBInfo.cbSize = Marshal.SizeOf(sHQueryRBInfo.GetType());
            SHQueryRecycleBin(null, ref sHQueryRBInfo);
            // The UInt64 count is narrowed to int without a checked context, so only its low 32
            // bits survive.
            return (int)sHQueryRBInfo.i64NumItems;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern Int32 SHEmptyRecycleBin(IntPtr hwnd, string pszRootPath, UInt32 dwFlags);

        /// <summary>
        /// Empties the recycle bins of all drives without confirmation, progress window or sound.
        /// </summary>
        public void Empty()
        {
            // ThrowExceptionForHR turns a failing HRESULT into an exception and returns normally
            // on success. 0x7 combines the three suppression flags named in the summary.
            Marshal.ThrowExceptionForHR(SHEmptyRecycleBin(IntPtr.Zero, null, 0x7));
        }
    }
}
