using System.Collections.Generic;

namespace ChuckCore.Model.Enums
{
    /// <summary>
    /// List of possible Operation Systems.
    /// Just shortcut names without version or other stuff.
    /// </summary>
    public enum OsVersion
    {
        /// <summary>
        /// x86 WindowsXP
        /// </summary>
        WINDOWS_XP,
        /// <summary>
        /// 64bit WindowsXP
        /// </summary>
        WINDOWS_XP_64,
        /// <summary>
        /// x86 WindowsVista
        /// </summary>
        WINDOWS_VISTA,
        /// <summary>
        /// 64bit WindowsVista
        /// </summary>
        WINDOWS_VISTA_64,
        /// <summary>
        /// x86 Windows7
        /// </summary>
        WINDOWS_7,
        /// <summary>
        /// 64bit Windows7
        /// </summary>
        WINDOWS_7_64,
        /// <summary>
        /// All OS - Do it no metter what OS is used.
        /// </summary>
        IGNORE
    }
}
