/*
 * An edit-mode component with an empty Update.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BririRel.HUD {
    [ExecuteInEditMode]
    public class DialLayout : MonoBehaviour {
        #region Functions

        void Update() {

        }

        #endregion
    }
}
