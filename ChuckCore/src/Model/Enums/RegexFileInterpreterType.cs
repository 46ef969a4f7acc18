namespace ChuckCore.Model.Enums
{
    /// <summary>
    /// How the content of a file is read when a file content pattern is applied to it.
    /// </summary>
    public enum RegexFileInterpreterType
    {
        REGULAR_EXPRESSION,
        INI_FILE,
        SQLITE_DATABASE,
        OFFICE_FILE_METADATA_CLEANER,
        WINDOWS_EVENT_LOGS_CLEANER,
        WINDOWS_RESORE_POINTS_CLEANER,
        WINDOWS_INDEX_DAT_BROWSER_HISTORY_CONTENT_CLEANER,
        WINDOWS_RECYCLE_BIN_CLEANER
    }
}
