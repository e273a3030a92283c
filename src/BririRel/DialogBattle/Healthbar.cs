/*
 * Wraps a UI slider as an integer health value with a current/max label. Setting Health shows the
 * change through DamageDisplay and clamps below at zero, and it does nothing while invincibility
 * is on, which also greys the fill.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace BririRel.DialogBattle
{
    public class Healthbar : MonoBehaviour
    {
        [SerializeField] private DamageDisplay dmgDisplay;
        private Text healthbarText;
        private Slider slider;
        private bool invincible;

        public int Health
        {
            get => (int) slider.value;

            set
            {
                if (!invincible)
                {
                    // Unchanged values return early, so no zero popup appears.
                    if (Math.Abs(value - slider.value) < Mathf.Epsilon)
                    {
                        return;
                    }
                    // The popup shows the unclamped change: going from 10 to -5 shows -15 while
                    // the bar stops at 0.
                    dmgDisplay.DisplayDamage(value - slider.value);
                    if (value < 0) value = 0; //No negative HP.
                    slider.value = value;
                    UpdateHealthbarText();
                }
            }
        }

        private void Start()
        {
            // Health reads and writes slider, which is only assigned here.
            slider = transform.GetComponent<Slider>();
            healthbarText = transform.Find("HealthbarText").gameObject.GetComponent<Text>();
            UpdateHealthbarText();
        }

        public void UpdateHealthbarText()
        {
            int sliderValue = (int) slider.value;
            int sliderMaxValue = (int) slider.maxValue;
            healthbarText.text = $"{sliderValue}/{sliderMaxValue}";
        }

        public void ToggleInvinciblity()
        {
            invincible = !invincible;

            if (invincible)
            {
                slider.fillRect.GetComponent<Image>().color = Color.grey;
            }
            else
            {
                slider.fillRect.GetComponent<Image>().color = new Color(0, 1, 0);
            }
        }
    }
}
