/*
 * Sends the game to the main menu as soon as this object wakes.
 */
using UnityEngine;

namespace BririRel.SceneChange
{
    public class InstantSceneSwitch : MonoBehaviour
    {
        private void Awake()
        {
            Singleton<SceneChangeManager>.Instance.ToMainMenu();
        }
    }
}
