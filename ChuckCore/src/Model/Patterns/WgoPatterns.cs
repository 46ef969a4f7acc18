/*
 * XML root object for pattern files. XmlSerializer reads and writes one public list per pattern
 * type. The Patterns property is excluded from the XML and converts between those typed lists and
 * a single mixed CPattern list. PatternDeserializer reads Patterns after deserializing. The list
 * constructor fills the typed lists through the same setter, so the object can then be serialized.
 * The nine typed lists are the only state.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using ChuckCore.Patterns;

namespace ChuckCore.Model.Patterns
{

    public class WgoPatterns
    {
        /// <summary>
        /// XmlSerializer maps these public fields to elements; each starts empty, so a document
        /// with no such section still yields an empty list.
        /// </summary>
        public List<CGroup> CGroups = new List<CGroup>();
        public List<CComputerPattern> CComputerPatterns = new List<CComputerPattern>();
        public List<CCategoryPattern> CCategoryPatterns = new List<CCategoryPattern>();
        public List<CDiskPattern> CDiskPatterns = new List<CDiskPattern>();
        public List<CDirectoryPattern> CDirectoryPatterns = new List<CDirectoryPattern>();
        public List<CFilePattern> CFilePatterns = new List<CFilePattern>();
        public List<CRegistryPattern> CRegistryPatterns = new List<CRegistryPattern>();
        public List<CFileContentPattern> CFileContentPatterns = new List<CFileContentPattern>();
        public List<CRegistryDataPattern> CRegistryDataPatterns = new List<CRegistryDataPattern>();

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create the root during
        /// Deserialize.
        /// </summary>
        public WgoPatterns()
        {

        }

        /// <summary>
        /// Sorts the given patterns into the typed lists through the Patterns setter.
        /// </summary>
        public WgoPatterns (List<CPattern> patterns)
        {
            Patterns = patterns;
        }

        [XmlIgnore]
        public List<CPattern> Patterns
        {
            get {
                // Builds a new list on each call, so adding to or removing from the result leaves
                // the typed lists unchanged; the pattern objects themselves are shared.
                var patterns = new List<CPattern>();
                patterns.AddRange(CComputerPatterns);
                patterns.AddRange(CCategoryPatterns);
                patterns.AddRange(CDiskPatterns);
                patterns.AddRange(CDirectoryPatterns);
                patterns.AddRange(CFilePatterns);
                patterns.AddRange(CFileContentPatterns);
                patterns.AddRange(CGroups);
                patterns.AddRange(CRegistryPatterns);
                patterns.AddRange(CRegistryDataPatterns);
                return patterns;
            }
            set
            {
                // Every list is cleared, so the lists hold just the patterns assigned last.
                CGroups.Clear();
                CComputerPatterns.Clear();
                CCategoryPatterns.Clear();
                CDiskPatterns.Clear();
                CDirectoryPatterns.Clear();
                CFilePatterns.Clear();
                CRegistryPatterns.Clear();
                CFileContentPatterns.Clear();
                CRegistryDataPatterns.Clear();

                // Each pattern goes to the first type check that succeeds, in the order shown.
                // Since as also matches subclasses, a type derived from an earlier one lands in
                // the earlier list. A pattern of none of the nine types is dropped. A null value
                // throws at the foreach after the lists have already been cleared.
                foreach (var pattern in value) {
                    var ccpattern = pattern as CComputerPattern;
                    if (ccpattern != null) {
                        CComputerPatterns.Add(ccpattern);
                        continue;
                    }
                    var cpattern = pattern as CCategoryPattern;
                    if (cpattern != null) {
                        CCategoryPatterns.Add(cpattern);
                        continue;
                    }
                    var dnpattern = pattern as CDiskPattern;
                    if (dnpattern != null) {
                        CDiskPatterns.Add(dnpattern);
                        continue;
                    }
                    var dpattern = pattern as CDirectoryPattern;
                    if (dpattern != null) {
                        CDirectoryPatterns.Add(dpattern);
                        continue;
                    }
                    var fpattern = pattern as CFilePattern;
                    if (fpattern != null) {
                        CFilePatterns.Add(fpattern);
                        continue;
                    }
                    var fcpattern = pattern as CFileContentPattern;
                    if (fcpattern != null) {
                        CFileContentPatterns.Add(fcpattern);
                        continue;
                    }
                    var gpattern = pattern as CGroup;
                    if (gpattern != null) {
                        CGroups.Add(gpattern);
                        continue;
                    }
                    var rpattern = pattern as CRegistryPattern;
                    if (rpattern != null) {
                        CRegistryPatterns.Add(rpattern);
                        continue;
                    }
                    var rdpattern = pattern as CRegistryDataPattern;
                    if (rdpattern != null) {
                        CRegistryDataPatterns.Add(rdpattern);
                        continue;
                    }

                }
            }
        }

    }
}
