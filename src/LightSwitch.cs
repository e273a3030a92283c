/*
 * Sets the scene's ambient light to a serialized HDR color without alpha. This happens on Start
 * unless activateOnStart is off, or whenever Activate is called.
 */
using UnityEngine;

public class LightSwitch : MonoBehaviour {
    [ColorUsage(false, true)]
    [SerializeField]
    private Color color;

    [SerializeField]
    private bool activateOnStart = true;

    private void Start() {
        if (activateOnStart) {
            Activate();
        }
    }

    public void Activate() {
        RenderSettings.ambientLight = color;
        Debug.Log("Changed Color of ambient light to #" + ColorUtility.ToHtmlStringRGBA(color));
    }
}
