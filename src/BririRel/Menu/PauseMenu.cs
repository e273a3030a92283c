/*
 * Pause menu shown over gameplay: refreshes the load button and goal text, saves on request, and
 * restores player input and time scale when resuming or leaving. Settings open as a sub-panel that
 * takes over selection recovery while it is active.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using BririRel.State;
using BririRel.SceneChange;

namespace BririRel.Menu
{
    public class PauseMenu : Menu
    {
        [SerializeField]
        private MenuButton loadButton;

        [Header("Menu Panels")]
        [SerializeField]
        private MenuPanel settingsMenuPanelCanvas;

        [SerializeField]
        private GoalText goalText;

        [SerializeField]
        private SaveNotification savedNotification;

        private void Awake()
        {
            // Hides the settings panel at startup and sets its rect's left and right to zero.
            settingsMenuPanelCanvas.gameObject.SetActive(false);
            settingsMenuPanelCanvas.GetComponent<RectTransform>().SetLeft(0f);
            settingsMenuPanelCanvas.GetComponent<RectTransform>().SetRight(0f);
        }

        protected override void Update()
        {
            // With movement input and nothing selected, selection goes to the open settings panel
            // if there is one, otherwise to this menu's default.
            if (Math.Abs(Input.GetAxisRaw("Vertical")) > 0.01 || Math.Abs(Input.GetAxisRaw("Horizontal")) > 0.01)
            {
                if (EventSystem.current.currentSelectedGameObject == null)
                {
                    if (settingsMenuPanelCanvas.gameObject.activeSelf)
                        settingsMenuPanelCanvas.SetSelectionToDefault();
                    else
                        SetSelectionToDefault();
                }
            }
        }

        public override void UpdateNavigation()
        {
            bool loadable = GameState.CheckSaveGame("gameState.json");
            loadButton.SetInteractable(loadable);

            goalText.UpdateText();
        }

        public void ResumeGame()
        {
            // Refreshes the on-screen key labels before input goes back to the player;
            // ResetInputAxes drops held input so the press does not carry into gameplay.
            InputStateManagerPlayerContext.Instance.OnScreenControls.UpdateControlKeyTexts();
            InputStateManagerPlayerContext.Instance.State = InputState.Player;
            Input.ResetInputAxes();
            // Restores normal time before the menu closes.
            Time.timeScale = 1;
            gameObject.SetActive(false);
        }

        public void SaveGame()
        {
            GameState.Instance.Save();
            savedNotification.Show();
            // Refreshes after saving so the load button becomes interactable now that the save
            // file exists.
            UpdateNavigation();
        }

        public void LoadLastCheckpoint()
        {
			MenuFunctions.LoadGame();
			// Resumes after requesting the load so input and time scale return to gameplay values.
			ResumeGame();
        }

        public void ShowSettings()
        {
            settingsMenuPanelCanvas.gameObject.SetActive(true);
        }

        public void ReturnToMenu()
        {
            // Time scale is reset before the scene change so the main menu does not start frozen.
            Time.timeScale = 1;
            Singleton<SceneChangeManager>.Instance.ToMainMenu();
        }
    }
}
