using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ChuckCore.CModel.Enums;
using ChuckCore.Model;
using ChuckCore.Model.Enums;
using ChuckCore.Model.Patterns;
using ChuckCore.Perform;
using ChuckCore.Perform.StateFactories.Factories;
using Ionic.Zip;
using Microsoft.Data.Sqlite;
using Xunit;
using Action = ChuckCore.Model.Enums.Action;

namespace ChuckCore.Tests
{
    public class InterpreterTests
    {
        /// <summary>
        /// Loads a description with two content patterns of the type on one file pattern (DELETE,
        /// and replace group 1 with "X") and a REPLACE_REGEXES group, and scans as the program
        /// does. Then FileContentStateFactory counts each pattern's findings in the file, and
        /// the group changes them. Returns the two counts; both states must end in "Done".
        /// </summary>
        private static long[] ScanAndReplace(string path, RegexFileInterpreterType type, string deleteRegex, string replaceRegex)
        {
            List<CPattern> patterns = TestFiles.SamplePatterns();
            CFilePattern filePattern = patterns.OfType<CFilePattern>().Single();
            CGroup done = new CGroup("Done", null);
            patterns.AddRange(new CPattern[]
            {
                new CFileContentPattern("Delete", filePattern, deleteRegex, null, false, Action.DELETE, 0, type),
                new CFileContentPattern("Replace", filePattern, replaceRegex, "X", false, Action.REPLACE_REGEXES, 1, type),
                new CGroup("Replace", null) { GroupAction = Action.REPLACE_REGEXES, MoveToGroupAfterSuccess = done },
                done
            });
            string description = Path.Combine(TestFiles.NewDirectory(), "patterns.xml");
            TestFiles.WriteDescription(description, patterns);
            ActionPerformer performer = new ActionPerformer(new AbLogger.ErrorHandler(), description, "ChuckCoreTests");
            performer.Execute(new object());
            DiskState disk = new DiskState('c', null, ThreeStateBoolean.UNDEFINED, null);
            FileState file = new FileState(new FileInfo(path), disk, null, performer.Patterns.OfType<CFilePattern>().Single(), false);
            CGroup group = performer.Patterns.OfType<CGroup>().Single(e => e.Name == "Replace");
            List<FileContentState> states = new List<FileContentState>();
            foreach (string name in new[] { "Delete", "Replace" })
            {
                // One factory per pattern gives one state per pattern, and the counts in the order
                // Delete, Replace.
                FileContentStateFactory factory = new FileContentStateFactory(performer.Patterns.OfType<CFileContentPattern>().Single(e => e.Name == name), new List<FileState> { file });
                factory.Execute();
                states.Add(factory.States.Single());
            }
            group.States.AddRange(states);

            performer.ExecuteGroup(new object(), group);

            // Assert.Equal compares in order: Done must hold exactly these two states, as added.
            Assert.Equal(states, performer.Patterns.OfType<CGroup>().Single(e => e.Name == "Done").States);
            return states.Select(e => e.NumberOfCountableEntries).ToArray();
        }

        [Fact]
        public void IniFileLinesAreRemovedOrChanged()
        {
            string path = Path.Combine(TestFiles.NewDirectory(), "app.ini");
            // "name = John" matches "^name=(.*)" and is written back as "name=X", so the spaces
            // around "=" are not part of what is matched. "password=hunter2" is removed; the
            // comment line "; password=unset" is neither counted nor removed.
            File.WriteAllText(path, "; password=unset\r\n[user]\r\nname = John\r\npassword=hunter2\r\n[view]\r\nsize=10\r\n");

            Assert.Equal(new long[] { 1, 1 }, ScanAndReplace(path, RegexFileInterpreterType.INI_FILE, "password=", "^name=(.*)"));

            Assert.Equal("; password=unset\r\n[user]\r\nname=X\r\n[view]\r\nsize=10\r\n", File.ReadAllText(path));
        }

        [Fact]
        public void SqliteRowsAreDeletedOrValuesChanged()
        {
            string path = Path.Combine(TestFiles.NewDirectory(), "history.db");
            // Pooling=False closes the file with the connection, so no connection from here stays
            // open while the scan and the rewrite use the file.
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + path + ";Pooling=False"))
            {
                connection.Open();
                // The space in the table name checks that the name is quoted.
                new SqliteCommand("CREATE TABLE \"my urls\" (id INTEGER, url TEXT); INSERT INTO \"my urls\" VALUES (1, 'http://secret/a'), (2, 'http://secret/b'), (3, 'http://plain/c'), (4, 'http://other/d')", connection).ExecuteNonQuery();
            }

            Assert.Equal(new long[] { 2, 1 }, ScanAndReplace(path, RegexFileInterpreterType.SQLITE_DATABASE, "secret", "(plain)"));

            using (SqliteConnection connection = new SqliteConnection("Data Source=" + path + ";Pooling=False"))
            {
                connection.Open();
                SqliteDataReader reader = new SqliteCommand("SELECT group_concat(id || url, ' ') FROM \"my urls\"", connection).ExecuteReader();
                reader.Read();
                Assert.Equal("3http://X/c 4http://other/d", reader.GetString(0));
            }
        }

        [Fact]
        public void OfficePropertiesAreEmptiedOrChanged()
        {
            string path = Path.Combine(TestFiles.NewDirectory(), "letter.docx");
            using (ZipFile zip = new ZipFile())
            {
                zip.AddEntry("docProps/core.xml", "<cp:coreProperties xmlns:cp=\"urn:cp\" xmlns:dc=\"urn:dc\"><dc:creator>John Secret</dc:creator><dc:title>Plan</dc:title><cp:lastModifiedBy>John Secret</cp:lastModifiedBy></cp:coreProperties>");
                zip.AddEntry("docProps/app.xml", "<Properties><Company>Secret Inc</Company><Titles><t>Secret Inc</t></Titles></Properties>");
                zip.Save(path);
            }

            // "Inc$" counts only Company, which is emptied; the same text inside Titles stays.
            // "John (Secret)" counts creator and lastModifiedBy (2), both becoming "John X"; the
            // title stays.
            Assert.Equal(new long[] { 1, 2 }, ScanAndReplace(path, RegexFileInterpreterType.OFFICE_FILE_METADATA_CLEANER, "Inc$", "John (Secret)"));

            using (ZipFile zip = ZipFile.Read(path))
            {
                Assert.Equal("<cp:coreProperties xmlns:cp=\"urn:cp\" xmlns:dc=\"urn:dc\"><dc:creator>John X</dc:creator><dc:title>Plan</dc:title><cp:lastModifiedBy>John X</cp:lastModifiedBy></cp:coreProperties>", Read(zip["docProps/core.xml"]));
                Assert.Equal("<Properties><Company></Company><Titles><t>Secret Inc</t></Titles></Properties>", Read(zip["docProps/app.xml"]));
            }
        }

        /// <summary>The entry's XML without its declaration.</summary>
        private static string Read(ZipEntry entry)
        {
            MemoryStream content = new MemoryStream();
            entry.Extract(content);
            string text = new StreamReader(new MemoryStream(content.ToArray()), Encoding.UTF8).ReadToEnd();
            // Cuts up to and including "?>": "<?xml version=\"1.0\"?><a/>" gives "<a/>".
            return text.Substring(text.IndexOf("?>") + 2);
        }
    }
}
