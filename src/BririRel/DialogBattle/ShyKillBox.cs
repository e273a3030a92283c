/*
 * A trigger area that deactivates a ShyProjectile as it leaves, unless that projectile has already
 * hit the player.
 */
using UnityEngine;

namespace BririRel.DialogBattle {
    public class ShyKillBox : MonoBehaviour {
        private void OnTriggerExit2D(Collider2D other) {
            var shy = other.GetComponent<ShyProjectile>();
            if(shy == null)
                return;
            
            if(!shy.HitPlayer)
                shy.Destroy();
        }
    }
}
