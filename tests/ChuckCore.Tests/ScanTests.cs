using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ChuckCore.CModel.Enums;
using ChuckCore.Model;
using ChuckCore.Model.Datatypes;
using ChuckCore.Model.Enums;
using ChuckCore.Model.Patterns;
using ChuckCore.Perform;
using ChuckCore.Perform.StateFactories.Factories;
using Microsoft.Win32;
using Xunit;
using Action = ChuckCore.Model.Enums.Action;

namespace ChuckCore.Tests
{
    public class ScanTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test writes under its own key below
        /// HKEY_CURRENT_USER and cannot see keys left by another.
        /// </summary>
        private readonly string _keyPath = @"Software\ChuckCoreTests\" + Guid.NewGuid().ToString("N");

        [Fact]
        public void ExecuteFindsRegistryKeysAndValues()
        {
            // Matches AppOne and AppTwo but not Else; with no value name, the keys themselves are
            // the traces.
            CRegistryPattern keys = Pattern(@"\App*", null);
            // Matches the Url value of AppOne but not Other.
            CRegistryPattern values = Pattern(@"\AppOne", "U*");
            // A path in lower case, as the factory's extra Microsoft search writes it.
            CRegistryPattern lowerCase = new CRegistryPattern("Reg", new CRegistryKeyRegex(RegistryHiveTypes.HKEY_CURRENT_USER, _keyPath.ToLowerInvariant() + @"\else"), null);
            try
            {
                CGroup group = Scan(new List<CPattern> { keys, values, lowerCase });

                List<string> found = group.States.GetListOfType<RegistryKeyState>().Select(e => e.ToString().ToLowerInvariant()).ToList();
                // Four traces: AppOne, AppTwo, the lower-case path to Else, and the Url value.
                Assert.Equal(4, found.Count);
                Assert.Contains(found, e => e.EndsWith(@"\else"));
                Assert.Contains(found, e => e.EndsWith(@"\appone"));
                Assert.Contains(found, e => e.EndsWith(@"\apptwo"));
                Assert.Contains(found, e => e.EndsWith("->url\"http://example.org/a\""));
            }
            finally
            {
                // In finally, so a failed assert still removes the whole test key tree.
                Registry.CurrentUser.DeleteSubKeyTree(_keyPath);
            }
        }

        [Fact]
        public void ExecuteFindsRegistryDataThatHoldsTheCheckedText()
        {
            // Only AppOne has values, so this finds just its Url.
            CRegistryPattern found = Pattern(@"\App*", "U*");
            // Not in the group, so not scanned: its literal path is read.
            CRegistryPattern literal = Pattern(@"\AppOne", "Url");
            // The value Gone never exists, so Absent finds nothing and only Create, which may make
            // it, gives a trace.
            CRegistryPattern gone = Pattern(@"\AppOne", "Gone");
            CRegistryDataPattern absent = Data("Absent", gone, false, null, null);
            CRegistryDataPattern create = Data("Create", gone, false, null, null);
            create.CreateKeyIfItDoesntExist = true;
            CRegistryDataPattern holds = Data("Holds", found, false, null, null);
            CRegistryDataPattern inverted = Data("Inverted", found, true, null, null);
            // Required needs the found pattern, which matched.
            CRegistryDataPattern required = Data("Required", literal, false, new List<long> { found.Id }, null);
            // Missing needs the literal pattern, which was never scanned.
            CRegistryDataPattern missing = Data("Missing", literal, false, new List<long> { literal.Id }, null);
            // Excluded is dropped because the pattern it must not follow did match.
            CRegistryDataPattern excluded = Data("Excluded", literal, false, null, new List<long> { found.Id });
            try
            {
                // The patterns outside the group are written to the description, so they can be
                // referred to, but the run does not scan them.
                CGroup group = Scan(new List<CPattern> { found, holds, inverted, required, missing, excluded, absent, create }, literal, gone);

                List<string> names = group.States.GetListOfType<RegistryDataState>().Select(e => e.RegistryDataPattern.Name).ToList();
                Assert.Equal(new[] { "Create", "Holds", "Required" }, names.OrderBy(e => e));
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(_keyPath);
            }
        }

        [Fact]
        public void FileContentFactoryCountsFindingsAndGoesOnAfterUnreadableFile()
        {
            string dir = TestFiles.NewDirectory();
            CFilePattern filePattern = new CFilePattern("Logs", new List<CDirectoryPattern>(), new List<string> { "*.log" });
            CFilePattern otherPattern = new CFilePattern("Other", new List<CDirectoryPattern>(), new List<string> { "*.txt" });
            // Every match of "secret" in a file counts as one entry.
            CFileContentPattern content = new CFileContentPattern("Secret", filePattern, "secret", null, false, Action.DELETE, 0, RegexFileInterpreterType.REGULAR_EXPRESSION);
            // Two matches, so the count is 2.
            FileState twice = NewFileState(dir, "twice.log", "secret and secret", filePattern);
            List<FileState> fileStates = new List<FileState>
            {
                NewFileState(dir, "missing.log", null, filePattern),
                twice,
                NewFileState(dir, "none.log", "nothing", filePattern),
                NewFileState(dir, "other.txt", "secret", otherPattern),
            };
            FileContentStateFactory factory = new FileContentStateFactory(content, fileStates);
            int exceptions = 0;
            int notCreated = 0;
            factory.ThreadException += (sender, e) => exceptions++;
            factory.StateCouldNotBeCreated += () => notCreated++;

            factory.Execute();

            FileContentState state = factory.States.Single();
            Assert.Same(twice, state.FileState);
            Assert.Equal(2, state.NumberOfCountableEntries);
            Assert.Equal(1, exceptions);
            // The one failed read and the one file without a match each raise their event once.
            Assert.Equal(1, notCreated);
        }

        private CRegistryPattern Pattern(string subKey, string valueName)
        {
            return new CRegistryPattern("Reg", new CRegistryKeyRegex(RegistryHiveTypes.HKEY_CURRENT_USER, _keyPath + subKey), valueName);
        }

        /// <summary>
        /// The search text is "example.org"; both values under AppOne hold it.
        /// </summary>
        private static CRegistryDataPattern Data(string name, CRegistryPattern parent, bool invertSearch, List<long> required, List<long> requiredInverse)
        {
            return new CRegistryDataPattern(name, parent, RegistryValueKind.String, Action.CHANGE_REGISTRY_VALUES, "example.org", "x", false, invertSearch, required, requiredInverse);
        }

        /// <summary>
        /// Makes AppOne (Url, Other), AppTwo and Else under the test key, writes a description
        /// with a group of the given patterns, runs it and gives the loaded group.
        /// </summary>
        private CGroup Scan(List<CPattern> inGroup, params CPattern[] outsideGroup)
        {
            using (RegistryKey appOne = Registry.CurrentUser.CreateSubKey(_keyPath + @"\AppOne"))
            {
                appOne.SetValue("Url", "http://example.org/a");
                appOne.SetValue("Other", "http://example.org/b");
            }
            Registry.CurrentUser.CreateSubKey(_keyPath + @"\AppTwo").Close();
            Registry.CurrentUser.CreateSubKey(_keyPath + @"\Else").Close();
            CCategoryPattern category = new CCategoryPattern("Registry", null);
            CGroup group = new CGroup("Scan", null);
            inGroup.ForEach(group.AddPattern);
            List<CPattern> all = new List<CPattern> { category, group };
            // The description has to hold the category and group as well as the patterns, both
            // inside and outside the group.
            all.AddRange(inGroup.Concat(outsideGroup));
            foreach (CRegistryPattern registryPattern in all.OfType<CRegistryPattern>())
            {
                registryPattern.Category = category;
            }
            string path = Path.Combine(TestFiles.NewDirectory(), "patterns.xml");
            TestFiles.WriteDescription(path, all);

            ActionPerformer performer = new ActionPerformer(new AbLogger.ErrorHandler(), path, "ChuckCoreTests");
            performer.Execute(new object());
            // The group comes from what the performer loaded from the file, not from the object
            // built here.
            return performer.Patterns.OfType<CGroup>().Single();
        }

        private static FileState NewFileState(string dir, string name, string text, CFilePattern pattern)
        {
            string path = Path.Combine(dir, name);
            // A null text leaves no file at the path.
            if (text != null)
            {
                File.WriteAllText(path, text);
            }
            DiskState disk = new DiskState('c', null, ThreeStateBoolean.UNDEFINED, null);
            return new FileState(new FileInfo(path), disk, null, pattern, false);
        }
    }
}
