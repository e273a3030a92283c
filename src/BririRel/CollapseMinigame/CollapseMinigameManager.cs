using FullSerializer;
using BririRel.MainCharacter;
using BririRel.SceneChange;
using BririRel.State;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BririRel.CollapseMinigame
{
    /// <summary>
    /// Drives one round of the falling-rock minigame: adds Health and RockTraumator to the player
    /// on start, removes them on stop, and restarts from the respawn point whenever health reaches
    /// zero.
    /// </summary>
    public class CollapseMinigameManager : MonoBehaviour
    {
        [SerializeField]
        private GameObject prefab;
        [SerializeField]
        private Healthbar healthbar;

        [SerializeField]
        private int playerStartHealth = 3;

        [SerializeField]
        private List<ParticleSystem> smallDebrisParticleSystems;

        private Vector3 respawnPoint;

        private Player player;
        private Health playerHealth;
        private RockTraumator traumator;

        private GameObject rockFallRegion;

        private void Awake()
        {
            // Read once in Awake, so every reset returns the player to the "Default" spawn point
            // of the "Respawn"-tagged manager as it stood when this scene loaded.
            respawnPoint = GameObject.FindGameObjectWithTag("Respawn").GetComponent<Environment.SpawnPointManager>().GetSpawnPosition("Default").position;
        }

        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            // Checked every frame; the dead Health is destroyed inside StopMinigame on the same
            // frame the reset coroutine starts, so playerHealth goes null and the reset is not
            // started twice.
            if (playerHealth != null && playerHealth.Dead)
            {
                ResetMinigame();
            }
        }

        public void StartMinigame()
        {
            InputStateManagerPlayerContext stateManager = InputStateManagerPlayerContext.Instance;

            this.player = stateManager.Player;
            // Switching the input state first means the on-screen controls set below match the
            // minigame context.
            stateManager.PlayerState = PlayerInputState.CollapseMinigame;
            stateManager.OnScreenControls.SetCollapseMinigameContext();

            // Setup healthbar
            healthbar.gameObject.SetActive(true);

            // Add health component to player
            playerHealth = player.gameObject.AddComponent<Health>();
            // Init must run before any rock lands, because RockCollider reads Health on collision.
            playerHealth.Init(healthbar, playerStartHealth);

            // Add Traumator componet to player
            traumator = player.gameObject.AddComponent<RockTraumator>();

            // Start rocks coroutine
            rockFallRegion = Instantiate(prefab, transform, false);
            // The region instance follows the player's position and rotation, so rocks always fall
            // around the player.
            rockFallRegion.GetComponent<MirrorPosition>().mirrorObject = player.transform;
            rockFallRegion.GetComponent<MirrorPlayerRotation>().player = player;

            // Spawning starts only here; a region that is already spawning only logs a warning and
            // keeps its running coroutine.
            rockFallRegion.GetComponentsInChildren<RockFallRegion>().ForEach(r => r.StartSpawnRocksCoroutine());

            // Optional: visualize minigame
            StartSmallDebris();
        }

        /// <summary>
        ///     Stops the minigame and sets the state back to <c>PlayerInputState.Default</c>.
        /// </summary>
        /// <param name="keepControlsHidden">
        ///     Setting this to true leaves the on-screen controls untouched; the caller then has to restore them.
        /// </param>
        public void StopMinigame(bool keepControlsHidden)
        {
            // Stop rocks coroutine
            rockFallRegion.GetComponentsInChildren<RockFallRegion>().ForEach(region =>
            {
                // The coroutine is stopped before the component is destroyed, while the stored
                // coroutine handle is still valid.
                region.StopSpawnRocksCoroutine();
                Destroy(region);
            });

            // Optional: visualize minigame
            StopSmallDebris();

            // Destroy all spawned rocks
            Destroy(rockFallRegion);

            // Remove health and tho traumator component from player
            Destroy(playerHealth);
            // Destroying the traumator unsubscribes it from OnRockCollide in its OnDestroy, so
            // rocks still landing no longer shake the camera.
            Destroy(traumator);

            // Disable healthbar after the player healthbar component was destroyed
            healthbar.gameObject.SetActive(false);

            InputStateManagerPlayerContext stateManager = InputStateManagerPlayerContext.Instance;
            stateManager.PlayerState = PlayerInputState.Default;

            // The reset coroutine passes true here, so free-roam controls never flash up between
            // death and restart.
            if (!keepControlsHidden)
            {
                stateManager.OnScreenControls.SetFreeRoamContext();
            }

        }

        public void ResetMinigame()
        {
            StartCoroutine(ResetMinigameCoroutine());
        }

        public void StartSmallDebris()
        {
            smallDebrisParticleSystems.Where(system => !system.isPlaying).ForEach(system => system.Play(true));
        }

        public void StopSmallDebris()
        {
            smallDebrisParticleSystems.ForEach(system => system.Stop(true, ParticleSystemStopBehavior.StopEmitting));
        }

        public IEnumerator ResetMinigameCoroutine()
        {
            // Disable player input
            InputStateManagerPlayerContext.Instance.State = InputState.None;

            // Stopped before the fade so no new rocks spawn and no damage lands while the screen
            // goes black.
            StopMinigame(true);

            SceneChangeManager scm = SceneChangeManager.Instance;

            // Fade to black then fade back into the scene
            yield return scm.CheckFadeRoutineAndStart(1f, .75f);

            // Reset small debris
            smallDebrisParticleSystems.ForEach(system => system.Clear(true));

            // Destroy all spawned rocks
            GameObject.FindGameObjectsWithTag("Rock").ForEach(Destroy);

            // Respawn player
            player.transform.position = respawnPoint;

            // Debris restarts while the screen is still black, after Clear removed the old
            // particles.
            StartSmallDebris();

            yield return scm.CheckFadeRoutineAndStart(0, .75f);

            // Restart minigame and player control
            StartMinigame();
            // Input returns only after StartMinigame has restored the minigame state.
            InputStateManagerPlayerContext.Instance.State = InputState.Player;
        }
    }
}
