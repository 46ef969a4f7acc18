using System;
using System.Collections.Generic;
using ChuckCore.Model;

namespace ChuckCore.Perform
{
    public class RegistryChangeHandler
    {
        public RegistryChangeHandler(RegistryDataState registryDataState, List<RegistryKeyState> registryKeyStates)
        {
        }

        public void StartExecution()
        {
            throw new NotImplementedException();
        }
    }
}
