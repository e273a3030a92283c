/*
 * Switcher entry: the prefab to spawn when the state under key equals the field matching
 * variableType.
 */
using BririRel.Serialization.Schema;
using UnityEngine;

namespace BririRel.SwitcherSystem
{
    [System.Serializable]
    public struct SwitcherData
    {
        [SerializeField] public GameObject toInstantiate;
        [SerializeField] public string key;
        public VariableTypes variableType;
        public bool flagValue;
        public int counterValue;
        public string value;
    }
}
