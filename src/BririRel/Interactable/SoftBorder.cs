/*
 * Pushes the player back from a border. When a Player enters the trigger, its movement is stopped
 * first, then the interaction for this border's ID is handled, then the player is set to walk back
 * distanceToWalkBack (default 4) along walkBackDirection on the XZ plane.
 */
using UnityEngine;
using BririRel.MainCharacter;

namespace BririRel.Interactable
{
    [RequireComponent(typeof(UnityEngine.Collider))]
    public class SoftBorder : MonoBehaviour
    {
        private BoxCollider boxCollider;

        public string ID;
        public int distanceToWalkBack = 4;
        public Direction walkBackDirection;

        void Awake()
        {
            boxCollider = GetComponent<BoxCollider>();
        }

        void OnTriggerEnter(UnityEngine.Collider other)
        {
            // A disabled border lets the player through.
            if (!enabled) return;
            var player = other.GetComponent<Player>();

            if (player == null)
            {
                return;
            }

            player.StopMovement();
            InteractionManager.Instance.HandleInteraction(ID, SkillSystem.ActionType.Interact, true, true);
            player.PrepareToWalkBack(walkBackDirection.AsVector3XZPlane(), distanceToWalkBack);
            Debug.Log("Walked into soft border.");
        }

        void OnDrawGizmos()
        {
        }
    }
}
