using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example
{
    /// <summary>
    /// Starts the game as the engine would: loads the boot scene, then runs frames. Each line of
    /// standard input is one frame's input: button names are pressed ("Submit"), a name followed
    /// by a number sets that axis ("Horizontal 1"). The run ends at Application.Quit or after the
    /// number of frames given as the first argument (600 by default).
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
            bool inputOpen = true;
            for (int frame = 0; frame < frames && !StandIn.QuitRequested; frame++)
            {
                string line = inputOpen ? Console.In.ReadLine() : null;
                inputOpen = line != null;
                if (line != null) Feed(line);
                StandIn.Step();
            }
            Debug.Log($"Stopped after {Time.frameCount} frames in scene '{SceneManager.GetActiveScene().name}'");
            return 0;
        }

        private static void Feed(string line)
        {
            string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < words.Length; i++)
            {
                if (i + 1 < words.Length && float.TryParse(words[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
                {
                    StandIn.SetAxis(words[i], value);
                    i++;
                }
                else StandIn.Press(words[i]);
            }
        }
    }
}
