/*
 * Result state for a matched registry data pattern; its name and its blacklisting both come from
 * the registry key pattern it belongs to.
 */
using ChuckCore.Model.Patterns;

namespace ChuckCore.Model
{
    public class RegistryDataState : AbstractState
    {
        private readonly CRegistryDataPattern _registryDataPattern;

        internal RegistryDataState(CRegistryDataPattern registryDataPattern) {
            this._registryDataPattern = registryDataPattern;
        }

        public override CPattern Pattern
        {
            get { return _registryDataPattern; }
        }

        public CRegistryDataPattern RegistryDataPattern
        {
            get { return _registryDataPattern; }
        }

        public override string GetSimpleName()
        {
            // Needs ParentRegistryKey to be set, which PatternDeserializer does by id; a key named
            // Run with data named Updater gives "Run:Updater".
            return _registryDataPattern.ParentRegistryKey.Name + ":" + _registryDataPattern.Name;
        }
        public override string ToString()
        {
            return GetSimpleName();
        }

        public override bool IsBlacklisted(System.Collections.Generic.IDictionary<long, bool> ignoredPatternIds)
        {
            // Uses the result of the parent key pattern's check.
            return _registryDataPattern.ParentRegistryKey.IsBlacklisted(ignoredPatternIds);
        }
    }
}
