/*
 * Models a named group node in a tree of patterns, with a parent link, child groups, member
 * patterns, a list of states, and three follow-up groups for success, failure and no result. The
 * reference properties marked XmlIgnore copy their target's Id into public long fields, with
 * long.MinValue meaning none, so the links can be stored as Ids. The ParentGroup setter keeps the
 * parent's ChildGroups list in step. SetAsParentInChildGroups goes the other way, setting parent
 * links from the ChildGroups lists without changing them. States pass between groups through
 * MoveStateToNewGroup, which locks both lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ChuckCore.Collections;
using ChuckCore.Model.Enums;
using ChuckCore.Model.Interfaces;

namespace ChuckCore.Model.Patterns
{
    public class CGroup : CPattern
    {
        #region Constructors
        /// <summary>
        /// ParentGroup is assigned through its setter, so this group is appended to the parent's
        /// ChildGroups. This group's own ChildGroups starts as an empty list.
        /// </summary>
        public CGroup(string patternName, CGroup parentGroup)
            : base(patternName, PatternType.GROUP)
        {
            ParentGroup = parentGroup;
            ChildGroups = new List<CGroup>();
        }

        public CGroup(string patternName, CGroup parentGroup, List<CCategoryPattern> childCategories)
            : base(patternName, PatternType.GROUP)
        {
            ParentGroup = parentGroup;
            ChildGroups = new List<CGroup>();
        }

        /// <summary>
        /// ChildGroups, Patterns and ParentGroup stay null here, and no Id is issued by the base.
        /// </summary>
        public CGroup():base(PatternType.GROUP)
        {
            States = new SynchronizedList<AbstractState>();
        }
        #endregion

        #region Fields
        private CGroup _parentGroup;
        private SynchronizedList<AbstractState> _states = new SynchronizedList<AbstractState>();
        public ChuckCore.Model.Enums.Action GroupAction;
        /// <summary>
        /// Each public long Id field beside an XmlIgnore reference holds that reference's Id, or
        /// long.MinValue once the reference is set to null.
        /// </summary>
        public long MoveToGroupAfterSuccessId;
        private CGroup _moveToGroupAfterSuccess;
        public long MoveToGroupAfterFailureId;
        private CGroup _moveToGroupAfterFailure;
        private List<CPattern> _patterns;
        public List<long> PatternIds = new List<long>();
        public long MoveToGroupAfterNoResultId;
        private CGroup _moveToGroupAfterNoResult;

        [XmlIgnore]
        public CGroup MoveToGroupAfterSuccess
        {
            get { return _moveToGroupAfterSuccess; }
            set
            {
                _moveToGroupAfterSuccess = value;
                MoveToGroupAfterSuccessId = value == null ? long.MinValue : value.Id;
            }
        }

        [XmlIgnore]
        public CGroup MoveToGroupAfterFailure
        {
            get { return _moveToGroupAfterFailure; }
            set
            {
                _moveToGroupAfterFailure = value;
                MoveToGroupAfterFailureId = value == null ? long.MinValue : value.Id;
            }
        }

        [XmlIgnore]
        public List<CPattern> Patterns
        {
            get { return _patterns; }
            set
            {
                // Every assignment rebuilds PatternIds from the new list, so the value must not be
                // null: it is enumerated.
                _patterns = value;
                PatternIds.Clear();
                foreach (var cPattern in value)
                {
                    PatternIds.Add(cPattern.Id);
                }
            }
        }

        [XmlIgnore]
        public CGroup MoveToGroupAfterNoResult
        {
            get { return _moveToGroupAfterNoResult; }
            set
            {
                _moveToGroupAfterNoResult = value;
                MoveToGroupAfterNoResultId = value == null ? long.MinValue : value.Id;
            }
        }

        #region Parent Group
        [XmlIgnore]
        public CGroup ParentGroup
        {
            get
            {
                return _parentGroup;
            }
            set
            {
                // Detaching from the old parent's ChildGroups before attaching to the new one
                // keeps this group in one parent list when it is moved through this setter.
                // Setting the same parent again moves the group to the end of that list.
                if (_parentGroup != null)
                {
                    _parentGroup.ChildGroups.Remove(this);
                }
                _parentGroup = value;
                if (_parentGroup != null)
                {
                    _parentGroup.ChildGroups.Add(this);
                }
            }
        }
        #endregion

        #region Child Groups
        private List<CGroup> _childGroups;
        public List<CGroup> ChildGroups
        {
            get { return _childGroups; }
            set
            {
                _childGroups = value;
            }
        }
        #endregion

        #region Execution Order
        private int _executionOrderIndex;
        public int ExecutionOrderIndex
        {
            get { return _executionOrderIndex; }
            set { _executionOrderIndex = value; }
        }
        #endregion

        #region States
        [XmlIgnore]
        public SynchronizedList<AbstractState> States
        {
            get
            {
                return _states;
            }
            set 
            {
                _states = value;
            }
        }
        #endregion
        #endregion

        #region Methods
        #region Standard Methods
        /// <summary>
        /// The path is built recursively from the root, so a group "B" under root "A" prints as
        /// "A\B".
        /// </summary>
        public override string ToString()
        {
            if (ParentGroup != null)
            {
                return ParentGroup + "\\" + Name;
            }
            return Name;
        }
        #endregion

        #region Custom Methods
        /// <summary>
        /// Groups are matched by Id, not by reference. A depth-first search returns true for this
        /// group itself or for any descendant.
        /// </summary>
        public bool HasChildInTree(CGroup cGroup)
        {
            return Id == cGroup.Id || ChildGroups.Any(e => e.HasChildInTree(cGroup));
        }

        /// <summary>
        /// The field is written directly instead of through the ParentGroup setter, because the
        /// setter would add the child to this ChildGroups list while it is being enumerated.
        /// </summary>
        public void SetAsParentInChildGroups()
        {
            foreach (var group in ChildGroups)
            {
                group._parentGroup = this;
                group.SetAsParentInChildGroups();
            }
        }

        /// <summary>
        /// Each link is cleared through its setter, so the matching Id field becomes long.MinValue.
        /// Clearing ParentGroup also takes this group out of the removed group's ChildGroups.
        /// </summary>
        public void RemoveReferences(CPattern patternToBeRemoved)
        {
            var group = patternToBeRemoved as CGroup;
            if (group != null)
            {
                if (ChildGroups != null)
                {
                    ChildGroups.Remove(group);
                }
                if (MoveToGroupAfterFailure != null && MoveToGroupAfterFailure == group)
                    MoveToGroupAfterFailure = null;
                if (MoveToGroupAfterNoResult != null && MoveToGroupAfterNoResult == group)
                    MoveToGroupAfterNoResult = null;
                if (MoveToGroupAfterSuccess != null && MoveToGroupAfterSuccess == group)
                    MoveToGroupAfterSuccess = null;
                if (ParentGroup != null && ParentGroup == group)
                    ParentGroup = null;
            }
            if (Patterns != null)
            {
                // The list is assigned back so that the setter rebuilds PatternIds without the
                // removed pattern's Id.
                var updatedPatterns = Patterns;
                updatedPatterns.Remove(patternToBeRemoved);
                Patterns = updatedPatterns;
            }
        }

        /// <summary>
        /// Descendants are listed in post-order, and this group is left out. For A → B → C, A gives
        /// [C, B].
        /// </summary>
        public IEnumerable<CGroup> GetAllChildGroups()
        {
            var childGroups = new List<CGroup>();
            if (ChildGroups != null)
            {
                foreach (var cGroup in ChildGroups)
                {
                    childGroups.AddRange(cGroup.GetAllChildGroups());
                    childGroups.Add(cGroup);
                }
            }
            return childGroups;
        }

        /// <summary>
        /// The state is taken out of the old list even if it is not there, and it is added to the
        /// new list only once.
        /// </summary>
        public static void MoveStateToNewGroup(AbstractState state, CGroup oldGroup, CGroup newGroup)
        {
            if (state == null) return;
            if (oldGroup == null) return;
            if (newGroup == null) return;
            // Both lists are locked, the group with the lower Id first, so two calls moving states
            // in opposite directions lock the pair in the same order.
            CGroup firstLocked = oldGroup.Id <= newGroup.Id ? oldGroup : newGroup;
            lock (firstLocked.States)
            {
                lock ((firstLocked == oldGroup ? newGroup : oldGroup).States)
                {
                    oldGroup.States.Remove(state);
                    if (!newGroup.States.Contains(state))
                    {
                        newGroup.States.Add(state);
                    }
                }
            }
        }

        /// <summary>
        /// The Contains checks keep both Patterns and PatternIds free of duplicates when the same
        /// pattern is added again.
        /// </summary>
        public void AddPattern(CPattern newPattern)
        {
            if (Patterns == null)
            {
                Patterns = new List<CPattern>();
            }
            if (!Patterns.Contains(newPattern))
            {
                Patterns.Add(newPattern);
            }
            if (!PatternIds.Contains(newPattern.Id))
            {
                PatternIds.Add(newPattern.Id);
            }
        }

        /// <summary>
        /// Only states that are AbstractState instances are moved to the trash group. Any other
        /// state is left where it is.
        /// </summary>
        internal static void RemovePatternFromGroup(IDeletableState state, CGroup currentGroup, CGroup trashGroup)
        {
            var abstractState = state as AbstractState;
            if (abstractState == null) return;
            MoveStateToNewGroup(abstractState, currentGroup, trashGroup);
        }
        #endregion
        #endregion
    }
}
