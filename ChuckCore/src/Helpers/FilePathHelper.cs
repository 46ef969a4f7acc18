using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ChuckCore.Helpers
{
    public enum PathPartOptions
    {
        Everything
    }

    public static class FilePathHelper
    {
        /// <summary>
        /// NAME needs at least one character other than %, so "%%" and a lone % are left as they
        /// are.
        /// </summary>
        private static readonly Regex Placeholder = new Regex("%([^%]+)%");

        /// <summary>
        /// Replaces each %NAME% in the path, NAME being an environment variable or the name of an
        /// Environment.SpecialFolder (both ignoring case). The list is empty when a placeholder
        /// can't be resolved.
        /// </summary>
        public static List<string> ReplacePathPlaceholders(string path, PathPartOptions options)
        {
            bool resolved = true;
            // Replacement values aren't scanned again, so a % inside a resolved value stays
            // literal. An unresolved placeholder keeps its text, but the flag then empties the
            // whole result.
            string result = Placeholder.Replace(path, match =>
            {
                string value = Resolve(match.Groups[1].Value);
                if (value == null)
                {
                    resolved = false;
                    return match.Value;
                }
                return value;
            });
            return resolved ? new List<string> { result } : new List<string>();
        }

        private static string Resolve(string name)
        {
            // An environment variable wins over a special folder of the same name.
            foreach (DictionaryEntry variable in Environment.GetEnvironmentVariables())
            {
                if (string.Equals((string)variable.Key, name, StringComparison.OrdinalIgnoreCase))
                {
                    return (string)variable.Value;
                }
            }
            Environment.SpecialFolder folder;
            if (Enum.TryParse(name, true, out folder))
            {
                string path = Environment.GetFolderPath(folder);
                // A folder with no path on this system counts as unresolved.
                return string.IsNullOrEmpty(path) ? null : path;
            }
            return null;
        }
    }
}
