using System.Collections.Generic;
using System.ComponentModel;
using System.Management;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using ChuckCore.Model.Patterns;

namespace ChuckCore.Perform
{
    internal static partial class FileContentInterpreter
    {
        /// <summary>
        /// SRRemoveRestorePoint returns 0 on success and a Win32 error code otherwise.
        /// </summary>
        [DllImport("srclient.dll")]
        private static extern int SRRemoveRestorePoint(int dwRPNum);

        /// <summary>
        /// DELETE removes each restore point whose description matches.
        /// </summary>
        private static int ChangeRestorePointFindings(CFileContentPattern pattern)
        {
            RequireDelete(pattern);
            List<uint> findings = RestorePointFindings(pattern);
            // Points are removed in the order found. A failure throws, leaving the earlier points
            // removed and the later ones in place, and no count is returned.
            foreach (uint sequenceNumber in findings)
            {
                int error = SRRemoveRestorePoint((int)sequenceNumber);
                if (error != 0)
                {
                    throw new Win32Exception(error);
                }
            }
            return findings.Count;
        }

        /// <summary>
        /// The sequence numbers of System Restore's points whose description the regex matches.
        /// </summary>
        private static List<uint> RestorePointFindings(CFileContentPattern pattern)
        {
            Regex regex = new Regex(pattern.ContentRegex);
            List<uint> findings = new List<uint>();
            // The WMI class SystemRestore in root\default lists one object per restore point.
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\default", "SELECT * FROM SystemRestore"))
            using (ManagementObjectCollection points = searcher.Get())
            {
                foreach (ManagementBaseObject point in points)
                {
                    if (regex.IsMatch((string)point["Description"]))
                    {
                        findings.Add((uint)point["SequenceNumber"]);
                    }
                }
            }
            return findings;
        }
    }
}
