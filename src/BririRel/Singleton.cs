using UnityEngine;

namespace BririRel
{
    /// <summary>
    /// A generic approach to Singleton Patterns. Once added to the Monobehavior Implementation, the Singleton spans from the Scene loading to the end of the game.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        #region Parameter
        /// <summary>
        /// The instance
        /// </summary>
        private static T _instance;

        #region Properties
        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>
        /// The instance.
        /// </value>
        public static T Instance
        {
            get
            {
                return _instance == null ? null : Singleton<T>._instance;
            }
        }
        #endregion
        #endregion

        #region MonoBehavior Callback
        /// <summary>
        /// Awakes this instance. If no instance is found, the own instance is used. Otherwise the gameObject is destroyed.
        /// </summary>
        protected virtual void Awake()
        {
            if (_instance != null)
            {
                Destroy(gameObject);
#if UNITY_EDITOR
                Debug.Log($"Destroyed Duplicate of Scene-persistent {typeof(T).Name} Singleton ");
#endif
            }
            else
            {
                _instance = gameObject.GetComponent<T>();
                DontDestroyOnLoad(_instance);
            }
        }
        #endregion
    }
}
