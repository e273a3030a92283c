/*
 * Spawns rocks at uniformly random points in a disc around the region, shrunk by the rock radius
 * so rocks stay inside the circle. A point is used only when two downward rays, one pushed outward
 * from the centre and one pushed back by the rock radius, both hit layer 16 within 20 units. Each
 * round tries `spawnAmount` points and then waits a randomised interval.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BririRel.CollapseMinigame
{
    [RequireComponent(typeof(ObjectPool))]
    public class RockFallCircle : RockFallRegion
    {
        [SerializeField, Range(0, 10)]
        private float radius = 5;

        /// <summary>
        /// E.g. radius 5 and rock radius 0.5 give 4.5.
        /// </summary>
        private float innerRadius;

        protected override void OnValidate()
        {
            base.OnValidate();
            innerRadius = radius - RockRadius;
        }

        /// <summary>
        /// Recomputed after `base.Start` sets the rock radius at runtime.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            innerRadius = radius - RockRadius;
        }

        protected override IEnumerator SpawnRocks()
        {
            while (true)
            {
                for (int i = 0; i < spawnAmount; i++)
                {
                    // Pick random position inside the extends
                    Vector2 point = Random.insideUnitCircle * innerRadius;
                    Vector3 offset = new(point.x, 0, point.y);
                    Vector3 spawnPosition = transform.TransformPoint(offset);

                    // A point exactly at the centre normalises a zero vector, so the first ray
                    // starts at the spawn point itself.
                    Vector3 fromCenter = Vector3.Normalize(spawnPosition - transform.position);

                    var hit1 = Physics.Raycast(
                        spawnPosition + fromCenter * RockRadius,
                        Vector3.down, 20f,
                        layerMask: 1 << 16
                    );

                    // Uses the world back direction regardless of the region's rotation.
                    var hit2 = Physics.Raycast(
                        spawnPosition + Vector3.back * RockRadius,
                        Vector3.down, 20f,
                        layerMask: 1 << 16
                    );

                    DrawRaycast(spawnPosition, fromCenter, hit1, hit2);

                    // Both rays must hit, otherwise that attempt spawns nothing.
                    if (hit1 && hit2)
                    {
                        SpawnRock(spawnPosition);
                    }
                }
                yield return new WaitForSeconds(spawnInterval + Random.Range(0f, spawnIntervalVariance));
            }
        }
    }
}
