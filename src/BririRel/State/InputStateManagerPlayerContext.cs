/*
 * Drives player input as a state machine: Update dispatches to one handler per InputState, and in
 * the Player state further by PlayerInputState, while FixedUpdate turns the movement axes into
 * player movement. Menus are opened and closed by changing State, and the pause and collectible
 * menus also freeze scaled time with Time.timeScale 0 until they close. The State setter has side
 * effects: leaving Player hides on-screen controls and stops the player, and entering Player is
 * redirected to Animation while a skill animation runs. AnnounceSkillAnimationActivation and
 * EvaluateToGiveControlBackToPlayer bracket such animations, and the dog navigation game's
 * reference arrives through static events.
 */
using System;
using BririRel.DogNavigation;
using BririRel.HUD;
using BririRel.Inventory;
using BririRel.MainCharacter;
using BririRel.Menu;
using BririRel.SceneChange;
using BririRel.SkillSystem;
using UnityEngine;

namespace BririRel.State
{
    public class InputStateManagerPlayerContext : InputStateManager
    {
        [SerializeField] private Player player;
        public Player Player
        {
            get => player;
            private set => player = value;
        }
        [SerializeField] private OnScreenControls onScreenControls;
        public OnScreenControls OnScreenControls
        {
            get => onScreenControls;
            private set => onScreenControls = value;
        }
        [SerializeField] private SkillListManager skillList;
        [SerializeField] private InventoryManager inventory;
        [SerializeField] private PauseMenu pauseMenu;
        [SerializeField] private CollectibleMenu collectibleMenu;
        [SerializeField] private CollectiblePopup collectiblePopup;
        /// <summary>
        /// Serialized public field, also exposed read-only through RoomName.
        /// </summary>
        [SerializeField] public RoomName roomName;
        public RoomName RoomName => roomName;

        /// <summary>
        /// Set while a skill animation plays; it blocks Player input in Update and FixedUpdate and
        /// turns any switch to Player into Animation.
        /// </summary>
        [NonSerialized] public bool skillAnimationIsRunning;
        /// <summary>
        /// When set, movement input turns the player toward the input direction and triggers an
        /// Interact instead of walking.
        /// </summary>
        [NonSerialized] public bool redirectMovementToInteract;

        private PlayerInputState _playerState;

        private DogControlGame dogGame;


        /// <summary>
        /// Casts the base singleton, so it throws InvalidCastException if the registered instance
        /// is a different InputStateManager subtype.
        /// </summary>
        public new static InputStateManagerPlayerContext Instance => (InputStateManagerPlayerContext) InputStateManager.Instance;

        public override InputState State
        {
            get => state;
            set
            {
                if (value != State)
                {
                    state = value;
                    Debug.Log($"Changed state to {value}");

                    // Any non-Player value, including menus, dialog and animation, hides the
                    // controls and halts the player.
                    if (value != InputState.Player)
                    {
                        onScreenControls.Hide();
                        player.exclamationMark.enabled = false;
                        player.StopMovement();
                    }

                    if (value == InputState.Player)
                    {
                        // The redirect happens after the change check, so the non-Player side
                        // effects above are not run for this switch; the controls context is still
                        // refreshed below.
                        if (skillAnimationIsRunning)
                        {
                            state = InputState.Animation;
                        }

                        player.UpdateOnScreenControlContext();
                    }
                }
            }
        }

        public virtual PlayerInputState PlayerState
        {
            get => _playerState;
            set
            {
                if (value != _playerState)
                {
                    // Only a real change refreshes the on-screen control context.
                    _playerState = value;
                    Debug.Log($"Changed player state to {value}");
                    
                    player.UpdateOnScreenControlContext();
                }
            }
        }

        public new void Awake()
        {
            base.Awake();
            // Hands this manager to the skill list and inventory so their selections can call back
            // into it.
            skillList.inputManager = this;
            inventory.inputManager = this;
            DogControlGame.created += SetDogGameReference;
            DogControlGame.destroyed += UnsetDogGameReference;
            // Set through the field, not the property, so the startup state avoids the setter's
            // side effects on the player and controls.
            state = InputState.SceneChange;
        }

        private void Update()
        {
            switch (State)
            {
                case InputState.Player:
                    if (skillAnimationIsRunning) break;

                    switch (PlayerState)
                    {
                        case PlayerInputState.Default:
                            HandlePlayerContextInput();
                            break;
                        case PlayerInputState.CollapseMinigame:
                            HandleCollapseMinigameContextInput();
                            break;
                        case PlayerInputState.DogNavigation:
                            HandleDogNavigationContextInput();
                            break;
                        default:
                            // An unhandled PlayerInputState value throws here on every frame.
                            throw new ArgumentOutOfRangeException();
                    }

                    break;
                case InputState.SkillMenu:
                    HandleSkillMenuContextInput();
                    break;
                case InputState.Inventory:
                    HandleItemListContextInput();
                    break;
                case InputState.Dialog:
                    // Dialog input is not handled by this manager.
                    break;
                case InputState.PauseMenu:
                    HandleMainMenuContextInput();
                    break;
                case InputState.CollectibleMenu:
                    HandleCollectibleMenuContextInput();
                    break;
                default:
                    // Animation, SceneChange and any other state take no input here.
                    return;
            }
        }

        private void FixedUpdate()
        {
            if (State == InputState.Player && !skillAnimationIsRunning)
            {
                var moveHorizontal = Input.GetAxis("Horizontal");
                var moveVertical = Input.GetAxis("Vertical");

                // A dead zone of 0.01 on each axis; below it the player is told to stand still.
                if (Math.Abs(moveHorizontal) > 0.01 || Math.Abs(moveVertical) > 0.01)
                {
                    if (redirectMovementToInteract)
                    {
                        // Horizontal maps to x and vertical to z; the interaction repeats on every
                        // fixed step while the input is held.
                        player.ChangeViewDirection(new Vector3(moveHorizontal,0,moveVertical));
                        player.HandleInteraction(ActionType.Interact);
                    }
                    else
                    {
                        player.Move(moveHorizontal, moveVertical);
                    }
                }
                else
                {
                    player.StandStill();
                }
            }
        }

        private void HandlePlayerContextInput()
        {
            // Each button is checked on its own, so several presses in one frame all run and the
            // last State assignment wins.
            if (Input.GetButtonDown("OpenSkillList"))
            {
                skillList.OpenSkillList();
                State = InputState.SkillMenu;
                player.StopMovement();
            }

            if (Input.GetButtonDown("Interact"))
            {
                player.HandleInteraction(ActionType.Interact);
            }

            if (Input.GetButtonDown("Look"))
            {
                player.HandleInteraction(ActionType.Look);
            }

            if (Input.GetButtonDown("Take"))
            {
                player.HandleInteraction(ActionType.Take);
            }

            if (Input.GetButtonDown("OpenItemList"))
            {
                inventory.OpenItemList();
                State = InputState.Inventory;
                player.StopMovement();
            }

            if (Input.GetButtonDown("Pause"))
            {
                // Any running scene fade-in is completed before time is frozen.
                SceneChangeManager.Instance.FinishFadingInIfRunning();
                collectiblePopup.ClosePopupImmediately(true);
                State = InputState.PauseMenu;
                pauseMenu.gameObject.SetActive(true);
                // Scaled time stops; HandleMainMenuContextInput restores it to 1 when the menu
                // closes.
                Time.timeScale = 0;
            }

            if (Input.GetButtonDown("Collectibles"))
            {
                SceneChangeManager.Instance.FinishFadingInIfRunning();
                State = InputState.CollectibleMenu;
                collectibleMenu.gameObject.SetActive(true);
                // Restored to 1 by HandleCollectibleMenuContextInput.
                Time.timeScale = 0;
            }
        }

        /// <summary>
        /// An else-if chain, so at most one button acts per frame; here Interact and Take trigger
        /// the Motivate and Intimidate skills.
        /// </summary>
        public void HandleDogNavigationContextInput()
        {
            if (Input.GetButtonDown("Interact"))
            {
                player.HandleSkillActivation(SkillType.Motivate);
            }
            else if (Input.GetButtonDown("Take"))
            {
                player.HandleSkillActivation(SkillType.Intimidate);
            }
            else if (Input.GetButtonDown("OpenItemList"))
            {
                // dogGame is set only while a DogControlGame exists, through the created and
                // destroyed events subscribed in Awake.
                StartCoroutine(dogGame.ResetGame());
            }
            else if (Input.GetButtonDown("Pause"))
            {
                collectiblePopup.ClosePopupImmediately(true);
                State = InputState.PauseMenu;
                pauseMenu.gameObject.SetActive(true);
                Time.timeScale = 0;
            }
            else if (Input.GetButtonDown("Collectibles"))
            {
                State = InputState.CollectibleMenu;
                collectibleMenu.gameObject.SetActive(true);
                Time.timeScale = 0;
            }
        }

        /// <summary>
        /// Setting the flag first means any later switch to Player becomes Animation until
        /// EvaluateToGiveControlBackToPlayer clears it.
        /// </summary>
        public void AnnounceSkillAnimationActivation()
        {
            skillAnimationIsRunning = true;
            State = InputState.Animation;
        }

        public void EvaluateToGiveControlBackToPlayer()
        {
            // Cleared before setting State; otherwise the setter would turn the switch to Player
            // straight back into Animation.
            skillAnimationIsRunning = false;
            Debug.Log("Got asked to give control back to player.");
            // If another state such as a menu or dialog took over during the animation, it is left
            // as it is.
            if (State == InputState.Animation)
            {
                Debug.Log("Gave control back to player");
                State = InputState.Player;
            }
        }

        private void HandleSkillMenuContextInput()
        {
            // Menus switch directly into each other without passing through Player, so the player
            // is not re-enabled in between.
            if (Input.GetButtonDown("OpenSkillList") || Input.GetButtonDown("Cancel"))
            {
                skillList.CloseSkillList();
                State = InputState.Player;
            }

            if (Input.GetButtonDown("OpenItemList"))
            {
                skillList.CloseSkillList();
                inventory.OpenItemList();
                State = InputState.Inventory;
            }

            if (Input.GetButtonDown("Collectibles"))
            {
                skillList.CloseSkillList();
                State = InputState.CollectibleMenu;
                collectibleMenu.gameObject.SetActive(true);
                Time.timeScale = 0;
            }

            if (Input.GetButtonDown("Pause"))
            {
                skillList.CloseSkillList();
                collectiblePopup.ClosePopupImmediately(true);
                State = InputState.PauseMenu;
                pauseMenu.gameObject.SetActive(true);
                Time.timeScale = 0;
            }
        }

        private void HandleItemListContextInput()
        {
            if (Input.GetButtonDown("OpenItemList") || Input.GetButtonDown("Cancel"))
            {
                inventory.CloseItemList();
                State = InputState.Player;
            }

            if (Input.GetButtonDown("OpenSkillList"))
            {
                inventory.CloseItemList();
                skillList.OpenSkillList();
                State = InputState.SkillMenu;
            }

            if (Input.GetButtonDown("Collectibles"))
            {
                inventory.CloseItemList();
                State = InputState.CollectibleMenu;
                collectibleMenu.gameObject.SetActive(true);
                Time.timeScale = 0;
            }

            if (Input.GetButtonDown("Pause"))
            {
                inventory.CloseItemList();
                collectiblePopup.ClosePopupImmediately(true);
                State = InputState.PauseMenu;
                pauseMenu.gameObject.SetActive(true);
                Time.timeScale = 0;
            }
        }

        private void HandleCollapseMinigameContextInput()
        {
            if (Input.GetButtonDown("Pause"))
            {
                collectiblePopup.ClosePopupImmediately(true);
                State = InputState.PauseMenu;
                pauseMenu.gameObject.SetActive(true);
                Time.timeScale = 0;
            }
        }

        private void HandleMainMenuContextInput()
        {
            if (Input.GetButtonDown("Pause"))
            {
                pauseMenu.gameObject.SetActive(false);
                // Always returns to Player, whichever state opened the pause menu; PlayerState is
                // untouched, so a running minigame or dog navigation resumes.
                State = InputState.Player;
                Time.timeScale = 1;
            }
        }

        private void HandleCollectibleMenuContextInput()
        {
            if (Input.GetButtonDown("Collectibles"))
            {
                collectibleMenu.gameObject.SetActive(false);
                State = InputState.Player;
                Time.timeScale = 1;
            }
        }


        /// <summary>
        /// Only an unlearned skill returns control to Player here; for a learned one the state is
        /// left to whatever HandleSkillActivation does.
        /// </summary>
        public void TryToUseSkill(SkillEntry skill)
        {
            if (skill.HasBeenLearned)
            {
                player.HandleSkillActivation(skill.SkillType);
            }
            else
            {
                State = InputState.Player;
            }

            skillList.CloseSkillList();
        }

        public void TryToUseItem(ItemEntry item)
        {
            // State is set before the item is used, so a state change made during HandleItemUsage
            // is not overwritten afterwards.
            State = InputState.Player;
            player.HandleItemUsage(item);
            inventory.CloseItemList();
        }

        public void SetDogGameReference(DogControlGame reference)
        {
            dogGame = reference;
        }
        public void UnsetDogGameReference()
        {
            dogGame = null;
        }

        private void OnDestroy()
        {
            // DogControlGame's events are static, so unsubscribing keeps them from calling into a
            // destroyed manager.
            DogControlGame.created -= SetDogGameReference;
            DogControlGame.destroyed -= UnsetDogGameReference;
        }
    }
}
