using UnityEngine;
using System;
using BririRel.DialogSystem;
using BririRel.HUD;
using UnityEngine.Events;

namespace BririRel.State
{
    /// <summary>
    /// This class stores the state of the current input the user is allowed to use.
    /// </summary>
    public class InputStateManager : MonoBehaviour
    {
        public DialogViewController dialogViewController = null;
        private static InputStateManager _instance;
        public static InputStateManager Instance
        {
            get
            {
                // The getter only returns the instance set in Awake and never creates one, so
                // callers must handle null before Awake has run.
                if (_instance == null)
                {
                    return null;
                }
                return _instance;
            }
        }
        [NonSerialized]
        protected InputState state = InputState.None;

        protected void Awake()
        {
            if (_instance == null)
            {
                _instance = this;
            }
            else
            {
                // A second instance logs an error but stays active; Instance keeps pointing to the
                // first one.
                Debug.LogError("Multiple InputStateManagers, but only one at a time is allowed.");
            }
        }

        public virtual InputState State
        {
            get { return state; }
            set
            {
                state = value;
            }
        }

        /// <summary>
        /// This function pauses a running dialog by setting the input state and hiding the "Press any button" symbol when waiting for an animation.
        /// </summary>
        public void PauseDialogForAnimation()
        {
            State = InputState.Animation;
            // Requires dialogViewController to be assigned, otherwise this throws
            // NullReferenceException.
            dialogViewController.DialogPanel.DisplayContinueSymbol(ContinueSymbolType.None);
        }

        /// <summary>
        /// This function continues a explicitly stopped dialog by setting input state and restoring the "Press any button" symbol visibility.
        /// </summary>
        public void ContinueDialogAfterAnimation()
        {
            State = InputState.Dialog;
            // Asks the panel which continue symbol to show instead of restoring a fixed one.
            dialogViewController.DialogPanel.EvaluateWhichContinueSymbolToDisplay();
        }
    }
}
