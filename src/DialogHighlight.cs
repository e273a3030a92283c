/*
 * Highlights a dialog by playing a child particle system and fading a child CanvasGroup background
 * in. Hide stops emission and fades the background out. Show and Hide each stop any running fade
 * before starting their own, so the most recent call sets the target alpha.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class DialogHighlight : MonoBehaviour {
    [Tooltip("Speed of the fade seconds")]
    [SerializeField]
    private float fadeSpeed = 0.5f;

    [Tooltip("Target background color")]
    [SerializeField]
    private Color backgroundColor = new Color(0f, 0f, 0f, 0.4f);

    private ParticleSystem ParticleSystem { get; set; }
    private CanvasGroup Background { get; set; }
    private Coroutine BackgroundFadeCoroutine { get; set; }

    private void Start() {
        ParticleSystem = GetComponentInChildren<ParticleSystem>();
        Background = GetComponentInChildren<CanvasGroup>();
        // The Image tint carries its own alpha of 0.4 and is multiplied by the CanvasGroup alpha.
        // A fully shown background is therefore 40% opaque.
        GetComponentInChildren<Image>().color = backgroundColor;
        Background.alpha = 0f;
    }

    public void Show() {
        ParticleSystem.Play(true);
        if (BackgroundFadeCoroutine != null) {
            StopCoroutine(BackgroundFadeCoroutine);
        }
        BackgroundFadeCoroutine = StartCoroutine(BackgroundFade(1f));
    }

    public void Hide() {
        ParticleSystem.Stop(true, ParticleSystemStopBehavior.StopEmitting);
        if (BackgroundFadeCoroutine != null) {
            StopCoroutine(BackgroundFadeCoroutine);
        }
        BackgroundFadeCoroutine = StartCoroutine(BackgroundFade(0f));
    }

    private IEnumerator BackgroundFade(float targetAlpha) {
        while (Math.Abs(Background.alpha - targetAlpha) > 0.01f) {
            // fadeSpeed is the time in seconds for a full 0 to 1 fade. For example, 0.5 gives a
            // step of 2 alpha per second, so a full fade takes half a second.
            Background.alpha = Mathf.MoveTowards(Background.alpha, targetAlpha, 1f / fadeSpeed * Time.deltaTime);
            yield return null;
        }
    }
}
