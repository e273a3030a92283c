using System.Collections;

using BririRel.SceneChange;
using BririRel.State;

using UnityEngine;
using UnityEngine.Serialization;

namespace BririRel.MainCharacter
{
    /// <summary>
    /// Teleports the player behind a fade out and fade in, blocking input for the whole transition.
    /// </summary>
    public class PositionChanger : MonoBehaviour
    {
        // To use this Component in Unitys EventSystem, these methods cannot be overloaded. If another method with a different signature has to be defined, 
        // create a new System on the EventSystem! Do not remove methods!

        [SerializeField] private Transform positionReference;

        [SerializeField] private InputState stateAfterPositionChange;

        public void ExecutePositionChange()
        {
            StartCoroutine(FadeAndChangePosition());
        }

        private IEnumerator FadeAndChangePosition()
        {
            // Input is locked before the fade so the player cannot move during it.
            InputStateManagerPlayerContext.Instance.State = InputState.SceneChange;

            yield return Singleton<SceneChangeManager>.Instance.CheckFadeRoutineAndStart(1f, 0.75f);
            // The move happens only after the screen is fully faded to 1, so the jump is never
            // visible.
            InputStateManagerPlayerContext.Instance.Player.transform.position = positionReference.position;
            yield return Singleton<SceneChangeManager>.Instance.CheckFadeRoutineAndStart(0f, 0.75f);
            // The state to return to is set per marker and is only applied after the fade back to
            // 0 finishes.
            InputStateManagerPlayerContext.Instance.State = stateAfterPositionChange;
        }
    }
}
