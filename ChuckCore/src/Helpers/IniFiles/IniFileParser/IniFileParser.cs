namespace ChuckCore.Helpers.IniFiles.IniFileParser
{
    using System.Collections.Generic;
    using System.Text.RegularExpressions;

    /// <summary>
    ///     Reads the text of an ini file into sections of name=value parameters, and gives the text
    ///     back with single parameter lines removed or replaced and all other lines as they were
    /// </summary>
    public class IniFileParser
    {
        /// <summary>
        ///     The lines of the text, each with its line end; a removed line is null
        /// </summary>
        private readonly List<string> _lines;

        /// <summary>
        ///     Parses the text. "[name]" starts a section, "name=value" is a parameter (name and value
        ///     trimmed, line numbers counted from 1), lines starting with ';' or '#' are comments.
        ///     Parameters before the first section belong to the section named "".
        /// </summary>
        /// <param name="text"></param>
        public IniFileParser(string text)
        {
            _lines = new List<string>(Regex.Split(text, "(?<=\n)"));
            Sections = new IniSections();
            IniSection section = new IniSection(string.Empty);
            Sections.Add(section);
            for (int index = 0; index < _lines.Count; index++)
            {
                string line = _lines[index].Trim();
                int separator = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    string name = line.Substring(1, line.Length - 2).Trim();
                    if (!Sections.ContainsKey(name))
                    {
                        Sections.Add(new IniSection(name, index + 1));
                    }
                    section = Sections[name];
                }
                else if (separator > 0 && line[0] != ';' && line[0] != '#')
                {
                    string name = line.Substring(0, separator).Trim();
                    section.Parameters.Add(name, new IniParameter(name, line.Substring(separator + 1).Trim(), index + 1));
                }
            }
        }

        /// <summary>
        ///     The sections as read
        /// </summary>
        public IniSections Sections { get; private set; }

        /// <summary>
        ///     The text with the changes made
        /// </summary>
        public string Text
        {
            get { return string.Concat(_lines); }
        }

        /// <summary>
        ///     Removes the parameter's line
        /// </summary>
        /// <param name="parameter"></param>
        public void Remove(IniParameter parameter)
        {
            _lines[(int)parameter.LineNumber - 1] = null;
        }

        /// <summary>
        ///     Replaces the parameter's line (its line end kept) by the given text
        /// </summary>
        /// <param name="parameter"></param>
        /// <param name="line"></param>
        public void Replace(IniParameter parameter, string line)
        {
            string old = _lines[(int)parameter.LineNumber - 1];
            _lines[(int)parameter.LineNumber - 1] = line + old.Substring(old.TrimEnd('\r', '\n').Length);
        }
    }
}
