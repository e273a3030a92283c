/*
 * Keeps at most one ToggleButton in the group active. After every report it asks the menu to
 * recheck its confirm button.
 */
using BririRel.State;
using UnityEngine;

public class ToggleButtonGroup : MonoBehaviour {
    [SerializeField]
    private ShortcutMenu menu;

    public ToggleButton Active { get; private set; }

    public CheatModule ActiveValue {
        get {
            if (Active == null) {
                return null;
            }
            return Active.Value;
        }
    }

    public void UpdateToggleButtons(ToggleButton referenceToggleButton) {
        if (Active == referenceToggleButton) {
            if (!referenceToggleButton.Checked) {
                Active = null;
            }
        } else if (Active != null) {
            // Example: while A is active, B gets checked. Unchecking A re-enters this method with
            // A, which sets Active to null. B then becomes Active.
            if (referenceToggleButton.Checked) {
                Active.Checked = false;
                Active = referenceToggleButton;
            }
        } else if (referenceToggleButton.Checked) {
            Active = referenceToggleButton;
        }
        menu.UpdateConfirmButton();
    }
}
