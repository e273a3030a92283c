/*
 * Base panel that caches a TextMeshPro text and two Images, then sets text and colors on them.
 * Subclasses that override Awake must call the base first, because these components are looked up
 * there.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BririRel.DialogSystem {
    public abstract class TextPanel : MonoBehaviour {
        protected TextMeshProUGUI TextComponent { get; set; }
        protected Image BackgroundComponent { get; set; }
        protected Image BorderComponent { get; set; }

        protected virtual void Awake() {
            // The text is found even on an inactive child, but the Images below are only found on
            // active ones, which makes their order and indexes depend on what is active at Awake.
            TextComponent = GetComponentInChildren<TextMeshProUGUI>(true);

            var images = GetComponentsInChildren<Image>();

            // First Image is Speakter Background
            var background = images[0];

            // Second Image is Speakter Border
            var border = images[1];

            BackgroundComponent = background;
            BorderComponent = border;
        }

        public virtual void DisplayText(string text) {
            TextComponent.SetText(text);
        }

        public void SetTextColor(Color color) {
            TextComponent.color = color;
        }

        public void SetBackgroundColor(Color color) {
            BackgroundComponent.color = color;
        }

        public void SetBorderColor(Color color) {
            BorderComponent.color = color;
        }
    }
}
