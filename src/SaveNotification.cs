/*
 * Fires the Animator's Saving trigger when Show is called. The trigger hash is computed once and
 * shared by all instances.
 */
using UnityEngine;

public class SaveNotification : MonoBehaviour {
    private static readonly int saving = Animator.StringToHash("Saving");

    private Animator animator;

    private void Awake() {
        animator = GetComponent<Animator>();
    }

    public void Show() {
        animator.SetTrigger(saving);
    }
}
