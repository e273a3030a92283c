/*
 * Registers Build in StandIn.SceneBuilders under the name "Boot" and, when Build is called,
 * creates that scene's objects from code. Build makes an AudioManager whose sounds are one looping
 * clip for each name in Tracks. It passes the manager a mixer and three child audio sources
 * through StandIn.Set, by field name. It then adds a SceneChangeManager with a transparent black
 * CanvasGroup and its start scene and spawn point, and a GameStarter aimed at MainMenu with
 * MenuMusic.
 */
using BririRel.Audio;
using BririRel.SceneChange;
using UnityEngine;
using UnityEngine.Audio;

namespace Example
{
    /// <summary>
    /// The boot scene's objects, built in code as the scene would hold them: the music and effect
    /// sources with their sounds, the fade canvas of the SceneChangeManager, and the GameStarter.
    /// </summary>
    public static class BootScene
    {
        public const string Name = "Boot";
        public const string MenuMusic = "bgm_maintheme";
        public static readonly string[] Tracks = { MenuMusic, "bgm_exploration", "bgm_battle", "bgm_maintheme_somber" };

        /// <summary>
        /// Program.Main calls this before it loads Name, so the builder is registered before the
        /// Boot scene is loaded.
        /// </summary>
        public static void Register() => StandIn.SceneBuilders[Name] = Build;

        public static void Build()
        {
            var audio = new GameObject("AudioManager");
            var sounds = new System.Collections.Generic.List<Sound>();
            foreach (string track in Tracks)
                sounds.Add(new Sound { name = track, clip = AudioClip.Create(track, 44100 * 60, 2, 44100, false), volume = 0.8f, pitch = 1, loop = true });
            var manager = audio.AddComponent<AudioManager>();
            manager.sounds = sounds.ToArray();
            AudioSource Source(string name, bool loop)
            {
                var source = new GameObject(name).AddComponent<AudioSource>();
                source.transform.SetParent(audio.transform);
                source.loop = loop;
                return source;
            }
            StandIn.Set(manager, "audioMixer", new AudioMixer { name = "Master" });
            StandIn.Set(manager, "musicAudioSource", Source("Music", true));
            StandIn.Set(manager, "musicAudioSource2", Source("Music2", true));
            StandIn.Set(manager, "effectAudioSource", Source("Effects", false));

            var sceneChange = new GameObject("SceneChangeManager").AddComponent<SceneChangeManager>();
            var black = new GameObject("Black", typeof(RectTransform)).AddComponent<CanvasGroup>();
            black.transform.SetParent(sceneChange.transform);
            black.alpha = 0;
            StandIn.Set(sceneChange, "blackImage", black);
            StandIn.Set(sceneChange, "gameStartScene", "ClerkTwinOffice");
            StandIn.Set(sceneChange, "gameStartSpawnPoint", "Entrance");

            var starter = new GameObject("GameStarter").AddComponent<GameStarter>();
            starter.targetScene = "MainMenu";
            // MenuMusic is also the first entry of Tracks, so manager.sounds holds a Sound with
            // this name.
            starter.musicForFirstLoadOfMainMenu = MenuMusic;
        }
    }
}
