/*
 * Drives the game's boot sequence in the test host and checks that the managers, the menu music
 * and the scene transitions come up. Boot registers the boot scene, loads it and steps frames
 * until "MainMenu" is the active scene. DialogTests and DogCameraTests call it before building
 * anything. Tests that add a scene register a builder under the scene's name before loading it.
 */
using BririRel;
using BririRel.Audio;
using BririRel.DialogBattle;
using BririRel.DialogSystem;
using BririRel.HUD;
using BririRel.Interactable;
using BririRel.Menu;
using BririRel.SceneChange;
using Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class BootTests : TestGame
    {
        /// <summary>Loads the boot scene as the example does and runs until the target scene is up.</summary>
        public static void Boot()
        {
            BootScene.Register();
            SceneManager.LoadScene(BootScene.Name);
            // RunUntil returns whether the condition held within the limit given, here 10, so a
            // boot that never reaches the menu fails here.
            Assert.True(StandIn.RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu", 10));
        }

        [Fact]
        public void Boot_loads_the_managers_starts_the_music_and_the_target_scene()
        {
            // Stored before Boot so the boot reads it, and ShakeEnabled is then expected to follow
            // the stored 0.
            PlayerPrefs.SetInt("ScreenShake", 0);
            Boot();

            Assert.False(ShakeCamera.ShakeEnabled);
            Assert.Equal("Ghost", LocalizationManager.Instance.GetText("player"));
            Assert.Contains("default", InteractionManager.Instance.Interactables.Keys);
            Assert.Contains("player/begin", InteractionManager.Instance.Interactables.Keys);
            Assert.NotEmpty(DialogBattleDataManager.Instance.CharacterBattleInfo);
            Assert.NotNull(UIResourceManager.Instance.ContinueSymbols);
            var audio = Singleton<AudioManager>.Instance;
            Assert.Equal(BootScene.MenuMusic, audio.currentSong);
            var music = (AudioSource)StandIn.Get(audio, "musicAudioSource2");
            // Either of the two music sources may be the one playing, so the test accepts both.
            Assert.True(music.isPlaying || ((AudioSource)StandIn.Get(audio, "musicAudioSource")).isPlaying);
        }

        [Fact]
        public void Disclaimer_fades_to_black_loads_the_main_menu_and_fades_back()
        {
            Boot();
            // Registered after Boot and before LoadScene, so loading "Disclaimer" builds this
            // object; one Step lets it appear before FindObjectOfType.
            StandIn.SceneBuilders["Disclaimer"] = () => new GameObject("Disclaimer").AddComponent<Disclaimer>();
            SceneManager.LoadScene("Disclaimer");
            StandIn.Step();
            var black = (CanvasGroup)StandIn.Get(Singleton<SceneChangeManager>.Instance, "blackImage");

            Object.FindObjectOfType<Disclaimer>().ToMainMenu();
            // The order is checked: full black first, then the scene switch, then the fade back to
            // alpha 0.
            Assert.True(StandIn.RunUntil(() => black.alpha >= 1f, 300));
            Assert.True(StandIn.RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu", 5));
            Assert.True(StandIn.RunUntil(() => black.alpha <= 0f, 300));
        }

        [Fact]
        public void InstantSceneSwitch_goes_to_the_main_menu()
        {
            Boot();
            StandIn.SceneBuilders["Intro"] = () => new GameObject("Switch").AddComponent<InstantSceneSwitch>();
            SceneManager.LoadScene("Intro");
            StandIn.Step();
            // One step after loading, the switch has not happened yet; it happens only later.
            Assert.Equal("Intro", SceneManager.GetActiveScene().name);
            Assert.True(StandIn.RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu", 300));
        }
    }
}
