using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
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
            CGroup group = new CGroup("Action", null) { GroupAction = action, MoveToGroupAfterSuccess = done, MoveToGroupAfterFailure = failed, MoveToGroupAfterNoResult = none };
            Array.ForEach(groupPatterns, group.AddPattern);
            patterns.AddRange(new[] { group, done, failed, none });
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
            Group(performer, "Action").States.AddRange(new AbstractState[] { saved, missing });
            performer.BackupDestionationDirectory = new DirectoryInfo(dir);
            performer.BackupUserDefinedPassword = "pw";

            performer.ExecuteGroup(new object(), Group(performer, "Action"));

            using (ZipFile zip = ZipFile.Read(Directory.GetFiles(dir, "*.zip").Single()))
            {
                ZipEntry entry = zip.Single();
                Assert.Throws<BadPasswordException>(() => entry.Extract(new MemoryStream()));
                MemoryStream content = new MemoryStream();
                entry.ExtractWithPassword(content, "pw");
                Assert.Equal("alpha", Encoding.UTF8.GetString(content.ToArray()));
            }
            Assert.Contains(saved, Group(performer, "Done").States);
            Assert.Contains(missing, Group(performer, "Failed").States);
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

            Assert.True(NewFile(performer, path, "alpha").DeleteWithShredder(DeleteMethods.Zeros, new object()));
            Assert.False(File.Exists(path));
        }

        [Fact]
        public void ReplaceRegexesRewritesTheFiles()
        {
            ActionPerformer performer = Load(TestFiles.SamplePatterns(), Action.REPLACE_REGEXES);
            CFileContentPattern pattern = performer.Patterns.OfType<CFileContentPattern>().Single();
            string dir = TestFiles.NewDirectory();
            string path = Path.Combine(dir, "a.log");
            FileContentState changed = new FileContentState(pattern, NewFile(performer, path, "a secret b"), 1);
            FileContentState clean = new FileContentState(pattern, NewFile(performer, Path.Combine(dir, "b.log"), "b"), 1);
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
        /// found, and fails on a missing key that may not be created.
        /// </summary>
        [Fact]
        public void ChangeRegistryValuesWritesAndRemovesValues()
        {
            string basePath = @"Software\ChuckCoreTests\" + Guid.NewGuid().ToString("N");
            try
            {
                using (RegistryKey found = Registry.CurrentUser.CreateSubKey(basePath + @"\Found"))
                {
                    found.SetValue("Val", "old");
                }
                CCategoryPattern category = new CCategoryPattern("Reg", null);
                Func<string, CRegistryPattern> key = path => new CRegistryPattern(path, new CRegistryKeyRegex(RegistryHiveTypes.HKEY_CURRENT_USER, basePath + path), "Val") { Category = category };
                CRegistryPattern anyKey = key(@"\*");
                CRegistryPattern newKey = key(@"\New");
                CRegistryPattern missingKey = key(@"\Missing");
                Func<string, CRegistryPattern, Action, bool, CRegistryDataPattern> data = (name, parent, action, create) =>
                    new CRegistryDataPattern(name, parent, RegistryValueKind.DWord, action, null, "42", create, false, new List<long>(), new List<long>());
                List<CPattern> patterns = new List<CPattern> { category, anyKey, newKey, missingKey, data("Set", newKey, Action.CHANGE_REGISTRY_VALUES, true), data("Remove", anyKey, Action.DELETE, false), data("Fail", missingKey, Action.CHANGE_REGISTRY_VALUES, false) };
                ActionPerformer performer = Load(patterns, Action.CHANGE_REGISTRY_VALUES, anyKey);
                CGroup group = Group(performer, "Action");
                Assert.Single(group.States.GetListOfType<RegistryKeyState>());
                Dictionary<string, RegistryDataState> states = performer.Patterns.OfType<CRegistryDataPattern>().ToDictionary(e => e.Name, e => new RegistryDataState(e));
                group.States.AddRange(states.Values);

                performer.ExecuteGroup(new object(), group);

                Assert.Equal(42, Registry.CurrentUser.OpenSubKey(basePath + @"\New").GetValue("Val"));
                Assert.Null(Registry.CurrentUser.OpenSubKey(basePath + @"\Found").GetValue("Val"));
                Assert.Null(Registry.CurrentUser.OpenSubKey(basePath + @"\Missing"));
                Assert.Contains(states["Set"], Group(performer, "Done").States);
                Assert.Contains(states["Remove"], Group(performer, "Done").States);
                Assert.Contains(states["Fail"], Group(performer, "Failed").States);
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(basePath, false);
            }
        }

        [Fact]
        public void ExecuteRunsTheGroupsInExecutionOrder()
        {
            List<CPattern> patterns = new List<CPattern>
            {
                new CGroup("Delete", null) { GroupAction = Action.DELETE, ExecutionOrderIndex = 2 },
                new CGroup("Change", null) { GroupAction = Action.CHANGE_REGISTRY_VALUES, ExecutionOrderIndex = 0 },
                new CGroup("Replace", null) { GroupAction = Action.REPLACE_REGEXES, ExecutionOrderIndex = 1 }
            };
            ActionPerformer performer = New(patterns, true);
            performer.InvokeEventsSynchronus = true;
            List<ActionStep> started = new List<ActionStep>();
            performer.ActionStarted += step => started.Add(step);

            performer.Execute(new object());

            ActionStep[] groupSteps = { ActionStep.DELETING_FILES, ActionStep.CHANGING_REGISTRY_VALUES, ActionStep.REPLACING_FILE_CONTENTS };
            Assert.Equal(new[] { ActionStep.CHANGING_REGISTRY_VALUES, ActionStep.REPLACING_FILE_CONTENTS, ActionStep.DELETING_FILES }, started.Where(groupSteps.Contains).ToArray());
        }
    }
}
