/*
 * Key, variable kind and expected flag, counter or string value, with no action attached.
 */
using BririRel.Serialization.Schema;
using UnityEngine;

namespace BririRel.SwitcherSystem
{
    [System.Serializable]
    public struct StateData
    {
        [SerializeField] public string key;
        public VariableTypes variableType;
        public bool flagValue;
        public int counterValue;
        public string value;
    }
}
