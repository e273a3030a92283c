/*
 * Shows a floating number for a health change: positive amounts read +N in the healing colour,
 * others use the damage colour and shake the screen. The text and size go to both a primary and a
 * background label, and a coroutine then grows and fades them before hiding them. A new call
 * cancels the effect in progress.
 */
using System.Collections;
using BririRel.HUD;
using TMPro;
using UnityEngine;

namespace BririRel.DialogBattle
{
    public class DamageDisplay : MonoBehaviour
    {
        [SerializeField] private UIShake shake;
        [SerializeField] private Color healingColor = Color.green;
        [SerializeField] private Color damageColor = Color.red;
        [SerializeField] private float traumaAmountFactor = 0.01f;
        [SerializeField] private int maxFontSize = 150;
        [SerializeField] private int minFontSize = 100;
        [SerializeField] private float effectDuration = 1f;
        [SerializeField] private float fadingSpeed = 0.5f;
        [SerializeField] private float shrinkingSpeed = 20f;

        [SerializeField] private float minDamageTrauma = 0.15f;

        private TextMeshProUGUI primaryText;
        private TextMeshProUGUI backgroundText;
        private Coroutine currentEffectRoutine;
        private WaitForEndOfFrame wait;

        private void Start()
        {
            // The first label found becomes the background and the second the primary, so child
            // order decides which is which.
            TextMeshProUGUI[] textMeshProUGUIs = GetComponentsInChildren<TextMeshProUGUI>();
            wait = new WaitForEndOfFrame();
            backgroundText = textMeshProUGUIs[0];
            primaryText = textMeshProUGUIs[1];
            SetTextActive(false);
        }

        public void DisplayDamage(float amount)
        {
            if (currentEffectRoutine != null)
            {
                StopCoroutine(currentEffectRoutine);
            }

            string text;
            float fontSize;
            if (amount > 0)
            {
                primaryText.color = healingColor;
                text = "+" + amount;
                // Size scales with the amount: with the defaults 100 and 150, an amount of 20
                // gives 100 + 0.5 × 20 = 110.
                fontSize = minFontSize + ((maxFontSize - minFontSize) / 100f * amount);
            }
            else
            {
                primaryText.color = damageColor;
                text = amount.ToString();
                // Shake grows with the damage but stays between minDamageTrauma and 80 ×
                // traumaAmountFactor; -20 with factor 0.01 adds 0.2, within 0.15 to 0.8.
                shake.Trauma += Mathf.Min(Mathf.Max(-amount * traumaAmountFactor, minDamageTrauma), 80 * traumaAmountFactor);
                fontSize = minFontSize + ((maxFontSize - minFontSize) / 100f * -amount);
            }
            SetText(text);
            SetFontSize(fontSize);
            currentEffectRoutine = StartCoroutine(StartTextEffect());
        }

        private void SetText(string text)
        {
            primaryText.SetText(text);
            backgroundText.SetText(text);
        }

        private void SetFontSize(float fontSize)
        {
            primaryText.fontSize = fontSize;
            backgroundText.fontSize = fontSize;
        }

        private void SetAlpha(float alpha)
        {
            Color newColor = primaryText.color;
            newColor.a = alpha;
            primaryText.color = newColor;
            newColor = backgroundText.color;
            newColor.a = alpha;
            backgroundText.color = newColor;
        }

        private void SetTextActive(bool value)
        {
            primaryText.gameObject.SetActive(value);
            backgroundText.gameObject.SetActive(value);
        }

        private IEnumerator StartTextEffect()
        {
            float passedTime = 0f;
            SetTextActive(true);
            while (passedTime < effectDuration)
            {
                passedTime += Time.deltaTime;
                // Each frame the size increases by shrinkingSpeed per second and the alpha drops
                // by fadingSpeed per second, until effectDuration has passed.
                float newSize = primaryText.fontSize + shrinkingSpeed * Time.deltaTime;
                float newAlpha = primaryText.color.a - fadingSpeed * Time.deltaTime;
                SetFontSize(newSize);
                SetAlpha(newAlpha);
                yield return wait;
            }
            SetTextActive(false);
        }
    }
}
