/*
 * A hittable segment of a CircleProjectile. When a player projectile strikes it, it plays its
 * effect, hides, and hands over to the parent's next segment. Its components are fetched lazily on
 * the first visibility change.
 */
using BririRel.Audio;
using UnityEngine;

namespace BririRel.DialogBattle {
    [RequireComponent(typeof(CapsuleCollider2D), typeof(SpriteRenderer))]
    public class CircleShootable : MonoBehaviour {
        public ParticleSystem destroyParticleSystem;
        public ParticleSystem playerHitParticleSystem;
        private SpriteRenderer sprite;
        private CapsuleCollider2D col;
        private CircleProjectile parent;
        /// <summary>
        /// Runs on demand from ToggleSpriteVisibility rather than in Awake.
        /// </summary>
        private void Initialize() {
            sprite = GetComponent<SpriteRenderer>();
            col    = GetComponent<CapsuleCollider2D>();
            parent = GetComponentInParent<CircleProjectile>();
        }
        private void OnCollisionEnter2D(Collision2D other) {
            if (other.gameObject.CompareTag("PlayerProjectile")) {
                if (destroyParticleSystem) {
                    destroyParticleSystem.Play(); 
                }
                other.gameObject.SetActive(false);
                // This call also runs Initialize if needed, so parent is set before the next line
                // uses it; disabling the collider stops further hits on this segment.
                ToggleSpriteVisibility(false);
                parent.ActivateNextProjectile();

                AudioManager.Instance.Play("battle_shot_collision");
            }

        }
        public void ToggleSpriteVisibility(bool visible) {
            if (!sprite)
            {
                Initialize();
            }

            sprite.enabled = visible;
            col.enabled    = visible;
        }

        public void MoveTowardsCenter(Transform t, float stepSize) {
            // Moves at most stepSize toward t without overshooting it.
            transform.position = Vector3.MoveTowards(transform.position, t.position, stepSize);
        }

        public void PlayPlayerHitEffect() { 
            if (playerHitParticleSystem) {
                playerHitParticleSystem.Play();
            }
        }
    }
}
