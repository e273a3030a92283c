/*
 * An enemy projectile the player can shoot down. A Player hit deals Damage, while a
 * PlayerProjectile hit plays the destroy effect and the collision sound and deactivates that shot.
 * Both outcomes then send this projectile back toward its pool.
 */
using BririRel.Audio;
using UnityEngine;

namespace BririRel.DialogBattle {
    public class ShootableProjectile : EnemyProjectile
    {
        protected override void OnCollisionEnter2D(Collision2D other) {
            if (other.gameObject.CompareTag("Player")) {
                if(playerHitParticleSystem && !ParticleSystemPlayed) {
                    ParticleSystemPlayed = true;
                    playerHitParticleSystem.Play();
                }
                other.gameObject.GetComponent<BattleBoxPlayer>().Hit(Damage);
            } else if (other.gameObject.CompareTag("PlayerProjectile")) {
                
                if (destroyParticleSystem && !ParticleSystemPlayed) {
                    ParticleSystemPlayed = true;
                    destroyParticleSystem.Play();
                }

                AudioManager.Instance.Play("battle_shot_collision");
                // The player's shot is used up along with this projectile.
                other.gameObject.SetActive(false);
            } else {
                return;
            }
            TryReturnToObjectPool();
        }
    }
}
