using ChuckCore.Helpers;
using ChuckCore.Model.Patterns;

namespace ChuckCore.Perform
{
    internal static partial class FileContentInterpreter
    {
        /// <summary>
        /// The findings are the recycle bin's items; DELETE empties it.
        /// </summary>
        private static int ChangeRecycleBinFindings(CFileContentPattern pattern)
        {
            RequireDelete(pattern);
            RecycleBin recycleBin = new RecycleBin();
            int findings = recycleBin.GetCount();
            if (findings > 0)
            {
                recycleBin.Empty();
            }
            return findings;
        }
    }
}
