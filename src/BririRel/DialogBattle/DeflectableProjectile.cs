/*
 * An enemy projectile that the player's shield can block. A Player hit deals Damage, while a
 * Shield hit plays the destroy effect and the blocked sound without dealing damage.
 */
using BririRel.Audio;
using UnityEngine;

namespace BririRel.DialogBattle {
    public class DeflectableProjectile : EnemyProjectile {
        protected override void OnCollisionEnter2D(Collision2D other) {
            if (other.gameObject.CompareTag("Player")) {
                if(playerHitParticleSystem && !ParticleSystemPlayed) {
                    ParticleSystemPlayed = true;
                    playerHitParticleSystem.Play();
                }
                other.gameObject.GetComponent<BattleBoxPlayer>().Hit(Damage);
            } else if (other.gameObject.CompareTag("Shield")) {
                if (destroyParticleSystem && !ParticleSystemPlayed) {
                    ParticleSystemPlayed = true;
                    destroyParticleSystem.Play();
                }

                AudioManager.Instance.Play("battle_shot_blocked");
            } else {
                // Any other tag is ignored, and the projectile keeps flying.
                return;
            }
            // The return is delayed while a just-started particle effect plays.
            TryReturnToObjectPool();
        }
    }
}
