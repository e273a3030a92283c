/*
 * Forwards selection of this element to onSelectAction only when the selection came with vertical
 * axis input, and never as instant. Focus invokes the callback directly, so the callback must be
 * assigned before either path runs.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class ScrollOnSelect : MonoBehaviour, ISelectHandler {
    public Action<GameObject, bool> onSelectAction;

    public void OnSelect(BaseEventData evData) {
        if (Mathf.Abs(Input.GetAxisRaw("Vertical")) > 0.01f) {
            Focus(false);
        }
    }

    public void Focus(bool instant = false) {
        onSelectAction.Invoke(gameObject, instant);
    }
}
