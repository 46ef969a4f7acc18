// Stand-in for the AbDriveScan library's FileFinder: walks the directories that a wildcard path
// names and returns the files in them whose names match, until its time budget runs out.
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace AbDriveScan
{
    public class FileFinder
    {
        private readonly long _timeoutMs;

        public FileFinder(long timeoutMs)
        {
            _timeoutMs = timeoutMs;
        }

        /// <summary>True when the last search stopped because its time budget ran out.</summary>
        public bool TimeoutReached { get; private set; }

        public IEnumerable<FileInfo> FindFiles(string wildcardPath, string fileNamePattern)
        {
            TimeoutReached = false;
            Stopwatch watch = Stopwatch.StartNew();
            List<FileInfo> found = new List<FileInfo>();
            System.Text.RegularExpressions.Regex nameRegex = WildcardPath.ToRegex(fileNamePattern);
            string[] parts = wildcardPath.Split(WildcardPath.Separators);
            // The part before the first separator is the root: "c:" on Windows, empty for "/tmp".
            List<string> directories = new List<string> { parts[0] + Path.DirectorySeparatorChar };
            for (int i = 1; i < parts.Length && directories.Count > 0; i++)
            {
                if (parts[i].Length == 0)
                {
                    continue;
                }
                List<string> next = new List<string>();
                System.Text.RegularExpressions.Regex partRegex = WildcardPath.ToRegex(parts[i]);
                foreach (string directory in directories)
                {
                    if (watch.ElapsedMilliseconds > _timeoutMs)
                    {
                        TimeoutReached = true;
                        return found;
                    }
                    try
                    {
                        foreach (string child in Directory.GetDirectories(directory))
                        {
                            if (partRegex.IsMatch(Path.GetFileName(child)))
                            {
                                next.Add(child);
                            }
                        }
                    }
                    catch (IOException)
                    {
                    }
                    catch (System.UnauthorizedAccessException)
                    {
                    }
                }
                directories = next;
            }
            foreach (string directory in directories)
            {
                if (watch.ElapsedMilliseconds > _timeoutMs)
                {
                    TimeoutReached = true;
                    break;
                }
                try
                {
                    foreach (string file in Directory.GetFiles(directory))
                    {
                        if (nameRegex.IsMatch(Path.GetFileName(file)))
                        {
                            found.Add(new FileInfo(file));
                        }
                    }
                }
                catch (IOException)
                {
                }
                catch (System.UnauthorizedAccessException)
                {
                }
            }
            return found;
        }
    }
}
