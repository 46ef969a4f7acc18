/*
 * Walks a registry hive along a key pattern and turns every matching key, or every matching value
 * under such a key, into a RegistryKeyState. BuildAllStates splits the pattern's key regex into
 * backslash-separated parts, and HandleSubHive descends one part per level. Each part is matched
 * either as a regex against all subkey names or as a literal name through GetHardCopiedKey. When
 * the parts run out, HandleLeafHive picks the values or the key itself. AddResult then drops
 * anything whose key path or value name contains an ignorable keyword before calling AddState.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ChuckCore.Model;
using AbLogger;
using ChuckCore.Perform.StateFactories;
using Microsoft.Win32;
using ChuckCore.Model.Datatypes;
using ChuckCore.Perform;
using System.Text.RegularExpressions;
using ChuckCore.Patterns;
using ChuckCore.Model.Patterns;
using ChuckCore.CModel.Enums;

namespace ChuckCore.Perform.StateFactories.Factories
{
    [Serializable]
    internal sealed class RegistryKeyStateFactory : StateFactory<CRegistryPattern,RegistryKeyState>
    {
         /// <summary>
         /// Keywords checked case-insensitively as substrings of key paths and value names; the
         /// constructor replaces this initial list.
         /// </summary>
         private readonly List<string> m_oIgnorableKeywords = new List<string>();
        
        public RegistryKeyStateFactory(CRegistryPattern RegistryPattern,List<string> ignoreKeywords)
            : base(RegistryPattern)
        {      
            // With a null argument the list is empty, so Any in AddResult finds nothing and no
            // result is dropped.
            m_oIgnorableKeywords = ignoreKeywords ?? new List<string>(); //initialize the list to avoid null pointer
        }

        internal override void BuildAllStates()
        {
            RegistryKey baseKey = RegistryHives.GetBaseKey(GetPattern.RegistryHive);

            IList<string> keyRegexes = new List<string>();
            keyRegexes.Add(GetPattern.RegistryKeyRegex.KeyRegex);
            // A second, lowercased candidate is tried for keys starting with software or system
            // that have no closing parenthesis: for example software\foo also yields
            // software\Microsoft\foo, and each candidate is searched separately.
            string file = GetPattern.RegistryKeyRegex.KeyRegex.ToLowerInvariant();
            if (file.StartsWith("software") || file.StartsWith("system"))
            {
                if (!file.Contains(")"))
                {
                    file = file.StartsWith("software") ? file.Replace("software", "software\\Microsoft") : file.Replace("system", "system\\Microsoft");
                    keyRegexes.Add(file);
                }
            }
            foreach (string keyRegex in keyRegexes)
            {
                string trimmedRegex = keyRegex;
                // A leading backslash is dropped, so the first part names the first subkey.
                trimmedRegex = trimmedRegex.StartsWith("\\") ? trimmedRegex.Substring(1) : trimmedRegex;
                trimmedRegex = trimmedRegex.Replace(RegHives.RegExBackSlash, RegHives.RegExEscapedBackslash);
                // After the replacement, splitting on backslash gives one part per key level,
                // consumed by HandleSubHive starting at index 0.
                string[] regExParts = trimmedRegex.Split('\\');
                HandleSubHive(baseKey, regExParts, 0);
            }
        }

        private void HandleSubHive(RegistryKey key,string[] regExParts,int index)
        {
            try
            {
                // Running past the last part means this key matched the whole pattern.
                if (index >= regExParts.Length)
                {
                    HandleLeafHive(key);
                    return;
                }
                //Regexes can possibly specify the values for Keynames
                //it is possible that our knowledge of system key names is incomplete.
                string regEx = regExParts[index];
                // A part holding the escaped marker becomes a case-insensitive regex wrapped in
                // TrimStart and TrimEnd and is tested against every subkey name, so one part can
                // fan out into several branches.
                if (regEx.Contains(RegHives.RegExEscapedBackslash))
                {
                    Regex trimmedRegex =
                        new Regex(RegHives.TrimStart + regEx.Replace(RegHives.RegExEscapedBackslash,RegHives.RegExEscapedEscapedBackSlash)
                            .Replace(RegHives.RegExEscapedBackslash,RegHives.HardRegExRepresentation)
                            + RegHives.TrimEnd
                        ,RegexOptions.IgnoreCase);
                    string[] subKeys = key.GetSubKeyNames();
                    foreach (string subKey in subKeys)
                    {
                        if (string.IsNullOrEmpty(subKey)) continue;
                        if (!trimmedRegex.IsMatch(subKey)) continue;

                        RegistryKey newKey = key.OpenSubKey(subKey);
                        if (newKey == null) continue;
                        HandleSubHive(newKey, regExParts, index+1);
                        // Only a key that matched the last part can be kept by a state.
                        if (index + 1 < regExParts.Length) newKey.Close();
                            
                    }
                }
                else
                {
                    RegistryKey newKey = this.GetHardCopiedKey(key, regEx);
                    if (newKey == null) return;
                    HandleSubHive(newKey, regExParts, index+1);
                    if (index + 1 < regExParts.Length) newKey.Close();
                }
                       
            }
            catch (Exception cchex)
            {
                // A failure at this level is logged with the key and stack trace and ends only
                // this branch; sibling branches at parent levels carry on because each recursive
                // call has its own catch.
                ActionPerformer.ErrorHandler
                    .LogErrorMessage(Strings.S11+key + Strings.S12 + cchex+Strings.S13+ cchex.StackTrace);
            }
        }

        /// <summary>
        /// Opens the named subkey, falling back to a case-insensitive search of the subkey names.
        /// </summary>
        /// <param name="parentKey">Key we are exploring.
        /// </param>
        /// <param name="keyName">Name of subkey
        /// </param>
        /// <returns>Returns the object we are looking for.
        /// </returns>
        private RegistryKey GetHardCopiedKey(RegistryKey parentKey, string keyName)
        {
            // OpenSubKey without a writable flag opens read-only; when the exact name is not
            // found, the first subkey whose name equals keyName ignoring case under the current
            // culture is opened instead, else null.
            RegistryKey retKey = parentKey.OpenSubKey(keyName);
            if (retKey != null) return retKey;
           
            foreach (string subKeys in parentKey.GetSubKeyNames())
            {
                if (subKeys.Equals(keyName, StringComparison.CurrentCultureIgnoreCase))
                {
                    return parentKey.OpenSubKey(subKeys);
                }
            }
            return null;
        }


        private void HandleLeafHive(RegistryKey key)
        {
            if (key == null) return;

            // Value patterns yield one state per matching value; key patterns yield a single state
            // with no value and no name.
            if (GetPattern.IsRegistryValue)
            {
                string regexRepresentation = GetPattern.RegistryValueName.Replace(RegHives.RegExBackSlash,RegHives.RegExEscapedBackslash);
                if (regexRepresentation.Contains(RegHives.RegExEscapedBackslash))
                {
                    // Unlike subkey matching, this regex has no IgnoreCase option, and
                    // RegHives.Any is also swapped for PrefixForWildcards.
                    Regex subregex = new Regex(RegHives.TrimStart + regexRepresentation.Replace(RegHives.RegExEscapedBackslash,RegHives.RegExEscapedEscapedBackSlash)
                        .Replace(RegHives.RegExEscapedBackslash,RegHives.HardRegExRepresentation).Replace(RegHives.Any,RegHives.PrefixForWildcards)

                        + RegHives.TrimEnd
                        
                        
                       );
                    try
                    {
                        string [] valueNames=key.GetValueNames();
                        foreach (string valueName in valueNames)
                        {
                            // Empty names, such as a key's default value, and values that read
                            // back as null are skipped.
                            if (string.IsNullOrEmpty(valueName)) continue;
                            if (!subregex.IsMatch(valueName)) continue;

                            object value = key.GetValue(valueName);
                            if (value == null) continue;
                            
                            AddResult(key, value, valueName);
                        }
                    }
                    catch(Exception)
                    {
                        // One failing read abandons the remaining values of this key only.
                        ActionPerformer.ErrorHandler.LogErrorMessage(Strings.S14+key+Strings.S15);
                    }
                }
                else
                {
                    // Without the marker the name is looked up exactly; a missing value gives null
                    // and no state.
                    object value = key.GetValue(regexRepresentation);
                    if (value == null) return;
                    
                    AddResult(key, value, regexRepresentation);
                }
            }
            else
            {
                AddResult(key, null,null);
            }
        }
        private void AddResult(RegistryKey key,object value,string name)
        {
            // Both filters compare upper-cased text, so KeyWord matches keyword; an empty keyword
            // is contained in every string and drops every result.
            bool keyToBeIgnored = this.m_oIgnorableKeywords.Any(delegate(string ignoreMe)
            {
                return key.ToString().ToUpper().Contains(ignoreMe.ToUpper());
            });
            if (keyToBeIgnored) { return; }

            if (name != null)
            {
                bool nameToBeIgnored = this.m_oIgnorableKeywords.Any(delegate(string ignoreMe)
                 {
                     return name.ToUpper().Contains(ignoreMe.ToUpper());
                 });
                if (nameToBeIgnored) { return; }
            }

          

            // The open key is handed to the state, which is why HandleSubHive leaves last-level
            // keys open.
            RegistryKeyState oRegState = new RegistryKeyState(key, GetPattern, value, name);
         
            AddState(oRegState,true);
            
            
            
        }
    }
}
