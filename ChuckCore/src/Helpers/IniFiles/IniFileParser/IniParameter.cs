namespace ChuckCore.Helpers.IniFiles.IniFileParser
{
    /// <summary>
    ///     One name=value line of an ini file
    /// </summary>
    public class IniParameter
    {
        public IniParameter(string name, string value, long lineNumber)
        {
            Name = name;
            Value = value;
            LineNumber = lineNumber;
        }

        public string Name { get; set; }

        public string Value { get; set; }

        public long LineNumber { get; set; }
    }
}
