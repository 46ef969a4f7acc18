/*
 * Names a registry key by a hive and a subkey path. It opens that key under the hive's base key,
 * optionally writable or created when missing, and can return the opened key's name.
 */
using ChuckCore.Model.Datatypes;
using Microsoft.Win32;

namespace ChuckCore.Model.Patterns
{
    public class CRegistryKeyRegex
    {
       
        #region Constructors
        public CRegistryKeyRegex(RegistryHiveTypes hive, string regex)
        {
            Hive = hive;
            KeyRegex = regex;
        }

        public CRegistryKeyRegex()
        {
        }
        #endregion

        #region Fileds
        private RegistryHiveTypes _hive;
        private string _keyRegex;

        public RegistryHiveTypes Hive
        {
            get { return _hive; }
            set { _hive = value; }
        }

        public string KeyRegex
        {
            get { return _keyRegex; }
            set { _keyRegex = value; }
        }

        #endregion

        #region Methods
        #region Custom Methods
        /// <summary>
        /// The key is closed here once its name has been read. A missing key gives null.
        /// </summary>
        public string GetKeyValue()
        {
            RegistryKey registryKey = GetKey();
            var registryKeyValue = registryKey == null ? null : registryKey.ToString();
            if (registryKey != null) registryKey.Close();
            return registryKeyValue;
        }

        /// <summary>
        /// The caller owns the returned key and must close it. A created key comes back from
        /// CreateSubKey whatever writable was set to.
        /// </summary>
        public RegistryKey GetKey(bool writable = false, bool createIfNotExisting = false)
        {
            Microsoft.Win32.RegistryKey hive = RegistryHives.GetBaseKey(Hive);
            RegistryKey key = hive.OpenSubKey(KeyRegex, writable);
            if (key == null)
            {
                if (createIfNotExisting)
                    return hive.CreateSubKey(KeyRegex);
            }
            return key;
        }
        #endregion
        #endregion
    }
}
