/*
 * Shows the HUD room label. If the scene's entered flag is set, the localized scene id is shown;
 * otherwise the unknown-room text appears. The label starts hidden, is activated on display, and
 * has its layout rebuilt immediately so its size matches the new text.
 */
using TMPro;
using UnityEngine;
using BririRel.DialogSystem;
using UI = UnityEngine.UI;
using BririRel.State;

namespace BririRel.HUD {
    public class RoomName : MonoBehaviour {

        /// <summary>
        /// The scene id is appended directly with no separator, so "hall" gives
        /// "ia/player/enteredhall"; SceneChangeTrigger writes the same key.
        /// </summary>
        public const string stateIdentifierBeginning = "ia/player/entered";
        private const string unknownRoomKey = "unknown_room";
        private TextMeshProUGUI text;
        private RectTransform rect;

        private void Start() {
            text = GetComponentInChildren<TextMeshProUGUI>();
            rect = GetComponent<RectTransform>();
            Deactivate();
        } 

        public void DisplayRoomName(string sceneId) {

            string textToDisplay;
            if (GameState.Instance.GetFlagValue(stateIdentifierBeginning + sceneId)) {
                LocalizationManager.Instance.TryGetText(sceneId, out textToDisplay);
            } else {
                LocalizationManager.Instance.TryGetText(unknownRoomKey, out textToDisplay);
            }
            text.SetText(textToDisplay);
            this.gameObject.SetActive(true);
            // The rebuild happens after activation because layout is not computed for inactive
            // objects.
            UI.LayoutRebuilder.ForceRebuildLayoutImmediate(rect);
        }

        public void Deactivate() {
            this.gameObject.SetActive(false);
        }


    }
}
