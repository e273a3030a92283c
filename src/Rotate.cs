/*
 * Spins the object about y at 100 degrees per second, starting from its initial orientation.
 */
using UnityEngine;

public class Rotate : MonoBehaviour {
    Vector3 angle;
    void Start() {
        angle = transform.eulerAngles;
    }

    void Update() {
        angle.y += Time.deltaTime * 100;
        transform.eulerAngles = angle;
    }
}
