using UnityEngine;
using UnityEngine.Events;

namespace BririRel
{
    /// <summary>
    /// Event for what you want to do when you enter the box
    /// </summary>
    [System.Serializable]
    public class TriggerEnterEvent : UnityEvent<Collider> { }

    /// <summary>
    /// Event for what you want to do when you leave the box
    /// </summary>
    [System.Serializable]
    public class TriggerExitEvent : UnityEvent<Collider> { }

    /// <summary>
    /// Inherits from mono behaviour and enables to call event when user-defined tag enters or exits collider
    /// </summary>
    public class TriggerBox : MonoBehaviour
    {
        [SerializeField] protected string actOnTag = "Player";

        [SerializeField] protected TriggerEnterEvent onTriggerEnterEvents;
        [SerializeField] protected TriggerExitEvent onTriggerExitEvents;

        /// <summary>
        /// serves as a fail safe, if the actor is destroyed without exiting
        /// </summary>
        private Collider containedActor;

        private void OnValidate()
        {
            // Runs in the editor only. Without a collider marked as trigger, the trigger callbacks
            // below are never called.
            if (GetComponents<Collider>()
                .None((Collider c) => c.isTrigger))
            {
                Debug.LogWarning("No Collider on Triggerbox that is marked as trigger!");
            }
        }

        //Used to build instances of enter exit events
        private void Awake()
        {
            // The event fields stay null when the component is added from code instead of being
            // deserialized, so Invoke would throw.
            if(onTriggerEnterEvents is null)
            {
                onTriggerEnterEvents = new TriggerEnterEvent();
            }
            if(onTriggerExitEvents is null)
            {
                onTriggerExitEvents = new TriggerExitEvent();
            }
        }

        /// <summary>
        /// Checks if the object that enters contains the user defined tag and invokes onTriggerEnterEvents
        /// </summary>
        /// <param name="other">Collider of the object that entered the trigger panel</param>
        private void OnTriggerEnter(Collider other)
        {
            if (other.gameObject.CompareTag(actOnTag))
            {
                onTriggerEnterEvents.Invoke(other);
                // Only one actor is tracked. A second tagged collider replaces the first, and the
                // first exit clears it.
                containedActor = other;
            }
        }

        /// <summary>
        /// Checks if the object that leaves contains the user defined tag and invokes onTriggerExitEvents
        /// </summary>
        /// <param name="other">collider of the object that left the panel</param>
        private void OnTriggerExit(Collider other)
        {
            if (other.gameObject.CompareTag(actOnTag))
            {
                onTriggerExitEvents.Invoke(other);
                containedActor = null;
            }
        }

        private void OnDestroy()
        {
            //to ensure actor to be removed fully, in case the triggerbox is destroyed (which knocks out OnTriggerExit)
            if (containedActor != null)
            {
                onTriggerExitEvents.Invoke(containedActor);
                containedActor = null;
            }
        }
    }
}
