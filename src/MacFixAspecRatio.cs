/*
 * Sizes this camera's orthographic view so its width equals the reference rect's width multiplied
 * by its x scale.
 */
using UnityEngine;

public class MacFixAspecRatio : MonoBehaviour {
    [SerializeField]
    private RectTransform reference;

    private void Awake() {
        Camera cam = GetComponent<Camera>();
        cam.orthographicSize = reference.rect.width * reference.localScale.x / 2f / cam.aspect;
    }
}
