using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ChuckCore.Model.Patterns;

namespace ChuckCore.Perform
{
    internal static partial class FileContentInterpreter
    {
        private static int CountEventLogFindings(CFileContentPattern pattern, string path)
        {
            using (EventLog log = OpenEventLog(path))
            {
                return EventLogFindings(pattern, log);
            }
        }

        /// <summary>
        /// Single entries can't be deleted: DELETE clears the whole log when an entry matches.
        /// </summary>
        private static int ChangeEventLogFindings(CFileContentPattern pattern, string path)
        {
            RequireDelete(pattern);
            using (EventLog log = OpenEventLog(path))
            {
                int findings = EventLogFindings(pattern, log);
                if (findings > 0)
                {
                    log.Clear();
                }
                return findings;
            }
        }

        /// <summary>
        /// The log the file holds: Windows names a log's file after the log (Application.evtx).
        /// </summary>
        private static EventLog OpenEventLog(string path)
        {
            return new EventLog(Path.GetFileNameWithoutExtension(path));
        }

        /// <summary>
        /// The number of entries whose message the regex matches.
        /// </summary>
        private static int EventLogFindings(CFileContentPattern pattern, EventLog log)
        {
            Regex regex = new Regex(pattern.ContentRegex);
            return log.Entries.Cast<EventLogEntry>().Count(entry => regex.IsMatch(entry.Message));
        }
    }
}
