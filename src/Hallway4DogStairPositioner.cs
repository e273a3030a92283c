/*
 * Switches the dog between riding in the bag and running on its own as the player enters or leaves
 * this trigger. Each switch first locks input in the Animation state and fades through
 * SceneChangeManager. It then moves or reactivates the dog through the sibling DogRepositioner and
 * sets the ia/hw4_dog/in_bag flag. Finally it fades back and restores the earlier input state.
 * Both coroutines write previousState only when input is not already in Animation, so overlapping
 * switches restore the state from before the first one.
 */
using System.Collections;
using System.Collections.Generic;
using BririRel;
using BririRel.MainCharacter;
using BririRel.SceneChange;
using BririRel.Serialization.Schema;
using BririRel.State;
using UnityEngine;

public class Hallway4DogStairPositioner : MonoBehaviour {
    [SerializeField]
    private Transform bagSwitcher;

    private DogRepositioner dogPositioner;

    /// <summary>
    /// The state before the first of overlapping fades, given back by each of them at its end.
    /// </summary>
    private InputState previousState;

    private void Awake() {
        dogPositioner = GetComponent<DogRepositioner>();
    }

    private void OnTriggerEnter(Collider col) {
        if (col.gameObject.CompareTag("Player")) {
            StartCoroutine(FadeAndSwitchToBagMode());
        }
    }

    private void OnTriggerExit(Collider col) {
        if (col.gameObject.CompareTag("Player")) {
            StartCoroutine(FadeAndSwitchToRunningMode());
        }
    }

    private IEnumerator FadeAndSwitchToBagMode() {
        if (InputStateManager.Instance.State != InputState.Animation) {
            previousState = InputStateManager.Instance.State;
        }
        InputStateManager.Instance.State = InputState.Animation;
        yield return Singleton<SceneChangeManager>.Instance.CheckFadeRoutineAndStart(1f, 0.75f);
        // The dog is placed at the bag switcher before it is deactivated. When running mode
        // reactivates it, the dog reappears there.
        dogPositioner.PutDogAtPosition(bagSwitcher.position);
        dogPositioner.SetDogActive(false);
        GameState.Instance.ExecuteDefines(new Definitions {
            flagDefinition = new Dictionary<string, bool> { ["ia/hw4_dog/in_bag"] = true }
        });
        // The dog and the flag change only between the two fade calls, after the first fade has
        // finished yielding.
        yield return Singleton<SceneChangeManager>.Instance.CheckFadeRoutineAndStart(0f, 0.75f);
        InputStateManager.Instance.State = previousState;
    }

    private IEnumerator FadeAndSwitchToRunningMode() {
        if (InputStateManager.Instance.State != InputState.Animation) {
            previousState = InputStateManager.Instance.State;
        }
        InputStateManager.Instance.State = InputState.Animation;
        yield return Singleton<SceneChangeManager>.Instance.CheckFadeRoutineAndStart(1f, 0.75f);
        // Running mode only reactivates the dog and does not reposition it. Its position is the
        // one set on entry.
        dogPositioner.SetDogActive(true);
        GameState.Instance.ExecuteDefines(new Definitions {
            flagDefinition = new Dictionary<string, bool> { ["ia/hw4_dog/in_bag"] = false }
        });
        yield return Singleton<SceneChangeManager>.Instance.CheckFadeRoutineAndStart(0f, 0.75f);
        InputStateManager.Instance.State = previousState;
    }
}
