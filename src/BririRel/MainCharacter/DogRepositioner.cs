using BririRel.Audio;
using BririRel.Interactable;
using BririRel.SceneChange;
using BririRel.State;

using System.Collections;
using System.Collections.Concurrent;

using UnityEngine;
using UnityEngine.Serialization;

namespace BririRel.MainCharacter
{
    /// <summary>
    /// Event-system facade that looks up the registered dog and moves, places, shows or
    /// reconfigures it. Every public entry logs and returns when no dog is registered.
    /// </summary>
    public class DogRepositioner : MonoBehaviour
    {
        // To use this Component in Unitys EventSystem, these methods cannot be overloaded. If another method with a different signature has to be defined, 
        // create a new System on the EventSystem! Do not remove methods!
        [SerializeField] private bool pauseDialogForTimeDogMoves;

        /// <summary>
        /// Sends the dog after the player towards the specified position.
        /// </summary>
        public void SendDogToPosition(GameObject positionMarker)
        {
            // The marker's position is read once, so later movement of the marker does not
            // redirect the dog.
            var dogReference = Singleton<SceneChangeManager>.Instance.dog;
            if (dogReference == null)
            {
                Debug.LogWarning("Method on DogRepositioner-Component was invoked but dog reference in SceneChangeManager was null.");
                return;
            }

            SendDogToPosition(positionMarker.transform.position, dogReference);
        }

        /// <summary>
        /// Sends the dog after the player towards the specified position.
        /// </summary>
        public void SendDogToPosition(Vector3 position)
        {
            var dogReference = Singleton<SceneChangeManager>.Instance.dog;
            if (dogReference == null)
            {
                Debug.LogWarning("Method on DogRepositioner-Component was invoked but dog reference in SceneChangeManager was null.");
                return;
            }

            SendDogToPosition(position, dogReference);
        }

        public void SendDogToPosition(Vector3 position, Dog dogReference)
        {
            // Following is switched off first, or the next Update would overwrite this destination
            // with one at the player.
            dogReference.follow = false;
            dogReference.navMeshAgent.SetDestination(position);

            if (pauseDialogForTimeDogMoves)
            {
                // Dialog stays paused until WaitForFinishedMovement ends, so an unreachable
                // position blocks dialog indefinitely.
                StartCoroutine(PauseDialogWhileDogIsMoving(dogReference));
            }
        }

        /// <summary>
        /// This enumerator is used when the dog is instructed to reposition to a given position.
        /// It suspends the advancement of dialog until the dog has reached the final destination.
        /// </summary>
        public IEnumerator PauseDialogWhileDogIsMoving(Dog dogReference)
        {
            // Pause and continue are paired; stopping this coroutine in between (for example by
            // disabling this component) leaves dialog paused.
            DialogBlockingAnimation.PauseDialogForAnimation();
            yield return dogReference.WaitForFinishedMovement();
            DialogBlockingAnimation.ContinueDialog();
        }

        /// <summary>
        /// Takes the dog back to its position behind the player.
        /// </summary>
        public void SendDogBackToPlayer()
        {
            var dogReference = Singleton<SceneChangeManager>.Instance.dog;
            if (dogReference == null)
            {
                Debug.LogWarning("Method on DogRepositioner-Component was invoked but dog reference in SceneChangeManager was null.");
                return;
            }

            dogReference.follow = true;
            // Destination is the player's position at call time; after that follow mode keeps
            // retargeting while the player moves.
            dogReference.navMeshAgent.SetDestination(InputStateManagerPlayerContext.Instance.Player.transform.position);

            if (pauseDialogForTimeDogMoves)
            {
                StartCoroutine(PauseDialogWhileDogIsMoving(dogReference));
            }
        }

        #region Methods for teleporting dog
        /// <summary>
        /// Puts the dog at the position of the GameObject
        /// </summary>
        public void PutDogAtPosition(GameObject positionMarker)
        {
            var dogReference = Singleton<SceneChangeManager>.Instance.dog;
            if (dogReference == null)
            {
                Debug.LogWarning("Method on DogRepositioner-Component was invoked but dog reference in SceneChangeManager was null.");
                return;
            }

            PutDogAtPosition(positionMarker.transform.position, dogReference);
        }

        /// <summary>
        /// Puts the dog at the given position.
        /// </summary>
        public void PutDogAtPosition(Vector3 position)
        {
            var dogReference = Singleton<SceneChangeManager>.Instance.dog;
            if (dogReference == null)
            {
                Debug.LogWarning("Method on DogRepositioner-Component was invoked but dog reference in SceneChangeManager was null.");
                return;
            }

            PutDogAtPosition(position, dogReference);
        }

        /// <summary>
        /// Only the transform is moved, not the NavMeshAgent, so with an enabled agent the dog may
        /// settle back onto the mesh or keep its old destination.
        /// </summary>
        private void PutDogAtPosition(Vector3 position, Dog reference)
        {
            reference.transform.position = position;
        }

        public void SetDogActive(bool active)
        {
            var dogReference = Singleton<SceneChangeManager>.Instance.dog;
            if (dogReference == null)
            {
                Debug.LogWarning("Method on DogRepositioner-Component was invoked but dog reference in SceneChangeManager was null.");
                return;
            }

            // Deactivating stops Update and any coroutine running on the dog.
            dogReference.gameObject.SetActive(active);
        }
        #endregion

        #region Methods for repositioning the dog interaction state
        /// <summary>
        /// Changes to interactable mode with the given id.
        /// </summary>
        /// <param name="id"></param>
        public void ChangeToInteractableMode(string id)
        {
            var dogReference = Singleton<SceneChangeManager>.Instance.dog;
            if (dogReference == null)
            {
                Debug.LogWarning("Method on DogRepositioner-Component was invoked but dog reference in SceneChangeManager was null.");
                return;
            }

            // The dog stops following and takes this id for its interactable until switched back.
            dogReference.SwitchToInteractableMode(id);
        }

        /// <summary>
        /// Changes back from interactable mode to normal follow mode.
        /// </summary>
        public void ChangeBackFromInteractableMode()
        {
            var dogReference = Singleton<SceneChangeManager>.Instance.dog;
            if (dogReference == null)
            {
                Debug.LogWarning("Method on DogRepositioner-Component was invoked but dog reference in SceneChangeManager was null.");
                return;
            }

            dogReference.SwitchBackFromInteractableMode();
        }

        /// <summary>
        /// Changes the state that decides if the dog follows the player or not.
        /// </summary>
        /// <param name="follow"></param>
        public void ChangeFollowing(bool follow)
        {
            var dogReference = Singleton<SceneChangeManager>.Instance.dog;
            if (dogReference == null)
            {
                Debug.LogWarning("Method on DogRepositioner-Component was invoked but dog reference in SceneChangeManager was null.");
                return;
            }

            // Takes effect on the next Update; setting true with no player found makes Dog.Update
            // throw.
            dogReference.follow = follow;
        }
        #endregion
    }
}
