/*
 * Backs a UI toggle with a PlayerPrefs integer under the key named by parameter, 1 for on and 0
 * for off. Start loads the stored value, or @default when none is stored, and SetToggle writes it
 * back. SetInteractable also tints the child label with the toggle's normal or disabled colour.
 */
using BririRel.Audio;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BririRel.Menu
{
    public class SetToggleFlag : MonoBehaviour
    {
        [SerializeField] string parameter;
        [SerializeField] bool @default;

        Toggle toggleComponent;
        TextMeshProUGUI textComponent;

        void Awake()
        {
            toggleComponent = GetComponent<Toggle>();
            textComponent = GetComponentInChildren<TextMeshProUGUI>();
        }

        void Start()
        {
            // Any stored value other than 1 reads as off.
            toggleComponent.isOn = PlayerPrefs.GetInt(parameter, @default ? 1 : 0) == 1;
            SetInteractable(toggleComponent.interactable);
        }

        public void SetToggle(bool value)
        {
            PlayerPrefs.SetInt(parameter, value ? 1 : 0);
            // Only the screen shake toggle writes the camera shake flag.
            if (parameter == "ScreenShake")
                ShakeCamera.ShakeEnabled = value;
        }

        public void SetInteractable(bool interactable)
        {
            toggleComponent.interactable = interactable;
            // The label colour follows the toggle's own colour block, so a disabled toggle's text
            // matches its disabled tint.
            SetTextColor(interactable ? toggleComponent.colors.normalColor : toggleComponent.colors.disabledColor);
        }

        public void SetTextColor(Color color)
        {
            textComponent.color = color;
        }

        public void PlayClickSound()
        {
            AudioManager.Instance.Play("menu_button_click");
        }
    }
}
