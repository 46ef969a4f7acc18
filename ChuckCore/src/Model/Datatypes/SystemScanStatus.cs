namespace ChuckCore.Model.Datatypes
{
    /// <summary>
    /// Structure of scan status data.
    /// </summary>
    public struct SystemScanStatus
    {
        /// <summary>
        /// Name of application used to scan.
        /// </summary>
        public string ApplicationName;
        /// <summary>
        /// Text description of current process.
        /// </summary>
        public string AdditionalInfo;
        /// <summary>
        /// Total number of performed searches
        /// </summary>
        public long NumberOfPerformedSeaches;
    }
}
