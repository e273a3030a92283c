/*
 * Keeps one spawned child in sync with game state; each entry pairs a flag, counter or string key
 * and expected value with a prefab. Awake spawns the prefab of an entry that already matches and
 * subscribes to GameState's static change events, so later matching changes replace the child
 * again. SwitchObject swaps child 0 and keeps its local position. It then calls Deactivate on the
 * IReactional parts of a load-time spawn, and Activate on those of a spawn triggered by a change.
 * DoorSwitcher overrides SwitchObject.
 */
using System.Collections.Generic;
using BririRel.Serialization.Schema;
using BririRel.State;
using UnityEngine;

namespace BririRel.SwitcherSystem
{
    public class Switcher : MonoBehaviour
    {
        #region public fields
        public SwitcherData[] dataList;
        #endregion
        #region private fields
        private List<SwitcherData> flagList = new List<SwitcherData>();
        private List<SwitcherData> counterList = new List<SwitcherData>();
        private List<SwitcherData> valueList = new List<SwitcherData>();
        #endregion
        #region monobehaviour methods

        private void Awake()
        {
            CheckStartState();
            SubscribeToEvents();
        }

        #endregion

        #region private methods

        /// <summary>
        /// Sorts entries into per-kind lists in reverse and spawns at most one prefab. Scanning
        /// from the last entry, the first whose state already matches wins across all kinds: with
        /// [A, B] both true, B spawns. If nothing matches, the existing child stays.
        /// GameState.Instance must exist during Awake.
        /// </summary>
        private void CheckStartState()
        {
            var noEntryFound = true;
            for (var index = dataList.Length - 1; index >= 0; index--)
            {
                var switcherData = dataList[index];
                if (switcherData.variableType == VariableTypes.Flag)
                {
                    flagList.Add(switcherData);
                    if (noEntryFound && GameState.Instance.GetFlagValue(switcherData.key) == switcherData.flagValue)
                    {
                        noEntryFound = false;
                        SwitchObject(switcherData.toInstantiate, false);
                    }
                }
                else if (switcherData.variableType == VariableTypes.Counter)
                {
                    counterList.Add(switcherData);
                    if (noEntryFound && GameState.Instance.GetCounterValue(switcherData.key) == switcherData.counterValue)
                    {
                        noEntryFound = false;
                        SwitchObject(switcherData.toInstantiate, false);
                    }
                }
                else if (switcherData.variableType == VariableTypes.Value)
                {
                    valueList.Add(switcherData);
                    // The static string.Equals is used, so a null stored value matches a null
                    // expected value instead of throwing.
                    if (noEntryFound && string.Equals(GameState.Instance.GetStringValue(switcherData.key), switcherData.value))
                    {
                        noEntryFound = false;
                        SwitchObject(switcherData.toInstantiate, false);
                    }
                }
            }
        }

        /// <summary>
        /// These are static events, so OnDestroy must remove the handlers or destroyed switchers
        /// would still be called.
        /// </summary>
        private void SubscribeToEvents()
        {
            if (flagList != null)
            {
                GameState.flagChanges += CheckForFlag;
            }

            if (counterList != null)
            {
                GameState.counterChanges += CheckForCounter;
            }

            if (valueList != null)
            {
                GameState.valueChanges += CheckForValue;
            }
        }
        private void UnSubscribeFromEvents()
        {
            if (flagList != null)
            {
                GameState.flagChanges -= CheckForFlag;
            }

            if (counterList != null)
            {
                GameState.counterChanges -= CheckForCounter;
            }

            if (valueList != null)
            {
                GameState.valueChanges -= CheckForValue;
            }
        }
        /// <summary>
        /// The lists are reversed and walked from the end, so on a change the earliest matching
        /// entry in dataList wins, the opposite of the load-time order. There is one swap per
        /// change.
        /// </summary>
        private void CheckForFlag(object _, EAStateChange<bool> valueChange)
        {
            for (var index = flagList.Count - 1; index >= 0; index--)
            {
                if (!valueChange.Check(flagList[index].key, flagList[index].flagValue)) continue;
                SwitchObject(flagList[index].toInstantiate, true);
                return;
            }
        }
        private void CheckForCounter(object _, EAStateChange<int> valueChange)
        {
            for (var index = counterList.Count - 1; index >= 0; index--)
            {
                if (!valueChange.Check(counterList[index].key, counterList[index].counterValue)) continue;
                SwitchObject(counterList[index].toInstantiate, true);
                return;
            }
        }

        private void CheckForValue(object _, EAStateChange<string> valueChange)
        {
            for (var index = valueList.Count - 1; index >= 0; index--)
            {
                if (!valueChange.Check(valueList[index].key, valueList[index].value)) continue;
                SwitchObject(valueList[index].toInstantiate, true);
                return;
            }
        }
        protected virtual void SwitchObject(GameObject toInstantiate, bool asReaction)
        {
            Vector3 childPos;

            // With no child, the new object spawns at the switcher's origin; otherwise it takes
            // the old child's local position. Only child 0 is replaced.
            if (transform.childCount <= 0)
            {
                childPos = Vector3.zero;
            }
            else
            {
                var oldChild = transform.GetChild(0);
                childPos = oldChild.localPosition;
                // Destroy is deferred to the end of the frame, so the old child is detached first:
                // a second swap in the same frame then replaces the new child, not the old one.
                oldChild.SetParent(null);
                Destroy(oldChild.gameObject);
            }
            
            // A null prefab leaves the slot empty, which lets an entry clear the current object.
            if (toInstantiate == null)
            {
                return;
            }
            GameObject spawnedObject = Instantiate(toInstantiate, transform);
            spawnedObject.transform.localPosition = childPos;            
            if (asReaction)
            {
                // GetComponentsInChildren skips inactive objects by default, so IReactional parts
                // on inactive children get neither call.
                spawnedObject.GetComponentsInChildren<IReactional>().ForEach((reaction, _) => reaction.Activate());
            }
            else
            {
                spawnedObject.GetComponentsInChildren<IReactional>().ForEach((reaction, _) => reaction.Deactivate());
            }
        }
        #endregion
        #region monobehaviour methods

        private void OnDestroy()
        {
            UnSubscribeFromEvents();
        }
        #endregion 
    }
}
