/*
 * Runs an inspector-configured event when the static InteractableEventManager.InteractableEvent
 * broadcasts an identifier equal to this listener's own. It subscribes in Awake and unsubscribes
 * in OnDestroy, so it also reacts while disabled.
 */
using UnityEngine;

namespace BririRel.Interactable
{
    public class InteractableEventListener : MonoBehaviour
    {
        [SerializeField] string eventCaseIdentifier;
        [SerializeField] InteractableEvent onInteractableEvent;
        
        void Awake()
        {
            InteractableEventManager.InteractableEvent += OnInteractableEvent;
        }
        
        void OnInteractableEvent(string eventCaseIdentifier)
        {
            // Checks the broadcast identifier, not the field, which the parameter shadows. An
            // empty identifier only logs a warning.
            if (eventCaseIdentifier.IsNullOrEmpty())
            {
                Debug.LogWarning("Missing eventCaseIdentifier");
                return;
            }
            
            if (this.eventCaseIdentifier.Equals(eventCaseIdentifier))
            {
                onInteractableEvent.Invoke();
            }
        }
        
        void OnDestroy()
        {
            InteractableEventManager.InteractableEvent -= OnInteractableEvent;
        }
    }
}
