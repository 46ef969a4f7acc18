// Stand-in for the AbDriveScan library: matching of paths with '*' and '?' wildcards, shared by the
// drive index and the file finder. A wildcard stands within one path part; matching ignores case.
using System.Text.RegularExpressions;

namespace AbDriveScan
{
    internal static class WildcardPath
    {
        internal static readonly char[] Separators = { '\\', '/' };

        internal static Regex ToRegex(string wildcard)
        {
            // Separators first, so the classes that stand for the wildcards aren't changed again.
            string pattern = Regex.Escape(wildcard.TrimEnd(Separators).Replace('\\', '/'))
                .Replace("/", @"[\\/]")
                .Replace(@"\*", @"[^\\/]*")
                .Replace(@"\?", @"[^\\/]");
            return new Regex("^" + pattern + "$", RegexOptions.IgnoreCase);
        }

        internal static string Normalize(string path)
        {
            return path.Replace('/', '\\').TrimEnd(Separators);
        }
    }
}
