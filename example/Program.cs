using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example
{
    /// <summary>
    /// Starts the game as the engine would: loads the boot scene, then runs frames. The run ends at
    /// Application.Quit or after the number of frames given as the first argument (600 by default).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int frames = args.Length > 0 ? int.Parse(args[0]) : 600;
            BootScene.Register();
            SceneManager.sceneLoaded += (scene, mode) =>
                Debug.Log($"Scene '{scene.name}' loaded; music: {BririRel.Singleton<BririRel.Audio.AudioManager>.Instance?.currentSong ?? "none"}");
            SceneManager.LoadScene(BootScene.Name);
            StandIn.Step(frames);
            Debug.Log($"Stopped after {Time.frameCount} frames in scene '{SceneManager.GetActiveScene().name}'");
            return 0;
        }
    }
}
