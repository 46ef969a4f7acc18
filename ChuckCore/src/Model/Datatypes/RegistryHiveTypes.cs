using ChuckCore.CModel.Enums;
using Microsoft.Win32;

namespace ChuckCore.Model.Datatypes
{
    /// <summary>
    /// Windows Registry Hive Types.
    /// Just for simplified work with <see cref="Microsoft.Win32.RegistryKey"/> class.
    /// </summary>
    public enum RegistryHiveTypes
    {
        /// <summary>
        /// HKEY_CLASSES_ROOT
        /// </summary>
        HKEY_CLASSES_ROOT,          // HKEY_CLASSES_ROOT
        /// <summary>
        /// HKEY_CURRENT_USER
        /// </summary>
        HKEY_CURRENT_USER,          // HKEY_CURRENT_USER
        /// <summary>
        /// HKEY_LOCAL_MACHINE
        /// </summary>
        HKEY_LOCAL_MACHINE,         // HKEY_LOCAL_MACHINE
        /// <summary>
        /// HKEY_USERS (written KEY_USERS in description files)
        /// </summary>
        [System.Xml.Serialization.XmlEnum("KEY_USERS")]
        HKEY_USERS,                  // HKEY_USERS
        /// <summary>
        /// HKEY_CURRENT_CONFIG
        /// </summary>
        HKEY_CURRENT_CONFIG,
        /// <summary>
        /// HKEY_PERFORMANCE_DATA (written PERFORMANCE_DATA in description files)
        /// </summary>
        [System.Xml.Serialization.XmlEnum("PERFORMANCE_DATA")]
        HKEY_PERFORMANCE_DATA,
        /// <summary>
        /// UNDEFINED
        /// </summary>
        UNDEFINED
    }
}
