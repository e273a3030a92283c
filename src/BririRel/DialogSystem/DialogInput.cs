/*
 * Each frame, a press of Submit or DialogSubmitAlt moves the DialogPanel on the same GameObject to
 * its next text section, but only while the input state is Dialog.
 */
using BririRel.State;
using UnityEngine;

namespace BririRel.DialogSystem
{
    public class DialogInput : MonoBehaviour
    {
        #region Properties

        private DialogPanel DialogPanel { get; set; }

        #endregion

        #region Methods

        private void Awake()
        {
            this.DialogPanel = this.GetComponent<DialogPanel>();
        }

        private void Update()
        {
            this.HandleInput();
        }

        private void HandleInput()
        {
            if ((Input.GetButtonDown("Submit") || Input.GetButtonDown("DialogSubmitAlt")) &&
                InputStateManager.Instance.State == InputState.Dialog)
            {
                this.DialogPanel.DisplayNextTextSection();
            }
        }
        #endregion
    }
}
