/*
 * Menu whose ToMainMenu requests the main-menu scene change once; after that, the fading flag
 * makes later presses do nothing.
 */
using UnityEngine;
using BririRel.SceneChange;

namespace BririRel.Menu
{
    public class Disclaimer : Menu
    {
        private bool fading = false;

        public void ToMainMenu()
        {
            if (fading)
                return;

            Singleton<SceneChangeManager>.Instance.ToMainMenu();
            fading = true;
        }

        public override void UpdateNavigation() {}
    }
}
