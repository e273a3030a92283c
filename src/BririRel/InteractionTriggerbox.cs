using BririRel.Interactable;
using BririRel.SkillSystem;
using UnityEngine;

namespace BririRel
{
    /// <summary>
    /// inherits from <see cref="TriggerBox"/> to trigger a call to <see cref="InteractionSystem"/> via <see cref="InteractionManager"/>
    /// </summary>
    [RequireComponent(typeof(Collider))]
    public class InteractionTriggerbox : TriggerBox
    {

        [SerializeField]
        private string interactionIdentifier;

        [SerializeField]
        private ActionType actionType;

        public void Interact()
        {
            // This is the string form of the collection extension; a null or empty identifier
            // skips the call.
            if(!interactionIdentifier.IsNullOrEmpty())
            {
                // Passes the inspector's action type together with the identifier.
                InteractionManager.Instance.HandleInteraction(interactionIdentifier, actionType, true);
            }
        }
    }
}
