using System;
using System.Collections.Generic;
using ChuckCore.Model;
using ChuckCore.Model.Patterns;

namespace ChuckCore.Perform
{
    public class AutoUpdate
    {
        public delegate void StateHasChanged(FileContentState state, long numberOfStates);

        public AutoUpdate(CGroup group)
        {
        }

        public void SetStateHasChangedDelegate(StateHasChanged stateHasChanged)
        {
            throw new NotImplementedException();
        }

        public void ResetStateHasChangedDelegate(StateHasChanged stateHasChanged)
        {
            throw new NotImplementedException();
        }

        public void StartExecution()
        {
            throw new NotImplementedException();
        }

        public List<FileContentState> LastRunSuccessful()
        {
            throw new NotImplementedException();
        }

        public List<FileContentState> LastRunEmptyStates()
        {
            throw new NotImplementedException();
        }

        public List<FileContentState> LastRunFailedStates()
        {
            throw new NotImplementedException();
        }
    }
}
