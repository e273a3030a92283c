/*
 * Static hub: Invoke passes an identifier to every subscriber of InteractableEvent, and does
 * nothing when there are none.
 */
using BririRel.State;
using UnityEngine;

namespace BririRel.Interactable
{
    public static class InteractableEventManager
    {
        public static event InteractableEventHandler InteractableEvent;

        public static void Invoke(string eventCaseIdentifier)
        {
            InteractableEvent?.Invoke(eventCaseIdentifier);
        }
    }
}
