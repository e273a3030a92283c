/*
 * Shows the player's current goal: reads the goal key from game state, uses the none key when it
 * is unset, and writes the localized text into the attached text component.
 */
using TMPro;
using UnityEngine;
using BririRel.DialogSystem;
using BririRel.State;

namespace BririRel.Menu
{
    public class GoalText : MonoBehaviour
    {
        private TextMeshProUGUI textComponent;

        private void Awake()
        {
            textComponent = GetComponent<TextMeshProUGUI>();
        }

        public void UpdateText()
        {
            string goal = GameState.Instance.GetStringValue("ia/player/goal") ?? "goal/none";
            textComponent.SetText(LocalizationManager.Instance.GetText(goal));
        }
    }
}
