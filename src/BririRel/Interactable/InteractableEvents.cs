using BririRel.State;
using UnityEngine;

namespace BririRel.Interactable
{
    /// <summary>
    /// Handles Events fired by the 'events'-property in an 'IEntry' instance definition
    /// </summary>
    /// <param name="eventCaseIdentifier">
    /// is the identifier passed when invoking the event
    /// </param>
    public delegate void InteractableEventHandler(string eventCaseIdentifier);

    public static class InteractableEventManager
    {
        /// <summary>
        /// Subscribers receive the raw identifiers from an entry's events list, in list order.
        /// </summary>
        public static event InteractableEventHandler InteractableEvent;

        public static void Invoke(string eventCaseIdentifier)
        {
            InteractableEvent?.Invoke(eventCaseIdentifier);
        }
    }
}
