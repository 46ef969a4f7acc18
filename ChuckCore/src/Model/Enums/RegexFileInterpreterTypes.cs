/*
 * Collects eight RegexFileInterpreterType values in one static array. Unlike the other array
 * holders here, the containing class is not declared static, so it can be instantiated even though
 * it has no instance members.
 */
namespace ChuckCore.Model.Enums
{
    public class RegexFileInterpreterTypes
    {
        /// <summary>
        /// Each member name is split after the dot, and C# ignores whitespace around member access,
        /// so every entry is still one plain name. For example INI_FILE sits at index 1 and
        /// WINDOWS_RECYCLE_BIN_CLEANER at index 7. The commas standing alone on their own lines are
        /// ordinary separators between entries. The array's order is the order callers see when
        /// they iterate.
        /// </summary>
        public static RegexFileInterpreterType[] AllRegexFileInterpreterType = new[]
                                                                                   {
                                                                                       RegexFileInterpreterType.
                                                                                           REGULAR_EXPRESSION,
                                                                                       RegexFileInterpreterType.
                                                                                           INI_FILE,
                                                                                       RegexFileInterpreterType.
                                                                                           SQLITE_DATABASE,
                                                                                       RegexFileInterpreterType.
                                                                                           OFFICE_FILE_METADATA_CLEANER
                                                                                           ,
                                                                                       RegexFileInterpreterType.
                                                                                           WINDOWS_EVENT_LOGS_CLEANER,
                                                                                       RegexFileInterpreterType.
                                                                                           WINDOWS_RESORE_POINTS_CLEANER
                                                                                           ,
                                                                                       RegexFileInterpreterType.
                                                                                           WINDOWS_INDEX_DAT_BROWSER_HISTORY_CONTENT_CLEANER
                                                                                           ,
                                                                                       RegexFileInterpreterType.
                                                                                           WINDOWS_RECYCLE_BIN_CLEANER
                                                                                   };
    }
}
