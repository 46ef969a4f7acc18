/*
 * Lists seven OsVersion values: a plain and a 64 entry for each of three Windows releases,
 * followed by IGNORE.
 */
namespace ChuckCore.Model.Enums
{
    public static class OsVersionArray
    {
        /// <summary>
        /// IGNORE is the last element, at index 6, after the six paired entries.
        /// </summary>
        public static OsVersion[] AllOsVersion = new[]
                                                     {
                                                         OsVersion.WINDOWS_XP,
                                                         OsVersion.WINDOWS_XP_64,
                                                         OsVersion.WINDOWS_VISTA,
                                                         OsVersion.WINDOWS_VISTA_64,
                                                         OsVersion.WINDOWS_7,
                                                         OsVersion.WINDOWS_7_64,
                                                         OsVersion.IGNORE
                                                     };
    }
}
