/*
 * Moves the player between levels behind a black fade. The player lives in its own "Player" scene,
 * and each level is loaded additively beside it after the previous level is unloaded.
 * OnSceneLoaded then places the player, and the dog if one is set, at the spawn point whose name
 * is kept in GameState. Entering a dialog battle replaces every loaded scene with the battle
 * scene. Leaving it reloads the level and restores either the saved position or, after a death,
 * the temporary autosave. Menus and credits are plain single-scene loads between a fade out and a
 * fade in.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BririRel.Audio;
using BririRel.DialogBattle;
using BririRel.Environment;
using BririRel.HUD;
using BririRel.Serialization.Schema;
using BririRel.SkillSystem;
using BririRel.State;
using BririRel.Interactable;
using BririRel.MainCharacter;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace BririRel.SceneChange
{
    public class SceneChangeManager : Singleton<SceneChangeManager>
    {
        /// <summary>
        /// Overlay whose alpha Fade animates, fully opaque at 1 and clear at 0.
        /// </summary>
        [SerializeField] private CanvasGroup blackImage = null;

        [SerializeField] private string gameStartScene;
        [SerializeField] private string gameStartSpawnPoint;
        [SerializeField] private bool skipStartDialog = false;

        /// <summary>
        /// Kept in GameState rather than on this component, so it is the same value that
        /// StartNewGame and MovePlayerToCurrentScene read as LastSceneChangeTrigger.
        /// </summary>
        private string CurrentSpawnPointName
        {
            get => GameState.Instance.LastSceneChangeTrigger;
            set => GameState.Instance.LastSceneChangeTrigger = value;
        }
        
        /// <summary>
        /// Set from outside. While it is null, every dog step in this class is skipped.
        /// </summary>
        [NonSerialized]
        public Dog dog;
        
        /// <summary>
        /// The single fade allowed to run. CheckFadeRoutineAndStart stops it before starting
        /// another, so two fades never fight over the alpha.
        /// </summary>
        private Coroutine fadeRoutine;
        
        private SceneChangeTrigger sceneChangeTrigger = null;
        
        /// <summary>
        /// Assigned by LoadPlayer. While it is null, the next level load first brings in the Player
        /// scene.
        /// </summary>
        private Player player;
        /// <summary>
        /// Name of the level loaded last: the next switch unloads it, and a survived dialog battle
        /// reloads it.
        /// </summary>
        private string lastScene;
        /// <summary>
        /// Saved on entering a dialog battle and restored when the player survives it.
        /// </summary>
        private Vector3 lastPlayerPosition;

        /// <summary>
        /// Chosen per switch. StartNewGame passes false so that it can decide the input state
        /// itself after spawning.
        /// </summary>
        private bool changeToPlayerContextAfterSpawn;
        /// <summary>
        /// While true, OnSceneLoaded does no spawning, so ReturnFromDialogBattle can put the player
        /// back at the saved position instead of at a spawn point.
        /// </summary>
        private bool returningFromDialogBattle;
        private const float DefaultFadeDuration = 0.75f;

        /// <summary>
        /// Subscribed only while enabled, so a disabled manager does no spawning and no dog
        /// bookkeeping.
        /// </summary>
        private void OnEnable()
        {
            SceneManager.sceneLoaded += OnSceneLoaded;
            SceneManager.sceneUnloaded += OnSceneUnloaded;
        }

        private void OnDisable()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
            SceneManager.sceneUnloaded -= OnSceneUnloaded;
        }

        /// <summary>
        /// Runs for every loaded scene, the Player scene included. Spawning needs a found player
        /// and a spawn name. The stored name is replaced by the one GetSpawnPoint actually used, so
        /// later reloads ask for a point that exists.
        /// </summary>
        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (player != null && CurrentSpawnPointName != null && !returningFromDialogBattle)
            {
                Vector3 spawnPosition = GetSpawnPoint(CurrentSpawnPointName, out string actualSpawnPointName);
                CurrentSpawnPointName = actualSpawnPointName;
                player.Spawn(spawnPosition);

                // A dog that spawned here is no longer left behind elsewhere, so the detached
                // record written by OnSceneUnloaded is cleared.
                if (dog != null && dog.Spawn(scene.name, CurrentSpawnPointName))
                {
                    GameState gameState = GameState.Instance;
                    gameState.DetachedDogScene = null;
                    gameState.DetachedDogPosition = null;
                }

                if (InputStateManager.Instance != null && changeToPlayerContextAfterSpawn)
                {
                    InputStateManager.Instance.State = InputState.Player;
                }
            }

            // The Player scene can load before the level during a battle return. Clearing the flag
            // on that load would let the level's own load place the player at a spawn point.
            if (scene.name != "Player")
            {
                returningFromDialogBattle = false;
            }
        }

        /// <summary>
        /// An active dog at unload time stays behind: its last position and its scene are recorded
        /// in GameState.
        /// </summary>
        private void OnSceneUnloaded(Scene scene)
        {
            if (dog != null && dog.gameObject.activeSelf)
            {
                GameState gameState = GameState.Instance;
                gameState.DetachedDogPosition = dog.transform.position;
                gameState.DetachedDogScene = scene.name;
            }
        }

        /// <summary>
        /// Reloads the level GameState names at its stored trigger; forceUnloadPlayer also reloads
        /// the Player scene.
        /// </summary>
        public void MovePlayerToCurrentScene(bool forceUnloadPlayer = false)
        {
            GameState gameState = GameState.Instance;
            StartCoroutine(SwitchScenesAndSpawnPlayer(gameState.CurrentScene, gameState.LastSceneChangeTrigger, true, forceUnloadPlayer));
        }

        /// <summary>
        /// A null skipStartDialog falls back to the inspector value.
        /// </summary>
        public void InitiateBeginOfGame(bool? skipStartDialog = null, bool useGameStateLocation = false)
        {
            StartCoroutine(StartNewGame(skipStartDialog ?? this.skipStartDialog, useGameStateLocation));
        }

        public void MovePlayerToOtherScene(string destinationScene, string spawnIndex)
        {
            StartCoroutine(SwitchScenesAndSpawnPlayer(destinationScene, spawnIndex));
        }

        /// <summary>
        /// Needs a loaded player, whose position is kept for ReturnFromDialogBattle.
        /// </summary>
        public void EnterDialogBattle(string characterId, string dialogBattleId)
        {
            lastPlayerPosition = player.transform.position;
            StartCoroutine(LoadDialogBattle(characterId, dialogBattleId));

            Singleton<AudioManager>.Instance.ChangeMusic("bgm_battle");
        }

        public void LeaveDialogBattle(bool playerIsDead)
        {
            Singleton<AudioManager>.Instance.ResetMusic();
            StartCoroutine(ReturnFromDialogBattle(playerIsDead));
        }

        public void ToMainMenu()
        {
            StartCoroutine(LoadMainMenu());
        }

        public void ToCredits()
        {
            StartCoroutine(LoadCredits());
        }

        public void ToStorePromoPage()
        {
            StartCoroutine(LoadStorePromoPage());
        }

        public void ToShortcutMenu()
        {
            StartCoroutine(LoadShortcutMenu());
        }

        private IEnumerator StartNewGame(bool skipStartDialog, bool useGameStateLocation = false)
        {
            // Skipping the start dialog sets this flag up front.
            if (skipStartDialog)
            {
                GameState.Instance.ExecuteDefines(new Definitions
                {
                    flagDefinition = new Dictionary<string, bool>
                    {
                        {"ia/player/headlamp_off", true}
                    }
                });
            }
            
            GameState gameState = GameState.Instance;
            // useGameStateLocation resumes at the saved scene and trigger; otherwise the
            // inspector's start scene and spawn point are used.
            string initialScene = useGameStateLocation ? gameState.CurrentScene : gameStartScene;
            string spawnPoint = useGameStateLocation ? gameState.LastSceneChangeTrigger : gameStartSpawnPoint;
            // Passing false leaves the input state after spawning to the choice below.
            yield return SwitchScenesAndSpawnPlayer(initialScene, spawnPoint, false);

            if (!skipStartDialog)
            {
                InputStateManager.Instance.State = InputState.Dialog;
                InteractionManager.Instance.HandleInteraction("player/begin", ActionType.Interact);
            }
            else
            {
                InputStateManager.Instance.State = InputState.Player;
            }
        }

        /// <summary>
        /// The screen loaders below share one pattern: fade to black and wait, replace all scenes
        /// with one, then start the fade in without waiting for it.
        /// </summary>
        private IEnumerator LoadMainMenu()
        {
            yield return CheckFadeRoutineAndStart(1f, DefaultFadeDuration);

            SceneManager.LoadScene("MainMenu");

            CheckFadeRoutineAndStart(0f, DefaultFadeDuration);
        }

        private IEnumerator LoadCredits()
        {
            yield return CheckFadeRoutineAndStart(1f, DefaultFadeDuration);

            SceneManager.LoadScene("Credits");
            
            CheckFadeRoutineAndStart(0f, DefaultFadeDuration);
        }

        private IEnumerator LoadStorePromoPage()
        {
            yield return CheckFadeRoutineAndStart(1f, DefaultFadeDuration);

            SceneManager.LoadScene("StorePromo");
            
            CheckFadeRoutineAndStart(0f, DefaultFadeDuration);
        }

        private IEnumerator LoadShortcutMenu()
        {
            yield return CheckFadeRoutineAndStart(1f, DefaultFadeDuration);

            SceneManager.LoadScene("ShortcutMenu");
            
            CheckFadeRoutineAndStart(0f, DefaultFadeDuration);
        }

        private IEnumerator ReturnFromDialogBattle(bool playerIsDead)
        {
            // Fades to black and waits for it before any scene is touched.
            CheckFadeRoutineAndStart(1f, DefaultFadeDuration);

            yield return fadeRoutine;

            // On survival the level is reloaded, the player goes back to where the battle began,
            // and the dog is placed using that same position.
            if (!playerIsDead)
            {
                returningFromDialogBattle = true;
                yield return LoadSceneAdditiveToPlayer(lastScene);
                player.Spawn(lastPlayerPosition);

                if (dog != null)
                {
                    dog.Spawn(lastScene, CurrentSpawnPointName, lastPlayerPosition);
                }

                InteractionManager interactionManager = InteractionManager.Instance;
                InputStateManager inputStateManager = GameObject.Find("InputStateManager")?.GetComponent<InputStateManager>();
                // If an interaction is still active, input returns to dialog and the interaction
                // continues.
                if (interactionManager.ActiveInteraction)
                {
                    if (inputStateManager != null)
                    {
                        inputStateManager.State = InputState.Dialog;
                    }
                    interactionManager.ContinueInteraction(false);
                }
                else if (inputStateManager != null)
                {
                    // A battle that ended its talk gives control back to the player.
                    inputStateManager.State = InputState.Player;
                }
            }
            else
            {
                // On death GameState rolls back to the temporary autosave and the saved scene is
                // reloaded. The flag stays false so that OnSceneLoaded does the spawning.
                returningFromDialogBattle = false;
                GameState.Instance.LoadTemporaryAutoSave();
                // Set after the autosave is loaded, so the respawn uses Default rather than the
                // trigger stored in the save.
                CurrentSpawnPointName = "Default";
                yield return new WaitForSeconds(0.1f);
                yield return LoadSceneAdditiveToPlayer(GameState.Instance.CurrentScene);

                if (sceneChangeTrigger != null)
                {
                    sceneChangeTrigger.enabled = false;
                    sceneChangeTrigger.enabled = true;
                    sceneChangeTrigger = null;
                }

                // Any running interaction is abandoned after a death.
                InteractionManager.Instance.AbortInteraction();
            }
            
            CheckFadeRoutineAndStart(0f, DefaultFadeDuration);
        }

        private IEnumerator LoadDialogBattle(string characterId, string dialogBattleId)
        {
            InputStateManager inputStateManager = GameObject.Find("InputStateManager")?.GetComponent<InputStateManager>();
            if (inputStateManager != null)
            {
                // Input enters the Battle state before the fade starts.
                inputStateManager.State = InputState.Battle;
            }
            
            CheckFadeRoutineAndStart(1f, DefaultFadeDuration);

            yield return fadeRoutine;

            // A single-mode load replaces every loaded scene, which is why leaving the battle has
            // to load the level again.
            yield return SceneManager.LoadSceneAsync("Dialog Battle");
            yield return new WaitForLayoutCompletion();

            // Runs only after layout completes; the BattleManager is found by object name.
            BattleManager battleManager = GameObject.Find("BattleManager").GetComponent<BattleManager>();
            battleManager.StartDialogBattle(characterId, dialogBattleId);

            CheckFadeRoutineAndStart(0f, DefaultFadeDuration);
        }

        /// <summary>
        /// Destination and spawn name go into state before any load, because OnSceneLoaded reads
        /// the spawn name when the level arrives.
        /// </summary>
        private IEnumerator SwitchScenesAndSpawnPlayer(string destinationScene, string spawnPoint, bool changeToPlayerContextAfterSpawn = true, bool forceUnloadPlayer = false)
        {
            //Serialize current scene
            GameState.Instance.CurrentScene = destinationScene;
            this.CurrentSpawnPointName = spawnPoint;
            this.changeToPlayerContextAfterSpawn = changeToPlayerContextAfterSpawn;

            // Input is locked to SceneChange, and a player-context manager also halts the player's
            // movement.
            if (InputStateManager.Instance != null)
            {
                InputStateManager.Instance.State = InputState.SceneChange;
                if (InputStateManager.Instance is InputStateManagerPlayerContext inputStateManagerPlayerContext)
                {
                    inputStateManagerPlayerContext.Player.StopMovement();
                }
            }
            
            Singleton<AudioManager>.Instance.ResetMusic();

            // Everything below happens behind a fully black overlay.
            yield return CheckFadeRoutineAndStart(1f, DefaultFadeDuration);
            
            RenderSettings.ambientLight = Color.white;
            
            if (dog != null)
            {
                dog.navMeshAgent.enabled = false;
            }

            yield return LoadSceneAdditiveToPlayer(destinationScene, forceUnloadPlayer);
            
            // The fade in is started but not awaited, so the coroutine ends while the screen is
            // still clearing.
            CheckFadeRoutineAndStart(0f, DefaultFadeDuration);
        }

        /// <summary>
        /// Returns the new coroutine so callers can yield on it; callers that don't yield carry on
        /// at once while it fades.
        /// </summary>
        public Coroutine CheckFadeRoutineAndStart(float finalAlpha, float fadeDuration = DefaultFadeDuration)
        {
            if (fadeRoutine != null)
                StopCoroutine(fadeRoutine);

            return fadeRoutine = StartCoroutine(Fade(finalAlpha, fadeDuration));
        }

        private IEnumerator LoadSceneAdditiveToPlayer(string destinationScene, bool forceUnloadPlayer = false)
        {
            // Without a player, LoadPlayer's single-mode load replaces whatever was loaded, so
            // there is no old level to unload. Otherwise the old level goes first, leaving only
            // Player and the new level.
            if (player == null)
            {
                yield return LoadPlayer();

                if (InputStateManager.Instance != null)
                {
                    // Input is locked again once the Player scene is in, before the level loads.
                    InputStateManager.Instance.State = InputState.SceneChange;
                }

                yield return SceneManager.LoadSceneAsync(destinationScene, LoadSceneMode.Additive);
            }
            else
            {
                yield return SceneManager.UnloadSceneAsync(lastScene);

                if (forceUnloadPlayer)
                {
                    yield return SceneManager.UnloadSceneAsync("Player");
                    // Loaded afresh, so the level below gets a player to spawn.
                    yield return LoadPlayer();
                }

                yield return SceneManager.LoadSceneAsync(destinationScene, LoadSceneMode.Additive);
            }

            // Recorded after loading, so the next switch knows which level to unload.
            lastScene = destinationScene;
        }

        private Vector3 GetSpawnPoint(string spawnPointName, out string actualSpawnPointName)
        {
            // Any failure, including a missing Respawn-tagged object, is caught. Example: "door_2"
            // not found retries "Default"; if that also fails, the result is the origin with the
            // name "zero". The recursion goes at most one level deep.
            try
            {
                Transform spawnTransform = GameObject.FindGameObjectWithTag("Respawn").GetComponent<SpawnPointManager>().GetSpawnPosition(spawnPointName);
                actualSpawnPointName = spawnPointName;
                return spawnTransform.position;
            }
            catch
            {
                Debug.LogError($"<color=red>This scene either doesn't contain an object with tag respawn or doesn't have a scene trigger which corresponds to the name '{spawnPointName}'</color>");

                if (spawnPointName == "Default")
                {
                    actualSpawnPointName = "zero";
                    return Vector3.zero;
                }
                else
                {
                    return GetSpawnPoint("Default", out actualSpawnPointName);
                }
            }
        }

        /// <summary>
        /// Drops a running fade and snaps the overlay clear, whichever way it was heading; with no
        /// fade running, nothing changes.
        /// </summary>
        public void FinishFadingInIfRunning()
        {
            if (fadeRoutine != null)
            {
                StopCoroutine(fadeRoutine);
                fadeRoutine = null;
                blackImage.alpha = 0;
                blackImage.blocksRaycasts = false;
            }
        }

        private IEnumerator LoadPlayer()
        {
            // A default single-mode load, so the Player scene replaces every loaded scene.
            yield return SceneManager.LoadSceneAsync("Player");
            player = GameObject.Find("Player").GetComponent<Player>();
            InteractionManager.Instance.AcquireDialogViewController();

            if (player == null)
            {
                Debug.LogError("Player couldn't be found or loaded. Fatal error.");
            }
        }

        // ReSharper disable once MemberCanBePrivate.Global
        public IEnumerator Fade(float finalAlpha, float fadeDuration)
        {
            if (blackImage != null)
            {
                // Speed is chosen so each fade lasts fadeDuration whatever the starting alpha:
                // from 0.25 to 1 over 0.75 s gives 1 per second, finishing in 0.75 s. A zero
                // duration gives infinite speed, so the alpha jumps in one frame.
                float fadeSpeed = (Mathf.Abs(blackImage.alpha - finalAlpha)) / fadeDuration;
                // Clicks are blocked only while the alpha moves; once it arrives, even at full
                // opacity, they pass through again.
                blackImage.blocksRaycasts = true;

                while (!Mathf.Approximately(blackImage.alpha, finalAlpha))
                {
                    blackImage.alpha = Mathf.MoveTowards(blackImage.alpha, finalAlpha, fadeSpeed * Time.deltaTime);
                    yield return null;
                }
                blackImage.blocksRaycasts = false;
            }
        }

        /// <summary>
        /// Runs a caller's coroutine on this manager, so it shares this object's coroutine
        /// lifetime.
        /// </summary>
        public void InteractionDefineFade(IEnumerator coroutine)
        {
            StartCoroutine(coroutine);
        }
    }
}
