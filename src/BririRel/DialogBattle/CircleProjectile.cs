/*
 * Implements a shrinking ring attack. On enable, shootable pieces and the damaging collider are
 * placed DistanceToPlayer units from the center, and each physics step moves them inward while a
 * line ring is redrawn at the current radius. Pieces are revealed one at a time in shuffled order;
 * once all are used the circle is destroyed. A player hit or the destruction plays particles and
 * returns the object to its pool, after a delay while effects still play.
 */
using System.Collections;
using UnityEngine;

namespace BririRel.DialogBattle
{
    public class CircleProjectile : EnemyProjectile
    {
        public int DistanceToPlayer { get; set; }
        
        private CircleShootable[] Shootables { get; set; }
        
        private CircleCollider CircleCollider { get; set; }
        
        private LineRenderer CircleLineRenderer { get; set; }

        private int CurrentIndex { get; set; }

        /// <summary>
        /// One second closes the ring by 0.15 times Speed times the override.
        /// </summary>
        protected override float SpeedMultiplier { get; } = 0.15f;

        protected override void Awake()
        {
            DelayedReturnToObjectPoolTime = 1f;
            SoundName = "battle_shot_" + projectileType;
            
            // Passing true includes inactive children, so pieces hidden by an earlier use are
            // found too.
            Shootables = GetComponentsInChildren<CircleShootable>(true);
            CircleCollider = GetComponentInChildren<CircleCollider>();
            CircleLineRenderer = GetComponent<LineRenderer>();
            CircleLineRenderer.useWorldSpace = false;
            
            CircleCollider.damage = Damage;
        }

        protected override void OnEnable()
        {
            foreach (CircleShootable shootable in Shootables)
            {
                shootable.gameObject.SetActive(true);
            }
            CircleCollider.gameObject.SetActive(true);
            CurrentIndex = 0;
            // Each reuse reveals pieces in a new order; shuffling before ResetProjectile also
            // changes which piece lands in which position.
            Shootables = Shootables.Shuffle();
            ResetProjectile();
            ActivateNextProjectile();

            // Paired with the decrements in OnDisable.
            BattleBoxManager.ActiveProjectiles++;
            BattleBoxManager.ActiveCircles++;
        }

        protected override void FixedUpdate()
        {
            if (Halt)
            {
                return;
            }
            // Per-step distance: Speed 10, override 1 and a 0.02 s step move each piece 0.03
            // units.
            float step = SpeedMultiplier * SpeedMultiplierOverride * Speed * Time.fixedDeltaTime;
            foreach (CircleShootable shootable in Shootables)
            {
                shootable.MoveTowardsCenter(transform, step);
            }
            CircleCollider.MoveTowardsCenter(transform, step);

            // The radius is the collider's distance from the center; it scales the destroy effect
            // and the drawn ring.
            var distance = Vector3.Distance(transform.position, CircleCollider.transform.position);
            destroyParticleSystem.transform.localScale = new Vector3(distance, distance, 1f);
            
            DrawCircle(distance);
        }

        protected override void OnCollisionEnter2D(Collision2D other)
        {
            // Currently there's collision in circle projectiles when you shouldn't be able to hit
        }

        protected override void OnDisable()
        {
            BattleBoxManager.ActiveProjectiles--;
            BattleBoxManager.ActiveCircles--;
            if(destroyParticleSystem) 
                destroyParticleSystem.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            if (playerHitParticleSystem)
                playerHitParticleSystem.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            // The index is clamped to stay inside the array once every piece has been used.
            Shootables[Mathf.Min(CurrentIndex, Shootables.Length-1)].destroyParticleSystem.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            Shootables[Mathf.Min(CurrentIndex, Shootables.Length-1)].playerHitParticleSystem.Stop(true, ParticleSystemStopBehavior.StopEmitting);
        }

        protected override void ResetProjectile()
        {
            Halt = false;
            CircleLineRenderer.enabled = true;
            // Needs at least four pieces: they are turned by 0, -90, -180 and -270 degrees and
            // placed up, right, down and left of the center.
            for (int i = 0; i < 4; i++)
            {
                Transform transform = Shootables[i].transform;
                Vector3 euler = transform.eulerAngles;
                euler.z = -90 * i;
                transform.eulerAngles = euler;
                ResetProjectilePosition(Shootables[i].gameObject, Quaternion.Euler(0,0,-90*i) * Vector3.up);
            }
            // The collider starts above the center, so its distance is the initial radius.
            ResetProjectilePosition(CircleCollider.gameObject, Vector3.up);

            
            foreach (CircleShootable shootable in Shootables)
            {
                shootable.ToggleSpriteVisibility(false);
            }
            
            // No ring is shown until FixedUpdate draws one.
            CircleLineRenderer.positionCount = 0;
        }

        /// <summary>
        /// CurrentIndex counts revealed pieces; a call after all are revealed destroys the circle
        /// instead.
        /// </summary>
        public void ActivateNextProjectile()
        {
            if (CurrentIndex < Shootables.Length)
            {
                Shootables[CurrentIndex].ToggleSpriteVisibility(true);
                CurrentIndex++;
            }
            else
            {
                CircleDestroyed();
            }
        }

        private void ResetProjectilePosition(GameObject projectile, Vector3 direction)
        {
            projectile.transform.position = transform.position + direction * DistanceToPlayer;
        }
        /// <summary>
        /// Uses 361 points so the last repeats the first and the ring closes, starting at 20
        /// degrees and stepping one degree, in local space so it stays centred on the projectile.
        /// </summary>
        private void DrawCircle(float radius)
        {
            int segments = 360;
            CircleLineRenderer.useWorldSpace = false;
            CircleLineRenderer.startWidth = 0.1f;
            CircleLineRenderer.endWidth = 0.1f;
            CircleLineRenderer.positionCount = segments + 1;
            
            float angle = 20f;
            for (int i = 0; i < (segments + 1); i++)
            {
                float x = Mathf.Sin(Mathf.Deg2Rad * angle) * radius;
                float y = Mathf.Cos(Mathf.Deg2Rad * angle) * radius;

                CircleLineRenderer.SetPosition(i, new Vector3(x, y, 0));

                angle += (360f / segments);
            }
        }

        /// <summary>
        /// For example a radius of 3 with Speed 10 and override 1 gives 3 / 1.5 = 2 seconds.
        /// </summary>
        public override float GetTimeLeft()
        {
            // The time left is the remaining radius divided by the closing speed FixedUpdate uses.
            return Vector3.Distance(transform.position, CircleCollider.transform.position) / (Speed * SpeedMultiplier * SpeedMultiplierOverride);
        }

        private void CircleDestroyed()
        {
            CurrentIndex = Mathf.Min(CurrentIndex, Shootables.Length-1);
            destroyParticleSystem.Play();
            TryReturnToObjectPool();
        }

        public void PlayerHit()
        {
            playerHitParticleSystem.Play();
            TryReturnToObjectPool();
        }

        /// <summary>
        /// Returns at once only when no effect on the circle or the indexed piece is playing;
        /// otherwise it defers the return and reports false.
        /// </summary>
        protected override bool TryReturnToObjectPool() {
            if (Shootables[Mathf.Min(CurrentIndex, Shootables.Length-1)].destroyParticleSystem.isPlaying ||
                Shootables[Mathf.Min(CurrentIndex, Shootables.Length-1)].playerHitParticleSystem.isPlaying ||
                playerHitParticleSystem.isPlaying ||
                destroyParticleSystem.isPlaying) {
                StartCoroutine(DelayedReturnToObjectPool());
                return false;
            }

            ReturnToObjectPool();
            return true;
        }

        /// <summary>
        /// Halt stops FixedUpdate from moving the pieces, and the visible piece and ring hide while
        /// effects finish during the delay set in Awake.
        /// </summary>
        protected override IEnumerator DelayedReturnToObjectPool()
        {
            Halt = true;
            
            Shootables[Mathf.Min(CurrentIndex, Shootables.Length-1)].ToggleSpriteVisibility(false);
            CircleLineRenderer.enabled = false;
            yield return new WaitForSeconds(DelayedReturnToObjectPoolTime);
            
            ReturnToObjectPool();
        }
    }
}
