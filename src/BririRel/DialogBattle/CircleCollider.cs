/*
 * Forms the damaging part of a circle projectile: on contact it hits the player's BattleBoxPlayer
 * with its damage and tells its parent CircleProjectile, which also moves it inward each physics
 * step.
 */
using UnityEngine;

namespace BririRel.DialogBattle
{
    public class CircleCollider : MonoBehaviour
    {
        /// <summary>
        /// Set by CircleProjectile in its Awake.
        /// </summary>
        [System.NonSerialized]
        public int damage;
        
        private CircleProjectile parentCircleProjectile;
        
        private void Awake()
        {
            parentCircleProjectile = GetComponentInParent<CircleProjectile>();
        }

        private void OnCollisionEnter2D(Collision2D other)
        {
            if (other.gameObject.CompareTag("Player"))
            {
                other.gameObject.GetComponent<BattleBoxPlayer>().Hit(damage);
                parentCircleProjectile.PlayerHit();
            }
        }

        public void MoveTowardsCenter(Transform t, float stepSize)
        {
            transform.position = Vector3.MoveTowards(transform.position, t.position, stepSize);
        }
    }
}
