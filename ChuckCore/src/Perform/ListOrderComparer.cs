using System.Collections.Generic;
using ChuckCore.Model.Patterns;

namespace ChuckCore.Perform
{
    /// <summary>
    /// Orders groups by their execution order index, lowest first.
    /// </summary>
    public class ListOrderComparer : IComparer<CGroup>
    {
        public int Compare(CGroup x, CGroup y)
        {
            return x.ExecutionOrderIndex.CompareTo(y.ExecutionOrderIndex);
        }
    }
}
