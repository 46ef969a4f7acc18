using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ChuckCore.Helpers.IniFiles.IniFileParser;
using ChuckCore.Model.Patterns;
using Action = ChuckCore.Model.Enums.Action;

namespace ChuckCore.Perform
{
    internal static partial class FileContentInterpreter
    {
        /// <summary>
        /// The parameters whose "name=value" the regex matches.
        /// </summary>
        private static List<IniParameter> IniFindings(CFileContentPattern pattern, IniFileParser ini)
        {
            Regex regex = new Regex(pattern.ContentRegex);
            return ini.Sections.Values.SelectMany(section => section.Parameters.Values).Where(parameter => regex.IsMatch(parameter.Name + "=" + parameter.Value)).ToList();
        }

        /// <summary>
        /// DELETE removes each finding's line. Otherwise the line becomes the finding's
        /// "name=value" with each match changed as in REGULAR_EXPRESSION (ChangeMatch), so a
        /// replaced group within the value replaces that part of the value. All other lines are
        /// written back unchanged.
        /// </summary>
        private static int ChangeIniFindings(CFileContentPattern pattern, string path)
        {
            FileText file = ReadText(path);
            IniFileParser ini = new IniFileParser(file.Text);
            Regex regex = new Regex(pattern.ContentRegex);
            List<IniParameter> findings = IniFindings(pattern, ini);
            foreach (IniParameter parameter in findings)
            {
                if (pattern.ReplaceRegexAction == Action.DELETE)
                {
                    ini.Remove(parameter);
                }
                else
                {
                    ini.Replace(parameter, regex.Replace(parameter.Name + "=" + parameter.Value, match => ChangeMatch(pattern, match)));
                }
            }
            if (findings.Count > 0)
            {
                WriteText(path, file.Encoding, ini.Text);
            }
            return findings.Count;
        }
    }
}
