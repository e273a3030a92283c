/*
 * Sets one state variable per Interactable found under this object, scoped under "ia/{id}/", but
 * only for those whose own scoped condition variable matches. Execute collects the chosen values
 * into one Definitions object and applies them in a single ExecuteDefines call. Because of this,
 * all conditions are checked before any value is written.
 */
using BririRel.Serialization.Schema;
using BririRel.State;
using System;
using UnityEngine;

namespace BririRel.Interactable
{
    public class ValueApplicator : MonoBehaviour
    {
        [SerializeField] private SwitcherSystem.StateData valueToSet;
        [SerializeField] private SwitcherSystem.StateData condition;

        public void Execute()
        {
            var definitions = new Definitions();
            // Includes Interactable components on this GameObject and its active children. If none
            // match, an empty Definitions is still executed.
            var interactables = GetComponentsInChildren<Interactable>();
            foreach (var interactable in interactables)
            {
                if (CheckCondition(interactable.ID))
                {
                    AddValueToDefine(definitions, interactable.ID);
                }
            }
            GameState.Instance.ExecuteDefines(definitions);
        }

        /// <summary>
        /// Compares using the variable type chosen in condition; an unset type logs a warning and
        /// counts as not matching.
        /// </summary>
        private bool CheckCondition(string interactableId)
        {
            var key = $"ia/{interactableId}/{condition.key}";
            switch (condition.variableType)
            {
                case VariableTypes.Flag:
                    return GameState.Instance.GetFlagValue(key) == condition.flagValue;

                case VariableTypes.Counter:
                    return GameState.Instance.GetCounterValue(key) == condition.counterValue;

                case VariableTypes.Value:
                    return string.Equals(GameState.Instance.GetStringValue(key), condition.value);

                default:
                    Debug.LogWarning($"ValueApplicator couldn't check condition '{key}' because no VariableType was given.");
                    return false;
            }
        }

        private void AddValueToDefine(Definitions define, string interactableId)
        {
            var key = $"ia/{interactableId}/{valueToSet.key}";
            switch (valueToSet.variableType)
            {
                case VariableTypes.Flag:
                    define.flagDefinition[key] = valueToSet.flagValue;
                    break;

                case VariableTypes.Counter:
                    // Counter definitions are functions of the old value; this one ignores that
                    // value and sets the fixed counterValue.
                    define.counterDefinition[key] = _ => valueToSet.counterValue;
                    break;

                case VariableTypes.Value:
                    define.valueDefinition[key] = valueToSet.value;
                    break;

                default:
                    Debug.LogWarning($"ValueApplicator couldn't apply value for '{key}' because no VariableType was given.");
                    break;
            }
        }
    }
}
