// Stand-in for the AbDriveScan library's DriveScanner: indexes the directories and files of the
// drives it is given, keeps the index as a text file in its database directory, and answers
// wildcard queries from it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AbDriveScan.EventArgs;
using AbLogger;

namespace AbDriveScan
{
    public class DriveScanner
    {
        private const string IndexFileName = "driveindex.txt";
        private readonly string _databaseDirectory;
        private List<Info> _index;
        private volatile bool _aborted;

        public DriveScanner(ErrorHandler errorHandler, string databaseDirectory, bool indexFileContents)
        {
            _databaseDirectory = databaseDirectory;
        }

        public event Action<CreatingDatabaseEventArgs> NumberOfFilesScannedChanged;

        private string IndexFile
        {
            get { return Path.Combine(_databaseDirectory, IndexFileName); }
        }

        /// <summary>
        /// Walks every drive ("c" stands for the root "c:\") and writes what it holds to the index.
        /// </summary>
        public void CreateIndex(string[] driveLetters, ErrorHandler errorHandler)
        {
            _aborted = false;
            List<Info> index = new List<Info>();
            foreach (string driveLetter in driveLetters)
            {
                string root = driveLetter + ":" + Path.DirectorySeparatorChar;
                if (!Directory.Exists(root))
                {
                    errorHandler.LogErrorMessage("DriveScanner: drive " + root + " does not exist");
                    continue;
                }
                Walk(root, driveLetter, index, errorHandler);
            }
            lock (this)
            {
                _index = index;
                Directory.CreateDirectory(_databaseDirectory);
                File.WriteAllLines(IndexFile, index.Select(e => (e.EntryType == EntryType.Directory ? "D|" : "F|") + e.Path));
            }
        }

        private void Walk(string root, string drive, List<Info> index, ErrorHandler errorHandler)
        {
            Stack<string> pending = new Stack<string>();
            pending.Push(root);
            long files = 0;
            while (pending.Count > 0 && !_aborted)
            {
                string directory = pending.Pop();
                index.Add(new Info { EntryType = EntryType.Directory, Path = directory });
                try
                {
                    foreach (string file in Directory.GetFiles(directory))
                    {
                        index.Add(new Info { EntryType = EntryType.File, Path = file });
                        files++;
                    }
                    foreach (string child in Directory.GetDirectories(directory))
                    {
                        pending.Push(child);
                    }
                }
                catch (Exception ex)
                {
                    errorHandler.LogInfo("DriveScanner: cannot read " + directory, ex);
                }
                Action<CreatingDatabaseEventArgs> handler = NumberOfFilesScannedChanged;
                if (handler != null)
                {
                    handler(new CreatingDatabaseEventArgs(drive, files));
                }
            }
        }

        /// <summary>Loads the index kept in the database directory when none is in memory.</summary>
        public void ConnectToExistingDatabase()
        {
            lock (this)
            {
                if (_index != null || !File.Exists(IndexFile))
                {
                    return;
                }
                _index = File.ReadAllLines(IndexFile)
                    .Where(l => l.Length > 2)
                    .Select(l => new Info { EntryType = l[0] == 'D' ? EntryType.Directory : EntryType.File, Path = l.Substring(2) })
                    .ToList();
            }
        }

        public List<Info> GetDirectories()
        {
            return Entries().Where(e => e.EntryType == EntryType.Directory).ToList();
        }

        public List<Info> GetDirectories(string wildcardPath)
        {
            System.Text.RegularExpressions.Regex regex = WildcardPath.ToRegex(wildcardPath);
            return Entries().Where(e => e.EntryType == EntryType.Directory && regex.IsMatch(e.Path.TrimEnd(WildcardPath.Separators))).ToList();
        }

        /// <summary>
        /// The files whose names match fileNamePattern in the directories that searchPath names;
        /// with includeSubdirectories also in the directories below them.
        /// </summary>
        public List<string> GetFilesPaths(string fileNamePattern, string searchPath, bool includeSubdirectories)
        {
            System.Text.RegularExpressions.Regex directoryRegex = WildcardPath.ToRegex(searchPath);
            System.Text.RegularExpressions.Regex nameRegex = WildcardPath.ToRegex(fileNamePattern);
            List<string> paths = new List<string>();
            foreach (Info entry in Entries().Where(e => e.EntryType == EntryType.File))
            {
                string directory = Path.GetDirectoryName(entry.Path);
                bool inDirectory = directoryRegex.IsMatch(directory)
                    || (includeSubdirectories && Ancestors(directory).Any(directoryRegex.IsMatch));
                if (inDirectory && nameRegex.IsMatch(Path.GetFileName(entry.Path)))
                {
                    paths.Add(entry.Path);
                }
            }
            return paths;
        }

        private static IEnumerable<string> Ancestors(string directory)
        {
            for (string parent = Path.GetDirectoryName(directory); !string.IsNullOrEmpty(parent); parent = Path.GetDirectoryName(parent))
            {
                yield return parent;
            }
        }

        private List<Info> Entries()
        {
            lock (this)
            {
                return _index == null ? new List<Info>() : new List<Info>(_index);
            }
        }

        /// <summary>Drops the index held in memory; the file in the database directory stays.</summary>
        public void DiscardResults()
        {
            lock (this)
            {
                _index = null;
            }
        }

        public void Abort()
        {
            _aborted = true;
        }
    }
}
