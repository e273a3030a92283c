/*
 * Forwards each OnGUI call to the Reporter component on the same GameObject, which it looks up
 * once in Awake.
 */
using UnityEngine;

public class ReporterGUI : MonoBehaviour {
	Reporter reporter;
	// Use this for initialization
	void Awake () {
		reporter = gameObject.GetComponent<Reporter>();
	}

	void OnGUI() {
		reporter.OnGUIDraw ();
	}
}
