/*
 * Listens to the static interactable event for the demo-end identifier, then saves game state and
 * switches to the store promo scene.
 */
using UnityEngine;
using BririRel.SceneChange;
using BririRel.Audio;
using BririRel.Interactable;
using BririRel.State;

namespace BririRel.Menu
{
    public class DemoEndEventListener : MonoBehaviour
    {
        private const string EventName = "demo_end";

        private void Awake()
        {
            InteractableEventManager.InteractableEvent += OnInteractableEvent;
        }

        private void OnInteractableEvent(string eventCaseIdentifier)
        {
            if (!eventCaseIdentifier.Equals(EventName))
                return;

            GameState.Instance.Save();
            Singleton<SceneChangeManager>.Instance.ToStorePromoPage();
        }

        /// <summary>
        /// Unsubscribes because the static event would otherwise keep calling into this destroyed
        /// listener.
        /// </summary>
        private void OnDestroy()
        {
            InteractableEventManager.InteractableEvent -= OnInteractableEvent;
        }
    }
}
