using System;
using System.Collections.Generic;
using System.Threading;
using ChuckCore.Model;
using ChuckCore.Model.Patterns;

namespace ChuckCore.Perform.StateFactories
{
    /// <summary>
    /// Builds the states that one pattern finds on this computer. Subclasses do the search in
    /// BuildAllStates and hand each finding to AddState.
    /// </summary>
    public abstract class StateFactory<TPattern, TState>
        where TPattern : CPattern
        where TState : AbstractState
    {
        public delegate void DStateCreated(TState state);

        public delegate void DStatusChanged();

        private readonly TPattern _pattern;
        private readonly List<TState> _states = new List<TState>();

        protected StateFactory(TPattern pattern)
        {
            _pattern = pattern;
        }

        /// <summary>Raised when the scan of this factory starts or finishes.</summary>
        public event DStatusChanged StatusChanged;

        /// <summary>Raised when an item was found but no state could be made of it.</summary>
        public event DStatusChanged StateCouldNotBeCreated;

        public event DStateCreated StateCreated;

        /// <summary>Raised for a failure on one item that doesn't stop the others.</summary>
        public event ThreadExceptionEventHandler ThreadException;

        public TPattern GetPattern
        {
            get { return _pattern; }
        }

        public IEnumerable<TState> States
        {
            get
            {
                lock (_states)
                {
                    return new List<TState>(_states);
                }
            }
        }

        /// <summary>
        /// Runs the search. Exceptions are not caught here; the caller decides what a failure
        /// means.
        /// </summary>
        public void Execute()
        {
            BuildAllStates();
        }

        internal abstract void BuildAllStates();

        /// <summary>
        /// Keeps the state; with raiseEvent StateCreated is raised for it.
        /// </summary>
        protected void AddState(TState state, bool raiseEvent)
        {
            lock (_states)
            {
                _states.Add(state);
            }
            DStateCreated handler = StateCreated;
            if (raiseEvent && handler != null)
            {
                handler(state);
            }
        }

        protected void InvokeScanStarted()
        {
            InvokeStatusChanged();
        }

        protected void InvokeScanFinished()
        {
            InvokeStatusChanged();
        }

        private void InvokeStatusChanged()
        {
            DStatusChanged handler = StatusChanged;
            if (handler != null)
            {
                handler();
            }
        }

        /// <summary>
        /// Reports that one item failed: raises ThreadException with the exception, then
        /// StateCouldNotBeCreated.
        /// </summary>
        protected void InvokeStateCouldNotBeCreated(Exception exception)
        {
            ThreadExceptionEventHandler exceptionHandler = ThreadException;
            if (exceptionHandler != null)
            {
                exceptionHandler(this, new ThreadExceptionEventArgs(exception));
            }
            DStatusChanged handler = StateCouldNotBeCreated;
            if (handler != null)
            {
                handler();
            }
        }
    }
}
