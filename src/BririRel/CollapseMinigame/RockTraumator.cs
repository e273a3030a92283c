/*
 * Shakes the camera when any rock lands: a direct player hit adds a fixed amount of trauma, and
 * other impacts add more the closer they land to this object on the ground plane. It subscribes to
 * the static impact event on `Awake` and unsubscribes on destroy.
 */
using UnityEngine;

namespace BririRel.CollapseMinigame
{
    public class RockTraumator : MonoBehaviour
    {
        public float maxTrauma = .4f;
        public float cutoffDistance = 5f;

        private void Awake()
        {
            // The event is static, so the handler must be removed in `OnDestroy` or it would keep
            // being called after this component is removed.
            RockCollider.OnRockCollide += AddTrauma;
        }

        /* Methods */
        private void AddTrauma(Vector3 origin, bool directHit)
        {
            float shake;
            if (directHit)
            {
                // With the default `maxTrauma` of 0.4 this adds 0.6 trauma.
                shake = 1.5f;
            } else
            {
                Vector3 playerFlatPos = transform.position;
                playerFlatPos.y = 0;
                origin.y = 0;
                float distance = (playerFlatPos - origin).magnitude;

                // Falls off linearly with distance, e.g. with cutoff 5 a rock 2.5 away gives 0.5
                // and anything 5 or further gives 0.
                shake = Mathf.InverseLerp(cutoffDistance, 0, distance);
            }

            if(UnityEngine.Camera.main != null) {
                // Looks for `ShakeCamera` on the main camera or one of its parents and adds to its
                // trauma.
                UnityEngine.Camera.main.GetComponentInParent<ShakeCamera>().Trauma += shake * maxTrauma;
            }
        }

        private void OnDestroy()
        {
            RockCollider.OnRockCollide -= AddTrauma;
        }
    }
}
