using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ChuckCore.Model;
using ChuckCore.Model.Patterns;
using ChuckCore.Perform;
using SevenZip;
using Action = ChuckCore.Model.Enums.Action;

namespace WashAndGo.Api
{
    /// <summary>
    /// Saves what a search's backup groups hold into a zip archive before the cleaner removes it.
    /// </summary>
    public class Backup
    {
        private readonly Search _search;

        internal Backup(Search search)
        {
            _search = search;
            string directory = GetBackupDirectory(search.ApplicationName);
            Directory.CreateDirectory(directory);
            BackupFile = new Uri(Path.Combine(directory, "Backup_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".zip"));
            MaxBackupFileSize = long.MaxValue;
        }

        /// <summary>
        /// Raised on the backup's thread as the archive grows.
        /// </summary>
        public event EventHandler StatusChanged;

        /// <summary>
        /// Raised on the backup's thread when it is done, also when it failed.
        /// </summary>
        public event EventHandler Finished;

        /// <summary>
        /// The archive, a new time-stamped zip in the program's backup folder.
        /// </summary>
        public Uri BackupFile { get; private set; }

        public string UserDefinedPassword { get; set; }

        /// <summary>
        /// The largest part of the archive in bytes; long.MaxValue for one archive of any size.
        /// </summary>
        public long MaxBackupFileSize { get; set; }

        /// <summary>
        /// The size of the files to save.
        /// </summary>
        public double BytesCount { get; private set; }

        /// <summary>
        /// The share of BytesCount saved so far.
        /// </summary>
        public double CurrentBytesOffset { get; private set; }

        /// <summary>
        /// The program's backup folder: "Backups" in the folder named after the application under
        /// the user's local application data.
        /// </summary>
        public static string GetBackupDirectory(string applicationName)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), applicationName, "Backups");
        }

        public void Start()
        {
            Thread thread = new Thread(Run);
            thread.IsBackground = true;
            thread.Start();
        }

        public Cleaner CreateClean(Shredder.Shredder.DeleteMethods deleteMethod)
        {
            return new Cleaner(_search, this, deleteMethod);
        }

        private void Run()
        {
            ActionPerformer performer = _search.Performer;
            try
            {
                if (performer == null)
                {
                    return;
                }
                Dictionary<long, bool> ignoredIds = _search.GetIgnoredIds();
                List<CGroup> groups = _search.GetGroups(Action.BACKUP);
                List<AbstractState> states = groups.SelectMany(e => e.States.GetCopyOfElements()).Where(e => !e.IsBlacklisted(ignoredIds)).ToList();
                IEnumerable<FileState> files = states.OfType<FileState>().Concat(states.OfType<FileContentState>().Select(e => e.FileState));
                BytesCount = files.Distinct().Sum(e => (double)e.Size);
                performer.BackupUserDefinedPassword = UserDefinedPassword;
                performer.MaxBackupFileSize = MaxBackupFileSize;
                performer.BackupDestinationUri = BackupFile;
                performer.Compressing += Performer_Compressing;
                foreach (CGroup group in groups)
                {
                    performer.ExecuteGroup(_search.ShredderLock, group, Shredder.Shredder.DeleteMethods.Deletion, ignoredIds);
                }
            }
            catch (Exception e)
            {
                _search.ErrorHandler.LogException("The backup failed", e);
            }
            finally
            {
                if (performer != null)
                {
                    performer.Compressing -= Performer_Compressing;
                }
                EventHandler finished = Finished;
                if (finished != null)
                {
                    finished(this, EventArgs.Empty);
                }
            }
        }

        private void Performer_Compressing(object sender, ProgressEventArgs e)
        {
            CurrentBytesOffset = BytesCount * e.PercentDone / 100;
            EventHandler statusChanged = StatusChanged;
            if (statusChanged != null)
            {
                statusChanged(this, EventArgs.Empty);
            }
        }
    }
}
