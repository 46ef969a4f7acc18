using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ChuckCore.Model;
using ChuckCore.Model.Datatypes;
using ChuckCore.Model.Patterns;
using Microsoft.Win32;
using Action = ChuckCore.Model.Enums.Action;

namespace ChuckCore.Perform
{
    /// <summary>
    /// Applies a registry data state's pattern to the value its registry key pattern names:
    /// ActionWhenToPeroform DELETE removes the value, any other action writes DataToBeSet as
    /// DataType.
    /// </summary>
    public class RegistryChangeHandler
    {
        private readonly RegistryDataState _registryDataState;
        private readonly List<RegistryKeyState> _registryKeyStates;

        public RegistryChangeHandler(RegistryDataState registryDataState, List<RegistryKeyState> registryKeyStates)
        {
            _registryDataState = registryDataState;
            _registryKeyStates = registryKeyStates;
        }

        /// <summary>
        /// Changes the value on every key of the list found for the key pattern, or, when none was
        /// found, on the key at the pattern's literal path (created when CreateKeyIfItDoesntExist).
        /// Throws when a key can't be opened or the value can't be changed.
        /// </summary>
        public void StartExecution()
        {
            CRegistryDataPattern pattern = _registryDataState.RegistryDataPattern;
            CRegistryPattern keyPattern = pattern.ParentRegistryKey;
            List<RegistryKeyState> foundKeys = _registryKeyStates.Where(e => e.RegistryKeyPattern == keyPattern).ToList();
            if (foundKeys.Count == 0)
            {
                ChangeValue(keyPattern.RegistryKeyRegex.GetKey(true, pattern.CreateKeyIfItDoesntExist), pattern, keyPattern.RegistryValueName);
            }
            RegistryKey baseKey = RegistryHives.GetBaseKey(keyPattern.RegistryHive);
            foreach (RegistryKeyState keyState in foundKeys)
            {
                // The scan opened the key read-only. A found value state names its value itself
                // (the pattern's name may hold a '*').
                ChangeValue(baseKey.OpenSubKey(RegistryHives.GetRegistrySubkey(keyState.Key), true), pattern, keyState.ValueName ?? keyPattern.RegistryValueName);
            }
        }

        private static void ChangeValue(RegistryKey key, CRegistryDataPattern pattern, string valueName)
        {
            if (key == null)
            {
                throw new InvalidOperationException("The registry key of " + pattern.ParentRegistryKey + " could not be opened");
            }
            using (key)
            {
                if (pattern.ActionWhenToPeroform == Action.DELETE)
                {
                    key.DeleteValue(valueName, false);
                }
                else
                {
                    key.SetValue(valueName, ConvertData(pattern.DataToBeSet, pattern.DataType), pattern.DataType);
                }
            }
        }

        /// <summary>
        /// DWord and QWord take a decimal number, MultiString one string per line, Binary hex
        /// digits, two per byte (any other character is skipped); the other kinds the text itself.
        /// </summary>
        private static object ConvertData(string data, RegistryValueKind kind)
        {
            switch (kind)
            {
                case RegistryValueKind.DWord:
                    return int.Parse(data, CultureInfo.InvariantCulture);
                case RegistryValueKind.QWord:
                    return long.Parse(data, CultureInfo.InvariantCulture);
                case RegistryValueKind.MultiString:
                    return data.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                case RegistryValueKind.Binary:
                    string hex = new string(data.Where(Uri.IsHexDigit).ToArray());
                    return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
                default:
                    return data;
            }
        }
    }
}
