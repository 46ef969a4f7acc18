using System.Collections.Generic;

namespace ChuckCore.Model
{
    /// <summary>
    /// Orders directory states by path length, longest first, so nested folders come before
    /// their parents.
    /// </summary>
    public class LengthDirectoryStateComparer : IComparer<DirectoryState>
    {
        public int Compare(DirectoryState x, DirectoryState y)
        {
            return y.Path.Length.CompareTo(x.Path.Length);
        }
    }
}
