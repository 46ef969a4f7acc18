using System;
using System.Collections.Generic;
using ChuckCore.Model;
using ChuckCore.Model.Patterns;

namespace ChuckCore.Perform.StateFactories.Factories
{
    internal sealed class RegistryDataStateFactory : StateFactory<CRegistryDataPattern, RegistryDataState>
    {
        public RegistryDataStateFactory(CRegistryDataPattern registryDataPattern, List<RegistryKeyState> registryKeys, List<AbstractState> foundStates)
            : base(registryDataPattern)
        {
        }

        internal override void BuildAllStates()
        {
            throw new NotImplementedException();
        }
    }
}
