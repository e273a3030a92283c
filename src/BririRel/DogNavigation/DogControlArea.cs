/*
 * Turns the Motivate and Intimidate actions into dog moves in the parent DogControlGame, each
 * action using its own serialized direction. While the player is inside the trigger, input
 * switches to dog navigation. Leaving restores the default input state and resets the on-screen
 * control texts.
 */
using BririRel.Interactable;
using BririRel.SkillSystem;
using BririRel.State;
using UnityEngine;

namespace BririRel.DogNavigation {
    public class DogControlArea : Interactable.Interactable {
        private DogControlGame game;
        [SerializeField] private Direction motivateDirection;
        [SerializeField] private Direction intimidateDirection;

        public void Start() {
            // The DogControlGame is looked up on the parent object, not on this one.
            game = transform.parent.GetComponent<DogControlGame>();

        }
        /// <summary>
        /// Returns true for every action, including action types other than Motivate and
        /// Intimidate, which move nothing.
        /// </summary>
        public override bool Interact(ActionType action, bool fallback) {
            
            if (action == ActionType.Motivate) {
                game.MoveDog(motivateDirection);
            } else if (action == ActionType.Intimidate) {
                game.MoveDog(intimidateDirection);
            }

            return true;
        }

        protected override void OnTriggerEnter(Collider other) {
            base.OnTriggerEnter(other);
            if (this.playerInTrigger != null)
            {
                InputStateManagerPlayerContext.Instance.PlayerState = PlayerInputState.DogNavigation;
            }
        }
        protected override void OnTriggerExit(Collider other) {
            base.OnTriggerExit(other);
            if (this.playerInTrigger == null)
            {
                InputStateManagerPlayerContext.Instance.PlayerState = PlayerInputState.Default;
                InputStateManagerPlayerContext.Instance.OnScreenControls.SetAllDefaultControlTexts();
            }
        }
    }
}
