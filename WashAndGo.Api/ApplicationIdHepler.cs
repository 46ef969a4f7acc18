using System;
using System.Collections.Generic;
using System.Linq;
using ChuckCore.LoadSave;
using ChuckCore.Model.Patterns;
using Action = ChuckCore.Model.Enums.Action;

namespace WashAndGo.Api
{
    /// <summary>
    /// The category ids of each browser in the shipped description file.
    /// </summary>
    public static class ApplicationIdHepler
    {
        /// <summary>
        /// The shipped description file, read once.
        /// </summary>
        private static readonly Lazy<DescriptionFileLoader> Loader = new Lazy<DescriptionFileLoader>(() => new DescriptionFileLoader(Search.DescriptionFile));

        public static List<long> ChromeIds()
        {
            return IdsOf("Google Chrome");
        }

        public static List<long> InternetExplorerIds()
        {
            return IdsOf("Internet Explorer");
        }

        public static List<long> FirefoxIds()
        {
            return IdsOf("Mozilla Firefox");
        }

        public static List<long> OperaIds()
        {
            return IdsOf("Opera");
        }

        public static List<long> SafariIds()
        {
            return IdsOf("Safari");
        }

        /// <summary>
        /// Keeps the ids of the categories that have a pattern in a group the cleaner executes; the
        /// cleaner leaves the others alone anyway.
        /// </summary>
        public static IEnumerable<long> RemoveIgnoredByCleaner(IEnumerable<long> ids)
        {
            DescriptionFileLoader loader = Loader.Value;
            Action[] cleanerActions = { Action.DELETE, Action.REPLACE_REGEXES, Action.CHANGE_REGISTRY_VALUES };
            HashSet<long> cleanedIds = new HashSet<long>(loader.Patterns.OfType<CGroup>()
                .Where(e => cleanerActions.Contains(e.GroupAction))
                .SelectMany(e => loader.GroupPatternMapping.GetPatternsForGroup(e))
                .SelectMany(Search.CategoriesOf)
                .Where(e => e != null)
                .Select(e => e.Id));
            return ids.Where(cleanedIds.Contains).ToList();
        }

        /// <summary>
        /// The id of the top category with the name, and the ids of all categories below it.
        /// </summary>
        private static List<long> IdsOf(string applicationName)
        {
            CCategoryPattern category = Loader.Value.Patterns.OfType<CCategoryPattern>().Single(e => e.ParentCategory == null && e.Name == applicationName);
            return new[] { category }.Concat(category.RecursivelyGetChildCategories()).Select(e => e.Id).ToList();
        }
    }
}
