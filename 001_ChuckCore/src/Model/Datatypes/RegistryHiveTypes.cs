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
        /// KEY_USERS
        /// </summary>
        KEY_USERS,                   // KEY_USERS
        /// <summary>
        /// HKEY_CURRENT_CONFIG
        /// </summary>
        HKEY_CURRENT_CONFIG,
        /// <summary>
        /// PERFORMANCE_DATA
        /// </summary>
        PERFORMANCE_DATA,
        /// <summary>
        /// UNDEFINED
        /// </summary>
        UNDEFINED
    }
}
