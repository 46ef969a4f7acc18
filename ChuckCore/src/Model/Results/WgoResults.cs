/*
 * Snapshot of a finished search, holding found states per group and per pattern. The constructor
 * checks its arguments and files each directory, file and registry key state under its pattern. It
 * also records each group with the list its States property returns. Query methods read groups
 * from a copy made by Groups and filter their states by type. They work either for one group,
 * named exactly, or across all groups when no name is given. Creation time is taken once, at
 * construction.
 */
using System.Collections.Generic;
using ChuckCore.Collections;
using ChuckCore.Model.Patterns;
using System;
using System.Linq;

namespace ChuckCore.Model.Results
{
    public class WgoResults
    {
        private readonly DateTime _creationTime;
        /// <summary>
        /// Keys are the groups whose States was not null at construction; values are the lists that
        /// States returned then.
        /// </summary>
        private readonly Dictionary<CGroup, IList<AbstractState>> _resultsGroups = new Dictionary<CGroup, IList<AbstractState>>();
        /// <summary>
        /// One list per pattern, holding each distinct state once.
        /// </summary>
        private readonly Dictionary<CPattern, IList<AbstractState>> _statesByPattern = new Dictionary<CPattern, IList<AbstractState>>();
        private string _name;
        
        /**
         * <summary>
         * After search has been completed this object is created.
         * </summary>
         */
        public WgoResults(IEnumerable<CGroup> groups, List<DiskState> diskStates, IEnumerable<DirectoryState> directoryStates,
            IEnumerable<FileState> fileStates, IEnumerable<RegistryKeyState> registryKeyStates, GroupPatternMapping groupPatternMapping)
        {
            _creationTime = DateTime.Now;
            if (groups == null) {
                throw new ArgumentNullException("groups", "WgoResults::WgoResults() WgoResults can not be created with null arguments.");
            }
            if (directoryStates == null) {
                throw new ArgumentNullException("directoryStates", "WgoResults::WgoResults() WgoResults can not be created with null arguments.");
            }
            if (fileStates == null) {
                throw new ArgumentNullException("fileStates", "WgoResults::WgoResults() WgoResults can not be created with null arguments.");
            }
            if (registryKeyStates == null) {
                throw new ArgumentNullException("registryKeyStates", "WgoResults::WgoResults() WgoResults can not be created with null arguments.");
            }
            if (groupPatternMapping == null) {
                throw new ArgumentNullException("groupPatternMapping", "WgoResults::WgoResults() WgoResults can not be created with null arguments.");
            }

            foreach (var directoryState in directoryStates)
            {
                var pattern = directoryState.DirectoryPattern;
                var containedInPatternDict = _statesByPattern.ContainsKey(pattern);
                // Reuses the pattern's list when present, otherwise a new empty SynchronizedList
                // that is added below; the Contains check keeps a state seen twice from being
                // stored twice, while two distinct states of one pattern end up in one list of
                // two.
                var stateList = containedInPatternDict ? _statesByPattern[pattern] : new SynchronizedList<AbstractState>(0);
                if (!stateList.Contains(directoryState))
                {
                    stateList.Add(directoryState);
                }
                if (!containedInPatternDict)
                {
                    _statesByPattern.Add(pattern, stateList);
                }
            }
            // Shares _statesByPattern with the directory loop; keys are pattern objects, so states
            // of different kinds share a list only under the same pattern object.
            foreach (var fileState in fileStates)
            {
                var pattern = fileState.FilePattern;
                var containedInPatternDict = _statesByPattern.ContainsKey(pattern);
                var stateList = containedInPatternDict ? _statesByPattern[pattern] : new SynchronizedList<AbstractState>(0);
                if (!stateList.Contains(fileState))
                {
                    stateList.Add(fileState);
                }
                if (!containedInPatternDict)
                {
                    _statesByPattern.Add(pattern, stateList);
                }
            }
            foreach (var registryKeyState in registryKeyStates)
            {
                var pattern = registryKeyState.RegistryKeyPattern;
                var containedInPatternDict = _statesByPattern.ContainsKey(pattern);
                var stateList = containedInPatternDict ? _statesByPattern[pattern] : new SynchronizedList<AbstractState>(0);
                if (!stateList.Contains(registryKeyState))
                {
                    stateList.Add(registryKeyState);
                }
                if (!containedInPatternDict)
                {
                    _statesByPattern.Add(pattern,stateList);
                }
            }

            foreach (var group in groups)
            {
                if (group.States != null)
                {
                    // Holds the list's SyncRoot while it is stored; Dictionary.Add throws
                    // ArgumentException if a group already present as a key comes again.
                    lock (group.States.SyncRoot)
                    {
                        _resultsGroups.Add(group, group.States);
                    }
                }
            }
        }

        public IEnumerable<CGroup> Groups
        {
            get {
                // A new list is built from the dictionary keys on each call, so each caller gets
                // its own copy of the group set.
                var sList = new SynchronizedList<CGroup>(0);
                sList.AddRange(_resultsGroups.Keys.ToList());
                return sList; 
            }
        }

        public string Name
        {
            get { return _name; }
        }

        public DateTime CreationTime
        {
            get { return _creationTime; }
        }

        public IEnumerable<AbstractState> GetStatesForGroup(CGroup cGroup)
        {
            // An unknown group gives an empty list; a known group's states are copied into a new
            // list, so callers cannot change the stored one.
            var states = _resultsGroups.ContainsKey(cGroup) ? _resultsGroups[cGroup] : new List<AbstractState>();
            var newList = new List<AbstractState>(); 
            newList.AddRange(states);
            return newList;
        }

        public List<FileState> GetFileStates(string groupName = null) {
            if (string.IsNullOrEmpty(groupName))
            {
                var states = new List<FileState>();
                // With no name, the states of every group are concatenated in Groups order, so a
                // state held by two groups would appear twice.
                foreach (var g in Groups)
                {
                    // Reads g.States as it is now, not the list stored in _resultsGroups at
                    // construction.
                    states.AddRange(g.States.GetListOfType<FileState>());
                }
                return states;
            }
            // The name match is exact and case-sensitive; with duplicate names the first group in
            // Groups order wins, and no match gives an empty list.
            var group = Groups.FirstOrDefault(e => e.Name.Equals(groupName));
            return group != null ? group.States.GetListOfType<FileState>() : new List<FileState>();
        }


        public List<FileContentState> GetFileContentStates(string groupName = null) {
            if (string.IsNullOrEmpty(groupName))
            {
                var states = new List<FileContentState>();
                foreach (var g in Groups)
                {
                    states.AddRange(g.States.GetListOfType<FileContentState>());
                }
                return states;
            }
            var group = Groups.FirstOrDefault(e => e.Name.Equals(groupName));
            return group != null ? group.States.GetListOfType<FileContentState>() : new List<FileContentState>();
        }

        /// <summary>
        /// Unlike the two methods above, groupName has no default, but null or empty still means
        /// all groups.
        /// </summary>
        public List<RegistryKeyState> GetRegistryStates(string groupName)
        {
            if (string.IsNullOrEmpty(groupName))
            {
                var states = new List<RegistryKeyState>();
                foreach(var g in Groups)
                {
                    states.AddRange(g.States.GetListOfType<RegistryKeyState>());
                }
                return states;
            }
            var group = Groups.FirstOrDefault(e => e.Name.Equals(groupName));
            return group != null ? group.States.GetListOfType<RegistryKeyState>() : new List<RegistryKeyState>();
        }

        public List<AbstractState> GetAllStatesForGroup(string groupName)
        {
            if (string.IsNullOrEmpty (groupName)) {
                var states = new List<AbstractState>();
                foreach (var g in Groups)
                {
                    // This branch takes a copy of each group's elements instead of filtering them
                    // by type.
                    states.AddRange(g.States.GetCopyOfElements());
                }
                return states;
            }
            else
            {
                var group = Groups.FirstOrDefault(e => e.Name.Equals(groupName));
                return group != null ? group.States.GetListOfType<AbstractState>() : new List<AbstractState>();
            }
        }
    }
}
