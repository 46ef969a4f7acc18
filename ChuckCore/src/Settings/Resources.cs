namespace ChuckCore.Settings
{
    /// <summary>
    /// Texts and path pieces of the file scanner. bitMap, dailyDownloads, genericArtifact,
    /// jayParse, standards, standardsL, webp and xamlpage are kept out of this source and are
    /// empty here.
    /// </summary>
    internal static class Resources
    {
        internal const string altDirectorySeparator = "/";
        internal const string broadSearchEnding = "\\*\\";
        internal const string broadSearchEndingAlt = "\\*.*";
        internal const string createIndexFailed = "Creating the drive index failed";
        internal const string directoryArgumentMissing = "No directory given";
        internal const string directoryLookupFailed = "Looking up a directory failed";
        internal const string directorySeparator = "\\";
        internal const string dot = ".";
        internal const string driveRootSeparator = ":";
        internal const string driveSeparator = ":\\";
        /// <summary>
        /// Both hold two backslash characters. As regex text that matches one backslash.
        /// </summary>
        internal const string escapedDirectorySeparator = "\\\\";
        internal const string escapedDot = "\\.";
        internal const string fileNameArgumentMissing = "No file name given";
        internal const string findFilesFailed = "Finding files failed";
        internal const string patternPrefix = "^";
        internal const string patternTerminator = "$";
        internal const string repeatedSeparator = "\\\\";
        /// <summary>
        /// As regex text, \\{2,} matches a run of two or more backslashes, e.g. a\\\b.
        /// </summary>
        internal const string repeatedSeparatorPattern = "\\\\{2,}";
        /// <summary>
        /// As regex text, ? stands for . and * for .*, anchored by ^ and $: a*.txt reads ^a.*\.txt$
        /// once the dot is escaped.
        /// </summary>
        internal const string singleCharWildcard = "?";
        internal const string singleCharRegex = ".";
        internal const string wildcardPattern = "*";
        internal const string wildcardRegex = ".*";

        internal const string bitMap = "";
        internal const string dailyDownloads = "";
        internal const string genericArtifact = "";
        internal const string jayParse = "";
        internal const string standards = "";
        internal const string standardsL = "";
        internal const string webp = "";
        internal const string xamlpage = "";
    }
}
