/*
 * Pattern of type COMPUTER that carries a list of OS versions.
 */
using System.Collections.Generic;
using ChuckCore.Model.Enums;
using ChuckCore.Model.Patterns;

namespace ChuckCore.Patterns
{
    public class CComputerPattern : CPattern
    {
        private List<OsVersion> _osVersions;

        public CComputerPattern(string patternName, List<OsVersion> osVersions)
            : base(patternName, PatternType.COMPUTER)
        {
            OsVersions = osVersions;
        }

        /// <summary>
        /// Parameterless form for XML deserialization of WgoPatterns; it leaves OsVersions null
        /// until something sets it.
        /// </summary>
        public CComputerPattern() : base(PatternType.COMPUTER)
        {
            
        }

        /// <summary>
        /// The setter stores the caller's list object itself, so later changes to that list show
        /// here.
        /// </summary>
        public List<OsVersion> OsVersions
        {
            get
            {
                return _osVersions;
            }
            set
            {
                _osVersions = value;
            }
        }

        public void RemoveReferences(CPattern patternToBeRemoved)
        {
            
        }
    }
}
