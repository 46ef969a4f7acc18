using System.Collections.Generic;

namespace WashAndGo.Api.Results.ResultTree
{
    /// <summary>
    /// A node of a search's result tree: a group, a category or a found trace.
    /// </summary>
    public interface IResultTreeNode
    {
        string Name { get; }

        /// <summary>
        /// The category's pattern id; 0 for group and trace nodes.
        /// </summary>
        long Id { get; }

        /// <summary>
        /// Ticked categories are cleaned; every node starts ticked.
        /// </summary>
        bool IsChecked { get; set; }

        IEnumerable<IResultTreeNode> Children { get; }

        /// <summary>
        /// The first child with the name, or null when there is none.
        /// </summary>
        IResultTreeNode GetChildNodeWithName(string name);
    }
}
