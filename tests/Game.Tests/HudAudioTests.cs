/*
 * Tests the HUD components and AudioManager by building their objects in code inside
 * StandIn.Build, writing and reading private fields by name through StandIn.Set and StandIn.Get,
 * and advancing frames with StandIn.Step and StandIn.RunUntil. BuildHud recreates the inspector's
 * key-to-button mapping through reflection. BootWithSounds boots the game and fills the
 * AudioManager with generated clips. Fades are checked by stepping a counted number of frames and
 * then reading the volume, clip and position of the two music sources. Press, Ui, Btn and Selected
 * come from MenuTests.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BririRel;
using BririRel.Audio;
using BririRel.HUD;
using BririRel.Menu;
using BririRel.State;
using Example;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.MenuTests;

namespace Game.Tests
{
    /// <summary>On-screen controls, room name, selection marker, menu helpers (job 39) and audio (job 40).</summary>
    public class HudAudioTests : TestGame
    {
        /// <summary>
        /// Button i is named "Control" + i in this order. The FindAll assertions compare the
        /// visible keys in this same order.
        /// </summary>
        internal static readonly ControlKey[] Keys =
            { ControlKey.Look, ControlKey.Take, ControlKey.Interact, ControlKey.SkillList, ControlKey.ItemList, ControlKey.CollectibleList, ControlKey.Menu };

        /// <summary>The HUD's control buttons, one a key, mapped as the inspector maps them.</summary>
        internal static OnScreenControls BuildHud(Transform parent = null)
        {
            var hud = Ui("OnScreenControls", parent).AddComponent<OnScreenControls>();
            // The mapping type is nested and non-public, so it is reached by reflection. If the
            // name changes, GetNestedType returns null and Array.CreateInstance throws.
            Type mapType = typeof(OnScreenControls).GetNestedType("ControlButtonMapping", BindingFlags.NonPublic);
            Array map = Array.CreateInstance(mapType, Keys.Length);
            for (int i = 0; i < Keys.Length; i++)
            {
                var button = Ui("Control" + i, hud.transform).AddComponent<ControlButton>();
                var text = Ui("Text", button.transform).AddComponent<TextMeshProUGUI>();
                // Sets the button's private image, text-rect and text fields by name, the way the
                // inspector would.
                StandIn.Set(button, "controlImage", Ui("Image", button.transform).AddComponent<Image>());
                StandIn.Set(button, "controlText", text.rectTransform);
                StandIn.Set(button, "textComponent", text);
                object mapping = Activator.CreateInstance(mapType);
                mapType.GetField("controlKey").SetValue(mapping, Keys[i]);
                mapType.GetField("controlButton").SetValue(mapping, button);
                map.SetValue(mapping, i);
            }
            // Hands the filled array to the private controls field, which hud.Controls then reads
            // by key.
            StandIn.Set(hud, "controls", map);
            return hud;
        }

        /// <summary>
        /// Includes inactive children, because hidden buttons still have their labels checked.
        /// </summary>
        static string Label(ControlButton b) => b.GetComponentInChildren<TextMeshProUGUI>(true).text;
        /// <summary>
        /// Returns null when the image has no sprite.
        /// </summary>
        static string SpriteOf(ControlButton b) => ((Image)StandIn.Get(b, "controlImage")).sprite?.name;
        static Sprite SpriteIn(ControlButton b) => ((Image)StandIn.Get(b, "controlImage")).sprite;

        OnScreenControls hud;
        ControlButton Button(ControlKey key) => hud.Controls[key];
        bool Shown(ControlKey key) => Button(key).gameObject.activeSelf;

        void BuildHudScene()
        {
            // Builds the HUD in the scene callback, then runs one frame before any assertion.
            StandIn.Build(() => hud = BuildHud());
            StandIn.Step();
        }

        // ---- 39 HUD ----

        [Fact]
        public void On_screen_controls_show_the_interactable_keys_and_SwitchControls_swaps_their_sprites()
        {
            BuildHudScene();
            // Before any context is set, no control is visible.
            Assert.All(Keys, key => Assert.False(Shown(key)));

            // A numbered id still uses the door's context, which labels Interact as "Open".
            hud.SetInteractableContext("door$007");
            Assert.All(Keys, key => Assert.True(Shown(key)));
            Assert.Equal("Open", Label(Button(ControlKey.Interact)));
            Assert.Equal("Menu", Label(Button(ControlKey.Menu)));
            Assert.Equal("Menu", SpriteOf(Button(ControlKey.Menu)));
            // Sprites start from the Xbox set.
            var xbox = UIResourceManager.Instance.ControlVisuals[InputType.Xbox];
            Assert.Same(xbox.GetSprite("Take"), SpriteIn(Button(ControlKey.Take)));

            // SwitchControls moves from Xbox to Keyboard, stores it in PlayerPrefs as 1, and swaps
            // every sprite to the keyboard set.
            Press("SwitchControls");
            Assert.Equal(InputType.Keyboard, OnScreenControls.CurrentInputType);
            Assert.Equal(1, PlayerPrefs.GetInt("InputType"));
            Assert.Same(UIResourceManager.Instance.ControlVisuals[InputType.Keyboard].GetSprite("Take"), SpriteIn(Button(ControlKey.Take)));
        }

        [Fact]
        public void Each_context_shows_its_keys_with_its_labels_and_the_labels_follow_the_language()
        {
            BuildHudScene();
            hud.SetCollectibleContext("col/letter");
            Assert.False(Shown(ControlKey.Look));
            Assert.False(Shown(ControlKey.Interact));
            Assert.Equal("Collect", Label(Button(ControlKey.Take)));

            hud.SetDogNavigationContext();
            Assert.False(Shown(ControlKey.Look));
            Assert.False(Shown(ControlKey.SkillList));
            Assert.Equal("Motivate", Label(Button(ControlKey.Interact)));
            Assert.Equal("Intimidate", Label(Button(ControlKey.Take)));
            Assert.Equal("Reset", Label(Button(ControlKey.ItemList)));

            hud.SetFreeRoamContext();
            // Free roam shows exactly these four keys, in Keys order, and puts the Take label
            // back.
            Assert.Equal(new[] { ControlKey.SkillList, ControlKey.ItemList, ControlKey.CollectibleList, ControlKey.Menu }, Array.FindAll(Keys, Shown));
            Assert.Equal("Take", Label(Button(ControlKey.Take)));

            hud.SetCollapseMinigameContext();
            // The collapse minigame leaves only Menu.
            Assert.Equal(new[] { ControlKey.Menu }, Array.FindAll(Keys, Shown));

            hud.SetDogNavigationContext();
            try
            {
                // Expected texts are read from LocalizationManager, not written as literals. The
                // finally block restores en-US for the other tests.
                BririRel.DialogSystem.LocalizationManager.Instance.ChangeLanguage("de-DE");
                hud.UpdateControlKeyTexts();
                Assert.Equal(BririRel.DialogSystem.LocalizationManager.Instance.GetText("dogNavigation/Take_button"), Label(Button(ControlKey.Take)));
                Assert.Equal(BririRel.DialogSystem.LocalizationManager.Instance.GetText("Menu_button"), Label(Button(ControlKey.Menu)));
            }
            finally { BririRel.DialogSystem.LocalizationManager.Instance.ChangeLanguage("en-US"); }
        }

        [Fact]
        public void Room_name_shows_the_entered_room_else_unknown_room()
        {
            // RoomName reads its flags from GameState, so a fresh state is needed first.
            GameState.CreateNew();
            RoomName room = null;
            StandIn.Build(() =>
            {
                room = Ui("RoomName").AddComponent<RoomName>();
                Ui("Text", room.transform).AddComponent<TextMeshProUGUI>();
            });
            StandIn.Step();
            // The name stays hidden until a room is displayed.
            Assert.False(room.gameObject.activeSelf);
            var text = room.GetComponentInChildren<TextMeshProUGUI>(true);

            room.DisplayRoomName("ClerkTwinOffice");
            Assert.True(room.gameObject.activeSelf);
            // Until the flag stateIdentifierBeginning + room name is set, "Unknown room" is shown.
            Assert.Equal("Unknown room", text.text);
            GameState.Instance.SetFlagValue(RoomName.stateIdentifierBeginning + "ClerkTwinOffice", true);
            room.DisplayRoomName("ClerkTwinOffice");
            Assert.Equal("Twins' Office", text.text);
        }

        [Fact]
        public void Selection_marker_steps_over_unselectable_entries_wraps_and_submits()
        {
            // Boots with sounds so the marker's move can play an effect, which is asserted at
            // Effects.isPlaying.
            BootWithSounds();
            SelectionMarker marker = null;
            var entries = new GameObject[4];
            StandIn.Build(() =>
            {
                var panel = Ui("Panel");
                var list = Ui("List", panel.transform).AddComponent<VerticalLayoutGroup>();
                for (int i = 0; i < 4; i++) entries[i] = Ui("Entry" + i, list.transform);
                // Entry 1 is tagged NotSelectable, so every move has to step over it.
                entries[1].tag = "NotSelectable";
                marker = Ui("Marker", panel.transform).AddComponent<SelectionMarker>();
            });
            StandIn.Step();
            int at = -1, submitted = -1;
            marker.OnChange = (current, last) => at = current;
            marker.OnSubmit = i => submitted = i;
            marker.JumpToPosition(0);

            // Holds the axis for one frame, then waits up to 30 frames until the marker can move
            // again, so each call is exactly one move.
            void Move(float vertical)
            {
                StandIn.SetAxis("Vertical", vertical);
                StandIn.Step();
                StandIn.SetAxis("Vertical", 0);
                Assert.True(StandIn.RunUntil(() => marker.Moveable, 30));
            }
            // A vertical value of -1 moves down: from 0 it skips entry 1 and lands on 2, and the
            // marker's y follows.
            Move(-1);
            Assert.Equal(2, at);
            Assert.Equal(entries[2].transform.position.y, marker.transform.position.y);
            Assert.True(Effects.isPlaying);
            // Moving up from 2 skips entry 1 and returns to 0. Moving up again from 0 wraps to the
            // last entry, 3.
            Move(1);
            Assert.Equal(entries[0].transform.position.y, marker.transform.position.y);
            Move(1);
            Assert.Equal(3, at);
            Assert.Equal(entries[3].transform.position.y, marker.transform.position.y);
            // Submit reports the current index, 3, to OnSubmit.
            Press("Submit");
            Assert.Equal(3, submitted);
        }

        [Fact]
        public void Menu_helpers_select_on_hover_skip_disabled_buttons_enter_groups_and_sound_on_keys()
        {
            BootWithSounds();
            Button a = null, b = null, c = null, first = null, second = null;
            Selectable group = null;
            var scrolled = new List<(GameObject, bool)>();
            StandIn.Build(() =>
            {
                // Navigation events are turned off so the EventSystem does not move the selection
                // on the axis. Only the helper components under test do.
                new GameObject("EventSystem").AddComponent<EventSystem>().sendNavigationEvents = false;
                a = Btn("A"); b = Btn("B"); c = Btn("C");
                a.gameObject.AddComponent<ButtonHighlightFix>();
                b.gameObject.AddComponent<ButtonHighlightFix>();
                b.gameObject.AddComponent<SkipNonInteractable>();
                b.interactable = false;
                // Explicit navigation gives SkipNonInteractable somewhere to go from b: up to a,
                // down to c.
                b.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnUp = a, selectOnDown = c };
                c.gameObject.AddComponent<SelectableSelectSound>();
                c.gameObject.AddComponent<ScrollOnSelect>().onSelectAction = (go, instant) => scrolled.Add((go, instant));
                group = Ui("Group").AddComponent<Selectable>();
                group.gameObject.AddComponent<SkipNonInteractable>();
                first = Btn("First", group.transform);
                first.interactable = false;
                second = Btn("Second", group.transform);
                group.gameObject.AddComponent<SelectableGroup>();
            });
            StandIn.Step();

            // Hovering the disabled b selects nothing. Hovering a selects it.
            b.GetComponent<ButtonHighlightFix>().OnPointerEnter(null);
            Assert.Null(Selected);
            a.GetComponent<ButtonHighlightFix>().OnPointerEnter(null);
            Assert.Same(a.gameObject, Selected);

            // With the axis held down, selecting the disabled b passes on to c, which plays its
            // select sound and reports one non-instant scroll.
            StandIn.SetAxis("Vertical", -1);
            b.Select();
            StandIn.Step();
            Assert.Same(c.gameObject, Selected);
            Assert.True(Effects.isPlaying);
            Assert.Equal(new[] { (c.gameObject, false) }, scrolled);

            // Selecting the group moves into it and skips the disabled first child, ending on
            // second.
            group.Select();
            StandIn.Step();
            Assert.Same(second.gameObject, Selected);
        }

        [Fact]
        public void Loading_screen_loads_its_scene_after_a_moment()
        {
            // The builder for the Loading scene places a LoadingScreen whose private sceneName is
            // Credits.
            StandIn.SceneBuilders["Loading"] = () => StandIn.Set(new GameObject("Loading").AddComponent<LoadingScreen>(), "sceneName", "Credits");
            SceneManager.LoadScene("Loading");
            StandIn.Step(20);
            // After 20 frames the screen is still up. The switch to Credits has to arrive within
            // 30 more.
            Assert.Equal("Loading", SceneManager.GetActiveScene().name);
            Assert.True(StandIn.RunUntil(() => SceneManager.GetActiveScene().name == "Credits", 30));
        }

        // ---- 40 Audio ----

        AudioManager audio;
        AudioSource music1, music2;
        /// <summary>
        /// Reads the private effects source from AudioManager.
        /// </summary>
        AudioSource Effects => (AudioSource)StandIn.Get(audio, "effectAudioSource");
        /// <summary>
        /// Music alternates between two sources, so the one playing is the current track.
        /// </summary>
        AudioSource Playing => music1.isPlaying ? music1 : music2;

        /// <summary>
        /// Every name played by these tests must appear here, or Play finds nothing.
        /// </summary>
        static readonly string[] Tracks = { "bgm_maintheme", "bgm_maintheme_ghost", "bgm_maintheme_somber", "bgm_maintheme_doggo", "bgm_exploration",
            "bgm_exploration_clerk1", "bgm_exploration_politician", "bgm_battle", "bgm_switch_on", "menu_button_select", "menu_button_click" };

        /// <summary>The boot scene, its AudioManager holding every track and menu sound the tests play.</summary>
        void BootWithSounds()
        {
            BootTests.Boot();
            audio = Singleton<AudioManager>.Instance;
            // Each clip is 60 seconds of stereo at 44100 Hz, looping at volume 0.8. That volume is
            // the level the fade-in checks wait for.
            audio.sounds = Array.ConvertAll(Tracks, t => new Sound { name = t, clip = AudioClip.Create(t, 44100 * 60, 2, 44100, false), volume = 0.8f, pitch = 1, loop = true });
            music1 = (AudioSource)StandIn.Get(audio, "musicAudioSource");
            music2 = (AudioSource)StandIn.Get(audio, "musicAudioSource2");
        }

        [Fact]
        public void Saved_volumes_are_applied_at_start_and_effects_play()
        {
            // Only the music volume is saved, at 1, which the mixer takes as 0 dB (20·log10 1).
            // The effect volume is unset and arrives as 20·log10 0.5, about -6.02 dB.
            PlayerPrefs.SetFloat("MusicVolume", 1f);
            BootWithSounds();
            var mixer = (UnityEngine.Audio.AudioMixer)StandIn.Get(audio, "audioMixer");
            Assert.True(mixer.GetFloat("MusicVolume", out float music));
            Assert.True(mixer.GetFloat("EffectVolume", out float effects));
            Assert.Equal(0f, music, 3);
            Assert.Equal(20 * Math.Log10(0.5), effects, 3);

            // An unknown name plays nothing and does not throw.
            audio.Play("nothing_of_that_name");
            Assert.False(Effects.isPlaying);
            audio.Play("menu_button_click");
            Assert.True(Effects.isPlaying);
        }

        [Fact]
        public void ChangeMusic_fades_the_new_track_in_and_StopMusic_fades_it_out()
        {
            BootWithSounds();
            GameState.CreateNew();
            audio.ChangeMusic("bgm_exploration");
            // currentSong changes at once, while the new source starts near silent and reaches 0.8
            // within 45 frames.
            Assert.Equal("bgm_exploration", audio.currentSong);
            AudioSource source = Playing;
            Assert.Equal("bgm_exploration", source.clip.name);
            Assert.True(source.volume < 0.1f);
            StandIn.Step(45);
            Assert.True(source.volume >= 0.8f);

            // With the light switch pressed twice, a request for bgm_switch_on is ignored and the
            // current song stays.
            GameState.Instance.SetCounterValue("ia/mh_light_switch/pressed", _ => 2);
            audio.ChangeMusic("bgm_switch_on");
            Assert.Equal("bgm_exploration", audio.currentSong);

            audio.ChangeMusic("stop");
            // "stop" sets currentSong to "none" at once, but the source fades: after 60 frames it
            // is still playing at reduced volume, and it stops within 150 more.
            Assert.Equal("none", audio.currentSong);
            StandIn.Step(60);
            Assert.True(source.isPlaying && source.volume < 0.8f);
            Assert.True(StandIn.RunUntil(() => !source.isPlaying, 150));

            // A track asked for while the stop still fades out keeps playing.
            audio.ChangeMusic("bgm_exploration");
            StandIn.Step(45);
            audio.ChangeMusic("stop");
            StandIn.Step(30);
            audio.ChangeMusic("bgm_maintheme");
            StandIn.Step(240);
            Assert.True(Playing.isPlaying);
            Assert.Equal("bgm_maintheme", Playing.clip.name);
        }

        [Fact]
        public void ResetMusic_cross_fades_to_the_scene_track_keeping_the_position_within_a_family()
        {
            BootWithSounds();
            // CreateNew returns the new state, so its scene can be set on the same line.
            GameState.CreateNew().CurrentScene = "Hallway2";
            audio.ResetMusic();
            StandIn.Step(60);
            AudioSource exploration = Playing;
            Assert.Equal("bgm_exploration", exploration.clip.name);

            GameState.Instance.CurrentScene = "Clerk1Office";
            audio.ResetMusic();
            // The clerk track goes on the other source, so both play during the cross-fade.
            AudioSource clerk = exploration == music1 ? music2 : music1;
            Assert.Equal("bgm_exploration_clerk1", clerk.clip.name);
            // The two tracks belong to the same family, so the new track starts at the old one's
            // sample position. The check that it is above 0 proves the position was carried over
            // and not reset.
            Assert.Equal(exploration.timeSamples, clerk.timeSamples);
            Assert.True(clerk.timeSamples > 0);
            StandIn.Step(60);
            Assert.False(exploration.isPlaying);
            Assert.True(clerk.volume >= 0.8f);

            // Stopped music comes back with the scene's track, even on the source that held it.
            audio.StopMusic();
            Assert.True(StandIn.RunUntil(() => !clerk.isPlaying, 240));
            audio.ResetMusic();
            StandIn.Step(60);
            Assert.True(Playing.isPlaying);
            Assert.Equal("bgm_exploration_clerk1", Playing.clip.name);
        }

        /// <summary>
        /// A null expectation means ResetMusic must keep the bgm_battle track started just before.
        /// An empty flag string sets no flags.
        /// </summary>
        [Theory]
        [InlineData("Mainhall", "", null)]
        [InlineData("Mainhall", "ia/mh_light_switch/active", "bgm_maintheme")]
        [InlineData("Mainhall", "ia/mh_light_switch/active itm/stamp_pad/wet", "bgm_maintheme_ghost")]
        [InlineData("Hallway1", "", "bgm_maintheme")]
        [InlineData("Hallway1", "skl/charm/learned", "bgm_exploration")]
        [InlineData("Hallway4", "ia/player/motivated_himself", "bgm_maintheme_somber")]
        [InlineData("Hallway4", "ia/player/motivated_himself ia/dog/follows_player", "bgm_maintheme_doggo")]
        [InlineData("Hallway5", "ia/dog/follows_player", "bgm_maintheme")]
        [InlineData("FinalRoom", "", "bgm_exploration_politician")]
        [InlineData("FinalRoom", "ia/final_battle/won", "bgm_maintheme_somber")]
        [InlineData("CollapseHallway", "", null)]
        [InlineData("SomewhereElse", "", "bgm_exploration")]
        public void Music_is_chosen_by_scene_and_flags(string scene, string flags, string expected)
        {
            BootWithSounds();
            var state = GameState.CreateNew();
            state.CurrentScene = scene;
            // RemoveEmptyEntries turns an empty string into no flags at all.
            foreach (string flag in flags.Split(' ', StringSplitOptions.RemoveEmptyEntries)) state.SetFlagValue(flag, true);
            // A known track is started first, so a scene with no chosen music can be told apart:
            // currentSong then stays bgm_battle.
            audio.ChangeMusic("bgm_battle");
            audio.ResetMusic();
            Assert.Equal(expected ?? "bgm_battle", audio.currentSong);
        }
    }
}
