namespace ChuckCore.Helpers.IniFiles.IniFileParser
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    ///     Class for the ini file sections
    /// </summary>
    public class IniSections : Dictionary<String, IniSection>
    {
        /// <summary>
        ///     Constructors
        /// </summary>
        public IniSections()
        {
        }

        /// <summary>
        ///     Overriding the Add method
        /// </summary>
        /// <param name="section"></param>
        public void Add(IniSection section)
        {
            // Keyed by SectionName, so a duplicate name throws ArgumentException from the base
            // Add, unlike IniParameters.Add. A null name throws ArgumentNullException.
            Add(section.SectionName, section);
        }

        /// <summary>
        ///     Overriding the ContainsKey method
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public new bool ContainsKey(String key)
        {
            return base.ContainsKey(key);
        }

        /// <summary>
        ///     Perform a case insensitive search in the Keys for the
        ///     given value and returns the existing key instead.
        ///     This is useful if we want to update an existing value
        ///     and leave additional key-cases untouched
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public String GetExistingKey(String key)
        {
            // Returns null when nothing matches; the lookup is case-insensitive, while the
            // dictionary itself is case-sensitive.
            return Keys.FirstOrDefault(x => x.Equals(key, StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        ///     Gets or sets the INI file section according to the key
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public new IniSection this[String key]
        {
            get { return base[key]; }
            set { base[key] = value; }
        }
    }
}
