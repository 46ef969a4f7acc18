using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using ChuckCore.Model.Patterns;

namespace ChuckCore.Perform
{
    internal static partial class FileContentInterpreter
    {
        /// <summary>
        /// The shell's UrlHistory class, which holds the Windows URL history.
        /// </summary>
        private static readonly Guid UrlHistoryClassId = new Guid("3C374A40-BAE4-11CF-BF7D-00AA006946EE");

        private static int CountUrlHistoryFindings(CFileContentPattern pattern)
        {
            IUrlHistoryStg history = OpenUrlHistory();
            try
            {
                return UrlHistoryFindings(pattern, history).Count;
            }
            finally
            {
                Marshal.ReleaseComObject(history);
            }
        }

        /// <summary>
        /// DELETE deletes each URL that matches.
        /// </summary>
        private static int ChangeUrlHistoryFindings(CFileContentPattern pattern)
        {
            RequireDelete(pattern);
            IUrlHistoryStg history = OpenUrlHistory();
            try
            {
                List<string> findings = UrlHistoryFindings(pattern, history);
                foreach (string url in findings)
                {
                    history.DeleteUrl(url, 0);
                }
                return findings.Count;
            }
            finally
            {
                Marshal.ReleaseComObject(history);
            }
        }

        [DllImport("ole32.dll", PreserveSig = false)]
        [return: MarshalAs(UnmanagedType.Interface)]
        private static extern IUrlHistoryStg CoCreateInstance([In] ref Guid clsid, IntPtr outer, int context, [In] ref Guid iid);

        /// <summary>
        /// Creates the class in this process; throws where it (or COM) does not exist. Created
        /// through ole32 itself, as Mono aborts on Activator.CreateInstance of a COM class.
        /// </summary>
        private static IUrlHistoryStg OpenUrlHistory()
        {
            Guid classId = UrlHistoryClassId;
            Guid interfaceId = typeof(IUrlHistoryStg).GUID;
            return CoCreateInstance(ref classId, IntPtr.Zero, 1, ref interfaceId);
        }

        /// <summary>
        /// The URLs in the history that the regex matches.
        /// </summary>
        private static List<string> UrlHistoryFindings(CFileContentPattern pattern, IUrlHistoryStg history)
        {
            Regex regex = new Regex(pattern.ContentRegex);
            List<string> findings = new List<string>();
            IEnumSTATURL entries = history.EnumUrls();
            try
            {
                STATURL entry = new STATURL { cbSize = Marshal.SizeOf(typeof(STATURL)) };
                int fetched;
                while (entries.Next(1, ref entry, out fetched) == 0 && fetched == 1)
                {
                    if (regex.IsMatch(entry.pwcsUrl))
                    {
                        findings.Add(entry.pwcsUrl);
                    }
                    // Fresh strings each time: the call fills them in and the marshaler frees them.
                    entry = new STATURL { cbSize = entry.cbSize };
                }
            }
            finally
            {
                Marshal.ReleaseComObject(entries);
            }
            return findings;
        }

        /// <summary>
        /// The shell's IUrlHistoryStg; the slots not called keep the vtable order.
        /// </summary>
        [ComImport]
        [Guid("3C374A41-BAE4-11CF-BF7D-00AA006946EE")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IUrlHistoryStg
        {
            void AddUrl();
            void DeleteUrl([MarshalAs(UnmanagedType.LPWStr)] string url, int flags);
            void QueryUrl();
            void BindToObject();
            IEnumSTATURL EnumUrls();
        }

        [ComImport]
        [Guid("3C374A42-BAE4-11CF-BF7D-00AA006946EE")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IEnumSTATURL
        {
            [PreserveSig]
            int Next(int count, ref STATURL entry, out int fetched);
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct STATURL
        {
            public int cbSize;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pwcsUrl;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pwcsTitle;
            public System.Runtime.InteropServices.ComTypes.FILETIME ftLastVisited;
            public System.Runtime.InteropServices.ComTypes.FILETIME ftLastUpdated;
            public System.Runtime.InteropServices.ComTypes.FILETIME ftExpires;
            public int dwFlags;
        }
    }
}
