/*
 * Holds named game variables, with counters, flags and string values in separate dictionaries. The
 * constructor starts each dictionary empty, so a fresh state has no variables.
 */
using System.Collections.Generic;
using BririRel.DialogSystem;
using UnityEngine.Scripting;

namespace BririRel.Serialization
{
    public class VariableState
    {
        public Dictionary<string, int> counterVariables;
        public Dictionary<string, bool> flagVariables;
        public Dictionary<string, string> valueVariables;

        public VariableState()
        {
            counterVariables = new Dictionary<string, int>();
            flagVariables = new Dictionary<string, bool>();
            valueVariables = new Dictionary<string, string>();
        }
    }
}
