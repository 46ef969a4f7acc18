using System;
using System.Collections.Generic;
using System.Linq;
using ChuckCore.Model;
using ChuckCore.Model.Patterns;
using Microsoft.Win32;

namespace ChuckCore.Perform.StateFactories.Factories
{
    /// <summary>
    /// Checks the value a registry data pattern names and gives one RegistryDataState when the
    /// pattern's conditions hold.
    /// </summary>
    internal sealed class RegistryDataStateFactory : StateFactory<CRegistryDataPattern, RegistryDataState>
    {
        private readonly List<RegistryKeyState> _registryKeys;
        private readonly List<AbstractState> _foundStates;

        public RegistryDataStateFactory(CRegistryDataPattern registryDataPattern, List<RegistryKeyState> registryKeys, List<AbstractState> foundStates)
            : base(registryDataPattern)
        {
            _registryKeys = registryKeys;
            _foundStates = foundStates;
        }

        internal override void BuildAllStates()
        {
            InvokeScanStarted();
            if (RequiredStatesFound() && ValueConditionHolds())
            {
                AddState(new RegistryDataState(GetPattern), true);
            }
            InvokeScanFinished();
        }

        /// <summary>
        /// Every required id is the pattern id of a found state, and no id of the inverse list is.
        /// </summary>
        private bool RequiredStatesFound()
        {
            List<long> required = GetPattern.ReqiredStateIdsBeforeExecuting ?? new List<long>();
            List<long> requiredInverse = GetPattern.ReqiredStateIdsInverseBeforeExecuting ?? new List<long>();
            HashSet<long> foundIds = new HashSet<long>(_foundStates.Select(e => e.Pattern.Id));
            return required.All(foundIds.Contains) && !requiredInverse.Any(foundIds.Contains);
        }

        /// <summary>
        /// Whether the value holds DataToBeCheckedFor (with InvertSearch: doesn't hold it). A
        /// missing key or value doesn't hold it; with CreateKeyIfItDoesntExist it is a finding,
        /// as the key is to be created.
        /// </summary>
        private bool ValueConditionHolds()
        {
            CRegistryPattern parent = GetPattern.ParentRegistryKey;
            // A found value state names its value itself (the pattern's name may hold a '*').
            List<object> values = _registryKeys.Where(e => e.RegistryKeyPattern == parent)
                .Select(e => e.Key.GetValue(e.ValueName ?? parent.RegistryValueName)).ToList();
            if (values.Count == 0)
            {
                RegistryKey literalKey = parent.RegistryKeyRegex.GetKey();
                if (literalKey != null)
                {
                    values.Add(literalKey.GetValue(parent.RegistryValueName));
                }
            }
            values.RemoveAll(e => e == null);
            if (values.Count == 0)
            {
                return GetPattern.CreateKeyIfItDoesntExist || GetPattern.InvertSearch;
            }
            // Without data to check for, the value's existence is enough.
            bool holdsData = string.IsNullOrEmpty(GetPattern.DataToBeCheckedFor) || values.Any(e => AsText(e).Contains(GetPattern.DataToBeCheckedFor));
            return holdsData != GetPattern.InvertSearch;
        }

        private static string AsText(object value)
        {
            string[] lines = value as string[];
            return lines != null ? string.Join(Environment.NewLine, lines) : value.ToString();
        }
    }
}
