/*
 * Result state for one registry match, either a bare key or a single value under it, tied to the
 * CRegistryPattern that found it. The constructor stores the key, the optional value name and the
 * value object, then counts entries once. The count, the string form and IsOnlyRegistryKey all
 * depend on whether a value object was given. Pattern and blacklisting both go through the
 * registry pattern.
 */
using ChuckCore.Model.Interfaces;
using ChuckCore.Model.Patterns;
using Microsoft.Win32;
using System.Linq;

namespace ChuckCore.Model
{
    public class RegistryKeyState : AbstractState, ICountableEntriesState
    {
        private readonly RegistryKey _key;
        private readonly string _registryValueName;
        private readonly object _registryValueObject;
        private readonly CRegistryPattern _registryKeyPattern;
        /// <summary>
        /// Set once in the constructor, so later changes to the key are not reflected.
        /// </summary>
        private int _numberOfCountableEntries;
        
        public RegistryKeyState(RegistryKey key, CRegistryPattern registryKeyPattern, object registryValueObject = null, string registryValueName = null)
        {
            _key = key;
            _registryValueName = registryValueName;
            _registryValueObject = registryValueObject;
            _registryKeyPattern = registryKeyPattern;
            CalculateNumberOfCountableEntries();
        }

        public long NumberOfCountableEntries
        {
            get { return _numberOfCountableEntries; }
        }

        public CRegistryPattern RegistryKeyPattern
        {
            get { return _registryKeyPattern; }
        }

        public RegistryKey Key
        {
            get { return _key; }
        }

        public string ValueName
        {
            // An empty name is reported as null, so callers need to check only for null.
            get { return !string.IsNullOrEmpty(_registryValueName) ? _registryValueName : null; }
        }

        public object Value
        {
            get { return _registryValueObject; }
        }

        public bool IsOnlyRegistryKey
        {
            // Decided by the value object, not by the name: a name given with a null value still
            // counts as key-only.
            get { return _registryValueObject == null; }
        }

        public bool IsRegistryValue
        {
            get { return !IsOnlyRegistryKey; }
        }

        private void CalculateNumberOfCountableEntries()
        {
            try
            {
                if (_registryValueObject != null)
                {
                    _numberOfCountableEntries = 1;
                }
                else
                {
                    // The key itself counts as one on top of its direct subkeys and values; for
                    // example, 3 subkeys and 2 values give 6.
                    _numberOfCountableEntries = _key.GetSubKeyNames().Count() + _key.GetValueNames().Count() + 1;
                }
            }
            catch (System.Exception e)
            {
                // Access for reg keys can be deined - for example SAM, SECURITY, and Claims see: http://blogs.technet.com/b/markrussinovich/archive/2008/12/29/3406035.aspx
                // For these if it does not work assume that we should search for existence of the key.
                
                ChuckCore.Perform.ActionPerformer.ErrorHandler.LogInfo("Reg key probably carries special security privileges. Access denied.", e);
                // Falling back to 1 treats the key as a single found entry, the same count a value
                // gets.
                _numberOfCountableEntries = 1;
            }
        }

        public override string ToString()
        {
            // Examples: key K, name N and value 5 give K->N"5"; value 5 with no name gives K =
            // "5"; with no value the result is K, or K->N when a name is given.
            string returnString = _key.Name;    
            if (!string.IsNullOrEmpty(_registryValueName))
            {
                returnString += "->" + _registryValueName;
            }
            if (_registryValueObject != null)
            {
                if (string.IsNullOrEmpty(_registryValueName))
                {
                    returnString += " = ";
                }
                returnString += "\"" + _registryValueObject + "\"";
            }
            return returnString;
        }

        public override CPattern Pattern
        {
            get { return RegistryKeyPattern; }
        }

        public override string GetSimpleName()
        {
            return _key.ToString();
        }

        public override bool IsBlacklisted(System.Collections.Generic.IDictionary<long, bool> ignoredPatternIds)
        {
            return RegistryKeyPattern.IsBlacklisted(ignoredPatternIds);
        }
    }
}
