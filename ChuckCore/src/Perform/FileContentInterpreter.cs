using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using ChuckCore.Helpers;
using ChuckCore.Helpers.IniFiles.IniFileParser;
using ChuckCore.Model.Enums;
using ChuckCore.Model.Patterns;
using Action = ChuckCore.Model.Enums.Action;

namespace ChuckCore.Perform
{
    /// <summary>
    /// Reads and changes the content of a file as a file content pattern's RegexType says. The
    /// scan counts the findings (FileContentStateFactory), the REPLACE_REGEXES action changes
    /// them (AutoUpdate). Each type but REGULAR_EXPRESSION has its own file here that says what
    /// its findings are; the Windows ones read Windows' own records and throw where there are none.
    /// </summary>
    internal static partial class FileContentInterpreter
    {
        /// <summary>
        /// The number of findings of the pattern in the file. With InvertRegex the file counts
        /// once when the regex finds nothing, and not at all when it does.
        /// </summary>
        internal static int CountFindings(CFileContentPattern pattern, string path)
        {
            switch (pattern.RegexType)
            {
                case RegexFileInterpreterType.REGULAR_EXPRESSION:
                    return Inverted(pattern, new Regex(pattern.ContentRegex).Matches(ReadText(path).Text).Count);
                case RegexFileInterpreterType.INI_FILE:
                    return Inverted(pattern, IniFindings(pattern, new IniFileParser(ReadText(path).Text)).Count);
                case RegexFileInterpreterType.SQLITE_DATABASE:
                    return Inverted(pattern, CountSqliteFindings(pattern, path));
                case RegexFileInterpreterType.OFFICE_FILE_METADATA_CLEANER:
                    return Inverted(pattern, CountOfficeFindings(pattern, path));
                case RegexFileInterpreterType.WINDOWS_EVENT_LOGS_CLEANER:
                    return Inverted(pattern, CountEventLogFindings(pattern, path));
                case RegexFileInterpreterType.WINDOWS_RESORE_POINTS_CLEANER:
                    return Inverted(pattern, RestorePointFindings(pattern).Count);
                case RegexFileInterpreterType.WINDOWS_INDEX_DAT_BROWSER_HISTORY_CONTENT_CLEANER:
                    return Inverted(pattern, CountUrlHistoryFindings(pattern));
                case RegexFileInterpreterType.WINDOWS_RECYCLE_BIN_CLEANER:
                    return Inverted(pattern, new RecycleBin().GetCount());
                default:
                    throw new NotSupportedException("File content type " + pattern.RegexType + " is not supported");
            }
        }

        /// <summary>
        /// Changes the findings of the pattern in the file: ReplaceRegexAction DELETE removes
        /// each, otherwise the group ContentRegexReplacedGroup of each (0: the whole finding)
        /// becomes ContentRegexReplacement. Returns the number of findings changed.
        /// </summary>
        internal static int ChangeFindings(CFileContentPattern pattern, string path)
        {
            switch (pattern.RegexType)
            {
                case RegexFileInterpreterType.REGULAR_EXPRESSION:
                    FileText file = ReadText(path);
                    int changed = 0;
                    string text = new Regex(pattern.ContentRegex).Replace(file.Text, match =>
                    {
                        changed++;
                        return ChangeMatch(pattern, match);
                    });
                    if (changed > 0)
                    {
                        WriteText(path, file.Encoding, text);
                    }
                    return changed;
                case RegexFileInterpreterType.INI_FILE:
                    return ChangeIniFindings(pattern, path);
                case RegexFileInterpreterType.SQLITE_DATABASE:
                    return ChangeSqliteFindings(pattern, path);
                case RegexFileInterpreterType.OFFICE_FILE_METADATA_CLEANER:
                    return ChangeOfficeFindings(pattern, path);
                case RegexFileInterpreterType.WINDOWS_EVENT_LOGS_CLEANER:
                    return ChangeEventLogFindings(pattern, path);
                case RegexFileInterpreterType.WINDOWS_RESORE_POINTS_CLEANER:
                    return ChangeRestorePointFindings(pattern);
                case RegexFileInterpreterType.WINDOWS_INDEX_DAT_BROWSER_HISTORY_CONTENT_CLEANER:
                    return ChangeUrlHistoryFindings(pattern);
                case RegexFileInterpreterType.WINDOWS_RECYCLE_BIN_CLEANER:
                    return ChangeRecycleBinFindings(pattern);
                default:
                    throw new NotSupportedException("File content type " + pattern.RegexType + " is not supported");
            }
        }

        /// <summary>
        /// Windows' own records (event log entries, restore points, visited URLs, the recycle bin's
        /// items) can only be deleted, not rewritten.
        /// </summary>
        private static void RequireDelete(CFileContentPattern pattern)
        {
            if (pattern.ReplaceRegexAction != Action.DELETE)
            {
                throw new NotSupportedException(pattern.RegexType + " findings can only be deleted");
            }
        }

        private static int Inverted(CFileContentPattern pattern, int findings)
        {
            if (!pattern.InvertRegex)
            {
                return findings;
            }
            return findings == 0 ? 1 : 0;
        }

        /// <summary>
        /// What one match becomes: nothing for DELETE, else the match with its replaced group
        /// changed to the replacement.
        /// </summary>
        private static string ChangeMatch(CFileContentPattern pattern, Match match)
        {
            if (pattern.ReplaceRegexAction == Action.DELETE)
            {
                return string.Empty;
            }
            Group group = match.Groups[pattern.ContentRegexReplacedGroup];
            if (!group.Success)
            {
                return match.Value;
            }
            int start = group.Index - match.Index;
            return match.Value.Substring(0, start) + (pattern.ContentRegexReplacement ?? string.Empty) + match.Value.Substring(start + group.Length);
        }

        private struct FileText
        {
            public Encoding Encoding;
            public string Text;
        }

        /// <summary>
        /// Reads the file's text in the encoding its byte order mark names, UTF-8 without one.
        /// </summary>
        private static FileText ReadText(string path)
        {
            byte[] bytes = File.ReadAllBytes(path);
            Encoding[] withPreamble = { new UTF8Encoding(true), new UnicodeEncoding(false, true), new UnicodeEncoding(true, true) };
            Encoding encoding = withPreamble.FirstOrDefault(e => StartsWith(bytes, e.GetPreamble())) ?? new UTF8Encoding(false);
            int preamble = encoding.GetPreamble().Length;
            return new FileText { Encoding = encoding, Text = encoding.GetString(bytes, preamble, bytes.Length - preamble) };
        }

        private static void WriteText(string path, Encoding encoding, string text)
        {
            byte[] preamble = encoding.GetPreamble();
            byte[] content = encoding.GetBytes(text);
            using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                stream.Write(preamble, 0, preamble.Length);
                stream.Write(content, 0, content.Length);
            }
        }

        private static bool StartsWith(byte[] bytes, byte[] prefix)
        {
            return prefix.Length > 0 && bytes.Length >= prefix.Length && prefix.SequenceEqual(bytes.Take(prefix.Length));
        }
    }
}
