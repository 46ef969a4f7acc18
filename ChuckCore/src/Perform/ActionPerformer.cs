/*
 * Scans the machine for traces described by patterns, sorts the found disk, directory, file,
 * file-content, registry-key and registry-data states into the groups mapped to their patterns,
 * and runs each group's action: a zip backup, deletion, regex replacement in file contents, or
 * registry value changes. Execute, or ScanSystemForPatterns followed by ExecuteGroup, drives the
 * work; scan results are kept in fields between calls, and each action moves states into the
 * groups configured for success, failure or no result. A set of running action steps is shared
 * across threads, and delete and replace actions poll it until the backup step ends, which happens
 * only when the backup tool reports that compression finished. Abort sets a stop flag that the
 * loops check and aborts the current drive scanner or backup; the flag stays set until the next
 * Execute. Progress and results go out through events that run on the thread pool unless
 * InvokeEventsSynchronus is true.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.ConstrainedExecution;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using AbDriveScan.EventArgs;
using AbLogger;
using ChuckCore.Actions;
using ChuckCore.Model;
using ChuckCore.Model.Datatypes;
using ChuckCore.Model.Enums;
using ChuckCore.Model.Interfaces;
using ChuckCore.Model.Patterns;
using ChuckCore.Model.Results;
using ChuckCore.LoadSave;
using ChuckCore.Helpers;
using ChuckCore.Patterns;
using ChuckCore.Perform.BackupTool;
using ChuckCore.Perform.StateFactories;
using ChuckCore.Perform.StateFactories.Factories;
using Shredder;
using SevenZip;
using Action = ChuckCore.Model.Enums.Action;
using DeleteMethods = Shredder.Shredder.DeleteMethods;

namespace ChuckCore.Perform
{
    /// <summary>
    /// Keeps one list of patterns and groups for its whole life, so the same instance can scan and
    /// act on groups repeatedly; Dispose only raises Disposed and turns off the finalizer.
    /// </summary>
    public class ActionPerformer : IDisposable, IPerformer
    {
        #region EventHandlers
        /// <summary>
        /// Raised through InvokeDataChangedEvent(TracesDeletedEventArgs) each time AutoUpdate calls
        /// InvokeDataChangeCallback while a replace-regexes group rewrites file contents.
        /// </summary>
        public event EventHandler<TracesDeletedEventArgs> ChangingData;
        /// <summary>
        /// Raised by Dispose, and by the finalizer when Dispose was not called.
        /// </summary>
        public event EventHandler Disposed;
        /// <summary>
        /// Receives the exceptions this class catches and reports instead of throwing;
        /// InvokeThreadExceptionEvent logs each one first, so it is recorded even with no
        /// subscriber.
        /// </summary>
        public event ThreadExceptionEventHandler ThreadException;
        /// <summary>
        /// Raised from ExecutionStarted with the step that began. Steps nest, for example
        /// SCANNING_FOR_FILES inside SCANNING_FOR_SYSTEM_INFOS inside COMPLETE_PROCESS, so a
        /// subscriber sees several starts before the first finish.
        /// </summary>
        public event ActionStepChanged ActionStarted;
        /// <summary>
        /// Raised from ExcecutionFinished; for CREATING_BACKUP this comes from the backup tool's
        /// completion event, not from ExecuteBackupAction returning.
        /// </summary>
        public event ActionStepChanged ActionFinished;
        /// <summary>
        /// Forwarded from the running backup tool while a backup group compresses, once per file
        /// the tool reports.
        /// </summary>
        public event EventHandler<FileNameEventArgs> FileCompressionStarted;
        /// <summary>
        /// Forwarded compression progress of the running backup tool.
        /// </summary>
        public event EventHandler<ProgressEventArgs> Compressing;
        /// <summary>
        /// Raised with a fresh WgoResults snapshot after scan results are assigned to groups and
        /// after each group action has moved states, but only while the stop flag is clear.
        /// </summary>
        public event WashAndGoResultsCreated WashAndGoResultsCreated;
        /// <summary>
        /// Raised by ReduceStates once for each state reported during a delete group, carrying the
        /// share of distinct names handled and the running count of deleted entries.
        /// </summary>
        public event EventHandler<TracesDeletedEventArgs> DeletingData;
        #endregion
        #region members
        /// <summary>
        /// Steps currently running. A step is stored at most once, and every access locks this
        /// collection itself; WaitForBackupCompression polls it for CREATING_BACKUP.
        /// </summary>
        private readonly ICollection<ActionStep> _lstCurrentActions = new List<ActionStep>();
        /// <summary>
        /// The backup run by ExecuteBackupAction; it is assigned and cleared under lock(this) so
        /// Abort can reach it while RunBackup is working.
        /// </summary>
        private IBackup _currentBackupOperation;
        /// <summary>
        /// Serializes ExecuteDeleteGroup, so delete groups started on different threads cannot
        /// interleave their deletions or reset each other's deleted-entry counter.
        /// </summary>
        private readonly object _deleteLock = new object();
        /// <summary>
        /// Set only by the description-file constructor; when false, Execute scans and fills the
        /// groups but runs no action.
        /// </summary>
        private readonly bool _shouldExecutingBeStartet;
        /// <summary>
        /// The shared pattern list; it holds CGroup objects as well as patterns, and the groups are
        /// picked out of it with OfType&lt;CGroup&gt;.
        /// </summary>
        private readonly List<CPattern> _lstPatterns;
        /// <summary>
        /// Maps each group to the patterns whose states it receives, used both to choose what to
        /// scan and to fill the groups after a scan.
        /// </summary>
        private readonly GroupPatternMapping _groupPatternMapping;
        /// <summary>
        /// Results of the latest Execute, read by later group actions and the WgoResults snapshots.
        /// They stay null until Execute has stored a scan result, and ExecuteBackupAction ends at
        /// once while the file list is null.
        /// </summary>
        private List<DiskState> _diskStates;
        private List<DirectoryState> _directoryStates;
        private List<FileState> _fileStates;
        private List<RegistryKeyState> _registryStates;
        private List<RegistryDataState> _dataStates;
        private List<FileContentState> _fileContentStates;
        /// <summary>
        /// Set by Abort and cleared only at the start of Execute. While set, the scan and action
        /// loops stop at their next check, ExecuteGroup returns before any action, and no results
        /// event is raised.
        /// </summary>
        private bool _isProcessStopped;
        /// <summary>
        /// Sum of NumberOfCountableEntries over the states reported by ReduceStates; reset at the
        /// start of each delete group.
        /// </summary>
        private long _numberOfDeletedFiles;
        /// <summary>
        /// The blacklist group is created lazily, once per performer, the first time a non-empty
        /// dictionary of ignored pattern ids is applied to a group.
        /// </summary>
        private bool _isEasyBlacklistPatternCreated;
        private CGroup _easyBlacklistPatternGroup;
        /// <summary>
        /// Path fragments handed to the file and registry key factories; a path containing one of
        /// them is not searched.
        /// </summary>
        private readonly List<string> _lstSearchExceptions;
        /// <summary>
        /// Status shown on the console during the scan; its search counter is reset at the start of
        /// each scan and incremented per pattern.
        /// </summary>
        private SystemScanStatus _systemScanStatus;
        /// <summary>
        /// Whitelist of pattern ids; when null, ScanSystemForPatterns applies no whitelist filter.
        /// </summary>
        private readonly IEnumerable<long> _lstOnlySearchThesePatterns;
        /// <summary>
        /// Scanner of the current drive phase, held under lock(this) only from disk scanning until
        /// the index is built, so Abort can stop it.
        /// </summary>
        private FileScanner _currentScanner;
        /// <summary>
        /// Backing field of InvokeEventsSynchronus; defaults to false, so events are queued to the
        /// thread pool unless it is set.
        /// </summary>
        private bool _invokeEventsSynchronus;
        #endregion

        #region properties

        /// <summary>
        /// Returns the live list, not a copy; it holds groups as well as patterns and gains the
        /// Easy Blacklisted Patterns group once that is created.
        /// </summary>
        public List<CPattern> Patterns
        {
            get { return _lstPatterns; }
        }

        /// <summary>
        /// Sets whether events are raised on the calling thread instead of the thread pool.
        /// </summary>
        public bool InvokeEventsSynchronus
        {
            // Read by every Invoke method: true runs the handlers on the raising thread, false
            // queues each call to the thread pool.
            private get { return _invokeEventsSynchronus; }
            set { _invokeEventsSynchronus = value; }
        }

        #endregion

        #region constructor
        /// <summary>
        /// ActionPerformers constructor
        /// </summary>
        /// <param name="errorLogger">errorLogger which should log all errors</param>
        /// <param name="filePath">Path to the description file which should be loaded.</param>
        /// <param name="applicationName">Application which files should be washed</param>
        /// <param name="autoExecuteGroups">if true patterns are going to be washed automatically,
        /// otherwise the method ExecuteAsync of the ActionPerformer has to be called manually.</param>
        /// <param name="searchExceptions">If these strings are contained in a file path,
        /// the file will not bee searched.</param>
        /// <param name="onlySearchThesePatterns">the performer will only search for patterns with in this enumarable</param>
        public ActionPerformer(ErrorHandler errorLogger, string filePath, string applicationName, bool autoExecuteGroups = false, List<string> searchExceptions = null, IEnumerable<long> onlySearchThesePatterns = null)
        {
            // Loads patterns and the group mapping from the description file. Auto-execution and
            // the search exceptions are stored before the application name is checked, but nothing
            // is loaded when the name is null or empty; a null exception list becomes an empty
            // one.
            _shouldExecutingBeStartet = autoExecuteGroups;
            _lstSearchExceptions = searchExceptions ?? new List<string>();
            if (string.IsNullOrEmpty(applicationName))
            {
                throw new ArgumentException("No applicaiton given to ActionPerformer.");
            }
            // The application name is set through GlobalVariables before the loader runs.
            GlobalVariables.Set(applicationName);
            DescriptionFileLoader loader = new DescriptionFileLoader(filePath);
            _lstPatterns = loader.Patterns;
            _groupPatternMapping = loader.GroupPatternMapping;
            _lstOnlySearchThesePatterns = onlySearchThesePatterns;
            // ErrorHandler is static, so constructing any performer replaces the handler used by
            // every instance and by the internal callers of the property.
            SetErrorHandler(errorLogger);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActionPerformer"/> class.
        /// </summary>
        /// <param name="errorLogger">The error logger.</param>
        /// <param name="patterns">The patterns.</param>
        /// <param name="groupPatternMapping">The group pattern mapping.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <param name="onlySearchThesePatterns">the performer will only search for patterns with in this enumarable</param>
        public ActionPerformer(ErrorHandler errorLogger, List<CPattern> patterns, GroupPatternMapping groupPatternMapping, string applicationName, IEnumerable<long> onlySearchThesePatterns = null)
        {
            // Takes already loaded patterns and a mapping. The application name is not checked
            // here, auto-execution stays off so Execute only scans, and no search-exception list
            // is assigned.
            GlobalVariables.Set(applicationName);
            _lstPatterns = patterns;
            _groupPatternMapping = groupPatternMapping;
            _lstOnlySearchThesePatterns = onlySearchThesePatterns;
            SetErrorHandler(errorLogger);
        }
        #endregion

        /// <summary>
        /// Gets or sets the max size of a backup file.
        /// </summary>
        /// <value>
        /// The max size of the backup file.
        /// </value>
        public long MaxBackupFileSize { get; set; }

        /// <summary>
        /// Gets or sets the backup password.
        /// </summary>
        /// <value>The last backup's password.</value>
        public string BackupUserDefinedPassword { get; set; }

        /// <summary>
        /// Gets the last performed backup.
        /// </summary>
        public IBackup LastBackup { get; private set; }

        /// <summary>
        /// Folder the backup is written to, used only while no destination Uri has been set.
        /// </summary>
        public DirectoryInfo BackupDestionationDirectory { get; set; }

        /// <summary>
        /// Null until BackupDestinationUri is assigned; ExecuteBackupAction checks it on every
        /// backup.
        /// </summary>
        private Uri _backupDestinationUri = null;

        /// <summary>
        /// Write-only; once non-null, backups go to this Uri instead of
        /// BackupDestionationDirectory.
        /// </summary>
        public Uri BackupDestinationUri
        {
            set { _backupDestinationUri = value; }
        }

        /// <summary>
        /// Creates the password protected zip backup of the group's files. The backup is written
        /// to the destination uri if one is set, otherwise to the backup destination directory.
        /// </summary>
        /// <param name="cGroup">The backup group.</param>
        private void ExecuteBackupAction(CGroup cGroup)
        {
            // The step is opened here, but on the normal path it is closed only in
            // LastBackup_CompressionFinished, so delete and replace groups keep waiting until the
            // tool reports that compression is complete.
            ExecutionStarted(ActionStep.CREATING_BACKUP);
            // With no scan results there is nothing to save; the step is finished at once, so
            // later delete and replace actions don't wait on it.
            if (_fileStates == null)
            {
                ExcecutionFinished(ActionStep.CREATING_BACKUP);
                return;
            }
            // Builds the list of files to save: every file state of the group, plus the file state
            // of each content state whose file is not already a file state of the group. For
            // example, file state A with content states on A and on B gives A and B, so a file
            // with content findings is saved whole before its content can be changed.
            var lstFileStatesToBackup = cGroup.States.GetListOfType<FileState>();
            var lstFileContentStates =
                cGroup.States.GetListOfType<FileContentState>().Where(
                    e => !lstFileStatesToBackup.Contains(e.FileState));
            var lstContainedFileStates = lstFileContentStates.Select(e => e.FileState).ToList();
            lstFileStatesToBackup.AddRange(lstContainedFileStates);
            // A destination Uri takes precedence over the destination directory.
            IBackup backupMethod = _backupDestinationUri == null
                                       ? new DotNetZipBackup(BackupDestionationDirectory)
                                       : new DotNetZipBackup(_backupDestinationUri);
            // Locked on this to match Abort, which reads the field under the same lock.
            lock (this)
            {
                _currentBackupOperation = backupMethod;
            }
            // The password set on the performer is used for this backup's archive.
            backupMethod.UserDefinedPassword = BackupUserDefinedPassword;
            // LastBackup is set before the run, so it refers to this backup even when RunBackup
            // throws.
            LastBackup = backupMethod;
            // These three handlers are removed in LastBackup_CompressionFinished, not in the
            // finally below, because completion can be reported after RunBackup returns.
            backupMethod.Compressing += InvokeCompressing;
            backupMethod.FileCompressionStarted += InvokeFileCompressionStarted;
            backupMethod.CompressionFinished += LastBackup_CompressionFinished;
            try
            {
                // The group is attached to the backup so the completion handler can find the
                // states to move and their target groups.
                backupMethod.BackupGroup = cGroup;
                backupMethod.FilesToBeSaved = lstFileStatesToBackup;
                // The completion handler, not the end of this call, moves the states and closes
                // CREATING_BACKUP.
                backupMethod.RunBackup(MaxBackupFileSize);
            }
            catch (Exception e)
            {
                // Backup errors are reported through ThreadException and not rethrown, so the
                // caller of ExecuteGroup continues with its next group.
                ThreadExceptionEventArgs args = new ThreadExceptionEventArgs(e);
                InvokeThreadExceptionEvent(args);
            }
            finally
            {
                // After clearing, Abort no longer reaches this backup.
                lock (this)
                {
                    _currentBackupOperation = null;
                }
            }
        }

        /// <summary>
        /// Runs on whichever thread the backup tool raises CompressionFinished. It sorts the backup
        /// group's states into their target groups, detaches the three handlers added by
        /// ExecuteBackupAction, raises the results event and closes CREATING_BACKUP, which releases
        /// any WaitForBackupCompression loop. The results event and the step end still happen when
        /// the sender is not an IBackup.
        /// </summary>
        private void LastBackup_CompressionFinished(object sender, EventArgs e)
        {
            var backupTool = sender as IBackup;
            if (backupTool != null)
            {
                MoveBackedUpStates(backupTool);
                backupTool.Compressing -= InvokeCompressing;
                backupTool.FileCompressionStarted -= InvokeFileCompressionStarted;
                backupTool.CompressionFinished -= LastBackup_CompressionFinished;
            }
            InvokeDataChangedEvent();
            ExcecutionFinished(ActionStep.CREATING_BACKUP);
        }

        private void MoveBackedUpStates(IBackup backupTool)
        {
            // Files the backup tool reports as failed, compared by file name; the saved names are
            // the files to be saved minus these, so a name in both lists counts as failed.
            var failedFiles = backupTool.GetListOfFailedFiles();
            var filesToBeSaved =
                backupTool.GetListOfFilesToBeSaved().Where(e => !failedFiles.Contains(e)).ToList();
            // A content state counts as failed when the name of its file is among the failed
            // files; every other content state of the backup group counts as saved.
            var failedFileContent =
                backupTool.BackupGroup.States.GetListOfType<FileContentState>().Where(
                    e => failedFiles.Contains(e.FileState.FileName)).ToList();
            var savedFileContent =
                backupTool.BackupGroup.States.GetListOfType<FileContentState>().Where(
                    e => !failedFileContent.Contains(e)).ToList();
            var files =
                backupTool.BackupGroup.States.GetListOfType<FileContentState>().Where(
                    e => !failedFileContent.Contains(e) && !savedFileContent.Contains(e)).ToList();

            // The three targets are configured on the backup group itself.
            CGroup successGroup = backupTool.BackupGroup.MoveToGroupAfterSuccess;
            CGroup failGroup = backupTool.BackupGroup.MoveToGroupAfterFailure;
            CGroup nothingGroup = backupTool.BackupGroup.MoveToGroupAfterNoResult;
            // Each backed-up file state of the backup group goes to the success group if its name
            // is among the saved files, to the failure group if its name failed, and otherwise to
            // the no-result group. Files saved only for their content findings stay where they
            // are.
            foreach (FileState state in backupTool.FilesToBeSaved)
            {
                var filename = state.FileName;
                // File states without a name are left in the backup group.
                if (string.IsNullOrEmpty(filename))
                {
                    continue;
                }
                bool found = false;
                // File states added only because of their content findings are not in the group's
                // states, so they are skipped here.
                if (backupTool.BackupGroup.States.Contains(state))
                {
                    if (filesToBeSaved.Contains(filename))
                    {
                        CGroup.MoveStateToNewGroup(state, backupTool.BackupGroup, successGroup);
                        found = true;
                    }
                    else if (failedFiles.Contains(filename))
                    {
                        CGroup.MoveStateToNewGroup(state, backupTool.BackupGroup, failGroup);
                        found = true;
                    }
                }
                // Reached for a state still in the group whose name is neither among the saved nor
                // the failed files; it then goes to the no-result group.
                if (!found && backupTool.BackupGroup.States.Contains(state))
                {
                    CGroup.MoveStateToNewGroup(state, backupTool.BackupGroup, nothingGroup);
                }
            }
            // Content states move after the file states. With failed files {B}, content states on
            // A and on B go to the success and the failure group respectively.
            foreach (FileContentState state in savedFileContent)
            {
                CGroup.MoveStateToNewGroup(state, backupTool.BackupGroup, successGroup);
            }
            foreach (FileContentState fileContentState in failedFileContent)
            {
                CGroup.MoveStateToNewGroup(fileContentState, backupTool.BackupGroup, failGroup);
            }
            foreach (FileContentState fileContentState in files)
            {
                CGroup.MoveStateToNewGroup(fileContentState, backupTool.BackupGroup, nothingGroup);
            }
        }

        /// <summary>
        /// Blocks the calling thread, checking every 250 ms, until CREATING_BACKUP is no longer
        /// running. It returns at once when no backup step is open, and it has no time limit, so it
        /// waits as long as the compression runs.
        /// </summary>
        private void WaitForBackupCompression()
        {
            bool stillCompressing;
            lock (_lstCurrentActions)
            {
                // The lock covers only the check, so ExcecutionFinished on another thread can
                // remove the step while this thread sleeps.
                stillCompressing = _lstCurrentActions.Contains(ActionStep.CREATING_BACKUP);
            }
            while (stillCompressing)
            {
                Thread.Sleep(250);
                lock (_lstCurrentActions)
                {
                    stillCompressing = _lstCurrentActions.Contains(ActionStep.CREATING_BACKUP);
                }
            }
        }
        /// <summary>
        /// Executes the change reg action.
        /// </summary>
        /// <param name="cGroup">The c group.</param>
        private void ExecuteChangeRegistryValuesAction(CGroup cGroup)
        {
            // Applies each registry data state of the group through a RegistryChangeHandler that
            // also receives all registry key states of the group. A state counts as succeeded when
            // StartExecution returns and as failed when it throws; the exception is logged and the
            // loop goes on.
            ExecutionStarted(ActionStep.CHANGING_REGISTRY_VALUES);
            CGroup newGroupSucceeded = cGroup.MoveToGroupAfterSuccess;
            CGroup newGroupFailed = cGroup.MoveToGroupAfterFailure;
            CGroup newGroupNothingHasBeenDone = cGroup.MoveToGroupAfterNoResult;
            List<RegistryDataState> lstSucceeded = new List<RegistryDataState>();
            List<RegistryDataState> lstFailed = new List<RegistryDataState>();
            List<RegistryDataState> lstNothingHasBeenDeleted = new List<RegistryDataState>();
            List<RegistryDataState> lstSates = cGroup.States.GetListOfType<RegistryDataState>();
            List<RegistryKeyState> lstKeyStates = cGroup.States.GetListOfType<RegistryKeyState>();

            foreach (RegistryDataState registryDataState in lstSates)
            {
                // After Abort the remaining states are not handled and stay in this group.
                if (_isProcessStopped)
                {
                    break;
                }
                try
                {
                    RegistryChangeHandler changeHandler = new RegistryChangeHandler(registryDataState, lstKeyStates);
                    changeHandler.StartExecution();
                    lstSucceeded.Add(registryDataState);
                }
                catch (Exception e)
                {
                    ErrorHandler.LogException(e);
                    lstFailed.Add(registryDataState);
                }
            }

            // States are moved only after all of them were handled.
            foreach (RegistryDataState state in lstSucceeded)
            {
                CGroup.MoveStateToNewGroup(state, cGroup, newGroupSucceeded);
            }
            foreach (RegistryDataState state in lstFailed)
            {
                CGroup.MoveStateToNewGroup(state, cGroup, newGroupFailed);
            }
            foreach (RegistryDataState state in lstNothingHasBeenDeleted)
            {
                CGroup.MoveStateToNewGroup(state, cGroup, newGroupNothingHasBeenDone);
            }
            // Results are raised before the step is closed; the results event is skipped if the
            // process was stopped.
            InvokeDataChangedEvent();
            ExcecutionFinished(ActionStep.CHANGING_REGISTRY_VALUES);
        }

        /// <summary>
        /// Static, shared by every performer and read by internal code; it is null until a
        /// constructor has run.
        /// </summary>
        internal static ErrorHandler ErrorHandler { get; private set; }

        private static void SetErrorHandler(ErrorHandler errorHandler)
        {
            ErrorHandler = errorHandler;
        }

        /// <summary>
        /// Runs only for instances that were not disposed, since Dispose suppresses finalization;
        /// it raises Disposed from the finalizer thread.
        /// </summary>
        ~ActionPerformer()
        {
            Dispose();
        }

        /// <summary>
        /// Wraps Execute for the thread pool: nothing waits on the work item, so any exception is
        /// turned into a ThreadException event instead of escaping the pool thread.
        /// </summary>
        private void AutoExecute(object syncObj)
        {
            try
            {
                Execute(syncObj);
            }
            catch (Exception ex)
            {
                ThreadExceptionEventArgs args = new ThreadExceptionEventArgs(ex);
                InvokeThreadExceptionEvent(args);
            }
        }

        /// <summary>
        /// Returns at once; the scan and, with auto-execution, every group action run on a pool
        /// thread without ignored pattern ids.
        /// </summary>
        public void ExecuteAsync(object synclock)
        {
            ThreadPool.QueueUserWorkItem(e => AutoExecute(synclock));
        }

        /// <summary>
        /// Sychronously searches for patterns and after finding all performes, if appropriate, the actions of the pattern groups.
        /// </summary>
        /// <param name="synclock">The syncLock which is lock when replacements are performed.</param>
        /// <param name="ignoredPatternIds">a dicitonary with the ids of patterns which should not be performed.</param>
        public void Execute(object synclock, IDictionary<long, bool> ignoredPatternIds = null)
        {
            // COMPLETE_PROCESS stays open until the finally below, across the scan and every
            // auto-executed group.
            ExecutionStarted(ActionStep.COMPLETE_PROCESS);
            try
            {
                // The stop flag is cleared before scanning, so an Abort during the scan cuts short
                // both the scan and the later group actions.
                _isProcessStopped = false;
                // The scan applies ignoredPatternIds to most pattern types; the auto-executed
                // groups below receive no ignored ids.
                PatternsScanResult results = ScanSystemForPatterns(ignoredPatternIds);

                _diskStates = results.DiskStates;
                _directoryStates = results.DirectoryStates;
                _fileStates = results.FileStates;
                _registryStates = results.RegistryStates;
                _dataStates = results.RegistryDataStates;
                _fileContentStates = results.FileContentStates;
                // Groups live in the same list as patterns and are picked out by type.
                List<CGroup> lstAllGroups = _lstPatterns.OfType<CGroup>().ToList();
                for (int i = 0; i < lstAllGroups.Count; i++)
                {
                    // Each group is emptied and refilled from this scan, so states from earlier
                    // runs or moves are dropped. A group receives every state whose pattern is
                    // mapped directly to it; for example, a group mapped to file pattern P1 and
                    // registry pattern R1 gets all file states of P1 and all registry key states
                    // of R1. A state whose pattern maps to two groups is added to both.
                    lstAllGroups[i].States.Clear();
                    // Only patterns mapped to the group itself are used here, although the scan
                    // also covered the patterns of child groups.
                    var lstPatterns = _groupPatternMapping.GetPatternsForGroup(lstAllGroups[i]);
                    var statesOfPattern = _fileStates.Where(e => lstPatterns.Contains(e.FilePattern)).ToList();
                    foreach (FileState state in statesOfPattern)
                    {
                        lstAllGroups[i].States.Add(state);
                    }
                    var lstDirPatterns =
                        _directoryStates.Where(e => lstPatterns.Contains(e.DirectoryPattern)).ToList();
                    foreach (DirectoryState state in lstDirPatterns)
                    {
                        lstAllGroups[i].States.Add(state);
                    }
                    var lstRegPatterns =
                        _registryStates.Where(e => lstPatterns.Contains(e.RegistryKeyPattern)).ToList();
                    foreach (RegistryKeyState state in lstRegPatterns)
                    {
                        lstAllGroups[i].States.Add(state);
                    }
                    var lstDataPatterns = _dataStates.Where(e => lstPatterns.Contains(e.Pattern)).ToList();
                    foreach (RegistryDataState state in lstDataPatterns)
                    {
                        lstAllGroups[i].States.Add(state);
                    }
                    var lstFileContentPatterns =
                        _fileContentStates.Where(e => lstPatterns.Contains(e.FileContentPattern)).ToList();
                    foreach (FileContentState state in lstFileContentPatterns)
                    {
                        lstAllGroups[i].States.Add(state);
                    }
                }
                // Results are raised once all groups are filled and before any action runs.
                InvokeDataChangedEvent();
                // Actions run in the order defined by ListOrderComparer.
                IComparer<CGroup> comparer = new ListOrderComparer();
                lstAllGroups.Sort(comparer);
                // Each group runs in turn with plain deletion and no ignored ids. A backup group
                // returns before its compression has finished, so the next delete or replace group
                // relies on WaitForBackupCompression.
                if (_shouldExecutingBeStartet)
                {
                    foreach (CGroup cGroup in lstAllGroups)
                    {
                        ExecuteGroup(synclock, cGroup, DeleteMethods.Deletion, null);
                    }
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Closes the step even when the scan or an action throws.
                ExcecutionFinished(ActionStep.COMPLETE_PROCESS);
            }
        }

        /// <summary>
        /// Instructs the patternPerformer to abort find process.
        /// </summary>
        public void Abort()
        {
            // The flag is set first so the loops stop at their next check even before the scanner
            // or backup is aborted. It is not cleared here; only the next Execute clears it, so
            // ExecuteGroup calls made after Abort skip their action.
            _isProcessStopped = true;
            // Both fields are read under lock(this), the lock used where they are assigned and
            // cleared. The same lock is held while a registry data factory executes or the
            // blacklist group is created, so Abort can wait for those.
            lock (this)
            {
                if (_currentScanner != null)
                {
                    _currentScanner.Abort();
                }
            }
            lock (this)
            {
                if (_currentBackupOperation != null)
                {
                    _currentBackupOperation.Abort();
                }
            }
        }

        /// <summary>
        /// Builds a WgoResults snapshot from every group in the pattern list, including the
        /// blacklist group once it exists, and the given state lists, then raises
        /// WashAndGoResultsCreated with it.
        /// </summary>
        private void InvokeDataChangedEvent(List<DiskState> diskStates, IEnumerable<DirectoryState> directoryStates, IEnumerable<FileState> fileStates, IEnumerable<FileContentState> fileContentStates, IEnumerable<RegistryKeyState> registryKeyStates)
        {
            List<CGroup> groups = _lstPatterns.OfType<CGroup>().ToList();
            WgoResults results = new WgoResults(groups, diskStates, directoryStates, fileStates, registryKeyStates, _groupPatternMapping);
            InvokeWashAndGoResultsCreated(results);
        }

        /// <summary>
        ///  Raises the <see cref="WashAndGoResultsCreated"/> event with the current results unless the process was stopped.
        /// </summary>
        private void InvokeDataChangedEvent()
        {
            // After Abort no results are published, even from the finally blocks of actions cut
            // short.
            if (!_isProcessStopped)
            {
                InvokeDataChangedEvent(_diskStates, _directoryStates, _fileStates, _fileContentStates, _registryStates);
            }
        }

        /// <summary>
        /// Raises Disposed and suppresses finalization so the finalizer does not raise it a second
        /// time; it releases nothing and can be called more than once, each call raising the event.
        /// </summary>
        public void Dispose()
        {
            InvokeDisposedEvent();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Executes the given group.
        /// </summary>
        /// <param name="synclock">the clock which is locked when Substitutions are made.
        /// Pass Null if properties have to be locked seperately.</param>
        /// <param name="cGroup">the group to be executed.</param>
        /// <param name="deleteMethod">specifies how files should be deleted.</param>
        private void ExecuteDeleteGroup(object synclock, CGroup cGroup, DeleteMethods deleteMethod)
        {
            // Held for the whole group, including the wait for backup compression.
            lock (_deleteLock)
            {
                // The deleted-entry count restarts for each group.
                _numberOfDeletedFiles = 0;
                // Files are to be saved before they are deleted, so deletion waits until any
                // running backup step has finished.
                WaitForBackupCompression();

                try
                {
                    // The step opens after the wait, so DELETING_FILES and CREATING_BACKUP are not
                    // open at the same time from this path.
                    ExecutionStarted(ActionStep.DELETING_FILES);
                    // States that Delete reports as removed go to the success group, the others to
                    // the failure group.
                    CGroup successfullyDeleted = cGroup.MoveToGroupAfterSuccess;
                    CGroup deletedWithErrors = cGroup.MoveToGroupAfterFailure;
                    List<FileState> fileStates = cGroup.States.GetListOfType<FileState>();
                    List<DirectoryState> directoryStates = cGroup.States.GetListOfType<DirectoryState>();
                    var fileContentStates = cGroup.States.GetListOfType<FileContentState>();
                    // Keeps only file states whose Pattern.Id differs from the Pattern.Id of every
                    // content state of the group; with no content states, All is true and every
                    // file state stays. File states left out here are neither deleted nor moved.
                    fileStates = fileStates.Where(e => fileContentStates.All(by => by.Pattern.Id != e.Pattern.Id)).ToList();
                    // Maps each name to all states that share it, for progress: a name counts as
                    // handled when the first of its states is handled.
                    IDictionary<string, IList<IDeletableState>> deletableFiles = new Dictionary<string, IList<IDeletableState>>();

                    // Lazy queries; they are enumerated only in the deletion loops, after the
                    // dictionary is built.
                    var fileStateQuery = fileStates.Where(e => e.IsUriState);
                    var fileStateQueryFalse = fileStates.Where(e => !e.IsUriState);
                    foreach (IDeletableState state in fileStates)
                    {
                        // Stopping while the dictionary is built leaves it incomplete; the
                        // deletion loops check the same flag and stop too.
                        if (_isProcessStopped)
                        {
                            break;
                        }
                        string name = state.GetName();
                        // A state already listed under its name is not added twice, so it gets
                        // only one DeletingData event.
                        if (deletableFiles.ContainsKey(name))
                        {
                            IList<IDeletableState> lstStates = deletableFiles[name];
                            if (!lstStates.Contains(state))
                            {
                                lstStates.Add(state);
                            }
                        }
                        else
                        {
                            deletableFiles.Add(name, new List<IDeletableState> { state });
                        }
                    }
                    // The array is reused below to order the directory deletions.
                    var directoryStateArray = directoryStates.ToArray();
                    foreach (IDeletableState state in directoryStateArray)
                    {
                        if (_isProcessStopped)
                        {
                            break;
                        }
                        string name = state.GetName();
                        if (deletableFiles.ContainsKey(name))
                        {
                            IList<IDeletableState> lstStates = deletableFiles[name];
                            if (!lstStates.Contains(state))
                            {
                                lstStates.Add(state);
                            }
                        }
                        else
                        {
                            deletableFiles.Add(name, new List<IDeletableState> { state });
                        }
                    }
                    // The progress denominator: distinct URI, local file and directory names. For
                    // example, 3 distinct paths and 2 distinct URIs give 5.
                    int numberOfStates = deletableFiles.Keys.Count;
                    // URI states are removed with Delete whatever deleteMethod is, before any
                    // local file.
                    foreach (IDeletableState state in fileStateQuery)
                    {
                        if (_isProcessStopped)
                        {
                            break;
                        }
                        try
                        {
                            bool successful = state.Delete();
                            // Moves the state out of this group into the success or failure group
                            // depending on the result of Delete.
                            CGroup.RemovePatternFromGroup(state, cGroup, successful ? successfullyDeleted : deletedWithErrors);
                        }
                        catch (FatalExecutionEngineException e)
                        {
                            ThreadExceptionEventArgs args = new ThreadExceptionEventArgs(e);
                            InvokeThreadExceptionEvent(args);
                        }
                        catch (Exception e)
                        {
                            ErrorHandler.LogException(e);
                        }
                        finally
                        {
                            // Progress is reported in finally, so a state that threw still counts
                            // as handled.
                            ReduceStates(deletableFiles, state, numberOfStates, state.GetName());
                        }
                    }
                    foreach (IDeletableState state in fileStateQueryFalse)
                    {
                        if (_isProcessStopped)
                        {
                            break;
                        }
                        try
                        {
                            bool successful;
                            // Plain deletion unless a shredding method is chosen; shredding uses
                            // synclock and falls back to Delete when it returns false, so success
                            // means either way removed the file.
                            if (deleteMethod == DeleteMethods.Deletion)
                            {
                                successful = state.Delete();
                            }
                            else
                            {
                                successful = state.DeleteWithShredder(deleteMethod, synclock);
                                if (!successful)
                                {
                                    successful = state.Delete();
                                }
                            }
                            CGroup.RemovePatternFromGroup(state, cGroup, successful ? successfullyDeleted : deletedWithErrors);
                        }
                        catch (FatalExecutionEngineException e)
                        {
                            ThreadExceptionEventArgs args = new ThreadExceptionEventArgs(e);
                            InvokeThreadExceptionEvent(args);
                        }
                        catch (Exception e)
                        {
                            ErrorHandler.LogException(e);
                        }
                        finally
                        {
                            ReduceStates(deletableFiles, state, numberOfStates, state.GetName());
                        }
                    }
                    // Directories go last, after all files, in the order returned by
                    // GetListSortedByPathLength.
                    IEnumerable<DirectoryState> listSortedByPathLength = DirectoryState.GetListSortedByPathLength(directoryStateArray);
                    foreach (IDeletableState state in listSortedByPathLength)
                    {
                        if (_isProcessStopped)
                        {
                            break;
                        }
                        try
                        {
                            bool successful = state.Delete();
                            CGroup.RemovePatternFromGroup(state, cGroup, successful ? successfullyDeleted : deletedWithErrors);
                        }
                        catch (FatalExecutionEngineException e)
                        {
                            ThreadExceptionEventArgs args = new ThreadExceptionEventArgs(e);
                            InvokeThreadExceptionEvent(args);
                        }
                        catch (Exception e)
                        {
                            ErrorHandler.LogException(e);
                        }
                        finally
                        {
                            ReduceStates(deletableFiles, state, numberOfStates, state.GetName());
                        }

                    }
                }
                catch (FatalExecutionEngineException e)
                {
                    // Catches failures outside the per-state handlers, such as while building the
                    // lists.
                    ErrorHandler.HandleFatalException(e);
                }
                catch (Exception ex)
                {
                    ThreadExceptionEventArgs args = new ThreadExceptionEventArgs(ex);
                    InvokeThreadExceptionEvent(args);
                }
                finally
                {
                    // The step is closed and results raised even if the group failed or was
                    // stopped; the results event itself stays silent while stopped.
                    ExcecutionFinished(ActionStep.DELETING_FILES);
                    InvokeDataChangedEvent();
                }
            }
        }

        /// <summary>
        /// Changes the lower number using the help of the dictionary and invokes the DeletingData event.
        /// </summary>
        /// <param name="deletableFiles">The deletable files.</param>
        /// <param name="state">The state.</param>
        /// <param name="numberOfStates">The number of states.</param>
        /// <param name="name">The name of the state.</param>
        private void ReduceStates(IDictionary<string, IList<IDeletableState>> deletableFiles, IDeletableState state, int numberOfStates, string name)
        {
            // Only the first state handled under a name finds the key; it removes the name and
            // reports every state stored under it, so the other states sharing that name report
            // nothing when they are handled later.
            if (deletableFiles.ContainsKey(name))
            {
                IList<IDeletableState> lstStates = deletableFiles[name];
                deletableFiles.Remove(name);
                foreach (IDeletableState fileState in lstStates)
                {
                    // Progress is the share of distinct names handled, truncated. With 3 names,
                    // after the first removal 2 remain: 1 * 100 / 3 = 33; after the last, 3 * 100
                    // / 3 = 100.
                    var deletedEntries = numberOfStates - deletableFiles.Keys.Count;
                    // Only states that expose countable entries add to the total; a state with
                    // NumberOfCountableEntries 12 adds 12.
                    ICountableEntriesState deleteState = fileState as ICountableEntriesState;
                    if (deleteState != null)
                    {
                        _numberOfDeletedFiles += deleteState.NumberOfCountableEntries;
                    }

                    byte percentage;
                    if (numberOfStates > 0)
                    {
                        // numberOfStates is positive whenever a key was found, since the key was
                        // counted in it.
                        percentage = (byte)(deletedEntries == 0 ? 0 : deletedEntries * 100 / numberOfStates);
                    }
                    else
                    {
                        percentage = 100;
                    }
                    // Each state under the name gets its own DeletingData event with the same
                    // percentage and the running total.
                    TracesDeletedEventArgs eventArgs = new TracesDeletedEventArgs(fileState, percentage, _numberOfDeletedFiles);
                    InvokeDataDeletionChangedEvent(eventArgs);
                }
            }
        }

        /// <summary>
        /// Executes the given group.
        /// </summary>
        /// <param name="synclock">the clock which is locked when Substitutions are made.
        /// Pass Null if properties have to be locked seperately.</param>
        /// <param name="cGroup">the group to be executed.</param>
        /// <param name="deleteMethod">specifies how files should be deleted.</param>
        /// <param name="ignoredPatternIds">the dicionary with paterns which should not be washed.</param>
        public void ExecuteGroup(object synclock, CGroup cGroup, DeleteMethods deleteMethod = DeleteMethods.Deletion, IDictionary<long, bool> ignoredPatternIds = null)
        {
            // A null group is ignored without any event or log entry.
            if (cGroup == null)
            {
                return;
            }
            // Ignored patterns are moved out before the action, so the action does not see their
            // states.
            if (ignoredPatternIds != null)
            {
                RemoveStatesOfPatternsToBeIgnored(cGroup, ignoredPatternIds);
            }
            // Each action logs its start, checks the stop flag and returns without logging its end
            // when stopped; DO_NOTHING and any value not listed do nothing.
            switch (cGroup.GroupAction)
            {
                case Action.BACKUP:
                    ErrorHandler.LogInfo("ActionPerformer.ExecuteGroup - Backup start");
                    if (_isProcessStopped)
                    {
                        return;
                    }
                    ExecuteBackupAction(cGroup);
                    ErrorHandler.LogInfo("ActionPerformer.ExecuteGroup - Backup finished");
                    break;
                case Action.DELETE:
                    ErrorHandler.LogInfo("ActionPerformer.ExecuteGroup - Delete start");
                    if (_isProcessStopped)
                    {
                        return;
                    }
                    ExecuteDeleteGroup(synclock, cGroup, deleteMethod);
                    ErrorHandler.LogInfo("ActionPerformer.ExecuteGroup - Delete finished");
                    break;
                case Action.REPLACE_REGEXES:
                    ErrorHandler.LogInfo("ActionPerformer.ExecuteGroup - Change Regex start");
                    if (_isProcessStopped)
                    {
                        return;
                    }
                    ExecuteReplaceRegexesAction(cGroup);
                    // After regex replacement the Windows Explorer cache is cleared, with failures
                    // passed to the error handler.
                    ChuckCore.Helpers.WindowsExplorerCalls.ClearWindowsExplorerCache(ErrorHandler);
                    ErrorHandler.LogInfo("ActionPerformer.ExecuteGroup - Change Regex finished");
                    break;
                case Action.CHANGE_REGISTRY_VALUES:
                    ErrorHandler.LogInfo("ActionPerformer.ExecuteGroup - Change Registry Entries start");
                    if (_isProcessStopped)
                    {
                        return;
                    }
                    // Registry changes are followed by the same Explorer cache clearing as regex
                    // replacement.
                    ExecuteChangeRegistryValuesAction(cGroup);
                    ChuckCore.Helpers.WindowsExplorerCalls.ClearWindowsExplorerCache(ErrorHandler);
                    ErrorHandler.LogInfo("ActionPerformer.ExecuteGroup - Change Registry Entries finished");
                    break;
                case Action.DO_NOTHING:
                    break;
            }
        }

        /// <summary>
        /// Creates a new group to which the states of patterns which are blacklisted should be moved.
        /// </summary>
        /// <param name="cGroup">The group which is currently being performed</param>
        /// <param name="ignoredPatternIds">A dictionary of blacklisted patterns whose id is the key.</param>
        private void RemoveStatesOfPatternsToBeIgnored(CGroup cGroup, IDictionary<long, bool> ignoredPatternIds)
        {
            // An empty dictionary leaves the group as it is and does not create the blacklist
            // group.
            if (ignoredPatternIds.Count == 0)
            {
                return;
            }
            CreateEasyBlacklistPatternIfNecessary();
            // The blacklist group itself is not filtered, so executing it does not move its states
            // onto itself.
            if (cGroup == _easyBlacklistPatternGroup)
            {
                return;
            }
            // The filtered list is materialized before moving, because each move changes the
            // group's states.
            var statesToMove = cGroup.States.GetCopyOfElements().Where(e => e.IsBlacklisted(ignoredPatternIds)).ToList();
            foreach (AbstractState state in statesToMove)
            {
                CGroup.MoveStateToNewGroup(state, cGroup, _easyBlacklistPatternGroup);
            }
        }

        /// <summary>
        /// Creates the blacklist group once, under lock(this), and appends it to the pattern list
        /// so later group listings and WgoResults include it. With no pattern list nothing is
        /// created and the flag stays false.
        /// </summary>
        private void CreateEasyBlacklistPatternIfNecessary()
        {
            lock (this)
            {
                if (_isEasyBlacklistPatternCreated)
                {
                    return;
                }
                if (_lstPatterns == null)
                {
                    return;
                }
                const string patternName = "Easy Blacklisted Patterns";
                CGroup blacklistPatternGroup = new CGroup(patternName, null);
                _lstPatterns.Add(blacklistPatternGroup);
                _easyBlacklistPatternGroup = blacklistPatternGroup;
                _isEasyBlacklistPatternCreated = true;
            }
        }

        /// <summary>
        /// Same as the four-argument form with no ignored pattern ids.
        /// </summary>
        public void ExecuteGroup(object synclock, CGroup cGroup, DeleteMethods deleteMethod)
        {
            ExecuteGroup(synclock, cGroup, deleteMethod, null);
        }

        /// <summary>
        /// Executes the group(s) with the name given as string.
        /// </summary>
        /// <param name="synclock">the clock which is locked when Substitutions are made.
        /// Pass Null if properties have to be locked seperately.</param>
        /// <param name="cGroupName">the groups name(s) to be executed.</param>
        /// <param name="deleteMethod">specifies how files should be deleted.</param>
        /// <param name="ignoredPatterns">the dicionary with patterns which shoudl not be washed.</param>
        public void ExecuteGroupWithName(object synclock, string cGroupName, DeleteMethods deleteMethod = DeleteMethods.Deletion, IDictionary<long, bool> ignoredPatterns = null)
        {
            // Copies the groups out of the shared pattern list, retrying after 300 ms when
            // enumeration throws; i runs from 0 to 3, so there are up to four tries and the fourth
            // failure is rethrown.
            CGroup[] allGroups = null;
            for (int i = 0; i <= 3; i++)
            {
                try
                {
                    allGroups = _lstPatterns.OfType<CGroup>().ToArray();
                }
                catch (Exception)
                {
                    if (i < 3)
                    {
                        System.Threading.Thread.Sleep(300);
                        continue;
                    }
                    throw;
                }
                break;
            }
            if (allGroups == null)
            {
                return;
            }
                // Runs every group whose name equals cGroupName exactly, so two groups with the
                // same name both run; a name matching none runs nothing but still raises results.
                for (int i = 0; i < allGroups.Count(); i++)
                {
                    CGroup current = allGroups[i];
                    if (current.Name.Equals(cGroupName))
                    {
                        ExecuteGroup(synclock, current, deleteMethod, ignoredPatterns);
                    }
                }
                InvokeDataChangedEvent();
                    
        }

        /// <summary>
        /// Executes the group(s) with the name given as string.
        /// </summary>
        /// <param name="synclock">the clock which is locked when Substitutions are made.
        /// Pass Null if properties have to be locked seperately.</param>
        /// <param name="cGroupName">the groups name(s) to be executed.</param>
        /// <param name="ignoredPatterns">the dicionary with patterns which shoudl not be washed.</param>
        public void ExecuteGroupWithName(object synclock, string cGroupName, IDictionary<long, bool> ignoredPatterns)
        {
            // Uses plain deletion.
            ExecuteGroupWithName(synclock, cGroupName, DeleteMethods.Deletion, ignoredPatterns);
        }

        /// <summary>
        /// Executes the given group asynchronously using the new CLR Threadpool.
        /// </summary>
        /// <param name="synclock">the object with which the thread is locked while cleaning.</param>
        /// <param name="cGroup">the group to be executed.</param>
        /// <param name="deleteMethod">specifies how files should be deleted.</param>
        public void ExecuteGroupAsync(object synclock, CGroup cGroup, DeleteMethods deleteMethod = DeleteMethods.Deletion)
        {
            // Queues the group on the thread pool and returns at once; no ignored pattern ids are
            // passed.
            ThreadPool.QueueUserWorkItem(e => ExecuteGroup(synclock, cGroup, deleteMethod, null));
        }

        /// <summary>
        /// Executes the replace regexes action.
        /// </summary>
        /// <param name="cGroup">The group.</param>
        private void ExecuteReplaceRegexesAction(CGroup cGroup)
        {
            // The step opens before the wait, so observers see replacement as running while a
            // backup still finishes.
            ExecutionStarted(ActionStep.REPLACING_FILE_CONTENTS);
            WaitForBackupCompression();
            if (cGroup.States != null)
            {
                // The callback reports each change through ChangingData; it is removed in finally
                // whether or not execution throws.
                AutoUpdate autoUpdate = new AutoUpdate(cGroup);
                autoUpdate.SetStateHasChangedDelegate(InvokeDataChangeCallback);
                try
                {
                    // StartExecution does the replacing; afterwards every state of the group is
                    // moved according to the sets AutoUpdate reports for its last run.
                    autoUpdate.StartExecution();
                    CGroup successfullyCleaned = cGroup.MoveToGroupAfterSuccess;
                    CGroup cleanedWithErrors = cGroup.MoveToGroupAfterFailure;
                    CGroup nothingCleaned = cGroup.MoveToGroupAfterNoResult;
                    List<AbstractState> lstStates = cGroup.States.GetCopyOfElements();
                    foreach (AbstractState state in lstStates)
                    {
                        if (_isProcessStopped)
                        {
                            break;
                        }
                        // The checks are ordered so later ones win: failure by default, then
                        // empty, then success, then failed. A state that is both successful and
                        // failed ends in the failure group, and one in no set goes there too.
                        CGroup newGroup = cleanedWithErrors;
                        if (autoUpdate.LastRunEmptyStates().Contains(state))
                        {
                            newGroup = nothingCleaned;
                        }
                        if (autoUpdate.LastRunSuccessful().Contains(state))
                        {
                            newGroup = successfullyCleaned;
                        }
                        if (autoUpdate.LastRunFailedStates().Contains(state))
                        {
                            newGroup = cleanedWithErrors;
                        }
                        DiskDataState diskDataState = state as DiskDataState;
                        // A disk data state with DeletePrevented is kept away from a target group
                        // whose action is DELETE by sending it to the failure group instead.
                        if (diskDataState != null && diskDataState.DeletePrevented == true && newGroup.GroupAction == Action.DELETE)
                        {
                            newGroup = cleanedWithErrors;
                        }
                        CGroup.MoveStateToNewGroup(state, cGroup, newGroup);
                    }
                }
                catch (Exception ex)
                {
                    // An exception is only logged; states not yet moved stay in this group.
                    ErrorHandler.LogException(ex);
                }
                finally
                {
                    autoUpdate.ResetStateHasChangedDelegate(InvokeDataChangeCallback);
                }
            }
            InvokeDataChangedEvent();
            ExcecutionFinished(ActionStep.REPLACING_FILE_CONTENTS);
        }

        #region scanner

        /// <summary>
        /// Sets a value indicating whether [do not use sqlite database].
        /// </summary>
        /// <value>
        /// <c>true</c> if [do not use SQLite database]; otherwise, <c>false</c>.
        /// </value>
        private bool do_not_use_Sqlite_database;
        /// <summary>
        /// Write-only; the value is inverted when handed to FileScanner, so true turns its SQLite
        /// use off.
        /// </summary>
        public bool DoNotUseSqliteDatabase
        {
            set { do_not_use_Sqlite_database = value; }
        }

        /// <summary>
        /// Gets the scan status.
        /// </summary>
        /// <value>
        /// The scan status.
        /// </value>
        public SystemScanStatus ScanStatus { get { return _systemScanStatus; } }

        private bool _useMemoryDatabaseWhenScanningDrives;
        /// <summary>
        /// Write-only; passed to each FileScanner created by ScanSystemForPatterns.
        /// </summary>
        public bool UseMemoryDatabaseWhenScanningDrives
        {
            set { _useMemoryDatabaseWhenScanningDrives = value; }
        }
        /// <summary>
        /// Scans the system for traces of the registered programs.
        /// </summary>
        public PatternsScanResult ScanSystemForPatterns(IDictionary<long, bool> ignoredPatternIds = null)
        {
            // Runs the phases in a fixed order, each inside its own step: disks and drive index,
            // files, directories, file content, registry keys, registry data; later phases use
            // earlier results. The drive, file, directory and content phases catch, log and report
            // their exceptions and the scan goes on with whatever lists exist, possibly null. The
            // two registry phases have no catch, so their exceptions reach the outer catch.
            List<DiskState> lstDisktStates = null;
            List<FileState> diskFileStates = null;
            List<DirectoryState> diskDirStates = null;
            List<RegistryKeyState> registryKeyStates = null;
            List<RegistryDataState> lstRegDataStates = null;
            List<FileContentState> lstFileContentStates = null;
            try
            {
                ExecutionStarted(ActionStep.SCANNING_FOR_SYSTEM_INFOS);
                // With no pattern list a default result is returned; the finally still closes the
                // step.
                if (_lstPatterns == null)
                {
                    return new PatternsScanResult();
                }
                List<CGroup> lstGroups = _lstPatterns.OfType<CGroup>().ToList();
                List<CPattern> lstPatterns = new List<CPattern>();
                // Collects the patterns of every group and of its child groups, each once. For
                // example, a group mapped to P1 and P2 with a child mapped to P2 and P3 gives P1,
                // P2, P3.
                foreach (CGroup group in lstGroups)
                {
                    var childPatterns = _groupPatternMapping.GetPatternsForGroup(group);
                    var uniquePatterns = childPatterns.Where(e => !lstPatterns.Contains(e)).ToList();
                    lstPatterns.AddRange(uniquePatterns);
                    var childGroup = group.GetAllChildGroups();
                    foreach (CGroup cGroup in childGroup)
                    {
                        var patternsOfGroup = _groupPatternMapping.GetPatternsForGroup(cGroup);
                        var uniqueChildPatterns = patternsOfGroup.Where(e => !lstPatterns.Contains(e)).ToList();
                        lstPatterns.AddRange(uniqueChildPatterns);
                    }
                }
                // Resets the search counter that ScanStatusChanged increments for each pattern.
                _systemScanStatus.NumberOfPerformedSeaches = 0;
                // The scanner serves the whole scan and is disposed at the end of the using block.
                using (FileScanner driveScanner = new FileScanner(ErrorHandler, _useMemoryDatabaseWhenScanningDrives, !do_not_use_Sqlite_database))
                {
                    // These two handlers bracket the READING_DISK_INFORMATION step and are removed
                    // before the content phase.
                    driveScanner.AddPrepareToScanHandler(CurrentDriveScannerScanningStarted);
                    driveScanner.AddIndexingFinishedHandler(CurrentDriveScannerScanningFinished);
                    try
                    {
                        lock (this)
                        {
                            _currentScanner = driveScanner;
                        }
                        ExecutionStarted(ActionStep.SCANNING_FOR_DRIVES);
                        List<CDiskPattern> lstDiskPatterns = lstPatterns.OfType<CDiskPattern>().ToList();
                        // The disk states found here are passed to the index and to the file and
                        // directory factories.
                        lstDisktStates = ScanAllDisks(lstDiskPatterns);

                        // Index progress goes to NumberFilesScannedChanged only during
                        // CreateIndex.
                        driveScanner.AddFileIndexUpdatedHandler(InvokeNumberFilesScannedChanged);
                        driveScanner.CreateIndex(lstDisktStates);
                        driveScanner.RemoveFileIndexUpdatedHandler(InvokeNumberFilesScannedChanged);
                    }
                    catch (Exception ex)
                    {
                        ErrorHandler.LogException("scanning for drives failed", ex);
                        InvokeThreadExceptionEvent(new ThreadExceptionEventArgs(ex));
                    }
                    finally
                    {
                        // The scanner is withdrawn from Abort once the index is built or has
                        // failed.
                        ExcecutionFinished(ActionStep.SCANNING_FOR_DRIVES);
                        lock (this)
                        {
                            _currentScanner = null;
                        }
                    }
                    try
                    {
                        ExecutionStarted(ActionStep.SCANNING_FOR_FILES);
                        List<CFilePattern> lstFilePatterns = lstPatterns.OfType<CFilePattern>().ToList();
                        var patterns = lstFilePatterns;
                        // Filtering happens only when ignored ids or a whitelist exist; then a
                        // pattern must be whitelisted, not blacklisted, and pass
                        // IsNeededKeyOrFileStringExisting.
                        if (ignoredPatternIds != null || _lstOnlySearchThesePatterns != null)
                        {
                            patterns = patterns.Where(e => e.IsWhitelisted(_lstOnlySearchThesePatterns) && !e.IsBlacklisted(ignoredPatternIds) && e.IsNeededKeyOrFileStringExisting()).ToList();
                        }
                        List<CFileContentPattern> lstFileContentPatterns = lstPatterns.OfType<CFileContentPattern>().ToList();
                        // Also returns the directory states found by the file factories through
                        // the out parameter.
                        diskFileStates = ScanFiles(patterns, lstDisktStates, out diskDirStates, driveScanner, lstFileContentPatterns);
                    }
                    catch (Exception ex)
                    {
                        ErrorHandler.LogException("scanning for directories failed", ex);
                        InvokeThreadExceptionEvent(new ThreadExceptionEventArgs(ex));
                    }
                    finally
                    {
                        ExcecutionFinished(ActionStep.SCANNING_FOR_FILES);
                    }
                    try
                    {
                        ExecutionStarted(ActionStep.SCANNING_FOR_DIRECTORIES);
                        List<CDirectoryPattern> lstDirPatterns = lstPatterns.OfType<CDirectoryPattern>().ToList();
                        List<CFilePattern> lstFiles = lstPatterns.OfType<CFilePattern>().ToList();
                        // Skips directory patterns listed as a parent directory of any file
                        // pattern.
                        var patterns = lstDirPatterns.Where(e => !lstFiles.Any(by => by.ParentDirectoryIds.Contains(e.Id)));
                        if (ignoredPatternIds != null || _lstOnlySearchThesePatterns != null)
                        {
                            patterns = patterns.Where(e => !e.IsBlacklisted(ignoredPatternIds) && e.IsWhitelisted(_lstOnlySearchThesePatterns) && e.IsNeededKeyOrFileStringExisting());
                        }
                        var lstDirPatternsOfType = patterns.ToList();
                        var directoryStates = ScanForDirectories(lstDirPatternsOfType, lstDisktStates, false, driveScanner);
                        // Directories found here are merged into the file phase's directory list,
                        // skipping ones already there; if the file phase produced no list they are
                        // not kept.
                        if (diskDirStates != null)
                        {
                            var lstDirStates = directoryStates.Where(e => !diskDirStates.Contains(e)).ToList();
                            diskDirStates.AddRange(lstDirStates);
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorHandler.LogException("scanning for directories failed", ex);
                        InvokeThreadExceptionEvent(new ThreadExceptionEventArgs(ex));
                    }
                    finally
                    {
                        ExcecutionFinished(ActionStep.SCANNING_FOR_DIRECTORIES);
                    }
                    driveScanner.RemovePrepareToScanHandler(CurrentDriveScannerScanningStarted);
                    driveScanner.RemoveIndexingFinishedHandler(CurrentDriveScannerScanningFinished);

                    try
                    {
                        ExecutionStarted(ActionStep.SCANNING_FOR_FILE_CONTENT);
                        List<CFileContentPattern> lstFileContentPatterns = lstPatterns.OfType<CFileContentPattern>().ToList();
                        var patterns = lstFileContentPatterns;
                        if (ignoredPatternIds != null || _lstOnlySearchThesePatterns != null)
                        {
                            // Content patterns are filtered by blacklist and whitelist only.
                            patterns = patterns.Where(e => !e.IsBlacklisted(ignoredPatternIds) && e.IsWhitelisted(_lstOnlySearchThesePatterns)).ToList();
                        }
                        lstFileContentStates = ScanFileContent(patterns, diskFileStates);
                        // File states whose pattern is the parent of a content pattern but that
                        // got no content state are dropped. For example, with parent pattern F
                        // matching files a and b and content found only in a, b is removed from
                        // the results and FileStateRemoved is raised for it.
                        List<FileState> foundNoRegexStates = new List<FileState>();
                        if (diskFileStates != null)
                        {
                            var fileStates = diskFileStates.Where(e => lstFileContentPatterns.Any(pattern => pattern.ParentFilePatternId == e.FilePattern.Id));
                            foundNoRegexStates.AddRange(fileStates);
                            var lstSelect = lstFileContentStates.Select(e => e.FileState);
                            foreach (FileState state in lstSelect)
                            {
                                foundNoRegexStates.Remove(state);
                            }
                            foreach (FileState state in foundNoRegexStates)
                            {
                                diskFileStates.Remove(state);
                                InvokeFileStateRemovedInUI(state);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorHandler.LogException("scanning for file content failed", ex);
                        InvokeThreadExceptionEvent(new ThreadExceptionEventArgs(ex));
                    }
                    finally
                    {
                        ExcecutionFinished(ActionStep.SCANNING_FOR_FILE_CONTENT);
                    }
                    try
                    {
                        ExecutionStarted(ActionStep.SCANNING_FOR_REGISTRY_KEYS);
                        List<CRegistryPattern> lstRegistryPatterns = lstPatterns.OfType<CRegistryPattern>().ToList();
                        var patterns = lstRegistryPatterns;
                        if (ignoredPatternIds != null || _lstOnlySearchThesePatterns != null)
                        {
                            patterns = patterns.Where(e => !e.IsBlacklisted(ignoredPatternIds) && e.IsWhitelisted(_lstOnlySearchThesePatterns)).ToList();
                        }
                        // Registry key patterns get the same blacklist and whitelist filter as
                        // content patterns.
                        registryKeyStates = ScanForRegistryKeys(patterns);
                    }
                    finally
                    {
                        ExcecutionFinished(ActionStep.SCANNING_FOR_REGISTRY_KEYS);
                    }
                    try
                    {
                        ExecutionStarted(ActionStep.SCANNING_FOR_REGISTRY_DATA);
                        List<CRegistryDataPattern> lstRegistryDataPatterns = lstPatterns.OfType<CRegistryDataPattern>().ToList();
                        // Every state found so far is offered to the registry data factories as a
                        // possible reference.
                        List<AbstractState> lstReferencedKeys = new List<AbstractState>();
                        if (lstDisktStates != null)
                        {
                            lstReferencedKeys.AddRange(lstDisktStates);
                        }
                        if (diskFileStates != null)
                        {
                            lstReferencedKeys.AddRange(diskFileStates);
                        }
                        if (diskDirStates != null)
                        {
                            lstReferencedKeys.AddRange(diskDirStates);
                        }
                        if (registryKeyStates != null)
                        {
                            lstReferencedKeys.AddRange(registryKeyStates);
                        }
                        if (lstFileContentStates != null)
                        {
                            lstReferencedKeys.AddRange(lstFileContentStates);
                        }
                        var patterns = lstRegistryDataPatterns;

                        // Registry data patterns are filtered by the whitelist only; ignored ids
                        // are not applied to them.
                        if (_lstOnlySearchThesePatterns != null)
                        {
                            patterns = patterns.Where(e => e.IsWhitelisted(_lstOnlySearchThesePatterns)).ToList();
                        }
                        lstRegDataStates = ScanForRegistryData(patterns, registryKeyStates, lstReferencedKeys);
                    }
                    finally
                    {
                        ExcecutionFinished(ActionStep.SCANNING_FOR_REGISTRY_DATA);
                    }
                    // The scanner's results are discarded before it is disposed.
                    driveScanner.DiscardResults();
                }
            }
            catch (Exception ex)
            {
                // On any escaping exception all lists are dropped, the exception is logged and
                // reported, and it is rethrown to the caller.
                lstDisktStates = null;
                diskDirStates = null;
                diskFileStates = null;
                registryKeyStates = null;
                lstRegDataStates = null;
                lstFileContentStates = null;
                ThreadExceptionEventArgs args = new ThreadExceptionEventArgs(ex);
                InvokeThreadExceptionEvent(args);
                throw ex;
            }
            finally
            {
                ExcecutionFinished(ActionStep.SCANNING_FOR_SYSTEM_INFOS);               
            }
            // Reached only when nothing escaped; phases that failed inside their own catch leave
            // their list null or partial.
            return new PatternsScanResult(lstDisktStates, diskDirStates, diskFileStates, lstFileContentStates, registryKeyStates, lstRegDataStates);
        }

        /// <summary>
        /// Scans for registry data.
        /// </summary>
        /// <param name="dataPatterns">The data patterns.</param>
        /// <param name="registryKeys">The registry keys.</param>
        /// <param name="referencedKeys">The states which may be referenced by the data patterns.</param>
        /// <returns></returns>
        private List<RegistryDataState> ScanForRegistryData(List<CRegistryDataPattern> dataPatterns, List<RegistryKeyState> registryKeys, List<AbstractState> referencedKeys)
        {
            ParallelOptions opt = new ParallelOptions();
            // Runs the patterns in parallel, at most 11 at a time.
            opt.MaxDegreeOfParallelism = 11;
            List<RegistryDataState> lstDataStates = new List<RegistryDataState>();
            int i = 0;
            int size = dataPatterns.Count;
            Parallel.ForEach(dataPatterns, opt, (CRegistryDataPattern state, ParallelLoopState loopState) =>
            {
                // Returning ends only this iteration; once stopped, every later iteration returns
                // at once.
                if (_isProcessStopped)
                {
                    return;
                }
                // Interlocked gives each pattern a distinct position from 1 to size.
                ScanStatusChanged(state, size, Interlocked.Increment(ref i));
                ScanForRegistryData(state, registryKeys, lstDataStates, referencedKeys);
            });
            return lstDataStates;
        }

        /// <summary>
        /// Scans the file content.
        /// </summary>
        /// <param name="patterns">The patterns.</param>
        /// <param name="fileStates">The file states.</param>
        /// <returns></returns>
        private List<FileContentState> ScanFileContent(IEnumerable<CFileContentPattern> patterns, List<FileState> fileStates)
        {
            ParallelOptions opt = new ParallelOptions();
            // Same parallel layout as the registry data scan: up to 11 patterns at once, a shared
            // list guarded by a lock, and a stop check per iteration.
            opt.MaxDegreeOfParallelism = 11;

            List<FileContentState> lstState = new List<FileContentState>();
            int i = 0;
            // Count enumerates the patterns once before the loop.
            int size = patterns.Count();
            Parallel.ForEach(patterns, opt, (CFileContentPattern pattern, ParallelLoopState loopState) =>
            {
                if (_isProcessStopped)
                {
                    return;
                }
                ScanStatusChanged(pattern, size, Interlocked.Increment(ref i));
                ScanFileContent(pattern, fileStates, lstState);
            });            
            return lstState;
        }

        private void ScanFileContent(CFileContentPattern pattern, List<FileState> fileStates, List<FileContentState> lstStates)
        {
            // One factory per pattern; its handlers are attached for this run and detached in
            // finally, and exceptions are reported rather than thrown so the other iterations
            // continue.
            FileContentStateFactory factory = new FileContentStateFactory(pattern, fileStates);
            try
            {
                factory.StatusChanged += FileContentScanStatusChanged;
                factory.StateCreated += InvokeFileContenStateCreatedInUI;
                factory.StateCouldNotBeCreated += InvokeFileContentStateRemovedInUI;
                factory.ThreadException += ScanForFileContentThreadException;
                factory.Execute();
                // The shared list is locked because iterations add to it from several threads.
                lock (lstStates)
                {
                    lstStates.AddRange(factory.States);
                }

            }
            catch (Exception e)
            {
                InvokeThreadExceptionEvent(new ThreadExceptionEventArgs(e));
            }
            finally
            {
                factory.StatusChanged -= FileContentScanStatusChanged;
                factory.StateCreated -= InvokeFileContenStateCreatedInUI;
                factory.StateCouldNotBeCreated -= InvokeFileContentStateRemovedInUI;
                factory.ThreadException -= ScanForFileContentThreadException;
            }
        }

        /// <summary>
        /// Handles the ThreadException event of the ScanForFileContentThreadException control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Threading.ThreadExceptionEventArgs"/> instance containing the event data.</param>
        private void ScanForFileContentThreadException(object sender, ThreadExceptionEventArgs e)
        {
            // Forwards exceptions raised inside content factories to ThreadException.
            InvokeThreadExceptionEvent(e);
        }

        /// <summary>
        /// Handles the ThreadException event of the ScanForRegistryDataThreadException control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Threading.ThreadExceptionEventArgs"/> instance containing the event data.</param>
        private void ScanForRegistryDataThreadException(object sender, ThreadExceptionEventArgs e)
        {
            // Forwards exceptions raised inside registry data factories to ThreadException.
            InvokeThreadExceptionEvent(e);
        }

        /// <summary>
        /// Scans for registry data with the given pattern and registryKeys.
        /// </summary>
        /// <param name="pattern">The pattern.</param>
        /// <param name="registryKeys">The registry keys.</param>
        /// <param name="lstStates">The LST states.</param>
        /// <param name="referencedKeys">The states which may be referenced by the pattern.</param>
        private void ScanForRegistryData(CRegistryDataPattern pattern, List<RegistryKeyState> registryKeys, List<RegistryDataState> lstStates, List<AbstractState> referencedKeys)
        {
            RegistryDataStateFactory factory = new RegistryDataStateFactory(pattern, registryKeys, referencedKeys);
            try
            {
                factory.StatusChanged += RegistryDataScanStatusChanged;
                factory.StateCreated += InvokeRegistryDataStateCreatedInUI;
                factory.StateCouldNotBeCreated += InvokeRegistryDataStateRemovedInUI;
                factory.ThreadException += ScanForRegistryDataThreadException;
                lock (this)
                {
                    // The factory runs under lock(this), so registry data factories run one at a
                    // time despite the parallel loop, and Abort waits while one runs.
                    factory.Execute();
                }
                // Adding results takes a separate lock on the shared list.
                lock (lstStates)
                {
                    lstStates.AddRange(factory.States);
                }
            }
            catch (Exception e)
            {
                InvokeThreadExceptionEvent(new ThreadExceptionEventArgs(e));
            }
            finally
            {
                factory.StatusChanged -= RegistryDataScanStatusChanged;
                factory.StateCreated -= InvokeRegistryDataStateCreatedInUI;
                factory.StateCouldNotBeCreated  -= InvokeRegistryDataStateRemovedInUI;
                factory.ThreadException -= ScanForRegistryDataThreadException;
            }
        }

        /// <summary>
        /// Scans for registry keys with to the given RegistryPattern and returns a list of the RegistryKeyStates.
        /// </summary>
        /// <param name="pattern">The CRegistryPattern with which the registry should be scanned.</param>
        /// <returns></returns>
        private List<RegistryKeyState> ScanForRegistryKeys(IEnumerable<CRegistryPattern> pattern)
        {
            // Scans one pattern at a time on the calling thread. Exceptions are not caught, so a
            // failing factory ends this phase and reaches the outer catch of
            // ScanSystemForPatterns.
            List<RegistryKeyState> lstStates = new List<RegistryKeyState>();
            foreach (CRegistryPattern filePattern in pattern)
            {
                if (_isProcessStopped)
                {
                    break;
                }
                // The registry overload of ScanStatusChanged increments the counter but writes no
                // console status.
                ScanStatusChanged(filePattern);
                RegistryKeyStateFactory factory = new RegistryKeyStateFactory(filePattern, _lstSearchExceptions);
                try
                {
                    factory.StatusChanged += RegistryKeyScanStatusChanged;
                    factory.StateCreated += InvokeKeyStateCreatedInUI;
                    factory.StateCouldNotBeCreated += InvokeKeyStateRemovedInUI;
                    factory.Execute();
                    lstStates.AddRange(factory.States);
                }
                finally
                {
                    factory.StatusChanged -= RegistryKeyScanStatusChanged;
                    factory.StateCreated -= InvokeKeyStateCreatedInUI;
                    factory.StateCouldNotBeCreated -= InvokeKeyStateRemovedInUI;
                }
            }
            return lstStates;
        }

        /// <summary>
        /// Scans the given file states for reocurring files and directories.
        /// </summary>
        /// <param name="filePatterns">The file patterns.</param>
        /// <param name="diskStates">The lst disk states.</param>
        /// <param name="directories">The directories.</param>
        /// <param name="driveScanner">The drive scanner.</param>
        /// <param name="fileContentPatterns">The file content patterns.</param>
        /// <returns></returns>
        private List<FileState> ScanFiles(IEnumerable<CFilePattern> filePatterns, List<DiskState> diskStates, out List<DirectoryState> directories, FileScanner driveScanner, List<CFileContentPattern> fileContentPatterns)
        {
            // Runs the file patterns in parallel, at most 11 at a time, and returns the file
            // states while handing the collected directory states back through directories.
            ParallelOptions opt = new ParallelOptions();
            opt.MaxDegreeOfParallelism = 11;
            List<FileState> lstStates = new List<FileState>();
            List<DirectoryState> lstDiskStates = new List<DirectoryState>();

            int i = 0;
            int size = filePatterns.Count();
            Parallel.ForEach(filePatterns, opt, (CFilePattern pattern, ParallelLoopState loopState) =>
            {
             
                if (_isProcessStopped)
                {
                    return;
                }
                ScanStatusChanged(pattern, size, Interlocked.Increment(ref i));
                ScanFiles(pattern, diskStates, driveScanner, fileContentPatterns, lstDiskStates, lstStates);
            });
            directories = lstDiskStates;
            return lstStates;

        }

        private void ScanFiles(CFilePattern pattern, List<DiskState> diskStates, FileScanner driveScanner, List<CFileContentPattern> fileContentPatterns, List<DirectoryState> lstDiskStates, List<FileState> lstStates)
        {
            // Each factory gets the disk states, the search exceptions, the shared scanner and the
            // content patterns.
            FileStateFactory factory = new FileStateFactory(pattern, diskStates, _lstSearchExceptions, driveScanner, fileContentPatterns);
            try
            {
                factory.StatusChanged += FileScanStatusChanged;
                factory.StateCreated += InvokeFileStateCreatedInUI;
                factory.StateCouldNotBeCreated += InvokeFileStateNotCreatedInUI;
                factory.Execute();
                // The two shared lists have separate locks, so file states and directory states
                // from different threads are added independently.
                lock (lstStates)
                {
                    lstStates.AddRange(factory.States);
                }
                lock (lstDiskStates)
                {
                    lstDiskStates.AddRange(factory.DirectoryStates);
                }
            }
            catch (Exception e)
            {
                InvokeThreadExceptionEvent(new ThreadExceptionEventArgs(e));
            }
            finally
            {
                factory.StatusChanged -= FileScanStatusChanged;
                factory.StateCreated -= InvokeFileStateCreatedInUI;
                factory.StateCouldNotBeCreated -= InvokeFileStateNotCreatedInUI;
            }
        }

        /// <summary>
        /// Scans for directories and filters the directory states in case that the directory may not be deleted.
        /// </summary>
        /// <param name="directoryPatterns">The directory patterns with which the directories should be scanned.</param>
        /// <param name="lstDiskStates">The LST disk states.</param>
        /// <param name="shouldScan">if set to <c>true</c> [should scan].</param>
        /// <param name="driveScanner">The drive scanner.</param>
        /// <returns></returns>
        private IEnumerable<DirectoryState> ScanForDirectories(IEnumerable<CDirectoryPattern> directoryPatterns, List<DiskState> lstDiskStates, bool shouldScan, FileScanner driveScanner)
        {
            // Scans the patterns one after another; exceptions are reported per pattern and the
            // loop goes on.
            List<DirectoryState> lstStates = new List<DirectoryState>();
            foreach (CDirectoryPattern filePattern in directoryPatterns)
            {
                if (_isProcessStopped)
                {
                    break;
                }
                DirectoryStateFactory factory = new DirectoryStateFactory(filePattern, lstDiskStates, shouldScan, driveScanner);
                try
                {
                    factory.StatusChanged += DirectoryScanStatusChanged;
                    factory.StateCreated += InvokeDirectoryStateCreatedInUI;
                    factory.StateCouldNotBeCreated += InvokeDirectoryStateRemovedInUI;
                    factory.Execute();
                    // Only the first factory that runs without throwing is given the caller's
                    // shouldScan; every later one gets false.
                    shouldScan = false;
                    lstStates.AddRange(factory.States);
                }
                catch (Exception e)
                {
                    InvokeThreadExceptionEvent(new ThreadExceptionEventArgs(e));
                }
                finally
                {
                    factory.StatusChanged -= DirectoryScanStatusChanged;
                    factory.StateCreated -= InvokeDirectoryStateCreatedInUI;
                    factory.StateCouldNotBeCreated -= InvokeDirectoryStateRemovedInUI;
                }
            }
            return lstStates;
        }

        /// <summary>
        /// Scans all the disks in the given diskPatterns
        /// </summary>
        /// <param name="diskPatterns">all disks which are of interest</param>
        /// <returns>List with the states of the disks</returns>
        private List<DiskState> ScanAllDisks(IEnumerable<CDiskPattern> diskPatterns)
        {
            // Scans one disk pattern at a time. A factory exception is not caught here and ends
            // the drive phase in ScanSystemForPatterns, leaving the disk list null.
            List<DiskState> lstStates = new List<DiskState>();
            foreach (CDiskPattern diskPattern in diskPatterns)
            {
                if (_isProcessStopped)
                {
                    break;
                }
                DiskStateFactory factory = new DiskStateFactory(diskPattern);
                try
                {
                    factory.StatusChanged += DiskScanStatusChanged;
                    factory.StateCreated += InvokeDiskStateCreatedInUI;
                    factory.StateCouldNotBeCreated += InvokeDiskStateRemovedInUI;
                    factory.Execute();
                    lstStates.AddRange(factory.States);
                }
                finally
                {
                    factory.StatusChanged -= DiskScanStatusChanged;
                    factory.StateCreated -= InvokeDiskStateCreatedInUI;
                    factory.StateCouldNotBeCreated -= InvokeDiskStateRemovedInUI;
                }
            }
            return lstStates;
        }

        #region event notifications
        /// <summary>
        /// Raises the <see cref="Disposed"/> event.
        /// </summary>
        private void InvokeDisposedEvent()
        {
            // Raised synchronously whatever InvokeEventsSynchronus is; a handler's exception is
            // logged through the static ErrorHandler.
            if (Disposed != null)
            {
                try
                {
                    EventArgs args = new EventArgs();
                    Disposed(this, args);

                }
                catch (Exception ex)
                {
                    ErrorHandler.LogException(ex);
                }
            }
        }


        /// <summary>
        /// Invokes the data changed event.
        /// </summary>
        /// <param name="e">The <see cref="TracesDeletedEventArgs"/> instance containing the event data.</param>
        private void InvokeDataChangedEvent(TracesDeletedEventArgs e)
        {
            // The delegate is copied to a local first, so a handler removed after the null check
            // cannot cause a call on null, and a queued call uses that same copy. With
            // asynchronous events, handlers run on pool threads in no set order.
            EventHandler<TracesDeletedEventArgs> temp = ChangingData;
            if (temp == null)
            {
                return;
            }
            if (InvokeEventsSynchronus)
            {
                temp(this, e);
            }
            else
            {
                ThreadPool.QueueUserWorkItem(
                    e2 =>
                    {
                        temp(this, e);
                    });
            }


        }

        /// <summary>
        /// Invokes the data deletion changed event.
        /// </summary>
        /// <param name="e">The instance containing the event data.</param>
        private void InvokeDataDeletionChangedEvent(TracesDeletedEventArgs e)
        {
            // Same copy-then-invoke pattern as the ChangingData invoker.
            EventHandler<TracesDeletedEventArgs> temp = DeletingData;
            if (temp == null)
            {
                return;
            }
            if (InvokeEventsSynchronus)
            {
                temp(this, e);
            }
            else
            {
                ThreadPool.QueueUserWorkItem(
                    e2 =>
                        {
                            temp(this, e);
                        });
            }
        }

        /// <summary>
        /// Invokes the file compression started event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void InvokeFileCompressionStarted(object sender, FileNameEventArgs e)
        {
            // Adapter from the backup tool's event to this class's FileCompressionStarted.
            InvokeFileCompressionStarted(e);
        }

        /// <summary>
        /// Handles the Compressing event of the lastBackup control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void InvokeCompressing(object sender, ProgressEventArgs e)
        {
            // Adapter from the backup tool's progress event to this class's Compressing.
            InvokeCompressing(e);
        }

        /// <summary>
        /// Invokes the file compression started event.
        /// </summary>
        /// <param name="fileNameEventArgs">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void InvokeFileCompressionStarted(FileNameEventArgs fileNameEventArgs)
        {
            EventHandler<FileNameEventArgs> temp = FileCompressionStarted;
            if (temp == null)
            {
                return;
            }
            if (InvokeEventsSynchronus)
            {
                temp(this, fileNameEventArgs);
            }
            else
            {
                ThreadPool.QueueUserWorkItem(
                    e2 =>
                    {
                        temp(this, fileNameEventArgs);
                    });
            }
        }

        /// <summary>
        /// Invokes the Compressing event.
        /// </summary>
        /// <param name="progressEventArgs">The <see cref="SevenZip.ProgressEventArgs"/> instance containing the event data.</param>
        private void InvokeCompressing(ProgressEventArgs progressEventArgs)
        {
            EventHandler<ProgressEventArgs> temp = Compressing;
            if (temp == null)
            {
                return;
            }
            if (InvokeEventsSynchronus)
            {
                temp(this, progressEventArgs);
            }
            else
            {
                ThreadPool.QueueUserWorkItem(
                    e2 =>
                    {
                        temp(this, progressEventArgs);
                    });
            }
        }

        /// <summary>
        /// Invokes the thread exception event.
        /// </summary>
        /// <param name="args">the information about the exception thrown by the thread.</param>
        private void InvokeThreadExceptionEvent(ThreadExceptionEventArgs args)
        {
            // Logs first, so every reported exception is recorded even with no subscriber.
            ErrorHandler.LogException("Threadexception", args.Exception);
            ThreadExceptionEventHandler temp = ThreadException;
            if (temp == null)
            {
                return;
            }
            if (InvokeEventsSynchronus)
            {
                temp(this, args);
            }
            else
            {
                ThreadPool.QueueUserWorkItem(
                    e2 =>
                    {
                        temp(this, args);
                    });
            }
        }
        /// <summary>
        /// Invokes the execution started.
        /// </summary>
        /// <param name="actionStep">The action step.</param>
        private void ExecutionStarted(ActionStep actionStep)
        {
            // Adding is idempotent: starting a step that is already running keeps one entry but
            // raises ActionStarted again. Since a step is held once, two overlapping runs of the
            // same step are both ended by the first ExcecutionFinished.
            lock (_lstCurrentActions)
            {
                if (!_lstCurrentActions.Contains(actionStep))
                {
                    _lstCurrentActions.Add(actionStep);
                }
            }
            ActionStepChanged temp = ActionStarted;
            if (temp == null)
            {
                return;
            }
            if (InvokeEventsSynchronus)
            {
                temp(actionStep);
            }
            else
            {
                ThreadPool.QueueUserWorkItem(e2 =>
                {
                    temp(actionStep);
                });
            }


        }

        /// <summary>
        /// Excecutions the finished.
        /// </summary>
        /// <param name="actionStep">The action step.</param>
        private void ExcecutionFinished(ActionStep actionStep)
        {
            // Removing a step that is not running changes nothing, yet ActionFinished is still
            // raised.
            lock (_lstCurrentActions)
            {
                if (_lstCurrentActions.Contains(actionStep))
                {
                    _lstCurrentActions.Remove(actionStep);
                }
            }
            ActionStepChanged temp = ActionFinished;
            if (temp == null)
            {
                return;
            }
            if (InvokeEventsSynchronus)
            {
                temp(actionStep);
            }
            else
            {
                ThreadPool.QueueUserWorkItem(e2 => temp(actionStep));
            }
        }

        /// <summary>
        /// Raises the WashAndGoResultsCreated event.
        /// </summary>
        /// <param name="e">The <see cref="WgoResults"/> instance containing the event data.</param>
        private void InvokeWashAndGoResultsCreated(WgoResults e)
        {
            // Delivers the snapshot; with asynchronous events a queued call may run after later
            // snapshots were built.
            WashAndGoResultsCreated temp = WashAndGoResultsCreated;
            if (temp == null)
            {
                return;
            }
            if (InvokeEventsSynchronus)
            {
                temp(e);
            }
            else
            {
                ThreadPool.QueueUserWorkItem(e2 => temp(e));
            }
        }


        #region delegateInvoking for InsertingInUI

        /// <summary>
        /// Raised for each file state a file factory creates, through InvokeFileStateCreatedInUI.
        /// </summary>
        public event StateFactory<CFilePattern,FileState>.DStateCreated FileStateCreated;

        /// <summary>
        /// Handles the StateCreated event of the factory control.
        /// </summary>
        /// <param name="e">The created file state.</param>
        private void InvokeFileStateCreatedInUI(FileState e)
        {
            StateFactory<CFilePattern,FileState>.DStateCreated tempEvent = FileStateCreated;
            if (tempEvent == null)
            {
                return;
            }
            if (InvokeEventsSynchronus)
            {
                tempEvent(e);
            }
            else
            {
                ThreadPool.QueueUserWorkItem(o =>
                {
                    tempEvent(e);
                });
            }
        }

        /// <summary>
        /// Raised for each file content state a content factory creates.
        /// </summary>
        public event StateFactory<CFileContentPattern,FileContentState>.DStateCreated FileContentStateCreated;

        /// <summary>
        /// Handles the FileContentStateCreated event of the factory control.
        /// </summary>
        /// <param name="e">The created file content state.</param>
        private void InvokeFileContenStateCreatedInUI(FileContentState e)
        {
            StateFactory<CFileContentPattern,FileContentState>.DStateCreated tempEvent = FileContentStateCreated;
            if (tempEvent == null)
            {
                return;
            }
            if (InvokeEventsSynchronus)
            {
                tempEvent(e);
            }
            else
            {
                ThreadPool.QueueUserWorkItem(o =>
                {
                    tempEvent(e);
                });
            }
        }

        /// <summary>
        /// Raised for file states dropped after the content phase; it reuses the created-delegate
        /// type.
        /// </summary>
        public event StateFactory<CFilePattern,FileState>.DStateCreated FileStateRemoved;

        /// <summary>
        /// Invokes the file state removed event in UI.
        /// </summary>
        /// <param name="e">The file state.</param>
        private void InvokeFileStateRemovedInUI(FileState e)
        {
            StateFactory<CFilePattern,FileState>.DStateCreated temp = FileStateRemoved;
            if (temp == null)
            {
                return;
            } 
            if (InvokeEventsSynchronus)
            {
                temp(e);
            }
            else
            {
                ThreadPool.QueueUserWorkItem(o =>
                {
                    temp(e);
                });
            }
        }

        /// <summary>
        /// Raised with index progress while the drive scanner builds its index.
        /// </summary>
        public event EventHandler<CreatingDatabaseEventArgs> NumberFilesScannedChanged;

        /// <summary>
        /// Raised for each registry key state a key factory creates.
        /// </summary>
        public event StateFactory<CRegistryPattern,RegistryKeyState>.DStateCreated RegistryKeyStateCreated;


        /// <summary>
        /// Invokes the key state created in Gui.
        /// </summary>
        /// <param name="e">The registry key statle.</param>
        private void InvokeKeyStateCreatedInUI(RegistryKeyState e)
        {
            StateFactory<CRegistryPattern,RegistryKeyState>.DStateCreated temp = RegistryKeyStateCreated;

            if (temp == null)
            {
                return;
            }
            if (InvokeEventsSynchronus)
            {
                temp(e);
            }
            else
            {
                ThreadPool.QueueUserWorkItem(o =>
                {
                    temp(e);
                });
            }
        }

        /// <summary>
        /// Invokes the number files scanned changed.
        /// </summary>
        /// <param name="e">The e.</param>
        public void InvokeNumberFilesScannedChanged(CreatingDatabaseEventArgs e)
        {
            // Public, and passed to the drive scanner as its index-updated handler.
            EventHandler<CreatingDatabaseEventArgs> tempHandler = NumberFilesScannedChanged;

            if (tempHandler == null)
            {
                return;
            }
            if (InvokeEventsSynchronus)
            {
                tempHandler(this, e);
            }
            else
            {
                ThreadPool.QueueUserWorkItem(o =>
                {
                    tempHandler(this, e);
                });
            }
        }

        #endregion

        #region factory notifications

        /// <summary>
        /// Empty handlers: attaching them to the factories' events makes those notifications end
        /// here.
        /// </summary>
        private void DiskScanStatusChanged()
        {
        }

        private void InvokeDiskStateCreatedInUI(DiskState e)
        {
        }

        private void InvokeDiskStateRemovedInUI()
        {
        }

        private void DirectoryScanStatusChanged()
        {
        }

        private void InvokeDirectoryStateCreatedInUI(DirectoryState e)
        {
        }

        private void InvokeDirectoryStateRemovedInUI()
        {
        }

        private void FileScanStatusChanged()
        {
        }

        private void InvokeFileStateNotCreatedInUI()
        {
        }

        private void RegistryKeyScanStatusChanged()
        {
        }

        private void InvokeKeyStateRemovedInUI()
        {
        }

        private void RegistryDataScanStatusChanged()
        {
        }

        private void FileContentScanStatusChanged()
        {
        }

        private void InvokeRegistryDataStateCreatedInUI(RegistryDataState e)
        {
        }

        private void InvokeFileContentStateRemovedInUI()
        {
        }

        private void InvokeRegistryDataStateRemovedInUI()
        {
        }

        #endregion

        #region scanning status

        /// <summary>
        /// Responsible for updating the status bar of the current scan status.
        /// </summary>
        /// <param name="pattern">Defines the pattern, that is being examined.</param>
        /// <param name="totalpatterns">The number of patterns.</param>
        /// <param name="currentpattern">The number of the current pattern.</param>
        private void ScanStatusChanged(CFilePattern pattern, int totalpatterns, int currentpattern)
        {
            // A null pattern is skipped without counting. Only the counter is atomic;
            // AdditionalInfo and ApplicationName are plain writes from parallel loops, so they
            // show whichever pattern wrote last.
            if (pattern == null)
            {
                return;
            }
            Interlocked.Increment(ref _systemScanStatus.NumberOfPerformedSeaches);
            // Only the first file regex and the first parent directory's category are shown.
            foreach (string regex in pattern.FileRegexes)
            {
                _systemScanStatus.AdditionalInfo = regex;
                break;
            }
            foreach (CDirectoryPattern category in pattern.ParentDirectories)
            {
                _systemScanStatus.ApplicationName = category.Category.Name;
                break;
            }
            WriteStatus();
        }

        /// <summary>
        /// Counts the search and sets the status text but, unlike the file overload, writes nothing
        /// to the console.
        /// </summary>
        private void ScanStatusChanged(CRegistryPattern pattern)
        {
            if (pattern == null)
            {
                return;
            }
            Interlocked.Increment(ref _systemScanStatus.NumberOfPerformedSeaches);
            _systemScanStatus.ApplicationName = pattern.Category.Name;
            _systemScanStatus.AdditionalInfo = "Registry Entry " + pattern.Id;
        }

        /// <summary>
        /// Responsible for updating the status bar of the current scan status.
        /// </summary>
        /// <param name="pattern">The file content pattern that is being examined.</param>
        /// <param name="totalpatterns">The number of patterns.</param>
        /// <param name="currentpattern">The number of the current pattern.</param>
        private void ScanStatusChanged(CFileContentPattern pattern, int totalpatterns, int currentpattern)
        {
            // Shows the parent file pattern, so status is written twice per content pattern, once
            // inside the file overload and once here; with a null parent only the second write
            // happens.
            ScanStatusChanged(pattern.ParentFilePattern, totalpatterns, currentpattern);
            WriteStatus();
        }

        private void WriteStatus()
        {
            // Reads the values back through ScanStatus.
            Console.WriteLine("Program: " + ScanStatus.ApplicationName);
            Console.WriteLine("Additional Info: " + ScanStatus.AdditionalInfo);
            Console.WriteLine("Anzahl gesuchter: " + ScanStatus.NumberOfPerformedSeaches);
            Console.WriteLine("---------------------------------------");
        }

        private void ScanStatusChanged(CRegistryDataPattern pattern, int totalpatterns, int currentpattern)
        {
            // Registry data patterns are counted and shown through their parent key pattern.
            ScanStatusChanged(pattern.ParentRegistryKey);
        }

        #endregion

        #endregion
        /// <summary>
        /// Observed event for when drive scanning finished to only send the event when drives were scanned.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void CurrentDriveScannerScanningFinished(object sender, EventArgs e)
        {
            // Ends the step opened by CurrentDriveScannerScanningStarted when the scanner reports
            // that indexing finished.
            ExcecutionFinished(ActionStep.READING_DISK_INFORMATION);
        }

        /// <summary>
        /// Goes off if the drive scanner started scanning. Needed to filter for disks only.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void CurrentDriveScannerScanningStarted(object sender, EventArgs e)
        {
            // Opens READING_DISK_INFORMATION when the scanner prepares to scan.
            ExecutionStarted(ActionStep.READING_DISK_INFORMATION);
        }

        /// <summary>
        /// Called while file contents are replaced; invokes the <see cref="ChangingData"/> event with a TracesDeletedEventArgs instance.
        /// </summary>
        /// <param name="fileContentState">The changed file content state.</param>
        /// <param name="totalFiles">The total number of files.</param>
        private void InvokeDataChangeCallback(FileContentState fileContentState, long totalFiles)
        {
            // Reports the changed file with a fixed percentage of 1 and totalFiles as the count,
            // through ChangingData.
            TracesDeletedEventArgs args = new TracesDeletedEventArgs(fileContentState.FileState, 1, totalFiles);
            InvokeDataChangedEvent(args);
        }
        #endregion

    }
}
