using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ChuckCore.Actions;
using ChuckCore.Model;
using ChuckCore.Model.Patterns;

namespace ChuckCore.Perform.StateFactories.Factories
{
    /// <summary>
    /// Finds the files of a file pattern in the directories of its parent directory patterns, one
    /// FileState per file found.
    /// </summary>
    internal sealed class FileStateFactory : StateFactory<CFilePattern, FileState>
    {
        private readonly List<DiskState> _diskStates;
        private readonly List<string> _searchExceptions;
        private readonly FileScanner _fileScanner;
        private readonly List<CFileContentPattern> _fileContentPatterns;
        private readonly List<DirectoryState> _directoryStates = new List<DirectoryState>();

        public FileStateFactory(CFilePattern filePattern, List<DiskState> diskStates, List<string> searchExceptions, FileScanner fileScanner, List<CFileContentPattern> fileContentPatterns)
            : base(filePattern)
        {
            _diskStates = diskStates;
            // The second ActionPerformer constructor gives no search exceptions.
            _searchExceptions = searchExceptions ?? new List<string>();
            _fileScanner = fileScanner;
            _fileContentPatterns = fileContentPatterns;
        }

        /// <summary>
        /// The directories of the parent directory patterns that were searched.
        /// </summary>
        public List<DirectoryState> DirectoryStates
        {
            get { return _directoryStates; }
        }

        internal override void BuildAllStates()
        {
            InvokeScanStarted();
            // A file with content patterns is only changed, never deleted.
            bool deletePrevented = GetPattern.DeletePrevented || _fileContentPatterns.Any(e => e.ParentFilePattern == GetPattern);
            foreach (CDirectoryPattern directoryPattern in GetPattern.ParentDirectories)
            {
                DirectoryStateFactory directoryFactory = new DirectoryStateFactory(directoryPattern, _diskStates, false, _fileScanner);
                directoryFactory.Execute();
                foreach (DirectoryState directoryState in directoryFactory.States)
                {
                    _directoryStates.Add(directoryState);
                    Uri uri;
                    if (DirectoryStateFactory.IsUri(directoryState.Path, out uri))
                    {
                        AddState(new FileState(uri, directoryState.Disk, directoryState, GetPattern, deletePrevented), true);
                        continue;
                    }
                    foreach (string fileRegex in GetPattern.FileRegexes)
                    {
                        foreach (string path in _fileScanner.FindFiles(directoryState.Disk.DriveLetter, directoryState.Path, fileRegex))
                        {
                            AddFile(path, directoryState, deletePrevented);
                        }
                    }
                }
            }
            InvokeScanFinished();
        }

        /// <summary>
        /// Keeps the file unless its path holds a search exception or it is younger than the
        /// pattern's minimum age.
        /// </summary>
        private void AddFile(string path, DirectoryState directoryState, bool deletePrevented)
        {
            string lowerPath = path.ToLowerInvariant();
            if (_searchExceptions.Any(e => lowerPath.Contains(e.ToLowerInvariant())))
            {
                return;
            }
            FileInfo file = new FileInfo(path);
            if (GetPattern.MinAgeInTicks > 0 && DateTime.Now.Ticks - file.LastWriteTime.Ticks < GetPattern.MinAgeInTicks)
            {
                return;
            }
            AddState(new FileState(file, directoryState.Disk, directoryState, GetPattern, deletePrevented), true);
        }
    }
}
