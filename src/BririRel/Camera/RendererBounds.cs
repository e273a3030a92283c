/*
 * Computes once, in Awake, a world-space box around the MeshColliders in this object's hierarchy
 * and exposes it as bounds, which CameraController reads for its limits. The search is recursive.
 * A node with its own MeshCollider normally ends the descent, unless alwaysIncludeChildren is set.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BririRel.Camera {
    public class RendererBounds : MonoBehaviour {
        [Tooltip("Will continue to traverse through children adding their mesh collider bounds even if a parent already has one")]
        [SerializeField] 
        private bool alwaysIncludeChildren;
        [System.NonSerialized] 
        public Bounds bounds;

        private void Awake()
        {
            // When no MeshCollider is found, a zero-size box at this object's position is used.
            // The box is not recomputed if objects move later.
            bounds = GetObjectBounds(gameObject) ?? new Bounds(transform.position, Vector3.zero);
        }

        private Bounds? GetObjectBounds(GameObject go)
        {
            var bounds = GetMeshColliderBounds(go);
            // Children are visited only when this node has no collider of its own or
            // alwaysIncludeChildren is on.
            if (!bounds.HasValue || alwaysIncludeChildren)
            {
                var childBounds = new List<Bounds>();
                foreach (Transform child in go.transform)
                {
                    var tmpBounds = GetObjectBounds(child.gameObject);
                    if (tmpBounds.HasValue)
                    {
                        childBounds.Add(tmpBounds.Value);
                    }
                }

                if (childBounds.Count > 0)
                {
                    // Bounds is a struct, so Encapsulate grows the lambda's own copy, which must
                    // be returned for the fold to carry it forward. The Count check above keeps
                    // Aggregate from running on an empty list.
                    var allChildBounds = childBounds.Aggregate((aggregatedBounds, next) =>
                    {
                        aggregatedBounds.Encapsulate(next);
                        return aggregatedBounds;
                    });

                    if (bounds.HasValue)
                    {
                        // Value returns a copy, so it is taken into a local, grown, and written
                        // back.
                        var combinedBounds = bounds.Value;
                        combinedBounds.Encapsulate(allChildBounds);
                        bounds = combinedBounds;
                    }
                    else
                    {
                        bounds = allChildBounds;
                    }
                }
            }

            return bounds;
        }

        /// <summary>
        /// Only mesh colliders count; renderers are ignored.
        /// </summary>
        private static Bounds? GetMeshColliderBounds(GameObject go)
        {
            var meshCollider =  go.GetComponent<MeshCollider>();
            if (meshCollider != null)
            {
                return meshCollider.bounds;
            }
            
            return null;
        }
        
        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.cyan;
            // Before Awake has run, as in edit mode, bounds holds its default value, centered at
            // the world origin.
            Gizmos.DrawSphere(bounds.center, 0.1f);
            Gizmos.DrawWireCube(bounds.center, bounds.size);
        }
    }
}
