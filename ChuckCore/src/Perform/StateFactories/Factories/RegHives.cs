namespace ChuckCore.Perform.StateFactories.Factories
{
    /// <summary>
    /// The pieces RegistryKeyStateFactory builds its regexes from. In a key path or value name of
    /// a description file, a part that holds a '*' is a pattern: it is matched, ignoring case,
    /// against whole subkey or value names, '*' standing for any run of characters and '?' for
    /// one character. Any other part is opened by name.
    /// </summary>
    internal static class RegHives
    {
        /// <summary>The marker of a pattern part as written in a description file.</summary>
        internal static readonly string RegExBackSlash = "*";
        /// <summary>The marker once the key path has been prepared for splitting.</summary>
        internal static readonly string RegExEscapedBackslash = "*";
        internal static readonly string RegExEscapedEscapedBackSlash = "*";
        /// <summary>What the marker stands for in the regex.</summary>
        internal static readonly string HardRegExRepresentation = ".*";
        internal static readonly string TrimStart = "(?i)^";
        internal static readonly string TrimEnd = "$";
        internal static readonly string Any = "?";
        internal static readonly string PrefixForWildcards = ".";
    }
}
