/*
 * Handles a rock hitting something: it starts impact particles and sound, damages and shakes the
 * player if the hit object carries `Health`, announces the impact through a static event, and
 * tells the parent `Rock` to return to the pool. Enabling the collider starts its dust trail and
 * falling sound, which happens each time the pool activates the rock.
 */
using BririRel.Audio;
using BririRel.MainCharacter;
using System.Collections.Generic;
using UnityEngine;

namespace BririRel.CollapseMinigame
{
    public class RockCollider : MonoBehaviour
    {
        [SerializeField]
        private ParticleSystem collisionParticleSystem;
        [SerializeField]
        private ParticleSystem playerCollisionParticleSystem;
        [SerializeField]
        private ParticleSystem dustTrailParticleSystem;

        [SerializeField]
        private string stoneFallingAudioName;
        [SerializeField]
        private List<string> stoneBreakingAudioNames = new() { "stone_breaking" };

        private Rock rockParent;

        /// <summary>
        /// Static, so listeners receive every rock's impact position and whether it counted as a
        /// direct player hit.
        /// </summary>
        public static event System.Action<Vector3, bool> OnRockCollide;
        /// <summary>
        /// True once the impact particles and their children are no longer alive; `Rock` waits on
        /// this before deactivating.
        /// </summary>
        public bool FinishedAnimation => !collisionParticleSystem.IsAlive(true);

        void Awake()
        {
            // Requires the collider to be a direct child of the object that carries `Rock`.
            rockParent = transform.parent.GetComponent<Rock>();
        }

        void OnEnable()
        {
            dustTrailParticleSystem.Play();

            if (!stoneFallingAudioName.IsNullOrEmpty())
            {
                AudioManager.Instance.Play(stoneFallingAudioName);
            }
        }

        // Update is called once per frame
        void Update()
        {
            // A rock that fell below ground level without colliding is faded out over zero
            // seconds.
            if (transform.position.y < 0)
            {
                rockParent.ReturnToPool(0, false);
            }
        }

        private void OnCollisionEnter(Collision other)
        {
            // Play particle system for colliding
            collisionParticleSystem.Play(true);
            dustTrailParticleSystem.Stop(true, ParticleSystemStopBehavior.StopEmitting);

            // `Random.Range` with ints excludes the upper bound, so any name in the list can be
            // picked; the list must hold at least one name.
            AudioManager.Instance.Play(stoneBreakingAudioNames[Random.Range(0, stoneBreakingAudioNames.Count)]);

            Health health = other.gameObject.GetComponent<Health>();

            // Only objects carrying `Health` count as the player.
            bool hitPlayer = health != null;
            // Taken before the hit refreshes invincibility below: a hit that counts is direct.
            bool directHit = hitPlayer && !health.Invincible;
            
            if (hitPlayer) {
                health.TryReduceHealth(1);
                // Damage effects play only when the player is not invincible after the damage
                // attempt.
                if (!health.Invincible)
                {
                    playerCollisionParticleSystem.Play();
                    other.gameObject.GetComponent<Player>().TookDamage();
                }
                
                // Every hit on the player refreshes one second of invincibility, including hits
                // that landed during invincibility.
                health.SetInvincibleForDuration(1);
            }

            OnRockCollide?.Invoke(transform.position, directHit);

            // Player hits fade out faster (0.1 s) than ground hits (0.6 s).
            rockParent.ReturnToPool(hitPlayer ? 0.1f : 0.6f, false);
        }
    }
}
