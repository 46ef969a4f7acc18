using System.Collections.Generic;
using System.IO;
using System.Linq;
using ChuckCore.LoadSave;
using ChuckCore.Model.Patterns;
using Ionic.Zip;
using Xunit;

namespace ChuckCore.Tests
{
    /// <summary>
    /// Each test writes a description with TestFiles.WriteDescription and reads it back through
    /// DescriptionFileLoader, as the program does.
    /// </summary>
    public class DescriptionFileLoaderTests
    {
        [Fact]
        public void LoadsWhatPatternSerializerWrote()
        {
            string dir = TestFiles.NewDirectory();
            string path = Path.Combine(dir, "patterns.xml");
            TestFiles.WriteDescription(path, TestFiles.SamplePatterns());

            DescriptionFileLoader loader = new DescriptionFileLoader(path);

            CDirectoryPattern directory = loader.Patterns.OfType<CDirectoryPattern>().Single();
            Assert.Equal("Temp", directory.Category.Name);
            Assert.Equal("Disk", directory.Disks.Single().Name);
            CFilePattern file = loader.Patterns.OfType<CFilePattern>().Single();
            // Assert.Same: the loaded file pattern must point at the very directory pattern the
            // loader made, not at an equal copy.
            Assert.Same(directory, file.ParentDirectories.Single());
            Assert.Same(file, loader.Patterns.OfType<CFileContentPattern>().Single().ParentFilePattern);
            CGroup group = loader.Patterns.OfType<CGroup>().Single(g => g.Name == "Delete");
            Assert.Contains(file, loader.GroupPatternMapping.GetPatternsForGroup(group));
        }

        /// <summary>
        /// A directory taken out of its category stays out of it once saved and loaded; a content
        /// pattern taken off its file pattern has no file to ask whether it is blacklisted.
        /// </summary>
        [Fact]
        public void RemovedReferencesStayRemoved()
        {
            List<CPattern> patterns = TestFiles.SamplePatterns();
            CCategoryPattern category = patterns.OfType<CCategoryPattern>().Single();
            patterns.OfType<CDirectoryPattern>().Single().RemoveReferences(category);
            CFileContentPattern content = patterns.OfType<CFileContentPattern>().Single();
            content.RemoveReferences(content.ParentFilePattern);
            string path = Path.Combine(TestFiles.NewDirectory(), "patterns.xml");
            TestFiles.WriteDescription(path, patterns);

            DescriptionFileLoader loader = new DescriptionFileLoader(path);

            Assert.Null(loader.Patterns.OfType<CDirectoryPattern>().Single().Category);
            // content is the pattern in memory, not the loaded one, so this checks
            // RemoveReferences itself; the category is marked blacklisted by its Id and must not
            // count any more.
            Assert.False(content.IsBlacklisted(new Dictionary<long, bool> { { category.Id, true } }));
        }

        [Fact]
        public void LoadsTheZippedFormFirst()
        {
            string dir = TestFiles.NewDirectory();
            string xml = Path.Combine(dir, "written.xml");
            TestFiles.WriteDescription(xml, TestFiles.SamplePatterns());
            using (ZipFile zip = new ZipFile())
            {
                // An empty directory path puts the entry at the root of the archive.
                zip.AddFile(xml, string.Empty);
                zip.Save(Path.Combine(dir, "patterns.*"));
            }

            // No patterns.xml is written in this directory; the test expects the loader to take
            // the patterns from the zip saved beside it.
            DescriptionFileLoader loader = new DescriptionFileLoader(Path.Combine(dir, "patterns.xml"));

            Assert.Equal("Logs", loader.Patterns.OfType<CFilePattern>().Single().Name);
        }
    }
}
