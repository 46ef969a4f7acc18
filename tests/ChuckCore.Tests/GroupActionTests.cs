using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ChuckCore.CModel.Enums;
using ChuckCore.Model;
using ChuckCore.Model.Datatypes;
using ChuckCore.Model.Patterns;
using ChuckCore.Perform;
using Ionic.Zip;
using Microsoft.Win32;
using Xunit;
using Action = ChuckCore.Model.Enums.Action;
using DeleteMethods = Shredder.Shredder.DeleteMethods;

namespace ChuckCore.Tests
{
    /// <summary>
    /// Runs group actions through ActionPerformer on real files under new directories and on real
    /// registry keys.
    /// </summary>
    public class GroupActionTests
    {
        /// <summary>
        /// Loads the patterns plus a group "Action" with the action and its groups "Done",
        /// "Failed" and "None" (the group holds the given patterns), and runs the scan as the
        /// program does.
        /// </summary>
        private static ActionPerformer Load(List<CPattern> patterns, Action action, params CPattern[] groupPatterns)
        {
            CGroup done = new CGroup("Done", null);
            CGroup failed = new CGroup("Failed", null);
            CGroup none = new CGroup("None", null);
            // Done, Failed and None receive the states after success, failure and no result; the
            // tests look for the states there.
            CGroup group = new CGroup("Action", null) { GroupAction = action, MoveToGroupAfterSuccess = done, MoveToGroupAfterFailure = failed, MoveToGroupAfterNoResult = none };
            Array.ForEach(groupPatterns, group.AddPattern);
            // The groups go into the description and are loaded again, so the performer holds its
            // own objects; tests must fetch them with Group(performer, name), not use these.
            patterns.AddRange(new[] { group, done, failed, none });
            // autoExecuteGroups is false, so Execute only scans and each test starts its group
            // itself with ExecuteGroup.
            ActionPerformer performer = New(patterns, false);
            performer.Execute(new object());
            return performer;
        }

        private static ActionPerformer New(List<CPattern> patterns, bool autoExecuteGroups)
        {
            string path = Path.Combine(TestFiles.NewDirectory(), "patterns.xml");
            TestFiles.WriteDescription(path, patterns);
            return new ActionPerformer(new AbLogger.ErrorHandler(), path, "ChuckCoreTests", autoExecuteGroups);
        }

        private static CGroup Group(ActionPerformer performer, string name)
        {
            return performer.Patterns.OfType<CGroup>().Single(e => e.Name == name);
        }

        private static FileState NewFile(ActionPerformer performer, string path, string text = null)
        {
            // With text null no file is written, so the state names a file that doesn't exist; the
            // tests use this for the failure case.
            if (text != null)
            {
                File.WriteAllText(path, text);
            }
            DiskState disk = new DiskState('c', null, ThreeStateBoolean.UNDEFINED, null);
            return new FileState(new FileInfo(path), disk, null, performer.Patterns.OfType<CFilePattern>().Single(), false);
        }

        [Fact]
        public void BackupZipsTheFilesWithThePassword()
        {
            ActionPerformer performer = Load(TestFiles.SamplePatterns(), Action.BACKUP);
            string dir = TestFiles.NewDirectory();
            FileState saved = NewFile(performer, Path.Combine(dir, "a.log"), "alpha");
            FileState missing = NewFile(performer, Path.Combine(dir, "gone.log"));
            // Its file is saved for the content finding alone and is no state of the group.
            FileContentState contentOnly = new FileContentState(performer.Patterns.OfType<CFileContentPattern>().Single(), NewFile(performer, Path.Combine(dir, "c.log"), "secret"), 1);
            Group(performer, "Action").States.AddRange(new AbstractState[] { saved, missing, contentOnly });
            performer.BackupDestionationDirectory = new DirectoryInfo(dir);
            performer.BackupUserDefinedPassword = "pw";

            performer.ExecuteGroup(new object(), Group(performer, "Action"));

            using (ZipFile zip = ZipFile.Read(Directory.GetFiles(dir, "*.zip").Single()))
            {
                ZipEntry entry = zip.Single(e => e.FileName.EndsWith("a.log"));
                // Without the password the entry must not extract; DotNetZip throws
                // BadPasswordException.
                Assert.Throws<BadPasswordException>(() => entry.Extract(new MemoryStream()));
                MemoryStream content = new MemoryStream();
                entry.ExtractWithPassword(content, "pw");
                Assert.Equal("alpha", Encoding.UTF8.GetString(content.ToArray()));
            }
            Assert.Contains(saved, Group(performer, "Done").States);
            Assert.Contains(missing, Group(performer, "Failed").States);
            Assert.Contains(contentOnly, Group(performer, "Done").States);
            // The file behind the content state is no state of the group, so it must not be moved
            // to None as a state without result.
            Assert.DoesNotContain(contentOnly.FileState, Group(performer, "None").States);
        }

        /// <summary>
        /// A backup group run before any scan has nothing to save and doesn't hold up the delete
        /// after the scan.
        /// </summary>
        [Fact]
        public void BackupBeforeAnyScanLetsTheDeleteRun()
        {
            List<CPattern> patterns = TestFiles.SamplePatterns();
            patterns.Add(new CGroup("Backup", null) { GroupAction = Action.BACKUP });
            ActionPerformer performer = New(patterns, false);

            // Run before Execute, when nothing has been scanned yet.
            performer.ExecuteGroup(new object(), Group(performer, "Backup"));
            performer.Execute(new object());
            // On a task with a 10 s bound, so a delete that blocks fails the test instead of
            // hanging it.
            Task delete = Task.Run(() => performer.ExecuteGroup(new object(), Group(performer, "Delete")));

            Assert.True(delete.Wait(10000));
        }

        [Theory]
        [InlineData(DeleteMethods.Deletion)]
        [InlineData(DeleteMethods.Zeros)]
        public void DeleteRemovesTheFiles(DeleteMethods method)
        {
            ActionPerformer performer = Load(TestFiles.SamplePatterns(), Action.DELETE);
            string path = Path.Combine(TestFiles.NewDirectory(), "a.log");
            FileState state = NewFile(performer, path, "alpha");
            Group(performer, "Action").States.Add(state);

            performer.ExecuteGroup(new object(), Group(performer, "Action"), method);

            Assert.False(File.Exists(path));
            Assert.Contains(state, Group(performer, "Done").States);
        }

        /// <summary>
        /// The delete above falls back to a plain delete when shredding fails; this one doesn't.
        /// </summary>
        [Fact]
        public void ShredderDeletesTheFile()
        {
            ActionPerformer performer = Load(TestFiles.SamplePatterns(), Action.DELETE);
            string path = Path.Combine(TestFiles.NewDirectory(), "a.log");

            // Called directly, with no plain delete to fall back on: the shredder itself must
            // remove the file.
            Assert.True(NewFile(performer, path, "alpha").DeleteWithShredder(DeleteMethods.Zeros, new object()));
            Assert.False(File.Exists(path));
        }

        /// <summary>
        /// Run asynchronously, the delete still shreds: it waits for the shredder lock.
        /// </summary>
        [Fact]
        public void AsyncDeleteShredsWithTheGivenMethod()
        {
            ActionPerformer performer = Load(TestFiles.SamplePatterns(), Action.DELETE);
            string path = Path.Combine(TestFiles.NewDirectory(), "a.log");
            Group(performer, "Action").States.Add(NewFile(performer, path, "alpha"));
            ManualResetEvent finished = new ManualResetEvent(false);
            performer.ActionFinished += step => { if (step == ActionStep.DELETING_FILES) finished.Set(); };
            object shredderLock = new object();

            // While this lock is held the shredder can't start; for 2 s the delete must neither
            // finish nor touch the file.
            lock (shredderLock)
            {
                performer.ExecuteGroupAsync(shredderLock, Group(performer, "Action"), DeleteMethods.Zeros);
                Assert.False(finished.WaitOne(2000));
                Assert.True(File.Exists(path));
            }

            // Once the lock is released the delete must finish within 10 s.
            Assert.True(finished.WaitOne(10000));
            Assert.False(File.Exists(path));
        }

        [Fact]
        public void StatesMoveBetweenTwoGroupsBothWaysAtOnce()
        {
            CGroup first = new CGroup("First", null);
            CGroup second = new CGroup("Second", null);
            DiskState disk = new DiskState('c', null, ThreeStateBoolean.UNDEFINED, null);
            // Relative paths that need not exist; only group membership is exercised.
            FileState one = new FileState(new FileInfo("one"), disk, null, null, false);
            FileState two = new FileState(new FileInfo("two"), disk, null, null, false);

            // The two tasks pass the same two groups in opposite order; the 20 s bound turns a
            // deadlock into a failure instead of a hang.
            Task forth = Task.Run(() => { for (int i = 0; i < 1000000; i++) CGroup.MoveStateToNewGroup(one, first, second); });
            Task back = Task.Run(() => { for (int i = 0; i < 1000000; i++) CGroup.MoveStateToNewGroup(two, second, first); });

            Assert.True(Task.WaitAll(new[] { forth, back }, 20000));
        }

        [Fact]
        public void ReplaceRegexesRewritesTheFiles()
        {
            ActionPerformer performer = Load(TestFiles.SamplePatterns(), Action.REPLACE_REGEXES);
            CFileContentPattern pattern = performer.Patterns.OfType<CFileContentPattern>().Single();
            string dir = TestFiles.NewDirectory();
            string path = Path.Combine(dir, "a.log");
            // The test expects "secret" replaced by nothing: "a secret b" becomes "a  b", both
            // spaces kept.
            FileContentState changed = new FileContentState(pattern, NewFile(performer, path, "a secret b"), 1);
            // "b" holds no finding, so this state must end in None.
            FileContentState clean = new FileContentState(pattern, NewFile(performer, Path.Combine(dir, "b.log"), "b"), 1);
            // No file is written, so this state must end in Failed.
            FileContentState missing = new FileContentState(pattern, NewFile(performer, Path.Combine(dir, "gone.log")), 1);
            Group(performer, "Action").States.AddRange(new AbstractState[] { changed, clean, missing });

            performer.ExecuteGroup(new object(), Group(performer, "Action"));

            Assert.Equal("a  b", File.ReadAllText(path));
            Assert.Contains(changed, Group(performer, "Done").States);
            Assert.Contains(clean, Group(performer, "None").States);
            Assert.Contains(missing, Group(performer, "Failed").States);
        }

        /// <summary>
        /// Writes a value at a literal path (key created), removes a value from the keys the scan
        /// found (under HKEY_CURRENT_USER and HKEY_USERS), and fails on a missing key that may not
        /// be created.
        /// </summary>
        [Fact]
        public void ChangeRegistryValuesWritesAndRemovesValues()
        {
            // A new key per run keeps runs apart; the finally block removes it under both hives.
            string basePath = @"Software\ChuckCoreTests\" + Guid.NewGuid().ToString("N");
            try
            {
                using (RegistryKey found = Registry.CurrentUser.CreateSubKey(basePath + @"\Found"))
                {
                    found.SetValue("Val", "old");
                }
                using (RegistryKey found = Registry.Users.CreateSubKey(basePath + @"\Found"))
                {
                    found.SetValue("Val", "old");
                }
                CCategoryPattern category = new CCategoryPattern("Reg", null);
                Func<string, CRegistryPattern> key = path => new CRegistryPattern(path, new CRegistryKeyRegex(RegistryHiveTypes.HKEY_CURRENT_USER, basePath + path), "Val") { Category = category };
                // "\*" matches every subkey below basePath, here only Found.
                CRegistryPattern anyKey = key(@"\*");
                CRegistryPattern newKey = key(@"\New");
                CRegistryPattern missingKey = key(@"\Missing");
                CRegistryPattern usersKey = new CRegistryPattern("Users", new CRegistryKeyRegex(RegistryHiveTypes.HKEY_USERS, basePath + @"\*"), "Val") { Category = category };
                Func<string, CRegistryPattern, Action, bool, CRegistryDataPattern> data = (name, parent, action, create) =>
                    new CRegistryDataPattern(name, parent, RegistryValueKind.DWord, action, null, "42", create, false, new List<long>(), new List<long>());
                List<CPattern> patterns = new List<CPattern> { category, anyKey, newKey, missingKey, data("Set", newKey, Action.CHANGE_REGISTRY_VALUES, true), data("Remove", anyKey, Action.DELETE, false), data("Fail", missingKey, Action.CHANGE_REGISTRY_VALUES, false), usersKey, data("RemoveUsers", usersKey, Action.DELETE, false) };
                ActionPerformer performer = Load(patterns, Action.CHANGE_REGISTRY_VALUES, anyKey, usersKey);
                CGroup group = Group(performer, "Action");
                // One key state per group pattern: Found under HKEY_CURRENT_USER for anyKey and
                // Found under HKEY_USERS for usersKey.
                Assert.Equal(2, group.States.GetListOfType<RegistryKeyState>().Count);
                Dictionary<string, RegistryDataState> states = performer.Patterns.OfType<CRegistryDataPattern>().ToDictionary(e => e.Name, e => new RegistryDataState(e));
                group.States.AddRange(states.Values);

                performer.ExecuteGroup(new object(), group);

                // Written as DWord, so the value reads back as the int 42, not the string "42".
                Assert.Equal(42, Registry.CurrentUser.OpenSubKey(basePath + @"\New").GetValue("Val"));
                Assert.Null(Registry.CurrentUser.OpenSubKey(basePath + @"\Found").GetValue("Val"));
                Assert.Null(Registry.Users.OpenSubKey(basePath + @"\Found").GetValue("Val"));
                // "Fail" may not create its key, so Missing must still not exist.
                Assert.Null(Registry.CurrentUser.OpenSubKey(basePath + @"\Missing"));
                Assert.Contains(states["Set"], Group(performer, "Done").States);
                Assert.Contains(states["Remove"], Group(performer, "Done").States);
                Assert.Contains(states["RemoveUsers"], Group(performer, "Done").States);
                Assert.Contains(states["Fail"], Group(performer, "Failed").States);
            }
            finally
            {
                // With false, a key that is already gone throws nothing.
                Registry.CurrentUser.DeleteSubKeyTree(basePath, false);
                Registry.Users.DeleteSubKeyTree(basePath, false);
            }
        }

        [Fact]
        public void ExecuteRunsTheGroupsInExecutionOrder()
        {
            // The list order (Delete, Change, Replace) differs from ExecutionOrderIndex (2, 0, 1),
            // so only sorting by the index gives the expected order.
            List<CPattern> patterns = new List<CPattern>
            {
                new CGroup("Delete", null) { GroupAction = Action.DELETE, ExecutionOrderIndex = 2 },
                new CGroup("Change", null) { GroupAction = Action.CHANGE_REGISTRY_VALUES, ExecutionOrderIndex = 0 },
                new CGroup("Replace", null) { GroupAction = Action.REPLACE_REGEXES, ExecutionOrderIndex = 1 }
            };
            ActionPerformer performer = New(patterns, true);
            // started is read as soon as Execute returns, so the events are asked to be raised
            // synchronously.
            performer.InvokeEventsSynchronus = true;
            List<ActionStep> started = new List<ActionStep>();
            performer.ActionStarted += step => started.Add(step);

            performer.Execute(new object());

            ActionStep[] groupSteps = { ActionStep.DELETING_FILES, ActionStep.CHANGING_REGISTRY_VALUES, ActionStep.REPLACING_FILE_CONTENTS };
            // Only the group steps are compared; other steps in between are filtered out.
            Assert.Equal(new[] { ActionStep.CHANGING_REGISTRY_VALUES, ActionStep.REPLACING_FILE_CONTENTS, ActionStep.DELETING_FILES }, started.Where(groupSteps.Contains).ToArray());
        }

        [Fact]
        public void AbortDuringTheScanStopsTheGroupActions()
        {
            ActionPerformer performer = New(new List<CPattern> { new CGroup("Delete", null) { GroupAction = Action.DELETE } }, true);
            performer.InvokeEventsSynchronus = true;
            List<ActionStep> started = new List<ActionStep>();
            performer.ActionStarted += step =>
            {
                started.Add(step);
                if (step == ActionStep.SCANNING_FOR_FILES)
                {
                    // Abort from within the event for the scan step, with events raised
                    // synchronously.
                    performer.Abort();
                }
            };

            performer.Execute(new object());

            Assert.Contains(ActionStep.SCANNING_FOR_FILES, started);
            Assert.DoesNotContain(ActionStep.DELETING_FILES, started);
        }
    }
}
