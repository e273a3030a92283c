using System.Collections;
using System.Linq;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BririRel.DialogSystem
{
    public class DialogChoiceSystem : SelectionSystem
    {
        #region Fields

        public int entryHeight = 70;

        public int minNumberOfEntries = 2;

        public Vector2Int minMaxWidth = new Vector2Int(500, 960);

        public int innerPadding = 10;

        public RectOffset padding;

        public TextMeshProUGUI entryPrefab;

        #endregion

        #region Methods

        protected override void Start()
        {
            // The left padding is not applied to the list; it positions the marker, and the list's
            // own left edge stays at 0.
            base.Start();

            // Apply Padding
            this.SelectionList.padding = new RectOffset(0,
                this.padding.right,
                this.padding.top,
                this.padding.bottom);

            RectTransform markerRT = this.SelectionMarker.GetComponent<RectTransform>();
            Vector2 markerPosition = markerRT.anchoredPosition;
            markerPosition.x = this.padding.left;
            markerRT.anchoredPosition = markerPosition;
        }

        /// <summary>
        /// Displays the given list of choices and sets the marker to the default choice.<br/>
        /// Is called when the dialog system changes to the next dialog section
        /// and the next section contains responses to select from.
        /// </summary>
        /// <param name="choices"> The list of choices to display </param>
        /// <param name="defaultChoice"> The index of the choice the marker should be set to </param>
        public override void DisplaySelection(IList<SelectionEntry> choices, int defaultChoice = 0)
        {
            // Cleanup previous entries
            foreach (var child in this.SelectionList.transform.Cast<Transform>().ToArray())
            {
                // Detaching first stops destroyed entries from being counted as list children
                // before Destroy takes effect at frame end.
                child.SetParent(null);
                Destroy(child.gameObject);
            }

            var maxTextWidth = 0f;
            foreach (var choice in choices)
            {
                var newEntry = Instantiate(this.entryPrefab, this.SelectionList.transform);
                newEntry.name = choice.key;
                newEntry.text = choice.text;
                maxTextWidth = Math.Max(maxTextWidth, newEntry.GetComponent<TextMeshProUGUI>().preferredWidth);
            }

            Vector2 ourSizeDelta = this.RT.sizeDelta;
            // The height always reserves room for at least minNumberOfEntries rows, e.g. a single
            // choice with 2 as minimum gives 140 plus padding.
            ourSizeDelta.y = this.entryHeight * Math.Max(this.minNumberOfEntries, choices.Count) + this.padding.top +
                         this.padding.bottom;

            float ourWidth = this.padding.left +
                             this.SelectionMarker.GetComponent<RectTransform>().sizeDelta.x +
                             this.innerPadding +
                             maxTextWidth +
                             this.padding.right;
            // Clamped to minMaxWidth, so long text wider than 960 minus the margins overflows.
            ourWidth = Math.Min(Math.Max(ourWidth, this.minMaxWidth.x), this.minMaxWidth.y);
            
            ourSizeDelta.x = ourWidth;
            this.RT.sizeDelta = ourSizeDelta;
            this.StartCoroutine(this.JumpSelectionMarker(defaultChoice));
        }
        
        private IEnumerator JumpSelectionMarker(int position)
        {
            // wait for the updated rectTransform sizeDelta to be applied by Unity
            yield return new WaitForSeconds(.01f);

            this.SelectionMarker.JumpToPosition(position);
        }

        #endregion
    }
}
