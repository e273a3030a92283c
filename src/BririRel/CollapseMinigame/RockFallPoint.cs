/*
 * Spawns one rock per interval at a fixed offset from the region's position, as long as a downward
 * ray from the region itself hits layer 16 within 20 units. The offset is either taken as set or,
 * when chosen, reduced to its direction scaled to the rock radius; it is computed in `OnValidate`
 * for the editor and again in `Start` once the rock radius is known at runtime.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BririRel.CollapseMinigame
{
    [RequireComponent(typeof(ObjectPool))]
    public class RockFallPoint : RockFallRegion
    {
        [SerializeField]
        private Vector2 spawnOffset;

        /// <summary>
        /// When set, only the direction of `spawnOffset` is kept and its length becomes the rock
        /// radius.
        /// </summary>
        [SerializeField]
        private bool offsetDistanceBasedOnRock;

        /// <summary>
        /// Offset in world axes, added without applying the region's rotation.
        /// </summary>
        private Vector3 _spawnOffset;


        protected override void OnValidate()
        {
            base.OnValidate();

            if (offsetDistanceBasedOnRock)
            {
                // E.g. offset (3, 4) with radius 0.5 gives (0.3, 0, 0.4); a zero offset stays
                // zero.
                Vector2 offset = spawnOffset.normalized * RockRadius;
                _spawnOffset = new Vector3(offset.x, 0, offset.y);
                return;
            }

            _spawnOffset = new Vector3(spawnOffset.x, 0, spawnOffset.y);
        }

        protected override void Start()
        {
            base.Start();

            if (offsetDistanceBasedOnRock)
            {
                Vector2 offset = spawnOffset.normalized * RockRadius;
                _spawnOffset = new Vector3(offset.x, 0, offset.y);
                return;
            }

            _spawnOffset = new Vector3(spawnOffset.x, 0, spawnOffset.y);
        }

        protected override IEnumerator SpawnRocks()
        {
            while (true)
            {
                // Spawns a single rock each round; `spawnAmount` is not used here.
                Vector3 spawnPosition = transform.position + _spawnOffset;

                // The ground check runs from the region's position, not from the offset spawn
                // point.
                var hit = Physics.Raycast(
                    transform.position,
                    Vector3.down, 20f,
                    layerMask: 1 << 16
                );

                DrawRaycast(transform.position, spawnPosition, hit);

                if (hit)
                {
                    SpawnRock(spawnPosition);
                }

                yield return new WaitForSeconds(spawnInterval + Random.Range(0f, spawnIntervalVariance));
            }
        }

        /// <summary>
        /// Draws the ground ray, coloured by whether it hit, plus grey lines from the spawn point
        /// to the region and straight down, each kept for one second.
        /// </summary>
        private void DrawRaycast(Vector3 raycastStart, Vector3 spawnPosition, bool hit, int length = 20)
        {
            Debug.DrawLine(raycastStart, raycastStart + Vector3.down * length, hit ? Color.cyan : Color.red, 1);
            Debug.DrawLine(spawnPosition, transform.position, Color.grey, 1);
            Debug.DrawLine(spawnPosition, spawnPosition + Vector3.down * length, Color.grey, 1);
        }
    }
}
