namespace ChuckCore.Helpers.IniFiles.IniFileParser
{
    /// <summary>
    ///     Class for the ini file sections
    /// </summary>
    public class IniSection
    {
        #region Ini Section Public Properties

        /// <summary>
        /// Set by both constructors to a fresh collection, so it is non-null unless a caller
        /// assigns null through the setter.
        /// </summary>
        private IniParameters _parameters;
        private string _sectionName;

        /// <summary>
        ///     Reference of the IniParameters class
        /// </summary>
        public IniParameters Parameters
        {
            get { return _parameters; }
            set { _parameters = value; }
        }

        /// <summary>
        ///     Reference of the section name
        /// </summary>
        public string SectionName
        {
            get { return _sectionName; }
            set { _sectionName = value; }
        }

        /// <summary>
        /// Stays 0 when the single-argument constructor is used.
        /// </summary>
        private long _lineNumber;

        /// <summary>
        ///     Reference of the line number
        /// </summary>
        public long LineNumber
        {
            get { return _lineNumber; }
            set { _lineNumber = value; }
        }

        #endregion

        #region Ini Section Public Methods

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="sectionName"></param>
        public IniSection(string sectionName)
        {
            // LineNumber is left at 0 here.
            SectionName = sectionName;
            Parameters = new IniParameters();
        }

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="sectionName"></param>
        /// <param name="lineNumber"></param>
        public IniSection(string sectionName, long lineNumber)
        {
            SectionName = sectionName;
            LineNumber = lineNumber;
            Parameters = new IniParameters();
        }

        #endregion
    }
}
