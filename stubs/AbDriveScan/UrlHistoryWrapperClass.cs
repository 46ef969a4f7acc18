// Stand-in for the AbDriveScan library's URL history wrapper: clears the Windows URL history
// through the shell's UrlHistory COM class. On any system but Windows it throws, and the caller
// logs the failure.
using System;
using System.Runtime.InteropServices;

namespace AbDriveScan
{
    public class UrlHistoryWrapperClass
    {
        private static readonly Guid UrlHistoryClassId = new Guid("3C374A40-BAE4-11CF-BF7D-00AA006946EE");

        public static void ClearEntrieList()
        {
            // Mono aborts, instead of throwing, when asked for a COM class it can't have.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                throw new PlatformNotSupportedException("The URL history exists only on Windows");
            }
            Type type = Type.GetTypeFromCLSID(UrlHistoryClassId, true);
            object history = Activator.CreateInstance(type);
            try
            {
                ((IUrlHistoryStg2)history).ClearHistory();
            }
            finally
            {
                Marshal.ReleaseComObject(history);
            }
        }

        /// <summary>The shell's IUrlHistoryStg2; the slots before ClearHistory keep the vtable order.</summary>
        [ComImport]
        [Guid("AFA0DC11-C313-11D0-831A-00C04FD5AE38")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IUrlHistoryStg2
        {
            void AddUrl();
            void DeleteUrl();
            void QueryUrl();
            void BindToObject();
            void EnumUrls();
            void AddUrlAndNotify();
            void ClearHistory();
        }
    }
}
