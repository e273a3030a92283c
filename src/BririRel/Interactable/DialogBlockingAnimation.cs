/*
 * Lets an animation hold the dialog. The instance methods wrap static calls that ask the
 * InputStateManager to pause the dialog for an animation and to continue it afterwards, so the two
 * are meant to be called as a pair.
 */
using UnityEngine;
using BririRel.State;

namespace BririRel.Interactable
{
    public class DialogBlockingAnimation : MonoBehaviour
    {
        public void ChangeToAnimationState()
        {
            PauseDialogForAnimation();
        }

        public void ChangeBackToDialogState()
        {
            ContinueDialog();
        }

        public static void PauseDialogForAnimation()
        {
            InputStateManager.Instance.PauseDialogForAnimation();
        }

        public static void ContinueDialog()
        {
            InputStateManager.Instance.ContinueDialogAfterAnimation();
        }
    }
}
