/*
 * Wraps a button and its child text so the text color follows the interactable state, and plays
 * menu sounds through the audio manager.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using BririRel.Audio;

namespace BririRel.Menu
{
    [RequireComponent(typeof(Button))]
    public class MenuButton : MonoBehaviour
    {
        private Button buttonComponent;
        private TextMeshProUGUI textComponent;

        /// <summary>
        /// Caches components when the editor validates the object, and again through Awake at
        /// runtime.
        /// </summary>
        private void OnValidate()
        {
            buttonComponent = GetComponent<Button>();
            textComponent = GetComponentInChildren<TextMeshProUGUI>();
        }

        private void Awake()
        {
            OnValidate();
        }

        private void Start()
        {
            // Applies the text color that matches the button's starting state.
            SetInteractable(buttonComponent.interactable);
        }

        public void SetInteractable(bool interactable)
        {
            buttonComponent.interactable = interactable;
            // Text color comes from the button's own color block, so a disabled label matches the
            // disabled tint.
            SetTextColor(interactable ? buttonComponent.colors.normalColor : buttonComponent.colors.disabledColor);
        }

        public void SetText(string text)
        {
            // Looks the components up on demand, because this can be called before Awake has run,
            // for example on an inactive object.
            if (textComponent == null)
                OnValidate();

            textComponent.SetText(text);
        }

        public void SetTextColor(Color color)
        {
            if (textComponent == null)
                OnValidate();

            textComponent.color = color;
        }

        public void PlayClickSound()
        {
            Singleton<AudioManager>.Instance.Play("menu_button_click");
        }

        public void PlayNewGameSound()
        {
            Singleton<AudioManager>.Instance.Play("menu_button_newgame");
        }
    }
}
