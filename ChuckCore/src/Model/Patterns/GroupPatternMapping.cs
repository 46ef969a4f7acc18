/*
 * Keeps a two-way index between groups and patterns: one dictionary maps each group to its
 * patterns and the other maps each pattern to its groups. Both are changed together under one
 * lock. The index can be filled from the groups' Patterns lists, from their PatternIds, or by
 * merging another mapping. MovePatternToNewGroup updates the index and also the two groups' own
 * Patterns and PatternIds.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ChuckCore.Model.Patterns
{
    public class GroupPatternMapping
    {
        private readonly object _lockObject = new object();
        private readonly Dictionary<CGroup, List<CPattern>> _groupPatternMapping = new Dictionary<CGroup, List<CPattern>>();
        private readonly Dictionary<CPattern, List<CGroup>> _patternGroupMapping = new Dictionary<CPattern, List<CGroup>>();

        public GroupPatternMapping()
        {
        }

        public GroupPatternMapping(IEnumerable<CPattern> patterns)
        {
            foreach (var pattern in patterns)
            {
                var cGroup = pattern as CGroup;
                if (cGroup != null && cGroup.Patterns != null)
                {
                    foreach (var cPattern in cGroup.Patterns)
                    {
                        AddMapping(cGroup, cPattern);
                    }
                }
            }
        }

        public void AddMapping(IEnumerable<CGroup> cGroups, CPattern cPattern)
        {
            foreach (var cGroup in cGroups)
            {
                AddMapping(cGroup, cPattern);
            }
        }

        /// <summary>
        /// Duplicates are skipped in both directions. A fresh list is stored only when its key was
        /// absent, so existing lists are extended in place.
        /// </summary>
        public void AddMapping(CGroup cGroup, CPattern cPattern)
        {
            lock (_lockObject)
            {
                List<CPattern> patterns = _groupPatternMapping.ContainsKey(cGroup) ? _groupPatternMapping[cGroup] : new List<CPattern>();
                if (!patterns.Contains(cPattern))
                {
                    patterns.Add(cPattern);
                }
                if (!_groupPatternMapping.ContainsKey(cGroup))
                {
                    _groupPatternMapping.Add(cGroup, patterns);
                }

                var groups = _patternGroupMapping.ContainsKey(cPattern) ? _patternGroupMapping[cPattern] : new List<CGroup>();
                if (!groups.Contains(cGroup))
                {
                    groups.Add(cGroup);
                }
                if (!_patternGroupMapping.ContainsKey(cPattern))
                {
                    _patternGroupMapping.Add(cPattern, groups);
                }
            }
        }

        /// <summary>
        /// The groups are read as a copy first, and then each pair is removed under its own lock.
        /// </summary>
        public void RemoveMapping(CPattern pattern)
        {
            var groups = GetGroupsForPattern(pattern).ToList();
            foreach (var group in groups)
            {
                RemoveMapping(group, pattern);
            }
        }

        /// <summary>
        /// A key whose list becomes empty is dropped, so every stored key has at least one entry.
        /// An absent key yields a throwaway empty list, and removing it does nothing.
        /// </summary>
        public void RemoveMapping(CGroup cGroup, CPattern cPattern)
        {
            lock (_lockObject)
            {
                List<CPattern> patterns = _groupPatternMapping.ContainsKey(cGroup) ? _groupPatternMapping[cGroup] : new List<CPattern>();
                if (patterns.Contains(cPattern))
                {
                    patterns.Remove(cPattern);
                }
                if (patterns.Count == 0)
                {
                    _groupPatternMapping.Remove(cGroup);
                }
                var groups = _patternGroupMapping.ContainsKey(cPattern) ? _patternGroupMapping[cPattern] : new List<CGroup>();
                if (groups.Contains(cGroup))
                {
                    groups.Remove(cGroup);
                }
                if (groups.Count == 0)
                {
                    _patternGroupMapping.Remove(cPattern);
                }
            }
        }

        public IEnumerable<CGroup> GetGroupsForPattern(CPattern pattern)
        {
            IEnumerable<CGroup> groups;
            lock (_lockObject)
            {
                // A copy made under the lock is returned, so callers may read it while the mapping
                // changes.
                groups = _patternGroupMapping.ContainsKey(pattern) ? new List<CGroup>(_patternGroupMapping[pattern]) : new List<CGroup>();
            }
            return groups;
        }

        /// <summary>
        /// Unlike GetGroupsForPattern, the stored list itself is returned, not a copy, so later
        /// AddMapping and RemoveMapping calls change it.
        /// </summary>
        public List<CPattern> GetPatternsForGroup(CGroup cGroup)
        {
            List<CPattern> patterns;
            lock (_lockObject)
            {
                patterns = _groupPatternMapping.ContainsKey(cGroup) ? _groupPatternMapping[cGroup] : new List<CPattern>();
            }
            return patterns;
        }

        /// <summary>
        /// A child group that also appears in patterns is visited twice, once directly and once
        /// through recursion, and AddMapping ignores the repeated pairs. The work grows with the
        /// number of groups times the number of patterns.
        /// </summary>
        public void ApplyGroupMappingsFromIds(IEnumerable<CPattern> patterns)
        {
            List<CGroup> allGroups = patterns.OfType<CGroup>().ToList();
            foreach (var group in allGroups)
            {
                ApplyGroupMappingsFromGroupIdRecursion(patterns, group);
            }
        }

        private void ApplyGroupMappingsFromGroupIdRecursion(IEnumerable<CPattern> patterns, CGroup group )
        {
            List<long> patternIds = group.PatternIds;
            foreach (var pattern in patterns)
            {
                if (patternIds.Contains(pattern.Id))
                {
                    AddMapping(group, pattern);
                }
            }
            if (group.ChildGroups == null) return;
            foreach (var cGroup in group.ChildGroups)
            {
                ApplyGroupMappingsFromGroupIdRecursion(patterns, cGroup);
            }
        }

        public void Merge(GroupPatternMapping otherGroupPatternMapping)
        {
            // The other mapping is copied under its lock, then added under this one's.
            Dictionary<CGroup, List<CPattern>> otherMapping;
            lock (otherGroupPatternMapping._lockObject)
            {
                otherMapping = otherGroupPatternMapping._groupPatternMapping.ToDictionary(e => e.Key, e => e.Value.ToList());
            }
            // AddMapping skips pairs already present, so groups and patterns found in both
            // mappings are not duplicated.
            foreach (var cGroup in otherMapping)
            {
                foreach (var pattern in cGroup.Value)
                {
                    AddMapping(cGroup.Key, pattern);
                }
            }
        }

        public void MovePatternToNewGroup(CPattern pattern, CGroup oldGroup, CGroup newGroup)
        {
            if (pattern.Id == 634299976417089043)
            {
                Console.WriteLine();
            }
            // The old group loses the pattern from the index, from its Patterns list and from its
            // PatternIds before the new group gains it.
            RemoveMapping(oldGroup, pattern);
            if (oldGroup.Patterns != null)
            {
                oldGroup.Patterns.Remove(pattern);
            }
            oldGroup.PatternIds.Remove(pattern.Id);
            AddMapping(newGroup, pattern);
            // As in AddPattern, a pattern already in the group is not listed twice.
            if (newGroup.Patterns != null && !newGroup.Patterns.Contains(pattern))
            {
                newGroup.Patterns.Add(pattern);
            }
            if (!newGroup.PatternIds.Contains(pattern.Id))
            {
                newGroup.PatternIds.Add(pattern.Id);
            }
        }
    }
}
