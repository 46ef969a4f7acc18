using System;
using System.Collections.Generic;
using System.Linq;
using ChuckCore.Actions;
using ChuckCore.Helpers;
using ChuckCore.Model;
using ChuckCore.Model.Patterns;

namespace ChuckCore.Perform.StateFactories.Factories
{
    /// <summary>
    /// Finds the directories of a directory pattern on the disks it names, one DirectoryState per
    /// directory found.
    /// </summary>
    internal sealed class DirectoryStateFactory : StateFactory<CDirectoryPattern, DirectoryState>
    {
        private readonly List<DiskState> _diskStates;
        private readonly bool _shouldScan;
        private readonly FileScanner _fileScanner;

        public DirectoryStateFactory(CDirectoryPattern directoryPattern, List<DiskState> diskStates, bool shouldScan, FileScanner fileScanner)
            : base(directoryPattern)
        {
            _diskStates = diskStates;
            _shouldScan = shouldScan;
            _fileScanner = fileScanner;
        }

        internal override void BuildAllStates()
        {
            InvokeScanStarted();
            List<DiskState> disks = _diskStates.Where(e => GetPattern.Disks.Contains(e.DiskPattern)).ToList();
            if (_shouldScan)
            {
                _fileScanner.CreateIndex(disks);
            }
            foreach (DiskState disk in disks)
            {
                foreach (string regex in GetPattern.DirectoryRegexes)
                {
                    Uri uri;
                    if (IsUri(regex, out uri))
                    {
                        AddState(new DirectoryState(disk, uri, GetPattern), true);
                        continue;
                    }
                    // A missing registry key or value in the regex gives no path: nothing to find.
                    string path = new DirectoryRegex(regex).GenerateFilePath();
                    if (string.IsNullOrEmpty(path))
                    {
                        continue;
                    }
                    foreach (string replacedPath in FilePathHelper.ReplacePathPlaceholders(path, PathPartOptions.Everything))
                    {
                        foreach (string directory in _fileScanner.FindDirectories(disk.DriveLetter, WithoutSeparatorBeforeDrive(replacedPath)))
                        {
                            // FindDirectories gives rooted paths such as "c:\data"; the state keeps
                            // "\data".
                            AddState(new DirectoryState(disk, directory.Substring(2), GetPattern), true);
                        }
                    }
                }
            }
            InvokeScanFinished();
        }

        /// <summary>
        /// True for an absolute URI that is not a file path, such as the URL history.
        /// </summary>
        internal static bool IsUri(string path, out Uri uri)
        {
            return Uri.TryCreate(path, UriKind.Absolute, out uri) && !uri.IsFile;
        }

        /// <summary>
        /// DirectoryRegex puts a separator before every file system path; when a placeholder made
        /// it a rooted path ("\c:\temp") the separator is dropped, so FindDirectories sees "c:\temp".
        /// </summary>
        private static string WithoutSeparatorBeforeDrive(string path)
        {
            return path.Length > 2 && path[0] == '\\' && path[2] == ':' ? path.Substring(1) : path;
        }
    }
}
