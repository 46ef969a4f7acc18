using System;
using System.Collections.Generic;
using ChuckCore.Model;
using ChuckCore.Model.Patterns;

namespace ChuckCore.Perform
{
    /// <summary>
    /// Rewrites the files of a group's file content states as their patterns say, and sorts the
    /// states by outcome.
    /// </summary>
    public class AutoUpdate
    {
        public delegate void StateHasChanged(FileContentState state, long numberOfStates);

        private readonly CGroup _group;
        private readonly List<FileContentState> _successful = new List<FileContentState>();
        private readonly List<FileContentState> _emptyStates = new List<FileContentState>();
        private readonly List<FileContentState> _failedStates = new List<FileContentState>();
        private StateHasChanged _stateHasChanged;

        public AutoUpdate(CGroup group)
        {
            _group = group;
        }

        public void SetStateHasChangedDelegate(StateHasChanged stateHasChanged)
        {
            _stateHasChanged += stateHasChanged;
        }

        public void ResetStateHasChangedDelegate(StateHasChanged stateHasChanged)
        {
            _stateHasChanged -= stateHasChanged;
        }

        /// <summary>
        /// Changes the findings of each file content state in the group. A state whose file can't
        /// be changed is logged and listed as failed, and the others go on.
        /// </summary>
        public void StartExecution()
        {
            _successful.Clear();
            _emptyStates.Clear();
            _failedStates.Clear();
            List<FileContentState> states = _group.States.GetListOfType<FileContentState>();
            foreach (FileContentState state in states)
            {
                try
                {
                    int changed = FileContentInterpreter.ChangeFindings((CFileContentPattern)state.FileContentPattern, state.FileState.FileInfoObject.FullName);
                    (changed > 0 ? _successful : _emptyStates).Add(state);
                }
                catch (Exception e)
                {
                    ActionPerformer.ErrorHandler.LogException(e);
                    _failedStates.Add(state);
                }
                StateHasChanged temp = _stateHasChanged;
                if (temp != null)
                {
                    temp(state, states.Count);
                }
            }
        }

        /// <summary>The states whose findings were changed.</summary>
        public List<FileContentState> LastRunSuccessful()
        {
            return _successful;
        }

        /// <summary>The states with nothing left to change.</summary>
        public List<FileContentState> LastRunEmptyStates()
        {
            return _emptyStates;
        }

        /// <summary>The states whose file could not be changed.</summary>
        public List<FileContentState> LastRunFailedStates()
        {
            return _failedStates;
        }
    }
}
