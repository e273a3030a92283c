/*
 * Debug component that reads and writes one game-state variable named by the identifier string.
 * The first character of identifier selects the kind: '#' is a flag, '+' is a counter and '@' is a
 * string value. The rest of the string is the variable name. Reads go straight to the
 * GameState.Instance getters. Writes are wrapped in a one-entry Definitions and passed to
 * ExecuteDefines, and the variable is then read back and logged.
 */
using System.Reflection;
using BririRel.Serialization.Schema;
using BririRel.State;
using UnityEngine;

namespace BririRel.Debugging
{
    public class ValueDebugger : MonoBehaviour
    {
        public string identifier;
        [Button(nameof(GetValueLog), nameof(GetValue), false, BindingFlags.Instance | BindingFlags.Public)]
        public string getValueButton;
        [Button(nameof(SetValue), true)]
        public string setValueButton;

        /// <summary>
        /// Substring would throw on an empty string, so GetValue and SetValue both check identifier
        /// with IsNullOrEmpty before either property is read.
        /// </summary>
        string IdentifierType { get => identifier?.Substring(0, 1); }
        string Identifier { get => identifier?.Substring(1); }

        public void GetValueLog() => GetValue(true);

        /// <summary>
        /// The value comes back as text. Flags and counters are converted with ToString, and string
        /// values are returned as stored. An empty identifier or an unknown type character returns
        /// string.Empty.
        /// </summary>
        public string GetValue(bool log = false)
        {
            if (identifier.IsNullOrEmpty()) return string.Empty;
            string value;
            switch (IdentifierType)
            {
                case "#":
                    value = GameState.Instance.GetFlagValue(Identifier).ToString();
                    break;
                case "+":
                    value = GameState.Instance.GetCounterValue(Identifier).ToString();
                    break;
                case "@":
                    value = GameState.Instance.GetStringValue(Identifier);
                    break;
                default:
                    Debug.LogWarning("No variable type in identifier");
                    return string.Empty;
            }
            if (log) Debug.Log($"{identifier}: {value}");
            return value;
        }

        public void SetValue(string value)
        {
            // An empty value is ignored, so this method cannot set a string variable to empty.
            if (identifier.IsNullOrEmpty() || value.IsNullOrEmpty()) return;
            switch (IdentifierType)
            {
                case "#":
                    if (bool.TryParse(value, out bool bValue))
                        GameState.Instance.ExecuteDefines(new Definitions()
                            { flagDefinition = new() { { Identifier, bValue } } });
                    else { ParseError(); return; }
                    break;
                case "+":
                    if (int.TryParse(value, out int iValue))
                        GameState.Instance.ExecuteDefines(new Definitions()
                            { counterDefinition = new() { { Identifier, i => iValue } } });
                    else { ParseError(); return; }
                    break;
                case "@":
                    GameState.Instance.ExecuteDefines(new Definitions()
                        { valueDefinition = new() { { Identifier, value } } });
                    break;
                default:
                    Debug.LogWarning("No variable type in identifier");
                    return;
            }
            // The logged value is read back from GameState, so it shows what was actually stored
            // after ExecuteDefines.
            CheckValue(GetValue());

            void ParseError() => Debug.Log($"Can't parse value {value}");
        }

        void CheckValue(string val) => Debug.Log($"Variable {identifier} set to {val}");
    }
}
