using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using AbLogger;
using ChuckCore.Model;
using ChuckCore.Model.Patterns;
using ChuckCore.Model.Results;
using ChuckCore.Perform;
using WashAndGo.Api.Results.ResultTree;
using Action = ChuckCore.Model.Enums.Action;

namespace WashAndGo.Api
{
    /// <summary>
    /// Scans the computer for the traces of the shipped description file and keeps what it found,
    /// for the result screen, the backup and the cleaner.
    /// </summary>
    public class Search
    {
        /// <summary>
        /// The description file shipped beside the program.
        /// </summary>
        internal static readonly string DescriptionFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CleanerPatterns.xml");

        private readonly List<long> _temporaryBlacklistedIds = new List<long>();

        public Search(ErrorHandler errorHandler, string applicationName, object shredderLock)
        {
            ErrorHandler = errorHandler;
            ApplicationName = applicationName;
            ShredderLock = shredderLock;
            ScanRegistry = true;
            Status = StatusTypes.WAITING;
        }

        /// <summary>
        /// Raised on the search's thread when it is done, also when it failed.
        /// </summary>
        public event EventHandler Finished;

        /// <summary>
        /// Paths holding one of these parts are not searched.
        /// </summary>
        public string[] SearchExceptions { get; set; }

        /// <summary>
        /// When false, the search leaves the registry's traces out, and a cleaner started while it
        /// is false changes no registry values.
        /// </summary>
        public bool ScanRegistry { get; set; }

        public StatusTypes Status { get; private set; }

        /// <summary>
        /// One node per group, named by the group; below it the categories of its traces, and the
        /// traces below them.
        /// </summary>
        public IResultTreeNode ResultsTree { get; private set; }

        /// <summary>
        /// Category ids the next cleaning leaves alone.
        /// </summary>
        public List<long> TemporaryBlacklistedIds
        {
            get { return _temporaryBlacklistedIds; }
        }

        internal ErrorHandler ErrorHandler { get; private set; }

        internal string ApplicationName { get; private set; }

        internal object ShredderLock { get; private set; }

        /// <summary>
        /// The engine that searched, holding the groups with what it found; null until the search
        /// succeeded.
        /// </summary>
        internal ActionPerformer Performer { get; private set; }

        public void Start()
        {
            Status = StatusTypes.SEARCHING;
            Thread thread = new Thread(Run);
            thread.IsBackground = true;
            thread.Start();
        }

        private void Run()
        {
            try
            {
                List<string> searchExceptions = SearchExceptions == null ? null : SearchExceptions.ToList();
                ActionPerformer performer = new ActionPerformer(ErrorHandler, DescriptionFile, ApplicationName, false, searchExceptions);
                performer.InvokeEventsSynchronus = true;
                performer.Execute(ShredderLock);
                if (!ScanRegistry)
                {
                    foreach (CGroup group in performer.Patterns.OfType<CGroup>())
                    {
                        foreach (AbstractState state in group.States.GetCopyOfElements().Where(e => e is RegistryKeyState || e is RegistryDataState))
                        {
                            group.States.Remove(state);
                        }
                    }
                }
                Performer = performer;
                ResultsTree = BuildResultsTree(performer.Patterns.OfType<CGroup>());
            }
            catch (Exception e)
            {
                ErrorHandler.LogException("The search failed", e);
            }
            finally
            {
                if (ResultsTree == null)
                {
                    ResultsTree = new ResultTreeNode("Results");
                }
                Status = StatusTypes.DONE;
                EventHandler finished = Finished;
                if (finished != null)
                {
                    finished(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// The ids of those categories under which the search found traces.
        /// </summary>
        public List<long> RemoveIdsNotFound(List<long> ids)
        {
            HashSet<long> found = new HashSet<long>(CategoryNodes(ResultsTree).Select(e => e.Id));
            return ids.Where(found.Contains).ToList();
        }

        public Backup CreateBackup()
        {
            return new Backup(this);
        }

        public Cleaner CreateClean(Shredder.Shredder.DeleteMethods deleteMethod)
        {
            return new Cleaner(this, new Backup(this), deleteMethod);
        }

        /// <summary>
        /// The search's groups with the action, in execution order; none before the search succeeded.
        /// </summary>
        internal List<CGroup> GetGroups(params Action[] actions)
        {
            if (Performer == null)
            {
                return new List<CGroup>();
            }
            return Performer.Patterns.OfType<CGroup>().Where(e => actions.Contains(e.GroupAction)).OrderBy(e => e.ExecutionOrderIndex).ToList();
        }

        /// <summary>
        /// The categories the engine leaves alone: the temporary blacklist, and the categories the
        /// user unticked in the result tree with those below them, as the engine checks only a
        /// trace's own category.
        /// </summary>
        internal Dictionary<long, bool> GetIgnoredIds()
        {
            Dictionary<long, bool> ignored = TemporaryBlacklistedIds.Distinct().ToDictionary(e => e, e => true);
            foreach (IResultTreeNode node in CategoryNodes(ResultsTree).Where(e => !e.IsChecked).SelectMany(CategoryNodes))
            {
                ignored[node.Id] = true;
            }
            return ignored;
        }

        /// <summary>
        /// The category a trace was found for: its pattern's, or that of the pattern it hangs on.
        /// Null for traces without a category, such as disks.
        /// </summary>
        internal static CCategoryPattern CategoryOf(AbstractState state)
        {
            return CategoriesOf(state.Pattern).FirstOrDefault(e => e != null);
        }

        /// <summary>
        /// What a trace is called on screen and in the protocol; a registry value's own name tells
        /// it apart from the others of its key.
        /// </summary>
        internal static string NameOf(AbstractState state)
        {
            return state is RegistryKeyState ? state.ToString() : state.GetSimpleName();
        }

        /// <summary>
        /// The categories of a pattern: its own, or those of the patterns it hangs on (a file
        /// pattern's directories, a content pattern's file, a registry data pattern's key).
        /// </summary>
        internal static IEnumerable<CCategoryPattern> CategoriesOf(CPattern pattern)
        {
            CDirectoryPattern directoryPattern = pattern as CDirectoryPattern;
            if (directoryPattern != null)
            {
                return new[] { directoryPattern.Category };
            }
            CFilePattern filePattern = pattern as CFilePattern;
            if (filePattern != null)
            {
                return filePattern.ParentDirectories.SelectMany(CategoriesOf);
            }
            CFileContentPattern fileContentPattern = pattern as CFileContentPattern;
            if (fileContentPattern != null)
            {
                return CategoriesOf(fileContentPattern.ParentFilePattern);
            }
            CRegistryPattern registryPattern = pattern as CRegistryPattern;
            if (registryPattern != null)
            {
                return new[] { registryPattern.Category };
            }
            CRegistryDataPattern registryDataPattern = pattern as CRegistryDataPattern;
            if (registryDataPattern != null)
            {
                return CategoriesOf(registryDataPattern.ParentRegistryKey);
            }
            return new CCategoryPattern[0];
        }

        private static IResultTreeNode BuildResultsTree(IEnumerable<CGroup> groups)
        {
            ResultTreeNode root = new ResultTreeNode("Results");
            foreach (CGroup group in groups)
            {
                ResultTreeNode groupNode = new ResultTreeNode(group.Name);
                Dictionary<CCategoryPattern, ResultCategory> categories = new Dictionary<CCategoryPattern, ResultCategory>();
                List<ResultCategory> topCategories = new List<ResultCategory>();
                foreach (AbstractState state in group.States.GetCopyOfElements())
                {
                    CCategoryPattern category = CategoryOf(state);
                    if (category == null)
                    {
                        groupNode.AddChild(new ResultTreeNode(state));
                        continue;
                    }
                    GetResultCategory(category, categories, topCategories).AddChildState(state);
                }
                foreach (ResultCategory category in topCategories)
                {
                    groupNode.AddChild(new ResultTreeNode(category));
                }
                root.AddChild(groupNode);
            }
            return root;
        }

        /// <summary>
        /// The result category of the pattern, made with the branch up to its top category when
        /// missing.
        /// </summary>
        private static ResultCategory GetResultCategory(CCategoryPattern pattern, Dictionary<CCategoryPattern, ResultCategory> categories, List<ResultCategory> topCategories)
        {
            ResultCategory category;
            if (!categories.TryGetValue(pattern, out category))
            {
                category = new ResultCategory(pattern);
                categories.Add(pattern, category);
                if (pattern.ParentCategory == null)
                {
                    topCategories.Add(category);
                }
                else
                {
                    GetResultCategory(pattern.ParentCategory, categories, topCategories).AddChildCategory(category);
                }
            }
            return category;
        }

        /// <summary>
        /// The category nodes at and below the node, depth first; none below null.
        /// </summary>
        internal static IEnumerable<IResultTreeNode> CategoryNodes(IResultTreeNode node)
        {
            if (node == null)
            {
                return new IResultTreeNode[0];
            }
            IEnumerable<IResultTreeNode> below = node.Children.SelectMany(CategoryNodes);
            return node.Id != 0 ? new[] { node }.Concat(below) : below;
        }
    }
}
