/*
 * Waits half a second of scaled time after the scene starts, then begins loading the scene named
 * in the inspector asynchronously.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace BririRel.Menu
{
    public class LoadingScreen : MonoBehaviour
    {
        [SerializeField]
        private string sceneName;

        private IEnumerator Start()
        {
            yield return new WaitForSeconds(0.5f);
            SceneManager.LoadSceneAsync(sceneName);
        }
    }

}
