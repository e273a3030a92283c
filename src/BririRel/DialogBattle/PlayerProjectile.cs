/*
 * Moves a shot along Direction at Speed each frame and deactivates it after DistanceToLive;
 * OnDisable resets the travelled distance so a reused object gets its full range again.
 */
using UnityEngine;

namespace BririRel.DialogBattle
{
    public class PlayerProjectile : MonoBehaviour
    { 
        private float traveledDistance = 0f;
        public Vector3 Direction { get; set; }
        public float Speed { get; set; }
        public float DistanceToLive { get; set; }

        private void Update()
        {
            float step = Speed * Time.deltaTime;
            traveledDistance += step;

            transform.position = transform.position + Direction * step;

            if (traveledDistance > DistanceToLive) {
                gameObject.SetActive(false);
            }
        }

        private void OnDisable()
        {
            traveledDistance = 0f;
        }
    }
}
