/*
 * Settings panel with toggles for input type and language, plus buttons to delete the save and
 * open the persistent data folder. UpdateNavigation is the shared refresh: it enables the delete
 * button only when a save exists, rebuilds both toggle labels and updates every LocalizedText. The
 * language and delete actions call it after changing state.
 */
using UnityEngine;
using UnityEngine.UI;
using BririRel.Achievements;
using BririRel.DialogSystem;
using BririRel.HUD;
using BririRel.State;
using BririRel.Serialization;

namespace BririRel.Menu
{
    public class SettingsMenuPanel : MenuPanel
    {
        [SerializeField] MenuButton inputTypeButton = default;
        [SerializeField] MenuButton languageButton = default;
        [SerializeField] MenuButton deleteSaveGameButton = default;

        public void Update()
        {
            // Only relabels the toggle; this method does not change the input type.
            if (Input.GetButtonDown("SwitchControls"))
                UpdateInputToggle();
        }

        public override void UpdateNavigation()
        {
            bool savegameExists = GameState.CheckSaveGame();
            deleteSaveGameButton.SetInteractable(savegameExists);

            UpdateInputToggle();
            UpdateLanguageToggle();

            // refresh labels for language switch
            FindObjectsOfType<LocalizedText>().ForEach(text => text.UpdateText());
        }

        public void ToggleInputType()
        {
            // With a player context, its OnScreenControls toggles itself. Otherwise the static
            // input type flips directly between Keyboard and Xbox.
            var instance = InputStateManagerPlayerContext.Instance;

            if (instance != null)
            {
                instance.OnScreenControls.ToggleVisuals();
            }
            else
            {
                OnScreenControls.CurrentInputType = OnScreenControls.CurrentInputType == InputType.Keyboard
                    ? InputType.Xbox
                    : InputType.Keyboard;
            }

            UpdateInputToggle();
        }

        public void ToggleLanguage()
        {
            var inst = LocalizationManager.Instance;
            // Two-way switch: de-DE becomes en-US, and en-US or any other code becomes de-DE.
            inst.ChangeLanguage(inst.LanguageCode == "en-US" ? "de-DE" : "en-US");

            //refresh labels
            FindObjectsOfType<LocalizedText>()
               .ForEach(text => text.UpdateText());

            UpdateNavigation();
        }

        public void DeleteSaveGame()
        {
            FileProvider.PurgePersistentData();
            UpdateNavigation();
            // Purging disables the delete button through UpdateNavigation, and selecting it
            // afterwards keeps menu focus at that spot.
            deleteSaveGameButton.GetComponent<Button>().Select();
        }

        public void ShowPersistentData()
        {
            var url = FileProvider.GetPathToLocation(LoadType.PersistentData);
            // Opens the save location as a file URL, which the platform hands to its file browser.
            Application.OpenURL($"file://{url}");
        }

        void UpdateInputToggle()
        {
            var localManager = LocalizationManager.Instance;
            var currentType = OnScreenControls.CurrentInputType;
            string labelText;

            // The active choice is white and the other grey, using rich-text colour tags. Every
            // type other than Keyboard counts as controller and gives
            // "<color=#555555>keyboard</color> separator <color=#FFFFFF>controller</color>" with
            // the localized texts.
            if (currentType == InputType.Keyboard)
            {
                labelText = $"<color=#FFFFFF>{localManager.GetText("btn_input_keyboard")}</color> " +
                            $"{localManager.GetText("btn_input_separator")} " +
                            $"<color=#555555>{localManager.GetText("btn_input_controller")}</color>";
            }
            else
            {
                labelText = $"<color=#555555>{localManager.GetText("btn_input_keyboard")}</color> " +
                            $"{localManager.GetText("btn_input_separator")} " +
                            $"<color=#FFFFFF>{localManager.GetText("btn_input_controller")}</color>";
            }

            inputTypeButton.SetText(labelText);
        }

        void UpdateLanguageToggle()
        {
            var localManager = LocalizationManager.Instance;
            var languageCode = localManager.LanguageCode;
            string labelText;

            switch (languageCode)
            {
                case "de-DE":
                    // The language codes double as text keys, so each language's label comes from
                    // the localization table.
                    labelText = $"<color=#555555>{localManager.GetText("en-US")}</color> " +
                                $"{localManager.GetText("btn_input_separator")} " +
                                $"<color=#FFFFFF>{localManager.GetText("de-DE")}</color>";
                    break;
                case "en-US":
                // Unknown codes are shown as if English were active.
                default:
                    labelText = $"<color=#FFFFFF>{localManager.GetText("en-US")}</color> " +
                                $"{localManager.GetText("btn_input_separator")} " +
                                $"<color=#555555>{localManager.GetText("de-DE")}</color>";
                    break;
            }

            languageButton.SetText(labelText);
        }
    }
}
