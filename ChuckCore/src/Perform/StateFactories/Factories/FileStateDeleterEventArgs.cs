using System;
using System.Collections.Generic;
using ChuckCore.Model.Interfaces;
using ChuckCore.Model.Patterns;

namespace ChuckCore.Perform.StateFactories.Factories
{
    /// <summary>
    /// Raised by FileStateDeleter for each state whose file was shredded, or was found still
    /// present afterwards.
    /// </summary>
    internal sealed class FileStateDeleterEventArgs : EventArgs
    {
        /// <summary>
        /// All values are stored as given. StatesCollection is the caller's own dictionary, so a
        /// handler sees and can change it. Deleted false means the file was found still present.
        /// </summary>
        public FileStateDeleterEventArgs(IDictionary<string, IList<IDeletableState>> statesCollection, IDeletableState state, int completedFilesCount, CGroup diskGroup, CGroup registryGroup, CGroup fileTypeGroup, int totalFilesToDelete, bool deleted)
        {
            StatesCollection = statesCollection;
            State = state;
            CompletedFilesCount = completedFilesCount;
            DiskGroup = diskGroup;
            RegistryGroup = registryGroup;
            FileTypeGroup = fileTypeGroup;
            TotalFilesToDelete = totalFilesToDelete;
            Deleted = deleted;
        }

        public IDictionary<string, IList<IDeletableState>> StatesCollection { get; private set; }

        public IDeletableState State { get; private set; }

        /// <summary>
        /// With TotalFilesToDelete this gives progress, e.g. 3 and 12 → 25%. A total of 0 must be
        /// guarded before dividing.
        /// </summary>
        public int CompletedFilesCount { get; private set; }

        public CGroup DiskGroup { get; private set; }

        public CGroup RegistryGroup { get; private set; }

        public CGroup FileTypeGroup { get; private set; }

        public int TotalFilesToDelete { get; private set; }

        public bool Deleted { get; private set; }
    }
}
