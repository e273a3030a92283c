/*
 * Sets every listed GameObject active on Activate and inactive on Deactivate, so a switcher spawn
 * can show or hide parts of itself.
 */
using UnityEngine;

namespace BririRel.SwitcherSystem
{

    public class ReactionalObjects : MonoBehaviour, IReactional
    {

        public GameObject[] gameObjects;

        public void Activate()
        {
            foreach (var gameObject in gameObjects)
            {
                gameObject.SetActive(true);
            }
        }

        public void Deactivate()
        {
            foreach (var gameObject in gameObjects)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
