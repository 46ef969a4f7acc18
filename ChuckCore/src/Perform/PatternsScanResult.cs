using System.Collections.Generic;
using ChuckCore.Model;

namespace ChuckCore.Perform
{
    /// <summary>
    /// The states one scan found, by kind.
    /// </summary>
    public class PatternsScanResult
    {
        /// <summary>
        /// Leaves every list null, so readers must check before use.
        /// </summary>
        public PatternsScanResult()
        {
        }

        /// <summary>
        /// The lists are kept by reference, so later changes to them show here. Note that
        /// fileContentStates comes before the two registry lists.
        /// </summary>
        public PatternsScanResult(List<DiskState> diskStates, List<DirectoryState> directoryStates, List<FileState> fileStates, List<FileContentState> fileContentStates, List<RegistryKeyState> registryStates, List<RegistryDataState> registryDataStates)
        {
            DiskStates = diskStates;
            DirectoryStates = directoryStates;
            FileStates = fileStates;
            FileContentStates = fileContentStates;
            RegistryStates = registryStates;
            RegistryDataStates = registryDataStates;
        }

        public List<DiskState> DiskStates { get; private set; }

        public List<DirectoryState> DirectoryStates { get; private set; }

        public List<FileState> FileStates { get; private set; }

        /// <summary>
        /// Registry keys; their values are in RegistryDataStates.
        /// </summary>
        public List<RegistryKeyState> RegistryStates { get; private set; }

        public List<RegistryDataState> RegistryDataStates { get; private set; }

        public List<FileContentState> FileContentStates { get; private set; }
    }
}
