/*
 * Points to a registry key, and optionally one value in it, through a CRegistryKeyRegex, and
 * belongs to a category that is stored by Id. ToString builds a path such as
 * hive\Software\App|InstallDir. GetKeyValue reads the named value from the opened key. The
 * blacklist, whitelist and needed-string questions are passed on to the category.
 */
using System.Xml.Serialization;
using ChuckCore.Model.Datatypes;
using ChuckCore.Model.Enums;

namespace ChuckCore.Model.Patterns
{
    public class CRegistryPattern : CPattern
    {
        #region Constructors
        public CRegistryPattern(string patternName, CRegistryKeyRegex registryKey, string registryValueName = null)
            : base(patternName, PatternType.REGISTRY_VALUE)
        {
            _registryKeyRegex = registryKey;
            // A null value name is stored as empty, and IsRegistryValue is true only for a
            // non-empty name.
            this.RegistryValueName = registryValueName ?? string.Empty;
            IsRegistryValue = !string.IsNullOrEmpty(registryValueName);
        }

        public CRegistryPattern():base(PatternType.REGISTRY_VALUE)
        {
        }
        #endregion

        #region Fields
        private CCategoryPattern _category;
        private CRegistryKeyRegex _registryKeyRegex;
        private string _registryValueName;
        private bool _isRegistryValue;
        private long categoryId;

        public CRegistryKeyRegex RegistryKeyRegex
        {
            get { return _registryKeyRegex; }
            set { _registryKeyRegex = value; }
        }

        public string RegistryValueName
        {
            get { return _registryValueName; }
            set { _registryValueName = value; }
        }

        public bool IsRegistryValue
        {
            get { return _isRegistryValue; }
            set { _isRegistryValue = value; }
        }

        [XmlIgnore]
        public RegistryHiveTypes RegistryHive
        {
            get 
            {
                return _registryKeyRegex.Hive;
            }
        }

        [XmlIgnore]
        public CCategoryPattern Category
        {
            get { return _category; }
            set 
            {
                _category = value;
                // The setter keeps CategoryId in step, using long.MinValue for no category.
                // Setting CategoryId on its own leaves Category as it is.
                CategoryId = value == null ? long.MinValue : value.Id;
            }
        }

        public long CategoryId
        {
            get { return categoryId; }
            set 
            {
                categoryId = value;
            }
        }
        #endregion

        #region Methods
        #region Standard Methods
        public override string ToString()
        {
            // A single leading backslash is ensured between the hive and the key, so key
            // "Software\App" and key "\Software\App" print the same.
            string path = _registryKeyRegex.Hive + (_registryKeyRegex.KeyRegex.StartsWith("\\") ? _registryKeyRegex.KeyRegex : ("\\" + _registryKeyRegex.KeyRegex));
            if (!string.IsNullOrEmpty(RegistryValueName))
            {
                path += "|" + RegistryValueName;
            }
            return path;
        }
        #endregion

        #region Custom Methods
        public void RemoveReferences(CPattern patternToBeRemoved)
        {
            // The category link is cleared only when the removed pattern is this same category
            // instance.
            var category = patternToBeRemoved as CCategoryPattern;
            // Cleared through the setter, so CategoryId no longer names the removed category.
            if (category != null && Category != null && category == Category)
                Category = null;
        }

        /// <summary>
        /// The key is disposed by the using block before any return. A missing key or a missing
        /// value gives null, and an empty value name ends in an exception once the key is disposed.
        /// </summary>
        public string GetKeyValue()
        {
            using (Microsoft.Win32.RegistryKey key = RegistryKeyRegex.GetKey())
            {
                if (key == null) return null;
                if (RegistryValueName != null && !string.IsNullOrEmpty(RegistryValueName))
                {
                    var registryValue = key.GetValue(RegistryValueName);
                    if (registryValue == null) return null;
                    return registryValue.ToString();
                }
            }
            throw new System.Exception("Key name cannot be null");
        }

        /// <summary>
        /// Null or empty dictionaries answer false without reading Category.
        /// </summary>
        public bool IsBlacklisted(System.Collections.Generic.IDictionary<long, bool> ignoredPatternIds)
        {
            if (ignoredPatternIds == null) return false;
            if (ignoredPatternIds.Count == 0) return false;
            return Category.IsBlacklisted(ignoredPatternIds);
        }

        public bool IsWhitelisted(System.Collections.Generic.IEnumerable<long> onlySearchThesePatterns)
        {
            // A null list counts as no restriction, so every pattern is whitelisted.
            return onlySearchThesePatterns == null || Category.IsWhitelisted(onlySearchThesePatterns);
        }

        public bool IsNeededKeyOrFileStringExisting()
        {
            return Category.IsNeededKeyOrFileStringExisting();
        }
        #endregion
        #endregion

    }
}
