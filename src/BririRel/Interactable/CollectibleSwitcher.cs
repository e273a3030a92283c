/*
 * Ties a collectible's ID to its switcher and reactor. The ID of the first Interactable on this
 * object or its children becomes the state key in the first data entry of both the Switcher and
 * the Reactor, refreshed in the editor and on Awake. TriggerCollected then broadcasts that ID
 * through a static event.
 */
using System;
using UnityEngine;

namespace BririRel.Interactable
{
    public class CollectibleSwitcher : MonoBehaviour
    {
        public const string PLACEHOLDER_COLLECTIBLE_ID = "<collectibleId>";
        public string collectibleID;
        Interactable collectible;

        void RefreshValues()
        {
            collectible = GetComponentInChildren<Interactable>();
            collectibleID = collectible != null ? collectible.ID : PLACEHOLDER_COLLECTIBLE_ID;

            // Both components need a non-empty dataList. An ID of "coin" gives the key
            // "col/coin/collected".
            GetComponent<SwitcherSystem.Switcher>().dataList[0].key = "col/" + collectibleID + "/collected";
            GetComponent<SwitcherSystem.Reactor>().dataList[0].key = "col/" + collectibleID + "/collected";
        }

        void OnValidate()
        {
            RefreshValues();
        }

        void Awake()
        {
            OnValidate();
        }

        public void TriggerCollected()
        {
            Debug.Log(collectibleID + " collected!");
            Debug.Log("OnCollected: " + (OnCollected == null));

            OnCollected?.Invoke(collectibleID);
        }

        /// <summary>
        /// Static, so one subscription hears collections from every switcher.
        /// </summary>
        public static event Action<string> OnCollected;
    }
}
