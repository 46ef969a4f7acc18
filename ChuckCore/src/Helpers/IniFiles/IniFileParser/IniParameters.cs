namespace ChuckCore.Helpers.IniFiles.IniFileParser
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    ///     Class for the ini file parameters
    /// </summary>
    public class IniParameters : Dictionary<String, IniParameter>
    {
        /// <summary>
        ///     Constructor
        /// </summary>
        public IniParameters()
        {
        }

        /// <summary>
        ///     Add a element to the collection
        /// </summary>
        /// <param name="key"></param>
        /// <param name="iniParameter"></param>
        public new void Add(String key, IniParameter iniParameter)
        {
            // Unlike Dictionary.Add, a duplicate key replaces the stored parameter instead of
            // throwing. Keys use the default comparer, so keys differing only in case are kept as
            // separate entries.
            if (ContainsKey(key))
            {
                this[key] = iniParameter;
            }
            else
            {
                base.Add(key, iniParameter);
            }
        }

        /// <summary>
        ///     Check if contains the key
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public new bool ContainsKey(String key)
        {
            return base.ContainsKey(key);
        }

        /// <summary>
        ///     Gets or sets the INI file parameter according to the key
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public new IniParameter this[String key]
        {
            get { return base[key]; }
            set { base[key] = value; }
        }

        /// <summary>
        ///     Perform a case insensitive search in the Keys for the
        ///     given value and returns the existing key instead.
        ///     This is useful if we want to update an existing value
        ///     and leave additional key-cases untouched
        /// </summary>
        /// <param name="iniValueName"></param>
        /// <returns></returns>
        public String GetExistingKey(String iniValueName)
        {
            // Returns null when no key matches. If several stored keys differ only in case, the
            // first in enumeration order is returned.
            return Keys.FirstOrDefault(x => x.Equals(iniValueName, StringComparison.CurrentCultureIgnoreCase));
        }
    }
}
