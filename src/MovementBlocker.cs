/*
 * Toggles the player-context flag that redirects movement input to interaction.
 */
using BririRel.State;
using UnityEngine;

public class MovementBlocker : MonoBehaviour {
    public void BlockMovement(bool block) {
        InputStateManagerPlayerContext.Instance.redirectMovementToInteract = block;
    }
}
