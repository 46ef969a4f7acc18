namespace ChuckCore.Model.Enums
{
    /// <summary>
    /// Pattern type.
    /// </summary>
    public enum PatternType
    {
        /// <summary>
        /// Operation System logical remains.
        /// One or more directory path devices.
        /// </summary>
        COMPUTER,
        /// <summary>
        /// Unknown type.
        /// </summary>
        UNKNOWN,
        /// <summary>
        /// Containment of another omnes types.
        /// </summary>
        CATEGORY,
        /// <summary>
        /// Volume of storage.
        /// </summary>
        DISK,
        /// <summary>
        /// Collection of files and directories.
        /// </summary>
        DIRECTORY,
        /// <summary>
        /// Operation System or application file.
        /// </summary>
        FILE,
        /// <summary>
        /// Registry key.
        /// </summary>
        GROUP,
        /// <summary>
        /// Registry value.
        /// </summary>
        REGISTRY_VALUE,
        /// <summary>
        /// Text content of file.
        /// </summary>
        FILE_CONTENT,
        /// <summary>
        /// Registry data.
        /// </summary>
        REGISTRY_DATA
    }
}
