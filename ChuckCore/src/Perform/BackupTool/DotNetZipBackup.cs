using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ChuckCore.Model;
using ChuckCore.Model.Patterns;
using Ionic.Zip;
using SevenZip;

namespace ChuckCore.Perform.BackupTool
{
    /// <summary>
    /// Saves the files into one zip archive, encrypted with WinZip AES-256 when a password is set
    /// and split into parts of at most maxSize bytes when a size below long.MaxValue is given.
    /// </summary>
    public class DotNetZipBackup : IBackup
    {
        private readonly string _archivePath;
        private readonly List<string> _failedFiles = new List<string>();
        private readonly Dictionary<ZipEntry, string> _entryFiles = new Dictionary<ZipEntry, string>();
        private volatile bool _isAborted;
        private int _entriesSaved;
        private byte _percentDone;

        /// <summary>
        /// The archive gets a new time-stamped name in the destination directory.
        /// </summary>
        public DotNetZipBackup(DirectoryInfo destinationDirectory)
        {
            _archivePath = Path.Combine(destinationDirectory.FullName, "Backup_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".zip");
        }

        public DotNetZipBackup(Uri destinationFile)
        {
            _archivePath = destinationFile.LocalPath;
        }

        public string UserDefinedPassword { get; set; }

        public event EventHandler<ProgressEventArgs> Compressing;

        public event EventHandler<FileNameEventArgs> FileCompressionStarted;

        public event EventHandler CompressionFinished;

        public CGroup BackupGroup { get; set; }

        public List<FileState> FilesToBeSaved { get; set; }

        /// <summary>
        /// Writes the archive on the calling thread. A file that can't be read is left out and listed
        /// as failed, and the others are saved; when the archive can't be written or the backup is
        /// aborted, every file counts as failed. CompressionFinished is raised at the end in every
        /// case.
        /// </summary>
        public void RunBackup(long maxSize)
        {
            try
            {
                using (ZipFile zip = new ZipFile())
                {
                    if (!string.IsNullOrEmpty(UserDefinedPassword))
                    {
                        zip.Password = UserDefinedPassword;
                        zip.Encryption = EncryptionAlgorithm.WinZipAes256;
                    }
                    // long.MaxValue stands for no limit: a split archive starts with a marker
                    // that not every zip reader takes.
                    if (maxSize > 0 && maxSize < long.MaxValue)
                    {
                        zip.MaxOutputSegmentSize64 = maxSize;
                    }
                    // Set before the files are added: each entry takes the action when it is added.
                    zip.ZipErrorAction = ZipErrorAction.InvokeErrorEvent;
                    zip.ZipError += ZipError;
                    foreach (string fileName in GetListOfFilesToBeSaved().Distinct())
                    {
                        _entryFiles.Add(zip.AddFile(fileName), fileName);
                    }
                    zip.SaveProgress += SaveProgress;
                    zip.Save(_archivePath);
                }
                if (_isAborted)
                {
                    FailAllFiles();
                }
            }
            catch (Exception)
            {
                FailAllFiles();
                throw;
            }
            finally
            {
                EventHandler temp = CompressionFinished;
                if (temp != null)
                {
                    temp(this, EventArgs.Empty);
                }
            }
        }

        public void Abort()
        {
            _isAborted = true;
        }

        public List<string> GetListOfFailedFiles()
        {
            return new List<string>(_failedFiles);
        }

        public List<string> GetListOfFilesToBeSaved()
        {
            return FilesToBeSaved.Select(e => e.FileName).ToList();
        }

        private void FailAllFiles()
        {
            _failedFiles.AddRange(GetListOfFilesToBeSaved().Where(e => !_failedFiles.Contains(e)));
        }

        /// <summary>
        /// A file that can't be read while the archive is written is left out and listed as failed.
        /// </summary>
        private void ZipError(object sender, ZipErrorEventArgs e)
        {
            ActionPerformer.ErrorHandler.LogException("Could not save " + e.FileName + " in the backup", e.Exception);
            _failedFiles.Add(_entryFiles[e.CurrentEntry]);
            e.CurrentEntry.ZipErrorAction = ZipErrorAction.Skip;
        }

        private void SaveProgress(object sender, SaveProgressEventArgs e)
        {
            if (_isAborted)
            {
                e.Cancel = true;
                return;
            }
            switch (e.EventType)
            {
                case ZipProgressEventType.Saving_BeforeWriteEntry:
                    EventHandler<FileNameEventArgs> started = FileCompressionStarted;
                    if (started != null)
                    {
                        started(this, new FileNameEventArgs(_entryFiles[e.CurrentEntry]));
                    }
                    break;
                case ZipProgressEventType.Saving_AfterWriteEntry:
                    _entriesSaved++;
                    break;
                case ZipProgressEventType.Saving_EntryBytesRead:
                    // The finished entries plus the part of the current one, over all entries. An
                    // entry that is written a second time (stored when it didn't compress) reports
                    // nothing new.
                    long entryPercent = e.TotalBytesToTransfer > 0 ? e.BytesTransferred * 100 / e.TotalBytesToTransfer : 100;
                    byte percentDone = (byte)((_entriesSaved * 100 + entryPercent) / _entryFiles.Count);
                    if (percentDone <= _percentDone)
                    {
                        break;
                    }
                    byte percentDelta = (byte)(percentDone - _percentDone);
                    _percentDone = percentDone;
                    EventHandler<ProgressEventArgs> compressing = Compressing;
                    if (compressing != null)
                    {
                        compressing(this, new ProgressEventArgs(percentDone, percentDelta));
                    }
                    break;
            }
        }
    }
}
