/*
 * Gives the battle shield a recoil on each collision: it snaps down by pushBackDistance in local
 * y, adds traumaOnHit to the camera shake, then eases back to its starting local position. The
 * rest position is read once in Start and restored on disable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BririRel.DialogBattle {
    public class Shield : MonoBehaviour {
        [SerializeField] 
        private float pushBackDistance = 0.05f;
        /// <summary>
        /// SmoothDamp's smooth time, in seconds, for the return.
        /// </summary>
        private float returnSpeed = 0.3f;
        [SerializeField] 
        private float traumaOnHit;
        [SerializeField]
        private ShakeCamera cameraShake;
        private Vector3 originalPosition;
        private Vector3 currentSpeed;
        private Coroutine runningCoroutine;

        private void Start() {
            originalPosition = transform.localPosition;
        }

        private void OnCollisionEnter2D(Collision2D other) {
            // A new hit replaces a running recoil, so only one coroutine steps the shared speed.
            if (runningCoroutine != null) {
                StopCoroutine(runningCoroutine);
            }
            runningCoroutine = StartCoroutine(PushBack());
        }

        private IEnumerator PushBack() {
            cameraShake.Trauma += traumaOnHit;
            // Cleared so the return starts from rest rather than with velocity left over from an
            // interrupted recoil.
            currentSpeed = Vector3.zero;
            var goal = CalculatePushBackGoal();
            transform.localPosition = goal;
            currentSpeed = Vector3.zero;
            // Eases back each frame until within 0.02 units; with the default drop of 0.05 it
            // starts 0.05 away.
            while ((transform.localPosition - originalPosition).magnitude > 0.02f) {
                transform.localPosition = Vector3.SmoothDamp(transform.localPosition, originalPosition, ref currentSpeed,
                    returnSpeed);
                yield return null;
            }
            //Ensure that shield is back at original position
            transform.localPosition = originalPosition;
        }
        
        private void OnDisable() {
            if (runningCoroutine != null) {
                StopCoroutine(runningCoroutine);
                runningCoroutine = null;
            }
            // Restoring the rest position keeps a re-enabled shield from starting mid-recoil.
            transform.localPosition = originalPosition;
        }

        private Vector3 CalculatePushBackGoal() {
            var goal = originalPosition;
            goal.y -= pushBackDistance;
            return goal;
        }
    }
}
