/*
 * Fires UnityEvents when game state changes. On Awake it sorts its entries by variable kind and
 * subscribes to GameState's static flag, counter and string change events, then unsubscribes in
 * OnDestroy. Each change is tested against the entries of its kind through the change's Check,
 * using the entry's key and expected value. Only the first matching entry's event is invoked.
 * Unlike Switcher, it does nothing for the state already present at load.
 */
using System.Collections.Generic;
using BririRel.Serialization.Schema;
using BririRel.State;
using UnityEngine;

namespace BririRel.SwitcherSystem
{
    public class Reactor : MonoBehaviour
    {
        #region public fields
        /// <summary>
        /// Entries typed Unknown are never sorted into a list, so they never fire.
        /// </summary>
        public ReactorData[] dataList;
        #endregion
        #region private fields
        private List<ReactorData> flagList = new List<ReactorData>();
        private List<ReactorData> counterList = new List<ReactorData>();
        private List<ReactorData> valueList = new List<ReactorData>();
        #endregion
        #region monobehaviour methods

        private void Awake()
        {
            DivideDataListByType();
            SubscribeToEvents();
        }

        #endregion

        #region private methods

        private void DivideDataListByType()
        {
            // Walks backwards, so each list holds its entries in reverse. The handlers also walk
            // backwards, which restores dataList order: [A, B] is stored as [B, A], and A is
            // checked first.
            for (var index = dataList.Length - 1; index >= 0; index--)
            {
                switch (dataList[index].variableType)
                {
                    case VariableTypes.Flag:
                        flagList.Add(dataList[index]);
                        break;
                    case VariableTypes.Counter:
                        counterList.Add(dataList[index]);
                        break;
                    case VariableTypes.Value:
                        valueList.Add(dataList[index]);
                        break;
                }
            }
        }

        private void ExecuteFlagReactions(object _, EAStateChange<bool> flagChanges)
        {
            for (var index = flagList.Count - 1; index >= 0; index--)
            {
                // Stops after the first match, so when two entries match one change, only the one
                // earlier in dataList fires.
                if (!flagChanges.Check(flagList[index].key, flagList[index].flagValue)) continue;
                flagList[index].activationEvent.Invoke();
                return;
            }
        }

        private void ExecuteCounterReactions(object _, EAStateChange<int> counterChanges)
        {
            for (var index = counterList.Count - 1; index >= 0; index--)
            {
                if (!counterChanges.Check(counterList[index].key, counterList[index].counterValue)) continue;
                counterList[index].activationEvent.Invoke();
                return;
            }
        }
        private void ExecuteValueReactions(object _, EAStateChange<string> valueChanges)
        {
            for (var index = valueList.Count - 1; index >= 0; index--)
            {
                if (!valueChanges.Check(valueList[index].key, valueList[index].value)) continue;
                valueList[index].activationEvent.Invoke();
                return;
            }
        }

        /// <summary>
        /// GameState's events are static and outlive this component, which is why OnDestroy removes
        /// these handlers.
        /// </summary>
        private void SubscribeToEvents()
        {
            if (flagList != null)
            {
                GameState.flagChanges += ExecuteFlagReactions;
            }

            if (counterList != null)
            {
                GameState.counterChanges += ExecuteCounterReactions;
            }

            if (valueList != null)
            {
                GameState.valueChanges += ExecuteValueReactions;
            }
        }
        private void UnsubscribeFromEvents()
        {
            if (flagList != null)
            {
                GameState.flagChanges -= ExecuteFlagReactions;
            }

            if (counterList != null)
            {
                GameState.counterChanges -= ExecuteCounterReactions;
            }

            if (valueList != null)
            {
                GameState.valueChanges -= ExecuteValueReactions;
            }
        }
        #endregion
        #region monobehaviour methods

        private void OnDestroy()
        {
            UnsubscribeFromEvents();
        }
        #endregion
    }
}
