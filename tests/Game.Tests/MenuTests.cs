/*
 * Tests for the main menu, pause menu, settings, credits, store promo and shortcut menu. Each
 * scene is built in code: a builder is registered in StandIn.SceneBuilders under the scene's name,
 * and it runs when boot or SceneManager.LoadScene reaches that scene. Each builder stores what it
 * makes in the fields, so tests can click buttons and assert on them. Private serialized fields
 * are filled by name through StandIn.Set. Log messages are captured from
 * Application.logMessageReceived, so URL opening is checked against "OpenURL: " lines. A builder
 * has to be registered before Boot or LoadScene runs, and most assertions need a StandIn.Step
 * afterwards so the frame's setup has run.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BririRel;
using BririRel.Achievements;
using BririRel.Audio;
using BririRel.DialogSystem;
using BririRel.HUD;
using BririRel.Interactable;
using BririRel.Menu;
using BririRel.State;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>Main menu, pause menu, settings, credits, store promo and shortcut menu (jobs 33-38).</summary>
    public class MenuTests : TestGame
    {
        /// <summary>
        /// Every log message received since construction, in order; the store and data-folder tests
        /// look for their "OpenURL: " entry here.
        /// </summary>
        readonly List<string> log = new List<string>();
        /// <summary>
        /// Held in a field so Dispose removes the same delegate instance that was added; a fresh
        /// lambda there would not unsubscribe.
        /// </summary>
        readonly Application.LogCallback onLog;

        public MenuTests()
        {
            // Only the message text is kept; the stack trace and log type are dropped.
            onLog = (message, stack, type) => log.Add(message);
            Application.logMessageReceived += onLog;
        }

        public override void Dispose()
        {
            // Unsubscribed first, so no message logged during teardown reaches this test's list.
            Application.logMessageReceived -= onLog;
            // The settings test switches the shared LocalizationManager to de-DE; resetting to
            // en-US keeps the English texts asserted elsewhere independent of the order tests run
            // in.
            if (LocalizationManager.Instance.LanguageCode != "en-US") LocalizationManager.Instance.ChangeLanguage("en-US");
            base.Dispose();
        }

        // ---- builders: the objects the menu scenes hold ----

        internal static GameObject Ui(string name, Transform parent = null)
        {
            // Passing typeof(RectTransform) gives the object a RectTransform in place of a plain
            // Transform, as UI elements need.
            var go = new GameObject(name, typeof(RectTransform));
            // Without a parent the object stays at the scene root.
            if (parent != null) go.transform.SetParent(parent);
            return go;
        }

        /// <summary>A button with a MenuButton and its label, as the menus' buttons are made.</summary>
        internal static Button Btn(string name, Transform parent = null)
        {
            var go = Ui(name, parent);
            var button = go.AddComponent<Button>();
            go.AddComponent<MenuButton>();
            // The "Label" child holds the TextMeshProUGUI that LabelOf and the disabled-colour
            // assertion find through GetComponentInChildren.
            Ui("Label", go.transform).AddComponent<TextMeshProUGUI>();
            return button;
        }

        /// <summary>
        /// Adds the handler, then fires onClick. Listeners accumulate, so passing the same Button
        /// twice runs the first handler again along with the second.
        /// </summary>
        internal static void Click(Button button, UnityEngine.Events.UnityAction handler)
        {
            // UnityEvent.AddListener does not skip duplicates.
            button.onClick.AddListener(handler);
            button.onClick.Invoke();
        }

        /// <summary>
        /// Reads EventSystem.current, so it works only after a builder has created an EventSystem.
        /// </summary>
        internal static GameObject Selected => EventSystem.current.currentSelectedGameObject;

        /// <summary>
        /// Set by BuildMainMenu each time the MainMenu scene is built, and replaced when it is
        /// built again.
        /// </summary>
        MainMenu menu;
        Button newGame, shortcut, load, exit, devQuickstart;
        SettingsMenuPanel settings;
        /// <summary>
        /// Set by BuildSettings; the pause scene's builder overwrites them with its own panel's
        /// buttons.
        /// </summary>
        Button inputType, language, deleteSave;

        /// <summary>
        /// Lays out the main menu: an EventSystem, a root holding MainMenu, five buttons, an empty
        /// Cheats object and a settings panel. Each object is then assigned to the menu's private
        /// field of the matching name.
        /// </summary>
        void BuildMainMenu(bool hideShortcut)
        {
            new GameObject("EventSystem").AddComponent<EventSystem>();
            var root = Ui("MainMenu");
            menu = root.AddComponent<MainMenu>();
            devQuickstart = Btn("DevQuickstart", root.transform);
            newGame = Btn("NewGame", root.transform);
            shortcut = Btn("Shortcut", root.transform);
            load = Btn("Load", root.transform);
            exit = Btn("Exit", root.transform);
            var cheats = new GameObject("Cheats");
            // The panel sits under the menu root with the menu as its parentMenu, so ShowSettings
            // can open it and Close can return to the menu.
            settings = BuildSettings(root.transform, menu);
            StandIn.Set(menu, "defaultButton", newGame);
            StandIn.Set(menu, "hideShortcut", hideShortcut);
            StandIn.Set(menu, "devQuickstartButton", devQuickstart);
            StandIn.Set(menu, "newGameButton", newGame);
            StandIn.Set(menu, "shortcutButton", shortcut);
            // loadGameButton takes the MenuButton component, unlike the other button fields, which
            // take the Button.
            StandIn.Set(menu, "loadGameButton", load.GetComponent<MenuButton>());
            StandIn.Set(menu, "exitButton", exit);
            StandIn.Set(menu, "cheatModuleRoot", cheats);
            StandIn.Set(menu, "settingsMenuPanelCanvas", settings);
        }

        /// <summary>
        /// Shared by the main and pause menus. inputType is the panel's default selectable, which
        /// is what Selected becomes once the panel opens (see the asserts after ShowSettings).
        /// </summary>
        SettingsMenuPanel BuildSettings(Transform parent, BririRel.Menu.Menu parentMenu)
        {
            var panel = Ui("Settings", parent).AddComponent<SettingsMenuPanel>();
            inputType = Btn("InputType", panel.transform);
            language = Btn("Language", panel.transform);
            deleteSave = Btn("DeleteSave", panel.transform);
            StandIn.Set(panel, "parentMenu", parentMenu);
            StandIn.Set(panel, "defaultSelectable", inputType);
            StandIn.Set(panel, "inputTypeButton", inputType.GetComponent<MenuButton>());
            StandIn.Set(panel, "languageButton", language.GetComponent<MenuButton>());
            StandIn.Set(panel, "deleteSaveGameButton", deleteSave.GetComponent<MenuButton>());
            return panel;
        }

        void BootToMainMenu(bool hideShortcut = true)
        {
            // Registered before Boot, so the MainMenu load that boot performs runs this builder;
            // the closure carries hideShortcut into it.
            StandIn.SceneBuilders["MainMenu"] = () => BuildMainMenu(hideShortcut);
            BootTests.Boot();
            // One more frame after boot, so the menu has chosen its selection and set its buttons'
            // navigation before tests assert on them.
            StandIn.Step();
        }

        string LabelOf(Button b) => b.GetComponentInChildren<TextMeshProUGUI>().text;
        /// <summary>
        /// Steps frames until the active scene has the given name, giving up after 300 frames;
        /// false on timeout.
        /// </summary>
        bool Loaded(string scene) => StandIn.RunUntil(() => SceneManager.GetActiveScene().name == scene, 300);

        // ---- 33 Main menu ----

        [Fact]
        public void Main_menu_links_its_buttons_hides_the_shortcut_and_load_without_a_save()
        {
            // No gameState.json is written first, so the menu finds no save.
            BootToMainMenu(hideShortcut: true);

            Assert.Same(newGame.gameObject, Selected);
            // The developer quickstart button is hidden even though nothing in this test asks for
            // it.
            Assert.False(devQuickstart.gameObject.activeSelf);
            Assert.False(shortcut.gameObject.activeSelf);
            // Navigation wraps around: Up from New Game goes to Exit, and Down from Exit comes
            // back to New Game.
            Assert.Same(exit, newGame.navigation.selectOnUp);
            Assert.Same(newGame, exit.navigation.selectOnDown);
            Assert.Same(load, newGame.navigation.selectOnDown);
            Assert.Same(newGame, load.navigation.selectOnUp);
            // Without a save, Load is disabled and its label takes the button's disabledColor.
            Assert.False(load.interactable);
            Assert.Equal(load.colors.disabledColor, load.GetComponentInChildren<TextMeshProUGUI>().color);
        }

        [Fact]
        public void Main_menu_keeps_the_shortcut_and_offers_load_when_a_save_exists()
        {
            // A file holding only "{}" is enough for the menu to treat a save as present.
            File.WriteAllText(Path.Combine(DataFolder, "gameState.json"), "{}");
            BootToMainMenu(hideShortcut: false);

            Assert.True(shortcut.gameObject.activeSelf);
            // With the shortcut button shown, New Game gets no explicit Down target, unlike the
            // hidden case where Down leads to Load.
            Assert.Null(newGame.navigation.selectOnDown);
            Assert.True(load.interactable);
        }

        [Fact]
        public void Main_menu_buttons_open_settings_the_store_page_and_exit()
        {
            BootToMainMenu();
            // Btn("Settings") is a new unparented button that only routes the click to
            // menu.ShowSettings; the menu's own objects are untouched.
            Click(Btn("Settings"), menu.ShowSettings);
            StandIn.Step();
            Assert.True(settings.gameObject.activeSelf);
            // Opening the panel moves selection to its default, the input type button.
            Assert.Same(inputType.gameObject, Selected);

            Click(Btn("Store"), menu.OpenStorePage);
            // With no client running, OpenStorePage opens the plain store URL.
            Assert.Contains("OpenURL: " + MenuFunctions.SteamURL, log);

            SteamClientRuns();
            Click(Btn("Store2"), menu.OpenStorePage);
            Assert.Contains("OpenURL: steam://openurl/" + MenuFunctions.SteamURL, log);

            Click(Btn("Exit2"), menu.ExitGame);
            // ExitGame both requests quit and leaves the client no longer valid.
            Assert.True(StandIn.QuitRequested);
            Assert.False(Steamworks.SteamClient.IsValid);
        }

        /// <summary>
        /// Marks the client as running before SteamHandler is built; the frame stepped afterwards
        /// lets it set SteamHandler.Instance.
        /// </summary>
        static void SteamClientRuns()
        {
            Steamworks.SteamClient.StandInClientRunning();
            StandIn.Build(() => new GameObject("Steam").AddComponent<SteamHandler>());
            StandIn.Step();
            Assert.NotNull(SteamHandler.Instance);
        }

        [Fact]
        public void Directional_input_with_nothing_selected_selects_the_default_of_the_open_panel()
        {
            BootToMainMenu();
            // Clearing the selection, then giving vertical input, shows the menu restoring its
            // default button.
            EventSystem.current.SetSelectedGameObject(null);
            StandIn.SetAxis("Vertical", 1);
            StandIn.Step();
            Assert.Same(newGame.gameObject, Selected);

            menu.ShowSettings();
            StandIn.Step();
            // With settings open, the restored selection is the panel's default rather than the
            // menu's.
            EventSystem.current.SetSelectedGameObject(null);
            StandIn.Step();
            Assert.Same(inputType.gameObject, Selected);
        }

        // ---- 34 Pause menu: the "Player" scene's input context with its HUD and pause menu ----

        InputStateManagerPlayerContext context;
        /// <summary>
        /// Filled by BuildPlayerScene each time the Player scene is built.
        /// </summary>
        PauseMenu pause;
        Button resume, loadCheckpoint;
        TextMeshProUGUI goal;
        /// <summary>
        /// Animator on the "Saved" object; the save test reads its "Saving" bool.
        /// </summary>
        Animator saving;

        /// <summary>
        /// Builds the Player scene: player, input context and HUD from MinigameTests.PlayerObjects,
        /// then a canvas with a hidden pause menu. The pause menu holds resume and load buttons,
        /// goal text, a save notification and its own settings panel. The collectible menu and
        /// popup are then given to the context.
        /// </summary>
        void BuildPlayerScene()
        {
            new GameObject("EventSystem").AddComponent<EventSystem>();
            context = MinigameTests.PlayerObjects(Vector3.zero);
            var canvas = Ui("Canvas");
            var pauseRoot = Ui("PauseMenu", canvas.transform);
            // The root is deactivated before PauseMenu is added, so the menu starts hidden and its
            // Awake is deferred until the first Pause activates it.
            pauseRoot.SetActive(false);
            pause = pauseRoot.AddComponent<PauseMenu>();
            resume = Btn("Resume", pauseRoot.transform);
            loadCheckpoint = Btn("Load", pauseRoot.transform);
            goal = Ui("Goal", pauseRoot.transform).AddComponent<TextMeshProUGUI>();
            goal.gameObject.AddComponent<GoalText>();
            saving = new GameObject("Saved", typeof(Animator)).GetComponent<Animator>();
            saving.transform.SetParent(pauseRoot.transform);
            StandIn.Set(pause, "defaultButton", resume);
            StandIn.Set(pause, "loadButton", loadCheckpoint.GetComponent<MenuButton>());
            // The assignment also replaces the settings field, so pause tests click the pause
            // menu's panel, whose parent is the pause menu.
            StandIn.Set(pause, "settingsMenuPanelCanvas", settings = BuildSettings(pauseRoot.transform, pause));
            StandIn.Set(pause, "goalText", goal.GetComponent<GoalText>());
            StandIn.Set(pause, "savedNotification", saving.gameObject.AddComponent<SaveNotification>());
            // Kept inactive, so the CollectibleMenu added to it does not run during the tests.
            var inactive = new GameObject("Lists");
            inactive.SetActive(false);
            StandIn.Set(context, "pauseMenu", pause);
            StandIn.Set(context, "collectibleMenu", inactive.AddComponent<CollectibleMenu>());
            StandIn.Set(context, "collectiblePopup", Ui("CollectiblePopup", canvas.transform).AddComponent<CollectiblePopup>());
        }

        /// <summary>Boots, starts a fresh game state and loads the "Player" scene, with input in state Player.</summary>
        internal void StartPlaying()
        {
            BootTests.Boot();
            // A fresh game state with no flags or goal, which the pause assertions rely on.
            GameState.CreateNew();
            StandIn.SceneBuilders["Player"] = BuildPlayerScene;
            SceneManager.LoadScene("Player");
            // Two frames let the scene load and its objects finish setup before input is switched
            // to Player.
            StandIn.Step(2);
            context.State = InputState.Player;
        }

        [Fact]
        public void Pause_opens_the_pause_menu_and_Pause_or_Resume_closes_it()
        {
            StartPlaying();
            // Pause freezes time (timeScale 0) and selects Resume.
            Press("Pause");
            Assert.Equal(InputState.PauseMenu, context.State);
            Assert.Equal(0, Time.timeScale);
            Assert.True(pause.gameObject.activeSelf);
            Assert.Same(resume.gameObject, Selected);
            // With no goal value set, the goal text falls back to this line.
            Assert.Equal("No goal right now.", goal.text);
            // No save file exists yet, so loading the last checkpoint is disabled.
            Assert.False(loadCheckpoint.interactable);

            Press("Pause");
            Assert.Equal(InputState.Player, context.State);
            Assert.Equal(1, Time.timeScale);
            Assert.False(pause.gameObject.activeSelf);

            // The goal is stored as a localization id, and the pause menu shows its English text
            // when opened.
            GameState.Instance.SetStringValue("ia/player/goal", "goal/find_form");
            Press("Pause");
            Assert.Equal("Get a form from the clerk.", goal.text);
            // Resume ends the pause the same way a second Pause press does: state Player,
            // timeScale 1, menu hidden.
            Click(resume, pause.ResumeGame);
            Assert.Equal(InputState.Player, context.State);
            Assert.Equal(1, Time.timeScale);
            Assert.False(pause.gameObject.activeSelf);

            // The input type toggled in the pause menu's settings swaps the HUD's visuals.
            var take = context.OnScreenControls.Controls[ControlKey.Take].GetComponentInChildren<Image>(true);
            Press("Pause");
            Click(Btn("Settings"), pause.ShowSettings);
            Click(inputType, settings.ToggleInputType);
            // After toggling, the HUD image holds the keyboard sprite named "Take".
            Assert.Same(UIResourceManager.Instance.ControlVisuals[InputType.Keyboard].GetSprite("Take"), take.sprite);
        }

        [Fact]
        public void Pause_menu_saves_loads_the_last_checkpoint_and_returns_to_the_main_menu()
        {
            StartPlaying();
            // Scene and flag are set before saving, so the parsed file shows they were written.
            GameState.Instance.CurrentScene = "Hallway";
            GameState.Instance.SetFlagValue("ia/test/saved", true);
            Press("Pause");
            Click(Btn("Save"), pause.SaveGame);
            var saved = Parse<GameState>(File.ReadAllText(Path.Combine(DataFolder, "gameState.json")));
            Assert.Equal("Hallway", saved.CurrentScene);
            Assert.True(saved.GetFlagValue("ia/test/saved"));
            // The save notification's Animator is told to play through its "Saving" bool.
            Assert.True(saving.GetBool("Saving"));
            // The file now exists, so loading the checkpoint becomes possible.
            Assert.True(loadCheckpoint.interactable);

            // Set after the save, so restoring the checkpoint has to clear it.
            GameState.Instance.SetFlagValue("ia/player/visitor", true);
            Click(loadCheckpoint, pause.LoadLastCheckpoint);
            Assert.False(GameState.Instance.GetFlagValue("ia/player/visitor"));
            // Loading from the pause menu restores timeScale, which was 0 while paused.
            Assert.Equal(1, Time.timeScale);
            // The null check covers frames in which the old context may already be destroyed
            // before the rebuilt scene assigns a new one.
            Assert.True(StandIn.RunUntil(() => context != null && context.State == InputState.Player, 300));

            Press("Pause");
            Click(Btn("Menu"), pause.ReturnToMenu);
            // Returning to the menu from a paused game also restores timeScale before MainMenu
            // loads.
            Assert.Equal(1, Time.timeScale);
            Assert.True(Loaded("MainMenu"));
        }

        /// <summary>
        /// Runs without boot: only the game state and the badge exist. Each activation of the image
        /// makes the badge re-read the flags.
        /// </summary>
        [Fact]
        public void Status_badge_shows_the_politician_over_the_visitor_badge_and_hides_without_one()
        {
            GameState.CreateNew();
            // The sprites have no texture; the test compares them only by identity with
            // Assert.Same.
            Sprite visitor = Sprite.Create(null, new Rect(), Vector2.zero), politician = Sprite.Create(null, new Rect(), Vector2.zero);
            var image = Ui("Badge").AddComponent<Image>();
            // Inactive before StatusBadge is added, so the badge does not run until both sprites
            // are assigned.
            image.gameObject.SetActive(false);
            var badge = image.gameObject.AddComponent<StatusBadge>();
            StandIn.Set(badge, "visitorBadge", visitor);
            StandIn.Set(badge, "politicianBadge", politician);

            image.gameObject.SetActive(true);
            // Neither flag is set, so the image is disabled rather than showing a sprite.
            Assert.False(image.enabled);
            image.gameObject.SetActive(false);
            GameState.Instance.SetFlagValue("ia/player/visitor", true);
            image.gameObject.SetActive(true);
            Assert.True(image.enabled);
            Assert.Same(visitor, image.sprite);
            image.gameObject.SetActive(false);
            // The visitor flag stays set; the politician badge wins over it.
            GameState.Instance.SetFlagValue("ia/player/politician", true);
            image.gameObject.SetActive(true);
            Assert.Same(politician, image.sprite);
        }

        // ---- 35 Settings ----

        string Toggled(string on, string off, bool firstOn) => firstOn
            ? $"<color=#FFFFFF>{on}</color> / <color=#555555>{off}</color>"
            : $"<color=#555555>{on}</color> / <color=#FFFFFF>{off}</color>";

        /// <summary>
        /// Covers the settings panel opened from the main menu: toggling input type and language,
        /// deleting saves, opening the data folder and closing back to the menu.
        /// </summary>
        [Fact]
        public void Settings_toggle_input_type_and_language_delete_only_the_saves_and_close_to_the_menu()
        {
            // Two JSON files and one text file; only notes.txt should survive the delete.
            foreach (string file in new[] { "gameState.json", "temp.json", "notes.txt" }) File.WriteAllText(Path.Combine(DataFolder, file), "{}");
            BootToMainMenu();
            Click(Btn("Settings"), menu.ShowSettings);
            StandIn.Step();
            // Initially Controller is the highlighted (white) half of the label, so the input type
            // starts as controller.
            Assert.Equal(Toggled("Keyboard", "Controller", false), LabelOf(inputType));

            // One toggle switches to keyboard and swaps which half is white.
            Click(inputType, settings.ToggleInputType);
            Assert.Equal(InputType.Keyboard, OnScreenControls.CurrentInputType);
            Assert.Equal(Toggled("Keyboard", "Controller", true), LabelOf(inputType));

            TextMeshProUGUI localized = null;
            // The LocalizedText is built outside any scene with id "goal/find_form". StandIn.Set
            // returns the component, which lets the two Set calls chain.
            StandIn.Build(() =>
            {
                localized = Ui("Goal").AddComponent<TextMeshProUGUI>();
                StandIn.Set(StandIn.Set(localized.gameObject.AddComponent<LocalizedText>(), "id", "goal/find_form"), "textComponent", localized);
            });
            // Switching language updates the live LocalizationManager, stores "language" in
            // PlayerPrefs and re-renders the LocalizedText already present.
            Click(language, settings.ToggleLanguage);
            var german = LocalizationManager.Instance;
            Assert.Equal("de-DE", german.LanguageCode);
            Assert.Equal("de-DE", PlayerPrefs.GetString("language"));
            Assert.Equal("Hol dir ein Formular vom Beamten.", localized.text);
            // In German the language label shows both language names as German texts, with de-DE,
            // the second half, highlighted.
            Assert.Equal(Toggled(german.GetText("en-US"), german.GetText("de-DE"), false), LabelOf(language));
            // The input type label is re-rendered in the new language too.
            Assert.Contains(german.GetText("btn_input_keyboard"), LabelOf(inputType));
            // A direct second call toggles back to en-US, with the same side effects.
            settings.ToggleLanguage();
            Assert.Equal("en-US", PlayerPrefs.GetString("language"));
            Assert.Equal("Get a form from the clerk.", localized.text);

            Assert.True(deleteSave.interactable);
            Click(deleteSave, settings.DeleteSaveGame);
            // Only files directly in the data folder are listed; PlayerPrefs.json is excluded from
            // the comparison, so the delete must leave exactly notes.txt.
            Assert.Equal(new[] { "notes.txt" }, new DirectoryInfo(DataFolder).GetFiles("*.*").Select(f => f.Name).Where(n => n != "PlayerPrefs.json").ToArray());
            // With no save left, the delete button disables itself.
            Assert.False(deleteSave.interactable);

            settings.ShowPersistentData();
            Assert.Contains("OpenURL: file://" + Application.persistentDataPath, log);

            // Closing re-checks for a save (Load turns off, since the save was just deleted) and
            // gives selection back to New Game.
            Click(Btn("Back"), settings.Close);
            Assert.False(settings.gameObject.activeSelf);
            Assert.False(load.interactable);
            Assert.Same(newGame.gameObject, Selected);
        }

        /// <summary>
        /// Needs boot, which creates the AudioManager whose mixer is read below.
        /// </summary>
        [Fact]
        public void Volume_sliders_and_the_screen_shake_toggle_keep_their_values()
        {
            BootTests.Boot();
            Slider music = null;
            Toggle shake = null;
            StandIn.Build(() =>
            {
                music = Ui("Music").AddComponent<Slider>();
                var volume = music.gameObject.AddComponent<SetVolume>();
                StandIn.Set(volume, "parameter", "MusicVolume");
                // The listener is attached by hand, so assigning music.value calls SetLevel.
                music.onValueChanged.AddListener(volume.SetLevel);
                shake = Ui("Shake").AddComponent<Toggle>();
                Ui("Label", shake.transform).AddComponent<TextMeshProUGUI>();
                var flag = shake.gameObject.AddComponent<SetToggleFlag>();
                StandIn.Set(flag, "parameter", "ScreenShake");
                StandIn.Set(flag, "default", true);
                shake.onValueChanged.AddListener(flag.SetToggle);
            });
            // After a frame the slider holds the default volume 0.5 and the toggle its default
            // true, since nothing is stored yet.
            StandIn.Step();
            Assert.Equal(0.5f, music.value);
            Assert.True(shake.isOn);

            music.value = 0.1f;
            // SetLevel stores the raw slider value in PlayerPrefs under its parameter name.
            Assert.Equal(0.1f, PlayerPrefs.GetFloat("MusicVolume"));
            var mixer = (AudioMixer)StandIn.Get(Singleton<AudioManager>.Instance, "audioMixer");
            Assert.True(mixer.GetFloat("MusicVolume", out float db));
            // The mixer gets decibels, and 0.1 maps to -20 dB within three decimals, matching 20 ×
            // log10(0.1) = -20.
            Assert.Equal(-20f, db, 3);

            shake.isOn = false;
            // The toggle stores false as 0 under its parameter name and turns off
            // ShakeCamera.ShakeEnabled.
            Assert.Equal(0, PlayerPrefs.GetInt("ScreenShake"));
            Assert.False(ShakeCamera.ShakeEnabled);
        }

        // ---- 36 Credits ----

        RectTransform credits;

        void BuildCredits(float speed)
        {
            new GameObject("EventSystem").AddComponent<EventSystem>();
            var creditsMenu = Ui("Credits").AddComponent<ScrollingCreditsMenu>();
            StandIn.Set(creditsMenu, "defaultSelectable", Btn("Skip", creditsMenu.transform));
            var text = Ui("Text", creditsMenu.transform).AddComponent<TextMeshProUGUI>();
            text.text = string.Join("\n", Enumerable.Range(1, 20).Select(i => "Credit line " + i));
            credits = text.rectTransform;
            StandIn.Set(text.gameObject.AddComponent<ScrollingCredits>(), "scrollSpeed", speed);
        }

        [Fact]
        public void Credits_scroll_the_text_its_height_then_return_to_the_main_menu()
        {
            // A speed of 3000 lets the text pass its whole height within the 300-frame limit.
            StandIn.SceneBuilders["Credits"] = () => BuildCredits(3000f);
            BootToMainMenu();
            Click(Btn("Credits"), menu.ShowCredits);
            Assert.True(Loaded("Credits"));
            // 20 × 36 × 1.2 = 864, with 20 the number of lines built in BuildCredits.
            float height = 20 * 36 * 1.2f;
            Assert.True(StandIn.RunUntil(() => credits.anchoredPosition.y > height, 300));
            // When the text has passed its height the scene is still Credits; the return to
            // MainMenu follows after that.
            Assert.Equal("Credits", SceneManager.GetActiveScene().name);
            Assert.True(Loaded("MainMenu"));
        }

        [Fact]
        public void Pause_skips_the_credits()
        {
            // At speed 1 the credits cannot finish on their own within the frame limit, so only
            // Pause can end them here.
            StandIn.SceneBuilders["Credits"] = () => BuildCredits(1f);
            BootTests.Boot();
            SceneManager.LoadScene("Credits");
            StandIn.Step(2);
            StandIn.Press("Pause");
            Assert.True(Loaded("MainMenu"));
            // Unity's overloaded == reports a destroyed object as null, showing the credits text
            // was destroyed with its scene.
            Assert.True(credits == null);
        }

        // ---- 37 Demo end and store promo ----

        [Fact]
        public void Demo_end_saves_and_opens_the_store_promo_which_opens_the_store_and_closes_to_the_menu()
        {
            BootTests.Boot();
            // The demo flag is set on the new state, so the file later saved must carry it.
            GameState.CreateNew().SetFlagValue("ia/global/demo", true);
            StoreePromoScene();
            StandIn.Build(() => new GameObject("DemoEnd").AddComponent<DemoEndEventListener>());
            // demo_start must not write a save file.
            InteractableEventManager.Invoke("demo_start");
            Assert.False(File.Exists(Path.Combine(DataFolder, "gameState.json")));

            // demo_end saves the game and switches to the StorePromo scene.
            InteractableEventManager.Invoke("demo_end");
            Assert.True(Loaded("StorePromo"));
            // CreateNew first discards the in-memory state, so a true Load plus the flag proves
            // the flag came from the file.
            GameState.CreateNew();
            Assert.True(GameState.Load() && GameState.Instance.GetFlagValue("ia/global/demo"));
            var promo = Object.FindObjectOfType<StorePromoMenu>();
            // One frame for the promo to select its default button.
            StandIn.Step();
            Assert.Equal("Continue", Selected.name);

            Click(Btn("Store"), promo.OpenStorePage);
            Assert.Contains("OpenURL: " + MenuFunctions.SteamURL, log);
            // Closing the promo leads back to the main menu.
            Click(Btn("Close"), promo.Close);
            Assert.True(Loaded("MainMenu"));
        }

        /// <summary>
        /// Registers the StorePromo builder only; the scene is built when demo_end loads it.
        /// </summary>
        static void StoreePromoScene() => StandIn.SceneBuilders["StorePromo"] = () =>
        {
            new GameObject("EventSystem").AddComponent<EventSystem>();
            var promo = Ui("StorePromo").AddComponent<StorePromoMenu>();
            StandIn.Set(promo, "defaultSelectable", Btn("Continue", promo.transform));
        };

        // ---- 38 Shortcut menu ----

        ShortcutMenu shortcutMenu;
        Button confirm;
        /// <summary>
        /// Indexed [group, choice]; filled by BuildShortcutMenu for 2 groups of 2 choices.
        /// </summary>
        ToggleButton[,] choices;

        /// <summary>
        /// A CheatModule under parent with one active flag entry, key = flag and value = true;
        /// confirming applies these flags, which the last test reads back.
        /// </summary>
        static CheatModule Module(string flag, Transform parent)
        {
            var module = new GameObject(flag).AddComponent<CheatModule>();
            module.transform.SetParent(parent);
            module.flags.Add(new FlagKVP { active = true, key = flag, value = true });
            return module;
        }

        /// <summary>
        /// Builds the shortcut menu. A GameStart module always sets ia/global/shortcut, and two
        /// ToggleButtonGroups each hold two ToggleButtons. Each toggle's value is a module setting
        /// "ia/choice/g{g}c{c}", so g0c1 belongs to group 0, choice 1.
        /// </summary>
        void BuildShortcutMenu()
        {
            new GameObject("EventSystem").AddComponent<EventSystem>();
            var root = Ui("ShortcutMenu");
            shortcutMenu = root.AddComponent<ShortcutMenu>();
            confirm = Btn("Confirm", root.transform);
            var fixedModules = new GameObject("GameStart");
            Module("ia/global/shortcut", fixedModules.transform);
            var groups = new List<ToggleButtonGroup>();
            choices = new ToggleButton[2, 2];
            for (int g = 0; g < 2; g++)
            {
                var group = Ui("Group" + g, root.transform).AddComponent<ToggleButtonGroup>();
                StandIn.Set(group, "menu", shortcutMenu);
                for (int c = 0; c < 2; c++)
                {
                    var toggle = Btn($"Choice{g}{c}", group.transform).gameObject.AddComponent<ToggleButton>();
                    StandIn.Set(toggle, "value", Module($"ia/choice/g{g}c{c}", toggle.transform));
                    StandIn.Set(toggle, "toggleButtonGroup", group);
                    choices[g, c] = toggle;
                }
                groups.Add(group);
            }
            // The first choice of the first group is the menu's default selection.
            StandIn.Set(shortcutMenu, "defaultButton", choices[0, 0].GetComponent<Button>());
            StandIn.Set(shortcutMenu, "confirmButton", confirm.GetComponent<MenuButton>());
            StandIn.Set(shortcutMenu, "gamestartCheatModules", new List<GameObject> { fixedModules });
            StandIn.Set(shortcutMenu, "toggleButtonGroups", groups);
        }

        /// <summary>
        /// Clicks the choice's button, routing it to that ToggleButton's Toggle.
        /// </summary>
        void Choose(int group, int choice) => Click(choices[group, choice].GetComponent<Button>(), choices[group, choice].Toggle);

        void BootToShortcutMenu()
        {
            StandIn.SceneBuilders["ShortcutMenu"] = BuildShortcutMenu;
            BootToMainMenu();
            // The shortcut button starts a new game through NewGameSkipChapters, which opens the
            // ShortcutMenu scene.
            Click(shortcut, menu.NewGameSkipChapters);
            Assert.True(Loaded("ShortcutMenu"));
            StandIn.Step();
        }

        [Fact]
        public void Toggle_groups_keep_one_choice_each_and_Confirm_waits_for_every_group()
        {
            BootToShortcutMenu();
            // No group has a choice yet, so Confirm starts disabled.
            Assert.False(confirm.interactable);
            Choose(0, 0);
            Choose(0, 1);
            // Choosing a second option in the same group unchecks the first; the group tracks a
            // single Active toggle.
            Assert.False(choices[0, 0].Checked);
            Assert.Same(choices[0, 1], choices[0, 1].GetComponentInParent<ToggleButtonGroup>().Active);
            // One group still has no choice, so Confirm stays disabled.
            Assert.False(confirm.interactable);
            Choose(1, 0);
            Assert.True(confirm.interactable);
            // A checked toggle's button turns red, and an unchecked one keeps white.
            Assert.Equal(Color.red, choices[1, 0].GetComponent<Button>().colors.normalColor);
            Assert.Equal(Color.white, choices[0, 0].GetComponent<Button>().colors.normalColor);
        }

        [Fact]
        public void Confirm_starts_a_new_game_in_the_twins_office_at_the_entrance_with_the_chosen_modules()
        {
            StandIn.SceneBuilders["Player"] = BuildPlayerScene;
            // The target scene only needs a SpawnPointManager tagged Respawn with an "Entrance"
            // child at x = 3, where the player should appear.
            StandIn.SceneBuilders["ClerkTwinOffice"] = () =>
            {
                var spawns = new GameObject("SpawnPoints") { tag = "Respawn" };
                spawns.AddComponent<BririRel.Environment.SpawnPointManager>();
                new GameObject("Entrance").transform.SetParent(spawns.transform);
                spawns.transform.GetChild(0).position = new Vector3(3, 0, 0);
            };
            BootToShortcutMenu();
            Choose(0, 1);
            Choose(1, 0);
            Click(confirm, shortcutMenu.ConfirmDecisions);
            StandIn.Step(2);
            // Click adds a second ConfirmDecisions listener to the same button, so this press runs
            // ConfirmDecisions twice more; the single SpawnPointManager asserted below shows no
            // second game was loaded.
            Click(confirm, shortcutMenu.ConfirmDecisions); // a second press starts no second game

            Assert.True(StandIn.RunUntil(() => context != null && context.State == InputState.Player, 300));
            Assert.Single(Object.FindObjectsOfType<BririRel.Environment.SpawnPointManager>());
            var state = GameState.Instance;
            Assert.Equal("ClerkTwinOffice", state.CurrentScene);
            // The chosen spawn is recorded as the last scene-change trigger.
            Assert.Equal("Entrance", state.LastSceneChangeTrigger);
            // The player was placed on the Entrance marker built at x = 3.
            Assert.Equal(3f, context.Player.transform.position.x);
            // A game started this way also sets the headlamp_off flag, along with the GameStart
            // module's shortcut flag.
            Assert.True(state.GetFlagValue("ia/player/headlamp_off"));
            Assert.True(state.GetFlagValue("ia/global/shortcut"));
            // Only the flags of the chosen toggles, g0c1 and g1c0, are set; the unchosen ones stay
            // false.
            Assert.True(state.GetFlagValue("ia/choice/g0c1") && state.GetFlagValue("ia/choice/g1c0"));
            Assert.False(state.GetFlagValue("ia/choice/g0c0") || state.GetFlagValue("ia/choice/g1c1"));
        }
    }
}
