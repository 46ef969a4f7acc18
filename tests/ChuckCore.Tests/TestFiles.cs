using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using ChuckCore.CModel.Enums;
using ChuckCore.Model.Datatypes;
using ChuckCore.Model.Enums;
using ChuckCore.Model.Patterns;
using ChuckCore.Patterns;
using Action = ChuckCore.Model.Enums.Action;

namespace ChuckCore.Tests
{
    /// <summary>
    /// Folders and description files for the tests.
    /// </summary>
    internal static class TestFiles
    {
        internal static string NewDirectory()
        {
            string dir = Path.Combine(Path.GetTempPath(), "chucktests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Writes the patterns as the program does, with PatternSerializer.</summary>
        internal static void WriteDescription(string path, List<CPattern> patterns)
        {
            using (XmlWriter writer = XmlWriter.Create(path))
            {
                new PatternSerializer(patterns).ConvertToXmlDoc(writer);
            }
        }

        /// <summary>
        /// A category with a directory on a disk, a file pattern in it with a content pattern,
        /// and a DELETE group that holds the file pattern.
        /// </summary>
        internal static List<CPattern> SamplePatterns()
        {
            CCategoryPattern category = new CCategoryPattern("Temp", null);
            CDiskPattern disk = new CDiskPattern("Disk", new List<DiskName>(), new List<DeviceType>(), ThreeStateBoolean.UNDEFINED);
            CDirectoryPattern directory = new CDirectoryPattern("Dir", new List<CDiskPattern> { disk }, new List<string> { "%TEMP%" }, category);
            CFilePattern file = new CFilePattern("Logs", new List<CDirectoryPattern> { directory }, new List<string> { "*.log" });
            CFileContentPattern content = new CFileContentPattern("Secret", file, "secret", null, false, Action.DELETE, 0, RegexFileInterpreterType.REGULAR_EXPRESSION);
            CGroup group = new CGroup("Delete", null);
            group.GroupAction = Action.DELETE;
            group.AddPattern(file);
            return new List<CPattern> { category, disk, directory, file, content, group };
        }
    }
}
