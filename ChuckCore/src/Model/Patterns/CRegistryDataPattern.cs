/*
 * Describes a registry value check that belongs to a parent registry pattern: the value kind, the
 * data to look for, the data to write, an action, a create flag, an invert flag and two lists of
 * state Ids. The parent link is marked XmlIgnore and is kept as ParentRegistryPatternId.
 * RemoveReferences breaks that link when the parent is deleted, and IsWhitelisted passes the
 * whitelist question to the parent.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using ChuckCore.Model.Enums;
using Microsoft.Win32;

namespace ChuckCore.Model.Patterns
{
    public class CRegistryDataPattern : CPattern
    {
        #region Constructors
        /// <summary>
        /// Name, Id and PatternType keep their defaults here, whereas the named constructors get a
        /// fresh, strictly increasing Id from the base.
        /// </summary>
        public CRegistryDataPattern()
        {
            
        }

        public CRegistryDataPattern(string name)
            : base(name, PatternType.REGISTRY_DATA)
        {
           
        }

        /// <summary>
        /// The two Id lists are stored as the references passed in, so later changes the caller
        /// makes to them show through.
        /// </summary>
        public CRegistryDataPattern(string name, CRegistryPattern parentRegistryKey, RegistryValueKind dataType, Action actionWhenToPerform, string dataToBeChecked, string dataToBeSet, bool createKeyAndDataIfItDoesntExist, bool invertSearch, List<long> requiredIdsBeforeExecuting, List<long> requiredIdsBeforeExecutingInverse)
            : base(name, PatternType.REGISTRY_DATA)
        {
            ParentRegistryKey = parentRegistryKey;
            DataType = dataType;
            ActionWhenToPeroform = actionWhenToPerform;
            DataToBeCheckedFor = dataToBeChecked;
            DataToBeSet = dataToBeSet;
            CreateKeyIfItDoesntExist = createKeyAndDataIfItDoesntExist;
            InvertSearch = invertSearch;
            ReqiredStateIdsBeforeExecuting = requiredIdsBeforeExecuting;
            ReqiredStateIdsInverseBeforeExecuting = requiredIdsBeforeExecutingInverse;
        }
        #endregion

        #region Fields
        private CRegistryPattern _parentRegistryKey;
        /// <summary>
        /// Mirrors ParentRegistryKey's Id for storage, or holds long.MinValue when there is no
        /// parent.
        /// </summary>
        public long ParentRegistryPatternId;
        private RegistryValueKind _registryDataType;
        private string _dataToBeSet;
        private string _dataToBeCheckedFor;
        private Action _actionWhenToPerform;
        private bool _createKeyIfItDoesntExist;
        private bool _invertSearch;
        private List<long> reqiredStateIdsBeforeExecuting;
        private List<long> reqiredStateIdsInverseBeforeExecuting;

        [XmlIgnore]
        public CRegistryPattern ParentRegistryKey
        {
            get { return _parentRegistryKey; }
            set 
            {
                _parentRegistryKey = value;
                ParentRegistryPatternId = value == null ? long.MinValue : value.Id;
            }
        }

        public RegistryValueKind DataType
        {
            get { return _registryDataType; }
            set { _registryDataType = value; }
        }

        public string DataToBeSet
        {
            get { return _dataToBeSet; }
            set { _dataToBeSet = value; }
        }

        public string DataToBeCheckedFor
        {
            get { return _dataToBeCheckedFor; }
            set { _dataToBeCheckedFor = value; }
        }

        public Action ActionWhenToPeroform
        {
            get { return _actionWhenToPerform; }
            set { _actionWhenToPerform = value; }
        }

        public bool CreateKeyIfItDoesntExist
        {
            get { return _createKeyIfItDoesntExist; }
            set { _createKeyIfItDoesntExist = value; }
        }

        public bool InvertSearch
        {
            get { return _invertSearch; }
            set { _invertSearch = value; }
        }

        public List<long> ReqiredStateIdsBeforeExecuting
        {
            get
            {
                return reqiredStateIdsBeforeExecuting;
            }
            set
            {
                reqiredStateIdsBeforeExecuting = value;
            }
        }

        public List<long> ReqiredStateIdsInverseBeforeExecuting
        {
            get
            {
                return reqiredStateIdsInverseBeforeExecuting;
            }
            set
            {
                reqiredStateIdsInverseBeforeExecuting = value;
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// The parent link is cleared only when the removed pattern is this exact CRegistryPattern
        /// instance, and it goes through the setter so the stored Id is reset as well.
        /// </summary>
        public void RemoveReferences(CPattern patternToBeRemoved)
        {
            var registryPattern = patternToBeRemoved as CRegistryPattern;
            if (ParentRegistryKey != null && registryPattern != null && ParentRegistryKey == registryPattern)
                ParentRegistryKey = null;
        }

        /// <summary>
        /// Defers entirely to the parent registry pattern, which in turn asks its category.
        /// </summary>
        public bool IsWhitelisted(IEnumerable<long> onlySearchThesePatterns)
        {
            return ParentRegistryKey.IsWhitelisted(onlySearchThesePatterns);
        }
#endregion
    }
}
