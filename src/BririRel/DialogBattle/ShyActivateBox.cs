/*
 * A trigger area that switches any ShyProjectile entering it into its Activating state; other
 * colliders are ignored.
 */
using UnityEngine;

namespace BririRel.DialogBattle {
    public class ShyActivateBox : MonoBehaviour {
        private void OnTriggerEnter2D(Collider2D other) {
            var shy = other.GetComponent<ShyProjectile>();
            if(shy == null)
                return;
            
            shy.Activate();
        }
    }
}
