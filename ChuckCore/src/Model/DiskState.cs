/*
 * Models one drive in the state tree: its drive letter, device types, writability and disk pattern
 * are fixed at construction, and a list of child disk data states is kept for callers to add to,
 * remove from or clear. Pattern returns the disk pattern, and the simple name is the upper-cased
 * drive letter with a colon.
 */
namespace ChuckCore.Model
{
    using System;
    using System.Collections.Generic;
    using ChuckCore.CModel.Enums;
    using ChuckCore.Model.Datatypes;
    using ChuckCore.Model.Interfaces;
    using ChuckCore.Model.Patterns;
    using ChuckCore.Patterns;
    using CuteIO;

    public class DiskState : AbstractState, IHasChildStates<DiskDataState>
    {
        private readonly ICollection<DiskDataState> _childStates = new MList<DiskDataState>();
        /// <summary>
        /// DirectoryState builds its full paths from this letter plus ":\", so the letter must be
        /// set for those paths to name a real location.
        /// </summary>
        private readonly Char _driveLetter;
        private readonly List<DeviceTypes> _deviceTypes;
        private readonly ThreeStateBoolean _writable;
        private readonly CDiskPattern _diskPattern;

        /// <summary>
        /// Only this constructor registers the disk with a computer; the others leave Computer
        /// null.
        /// </summary>
        public DiskState(ComputerState computer) : base(computer)
        {
        }

        public DiskState()
        {
        }

        /// <summary>
        /// The other constructors leave the drive letter as '\0' and the pattern and device list
        /// null.
        /// </summary>
        public DiskState(Char driveLetter, List<DeviceTypes> deviceTypes, ThreeStateBoolean writable,
                         CDiskPattern diskPattern)
        {
            _driveLetter = driveLetter;
            _deviceTypes = deviceTypes;
            _writable = writable;
            _diskPattern = diskPattern;
        }

        public CDiskPattern DiskPattern
        {
            get { return _diskPattern; }
        }

        public Char DriveLetter
        {
            get { return _driveLetter; }
        }

        /// <summary>
        /// Returns the stored list itself, not a copy, so a caller's changes alter this disk's
        /// device types.
        /// </summary>
        public List<DeviceTypes> DeviceTypes
        {
            get { return _deviceTypes; }
        }

        public ThreeStateBoolean Writable
        {
            get { return _writable; }
        }

        public void AddChildState(DiskDataState state)
        {
            _childStates.Add(state);
        }

        /// <summary>
        /// Removing a state that is not in the list leaves it unchanged.
        /// </summary>
        public void RemoveChildState(DiskDataState state)
        {
            _childStates.Remove(state);
        }

        public override CPattern Pattern
        {
            get { return DiskPattern; }
        }

        public void ClearChildStates()
        {
            _childStates.Clear();
        }

        public override string GetSimpleName()
        {
            // Example: 'c' gives "C:".
            return DriveLetter.ToString().ToUpper() + @":";
        }
    }
}
