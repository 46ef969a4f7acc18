/*
 * Node in a tree of result categories. Each node wraps a CCategoryPattern and holds child
 * categories and found states. Children and states are added without duplicates, and
 * TruncateForGroup prunes branches that end up holding neither.
 */
using ChuckCore.Model.Patterns;
using System.Collections.Generic;

namespace ChuckCore.Model.Results
{
    public class ResultCategory {
        private string _catName;
        private readonly List<ResultCategory> _subCategories = new List<ResultCategory>();
        private List<AbstractState> _states = new List<AbstractState>();
        private CCategoryPattern _categoryPattern;

        public ResultCategory(CCategoryPattern categoryPattern) {
            _catName = categoryPattern.Name;
            _categoryPattern = categoryPattern;
        }

        public CCategoryPattern CategoryPattern
        {
            get { return _categoryPattern; }
        }

        public List<ResultCategory> Categories {
            get { return _subCategories; }
        }

        public List<AbstractState> States
        {
            get { return _states; }
        }

        public void AddChildCategory(ResultCategory cat) {
            // Contains uses Equals, so adding the same category again is ignored; callers that add
            // through the Categories or States lists directly bypass this check.
            if (!_subCategories.Contains(cat)) {
                _subCategories.Add(cat);
            }
        }

        public void AddChildState(AbstractState state) {
            if (!_states.Contains(state)) {
                _states.Add(state);
            }
        }

        /// <summary>
        /// Works post-order: each child is truncated first, so a child whose subcategories were all
        /// removed and which has no states is removed in turn. Removals are collected first because
        /// removing from _subCategories inside its own foreach would throw. This node is kept even
        /// when it ends up empty.
        /// </summary>
        public void TruncateForGroup(CGroup group)
        {
            var childCategoriesToRemove = new List<ResultCategory>();
            foreach (var childCategory in _subCategories)
            {
                childCategory.TruncateForGroup(group);
                if (childCategory.Categories.Count == 0 && childCategory.States.Count == 0)
                {
                    childCategoriesToRemove.Add(childCategory);
                }
            }
            foreach (var childCategory in childCategoriesToRemove)
            {
                _subCategories.Remove(childCategory);
            }
        }
    }
}
