using AbDriveScan;
using AbDriveScan.EventArgs;
using AbLogger;
using ChuckCore.Helpers;
using ChuckCore.Model;
using ChuckCore.Perform;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace ChuckCore.Actions
{
    /// <summary>
    /// Wrapper class for the file scan / indexing tools.
    /// </summary>
    internal sealed class FileScanner : IDisposable
    {
        /// <summary>
        /// Invoked on indexer event
        /// </summary>
        private Action<CreatingDatabaseEventArgs> numberOfFilesScannedDelegate;

        /// <summary>
        /// Invoked when scanning process is complete
        /// </summary>
        private EventHandler finishedCreatingDatabaseHandler;

        /// <summary>
        /// Invoked prior to starting the scanning process
        /// </summary>
        private EventHandler prepareToScanHandler;

        /// <summary>
        /// Instance reference for directory scanning
        /// </summary>
        private readonly DriveScanner driveScanner;

        /// <summary>
        /// If set to `true`, the scanning process has been aborted.
        /// </summary>
        private bool isAborted;

        /// <summary>
        /// Lock object for connecting to the existing index database
        /// </summary>
        private readonly object queryLockObj = new object();

        /// <summary>
        /// Stores globally common paths that should not be used in operations
        /// </summary>
        private static string[] systemArtifacts = InitializeDefaultSystemArtifacts();

        /// <summary>
        /// Stores query durations
        /// </summary>
        private static readonly Queue<double> durations = new Queue<double>();

        /// <summary>
        /// Path to the Windows directory on the system drive
        /// </summary>
        private string windowsPath = Environment.GetFolderPath(Environment.SpecialFolder.Windows);

        /// <summary>
        /// Initializes the directory scanner.
        /// </summary>
        internal FileScanner(ErrorHandler errorHandler, bool indexFileContents = false, bool indexDatabase = true)
        {
            isAborted = false;

            if (indexDatabase)
            {
                driveScanner = new DriveScanner(errorHandler, GlobalVariables.GetChuckDocumentsDirectory(), indexFileContents);
                // The handler field is read once into a local, so a handler removed on another
                // thread cannot cause a null call between the check and the call.
                driveScanner.NumberOfFilesScannedChanged += (CreatingDatabaseEventArgs e) => { var handler = numberOfFilesScannedDelegate; if (handler != null) handler(e); };
            }
        }

        /// <summary>
        /// Registers an action for execution when the index has more files identified
        /// during the scanning process.
        /// </summary>
        /// <param name="e">Action to invoke</param>
        public void AddFileIndexUpdatedHandler(Action<CreatingDatabaseEventArgs> e) { var oldHandler = numberOfFilesScannedDelegate; Action<CreatingDatabaseEventArgs> newHandler; do { newHandler = oldHandler; var combinedHandler = (Action<CreatingDatabaseEventArgs>)Delegate.Combine(newHandler, e); oldHandler = System.Threading.Interlocked.CompareExchange(ref numberOfFilesScannedDelegate, combinedHandler, newHandler); } while (!ReferenceEquals(oldHandler, newHandler)); }
        public void RemoveFileIndexUpdatedHandler(Action<CreatingDatabaseEventArgs> e) { var oldHandler = numberOfFilesScannedDelegate; Action<CreatingDatabaseEventArgs> newHandler; do { newHandler = oldHandler; var filteredHandler = (Action<CreatingDatabaseEventArgs>)Delegate.Remove(newHandler, e); oldHandler = System.Threading.Interlocked.CompareExchange(ref numberOfFilesScannedDelegate, filteredHandler, newHandler); } while (!ReferenceEquals(oldHandler, newHandler)); }
        /// <summary>
        /// Registers an event handler to invoke when the process that scans for
        /// identifying directory paths on the host has been completed.
        /// </summary>
        /// <param name="e">Delegate event handler</param>
        public void AddIndexingFinishedHandler(EventHandler e) { var oldHandler = finishedCreatingDatabaseHandler; EventHandler newHandler; do { newHandler = oldHandler; var combinedHandler = (EventHandler)Delegate.Combine(newHandler, e); oldHandler = System.Threading.Interlocked.CompareExchange(ref finishedCreatingDatabaseHandler, combinedHandler, newHandler); } while (!ReferenceEquals(oldHandler, newHandler)); }
        public void RemoveIndexingFinishedHandler(EventHandler e) { var oldHandler = finishedCreatingDatabaseHandler; EventHandler newHandler; do { newHandler = oldHandler; var filteredHandler = (EventHandler)Delegate.Remove(newHandler, e); oldHandler = System.Threading.Interlocked.CompareExchange(ref finishedCreatingDatabaseHandler, filteredHandler, newHandler); } while (!ReferenceEquals(oldHandler, newHandler)); }
        /// <summary>
        /// Registers an event handler to invoke when the process that scans for
        /// identifying directory paths on the host is ready to begin.
        /// </summary>
        /// <param name="e">Delegate event handler</param>
        public void AddPrepareToScanHandler(EventHandler e) { var oldHandler = prepareToScanHandler; EventHandler newHandler; do { newHandler = oldHandler; var combinedHandler = (EventHandler)Delegate.Combine(newHandler, e); oldHandler = System.Threading.Interlocked.CompareExchange(ref prepareToScanHandler, combinedHandler, newHandler); } while (!ReferenceEquals(oldHandler, newHandler)); }
        public void RemovePrepareToScanHandler(EventHandler e) { var oldHandler = prepareToScanHandler; EventHandler newHandler; do { newHandler = oldHandler; var filteredHandler = (EventHandler)Delegate.Remove(newHandler, e); oldHandler = System.Threading.Interlocked.CompareExchange(ref prepareToScanHandler, filteredHandler, newHandler); } while (!ReferenceEquals(oldHandler, newHandler)); }

        private void RaiseIndexingFinishedEvent(EventArgs e)
        {
            EventHandler handler = finishedCreatingDatabaseHandler;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void RaisePrepareToScanEvent(EventArgs e)
        {
            EventHandler handler = prepareToScanHandler;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Performs initialization checks on common system paths.
        /// </summary>
        /// <returns>Collection of common system paths.</returns>
        private static string[] InitializeDefaultSystemArtifacts()
        {
            List<string> artifacts = new List<string>();
            // Generic entries
            artifacts.Add(Settings.Resources.xamlpage);
            artifacts.Add(Settings.Resources.webp);
            artifacts.Add(Settings.Resources.bitMap);
            artifacts.Add(Settings.Resources.jayParse);
            artifacts.Add(Settings.Resources.genericArtifact);
            // System entries
            artifacts.AddRange(GetArtifactsForOS());
            return artifacts.ToArray();
        }

        /// <summary>
        /// Identifies common paths that create false flags
        /// </summary>
        /// <returns>
        /// Collection of common paths (ex: Windows System directory)
        /// </returns>
        private static IEnumerable<string> GetArtifactsForOS()
        {
            List<string> standards = FilePathHelper.ReplacePathPlaceholders(Settings.Resources.standardsL, PathPartOptions.Everything);
            standards.AddRange(FilePathHelper.ReplacePathPlaceholders(Settings.Resources.standards, PathPartOptions.Everything));
            standards.AddRange(FilePathHelper.ReplacePathPlaceholders(Settings.Resources.dailyDownloads, PathPartOptions.Everything));
            // The paths are lower-cased so they can be compared with lower-cased search paths.
            return standards.Select(e => e.ToLowerInvariant()).ToList();
        }

        /// <summary>
        /// Builds the index for the distinct drives of the given disks.
        /// </summary>
        /// <param name="disks">Disks to index</param>
        public void CreateIndex(List<DiskState> disks)
        {
            // Subscribers are told before indexing starts, and the finished event is raised in the
            // finally block, so every prepare call is paired with a finish even when indexing
            // fails.
            RaisePrepareToScanEvent(null);
            try
            {
                if (driveScanner != null)
                {
                    string[] driveLetters = new string[disks.Count];
                    for (int i = 0; i < disks.Count; i++)
                    {
                        driveLetters[i] = disks[i].DriveLetter.ToString();
                    }

                    // Several disks can share one drive letter; each drive is indexed only once.
                    List<string> distinctDriveLetters = new List<string>();
                    foreach (string driveLetter in driveLetters)
                    {
                        if (!distinctDriveLetters.Contains(driveLetter))
                        {
                            distinctDriveLetters.Add(driveLetter);
                        }
                    }

                    driveScanner.CreateIndex(distinctDriveLetters.ToArray(), ActionPerformer.ErrorHandler);
                }
            }
            catch (Exception ex)
            {
                ActionPerformer.ErrorHandler.LogException(Settings.Resources.createIndexFailed, ex);
                // The exception is logged and then rethrown, so the caller still sees the failure.
                throw;
            }
            finally
            {
                RaiseIndexingFinishedEvent(null);
            }
        }

        /// <summary>
        /// Returns all directories stored in the index.
        /// </summary>
        public IEnumerable<string> GetIndexedDirectories()
        {
            // Without a driveScanner an empty list is returned and no database is used.
            ConnectToDatabase();
            List<Info> directories = driveScanner == null ? new List<Info>() : driveScanner.GetDirectories();
            return directories.Where(d => !string.IsNullOrEmpty(d.Path)).Select(d => d.Path).ToList();
        }

        /// <summary>
        /// Returns all indexed files below the given path on the given drive.
        /// </summary>
        public IEnumerable<string> GetIndexedFiles(char driveLetter, string path)
        {
            ConnectToDatabase();
            string searchPath = driveLetter + Settings.Resources.driveRootSeparator + path;
            List<string> files = driveScanner == null ? new List<string>() : driveScanner.GetFilesPaths(Settings.Resources.wildcardPattern, searchPath, false);
            return files;
        }

        /// <summary>
        /// Connects the scanner to the existing index database.
        /// </summary>
        private void ConnectToDatabase()
        {
            // Connections to the index database are made one at a time across threads.
            lock (queryLockObj)
            {
                if (driveScanner != null)
                {
                    driveScanner.ConnectToExistingDatabase();
                }
            }
        }

        /// <summary>
        /// Finds the directories matching the given path on the given drive.
        /// </summary>
        internal IEnumerable<string> FindDirectories(char driveLetter, string path)
        {
            ConnectToDatabase();
            // Lower-cased so the comparisons below and the index lookups do not depend on case.
            path = path.ToLowerInvariant();
            // A path counts as rooted only when it is longer than three characters and has a colon
            // second, so a bare drive root such as "c:\" is treated as relative.
            bool isRooted = path.Length > 3 && path[1] == ':';
            // The path is lower-cased before this comparison, so driveLetter must be lower case as
            // well to match.
            if (isRooted && path[0] != driveLetter)
            {
                return new List<string>();
            }

            string searchPath = isRooted ? path : driveLetter + (path.StartsWith(Settings.Resources.directorySeparator) ? Settings.Resources.driveRootSeparator : Settings.Resources.driveSeparator) + path;
            searchPath = NormalizeSeparators(searchPath);

            // Without a wildcard the path names one directory, which is checked directly on disk.
            if (!searchPath.Contains(Settings.Resources.wildcardPattern))
            {
                DirectoryInfo directory = new DirectoryInfo(searchPath);
                if (!directory.Exists)
                {
                    return new List<string>();
                }
                return new List<string> { directory.FullName };
            }

            // Returns early when the fixed part before the first wildcard does not exist, which
            // avoids a search under a missing parent.
            if (!DirectoryPartExists(searchPath))
            {
                return new List<string>();
            }

            try
            {
                List<Info> directories = driveScanner == null ? FindDirectoriesOnDisk(searchPath) : driveScanner.GetDirectories(searchPath);
                return directories.Select(d => d.Path).ToList();
            }
            catch (PathTooLongException)
            {
                if (driveScanner == null)
                {
                    return new List<string>();
                }
                return FindDirectoriesOnDisk(searchPath).Select(d => d.Path).ToList();
            }
        }

        /// <summary>
        /// Searches the disk for directories matching the given pattern.
        /// </summary>
        private List<Info> FindDirectoriesOnDisk(string pattern)
        {
            // Fixed 10 second budget, because this search runs only when there is no index to fall
            // back on.
            FileFinder finder = new FileFinder(10000L);
            IEnumerable<FileInfo> files = finder.FindFiles(pattern, Settings.Resources.wildcardPattern);
            IEnumerable<string> directoryNames = files.Select(f => f.DirectoryName);

            List<Info> directories = new List<Info>();
            foreach (string directoryName in directoryNames)
            {
                try
                {
                    string parentName = new FileInfo(directoryName).DirectoryName;
                    // A directory is skipped when it or its parent is already in the list, so
                    // neither its other files nor nested matches under a directory that was
                    // already found report it twice.
                    if (!directories.Any(d => d.Path.Equals(parentName) || d.Path.Equals(directoryName)))
                    {
                        directories.Add(new Info { EntryType = EntryType.Directory, Path = directoryName });
                    }
                }
                catch (Exception ex)
                {
                    ActionPerformer.ErrorHandler.LogInfo(Settings.Resources.directoryLookupFailed, ex);
                }
            }
            return directories;
        }

        /// <summary>
        /// Finds the files matching the given name in the given directory on the given drive.
        /// </summary>
        internal IEnumerable<string> FindFiles(char driveLetter, string directory, string fileName)
        {
            try
            {
                if (string.IsNullOrEmpty(directory))
                {
                    throw new ArgumentException(Settings.Resources.directoryArgumentMissing);
                }
                if (string.IsNullOrEmpty(fileName))
                {
                    throw new ArgumentException(Settings.Resources.fileNameArgumentMissing);
                }

                directory = directory.ToLowerInvariant();
                directory = directory.Replace(Settings.Resources.altDirectorySeparator, Settings.Resources.directorySeparator);
                directory = NormalizeSeparators(directory);

                string searchPath;
                // A rooted directory is accepted only on the requested drive; a rooted path on
                // another drive gives an empty result.
                if (directory.Length > 1 && directory[1] == ':' && directory.StartsWith(driveLetter.ToString()))
                {
                    searchPath = directory;
                }
                else if (directory.Length > 1 && directory[1] != ':' || directory.Length == 1)
                {
                    searchPath = driveLetter + Settings.Resources.driveRootSeparator + (directory.StartsWith(Settings.Resources.directorySeparator) ? directory : Settings.Resources.directorySeparator + directory);
                }
                else
                {
                    return new List<string>();
                }

                string lowerSearchPath = searchPath.ToLowerInvariant();
                // A search counts as broad when it ends in or holds a wide pattern, or when it
                // touches any common system location; broad searches skip the exact and
                // single-directory lookups below.
                bool isBroadSearch = searchPath.Contains(Settings.Resources.patternTerminator)
                    || searchPath.EndsWith(Settings.Resources.wildcardPattern)
                    || searchPath.EndsWith(Settings.Resources.broadSearchEnding)
                    || searchPath.EndsWith(Settings.Resources.broadSearchEndingAlt)
                    || systemArtifacts.Any(lowerSearchPath.Contains);
                bool hasIndex = driveScanner != null;

                // Exact name in an exact directory: a single existence check is enough.
                if (!isBroadSearch && hasIndex && !ContainsWildcard(searchPath) && !ContainsWildcard(fileName))
                {
                    // The trailing separator is removed before Path.Combine joins the directory
                    // and file name, except after a drive ("c:\"), where "c:" would be relative.
                    if (searchPath.EndsWith(Settings.Resources.directorySeparator) && !searchPath.EndsWith(Settings.Resources.driveSeparator))
                    {
                        searchPath = searchPath.Substring(0, searchPath.Length - 1);
                    }

                    string filePath = Path.Combine(searchPath, fileName);
                    List<string> result = new List<string>();
                    if (new FileInfo(filePath).Exists)
                    {
                        result.Add(filePath);
                    }
                    return result;
                }

                // Exact directory with a file name pattern: the directory's own files are matched
                // by regex, without a recursive search.
                if (!isBroadSearch && hasIndex && !ContainsWildcard(searchPath))
                {
                    DirectoryInfo directoryInfo = new DirectoryInfo(searchPath);
                    if (!directoryInfo.Exists)
                    {
                        return new List<string>();
                    }
                    return FindMatchingFiles(directoryInfo, fileName);
                }

                // Disk search timeout in milliseconds; it starts at 100 and then follows the
                // average of the recorded index query times, so a slow index allows a longer disk
                // search before falling back. For example, recorded times of 60, 80 and 100 give a
                // timeout of 80.
                double timeout = 100d;
                lock (durations)
                {
                    if (durations.Count > 0)
                    {
                        timeout = durations.Sum() / durations.Count;
                    }
                }

                // The index-free path is also taken when the search is broad, and for short paths
                // only when there is no index: with an index, a broad or very short path (five
                // characters or fewer, such as a drive root) goes straight to the index query
                // below.
                if ((!isBroadSearch || !hasIndex) && (searchPath.Length > 5 || !hasIndex))
                {
                    if (!hasIndex)
                    {
                        // Without an index there is nothing to fall back on, so the disk search
                        // gets a fixed 10 second budget.
                        timeout = 10000d;
                    }

                    FileFinder finder = new FileFinder((long)timeout);
                    IEnumerable<FileInfo> found = finder.FindFiles(searchPath, fileName);
                    // A search that ran out of time is only trusted when there is no index to fall
                    // back on; otherwise its partial results are dropped and the index is queried
                    // instead.
                    if (!finder.TimeoutReached || !hasIndex)
                    {
                        return found.Select(f => f.FullName).ToList();
                    }
                }

                ConnectToDatabase();
                DateTime start = DateTime.Now;
                // Reached only when driveScanner is not null, because every path without an index
                // returns in the disk search branch above.
                List<string> paths = DirectoryPartExists(searchPath) ? driveScanner.GetFilesPaths(fileName, searchPath, false) : new List<string>();
                TimeSpan elapsed = DateTime.Now - start;

                lock (durations)
                {
                    // Only index queries slower than 50 ms are recorded, so fast queries never
                    // pull the average down. The queue is trimmed only when it already holds more
                    // than ten entries, so it settles at eleven.
                    if (elapsed.TotalMilliseconds > 50d)
                    {
                        if (durations.Count > 10)
                        {
                            durations.Dequeue();
                        }
                        durations.Enqueue(elapsed.TotalMilliseconds);
                    }
                }
                return paths;
            }
            catch (Exception ex)
            {
                ActionPerformer.ErrorHandler.LogException(Settings.Resources.findFilesFailed, ex);
                throw;
            }
        }

        /// <summary>
        /// Checks whether the directory part before the first wildcard exists.
        /// </summary>
        private bool DirectoryPartExists(string path)
        {
            // A lone wildcard matches everything, so there is no directory to check.
            if (path.Equals(Settings.Resources.wildcardPattern))
            {
                return true;
            }

            // Both wildcard kinds are turned into '*', so the split below cuts at whichever comes
            // first.
            path = path.Replace(Settings.Resources.singleCharWildcard, Settings.Resources.wildcardPattern);
            string[] parts = path.Split('*');
            if (parts.Length == 0)
            {
                return true;
            }

            string firstPart = parts[0].Replace(Settings.Resources.altDirectorySeparator, Settings.Resources.directorySeparator);
            // With no separator before the first wildcard there is no directory part to check, and
            // the result is true.
            if (firstPart.IndexOf('\\') < 0)
            {
                return true;
            }

            // Keeps everything up to and including the last separator before the wildcard, so
            // "c:\data\lo*" checks "c:\data\".
            string directoryPart = firstPart.Substring(0, firstPart.LastIndexOf('\\') + 1);
            return Directory.Exists(directoryPart);
        }

        /// <summary>
        /// Collapses repeated directory separators.
        /// </summary>
        private string NormalizeSeparators(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }
            if (!path.Contains(Settings.Resources.repeatedSeparator))
            {
                return path;
            }
            return Regex.Replace(path, Settings.Resources.repeatedSeparatorPattern, Settings.Resources.directorySeparator);
        }

        /// <summary>
        /// Returns the files in the directory whose names match the given pattern.
        /// </summary>
        private IEnumerable<string> FindMatchingFiles(DirectoryInfo directory, string pattern)
        {
            // The pattern is escaped and its wildcards are turned into regex; matching ignores
            // case, so it agrees with the lower-cased paths used elsewhere.
            Regex regex = new Regex(Settings.Resources.patternPrefix
                + pattern.Replace(Settings.Resources.directorySeparator, Settings.Resources.escapedDirectorySeparator)
                    .Replace(Settings.Resources.dot, Settings.Resources.escapedDot)
                    .Replace(Settings.Resources.wildcardPattern, Settings.Resources.wildcardRegex)
                    .Replace(Settings.Resources.singleCharWildcard, Settings.Resources.singleCharRegex)
                + Settings.Resources.patternTerminator, RegexOptions.IgnoreCase);
            return directory.GetFiles().Where(f => regex.IsMatch(f.Name)).Select(f => f.FullName).ToList();
        }

        /// <summary>
        /// Checks whether the value holds a wildcard.
        /// </summary>
        private bool ContainsWildcard(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }
            // The pattern terminator counts as a wildcard, so a path that already holds it never
            // takes the exact lookup route.
            return value.Contains(Settings.Resources.wildcardPattern) || value.Contains(Settings.Resources.singleCharWildcard) || value.Contains(Settings.Resources.patternTerminator);
        }

        /// <summary>
        /// Discards the results of the scanner.
        /// </summary>
        public void DiscardResults()
        {
            if (driveScanner != null)
            {
                driveScanner.DiscardResults();
            }
        }

        /// <summary>
        /// Aborts the scanning process.
        /// </summary>
        public void Abort()
        {
            isAborted = true;
            if (driveScanner != null)
            {
                driveScanner.Abort();
            }
        }

        public void Dispose()
        {
        }
    }
}
