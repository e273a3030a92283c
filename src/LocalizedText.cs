/*
 * Fills a TextMeshPro text with the localized string for id each time the object is enabled.
 * UpdateText can also be called to refresh the text.
 */
using BririRel.DialogSystem;
using TMPro;
using UnityEngine;

public class LocalizedText : MonoBehaviour {
    [SerializeField]
    private string id;
    [SerializeField]
    private TextMeshProUGUI textComponent;

    private void OnValidate() {
        // In the editor, an unassigned text field is filled automatically, so only hierarchies
        // with no TextMeshProUGUI need manual setup.
        if (textComponent == null) {
            textComponent = FindTextComponent();
        }
    }

    private void OnEnable() {
        UpdateText();
    }

    private void Start() {
        // These checks only warn. OnEnable runs before Start and has already called UpdateText, so
        // a missing component fails there first.
        if (textComponent == null) {
            Debug.LogWarning("Missing textComponent for localization: " + transform.name);
        }
        if (string.IsNullOrEmpty(id)) {
            Debug.LogWarning("Missing id for localization: " + transform.name);
        }
    }

    public void UpdateText() {
        textComponent.text = LocalizationManager.Instance.GetText(id, true);
    }

    private TextMeshProUGUI FindTextComponent() {
        // GetComponentInChildren looks at this object first, so its own text still wins.
        return GetComponentInChildren<TextMeshProUGUI>();
    }
}
