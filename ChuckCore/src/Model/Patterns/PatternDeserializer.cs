/*
 * Turns a pattern XML document into one flat list of CPattern objects, then rebuilds the object
 * links that the XML stores only as ids. The constructor deserializes a WgoPatterns and takes its
 * combined Patterns list. InitializeReferences then resolves category parents, disks, categories,
 * parent directories, parent files, parent registry keys and group transitions by matching ids.
 * Only after those links exist is a GroupPatternMapping built from the same list. Both results are
 * fixed at construction and exposed through getter-only properties.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace ChuckCore.Model.Patterns
{
    public class PatternDeserializer
    {
        /// <summary>
        /// Combined list from WgoPatterns.Patterns, in the order computer, category, disk,
        /// directory, file, file content, group, registry, registry data.
        /// </summary>
        private readonly List<CPattern> _patterns;
        private readonly GroupPatternMapping _groupPatternMapping;
        
        public PatternDeserializer(StringReader xmldoc)
        {
            var x = new XmlSerializer(typeof(WgoPatterns));
            // The as-cast gives null instead of throwing when the root object is of another type.
            var xmlDoc = x.Deserialize(xmldoc) as WgoPatterns;
            if (xmlDoc != null) {
                _patterns = xmlDoc.Patterns;
            }

            // Must run after _patterns is assigned and before the mapping below, so that
            // ApplyGroupMappingsFromIds receives patterns whose references are already linked.
            InitializeReferences();

            _groupPatternMapping = new GroupPatternMapping();
            _groupPatternMapping.ApplyGroupMappingsFromIds(_patterns);
        }

        public List<CPattern> Patterns {
            get { return _patterns; }
        }

        public GroupPatternMapping GroupPatternMapping {
            get { return _groupPatternMapping; }
        }

        private void InitializeReferences()
        {

            // Each list is a snapshot filtered by runtime type, and OfType also matches
            // subclasses.
            var categoryPatterns = _patterns.OfType<CCategoryPattern>().ToList();
            // Flattened from each category's own child categories, so nested categories can also
            // be found as Category targets below.
            var categoryPatternsOrdered = ResolveCategoryHierarchy(categoryPatterns);
            var directoryPatterns = _patterns.OfType<CDirectoryPattern>().ToList();
            var diskPatterns = _patterns.OfType<ChuckCore.Patterns.CDiskPattern>().ToList();
            var filePatterns = _patterns.OfType<CFilePattern>().ToList();
            var fileContentPatterns = _patterns.OfType<CFileContentPattern>().ToList();
            var registryPatterns = _patterns.OfType<CRegistryPattern>().ToList();
            var registryDataPatterns = _patterns.OfType<CRegistryDataPattern>().ToList();
            var groupPatterns = new List<CGroup>();
            var rootGroups = _patterns.OfType<CGroup>().ToList();
            groupPatterns.AddRange(rootGroups);

            foreach (var category in categoryPatterns)
            {
                category.SetAsParentInChildPatterns();
            }

            foreach (var directoryPattern in directoryPatterns) {
                foreach (var diskPattern in diskPatterns) {
                    // Matching is by membership in the id list, so Disks follows the order of
                    // diskPatterns, not the order of DiskPatternIds.
                    if (directoryPattern.DiskPatternIds.Contains(diskPattern.Id)) {
                        directoryPattern.Disks.Add(diskPattern);
                    }
                }
            }

            foreach (var directoryPattern in directoryPatterns)
            {
                foreach (var categoryPattern in categoryPatternsOrdered)
                {
                    // Because of the break, the first match in the flattened order wins; a
                    // directory with no matching id keeps whatever Category it already had.
                    if (directoryPattern.CategoryId.Equals(categoryPattern.Id))
                    {
                        directoryPattern.Category = categoryPattern;
                        break;
                    }
                }
            }

            foreach (var registryPattern in registryPatterns)
            {
                foreach (var categoryPattern in categoryPatternsOrdered)
                {
                    if (registryPattern.CategoryId.Equals(categoryPattern.Id))
                    {
                        registryPattern.Category = categoryPattern;
                        break;
                    }
                }
            }

            foreach (var filePattern in filePatterns) {
                foreach (var directoryPattern in directoryPatterns) {
                    // An id listed twice in ParentDirectoryIds makes AddParentDir run twice for
                    // the same directory.
                    foreach (var parentDirId in filePattern.ParentDirectoryIds) {
                        if (parentDirId == directoryPattern.Id) {
                            filePattern.AddParentDir(directoryPattern);
                        }
                    }
                }
            }

            foreach (var fileContentPattern in fileContentPatterns) {
                foreach (var filePattern in filePatterns) {
                    // There is no break here, so if several file patterns share the id, the last
                    // one in the list becomes the parent.
                    if (filePattern.Id == fileContentPattern.ParentFilePatternId) {
                        fileContentPattern.ParentFilePattern = filePattern;
                    }
                }
            }

            foreach (var registryDataPattern in registryDataPatterns) {
                foreach (var registryPattern in registryPatterns) {
                    if (registryPattern.Id == registryDataPattern.ParentRegistryPatternId) {
                        registryDataPattern.ParentRegistryKey = registryPattern;
                    }
                }
            }

            foreach (var group in rootGroups)
            {
                group.SetAsParentInChildGroups();
            }
            
            foreach (var group in rootGroups) {
                // groupPatterns ends up holding the root groups followed by all of their
                // descendants, so transition targets can point anywhere in the tree, not only at
                // root groups.
                groupPatterns.AddRange(group.GetAllChildGroups());
            }

            // Every pair is compared, including a group with itself, so a group may name itself as
            // a target; n groups cost n*n comparisons. An id with no match leaves that target
            // property unchanged.
            foreach (var group1 in groupPatterns) {
                foreach (var group2 in groupPatterns) {
                    var group2Id = group2.Id;
                    if (group1.MoveToGroupAfterFailureId == group2Id) {
                        group1.MoveToGroupAfterFailure = group2;
                    }
                    if (group1.MoveToGroupAfterSuccessId == group2Id) {
                        group1.MoveToGroupAfterSuccess = group2;
                    }
                    if (group1.MoveToGroupAfterNoResultId == group2Id) {
                        group1.MoveToGroupAfterNoResult = group2;
                    }
                }
            }
        }

        private IEnumerable<CCategoryPattern> ResolveCategoryHierarchy(IEnumerable<CCategoryPattern> categories)
        {
            var categoryPatternsOrdered = new List<CCategoryPattern>();
            foreach (var category in categories)
            {
                categoryPatternsOrdered.Add(category);
                categoryPatternsOrdered.AddRange(category.RecursivelyGetChildCategories());
            }
            return categoryPatternsOrdered;
        }
    }
}
