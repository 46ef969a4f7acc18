/*
 * Describes a directory as a filesystem path, a registry value that holds a base directory, or
 * both. The string constructor recognises a leading hive name and splits key and value name on
 * '|', building a CRegistryPattern from them. GenerateFilePath reads that registry value and
 * appends the filesystem part.
 */
using System;
using System.Collections.Generic;
using ChuckCore.Model.Datatypes;

namespace ChuckCore.Model.Patterns
{
    public class DirectoryRegex
    {
        #region  Constructors
        public DirectoryRegex()
        {
        }

        public DirectoryRegex(CRegistryPattern cRegistryKeyRegex)
        {
            RegistryKeyRegex = cRegistryKeyRegex;
        }

        /// <summary>
        /// The text after the hive must contain a '|', as the part after it is read as the value
        /// name. For example, hive\Software\App|Dir gives key "Software\App" and value "Dir".
        /// </summary>
        public DirectoryRegex(string filePathRegex, string registryPartOfPath = null)
        {
            if (string.IsNullOrEmpty(registryPartOfPath))
            {
                foreach (var registryHiveType in RegistryHives.AllRegistryHiveTypes)
                {
                    if (filePathRegex.StartsWith(registryHiveType.ToString(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        // The hive name is cut off at the first backslash. This branch returns
                        // early, so DirectoryFilesystemPathRegex stays null and the whole string
                        // is used only as the registry pattern's name.
                        int hiveLength = filePathRegex.IndexOf('\\');
                        var path = filePathRegex.Remove(0, hiveLength + 1);
                        var regexParts = path.Split('|');
                        var regex = new CRegistryKeyRegex(registryHiveType, regexParts[0]);
                        RegistryKeyRegex = new CRegistryPattern(filePathRegex, regex, regexParts[1]);
                        return;
                    }
                }
            }
            else
            {
                foreach (var registryHiveType in RegistryHives.AllRegistryHiveTypes)
                {
                    if (registryPartOfPath.StartsWith(registryHiveType.ToString(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Here the hive is cut off by the length of its name plus one separator
                        // character, and the filesystem part is still set below.
                        int hiveLength = registryHiveType.ToString().Length;
                        var path = registryPartOfPath.Remove(0, hiveLength + 1);
                        var regexParts = path.Split('|');
                        var regex = new CRegistryKeyRegex(registryHiveType, regexParts[0]);
                        RegistryKeyRegex = new CRegistryPattern(filePathRegex, regex, regexParts[1]);
                        break;
                    }
                }
            }
            // Forward slashes become backslashes and a leading backslash is ensured, so "Program
            // Files/App" becomes "\Program Files\App".
            DirectoryFilesystemPathRegex = string.IsNullOrEmpty(filePathRegex) ? null : filePathRegex.Replace("/", "\\");
            if (DirectoryFilesystemPathRegex != null && !DirectoryFilesystemPathRegex.StartsWith("\\"))
            {
                DirectoryFilesystemPathRegex = @"\" + DirectoryFilesystemPathRegex;
            }
        }

        #endregion
       
        #region Fields
        private string filePathRegex = null;
        public string DirectoryFilesystemPathRegex
        {
            get { return filePathRegex; }
            set { filePathRegex = value; }
        }

        public bool IsFileSystemRegex
        {
            get { return !string.IsNullOrEmpty(DirectoryFilesystemPathRegex); }
        }

        public bool IsRegistryRegex
        {
            get { return RegistryKeyRegex != null; }
        }

        private CRegistryPattern _cRegistryKeyRegex;
        public CRegistryPattern RegistryKeyRegex
        {
            get { return _cRegistryKeyRegex; }
            set { _cRegistryKeyRegex = value; }
        }
        #endregion

        #region Methods
        #region Standard Methods
        public override string ToString()
        {
            if (!IsRegistryRegex)
            {
                return DirectoryFilesystemPathRegex;
            }
            else
            {
                // A registry part is printed first, and a filesystem part follows after a "/".
                return (RegistryKeyRegex.ToString()) + (IsFileSystemRegex ? "/" + DirectoryFilesystemPathRegex : string.Empty);
            }
        }
        #endregion

        #region Custom Methods
        /// <summary>
        /// The registry value and the filesystem part are joined as plain strings, so "C:\App" plus
        /// "\bin" gives "C:\App\bin". With neither part the result is the empty string.
        /// </summary>
        public string GenerateFilePath()
        {
            string dir = string.Empty;
            if (IsRegistryRegex)
            {
                // A missing registry key or value gives no directory at all.
                dir = RegistryKeyRegex.GetKeyValue();
                if (dir == null)
                {
                    return null;
                }
            }
            if (IsFileSystemRegex)
            {
                dir += DirectoryFilesystemPathRegex;
            }
            return dir;
        }
        #endregion
        #endregion
    }
}
