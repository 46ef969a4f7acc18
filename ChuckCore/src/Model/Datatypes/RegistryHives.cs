/*
 * Maps registry path strings and RegistryKey objects to the six hives in AllRegistryHiveTypes, and
 * reads values by path. Every hive match is a prefix test against the full enum member name,
 * ignoring case. A path must therefore begin with a name such as HKEY_CURRENT_USER, not an
 * abbreviation. No hive name is a prefix of another, so at most one hive matches any string.
 * GetDataOfRegistryValue and IsKeyExisting lower-case the path, cut off the hive name plus one
 * separator character, and open the remainder beneath the base key from GetBaseKey.
 */
namespace ChuckCore.Model.Datatypes
{
    using System;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Microsoft.Win32;

    public static class RegistryHives
    {
        public static readonly RegistryHiveTypes[] AllRegistryHiveTypes = new[]
                                                                              {
                                                                                  RegistryHiveTypes.HKEY_CLASSES_ROOT,
                                                                                  RegistryHiveTypes.HKEY_CURRENT_CONFIG,
                                                                                  RegistryHiveTypes.HKEY_CURRENT_USER,
                                                                                  RegistryHiveTypes.HKEY_LOCAL_MACHINE,
                                                                                  RegistryHiveTypes.HKEY_USERS,
                                                                                  RegistryHiveTypes.HKEY_PERFORMANCE_DATA
                                                                              };

        /// <summary>
        /// Null or empty input returns false. Otherwise the result is true when the lower-cased
        /// text starts with a hive name. For example "hkey_local_machine\software" gives true and
        /// "HKLM\Software" gives false. The test does not require a backslash after the name.
        /// </summary>
        public static bool StringIsRegistyKey(string str)
        {
            if (!String.IsNullOrEmpty(str))
            {
                str = str.ToLowerInvariant();
                return AllRegistryHiveTypes
                    // Convert to lower case representation.
                    .Select(registryHiveType => registryHiveType.ToString().ToLowerInvariant().Trim())
                    // assert we have a key.
                    .Any(key => str.StartsWith(key));
            }
            return false;
        }

        /// <summary>
        ///     Gets the string representation of a known hive key value.
        ///     returns one of these values: HKEY_CLASSES_ROOT,
        ///     HKEY_CURRENT_CONFIG,
        ///     HKEY_CURRENT_USER,
        ///     HKEY_LOCAL_MACHINE,
        ///     HKEY_USERS,
        ///     HKEY_PERFORMANCE_DATA.
        /// </summary>
        /// <param name="regKey">Value of type Microsoft.Win32.RegistryKey.</param>
        /// <returns>string representation of the key value.</returns>
        public static string GetRegistryHiveName(RegistryKey regKey)
        {
            // RegistryKey.ToString yields the key's full name including its hive, for example
            // "HKEY_CURRENT_USER\Software".
            var keyStringRepresentation = regKey.ToString().ToUpper();
            //Iterate through our known key values and check which hive this key belongs to:
            foreach (
                RegistryHiveTypes knownHiveTypes in
                    AllRegistryHiveTypes.Where(
                        knownHiveTypes => keyStringRepresentation.StartsWith(knownHiveTypes.ToString().ToUpper())))
            {
                // The method returns on the first match. Since hive names never prefix each other,
                // the loop body runs at most once.
                return knownHiveTypes.ToString().ToUpper();
            }
            // Reached only when the key's name starts with none of the six hive names.
            throw new Exception("FTT0004E:The registry key [" + regKey +
                                "] is undefined. I cannot retrive an appropriate registry key name.");
        }

        public static string GetRegistrySubkey(RegistryKey key)
        {
            string keyString = key.ToString();
            string hiveKeyString = GetRegistryHiveName(key);
            // Skips the hive name and its backslash. For "HKEY_CURRENT_USER\Software\X" the hive
            // has 17 characters, so Substring(18) gives "Software\X". A bare hive key of exactly
            // 17 characters makes Substring throw an ArgumentOutOfRangeException.
            return keyString.Substring(hiveKeyString.Length + 1);
        }

        public static RegistryKey GetBaseKey(RegistryHiveTypes registryHive)
        {
            switch (registryHive)
            {
                case RegistryHiveTypes.HKEY_CLASSES_ROOT:
                    return Registry.ClassesRoot;
                case RegistryHiveTypes.HKEY_CURRENT_CONFIG:
                    return Registry.CurrentConfig;
                case RegistryHiveTypes.HKEY_CURRENT_USER:
                    return Registry.CurrentUser;
                case RegistryHiveTypes.HKEY_LOCAL_MACHINE:
                    return Registry.LocalMachine;
                case RegistryHiveTypes.HKEY_USERS:
                    return Registry.Users;
                case RegistryHiveTypes.HKEY_PERFORMANCE_DATA:
                    return Registry.PerformanceData;
                default:
                    // Reached for any enum value outside the six listed cases.
                    throw new NotImplementedException("The RegistryHive " + registryHive + " is not defined");
            }
        }

        public static string GetDataOfRegistryValue(string registryKey)
        {
            // Lower-casing here lets the hive prefix test ignore case. The lower-cased subkey
            // still opens the same key, because registry names are case-insensitive.
            registryKey = registryKey.ToLowerInvariant();
            // The key group is greedy, so it takes everything up to the last backslash and the
            // value group takes the remainder. For example "software\foo\bar" gives key
            // "software\foo" and value "bar".
            var regexToRetriveKeyAndValue = new Regex(@"(?<key>.+)\\(?<value>.+)");
            // iterate all hive types and retrive the according key class for it
            foreach (
                RegistryHiveTypes knownHiveType in
                    AllRegistryHiveTypes.Where(
                        knownHiveType => registryKey.StartsWith(knownHiveType.ToString().ToLowerInvariant())))
            {
                var hiveString = knownHiveType.ToString().ToLowerInvariant();

                // get the according base key e.g. "HKEY_CURRENT_USER"
                RegistryKey baseKey = GetBaseKey(knownHiveType);

                // retive the access key within the registry where the value is located
                var accessKey = registryKey.Length > hiveString.Length ? registryKey.Substring(hiveString.Length + 1) : string.Empty;


                // For "hkey_current_user\software\foo\bar" the access key is "software\foo\bar".
                // If there is no backslash after the hive, the match fails, the key group is
                // empty, and the method ends with null.
                Match match = regexToRetriveKeyAndValue.Match(accessKey);
                if (match == null)
                {
                    // Each break leaves the loop and falls through to the final return of null.
                    // Since only one hive can match, this has the same effect as returning null
                    // directly.
                    break;
                }
                if (match.Groups.Count < 3)
                {
                    break;
                }
                string rKey = match.Groups["key"].ToString();
                if (String.IsNullOrEmpty(rKey))
                {
                    break;
                }
                string rValue = match.Groups["value"].ToString();
                if (String.IsNullOrEmpty(rValue))
                {
                    break;
                }
                // open the according key
                RegistryKey key = baseKey.OpenSubKey(rKey);
                if (key == null)
                {
                    break;
                }
                object regValue = key.GetValue(rValue);
                // The key is closed after the value has been read, so regValue stays usable.
                key.Close();
                if (regValue == null)
                {
                    break;
                }
                string regValueAsString = regValue.ToString();
                // Non-string data goes through ToString, so a DWORD of 5 becomes "5". Data that
                // converts to an empty string is reported as null, the same as a missing value.
                return String.IsNullOrEmpty(regValueAsString) ? null : regValueAsString;
            }
            return null;
        }

        public static bool IsKeyExisting(string registryKey)
        {
            registryKey = registryKey.ToLowerInvariant();
            // iterate all hive types and retrive the according key class for it
            foreach (
                RegistryHiveTypes knownHiveType in
                    AllRegistryHiveTypes.Where(
                        knownHiveType => registryKey.StartsWith(knownHiveType.ToString().ToLowerInvariant())))
            {
                var hiveString = knownHiveType.ToString().ToLowerInvariant();

                // get the according base key e.g. "HKEY_CURRENT_USER"
                RegistryKey baseKey = GetBaseKey(knownHiveType);

                // retive the access key within the registry where the value is located
                var accessKey = registryKey.Length > hiveString.Length ? registryKey.Substring(hiveString.Length + 1) : string.Empty;


                // The using block disposes the opened key. The result is true exactly when
                // OpenSubKey returns a key, and an exception from OpenSubKey propagates to the
                // caller.
                using (RegistryKey key = baseKey.OpenSubKey(accessKey))
                {
                    return key != null;
                }
            }
            // Reached when the path starts with no hive name.
            return false;
        }
    }
}
