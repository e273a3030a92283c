/*
 * Builds one UI row per skill once at Start, then on each opening relabels the rows from the
 * current skill order and marks which ones may be chosen. The SelectionMarker is given the layout
 * group and calls SelectSkillAtIndex on submit, which hands the chosen entry to the input manager.
 * GameState's skill state must be initialized before Start, and the skill count must not change
 * afterwards, since rows are matched to entries by index.
 */
using System;
using System.Collections.Generic;
using BririRel.DialogSystem;
using BririRel.HUD;
using BririRel.State;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BririRel.SkillSystem
{
    public class SkillListManager : MonoBehaviour
    {
        [SerializeField] private GameObject skillEntryPrefab;
        [SerializeField] private VerticalLayoutGroup verticalLayoutGroup;
        public SelectionMarker selector;

        [NonSerialized] public InputStateManagerPlayerContext inputManager;

        private List<SkillEntry> skillEntries;
        private List<GameObject> listObjects;


        void Start()
        {
            InitializeSkillList();
        }
        
        
        public void OpenSkillList()
        {
            skillEntries = GameState.Instance.SkillState.GetOrderedListOfSkillEntries();
            for (var i = 0; i < skillEntries.Count; i++)
            {
                // includeInactive is true because the rows are still hidden here; the children are
                // reactivated only after labeling.
                var listDisplay = listObjects[i].GetComponentInChildren<TextMeshProUGUI>(true);
                listDisplay.SetText(skillEntries[i].DisplayName);
                // Only learned environmental skills are selectable; unlearned and
                // non-environmental entries get the NotSelectable tag and the dimmed color.
                if (skillEntries[i].IsEnvironmentalSkill && skillEntries[i].HasBeenLearned)
                {
                    listObjects[i].tag = "Untagged";
                    listDisplay.color = Color.white;
                }
                else
                {
                    listObjects[i].tag = "NotSelectable";
                    listDisplay.color = SelectionMarker.notSelectableListEntryColor;
                }
            }

            foreach (Transform child in transform)
            {
                child.gameObject.SetActive(true);
            }

            // Started last, after the rows are active and relabeled, so the selector is placed at
            // index 0.
            StartCoroutine(selector.PositionAfterLayoutFinish(0));
        }

        public void CloseSkillList()
        {
            foreach (Transform child in transform)
            {
                child.gameObject.SetActive(false);
            }
        }

        private void InitializeSkillList()
        {
            skillEntries = GameState.Instance.SkillState.GetOrderedListOfSkillEntries();
            listObjects = new List<GameObject>();

            foreach (var skillEntry in skillEntries)
            {
                var skillGameObject = Instantiate(skillEntryPrefab, verticalLayoutGroup.transform);
                var listDisplay = skillGameObject.GetComponentInChildren<TextMeshProUGUI>();
                listDisplay.SetText(skillEntry.DisplayName);
                listObjects.Add(skillGameObject);
            }

            selector.AssociatedList = verticalLayoutGroup;
            // The submitted index refers to skillEntries as last fetched, which matches the row
            // order set in OpenSkillList.
            selector.OnSubmit = SelectSkillAtIndex;

            CloseSkillList();
        }

        public void SelectSkillAtIndex(int index)
        {
            inputManager.TryToUseSkill(skillEntries[index]);
        }
    }

    internal static class SkillTypeExtension
    {
        /// <summary>
        /// Maps a skill type to the ActionType member with the same name, ignoring case.
        /// </summary>
        public static ActionType AsActionType(this SkillType skillType)
        {
            var actionType = ActionType.Undefined;
            Enum.TryParse(skillType.ToString(), true, out actionType);
            return actionType;
        }
    }
}
