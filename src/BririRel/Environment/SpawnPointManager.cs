/*
 * Finds spawn points by name among this object's descendants. Every descendant without a Switcher
 * is registered under its GameObject name. Objects with a Switcher are searched recursively
 * instead of being registered. If names repeat, the last one visited wins.
 */
using System.Collections.Generic;
using BririRel.SwitcherSystem;
using UnityEngine;

namespace BririRel.Environment {
    public class SpawnPointManager : MonoBehaviour {
        private Dictionary<string, Transform> spawnPoints = new Dictionary<string, Transform>();

        private void GetAllSpawnPoints(GameObject gameObject) {
            
            // GetComponentsInChildren returns the object itself plus all active descendants, hence
            // the self check. Children below a Switcher are already visited here, and the
            // recursion visits them again.
            foreach (Transform childTransform in gameObject.GetComponentsInChildren<Transform>()) {
                GameObject child = childTransform.gameObject;
                if (child != gameObject) {
                    if (child.GetComponent<Switcher>() == null) {
                        spawnPoints[child.name] = child.transform;
                    }
                    else {
                        this.GetAllSpawnPoints(child);
                    }
                }
            }
        }

        public Transform GetSpawnPosition(string spawnPointName) {
            // Rebuilds the lookup on every call, so objects added, renamed or removed later are
            // seen. An unknown name throws KeyNotFoundException.
            spawnPoints.Clear();
            // Starting at this object means only its own hierarchy is searched.
            this.GetAllSpawnPoints(this.gameObject);
            return spawnPoints[spawnPointName];
        }
    }
}
