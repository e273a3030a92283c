/*
 * When the player enters, a coroutine samples movement input on each fixed update and changes
 * scene once the input has pointed the configured way for more than 0.11 seconds in a row; leaving
 * the trigger stops that coroutine. The change plays a door sound and sets the destination's
 * "entered" flag in GameState if it is not yet set. It then asks SceneChangeManager to place the
 * player at the named spawn point. The room-name helpers show the destination name on the HUD only
 * in the default input state.
 */
using UnityEngine;
using BririRel.SceneChange;
using BririRel.Serialization.Schema;
using BririRel.State;
using BririRel.Audio;
using BririRel.HUD;
using System.Collections;

namespace BririRel.Environment {
    /// <summary>
    /// This trigger sends a message to the level manager where the player should be sent to.
    /// </summary>
    [RequireComponent(typeof(Collider))]
    public class SceneChangeTrigger : MonoBehaviour {
        /// <summary>
        /// With a fixed timestep of 0.02 s, the counter first exceeds this on the sixth matching
        /// step, because 0.12 &gt; 0.11.
        /// </summary>
        private const float SecondsToDelayRoomChange = 110f / 1000f;

        /// <summary>
        /// A single instance is shared by every trigger, since this yield instruction holds no
        /// per-use data.
        /// </summary>
        private static WaitForFixedUpdate waitForFixedUpdate = new WaitForFixedUpdate();
        /// <summary>
        /// Not cleared when a new coroutine starts, so time left from an earlier stay counts toward
        /// the next one until input stops or turns away.
        /// </summary>
        private float secondsFacingDoor = 0;

        public string destinationSceneName;
        public string destinationSceneSpawnName;
        public Direction direction;
        private Coroutine waitAMomentAndChangeSceneRoutine;

        private void OnTriggerEnter(Collider other) {
            // With Direction.None, any input direction satisfies the check in the coroutine, so
            // the trigger still works and only a warning is logged.
            if (direction == Direction.None) {
                Debug.LogWarning("SceneChangeTrigger to '" + destinationSceneName + "'/'" +destinationSceneSpawnName+"' has no direction defined. Any walking direction of the player is applicable for room change. Please define a direction.");
            }

            if (other.gameObject.CompareTag("Player")) {
                // The handle lets OnTriggerExit stop this delay; entering again overwrites it with
                // the new routine.
                waitAMomentAndChangeSceneRoutine = StartCoroutine(WaitAMomentAndChangeScene());
            }
        }
        
        public void ChangeScene() {
            AudioManager.Instance.Play("door_open");

            // The flag key is RoomName's prefix plus the scene name, the same key RoomName reads
            // to choose between the real name and the unknown-room text.
            if (!GameState.Instance.GetFlagValue(RoomName.stateIdentifierBeginning + destinationSceneName)) {
                // if room not know yet, remember 
                ChangeGameStateToRememberEnteredRoom();
            }

            SceneChangeManager.Instance.MovePlayerToOtherScene(destinationSceneName, destinationSceneSpawnName);
        }

        private void OnTriggerExit(Collider other) {
            if (other.gameObject.CompareTag("Player")) {
                Debug.Log("Left scene change trigger that leads to" + destinationSceneName);
                // Null if the player left without having started a routine here.
                if (waitAMomentAndChangeSceneRoutine != null) { 
                    StopCoroutine(waitAMomentAndChangeSceneRoutine);
                }
            }
        }

        private void ChangeGameStateToRememberEnteredRoom() {
            var newStateMessage = new Definitions();
            newStateMessage.flagDefinition.Add(RoomName.stateIdentifierBeginning+destinationSceneName, true);
            GameState.Instance.ExecuteDefines(newStateMessage);
        }

        public void ShowRoomNameOnHUD() {
            // In any other input state, such as dog navigation, the name is not shown.
            if (InputStateManagerPlayerContext.Instance.PlayerState == PlayerInputState.Default) {
                InputStateManagerPlayerContext.Instance.RoomName.DisplayRoomName(destinationSceneName);
            }
        }

        public void DeactivateRoomName() {
            InputStateManagerPlayerContext.Instance.RoomName.Deactivate();
        }

        /// <summary>
        /// This coroutine is delaying the scene change while checking if 
        /// the given direction is correct.
        /// This is done, so that the player is able to change the direction if she input was not what was intended.
        /// </summary>
        private IEnumerator WaitAMomentAndChangeScene()
        {
            while(true)
            {
                var axisH = Input.GetAxis("Horizontal");
                var axisV = Input.GetAxis("Vertical");
                // A dead zone of 0.01 on each axis counts as no input and resets the timer.
                if (Mathf.Abs(axisH) > 0.01 || Mathf.Abs(axisV) > 0.01)
                {
                    // Horizontal input is mapped to x and vertical input to z before converting it
                    // to a direction.
                    Direction currentInputDirection = new Vector3(axisH, 0, axisV).AsAnimationDirection();
                    if (currentInputDirection == direction || direction == Direction.None) {
                        // The loop runs once per fixed update, so each pass adds one fixed
                        // timestep.
                        secondsFacingDoor += Time.fixedDeltaTime;
                        if (secondsFacingDoor > SecondsToDelayRoomChange) {
                            ChangeScene();
                            // Ending the coroutine here makes ChangeScene run only once per
                            // routine.
                            yield break;
                        }
                    }
                    else {
                        secondsFacingDoor = 0;
                    }
                }
                else
                {
                    secondsFacingDoor = 0;
                }
                yield return waitForFixedUpdate;
            }
        }
    }
}
