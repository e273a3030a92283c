/*
 * Lays out a HUD control hint: an icon plus a text box placed right of it, or left of it when
 * leftSided is set, shifted by textOffset. The box width follows the text's preferred width plus
 * padding and never goes below a minimum. SetText reapplies that width on each change, while
 * orientation is applied only in Start or through UpdateLayout.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BririRel.HUD
{
    public class ControlButton : MonoBehaviour
    {
        [SerializeField] private bool leftSided;
        [SerializeField] private Vector2Int textOffset = new Vector2Int(120, 0);
        [SerializeField] private int textBoxMinWidth = 120;
        [SerializeField] private int textBoxRightPadding = 30;

        [SerializeField] private Image controlImage;
        [SerializeField] private RectTransform controlText;
        [SerializeField] private TextMeshProUGUI textComponent;

        void Start()
        {
            UpdateLayout();
        }

        public void SetText(string text)
        {
            textComponent.SetText(text);
            UpdateTextBoxLayout();
        }

        public void SetSprite(Sprite sprite)
        {
            controlImage.sprite = sprite;
        }

        public void UpdateLayout()
        {
            UpdateOrientation();
            UpdateTextBoxLayout();
        }

        private void UpdateOrientation()
        {
            // For left-sided buttons, anchor and pivot sit on the right-middle edge (1, 0.5), so
            // the box extends leftwards from the offset; otherwise they sit on the left-middle
            // edge.
            controlText.anchorMin = controlText.anchorMax = controlText.pivot =
                leftSided ? new Vector2(1, 0.5f) : new Vector2(0, 0.5f);
            Vector2 v = controlText.anchoredPosition;
            // The x offset is mirrored for left-sided buttons, for example -120 instead of 120.
            v.x = leftSided ? -textOffset.x : textOffset.x;
            v.y = textOffset.y;
            controlText.anchoredPosition = v;
        }

        private void UpdateTextBoxLayout()
        {
            Vector2 v = controlText.sizeDelta;
            // For example, a preferred width of 70 plus padding of 30 gives 100, which is below
            // the minimum of 120, so 120 is used.
            v.x = Mathf.Max(textComponent.preferredWidth + textBoxRightPadding, textBoxMinWidth);
            controlText.sizeDelta = v;
        }
    }
}
