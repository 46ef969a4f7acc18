using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using ChuckCore.Model;
using ChuckCore.Model.Patterns;
using ChuckCore.Perform;
using WashAndGo.Api.Results.ResultTree;
using Action = ChuckCore.Model.Enums.Action;
using DeleteMethods = Shredder.Shredder.DeleteMethods;

namespace WashAndGo.Api
{
    /// <summary>
    /// Removes what a search found: runs its delete, replace and registry groups, leaving out the
    /// categories the user doesn't want cleaned.
    /// </summary>
    public class Cleaner
    {
        private const int MOVEFILE_DELAY_UNTIL_REBOOT = 0x4;

        private readonly Search _search;
        private readonly DeleteMethods _deleteMethod;
        private readonly List<string> _notDeletedFiles = new List<string>();
        private readonly List<AbstractState> _cleanedStates = new List<AbstractState>();
        private long _currentOffset;
        private long _groupOffsetLimit;

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool MoveFileEx(string existingFileName, string newFileName, int flags);

        internal Cleaner(Search search, Backup backup, DeleteMethods deleteMethod)
        {
            _search = search;
            _deleteMethod = deleteMethod;
            Backup = backup;
        }

        /// <summary>
        /// Raised on the cleaner's thread as traces are done, and once more when the protocol is due.
        /// </summary>
        public event EventHandler StatusChanged;

        /// <summary>
        /// Raised on the cleaner's thread when it is done, also when it failed.
        /// </summary>
        public event EventHandler Finished;

        /// <summary>
        /// The backup made before this cleaning; its archive's place is also the protocol's.
        /// </summary>
        public Backup Backup { get; private set; }

        /// <summary>
        /// The traces the cleaning groups held when the cleaner started, ignored ones left out.
        /// </summary>
        public long TracesToBeDeletedCount { get; private set; }

        /// <summary>
        /// How many of the traces are done.
        /// </summary>
        public long CurrentOffset
        {
            get { return Interlocked.Read(ref _currentOffset); }
        }

        /// <summary>
        /// Set when the cleaning is done and its protocol is to be written.
        /// </summary>
        public bool IsCreatingProtocol { get; private set; }

        /// <summary>
        /// The paths of the files and directories that could not be deleted.
        /// </summary>
        public List<string> NotDeletedFiles
        {
            get { return _notDeletedFiles; }
        }

        /// <summary>
        /// The traces that did not end in their group's failure group.
        /// </summary>
        internal List<AbstractState> CleanedStates
        {
            get { return _cleanedStates; }
        }

        public void Start()
        {
            Thread thread = new Thread(Run);
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Asks Windows to delete the files that could not be deleted when it next starts.
        /// </summary>
        public void DeleteNotDeletedFilesOnRestart()
        {
            foreach (string file in NotDeletedFiles)
            {
                try
                {
                    if (!MoveFileEx(file, null, MOVEFILE_DELAY_UNTIL_REBOOT))
                    {
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                    }
                }
                catch (Exception e)
                {
                    _search.ErrorHandler.LogException("Could not queue " + file + " for deletion at restart", e);
                }
            }
        }

        /// <summary>
        /// The programs (top categories below a group) that this cleaning leaves alone for now, each
        /// once: those at or below which a temporarily blacklisted category lies.
        /// </summary>
        public IEnumerable<IResultTreeNode> GetTempIgnoredNotes()
        {
            IEnumerable<IResultTreeNode> programs = (_search.ResultsTree?.Children ?? new IResultTreeNode[0]).SelectMany(e => e.Children).Where(e => e.Id != 0);
            return programs.Where(e => Search.CategoryNodes(e).Any(c => _search.TemporaryBlacklistedIds.Contains(c.Id))).GroupBy(e => e.Id).Select(e => e.First()).ToList();
        }

        public CleanProtocol CreateCleanProtocol()
        {
            return new CleanProtocol(this, _search);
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
                List<CGroup> groups = _search.ScanRegistry
                    ? _search.GetGroups(Action.DELETE, Action.REPLACE_REGEXES, Action.CHANGE_REGISTRY_VALUES)
                    : _search.GetGroups(Action.DELETE, Action.REPLACE_REGEXES);
                Dictionary<CGroup, List<AbstractState>> statesOfGroups = groups.ToDictionary(e => e, e => e.States.GetCopyOfElements().Where(state => !state.IsBlacklisted(ignoredIds)).ToList());
                TracesToBeDeletedCount = statesOfGroups.Values.Sum(e => e.Count);
                // A file's size is read once and kept, so the protocol still has it once the file is gone.
                foreach (DiskDataState state in statesOfGroups.Values.SelectMany(e => e).OfType<DiskDataState>())
                {
                    _ = state.Size;
                }
                performer.DeletingData += Performer_TraceDone;
                performer.ChangingData += Performer_TraceDone;
                foreach (CGroup group in groups)
                {
                    _groupOffsetLimit = CurrentOffset + statesOfGroups[group].Count;
                    performer.ExecuteGroup(_search.ShredderLock, group, _deleteMethod, ignoredIds);
                    SetCurrentOffset(_groupOffsetLimit);
                    List<AbstractState> failed = group.MoveToGroupAfterFailure == null ? new List<AbstractState>() : statesOfGroups[group].Where(group.MoveToGroupAfterFailure.States.Contains).ToList();
                    if (group.GroupAction == Action.DELETE)
                    {
                        _notDeletedFiles.AddRange(failed.OfType<DiskDataState>().Select(e => e.GetName()));
                    }
                    _cleanedStates.AddRange(statesOfGroups[group].Except(failed));
                }
            }
            catch (Exception e)
            {
                _search.ErrorHandler.LogException("The cleaning failed", e);
            }
            finally
            {
                if (performer != null)
                {
                    performer.DeletingData -= Performer_TraceDone;
                    performer.ChangingData -= Performer_TraceDone;
                }
                IsCreatingProtocol = true;
                RaiseStatusChanged();
                EventHandler finished = Finished;
                if (finished != null)
                {
                    finished(this, EventArgs.Empty);
                }
            }
        }

        private void Performer_TraceDone(object sender, TracesDeletedEventArgs e)
        {
            if (CurrentOffset < _groupOffsetLimit)
            {
                SetCurrentOffset(CurrentOffset + 1);
            }
        }

        private void SetCurrentOffset(long offset)
        {
            Interlocked.Exchange(ref _currentOffset, offset);
            RaiseStatusChanged();
        }

        private void RaiseStatusChanged()
        {
            EventHandler statusChanged = StatusChanged;
            if (statusChanged != null)
            {
                statusChanged(this, EventArgs.Empty);
            }
        }
    }
}
