using BririRel.Audio;
using BririRel.Interactable;
using BririRel.Serialization.Schema;
using BririRel.SkillSystem;
using BririRel.State;

using BririRel;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using Action = System.Action;

namespace BririRel.MainCharacter
{
    /// <summary>
    /// Moves the main character with a CharacterController, tracks nearby interactables and
    /// collectibles by priority, and routes actions, skills and items to the highest-priority one.
    /// </summary>
    [RequireComponent(typeof(CharacterController), typeof(Animator))]
    /// <summary>
    /// Main-Character that can be controlled and changes relevant parts of the game state.
    /// </summary>
    public class Player : MonoBehaviour
    {
        public float speed = 4f;

        // Sorted Ascending by interactable-priority.
        // Exclamation marks are referring to the highest interaction (enough to add detection and removal at the last index) 
        private readonly List<(string, Interactable.Interactable)> influencedInteractables = new();

        // Sorted Ascending by bag priority.
        private readonly List<(string, Interactable.Interactable)> influencedCollectibles = new();


        /// <summary>
        /// Shown when interactions are possible or in dog navigation context.
        /// </summary>
        public SpriteRenderer exclamationMark;

        private CharacterController controller;
        private Animator anim;
        /// <summary>
        /// Cached once in Start so skill triggers can be checked without querying the animator
        /// every time.
        /// </summary>
        private HashSet<string> animatorParameters;
        private Coroutine walkBackCoroutine;
        /// <summary>
        /// Non-null while a skill animation is being redirected; cleared by
        /// ResolveAnimationRedirect when moving, using another skill, or leaving the redirecting
        /// interactable.
        /// </summary>
        private AnimationRedirector activeAnimationRedirector;

        public Vector3 DirectionVector { get; private set; }

        private float verticalSpeed;
        /// <summary>
        /// Downward acceleration in units per second squared, applied each fixed step to
        /// verticalSpeed.
        /// </summary>
        private const float Gravity = 24.5f;

        private float distanceToWalk;
        private Vector3 walkBackDirection;


        void Start()
        {
            controller = GetComponent<CharacterController>();
            anim = GetComponent<Animator>();
            animatorParameters = new HashSet<string>(anim.parameters.Select(param => param.name));
        }
        #region Methods to handle actions invoked directly by interfaces.
        // These are all called by interfaces like the input-manager etc. or Unitys event system for GUI-interactions.
        // The intention of these methods is to have as little actual content in here as possible.
        // Most of the time the content of these methods should just redirect the call to specific components.
        // Some components relevant to these functions are accessible here directly.

        /// <summary>
        /// Positions the player at a desired position.
        /// </summary>
        /// <param name="spawnPosition"></param>
        public void Spawn(Vector3 spawnPosition)
        {
            transform.position = spawnPosition + new Vector3(0, 0, 0);
        }


        /// <summary>
        /// Surface for InputManager for executing interactions depending on the player-position.
        /// </summary>
        /// <param name="actionType">The Action KeyCode</param>
        public bool HandleInteraction(ActionType actionType)
        {
            // Start at the highest concerned interactable with it's start interaction
            for (var i = influencedInteractables.Count - 1; i >= 0; i--)
            {
                var (_, interactableAtDepth) = influencedInteractables[i];
                // Call the start interactions until an interactable returns true.     
                if (i > 0)
                {
                    // Higher entries receive a non-final interaction; the first that handles it
                    // ends the search.
                    if (interactableAtDepth.Interact(actionType, false))
                    {
                        return true;
                    }
                }
                else
                {
                    // Index 0, the lowest priority, gets the final interaction and its result is
                    // returned as is.
                    return interactableAtDepth.Interact(actionType, true);
                }
            }
            // If the action-type is "TAKE" and the player has Interactables in vision.
            return CanInteractWithCollectible() && actionType == ActionType.Take
                // Allow interaction with collectibles as a fallback.
                && influencedCollectibles.Last().Item2.Interact(actionType, false);
        }

        /// <summary>
        /// Surface for the InputManager for executing interactions depending on skill, the player is currently using. 
        /// </summary>
        /// <param name="skill">Skill type</param>
        public void HandleSkillActivation(SkillType skill)
        {
            var skillName = skill.ToString();
            // The sound is looked up by the lowercased skill name, e.g. "skill_" plus the name,
            // and is played even if the animator has no matching trigger.
            var soundName = "skill_" + skillName.ToLower();

            if (CheckAnimationParameterExistence(skillName))
            {
                // A new redirect is only considered when none is active; if one is active, the
                // next skill resolves it instead.
                if (CanInteractWithInteractable() && !activeAnimationRedirector)
                {
                    // If the detected Interactables ask for a different Skill-Animation, change behavior.
                    var animationRedirector = influencedInteractables.Last().Item2.GetComponent<AnimationRedirector>();
                    if (animationRedirector && skillName.Equals(animationRedirector.redirect))
                    {
                        // The redirect target is published to game state so scripts can react;
                        // ResolveAnimationRedirect sets it back to null.
                        GameState.Instance.ExecuteDefines(
                            new Definitions
                            {
                                valueDefinition = new Dictionary<string, string> { ["tmp/player/animation_redirect"] = animationRedirector.target }
                            }
                        );
                        activeAnimationRedirector = animationRedirector;
                        skillName = animationRedirector.target;
                    }
                }
                else if (activeAnimationRedirector)
                {
                    ResolveAnimationRedirect();
                }

                AnnounceSkillAnimation();

                anim.SetTrigger(skillName);
            }

            Singleton<AudioManager>.Instance.Play(soundName);
            // The interaction runs even when no animation was triggered.
            HandleInteraction(skill.AsActionType());
        }

        public void AnnounceSkillAnimation()
        {
            InputStateManagerPlayerContext.Instance.AnnounceSkillAnimationActivation();
        }


        public void AskToGetBackControl()
        {
            InputStateManagerPlayerContext.Instance.EvaluateToGiveControlBackToPlayer();
        }

        public bool HandleItemUsage(ItemEntry item)
        {
            Debug.Log("Used item " + item.ID);

            for (var i = influencedInteractables.Count - 1; i >= 0; i--)
            {
                var (_, interactableAtDepth) = influencedInteractables[i];
                // Call the start interactions until an interactable returns true.     
                if (i > 0)
                {
                    if (interactableAtDepth.UseItem(item.ID))
                    {
                        return true;
                    }
                }
                else
                {
                    return interactableAtDepth.UseItem(item.ID);
                }
            }
            return false;
        }

        #endregion
        /// <summary>
        /// Surface for the InputManager for moving the player.
        /// </summary>
        public float Move(float horizontalInput, float verticalInput)
        {
            var inputVector = new Vector3(horizontalInput, 0, verticalInput);
            // Input is turned into the player's local axes, normalized and scaled to speed, so
            // diagonal input is not faster.
            DirectionVector = transform.TransformDirection(inputVector);
            DirectionVector = DirectionVector.normalized;
            DirectionVector *= speed;

            var lastPosition = transform.position;

            // Resetting on the ground keeps gravity from building up while standing; in the air it
            // grows by 24.5 * fixedDeltaTime per call.
            if (controller.isGrounded)
            {
                verticalSpeed = 0;
            }

            verticalSpeed -= Gravity * Time.fixedDeltaTime;

            var vectorToUse = DirectionVector;
            vectorToUse.y = verticalSpeed;

            // Uses fixedDeltaTime even though callers may run per frame, so the speed is tied to
            // how often this is called.
            controller.Move(vectorToUse * Time.fixedDeltaTime);

            if (activeAnimationRedirector)
            {
                ResolveAnimationRedirect();
            }

            anim.SetBool("IsWalking", true);
            ChangeViewDirection(inputVector);
            // Returns the distance actually moved, including vertical movement and collisions;
            // WalkBackAgain sums it.
            return (transform.position - lastPosition).magnitude;
        }

        /// <summary>
        /// Called when the player took damage. Triggers an animation.
        /// </summary>
        public void TookDamage()
        {
            anim.SetTrigger("TookDamage");
        }

        #region Methods to change Object-State of the player.
        /// <summary>
        /// Adds a given interactable to the influenced list so possible interactions can be executed.
        /// </summary>
        public void AddInfluencedInteractable(string identifier, Interactable.Interactable interactable)
        {
            // Identifiers starting with "col" are collectibles in their own list, only used as the
            // Take fallback.
            if (identifier.StartsWith("col"))
            {
                influencedCollectibles.Add((identifier, interactable));
                // Kept sorted ascending after each add, so Last() is always the highest-priority
                // entry.
                influencedCollectibles.InsertionSort((a, b) => a.Item2.CompareTo(b.Item2));
            }
            else
            {
                influencedInteractables.Add((identifier, interactable));
                influencedInteractables.InsertionSort((a, b) => a.Item2.CompareTo(b.Item2));
            }

            UpdateInteractableHighlight();
            UpdateOnScreenControlContext();
        }

        /// <summary>
        /// Changes the view direction of player.
        /// </summary>
        /// <param name="vec">The Direction it should point at</param>
        public void ChangeViewDirection(Vector3 vec)
        {
            anim.AnimateByDirection(
                vec.AsAnimationDirection()
            );
        }

        private void ResolveAnimationRedirect()
        {
            GameState.Instance.ExecuteDefines(
                new Definitions
                {
                    valueDefinition = new Dictionary<string, string> { ["tmp/player/animation_redirect"] = null }
                }
            );
            anim.SetTrigger(activeAnimationRedirector.resolve);
            activeAnimationRedirector = null;
        }

        /// <summary>
        /// Removes a given interactable from the influenced interactables list.
        /// </summary>
        public void RemoveInfluencedInteractable(string identifier)
        {
            if (identifier.StartsWith("col"))
            {
                influencedCollectibles.RemoveAll((entry) => entry.Item1.Equals(identifier));
            }
            else
            {
                influencedInteractables.RemoveAll((entry) =>
                {
                    var matchesTrigger = entry.Item1.Equals(identifier);
                    // Leaving the interactable that started the redirect resolves it so the
                    // animation does not stay stuck. An entry without an AnimationRedirector
                    // leaves it alone.
                    if (matchesTrigger && activeAnimationRedirector && activeAnimationRedirector.Equals(entry.Item2.GetComponent<AnimationRedirector>()))
                    {
                        ResolveAnimationRedirect();
                    }

                    return matchesTrigger;
                });
            }

            UpdateInteractableHighlight();
            UpdateOnScreenControlContext();
        }

        /// <summary>
        /// Gets if the player can currently interact with an interactable.
        /// </summary>
        /// <returns></returns>
        public bool CanInteractWithInteractable()
        {
            return influencedInteractables.Count > 0;
        }

        /// <summary>
        /// Gets if the player can currently interact with a collectible.
        /// </summary>
        /// <returns></returns>
        public bool CanInteractWithCollectible()
        {
            return influencedCollectibles.Count > 0;
        }
        /// <summary>
        /// Gets if a given associated animation value is an animator parameter.
        /// </summary>
        /// <param name="parameterName"></param>
        /// <returns></returns>
        public bool CheckAnimationParameterExistence(string parameterName)
        {
            return animatorParameters.Contains(parameterName);
        }

        /// <summary>
        /// Only called from the InputEvaluation. Just to indicate that this is a state after input-evaluation.
        /// Is simply just here to be able to define corresponding MovementOverwrite-Objects.
        /// </summary>
        public void StandStill()
        {
            // Gravity still applies while idle so the character settles on the ground.
            verticalSpeed -= Gravity * Time.fixedDeltaTime;
            controller.Move(new Vector3(0, verticalSpeed, 0) * Time.fixedDeltaTime);
            StopMovement();
        }

        /// <summary>
        /// Just stops character-animation. By default ends the Walk-Animation
        /// </summary>
        /// 
        public void StopMovement()
        {
            anim.SetBool("IsWalking", false);
        }

        /// <summary>
        /// Stops any walk back in progress and stores the values; movement only starts with
        /// ExecuteSoftBorderWalkBack.
        /// </summary>
        public void PrepareToWalkBack(Vector3 direction, float distanceToWalk)
        {
            if (walkBackCoroutine != null)
            {
                StopCoroutine(walkBackCoroutine);
            }
            walkBackDirection = direction;
            this.distanceToWalk = distanceToWalk;
        }

        IEnumerator WalkBackAgain()
        {
            // Input is locked and marked as skill animation so player input cannot interfere while
            // walking back.
            InputStateManager.Instance.State = InputState.Animation;
            InputStateManagerPlayerContext.Instance.skillAnimationIsRunning = true;
            // I would very much like to tween the player here.
            // Since it has been decided that we simply just want a short movement in the same direction again, we just perform an according movement.
            float horizontalInput = walkBackDirection.x;
            float verticalInput = walkBackDirection.z;
            float walkedDistance = 0f;
            // Loops until the summed distance reaches the target; a blocked step ends it early, so
            // input is not locked for good.
            while (walkedDistance < distanceToWalk)
            {
                float stepDistance = Move(horizontalInput, verticalInput);
                if (stepDistance < 0.001f)
                {
                    break;
                }
                walkedDistance += stepDistance;
                yield return new WaitForSeconds(Time.fixedDeltaTime);
            }
            walkBackCoroutine = null;
            InputStateManagerPlayerContext.Instance.skillAnimationIsRunning = false;
            InputStateManager.Instance.State = InputState.Player;

        }

        public void ExecuteSoftBorderWalkBack()
        {
            if (walkBackCoroutine != null)
            {
                StopCoroutine(walkBackCoroutine);
            }
            // Any earlier walk back is stopped first, so only one runs at a time.
            walkBackCoroutine = StartCoroutine(WalkBackAgain());
        }



        #endregion

        #region Interactable-Highlighting and movement-restriction.

        /// <summary>
        /// Grants that only the last added interactable is highlighted and deactivates the highlighting for all others.
        /// </summary>
        public void UpdateInteractableHighlight()
        {
            if (CanInteractWithInteractable())
            {
                // All but the top entry are unhighlighted, leaving one highlight. With an empty
                // list nothing is hidden, so the last highlight may remain.
                influencedInteractables.Take(influencedInteractables.Count - 1).ForEach((entry) => entry.Item2.HideHighlight());
                influencedInteractables.Last().Item2.ShowHighlight();
            }
        }

        /// <summary>
        /// Grants the ability to see exclamation marks when touching an interactable and that the context is correct.
        /// </summary>
        public void UpdateOnScreenControlContext()
        {
            var stateManager = InputStateManagerPlayerContext.Instance;

            // Context only changes in the Player input state; otherwise the exclamation mark and
            // controls stay as they were.
            if (stateManager != null && stateManager.State == InputState.Player)
            {
                if (stateManager.PlayerState == PlayerInputState.DogNavigation)
                {
                    exclamationMark.enabled = true;
                    anim.SetBool("InteractionsPossible", true);
                    stateManager.OnScreenControls.SetDogNavigationContext();
                    return;
                }

                if (stateManager.PlayerState == PlayerInputState.CollapseMinigame)
                {
                    exclamationMark.enabled = false;
                    anim.SetBool("InteractionsPossible", false);
                    stateManager.OnScreenControls.SetCollapseMinigameContext();
                    return;
                }

                if (CanInteractWithInteractable())
                {
                    exclamationMark.enabled = true;
                    anim.SetBool("InteractionsPossible", true);
                    stateManager.OnScreenControls.SetInteractableContext(influencedInteractables.Last().Item1);
                }
                // Lazy evaluation incorporated! Do not write over "Else"
                else if (CanInteractWithCollectible())
                {
                    exclamationMark.enabled = false;
                    anim.SetBool("InteractionsPossible", false);
                    stateManager.OnScreenControls.SetCollectibleContext(influencedCollectibles.Last().Item1);
                }
                else
                {
                    anim.SetBool("InteractionsPossible", false);
                    exclamationMark.enabled = false;
                    stateManager.OnScreenControls.SetFreeRoamContext();
                }
            }
        }
        #endregion
    }
}
