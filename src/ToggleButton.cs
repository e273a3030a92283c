/*
 * Button that belongs to a ToggleButtonGroup and carries a CheatModule value. Changing Checked
 * recolors the button and its MenuButton text, then reports to the group, which may uncheck the
 * previously active button. Toggle only ever checks a button. A button becomes unchecked only when
 * another one in its group is checked.
 */
using BririRel.Menu;
using BririRel.State;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class ToggleButton : MonoBehaviour {
    private Button button;

    [SerializeField]
    private CheatModule value;
    [SerializeField]
    private bool @checked;
    [SerializeField]
    private ToggleButtonGroup toggleButtonGroup;
    [SerializeField]
    private Color normalColor = Color.white;
    [SerializeField]
    private Color checkedColor = Color.red;

    public CheatModule Value {
        get { return value; }
    }

    public bool Checked {
        get { return @checked; }
        set {
            // Only real changes notify the group. Because of this, the group's unchecking of the
            // old active button reports once and then stops.
            if (@checked != value) {
                @checked = value;
                NotifyToggleButtonGroup();
            }
        }
    }

    private void OnValidate() {
        // OnValidate runs in the editor and from Awake, so the Button is cached and the colors
        // match the serialized state before Checked can change.
        button = GetComponent<Button>();
        NotifyToggleButtonGroup();
    }

    private void Awake() {
        OnValidate();
    }

    public void Toggle() {
        Checked = true;
    }

    private void NotifyToggleButtonGroup() {
        ColorBlock colors = button.colors;
        colors.normalColor = @checked ? checkedColor : normalColor;
        button.colors = colors;
        button.GetComponent<MenuButton>().SetTextColor(@checked ? checkedColor : normalColor);
        if (toggleButtonGroup != null) {
            toggleButtonGroup.UpdateToggleButtons(this);
        }
    }
}
