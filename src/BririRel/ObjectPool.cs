using System.Collections.Generic;
using UnityEngine;

namespace BririRel
{
    /// <summary>
    /// A generic object pool, which instants a predetermined amount of objects.
    /// </summary>
    /// <seealso cref="UnityEngine.MonoBehaviour" />
    public class ObjectPool : MonoBehaviour
    {
        #region Parameter
        #region Private Fields
        private List<GameObject> objectPool;
        #endregion

        #region Public Fields
        [System.NonSerialized] public Transform transformParent;
        #endregion

        #region Properties
        public GameObject Prefab { get; set; }
        public int ObjectAmount { get; set; }
        #endregion
        #endregion

        /// <summary>
        /// Generates the controlled amount of objects with the given prefab and the given parent.
        /// </summary>
        /// <param name="parent">The parent.</param>
        public void InitializePool(Transform parent)
        {
            transformParent = parent;
            objectPool = new List<GameObject>();
            // Copies inherit the inactive state, so every pooled object starts inactive and
            // GetObject can find it.
            Prefab.SetActive(false);
            for (int i = 0; i < ObjectAmount; i++)
            {
                objectPool.Add(Instantiate(Prefab, parent, true));
            }
        }

        /// <summary>
        /// Gets an inactive object from the pool.
        /// </summary>
        /// <returns>The first inactive object in the pool.</returns>
        public GameObject GetObject()
        {
            // The returned object stays inactive until the caller activates it; otherwise the next
            // call returns the same object.
            foreach (GameObject inactiveObject in objectPool)
            {
                if (!inactiveObject.activeSelf)
                {
                    return inactiveObject;
                }
            }
            // The pool grows by one, and the new object is the last entry, which is returned
            // below.
            AddToPool();
            Debug.LogWarning("Not enough game objects in object pool on gameObject '" + gameObject.name + "' to spawn");
            return objectPool[objectPool.Count - 1];
        }

        /// <summary>
        /// Deactivates all the child objects.
        /// </summary>
        public void DeactivateAll()
        {
            foreach (GameObject gameObject in objectPool)
            {
                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Adds a new object to the pool.
        /// </summary>
        private void AddToPool()
        {
            // Uses the parent stored by InitializePool, which must have run first.
            objectPool.Add(Instantiate(Prefab, transformParent, true));
        }
    }
}
