/*
 * Main menu: sets up wrap-around button navigation, hides the dev button and, if configured, the
 * shortcut button, and enables loading only when a save file exists. Button presses are forwarded
 * to MenuFunctions or the scene change manager. The blockingInput flag lets only the first
 * new-game or load press through. The settings panel starts hidden and takes over selection
 * recovery while it is open.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using BririRel.Audio;
using BririRel.SceneChange;
using BririRel.State;

namespace BririRel.Menu
{
    public class MainMenu : Menu
    {
        /// <summary>
        /// Set once a game is started or loaded, so later presses are ignored while the scene
        /// changes.
        /// </summary>
        private bool blockingInput = false;

        [SerializeField]
        private bool hideShortcut;

        [SerializeField]
        private Button devQuickstartButton;
        [SerializeField]
        private Button newGameButton;
        [SerializeField]
        private Button shortcutButton;
        [SerializeField]
        private MenuButton loadGameButton;
        [SerializeField]
        private Button exitButton;

        [SerializeField]
        private GameObject cheatModuleRoot;

        [Header("Menu Panels")]
        [SerializeField]
        private MenuPanel settingsMenuPanelCanvas;

        /// <summary>
        /// Hides the settings panel at startup and sets its rect's left and right to zero.
        /// </summary>
        private void Awake()
        {
            settingsMenuPanelCanvas.gameObject.SetActive(false);
            settingsMenuPanelCanvas.GetComponent<RectTransform>().SetLeft(0f);
            settingsMenuPanelCanvas.GetComponent<RectTransform>().SetRight(0f);
        }

        /// <summary>
        /// Navigation and selection are set up once here, because OnEnable is overridden to do
        /// nothing.
        /// </summary>
        private void Start()
        {
            UpdateNavigation();
            SetSelectionToDefault();
        }

        protected override void Update()
        {
            // When movement input arrives with nothing selected, selection goes to the open
            // settings panel if there is one, otherwise to this menu's default.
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
            devQuickstartButton.gameObject.SetActive(false);

            // New game and exit link to each other, so vertical navigation wraps around.
            Navigation newButtonNavigation = newGameButton.navigation;
            newButtonNavigation.selectOnUp = exitButton;
            newGameButton.navigation = newButtonNavigation;

            Navigation exitButtonNavigation = exitButton.navigation;
            exitButtonNavigation.selectOnDown = newGameButton;
            exitButton.navigation = exitButtonNavigation;

            // With the shortcut hidden, new game and load are linked directly across the gap it
            // leaves.
            if(hideShortcut)
            {
                shortcutButton.gameObject.SetActive(false);

                Button nextButton = loadGameButton.GetComponent<Button>();
                Navigation newButtonNav = newGameButton.navigation;
                newButtonNav.selectOnDown = nextButton;
                newGameButton.navigation = newButtonNav;
                Navigation saveButtonNav = nextButton.navigation;
                saveButtonNav.selectOnUp = newGameButton;
                nextButton.navigation = saveButtonNav;
            }

            // Load stays disabled, with the disabled text color, until the save file exists.
            bool saveGameExists = GameState.CheckSaveGame("gameState.json");
            loadGameButton.SetInteractable(saveGameExists);
        }

        protected override void OnEnable() {}

        public void NewGame()
        {
            if(!blockingInput)
            {
                // ApplyCheats goes to MenuFunctions as a callback, and no cheats are applied here.
                MenuFunctions.NewGame(ApplyCheats);
                blockingInput = true;
            }
        }

        public void NewGameSkipStartDialog()
        {
            if(!blockingInput)
            {
                MenuFunctions.NewGame(ApplyCheats, true);
                blockingInput = true;
            }
        }

        public void NewGameSkipChapters()
        {
            if(!blockingInput)
            {
                Singleton<SceneChangeManager>.Instance.ToShortcutMenu();
            }
        }

        public void LoadGame()
        {
            if(!blockingInput)
            {
                MenuFunctions.LoadGame();
                blockingInput = true;
            }
        }

        public void ShowCredits()
        {
            Singleton<SceneChangeManager>.Instance.ToCredits();
        }

        public void ShowSettings()
        {
            settingsMenuPanelCanvas.gameObject.SetActive(true);
        }

        public void OpenStorePage()
        {
            MenuFunctions.OpenStorePage();
        }

        public void ExitGame()
        {
            MenuFunctions.ExitGame();
        }

        public void PlayNewGameSound()
        {
            Singleton<AudioManager>.Instance.Play("menu_button_newgame");
        }

		private void ApplyCheats()
		{
			MenuFunctions.ApplyCheats(cheatModuleRoot);
		}
	}
}
