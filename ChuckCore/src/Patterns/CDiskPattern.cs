/*
 * Pattern of type DISK that describes disks by names, device types and a three-state writable
 * flag, plus a public Category field. The parameterless constructor keeps empty lists and
 * UNDEFINED, while the full constructor takes all three values as given.
 */
using System.Collections.Generic;
using ChuckCore.CModel.Enums;
using ChuckCore.Model.Datatypes;
using ChuckCore.Model.Enums;
using ChuckCore.Model.Patterns;

namespace ChuckCore.Patterns
{
    public class CDiskPattern : CPattern
    {
        public CCategoryPattern Category;
        private List<DiskName> _diskNames = new List<DiskName>();
        private List<DeviceType> _deviceTypes = new List<DeviceType>();
        /// <summary>
        /// UNDEFINED is the default that the parameterless constructor keeps, next to the two empty
        /// lists.
        /// </summary>
        private ThreeStateBoolean _writable = ThreeStateBoolean.UNDEFINED;

        public CDiskPattern(string patternName, List<DiskName> diskNames, List<DeviceType> deviceTypes, ThreeStateBoolean writable)
            : base(patternName, PatternType.DISK)
        {
            // The given lists replace the empty defaults as they are, so a null argument leaves
            // the matching property null.
            _diskNames = diskNames;
            _deviceTypes = deviceTypes;
            _writable = writable;
        }

        public CDiskPattern() : base(PatternType.DISK)
        {
            
        }

        public ThreeStateBoolean Writable
        {
            get
            {
                return _writable;
            }
            set
            {
                _writable = value;
            }
        }

        public List<DiskName> DiskNames
        {
            get
            {
                return _diskNames;
            }
            set
            {
                _diskNames = value;
            }
        }

        public List<DeviceType> DeviceTypes {
            get { return _deviceTypes; }
            set { _deviceTypes = value; }
        }

        /// <summary>
        /// A disk pattern prints as just its Name.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        public void RemoveReferences(CPattern patternToBeRemoved)
        {
 
        }
    }
}
