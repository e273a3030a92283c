/*
 * Base for pooled enemy bullets in the dialog battle. Each one moves toward the object tagged
 * Player on every physics step, damages the BattleBoxPlayer it touches, and goes back to the pool
 * by deactivating its GameObject. OnEnable and OnDisable bracket each use. Enabling plays the
 * type's sound, resets flags and visuals and counts the projectile in
 * BattleBoxManager.ActiveProjectiles, while disabling uncounts it and stops its particles. If a
 * hit effect is still playing, the return waits: the projectile halts and hides, then deactivates
 * after DelayedReturnToObjectPoolTime.
 */
using System.Collections;
using BririRel.Audio;
using UnityEngine;

namespace BririRel.DialogBattle {
    public abstract class EnemyProjectile : MonoBehaviour {
        public string projectileType;
        [SerializeField] 
        protected int _damage = 10;
        public virtual int Damage { get => _damage; set => _damage = value; }
        /// <summary>
        /// Set from outside; the movement step and GetTimeLeft scale by Speed.
        /// </summary>
        public float Speed { get; set; }
        public float SpawnTime { get; set; }
        public Direction Direction { get; set; }
        /// <summary>
        /// The step is SpeedMultiplier × SpeedMultiplierOverride × Speed × the fixed delta.
        /// Subclasses change the fixed SpeedMultiplier, and the override can be set from outside.
        /// </summary>
        public virtual float SpeedMultiplierOverride { get; set; } = 1f;
        protected virtual float SpeedMultiplier { get; } = 1f;
        /// <summary>
        /// When true, FixedUpdate skips movement. It is set during a delayed return and cleared on
        /// reset.
        /// </summary>
        public bool Halt { get; set; } = false;
        protected virtual string SoundName { get; set; }
        protected Transform Target { get; set; }
        protected BattleBoxPlayer Player { get; set; }
        
        [SerializeField]
        protected ParticleSystem destroyParticleSystem;
        [SerializeField]
        protected ParticleSystem playerHitParticleSystem;
        
        protected SpriteRenderer SpriteRendererComponent { get; set; }
        protected Collider2D CircleColliderComponent { get; set; }
        /// <summary>
        /// Keeps a hit effect from being restarted by a second collision within one use.
        /// </summary>
        protected bool ParticleSystemPlayed { get; set; }
        

        protected virtual float DelayedReturnToObjectPoolTime { get; set; } = 0.6f;
        protected virtual void Awake() {
            SpriteRendererComponent = GetComponent<SpriteRenderer>(); 
            CircleColliderComponent = GetComponent<Collider2D>();
            // Built from projectileType in Awake, so the type must already be set, for example in
            // the inspector.
            SoundName = "battle_shot_" + projectileType;
        }

        protected virtual void OnEnable() {
            AudioManager.Instance.Play(SoundName);
            ResetProjectile();
            // Paired with the decrement in OnDisable, so the count tracks enabled projectiles.
            BattleBoxManager.ActiveProjectiles++;
        }

        protected virtual void Start() {
            GameObject targetGameObject = GameObject.FindGameObjectWithTag("Player");
            if (targetGameObject != null) {
                Target = targetGameObject.transform;
                Player = targetGameObject.GetComponent<BattleBoxPlayer>();
            } else {
                // Start runs once per object, not on each reuse from the pool. With no Player
                // present, the object is destroyed instead.
                Destroy(gameObject);
            }
        }

        protected virtual void FixedUpdate() {
            if (Halt) {
                return;
            }
            // At Speed 4, with both multipliers at 1 and a fixed step of 0.02 s, the projectile
            // moves 0.08 units per step.
            var stepSize = SpeedMultiplier * SpeedMultiplierOverride * Speed * Time.fixedDeltaTime;
            transform.position = Vector3.MoveTowards(transform.position, Target.position, stepSize);
        }

        protected virtual void OnCollisionEnter2D(Collision2D other) {
            if (other.gameObject.CompareTag("Player")) {
                if(playerHitParticleSystem && !ParticleSystemPlayed) {
                    ParticleSystemPlayed = true;
                    playerHitParticleSystem.Play();
                }
                other.gameObject.GetComponent<BattleBoxPlayer>().Hit(Damage);
            } else {
                // Other tags are ignored here; only contact with the Player ends this projectile.
                return;
            }
            TryReturnToObjectPool();
        }

        protected virtual void OnDisable() {
            BattleBoxManager.ActiveProjectiles--;
            if (destroyParticleSystem) {
                destroyParticleSystem.Stop();
            }
            if (playerHitParticleSystem) {
                playerHitParticleSystem.Stop();
            }
        }

        public virtual float GetTimeLeft() {
            // Distance divided by Speed × SpeedMultiplier: 6 units at speed 4 and multiplier 1
            // gives 1.5.
            return (transform.position - Target.position).magnitude / (Speed * SpeedMultiplier);
        }

        /// <summary>
        /// Return the projectile to its object pool
        /// Will start a coroutine if a particle system is needed and returning to object pool is not feasible right now
        /// </summary>
        /// <returns>Wether return to object pool was successful or not</returns>
        protected virtual bool TryReturnToObjectPool() {
            // The collision handlers call Play just before this, so a hit with a particle system
            // attached normally takes the delayed path.
            if ((destroyParticleSystem != null && destroyParticleSystem.isPlaying) ||
                playerHitParticleSystem != null && playerHitParticleSystem.isPlaying) {
                StartCoroutine(DelayedReturnToObjectPool());
                return false;
            }
            ReturnToObjectPool();
            return true;
        }

        /// <summary>
        ///  Resturns projectile to its respective object pool.
        ///  Can be overridden to, for e.g., call SetActive(false) after some time 
        /// </summary>
        protected virtual void ReturnToObjectPool() {
            gameObject.SetActive(false);
        }

         
        protected virtual IEnumerator DelayedReturnToObjectPool() {
            // Halting and hiding the sprite and collider keep the projectile still, invisible and
            // unhittable while its effect finishes.
            Halt = true;
            if (SpriteRendererComponent != null) {
                SpriteRendererComponent.enabled = false;
            }
            if (CircleColliderComponent != null) {
                CircleColliderComponent.enabled = false;
            }
            yield return new WaitForSeconds(DelayedReturnToObjectPoolTime);
            ReturnToObjectPool();
        }

        protected virtual void ResetProjectile() {
            // Undoes everything the delayed return changed, so a pooled object starts each use
            // visible and moving.
            Halt = false;
            ParticleSystemPlayed = false;
            if (SpriteRendererComponent != null) {
                SpriteRendererComponent.enabled = true;
            }
            if (CircleColliderComponent != null) {
                CircleColliderComponent.enabled = true;
            }
        }
    }
}
