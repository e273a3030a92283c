/*
 * Boots the game. Awake reads the Instance of four singletons so they exist before the target
 * scene loads, and applies the saved screen-shake setting. Start then switches to the main-menu
 * music and loads the target scene.
 */
using BririRel.DialogSystem;
using BririRel.Audio;
using BririRel.Interactable;
using UnityEngine;
using BririRel.DialogBattle;
using BririRel.HUD;
using BririRel.Serialization.Schema;
using BririRel.SkillSystem;
using BririRel.State;
using UnityEngine.SceneManagement;

namespace BririRel.SceneChange
{
    public class GameStarter : MonoBehaviour
    {
        public string targetScene;
        public string musicForFirstLoadOfMainMenu;
    
        private void Awake()
        {
            _ = LocalizationManager.Instance;
            _ = InteractionManager.Instance; 
            _ = DialogBattleDataManager.Instance;
            _ = UIResourceManager.Instance;
            // A missing ScreenShake preference reads as 1, so shaking stays on until the player
            // turns it off.
            ShakeCamera.ShakeEnabled = PlayerPrefs.GetInt("ScreenShake",1) == 1;
        }

        private void Start()
        {
            Singleton<AudioManager>.Instance.ChangeMusic(musicForFirstLoadOfMainMenu);
            SceneManager.LoadScene(targetScene);
        }
    }
}
