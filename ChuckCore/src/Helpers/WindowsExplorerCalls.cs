using System;
using System.Runtime.InteropServices;
using AbLogger;

namespace ChuckCore.Helpers
{
    public static class WindowsExplorerCalls
    {
        private const int SHCNE_ASSOCCHANGED = 0x08000000;
        private const uint SHCNF_IDLIST = 0x0000;

        [DllImport("shell32.dll")]
        private static extern void SHChangeNotify(int eventId, uint flags, IntPtr item1, IntPtr item2);

        /// <summary>
        /// Tells the shell that file associations and contents changed, so Explorer drops what it
        /// cached. A failure is logged to the handler.
        /// </summary>
        public static void ClearWindowsExplorerCache(ErrorHandler errorHandler)
        {
            try
            {
                SHChangeNotify(SHCNE_ASSOCCHANGED, SHCNF_IDLIST, IntPtr.Zero, IntPtr.Zero);
            }
            catch (Exception ex)
            {
                errorHandler.LogException("Could not clear the Windows Explorer cache", ex);
            }
        }
    }
}
