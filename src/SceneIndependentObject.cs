/*
 * When this object awakes, it marks its GameObject to survive scene loads.
 */
using UnityEngine;

public class SceneIndependentObject : MonoBehaviour {
    private bool created;

    private void Awake() {
        if (!created) {
            DontDestroyOnLoad(gameObject);
            created = true;
        }
    }
}
