/*
 * Represents a directory found on a disk. The base constructor makes each instance a child of its
 * DiskState, and the first constructor also makes it a child of its parent DirectoryState.
 * Subdirectory and file children are held in two separate lists. The class counts itself as one
 * entry with size zero. Delete roots the stored path on the disk's drive letter and removes the
 * tree bottom-up. DeleteDirectory recurses into subdirectories that are not reparse points, and
 * removes a directory only when no files remain in it, running the final removal on a pool thread.
 * Failures are logged through Perform.ActionPerformer.ErrorHandler and swallowed, except when
 * deletion is prevented.
 */
namespace ChuckCore.Model
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;
    using ChuckCore.Model.Interfaces;
    using ChuckCore.Model.Patterns;
    using CuteIO;
    using Shredder;

    public class DirectoryState : DiskDataState, IHasChildStates<DirectoryState>, IHasChildStates<FileState>,
                                  ICountableEntriesState
    {
        /// <summary>
        /// Holds a path below the drive root, with or without a leading backslash. The Uri
        /// constructor stores uri.ToString() instead.
        /// </summary>
        private readonly string _path;
        private readonly CDirectoryPattern _directoryPattern;
        private readonly ICollection<DirectoryState> _childStates = new MList<DirectoryState>();
        private readonly ICollection<FileState> _childFileStates = new MList<FileState>();

        /// <summary>
        /// The base constructor has already registered this state with the disk before this body
        /// adds it to the parent's directory list. A null parent leaves the state outside any
        /// directory list.
        /// </summary>
        public DirectoryState(DiskState disk, string path, DirectoryState parentDirectory,
                              CDirectoryPattern directoryPattern) : base(disk, parentDirectory)
        {
            _path = path;
            if (parentDirectory != null)
            {
                ParentDirectory.AddChildState(this);
            }
            _directoryPattern = directoryPattern;
        }

        /// <summary>
        /// This constructor and the Uri one pass no parent, so ParentDirectory stays null.
        /// </summary>
        public DirectoryState(DiskState disk, string path, CDirectoryPattern directoryPattern) : base(disk)
        {
            _path = path;
            _directoryPattern = directoryPattern;
        }

        public DirectoryState(DiskState disk, Uri uri, CDirectoryPattern directoryPattern) : base(disk)
        {
            _path = uri.ToString();
            _directoryPattern = directoryPattern;
        }

        public long NumberOfCountableEntries
        {
            // A directory always counts as one entry, whatever it contains.
            get { return 1; }
        }

        public override long Size
        {
            // A directory reports no bytes of its own.
            get { return 0; }
        }

        public CDirectoryPattern DirectoryPattern
        {
            get { return _directoryPattern; }
        }

        public String Path
        {
            get { return _path; }
        }

        public String ImageName
        {
            get { return GetImageName(); }
        }

        /// <summary>
        /// Overloads the base AddChildState(AbstractState). A DirectoryState argument binds here,
        /// so subdirectories go into this list rather than the base list.
        /// </summary>
        public void AddChildState(DirectoryState state)
        {
            _childStates.Add(state);
        }

        public void RemoveChildState(DirectoryState state)
        {
            _childStates.Remove(state);
        }

        public void AddChildState(FileState state)
        {
            _childFileStates.Add(state);
        }

        public void RemoveChildState(FileState state)
        {
            _childFileStates.Remove(state);
        }

        public override CPattern Pattern
        {
            get { return DirectoryPattern; }
        }

        /// <summary>
        /// This is implemented explicitly because both interfaces declare the same ClearChildStates
        /// signature. A caller must cast to the interface to choose which list to clear. A call
        /// without a cast reaches AbstractState's version, which clears the base list instead.
        /// </summary>
        void IHasChildStates<FileState>.ClearChildStates()
        {
            _childFileStates.Clear();
        }

        public override string GetSimpleName()
        {
            return _path;
        }

        void IHasChildStates<DirectoryState>.ClearChildStates()
        {
            _childStates.Clear();
        }

        /// <summary>
        /// Returns true when the directory is gone or was never there. Returns false only when an
        /// exception escapes DeleteDirectory.
        /// </summary>
        public override bool Delete()
        {
            if (DeletePrevented)
            {
                // When DeletePrevented is set, the error is first shown in a modal message box and
                // then thrown, so the caller gets the exception only after the dialog closes.
                var ex = new Exception("Delete of DirectoryState prevented");
                System.Windows.Forms.MessageBox.Show(ex + ex.StackTrace, "Error");
                throw ex;
            }

            try
            {
                // A leading backslash is stripped before the drive root, such as "c:\", is prefixed.
                var fullName = Disk.DriveLetter + @":\" + (_path.StartsWith(@"\") ? _path.Substring(1) : _path);

                // A directory that no longer exists counts as a successful delete.
                if (!Directory.Exists(fullName))
                {
                    return true;
                }

                // Passing true means files are left in place, so any directory still holding files
                // survives. The method still returns true in that case.
                DeleteDirectory(fullName, true);

                return true;
            }
            catch (Exception exception)
            {
                Perform.ActionPerformer.ErrorHandler
                       .LogException(
                           "DirectoryState::Delete() - Exception occured while deleting a directory and its containing elements.",
                           exception);
                return false;
            }
        }

        public override bool DeleteWithShredder(Shredder.DeleteMethods deleteMethod, object syncLockForFileShredder)
        {
            // The shredding method and lock are ignored, and a directory is removed exactly as in
            // Delete.
            return Delete();
        }

        public override string GetName()
        {
            // Uses the same rooting as Delete. For drive C and path "\temp\x" the result is
            // "C:\temp\x".
            string fullName = Disk.DriveLetter + @":\" + (_path.StartsWith(@"\") ? _path.Substring(1) : _path);
            return fullName;
        }

        private static void DeleteDirectory(string path, bool ignoreNonEmptyDirectories)
        {
            // Each top-level call starts with an empty visited set, so loop protection covers only
            // one delete run.
            DeleteDirectory(path, new HashSet<string>(), ignoreNonEmptyDirectories);
        }

        private static void DeleteDirectory(string path, ICollection<string> deletedPaths,
                                            bool ignoreNonEmptyDirectories)
        {
            try
            {
                if (deletedPaths.Contains(path))
                {
                    // stops endless recursion
                    // if two directories are a symlink to each other
                    return;
                }

                // The path is recorded before recursing, so a cycle that leads back to it returns
                // immediately.
                deletedPaths.Add(path);

                if (Directory.Exists(path))
                {
                    try
                    {
                        foreach (var h in Directory.GetDirectories(path))
                        {
                            try
                            {
                                // only delete if no link:
                                var di = new DirectoryInfo(h);
                                // Reparse points such as junctions and symbolic links are not
                                // entered, so their targets are never traversed.
                                if ((di.Attributes & FileAttributes.ReparsePoint) != FileAttributes.ReparsePoint)
                                {
                                    DeleteDirectory(h, deletedPaths, ignoreNonEmptyDirectories);
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure in one subdirectory is logged at info level and the
                                // loop moves on to the next one.
                                Perform.ActionPerformer.ErrorHandler
                                       .LogInfo("while deleting" + h,
                                                ex);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // This catch handles a failure to list the subdirectories at all.
                        // Processing then continues with the files.
                        Perform.ActionPerformer.ErrorHandler
                              .LogException(e);
                    }

                    // Holds the file paths currently in this directory. Any entry blocks removal
                    // of the directory.
                    var whiteList = new List<string>(Directory.GetFiles(path));


                    // Files are deleted only when ignoreNonEmptyDirectories is false. The list is
                    // then read again, so files that could not be deleted still block the removal.
                    if (!ignoreNonEmptyDirectories)
                    {
                        if (whiteList.Count > 0)
                        {
                            foreach (var s in whiteList)
                            {
                                try
                                {
                                    FileState.DeleteFile(s);
                                }
                                catch (Exception ex)
                                {
                                    Perform.ActionPerformer.ErrorHandler
                                           .LogException(
                                               "DirectoryState::Delete() - Exception occured while deleting a file " + s,
                                               ex);
                                }
                            }
                            whiteList = new List<string>(Directory.GetFiles(path));
                        }
                    }

                    try
                    {
                        // Only removes empty directories;
                        // Verhindert eine Löschung von Directories, die noch Files enthalten
                        if (whiteList.Count == 0)
                        {
                            // Subdirectories were handled first, so by now this directory is empty
                            // unless something below it survived.
                            DeleteDir(path);
                        }
                    }
                    catch (Exception ex)
                    {
                        Perform.ActionPerformer.ErrorHandler
                              .LogException("Cannot delete a directory: " + path,
                                            ex);
                    }
                }
                else
                {
                    // Covers a path that names a file rather than a directory.
                    if (File.Exists(path))
                    {
                        FileState.DeleteFile(path);
                    }
                }
            }

            catch (PathTooLongException ptle)
            {
                // These four exception types are logged and swallowed here. Any other exception
                // propagates to Delete's catch, which makes Delete return false.
                Perform.ActionPerformer.ErrorHandler.LogException(ptle);
            }
            catch (FileNotFoundException fnfe)
            {
                Perform.ActionPerformer.ErrorHandler.LogException(fnfe);
            }
            catch (DirectoryNotFoundException dnfe)
            {
                Perform.ActionPerformer.ErrorHandler.LogException(dnfe);
            }
            catch (UnauthorizedAccessException uae)
            {
                Perform.ActionPerformer.ErrorHandler.LogException(uae);
            }
        }

        private static void DeleteDir(string path)
        {
            var autoResetEvent = new AutoResetEvent(false);
            // The delete runs on a pool thread so that a hanging file-system call cannot block the
            // caller past the wait below.
            ThreadPool.QueueUserWorkItem((obj) =>
                {
                    try
                    {
                        // The check is repeated on the worker thread because the directory may
                        // have vanished since it was queued.
                        if (!Directory.Exists(path))
                        {
                            return;
                        }

                        // This non-recursive delete throws when the directory still holds entries.
                        // That exception is logged at info level.
                        Directory.Delete(path);
                    }
                    catch (Exception ex)
                    {
                        Perform.ActionPerformer.ErrorHandler
                              .LogInfo("Cannot delete a directory: " + path + " because it may not exist anymore",
                                       ex);
                    }
                    finally
                    {
                        // The handle is set on every path, including the early return, so the
                        // waiting thread is always released.
                        autoResetEvent.Set();
                    }
                });

            // After the timeout this returns even though the deletion may still be pending or may
            // fail later; the work item then still sets the handle, so it is only closed when the
            // delete has finished.
            if (autoResetEvent.WaitOne(2000)) autoResetEvent.Close();
        }

        public override bool CheckDataExists()
        {
            // Tests the rooted path on the state's drive, as Delete does.
            return _path != null && Directory.Exists(GetName());
        }

        public override bool IsBlacklisted(IDictionary<long, bool> ignoredPatternIds)
        {
            // Whether this directory is blacklisted is decided by its pattern alone.
            return DirectoryPattern.IsBlacklisted(ignoredPatternIds);
        }

        private String GetImageName()
        {
            // A state without a pattern has no image name.
            if (_directoryPattern == null)
            {
                return null;
            }
            return _directoryPattern.ImageName;
        }

        public static IEnumerable<DirectoryState> GetListSortedByPathLength(DirectoryState[] dsArray)
        {
            // The input is copied first, so the caller's array keeps its order.
            var unsortedList = new List<DirectoryState>();
            unsortedList.AddRange(dsArray);
            IComparer<DirectoryState> ldsc = new LengthDirectoryStateComparer();
            // List.Sort is not stable, so states that the comparer treats as equal may end up in
            // either order.
            unsortedList.Sort(ldsc);
            return unsortedList;
        }
    }
}
