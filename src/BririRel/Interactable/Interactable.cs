/*
 * Makes an object something the player can interact with through its trigger collider. When a
 * Player enters the trigger, the component registers itself with that player under its ID, and it
 * unregisters on exit, disable or destroy. CompareTo orders candidates by priority. Interact hands
 * the ID and action to the InteractionManager, and UseItem first stores the item in game state so
 * the handler can read it.
 */
using UnityEngine;
using BririRel.SkillSystem;
using BririRel.State;
using System;
using BririRel.MainCharacter;

namespace BririRel.Interactable
{
    [RequireComponent(typeof(UnityEngine.Collider))]
    public class Interactable : MonoBehaviour, IComparable<Interactable>
    {
        public string ID;
        [Tooltip("Higher number means higher priority")]
        [SerializeField] int priority = default;
        [SerializeField] Shader.SpriteOutline highlight = default;

        protected Player playerInTrigger = default;

        void Start()
        {
            HideHighlight();
        }

        /// <summary>
        /// Triggers the interaction event.
        /// </summary>
        /// <param name="action">The player action done to trigger that interaction.</param>
        /// <param name="fallback">Fallback flag passed on to the interaction handling.</param>
        /// <returns>Indication whether the interaction was successful.</returns>
        public virtual bool Interact(ActionType action, bool fallback)
        {
            return InteractionManager.Instance.HandleInteraction(ID, action, fallback, true);
        }

        /// <summary>
        /// The item identifier goes into the temporary key tmp/using_item before the Item
        /// interaction runs, so the handler can see which item was used.
        /// </summary>
        public bool UseItem(string itemIdentifier)
        {
            GameState.Instance.SetStringValue("tmp/using_item", itemIdentifier);

            return Interact(ActionType.Item, false);
        }

        public void ShowHighlight()
        {
            if (highlight == null) return;
            highlight.ShowOutline = true;
        }

        public void HideHighlight()
        {
            if (highlight == null) return;
            highlight.ShowOutline = false;
        }

        protected virtual void OnTriggerEnter(UnityEngine.Collider other)
        {
            // A disabled component neither registers nor unregisters on trigger events.
            if (!enabled) return;

            var player = other.GetComponent<Player>();

            if (player == null)
            {
                return;
            }

            playerInTrigger = player;

            playerInTrigger.AddInfluencedInteractable(ID, this);
        }

        protected virtual void OnTriggerExit(UnityEngine.Collider other)
        {
            if (!enabled) return;

            // Any Player leaving clears the stored player, not only the one that entered.
            if (other.GetComponent<Player>() == null)
            {
                return;
            }

            if (playerInTrigger != null)
            {
                playerInTrigger.RemoveInfluencedInteractable(ID);
            }

            playerInTrigger = null;

            HideHighlight();
        }

        void OnDestroy()
        {
            if (playerInTrigger != null)
            {
                playerInTrigger.RemoveInfluencedInteractable(ID);
            }

            // Destroys the referenced outline as well, so it does not outlive the interactable.
            Destroy(highlight);
        }

        void OnDisable()
        {
            if (playerInTrigger != null)
            {
                HideHighlight();
                playerInTrigger.RemoveInfluencedInteractable(ID);
            }
        }

        public int CompareTo(Interactable other)
        {
            // Ascending by priority: priorities 2 and 5 compare as -1, so a sorted list ends with
            // the highest priority.
            return priority.CompareTo(other.priority);
        }
    }
}
