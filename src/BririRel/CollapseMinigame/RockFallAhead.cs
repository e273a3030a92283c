/*
 * Spawns rocks at random points in a rectangle around the region's position, rotated with the
 * region. A point is used only when two downward rays, one shifted sideways toward the nearer side
 * edge and one shifted back by the rock radius, both hit layer 16 within 20 units. Each round
 * tries `spawnAmount` points, then waits the base interval plus a random variance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BririRel.CollapseMinigame
{
    [RequireComponent(typeof(ObjectPool))]
    public class RockFallAhead : RockFallRegion
    {
        [SerializeField]
        private Vector2 extend = new Vector2(5, 2);

        /// <summary>
        /// Half-size of the spawn rectangle with the side extent shrunk by the rock radius, e.g.
        /// extend (5, 2) and radius 0.5 give (4.5, 2); the depth is not shrunk.
        /// </summary>
        private Vector2 innerSize;

        protected override void OnValidate()
        {
            base.OnValidate();

            innerSize = extend - new Vector2(RockRadius, 0);
        }

        /// <summary>
        /// Recomputed after `base.Start`, which reads the rock radius at runtime.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            // OncCollision size is needed, extend - rockRadius
            innerSize = extend - new Vector2(RockRadius, 0);
        }

        protected override IEnumerator SpawnRocks()
        {
            while (true)
            {
                for (int i = 0; i < spawnAmount; i++)
                {
                    // Pick random position inside the extends
                    Vector3 offset = new Vector3
                    {
                        x = Random.Range(-innerSize.x, innerSize.x),
                        y = 0,
                        z = Random.Range(-innerSize.y, innerSize.y)
                    };

                    Vector3 spawnPosition = transform.TransformPoint(offset);

                    // Points outward toward the side the offset lies on; an offset of exactly 0
                    // counts as left.
                    Vector3 direction =
                        transform.rotation
                        * (offset.x > 0 ? Vector3.right : Vector3.left);

                    var hit1 = Physics.Raycast(
                        spawnPosition + direction * RockRadius,
                        Vector3.down, 20f,
                        layerMask: 1 << 16
                    );

                    // This ray uses the world back direction, not the region's rotated back.
                    var hit2 = Physics.Raycast(
                        spawnPosition + Vector3.back * RockRadius,
                        Vector3.down, 20f,
                        layerMask: 1 << 16
                    );

                    DrawRaycast(spawnPosition, direction, hit1, hit2);

                    // A point is skipped unless both rays find ground, so it spawns nothing that
                    // round rather than retrying.
                    if (hit1 && hit2)
                    {
                        SpawnRock(spawnPosition);
                    }
                }
                // E.g. interval 0.3 and variance 0.2 give a wait between 0.3 and 0.5 seconds.
                yield return new WaitForSeconds(spawnInterval + Random.Range(0f, spawnIntervalVariance));
            }
        }
    }

}
