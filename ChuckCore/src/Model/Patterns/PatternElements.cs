using System;

namespace ChuckCore.Model.Patterns
{
    public static class PatternElements
    {
        /// <summary>
        /// The URI that stands for the whole URL history of the system.
        /// </summary>
        public const string FULL_HISTORY_URL = "urlhistory://all";

        /// <summary>
        /// The major version of the operating system, for log lines.
        /// </summary>
        public static readonly int OSMAJORVERSION = Environment.OSVersion.Version.Major;
    }
}
