using System;
using System.Collections;
using System.Text.RegularExpressions;

using BririRel.Audio;
using BririRel.Interactable;
using BririRel.SceneChange;
using BririRel.State;

using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Assertions;

namespace BririRel.MainCharacter
{
    /// <summary>
    /// Keeps the companion near the player on the NavMesh, drives its walk animation from
    /// frame-to-frame movement, and decides on scene entry whether it appears at the player, at a
    /// stored detached spot, or not at all.
    /// </summary>
    public class Dog : MonoBehaviour
    {
        // Dog AI and Positioning
        public bool follow = true;
        /// <summary>
        /// The three distances form bands: beyond startFollowDistance the dog walks to the player,
        /// below moveAwayDistance it backs off, and between moveAwayDistance and stopFollowDistance
        /// it halts. Keep moveAwayDistance below stopFollowDistance and that below
        /// startFollowDistance, or the bands overlap.
        /// </summary>
        public float startFollowDistance = 4f;
        public float stopFollowDistance = 2f;
        public float moveAwayDistance = 1.7f;
        private GameObject player;
        private Animator anim;
        private Vector3 lastPosition;

        // Dog Interactions
        [SerializeField] private BoxCollider interactableTriggerBox;
        private Interactable.Interactable interactable;

        [NonSerialized] public NavMeshAgent navMeshAgent;

        // Spawn
        [SerializeField] private bool spawnDetachedDog;

        // Layer handling
        private int layerNumber;

        private void Awake()
        {
            // Registers itself with the scene change manager, which is how DogRepositioner and
            // spawning code find the dog; a second Dog in the scene would replace this reference.
            Singleton<SceneChangeManager>.Instance.dog = this;
            // Remembered so SwitchBackFromInteractableMode can restore the layer after
            // interactable mode set it to 0.
            layerNumber = gameObject.layer;

            player = GameObject.FindWithTag("Player");
            navMeshAgent = GetComponent<NavMeshAgent>();
            anim = GetComponentInChildren<Animator>();
        }

        /// <summary>
        /// Places the dog at the player, or disables following if no player was found.
        /// </summary>
        private void Start()
        {
            if (!player)
            {
                Debug.LogWarning("Dog couldn't find player and won't be able to follow.");
                follow = false;
            }
            else
            {
                // Set initial dog position
                transform.position = player.transform.position;
            }
            // Seeding lastPosition here keeps the first Update from reading the placement jump as
            // a walk step.
            lastPosition = transform.position;
        }

        /// <summary>
        /// Splits names like "Hall$L2" into the spawn point name and a single-digit floor level;
        /// with no "$L" suffix the FloorLevel group fails and the level counts as 0. Only one digit
        /// is captured, so "$L12" reads as level 1.
        /// </summary>
        private static readonly Regex SpawnPointNameWithFloorLevelPattern =
            new("(?<SpawnPointName>[\\w\\s\\d_]+)(\\$L(?<FloorLevel>\\d))?", RegexOptions.Compiled);

        /// <summary>
        /// Controls the dog's movement, following the player and adjusting its position.
        /// </summary>
        private void Update()
        {
            // A disabled agent means the dog is hidden or placed by hand; SetDestination would
            // fail here, and skipping also leaves the animator untouched.
            if (!navMeshAgent.enabled)
            {
                return;
            }

            var dogPosition = transform.position;

            if (follow)
            {
                // Update dereferences player without a null check when follow is true; Start
                // clears follow when no player exists, so re-enabling follow without a player
                // throws here.
                var distance = Vector3.Distance(dogPosition, player.transform.position);

                // Only follow when dog is too far away.
                if (distance > startFollowDistance)
                {
                    var vector = player.transform.position - dogPosition;
                    // dogPosition + (player - dog) is simply the player's position, so the dog
                    // heads straight at the player.
                    var targetPosition = dogPosition + vector;
                    navMeshAgent.SetDestination(targetPosition);
                }

                // only walk away when player is too close.
                if (distance < moveAwayDistance)
                {
                    var vector = player.transform.position - dogPosition;
                    // Mirrors the player's position through the dog, e.g. dog at (0,0,0) and
                    // player at (1,0,0) sends the dog toward (-1,0,0).
                    var targetPosition = dogPosition - vector;
                    navMeshAgent.SetDestination(targetPosition);
                }

                if (distance < stopFollowDistance && distance > moveAwayDistance)
                {
                    // Targeting its own position halts the agent; in the gaps between bands
                    // (exactly on a threshold, or between stopFollowDistance and
                    // startFollowDistance) the previous destination stays.
                    navMeshAgent.SetDestination(dogPosition);
                }
            }

            // STOP
            if (dogPosition == lastPosition)
            {
                anim.SetBool("isWalking", false);
                return;
            }

            anim.SetBool("isWalking", true);
            var direction = dogPosition - lastPosition;

            anim.AnimateByDirection(
                direction.AsAnimationDirection()
            );

            lastPosition = dogPosition;
        }

        /// <summary>
        /// Spawn behaviour has 2 states:
        ///  - A normal spawn when the spawn point matches the dog's floor level. The position can be given explicitly, otherwise the player's position is used.
        ///  - A detached spawn (if enabled) at the position stored in the game state for the given scene.
        /// Returns true if the dog currently follows the player.
        /// </summary>
        public bool Spawn(string sceneName, string spawnPointName, Vector3? spawnPosition = null)
        {
            if (AllowedToSpawn(spawnPointName))
            {
                // An explicit position wins; without one the dog is placed on the player.
                var position = spawnPosition ?? GetPlayerPosition();
                transform.position = position;
                // Activated first, since only an active agent takes a destination.
                gameObject.SetActive(true);
                navMeshAgent.enabled = true;
                // Setting the destination to the spawn point clears any destination left over from
                // before the teleport, which would otherwise make the dog walk away immediately.
                navMeshAgent.SetDestination(position);
                return true;
            }

            // Reached only when the spawn point's floor level differs from the dog's level
            // counter.
            if (spawnDetachedDog)
            {
                var gameState = GameState.Instance;
                // The stored position is used only in the scene it was saved for, and only if one
                // exists; otherwise the dog is hidden.
                if (sceneName.Equals(gameState.DetachedDogScene) && gameState.DetachedDogPosition is not null)
                {
                    transform.position = (Vector3)gameState.DetachedDogPosition;
                    navMeshAgent.enabled = true;
                    gameObject.SetActive(true);
                    // Returns false because a detached dog is placed but does not follow.
                    return false;
                }
            }

            gameObject.SetActive(false);
            return false;
        }

        private static bool AllowedToSpawn(string spawnPointName)
        {
            // "Default" bypasses the floor level check and always spawns the dog.
            if (spawnPointName == "Default")
            {
                return true;
            }

            var floorLevel = ParseFloorLevel(spawnPointName);
            // The counter read from game state is compared with the parsed floor level; a name
            // without "$L" (level 0) matches only while the counter equals 0.
            var dogLevel = GameState.Instance.GetCounterValue("ia/dog/dogLevel");
            return floorLevel == dogLevel;
        }

        private Vector3 GetPlayerPosition()
        {
            return player.transform.position;
        }

        private static int ParseFloorLevel(string spawnPointName)
        {
            var match = SpawnPointNameWithFloorLevelPattern.Match(spawnPointName).Groups["FloorLevel"];
            if (!match.Success)
            {
                return 0;
            }

            // The pattern limits the group to one digit, so Parse cannot overflow here.
            return int.Parse(match.Value);
        }

        /// <summary>
        /// Cancels dog following and allows dog to be interacted with.
        /// </summary>
        public void SwitchToInteractableMode(string id)
        {
            // Layer 0 takes the dog out of its own layer while interactable; the original is
            // restored from layerNumber.
            gameObject.layer = 0;
            follow = false;

            if (interactable == null)
            {
                // Fetched lazily and cached; SwitchBackFromInteractableMode uses this cache, so
                // calling it before this method throws on a null interactable.
                interactable = GetComponent<Interactable.Interactable>();
            }

            interactable.ID = id;
            interactable.enabled = true;
            interactableTriggerBox.enabled = true;
        }

        /// <summary>
        /// Used to reset the dog to it's normal state.
        /// </summary>
        public void SwitchBackFromInteractableMode()
        {
            gameObject.layer = layerNumber;
            interactableTriggerBox.enabled = false;
            interactable.enabled = false;
            follow = true;
        }

        /// <summary>
        /// This enumerator is used to wait for the dog to finish moving.
        /// It waits until the dog is close to its navigation destination.
        /// </summary>
        public IEnumerator WaitForFinishedMovement()
        {
            // Ends once within 0.1 units of the destination. A destination the agent cannot reach
            // keeps this loop, and anything waiting on it, running.
            while (Vector3.Distance(transform.position, navMeshAgent.destination) > 0.1f)
            {
                yield return null;
            }
        }
    }
}
