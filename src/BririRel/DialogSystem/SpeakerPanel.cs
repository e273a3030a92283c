using System;
using System.Globalization;
using UnityEngine;

namespace BririRel.DialogSystem {
    public class SpeakerPanel : TextPanel {
        public int minWidth = 350;
        public int rightPadding = 30;

        public Boolean hideable = true;

        public Boolean useTitleCase = true;

        public override void DisplayText(String text) {
            // Title case follows the current language's culture rules.
            base.DisplayText(useTitleCase ? LocalizationManager.Instance.Info.TextInfo.ToTitleCase(text) : text);
            
            // Edit Right Border to fit text size when speaker panel is on the left.
            var tr = GetComponent<RectTransform>();

            // Don't do all this if on full width
            if (Math.Abs(tr.anchorMin.x) < 0.01 &&
                Math.Abs(tr.anchorMax.x - 1f) < 0.01) {
                return;
            }

            var newSizeDelta = tr.sizeDelta;

            // Width is the text width plus padding but never below minWidth, e.g. 280 + 30 gives
            // 350, 400 + 30 gives 430.
            newSizeDelta.x = Mathf.Max(TextComponent.preferredWidth + rightPadding, minWidth);

            GetComponent<RectTransform>().sizeDelta = newSizeDelta;
        }
    }
}
