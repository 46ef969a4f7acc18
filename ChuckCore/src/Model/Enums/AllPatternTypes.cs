/*
 * Holds ten PatternType values in one array, in the order written, for code that iterates over
 * pattern types.
 */
namespace ChuckCore.Model.Enums
{
    public static class AllPatternTypes
    {
        /// <summary>
        /// Index 0 is COMPUTER and index 9 is REGISTRY_DATA. UNKNOWN sits at index 3, so a caller
        /// that loops over the array must filter it out if it is not wanted. The field is not
        /// readonly, so it can be reassigned.
        /// </summary>
        public static PatternType[] AllPatternType = new[]
                                                         {
                                                             PatternType.COMPUTER,
                                                             PatternType.CATEGORY,
                                                             PatternType.DISK,
                                                             PatternType.UNKNOWN,
                                                             PatternType.DIRECTORY,
                                                             PatternType.FILE,
                                                             PatternType.GROUP,
                                                             PatternType.REGISTRY_VALUE,
                                                             PatternType.FILE_CONTENT,
                                                             PatternType.REGISTRY_DATA
                                                         };
    }
}
