/*
 * Base of the state tree. Each instance takes a unique, increasing Id from a counter shared by all
 * subclasses, and GetHashCode returns that Id. Child states are kept in a private collection. The
 * ComputerState constructor registers the new state as that computer's child at once. The
 * parameterless constructor leaves Computer null.
 */
namespace ChuckCore.Model
{
    using System.Collections.Generic;
    using ChuckCore.Model.Interfaces;
    using ChuckCore.Model.Patterns;
    using CuteIO;

    /// <summary>
    ///     The base abstract class of all  state
    /// </summary>
    public abstract class AbstractState : IHasChildStates<AbstractState>
    {
        private readonly ComputerState _computer;
        #region TreeNode State Stuff

        /// <summary>
        /// These are the children reached through the IHasChildStates&lt;AbstractState&gt; members.
        /// Subclasses that declare their own child lists keep them separate from this one.
        /// </summary>
        private readonly ICollection<AbstractState> _childStates = new MList<AbstractState>();

        /// <summary>
        /// Shared by every subclass. The first state created gets Id 1, the next gets 2, and so on.
        /// </summary>
        private static int _counter;
        private static readonly object IdSyncLock = new object();
        private int _id;

        #region Constructors

        public AbstractState()
        {
            IncreaseId();
        }

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="computer"></param>
        public AbstractState(ComputerState computer)
        {
            _computer = computer;
            // Registration happens before the Id is assigned. A null computer throws a
            // NullReferenceException here.
            _computer.AddChildState(this);

            IncreaseId();
        }

        #endregion

        protected int Id
        {
            get { return _id; }
        }

        private void SetId(int value)
        {
            _id = value;
        }

        public abstract CPattern Pattern { get; }
        public abstract string GetSimpleName();

        #region IHasChildStates<ComputerState> Members

        public ComputerState Computer
        {
            get { return _computer; }
        }

        public object ParallelsSyncLock = new object();

        private void IncreaseId()
        {
            // The lock keeps concurrent constructions from reading the same counter value, so two
            // states never share an Id.
            lock (IdSyncLock)
            {
                SetId(++_counter);
            }
        }

        public void AddChildState(AbstractState state)
        {
            _childStates.Add(state);
        }

        public void RemoveChildState(AbstractState state)
        {
            _childStates.Remove(state);
        }

        public void ClearChildStates()
        {
            _childStates.Clear();
        }

        #endregion

        /// <summary>
        ///     checks recursive wether this state is black listed
        /// </summary>
        /// <param name="ignoredPatternIds"></param>
        /// <returns></returns>
        public virtual bool IsBlacklisted(IDictionary<long, bool> ignoredPatternIds)
        {
            // do nothing
            return false;
        }

        /// <summary>
        /// Because Equals is not overridden here, lookups still match by reference. The Id only
        /// spreads instances across hash buckets.
        /// </summary>
        public override int GetHashCode()
        {
            return Id;
        }

        #endregion
    }
}
