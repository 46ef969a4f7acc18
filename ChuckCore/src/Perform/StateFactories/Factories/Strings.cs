namespace ChuckCore.Perform.StateFactories.Factories
{
    /// <summary>
    /// Texts of the factories' log lines. Their text is kept out of this source and is empty here.
    /// </summary>
    internal static class Strings
    {
        internal static readonly string S1 = string.Empty;
        internal static readonly string S11 = string.Empty;
        internal static readonly string S12 = string.Empty;
        internal static readonly string S13 = string.Empty;
        internal static readonly string S14 = string.Empty;
        internal static readonly string S15 = string.Empty;
    }
}
