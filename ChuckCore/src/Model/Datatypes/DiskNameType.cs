using System;
using System.Management;

namespace ChuckCore.Model.Datatypes
{
    /// <summary>
    /// Type of disk naming or random.
    /// </summary>
    public enum DiskNameType
    {
        /// <summary>
        /// Single disk naming by device letter.
        /// </summary>
        LETTER,
        /// <summary>
        /// Single disk naming by system disk.
        /// </summary>
        SYSTEM_DRIVE,
        /// <summary>
        /// All the disks.
        /// </summary>
        ALL_DISKS
    }
}
