/*
 * Describes which files match, as a list of file-name regexes under one or more parent directory
 * patterns. Parent directories are held as objects and mirrored into a de-duplicated Id list,
 * because the object list carries XmlIgnore. The blacklist, whitelist and key-or-file checks all
 * delegate to the parent directories. A pattern with no parents is therefore never blacklisted, is
 * whitelisted only when no whitelist is given, and never passes the key-or-file check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ChuckCore.Model.Enums;

namespace ChuckCore.Model.Patterns
{
    /// <summary>
    /// A CFilePattern is a a match object. This means, that the given parameterps match the given files.
    /// Thereby CFilePattern serves as a template to find matching files. 
    /// </summary>
    public class CFilePattern : CPattern
    {
        /// <summary>
        /// Replaced wholesale by the constructor argument.
        /// </summary>
        public List<String> FileRegexes = new List<string>();
        private long minAgeInTicks;
        /// <summary>
        /// Set to true by CFileContentPattern when a content pattern attaches to this file pattern.
        /// </summary>
        private bool deletePrevented;
        private List<CDirectoryPattern> parentDirectories = new List<CDirectoryPattern>();
        private List<long> parentDirectoryIds = new List<long>();

        /// <summary>
        /// Constructs a new CFilePattern object.
        /// </summary>
        /// <param name="patternName"></param>
        /// <param name="parentDirectories"></param>
        /// <param name="fileRegexeses"></param>
        public CFilePattern(string patternName, List<CDirectoryPattern> parentDirectories, List<string> fileRegexeses)
            : base(patternName, PatternType.FILE)
        {
            ParentDirectories = parentDirectories;
            FileRegexes = fileRegexeses;
        }

        // Deserialization
        public CFilePattern()
            : base(PatternType.FILE)
        {

        }

        public long MinAgeInTicks
        {
            get { return minAgeInTicks; }
            set { minAgeInTicks = value; }
        }

        public bool DeletePrevented
        {
            get { return deletePrevented; }
            set { deletePrevented = value; }
        }

        [XmlIgnore]
        public List<CDirectoryPattern> ParentDirectories
        {
            get { return parentDirectories; }
            set
            {
                // Rebuilds the Id list from scratch so it always mirrors the new directory list,
                // with duplicates dropped: directories with Ids 3, 3 and 5 give [3, 5].
                ParentDirectoryIds.Clear();
                parentDirectories = value;
                foreach (CDirectoryPattern cDirectoryPattern in value)
                    if (!ParentDirectoryIds.Contains(cDirectoryPattern.Id))
                        ParentDirectoryIds.Add(cDirectoryPattern.Id);
            }
        }

        public List<long> ParentDirectoryIds
        {
            get { return parentDirectoryIds; }
            set { parentDirectoryIds = value; }
        }

        public void AddParentDir(CDirectoryPattern dirPattern)
        {
            // A directory that is already present is skipped, so repeated calls do not duplicate
            // entries.
            if (parentDirectories.Contains(dirPattern))
                return;

            parentDirectories.Add(dirPattern);
            if (!parentDirectoryIds.Contains(dirPattern.Id))
                parentDirectoryIds.Add(dirPattern.Id);
        }

        public void RemoveReferences(CPattern patternToBeRemoved)
        {
            var dirPattern = patternToBeRemoved as CDirectoryPattern;
            if (dirPattern != null)
            {
                // Reassigning the edited list runs the setter again, which rebuilds
                // ParentDirectoryIds without the removed directory.
                List<CDirectoryPattern> list = ParentDirectories;
                list.Remove(dirPattern);
                ParentDirectories = list;
            }
        }

        public override string ToString()
        {
            return Name;
        }

        public Boolean IsBlacklisted(IDictionary<long, bool> ignoredPatternIds)
        {
            if (ignoredPatternIds == null) return false;
            if (ignoredPatternIds.Count == 0) return false;

            // The file pattern counts as blacklisted as soon as any of its parent directories is.
            return ParentDirectories.Any(e => e.IsBlacklisted(ignoredPatternIds));
        }

        public bool IsWhitelisted(IEnumerable<long> onlySearchThesePatterns)
        {
            return onlySearchThesePatterns == null || ParentDirectories.Any(e => e.IsWhitelisted(onlySearchThesePatterns));
        }

        public bool IsNeededKeyOrFileStringExisting()
        {
            return ParentDirectories.Any(e => e.IsNeededKeyOrFileStringExisting());
        }
    }
}
