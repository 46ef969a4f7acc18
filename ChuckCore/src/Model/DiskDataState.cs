/*
 * Base for states backed by data on a disk. The constructor records the owning DiskState and an
 * optional parent directory, and registers the new state as a child of the disk. Subclasses supply
 * deletion, naming, size and existence checks. DeletePrevented is a flag that a subclass's Delete
 * can consult.
 */
namespace ChuckCore.Model
{
    using ChuckCore.Model.Interfaces;
    using Shredder;

    public abstract class DiskDataState : AbstractState, IDeletableState
    {
        private readonly DirectoryState _parentDirectory;
        private readonly DiskState _disk;
        private bool _deletePrevented;

        /// <summary>
        /// Chains to the parameterless AbstractState constructor, so Computer stays null. A null
        /// disk throws a NullReferenceException at the registration below.
        /// </summary>
        protected DiskDataState(DiskState disk, DirectoryState parentDirectory = null)
        {
            _disk = disk;
            _parentDirectory = parentDirectory;
            // This runs before any subclass constructor body. The disk therefore receives a state
            // whose own fields, such as a directory's path, are not yet set.
            _disk.AddChildState(this);
        }

        public DirectoryState ParentDirectory
        {
            get { return _parentDirectory; }
        }

        public DiskState Disk
        {
            get { return _disk; }
        }

        public bool DeletePrevented
        {
            get { return _deletePrevented; }
            set { _deletePrevented = value; }
        }

        public abstract bool Delete();
        public abstract bool DeleteWithShredder(Shredder.DeleteMethods deleteMethod, object syncLockForFileShredder);
        public abstract string GetName();
        public abstract long Size { get; }
        public abstract bool CheckDataExists();
    }
}
