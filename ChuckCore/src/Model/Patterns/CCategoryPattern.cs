/*
 * Models a node in a tree of category patterns and keeps parent and child links consistent through
 * the ParentCategory setter. Whitelisting looks upward through ancestors, HasChildInTree and
 * RecursivelyGetChildCategories look downward, and blacklisting looks only at the node's own Id.
 * IsNeededKeyOrFileStringExisting lets a category apply only when one of its semicolon-separated
 * registry keys or paths exists after placeholder expansion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using ChuckCore.Helpers;
using ChuckCore.Model.Datatypes;
using ChuckCore.Model.Enums;

namespace ChuckCore.Model.Patterns
{
    public class CCategoryPattern : CPattern
    {
        private CCategoryPattern parentCategory;
        private string checkForKeyOrFileString;
        private string imageName;
        private List<CCategoryPattern> childCategories;

        /// <summary>
        /// The ParentCategory setter runs before ChildCategories is created, which works because it
        /// only touches the parent's child list.
        /// </summary>
        public CCategoryPattern(string patternName, CCategoryPattern parentCategory)
            : base(patternName, PatternType.CATEGORY)
        {
            ParentCategory = parentCategory;
            ChildCategories = new List<CCategoryPattern>();
        }

        public CCategoryPattern(string patternName, CCategoryPattern parentCategory, string imageName)
            : base(patternName, PatternType.CATEGORY)
        {
            ParentCategory = parentCategory;
            ChildCategories = new List<CCategoryPattern>();
            ImageName = imageName;
        }

        /// <summary>
        /// Children passed in here keep whatever parent they had; SetAsParentInChildPatterns makes
        /// this node their parent.
        /// </summary>
        public CCategoryPattern(string patternName, CCategoryPattern parentCategory, List<CCategoryPattern> childCategories)
            : base(patternName, PatternType.CATEGORY)
        {
            ParentCategory = parentCategory;
            ChildCategories = childCategories;
        }

        public CCategoryPattern(string patternName, CCategoryPattern parentCategory, List<CCategoryPattern> childCategories, String imageName = null)
            : base(patternName, PatternType.CATEGORY)
        {
            ParentCategory = parentCategory;
            ChildCategories = childCategories;
            ImageName = imageName;
        }

        /// <summary>
        /// Leaves childCategories null; RecursivelyGetChildCategories and RemoveReferences both
        /// check for that.
        /// </summary>
        public CCategoryPattern()
            : base(PatternType.CATEGORY)
        {

        }

        public string CheckForKeyOrFileString
        {
            get { return checkForKeyOrFileString; }
            set { checkForKeyOrFileString = value; }
        }

        [XmlIgnore]
        public CCategoryPattern ParentCategory
        {
            get { return parentCategory; }
            set
            {

                // Detaches from the old parent's child list before attaching to the new one, so
                // through this setter a node sits under one parent only, and reassigning the same
                // parent does not add it twice.
                if (parentCategory != null)
                    parentCategory.ChildCategories.Remove(this);
                parentCategory = value;
                if (parentCategory != null)
                    parentCategory.ChildCategories.Add(this);
            }
        }

        public String ImageName
        {
            get { return imageName; }
            set { imageName = value; }
        }

        public List<CCategoryPattern> ChildCategories
        {
            get { return childCategories; }
            set { childCategories = value; }
        }

        public override string ToString()
        {
            if (String.IsNullOrEmpty(Name))
                return base.ToString();
            return Name;
        }

        /// <summary>
        /// Matches by Id, not by reference, and includes this node itself. For a tree A→B→C,
        /// A.HasChildInTree(C) is true through B, while C.HasChildInTree(A) is false.
        /// </summary>
        public Boolean HasChildInTree(CCategoryPattern cCategoryPattern)
        {
            return Id == cCategoryPattern.Id || ChildCategories.Any(e => e.HasChildInTree(cCategoryPattern));
        }

        /// <summary>
        /// Writes the backing field directly so the setter does not add each child again to the
        /// list it is already in.
        /// </summary>
        public void SetAsParentInChildPatterns()
        {
            foreach (CCategoryPattern e in childCategories)
                e.parentCategory = this;
        }

        public void RemoveReferences(CPattern patternToBeRemoved)
        {
            var category = patternToBeRemoved as CCategoryPattern;
            if (category == null) return;
            if (ChildCategories != null)
                ChildCategories.Remove(category);

            // Going through the setter also removes this node from the removed category's child
            // list.
            if (ParentCategory == category)
                ParentCategory = null;
        }

        /// <summary>
        /// Depth-first pre-order without the node itself: for A with children B (which has child D)
        /// and C, the result is B, D, C.
        /// </summary>
        public IEnumerable<CCategoryPattern> RecursivelyGetChildCategories()
        {
            List<CCategoryPattern> list = new List<CCategoryPattern>();

            if (ChildCategories == null) return list;
            if (ChildCategories.Count == 0) return list;

            foreach (CCategoryPattern child in ChildCategories)
            {
                list.Add(child);
                list.AddRange(child.RecursivelyGetChildCategories());
            }

            return list;
        }

        /// <summary>
        /// Only an entry for this node's own Id counts, so a blacklisted parent does not blacklist
        /// the child; an entry mapped to false returns false.
        /// </summary>
        public Boolean IsBlacklisted(IDictionary<long, bool> ignoredPatternIds)
        {
            if (ignoredPatternIds.Count == 0) return false;

            if (!ignoredPatternIds.Keys.Contains(Id)) return false;

            return ignoredPatternIds[Id];
        }

        /// <summary>
        /// A null or empty check string means there is no requirement, so the category applies.
        /// </summary>
        public bool IsNeededKeyOrFileStringExisting()
        {
            if (string.IsNullOrEmpty(CheckForKeyOrFileString))
                return true;

            String checkForString = CheckForKeyOrFileString.ToLowerInvariant();

            // Entries are tried in order: for "x;y", if none of x's expansions exist, y is tried
            // next.
            foreach (var str in checkForString.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (string.IsNullOrEmpty(str))
                    continue;

                List<string> replacePathPlaceholders = FilePathHelper.ReplacePathPlaceholders(str, PathPartOptions.Everything);
                // An entry that expands to no candidates fails the whole check at once, even if a
                // later entry would exist.
                if (replacePathPlaceholders.Count == 0)
                    return false;

                if (replacePathPlaceholders.Any(IsKeyOrPathExisting))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Registry keys are checked first; exceptions from the file and directory checks are
        /// swallowed and count as not existing.
        /// </summary>
        private bool IsKeyOrPathExisting(string keyOrPath)
        {
            if (RegistryHives.IsKeyExisting(keyOrPath))
                return true;

            try
            {
                if (File.Exists(keyOrPath))
                    return true;
            }
            catch (Exception)
            {
            }

            try
            {
                if (Directory.Exists(keyOrPath))
                    return true;
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// A null list means no restriction. Otherwise the node qualifies if its own Id or any
        /// ancestor's Id is listed, so listing a parent whitelists all of its descendants.
        /// </summary>
        public bool IsWhitelisted(IEnumerable<long> onlySearchThesePatterns)
        {
            if (onlySearchThesePatterns == null)
                return true;

            if (onlySearchThesePatterns.Contains(Id))
                return true;

            return ParentCategory != null && ParentCategory.IsWhitelisted(onlySearchThesePatterns);
        }
    }
}
