/*
 * Represents one scanned item on a disk, held either as a real file (a FileInfo) or as a URL-based
 * entry (a Uri), inside the DiskDataState tree. Each instance registers itself with its parent
 * directory when constructed and counts as one countable entry. Size is read from the file system
 * once and then cached. Delete and DeleteWithShredder both refuse to run when DeletePrevented is
 * set. Otherwise Delete either clears URL history for URL states, or clears the file's attributes
 * and deletes it on a thread-pool item with a bounded wait, while DeleteWithShredder hands the
 * path to FileStateDeleter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using AbDriveScan;
using ChuckCore.Model.Interfaces;
using ChuckCore.Model.Patterns;
using ChuckCore.Perform;
using ChuckCore.Perform.StateFactories.Factories;
using Shredder;

namespace ChuckCore.Model
{
    public class FileState : DiskDataState, ICountableEntriesState
    {
        /// <summary>
        /// Pattern that produced this state; the FilePattern and Pattern properties and
        /// IsBlacklisted all go through it.
        /// </summary>
        private readonly CFilePattern filePattern;
        /// <summary>
        /// Null for URL-based states; GetName, GetSimpleName, Delete and CheckDataExists branch on
        /// this.
        /// </summary>
        private readonly FileInfo fileInfoObject;
        /// <summary>
        /// Cached result of the first Size read.
        /// </summary>
        private long fileSize;
        /// <summary>
        /// Set only by the Uri constructor; IsUriState tests it.
        /// </summary>
        private readonly Uri stateUri;
        /// <summary>
        /// True until Size has been computed once; afterwards Size returns fileSize without
        /// touching the disk.
        /// </summary>
        private bool blockSizeCalculation = true;
        private long countableEntries;

        /// <summary>
        /// URL-based constructor: fileInfoObject stays null, so the name comes from the Uri and
        /// deletion goes through CloseExplorerWithHistory.
        /// </summary>
        public FileState(Uri uri, DiskState disk, DirectoryState parentDirectory, CFilePattern filePattern, bool deletePrevented) : base(disk, parentDirectory)
        {
            DeletePrevented = deletePrevented;
            // Registering here means the parent holds this state before the remaining fields are
            // assigned.
            if (ParentDirectory != null)
                ParentDirectory.AddChildState(this);
            this.filePattern = filePattern;
            stateUri = uri;
            fileSize = 0;
            blockSizeCalculation = true;
            // A single file counts as one entry; the value changes later only through
            // SetCountableEntries.
            SetCountableEntries(1);
        }

        /// <summary>
        /// File-based constructor; blockSizeCalculation keeps its initial true, so the first Size
        /// read queries the FileInfo.
        /// </summary>
        public FileState(FileInfo file, DiskState disk, DirectoryState parentDirectory, CFilePattern filePattern, bool deletePrevented) : base(disk, parentDirectory)
        {
            if (ParentDirectory != null)
                ParentDirectory.AddChildState(this);
            this.filePattern = filePattern;
            fileInfoObject = file;
            DeletePrevented = deletePrevented;
            SetCountableEntries(1);
        }

        #region ICountableEntries

        public long NumberOfCountableEntries { get { return countableEntries; } }

        #region ICountableEntries

        internal void SetCountableEntries(long countableEntries)
        {
            this.countableEntries = countableEntries;
        }

        #endregion

        #endregion

        public override long Size
        {
            get
            {
                // Only the first read reaches the file system, and the finally clears the flag
                // even on failure, so a failed read is cached as 0 and not retried. For example, a
                // 4096-byte file yields 4096 on the first read and on every later read, even if
                // the file grows meanwhile.
                if (blockSizeCalculation)
                {
                    try
                    {
                        // A missing file gives 0 instead of throwing. For a URL state there is no
                        // FileInfo, so this line throws and the catch below logs without a path
                        // and stores 0.
                        fileSize = fileInfoObject.Exists ? fileInfoObject.Length : 0;
                    }
                    catch (Exception ex)
                    {
                        if (ActionPerformer.ErrorHandler != null)
                        {
                            if (fileInfoObject != null && fileInfoObject.FullName != null)
                                ActionPerformer.ErrorHandler.LogInfo("Could not get Size of File " + fileInfoObject.FullName, ex);
                            else
                                ActionPerformer.ErrorHandler.LogInfo("Could not get Size of File ", ex);
                        }
                        fileSize = 0;
                    }
                    finally
                    {
                        blockSizeCalculation = false;
                    }
                }
                return fileSize;
            }
        }

        public bool IsUriState { get { return stateUri != null; } }

        public string FileName { get { return GetName(); } }

        public CFilePattern FilePattern
        {
            get
            {
                return filePattern;
            }
        }

        public string ImageName
        {
            get
            {
                return GetParentDirImgName();
            }
        }

        /// <summary>
        /// Returns true when the file is gone afterwards or was already absent, and false when it
        /// still exists or an exception occurred.
        /// </summary>
        public override bool Delete()
        {
            // A prevented file is never deleted: a message box shows the exception, which is then
            // rethrown to the caller.
            if (DeletePrevented)
            {
                Exception ex = new PreventFileDeletionException("This file should never be deleted!");
                System.Windows.Forms.MessageBox.Show(ex + ex.StackTrace, "ChuckCore: Crash! PreventFileDeletionException");
                throw ex;
            }

            // URL states delete nothing on disk; their result depends only on clearing the history
            // list.
            if (fileInfoObject == null && stateUri != null)
                return CloseExplorerWithHistory();

            try
            {
                if (fileInfoObject != null)
                {
                    // An already missing file counts as a successful delete.
                    if (!File.Exists(fileInfoObject.FullName))
                        return true;

                    DeleteFile(fileInfoObject);

                    // DeleteFile swallows its own errors, so success is judged by checking the
                    // disk again. Because DeleteFileFromDisk waits at most 2000 ms, a delete still
                    // running after that reports false here.
                    return !File.Exists(fileInfoObject.FullName);
                }
                return true;
            }
            catch (Exception ex)
            {
                ActionPerformer.ErrorHandler.LogInfo("Could not delete File " + fileInfoObject.FullName, ex);
                return false;
            }
        }

        /// <summary>
        /// Unlike Delete, URL states are not special-cased here: with no FileInfo the FullName
        /// access throws, and the catch returns false.
        /// </summary>
        public override bool DeleteWithShredder(Shredder.Shredder.DeleteMethods deleteMethod, object syncLockForFileShredder)
        {
            if (DeletePrevented)
            {
                Exception ex = new PreventFileDeletionException("This file should never be deleted!");
                System.Windows.Forms.MessageBox.Show(ex + ex.StackTrace, "ChuckCore: Crash! PreventFileDeletionException");
                throw ex;
            }

            try
            {
                return FileStateDeleter.DeleteSingleFile(fileInfoObject.FullName, syncLockForFileShredder, deleteMethod);
            }
            catch (Exception ex)
            {
                ActionPerformer.ErrorHandler.LogException(ex);
                return false;
            }
        }

        /// <summary>
        ///     We clear the all list when we close the the .NET Explorer because the following problem: If the urls has certain
        ///     patterns the WebBrowser url wouldn't be deleted.
        /// </summary>
        /// <returns></returns>
        private bool CloseExplorerWithHistory()
        {
            // Both sides are lower-cased so the match ignores case.
            String lower = stateUri.ToString().ToLowerInvariant();
            String patternToCheck = PatternElements.FULL_HISTORY_URL.ToLowerInvariant();
            if (lower.Contains(patternToCheck))
            {
                try
                {
                    UrlHistoryWrapperClass.ClearEntrieList();
                }
                catch (Exception ex)
                {
                    ActionPerformer.ErrorHandler.LogException(ex);
                    return false;
                }
                // True only when the URL matched the full-history pattern and the list was
                // cleared; any other URL returns false, so Delete reports failure for it.
                return true;
            }
            return false;
        }

        /// <summary>
        /// URL states use the Uri text, file states the full path.
        /// </summary>
        public override string GetName()
        {
            if (fileInfoObject == null)
                return stateUri.ToString();
            return fileInfoObject.FullName;
        }

        /// <summary>
        /// Clears attributes, attempts the delete with a 2000 ms bound and logs the outcome; errors
        /// are logged and never thrown, so callers must check the disk themselves.
        /// </summary>
        private static void DeleteFile(FileInfo fileInfo)
        {
            try
            {
                string fullname = fileInfo.FullName;
                ActionPerformer.ErrorHandler.LogInfo("Try to delete File: " + fullname);
                // Resetting to Normal removes a read-only flag that would otherwise make
                // FileInfo.Delete fail.
                ChangeFileAttributes(fullname);

                DeleteFileFromDisk(fileInfo, 2000);

                if (File.Exists(fileInfo.FullName))
                    ActionPerformer.ErrorHandler.LogErrorMessage("Try to delete File: " + fullname + " ("+PatternElements.OSMAJORVERSION+")");
                else
                    ActionPerformer.ErrorHandler.LogInfo("File: " + fullname + " successfully deleted!");
            }
            catch (Exception ex)
            {
                ActionPerformer.ErrorHandler.LogException("Exception ocurred during file deletion ", ex);
            }
        }

        /// <summary>
        /// Runs the delete on a thread-pool item and blocks the caller for at most timeToWait
        /// milliseconds; exceptions inside the item are logged there and do not reach the caller.
        /// </summary>
        private static void DeleteFileFromDisk(FileInfo fileInfo, int timeToWait)
        {
            AutoResetEvent onProcessExited = new AutoResetEvent(false);

            ThreadPool.QueueUserWorkItem(obj =>
            {
                try
                {
                    fileInfo.Delete();
                }
                catch (Exception ex)
                {
                    ActionPerformer.ErrorHandler.LogInfo("File: " + fileInfo.FullName + " (" + PatternElements.OSMAJORVERSION + ") ", ex);
                }
                finally
                {
                    onProcessExited.Set();
                }
            });

            // A timeout and a finished delete look the same here. After a timeout the work item
            // still sets the handle, so it is only closed when the delete has finished.
            if (onProcessExited.WaitOne(timeToWait)) onProcessExited.Close();
            // Let's just wait 2 seconds..it should have been deleted by then..if not, forget it.
        }

        /// <summary>
        /// Path-based variant of DeleteFile for callers without a FileState; same steps and the
        /// same 2000 ms bound.
        /// </summary>
        internal static void DeleteFile(string fileToDelete)
        {
            try
            {
                ActionPerformer.ErrorHandler.LogInfo("Try to delete File: " + fileToDelete);
                ChangeFileAttributes(fileToDelete);
                
                FileInfo fileInfo = new FileInfo(fileToDelete);
                DeleteFileFromDisk(fileInfo, 2000);

                if (File.Exists(fileInfo.FullName))
                    ActionPerformer.ErrorHandler.LogErrorMessage("Try to delete File: " + fileToDelete + " (" + PatternElements.OSMAJORVERSION + ")");
                else
                    ActionPerformer.ErrorHandler.LogInfo("File: " + fileToDelete + " successfully deleted!");
            }
            catch (Exception ex)
            {
                ActionPerformer.ErrorHandler.LogException("Exception ocurred during file deletion ", ex);
            }
        }

        /// <summary>
        /// A failure is logged and ignored, so the delete is still attempted with the old
        /// attributes; access denials are logged at info level, other errors as exceptions.
        /// </summary>
        private static void ChangeFileAttributes(string fullname)
        {
            try
            {
                File.SetAttributes(fullname, FileAttributes.Normal);
            }
            catch (UnauthorizedAccessException ex)
            {
                ActionPerformer.ErrorHandler.LogInfo("Couldn't set Attributes for: " + fullname, ex);
            }
            catch (Exception ex)
            {
                ActionPerformer.ErrorHandler.LogException("Couldn't set Attributes for: " + fullname, ex);
            }
        }

        /// <summary>
        /// URL states always report false because they have no FileInfo.
        /// </summary>
        public override bool CheckDataExists()
        {
            if (fileInfoObject != null && File.Exists(fileInfoObject.FullName))
                return true;
            return false;
        }

        private string GetParentDirImgName()
        {
            if (ParentDirectory == null)
                return null;
            return ParentDirectory.ImageName;
        }

        public override CPattern Pattern
        {
            get { return FilePattern; }
        }

        public FileInfo FileInfoObject
        {
            get { return fileInfoObject; }
        }
        public override string GetSimpleName()
        {
            if (fileInfoObject == null)
                return stateUri.ToString();
            // Path.Combine with a single argument returns it unchanged, so this gives the same
            // full path as GetName.
            return Path.Combine(fileInfoObject.FullName);
        }

        /// <summary>
        /// Blacklisting is decided entirely by the file pattern and, through it, by its parent
        /// directories.
        /// </summary>
        public override bool IsBlacklisted(IDictionary<long, bool> ignoredPatternIds)
        {
            return FilePattern.IsBlacklisted(ignoredPatternIds);
        }
    }
}
