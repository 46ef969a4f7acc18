/*
 * Holds a directory-matching rule: the disk patterns it covers, its directory regexes and the
 * category it belongs to. Disks and Category are XmlIgnore, so their setters keep DiskPatternIds
 * and CategoryId in step for serialization. Image name, blacklist, whitelist and key-or-file
 * checks are all delegated to Category, so Category must be linked before those calls.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ChuckCore.Model.Enums;
using ChuckCore.Patterns;

namespace ChuckCore.Model.Patterns
{
    public class CDirectoryPattern : CPattern
    {
        private List<CDiskPattern> disks = new List<CDiskPattern>();
        public List<string> DirectoryRegexes;
        private CCategoryPattern parentCategory;
        private long parentCategoryId;
        private List<Int64> diskPatternIds = new List<long>();

        public CDirectoryPattern(string patternName, List<CDiskPattern> disks, List<string> directoryRegexeses, CCategoryPattern parentCategory)
            : base(patternName, PatternType.DIRECTORY)
        {
            Disks = disks;
            DirectoryRegexes = directoryRegexeses;
            // Going through the setter also fills CategoryId from the category's Id.
            Category = parentCategory;

        }

        // Deserialization
        public CDirectoryPattern()
            : base(PatternType.DIRECTORY)
        {
        }

        [XmlIgnore]
        public List<CDiskPattern> Disks
        {
            get { return disks; }
            set
            {
                // Ids are rebuilt from the new list, so DiskPatternIds is what gets serialized in
                // place of Disks.
                diskPatternIds.Clear();
                // A null list throws here. A duplicate Id is stored once; for example, two disk
                // patterns with Id 3 give DiskPatternIds [3].
                foreach (CDiskPattern diskPattern in value)
                    if (!DiskPatternIds.Contains(diskPattern.Id))
                        DiskPatternIds.Add(diskPattern.Id);

                disks = value;
            }
        }

        public String ImageName
        {
            get { return GetImageName(); }
        }

        [XmlIgnore]
        public CCategoryPattern Category
        {
            get { return parentCategory; }
            set
            {
                parentCategory = value;
                // long.MinValue marks the absence of a category in the serialized CategoryId.
                CategoryId = (value == null) ? long.MinValue : value.Id;
            }
        }

        /// <summary>
        /// Setting CategoryId does not change Category, so the two can disagree until Category is
        /// assigned. A deserialized pattern keeps whatever value the XML supplied.
        /// </summary>
        public Int64 CategoryId
        {
            get { return parentCategoryId; }
            set { parentCategoryId = value; }
        }

        public List<Int64> DiskPatternIds
        {
            get { return diskPatternIds; }
            set { diskPatternIds = value; }
        }

        /// <summary>
        /// Prints the category path, for example "System-&gt;Temp-&gt;Logs" for Logs under Temp
        /// under System.
        /// </summary>
        public override String ToString()
        {
            String s = Name;
            for (CCategoryPattern category = Category; category != null; category = category.ParentCategory)
                s = category.Name + "->" + s;

            return s;
        }

        public void RemoveReferences(CPattern patternToBeRemoved)
        {
            var category = patternToBeRemoved as CCategoryPattern;
            // Only the direct category is unlinked; removing an ancestor category leaves this link
            // in place.
            if (category != null)
                if (parentCategory != null && category == parentCategory)
                    Category = null;

            var diskPattern = patternToBeRemoved as CDiskPattern;

            if (diskPattern != null)
            {
                // The list is reassigned so that DiskPatternIds is rebuilt without the removed
                // disk.
                List<CDiskPattern> list = Disks;
                // The list is the same object as disks, so the disk is already gone before the
                // reassignment recomputes the Ids.
                list.Remove(diskPattern);
                Disks = list;
            }
        }

        /// <summary>
        /// Returns null without a category; otherwise it returns the category's own ImageName as
        /// is.
        /// </summary>
        private String GetImageName()
        {
            if (parentCategory == null)
                return null;
            return parentCategory.ImageName;
        }

        public bool IsBlacklisted(IDictionary<long, bool> ignoredPatternIds)
        {
            if (ignoredPatternIds == null) return false;
            if (ignoredPatternIds.Count == 0) return false;

            // This throws when Category is null, including after a deserialization that has not
            // yet linked the category back.
            return Category.IsBlacklisted(ignoredPatternIds);
        }

        public bool IsWhitelisted(IEnumerable<long> onlySearchThesePatterns)
        {
            // A null filter returns true before Category is read, so this case works even without
            // a category.
            if (onlySearchThesePatterns == null)
                return true;

            return Category.IsWhitelisted(onlySearchThesePatterns);
        }

        public bool IsNeededKeyOrFileStringExisting()
        {
            // This throws when Category is null, unlike IsWhitelisted with a null filter.
            return Category.IsNeededKeyOrFileStringExisting();
        }
    }
}
