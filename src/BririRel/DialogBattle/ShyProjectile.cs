/*
 * A pooled enemy projectile whose motion depends on which way the player faces. It approaches the
 * player in its Entry state until ShyActivateBox switches it to Activating. From then on, each
 * physics step re-checks the state: it turns Shy and moves away when its Direction matches the
 * player's currentDirection, and turns Unshy and approaches otherwise.
 * BattleBoxManager.ShyDestruct sends every enabled one into Retreat, where it only moves away, and
 * ShyKillBox removes those that leave without hitting the player.
 */
using System;
using BririRel.Audio;
using UnityEngine;

namespace BririRel.DialogBattle {
    [RequireComponent(typeof(SpriteRenderer))]
    public class ShyProjectile : EnemyProjectile {
        [Header("Sprites & Colors")]
        [SerializeField]
        private Sprite entrySprite;
        [SerializeField]
        private Sprite unshySprite;
        [SerializeField]
        private Sprite shySprite;
        [SerializeField]
        private Color entryColor = Color.grey;
        [SerializeField]
        private Color unshyColor = Color.white;
        [SerializeField]
        private Color shyColor = Color.magenta;
        /// <summary>
        /// Cleared by ResetProjectile on each enable and set by a Player collision; ShyKillBox
        /// reads it.
        /// </summary>
        public bool HitPlayer { get; private set; } = true;
        protected override float SpeedMultiplier { get; } = 0.25f;
        private ShyState ShyState { get; set; }
        /// <summary>
        /// A negative MoveTowards step pushes away from the target.
        /// </summary>
        private float NegativeSpeedMultiplier { get; } = -0.5f;

        /// <summary>
        /// An editor-time check only; it logs the problem but does not stop play.
        /// </summary>
        private void OnValidate() {
            if (entrySprite == null || unshySprite == null || shySprite == null) {
                Debug.LogError("Missing shy particle sprites");
            }
        }

        protected override void OnEnable() {
            base.OnEnable();
            BattleBoxManager.ActiveShys++;
            // Subscribed while enabled and removed in OnDisable, so only active projectiles react
            // to ShyDestruct.
            BattleBoxManager.ShyDestruct += Retreat;
        }

        /// <summary>
        /// Replaces the base movement entirely. With Speed 4, a 0.02 s step and an override of 1,
        /// Entry and Activating move 0.08 × 1.5 × 0.25 = 0.03 toward the player. Unshy moves 0.02
        /// toward it, Shy 0.04 away, and Retreat 0.06 away.
        /// </summary>
        protected override void FixedUpdate() {
            UpdateState();
            float stepSize = Speed * Time.fixedDeltaTime; 
            switch (ShyState) {
                case ShyState.Entry:
                case ShyState.Activating:
                    stepSize *= 1.5f;
                    goto case ShyState.Unshy;
                case ShyState.Unshy:
                    stepSize *=  SpeedMultiplier * SpeedMultiplierOverride;
                    break;
                case ShyState.Retreat:
                    stepSize *= 1.5f;
                    goto case ShyState.Shy;
                case ShyState.Shy:
                    stepSize *=  NegativeSpeedMultiplier * SpeedMultiplierOverride;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            transform.position = Vector3.MoveTowards(transform.position, Target.position, stepSize);
        }

        public void Activate() {
            ShyState = ShyState.Activating;
            // Resolves Activating at once to Shy or Unshy and sets the matching sprite.
            UpdateState();
        }

        public void Retreat() {
            ShyState = ShyState.Retreat;
            // UpdateState leaves Retreat untouched, so the projectile keeps moving away until it
            // is disabled.
            UpdateSprite();
        }

        public void Destroy() {
            gameObject.SetActive(false);
        }
        protected override void OnDisable() {
            base.OnDisable();
            BattleBoxManager.ActiveShys--;
            BattleBoxManager.ShyDestruct -= Retreat;
            // Returning to Entry means the next use from the pool starts with the entry look.
            ShyState = ShyState.Entry;
            UpdateSprite();
        }

        private void UpdateState() {
            switch (ShyState) {
                case ShyState.Activating:
                    ShyState = Direction == Player.currentDirection 
                        ? ShyState.Shy 
                        : ShyState.Unshy;
                    UpdateSprite();
                    break;
                case ShyState.Unshy:
                    // Jumping to Entry leaves the state unchanged; only a match with the player's
                    // direction flips Unshy to Shy.
                    if (Direction != Player.currentDirection) {
                        goto case ShyState.Entry;
                    }
                    ShyState = ShyState.Shy;
                    UpdateSprite();
                    break;
                case ShyState.Shy:
                    // In the same way, Shy stays Shy while the directions match and becomes Unshy
                    // once they differ.
                    if (Direction == Player.currentDirection) {
                        goto case ShyState.Entry;
                    }
                    ShyState = ShyState.Unshy;
                    UpdateSprite();
                    break;
                case ShyState.Entry:
                // Entry waits for Activate, and Retreat is final for this use.
                case ShyState.Retreat:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void UpdateSprite() {
            switch (ShyState) {
                case ShyState.Entry:
                case ShyState.Activating:
                    SpriteRendererComponent.sprite = entrySprite;
                    SpriteRendererComponent.color = entryColor;
                    break;
                case ShyState.Unshy:
                    SpriteRendererComponent.sprite = unshySprite;
                    SpriteRendererComponent.color = unshyColor;
                    break;
                case ShyState.Shy:
                case ShyState.Retreat:
                    SpriteRendererComponent.sprite = shySprite;
                    SpriteRendererComponent.color = shyColor;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        
        protected override void OnCollisionEnter2D(Collision2D other) {
            if (other.gameObject.CompareTag("Player")) {
                // Set before the base handler returns the projectile, so ShyKillBox will not
                // remove it on exit.
                HitPlayer = true;
            }
            base.OnCollisionEnter2D(other);
        }

        protected override void ResetProjectile() {
            base.ResetProjectile();
            HitPlayer = false;
        }
    }
}
