/*
 * Activates the DogControlGame under the Minigame object, including an inactive one, when a
 * Player-tagged collider enters this trigger.
 */
using BririRel.DogNavigation;
using UnityEngine;

public class ActivateMinigame : MonoBehaviour {
    private void OnTriggerEnter(Collider other) {
        if (other.CompareTag("Player")) {
            GameObject.Find("Minigame").GetComponentInChildren<DogControlGame>(true).gameObject.SetActive(true);
        }
    }
}
