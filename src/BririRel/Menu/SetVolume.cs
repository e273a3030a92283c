/*
 * Binds a slider to an audio level. The same parameter string is the PlayerPrefs key, the key into
 * AudioManager.DefaultValues for the default when nothing is stored, and the name passed to
 * AudioManager.SetLevel. Start loads the value, SetLevel stores and applies it, and the click
 * sound plays only while a directional axis is held.
 */
using BririRel.Audio;
using UnityEngine;
using UnityEngine.UI;

namespace BririRel.Menu
{
    [RequireComponent(typeof(Slider))]
    public class SetVolume : MonoBehaviour
    {
        [SerializeField] string parameter;

        Slider slider;

        void Awake()
        {
            slider = GetComponent<Slider>();
        }

        void Start()
        {
            slider.value = PlayerPrefs.GetFloat(parameter, AudioManager.DefaultValues[parameter]);
        }

        public void SetLevel(float value)
        {
            PlayerPrefs.SetFloat(parameter, value);
            AudioManager.Instance.SetLevel(parameter, value);
        }

        public void PlayClickSound()
        {
            if (Mathf.Abs(Input.GetAxisRaw("Vertical")) > 0.01f || Mathf.Abs(Input.GetAxisRaw("Horizontal")) > 0.01f)
                AudioManager.Instance.Play("menu_button_click");
        }
    }
}
