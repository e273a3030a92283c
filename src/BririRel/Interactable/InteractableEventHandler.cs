/*
 * Signature of handlers that receive an interactable event identifier string.
 */
using UnityEngine;

namespace BririRel.Interactable
{
    public delegate void InteractableEventHandler(string eventCaseIdentifier);
}
