using System.Collections.Generic;
using System.Linq;
using ChuckCore.Model;
using ChuckCore.Model.Results;

namespace WashAndGo.Api.Results.ResultTree
{
    /// <summary>
    /// The result tree's node: a named group node, a category node made from the engine's
    /// ResultCategory (its subcategories, then its states), or the leaf of one state.
    /// </summary>
    internal class ResultTreeNode : IResultTreeNode
    {
        private readonly List<IResultTreeNode> _children = new List<IResultTreeNode>();

        public ResultTreeNode(string name)
        {
            Name = name;
            IsChecked = true;
        }

        public ResultTreeNode(ResultCategory category)
            : this(category.CategoryPattern.Name)
        {
            Id = category.CategoryPattern.Id;
            _children.AddRange(category.Categories.Select(e => new ResultTreeNode(e)));
            _children.AddRange(category.States.Select(e => new ResultTreeNode(e)));
        }

        public ResultTreeNode(AbstractState state)
            : this(Search.NameOf(state))
        {
        }

        public string Name { get; private set; }

        public long Id { get; private set; }

        public bool IsChecked { get; set; }

        public IEnumerable<IResultTreeNode> Children
        {
            get { return _children; }
        }

        public IResultTreeNode GetChildNodeWithName(string name)
        {
            return _children.FirstOrDefault(e => e.Name == name);
        }

        internal void AddChild(IResultTreeNode node)
        {
            _children.Add(node);
        }
    }
}
