/*
 * Shows a list of selection entries as text items under SelectionList, reusing text objects from
 * earlier calls and creating more only when needed. DisplaySelection fills the list, then
 * StartSelection reveals the marker and starts its PositionAfterLayoutFinish coroutine with the
 * default entry.
 */
using System.Collections.Generic;
using BririRel.DialogSystem;
using BririRel.Serialization.Schema;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BririRel.DialogBattle {
    public class SkillEntryBox : SelectionSystem {
        public BattleManager battleManager;
        public TextMeshProUGUI skillEntryPrefab;
        private List<TextMeshProUGUI> textComponents = new List<TextMeshProUGUI>();
        protected override void Awake() {
            base.Awake();
            // The marker stays hidden until a selection is shown.
            SelectionMarker.gameObject.SetActive(false);
        }

        public override void DisplaySelection(IList<SelectionEntry> choices, int defaultChoice = 0) {
            // The index carries over into the second loop. With 5 existing items and 3 choices,
            // items 0–2 are refilled and items 3–4 hidden; with 7 choices, 5 are refilled and 2
            // created.
            int i = 0;
            for (; i < choices.Count; i++) {
                UpdateEntry(choices[i], i);
            }
            for (; i < textComponents.Count; i++) {
                textComponents[i].gameObject.SetActive(false);
            }
            StartSelection(defaultChoice);
        }

        public void StartSelection(int defaultChoice = 0) {
            SelectionMarker.gameObject.SetActive(true);
            StartCoroutine(SelectionMarker.PositionAfterLayoutFinish(defaultChoice));
        }

        private void AddEntry(SelectionEntry skillEntryValues) {
            var startingSlot = Instantiate(skillEntryPrefab,  SelectionList.transform);
            // Spaces in the entry text become underscores in the object name, so "Calm Down" gives
            // the suffix "_Calm_Down".
            startingSlot.name = skillEntryPrefab.name + "_" + skillEntryValues.text.Replace(' ', '_');
            ChangeTextAccordingToValues(startingSlot, skillEntryValues);
            textComponents.Add(startingSlot);
        }
        private void UpdateEntry(SelectionEntry skillEntry, int index) {
            if (index < textComponents.Count) {
                textComponents[index].gameObject.SetActive(true);
                ChangeTextAccordingToValues(textComponents[index], skillEntry);
            } else {
                AddEntry(skillEntry);
            }
        }

        private void ChangeTextAccordingToValues(TextMeshProUGUI textComponent, SelectionEntry values) {
            textComponent.SetText(values.text);
            // Color.clear means keep the current color, so a reused item keeps the color from its
            // previous use.
            if (values.color != Color.clear) {
                textComponent.color = values.color;
            }

            // The tag is the only mark of selectability set here. It is rewritten on every fill,
            // so a reused item does not keep an old tag.
            if (values.selectable) {
                textComponent.gameObject.tag = "Untagged";
            } else {
                textComponent.gameObject.tag = "NotSelectable";
            }
        }
    }
}
