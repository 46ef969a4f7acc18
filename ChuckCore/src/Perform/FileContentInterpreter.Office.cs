using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using ChuckCore.Model.Patterns;
using Ionic.Zip;
using Action = ChuckCore.Model.Enums.Action;

namespace ChuckCore.Perform
{
    internal static partial class FileContentInterpreter
    {
        /// <summary>
        /// The parts of an Office Open XML file that hold its document properties.
        /// </summary>
        private static readonly string[] OfficePropertyParts = { "docProps/core.xml", "docProps/app.xml" };

        private static int CountOfficeFindings(CFileContentPattern pattern, string path)
        {
            Regex regex = new Regex(pattern.ContentRegex);
            using (ZipFile zip = ZipFile.Read(path))
            {
                return OfficePropertyParts.Where(zip.ContainsEntry).Sum(part => OfficeFindings(ReadXml(zip[part]), regex).Count());
            }
        }

        /// <summary>
        /// DELETE empties each finding, otherwise its value changes as in REGULAR_EXPRESSION
        /// (ChangeMatch); the changed parts are written back into the zip.
        /// </summary>
        private static int ChangeOfficeFindings(CFileContentPattern pattern, string path)
        {
            Regex regex = new Regex(pattern.ContentRegex);
            int changed = 0;
            using (ZipFile zip = ZipFile.Read(path))
            {
                foreach (string part in OfficePropertyParts.Where(zip.ContainsEntry))
                {
                    XDocument document = ReadXml(zip[part]);
                    List<XElement> findings = OfficeFindings(document, regex).ToList();
                    foreach (XElement property in findings)
                    {
                        property.Value = pattern.ReplaceRegexAction == Action.DELETE ? string.Empty : regex.Replace(property.Value, match => ChangeMatch(pattern, match));
                    }
                    if (findings.Count > 0)
                    {
                        MemoryStream content = new MemoryStream();
                        document.Save(content, SaveOptions.DisableFormatting);
                        zip.UpdateEntry(part, content.ToArray());
                        changed += findings.Count;
                    }
                }
                if (changed > 0)
                {
                    zip.Save();
                }
            }
            return changed;
        }

        /// <summary>
        /// The document properties (the root's child elements that hold text only, not empty)
        /// whose value the regex matches.
        /// </summary>
        private static IEnumerable<XElement> OfficeFindings(XDocument document, Regex regex)
        {
            return document.Root.Elements().Where(property => !property.HasElements && property.Value.Length > 0 && regex.IsMatch(property.Value));
        }

        private static XDocument ReadXml(ZipEntry entry)
        {
            using (Stream stream = entry.OpenReader())
            {
                return XDocument.Load(stream);
            }
        }
    }
}
