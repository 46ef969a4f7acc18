/*
 * Describes a regex applied to the contents of files matched by a parent CFilePattern, with
 * settings for replacement, inversion, the target group and how the regex is interpreted. Linking
 * it to a file pattern marks that pattern as DeletePrevented. The parent's Id is mirrored into
 * ParentFilePatternId because the object reference itself carries XmlIgnore. Blacklist and
 * whitelist checks fall back to the parent file pattern.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ChuckCore.Model.Enums;
using Action = ChuckCore.Model.Enums.Action;

namespace ChuckCore.Model.Patterns
{
    public class CFileContentPattern : CPattern
    {
        private CFilePattern filePattern;
        /// <summary>
        /// long.MinValue when no parent is set; otherwise the parent's Id at the time of
        /// assignment.
        /// </summary>
        public long ParentFilePatternId;

        private string contentRegex;
        private string contentRegexReplacement;
        private bool invertRegex;
        private Action replaceRegexAction;
        private int contentRegexReplacedGroup;
        private RegexFileInterpreterType regexType;

        /// <summary>
        /// Constructs a CFileContentPattern
        /// </summary>
        /// <param name="name">Pattern name</param>
        /// <param name="filePattern">File pattern to be searched for.</param>
        /// <param name="regex">Regex to be scanned throughout the file</param>
        /// <param name="regexReplacement">Regex to be used as a replacement</param>
        /// <param name="invertRegex">Inverts each other's result</param>
        /// <param name="replaceRegexAction">Replace or remove match</param>
        /// <param name="contentRegexReplacedGroup">In which group the replacement is done</param>
        /// <param name="regexType">Use different techniques to iterate the regex's</param>
        public CFileContentPattern(string name, CFilePattern filePattern, String regex, String regexReplacement, Boolean invertRegex, Action replaceRegexAction, int contentRegexReplacedGroup, RegexFileInterpreterType regexType)
            : base(name, PatternType.FILE_CONTENT)
        {
            // Assigning through the property also fills ParentFilePatternId and sets
            // DeletePrevented on the file pattern.
            ParentFilePattern = filePattern;
            ContentRegex = regex;
            ContentRegexReplacement = regexReplacement;
            InvertRegex = invertRegex;
            ReplaceRegexAction = replaceRegexAction;
            ContentRegexReplacedGroup = contentRegexReplacedGroup;
            RegexType = regexType;

            filePattern.DeletePrevented = true;
        }

        /// <summary>
        /// Leaves every field at its default, including ParentFilePatternId at 0 and no parent
        /// reference.
        /// </summary>
        public CFileContentPattern()
        {
        }

        // ---------------------------------------------------
        // Getter / Setter
        // ---------------------------------------------------

        [XmlIgnore]
        public CFilePattern ParentFilePattern
        {
            get { return filePattern; }
            set
            {
                filePattern = value;
                // Keeps the serialized Id in step with the reference; clearing the parent stores
                // long.MinValue.
                ParentFilePatternId = (value == null) ? long.MinValue : value.Id;
                // The flag is only set, never cleared, so a file pattern stays DeletePrevented
                // after this content pattern is detached from it.
                if (value != null)
                    ParentFilePattern.DeletePrevented = true;
            }
        }

        public string ContentRegex
        {
            get { return contentRegex; }
            set { contentRegex = value; }
        }

        public string ContentRegexReplacement
        {
            get { return contentRegexReplacement; }
            set { contentRegexReplacement = value; }
        }

        public bool InvertRegex
        {
            get { return invertRegex; }
            set { invertRegex = value; }
        }

        public Action ReplaceRegexAction
        {
            get { return replaceRegexAction; }
            set { replaceRegexAction = value; }
        }

        public int ContentRegexReplacedGroup
        {
            get { return contentRegexReplacedGroup; }
            set { contentRegexReplacedGroup = value; }
        }

        public RegexFileInterpreterType RegexType
        {
            get { return regexType; }
            set { regexType = value; }
        }

        /// <summary>
        /// Clears the parent only when the removed pattern is that file pattern; the setter then
        /// resets ParentFilePatternId to long.MinValue.
        /// </summary>
        public void RemoveReferences(CPattern patternToBeRemoved)
        {
            var filePatternToRemove = patternToBeRemoved as CFilePattern;
            if (ParentFilePattern != null && filePatternToRemove != null)
                if (ParentFilePattern == filePatternToRemove)
                    ParentFilePattern = null;
        }

        /// <summary>
        /// A null or empty dictionary means nothing is ignored.
        /// </summary>
        public Boolean IsBlacklisted(IDictionary<long, bool> ignoredPatternIds)
        {
            if (ignoredPatternIds == null) return false;
            if (ignoredPatternIds.Count == 0) return false;

            // An explicit entry for this pattern wins over the parent: with {7: false} and this
            // pattern's Id 7, the result is false even if the parent file pattern is blacklisted.
            if (ignoredPatternIds.Keys.Contains(Id))
                return ignoredPatternIds[Id];

            return filePattern != null && filePattern.IsBlacklisted(ignoredPatternIds);
        }

        /// <summary>
        /// A null list means no restriction. Otherwise only the parent file pattern's directories
        /// decide and this pattern's own Id is not looked up, so a content pattern without a parent
        /// is never whitelisted.
        /// </summary>
        public bool IsWhitelisted(IEnumerable<long> onlySearchThesePatterns)
        {
            if (onlySearchThesePatterns == null)
                return true;

            return filePattern != null && filePattern.IsWhitelisted(onlySearchThesePatterns);
        }
    }
}
