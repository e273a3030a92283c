/*
 * Reactor entry: key and variableType pick the state, and only the expected field for that type is
 * compared.
 */
using BririRel.Serialization.Schema;
using UnityEngine;
using UnityEngine.Events;

namespace BririRel.SwitcherSystem
{
    [System.Serializable]
    public struct ReactorData
    {
        [SerializeField] public UnityEvent activationEvent;
        [SerializeField] public string key;
        public VariableTypes variableType;
        public bool flagValue;
        public int counterValue;
        public string value;
    }
}
