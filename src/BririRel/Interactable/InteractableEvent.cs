/*
 * A serializable parameterless UnityEvent, so listeners can be set up in the inspector.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace BririRel.Interactable
{
    [Serializable]
    public class InteractableEvent : UnityEvent
    {
    }
}
