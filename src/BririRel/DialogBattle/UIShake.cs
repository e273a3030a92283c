/*
 * Applies camera-style trauma shake to UI: it offsets this rect's anchored position and tilts its
 * first child around Z, both scaled by trauma squared and noise.
 */
using UnityEngine;

namespace BririRel.DialogBattle
{
    public class UIShake : ShakeCamera
    {
        private RectTransform rect;
        private RectTransform shakedRect;

        protected override void Start()
        {
            rect = this.GetComponent<RectTransform>();
            rect.anchoredPosition = Vector2.zero;
        }

        protected override void SetToDefaultPosition()
        {
            if (shakedRect == null)
            {
                // The child is looked up lazily; this object needs at least one child with a
                // `RectTransform`.
                shakedRect = transform.GetChild(0).GetComponent<RectTransform>();
            }
            rect.anchoredPosition = Vector2.zero;
            Vector3 rotation = shakedRect.eulerAngles;
            rotation.z = 0;
            shakedRect.eulerAngles = rotation;
        }

        protected override void ShakeAccordingToTrauma()
        {
            Debug.Log("Shaking, trauma " + Trauma);
            if (shakedRect == null)
            {
                shakedRect = transform.GetChild(0).GetComponent<RectTransform>();
            }
            shakedRect = transform.GetChild(0).GetComponent<RectTransform>();

            // Squaring trauma makes small amounts shake little, e.g. trauma 0.5 gives a quarter of
            // the maximum angle before noise.
            float cameraShakeAngle = maxShakeAngle * Trauma * Trauma * MapPerlinNoise(angleNoise.Current);

            float xOffset = maxShakeOffset * Trauma * Trauma * MapPerlinNoise(xNoise.Current);
            float yOffset = maxShakeOffset * Trauma * Trauma * MapPerlinNoise(yNoise.Current);

            Vector3 pos = Vector3.zero;
            pos += new Vector3(xOffset, yOffset, 0f);
            // Position shake moves this rect, while the rotation below is applied to the child.
            rect.anchoredPosition = pos;

            Vector3 rotation = shakedRect.eulerAngles;
            rotation.z = cameraShakeAngle;
            shakedRect.eulerAngles = rotation;

            // Advances the noise iterators so the next frame samples new values.
            MovePerlinIterators();
        }
    }
}
