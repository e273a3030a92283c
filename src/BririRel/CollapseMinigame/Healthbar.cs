/*
 * Drives a slider-based health bar: `Health` writes the value into the slider and refreshes the
 * "current/max" text, and `Invincible` swaps the bar between its normal and invincible colour
 * sets. The slider and its fill image are looked up in `Awake` at runtime and in `OnValidate` in
 * the editor, so the inspector preview matches what play mode shows.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BririRel.CollapseMinigame
{
    public class Healthbar : MonoBehaviour
    {
        [SerializeField]
        private Color backgroundColor = Color.red;
        [SerializeField]
        private Color fillColor = Color.green;

        [SerializeField]
        private Color invincibleColor = new(0.8f, 0.8f, 0.8f);
        [SerializeField]
        private Color invincibleBackgroundColor = Color.grey;

        [SerializeField]
        private Image backgroundImage, borderImage;
        [SerializeField]
        private Text healthbarText;
        /// <summary>
        /// Stored health shown in the text; the slider keeps its own copy of the value, set
        /// alongside it.
        /// </summary>
        [SerializeField, Range(0, 10)]
        private int _health;

        private Slider slider;
        private Image fillImage;

        [SerializeField]
        private bool invincible = false;
        public bool Invincible
        {
            get => invincible;
            set
            {
                invincible = value;
                UpdateInvincibleColors();
            }
        }

        public int Health
        {
            get => _health;
            set
            {
                // The text is rebuilt from `_health`, while the slider holds the assigned value,
                // so both must be updated together here.
                slider.value = _health = value;
                UpdateHealthbarText();
            }
        }

        /// <summary>
        /// Runs in the editor when inspector values change, so colours, slider and text can be
        /// previewed without entering play mode.
        /// </summary>
        private void OnValidate()
        {
            slider = transform.GetComponent<Slider>();
            fillImage = slider.fillRect.GetComponent<Image>();

            backgroundImage.color = backgroundColor;
            slider.value = _health;
            UpdateHealthbarText();
            UpdateInvincibleColors();
        }

        /// <summary>
        /// References are cached again here because `OnValidate` is an editor callback and cannot
        /// be relied on to have filled them at runtime.
        /// </summary>
        private void Awake()
        {
            slider = transform.GetComponent<Slider>();
            fillImage = slider.fillRect.GetComponent<Image>();
        }

        void Start()
        {
            UpdateHealthbarText();
            UpdateInvincibleColors();
        }

        public void UpdateHealthbarText()
        {
            int currentHealth = _health;
            // The maximum comes from the slider's `maxValue`, truncated to an int, e.g. health 2
            // on a slider with max 3 shows "2/3".
            int maxHealth = (int)slider.maxValue;
            healthbarText.text = string.Format("{0}/{1}", currentHealth, maxHealth);
        }

        public void UpdateInvincibleColors()
        {
            backgroundImage.color = Invincible ? invincibleBackgroundColor : backgroundColor;
            fillImage.color = Invincible ? invincibleColor : fillColor;
            // The border uses the same colour as the fill in both modes.
            borderImage.color = Invincible ? invincibleColor : fillColor;
        }
    }
}
