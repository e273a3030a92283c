/*
 * Scrolls a credits text upward and returns to the main menu when done. Start waits for the
 * layout, measures the text's preferred height, waits startDelay, then enables scrolling. Update
 * then moves the text up each frame until its anchored y passes that height, and the menu closes
 * after endDelay. The Pause button closes it at any time, even before scrolling starts.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using BririRel.HUD;

namespace BririRel.Menu
{
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class ScrollingCredits : MonoBehaviour
    {
        [Tooltip("Speed of the credits in pixels/s")]
        [SerializeField] float scrollSpeed = 75f;

        [Tooltip("Delay in seconds before the credits start scrolling")]
        [SerializeField] float startDelay = 1f;

        [Tooltip("Delay in second after the credits finished scrolling before exiting")]
        [SerializeField] float endDelay = 1f;

        ScrollingCreditsMenu ScrollingCreditsMenu { get; set; }

        RectTransform RectTransform { get; set; }

        float CreditsTextHeight { get; set; }

        bool Scrolling { get; set; }

        void Awake()
        {
            ScrollingCreditsMenu = FindObjectOfType<ScrollingCreditsMenu>();
            RectTransform = GetComponent<RectTransform>();
        }

        IEnumerator Start()
        {
            yield return new WaitForLayoutCompletion();
            // Measured after layout so the height covers the full text. Until then the height is 0
            // and Scrolling stays false, so no finish check runs.
            CreditsTextHeight = LayoutUtility.GetPreferredHeight(RectTransform);

            yield return new WaitForSeconds(startDelay);
            Scrolling = true;
        }

        void Update()
        {
            if (Input.GetButtonDown("Pause"))
            {
                ScrollingCreditsMenu.Close();
                return;
            }

            if (!Scrolling)
                return;

            if (ScrollFinished())
            {
                // Cleared before starting Stop, so the closing coroutine is started only once.
                Scrolling = false;
                StartCoroutine(Stop());
                return;
            }

            ScrollText();
        }

        bool ScrollFinished()
        {
            // With the text starting at y 0, a height of 1500 and the default 75 px/s, this
            // becomes true after about 20 s.
            return RectTransform.anchoredPosition.y > CreditsTextHeight;
        }

        void ScrollText()
        {
            RectTransform.Translate(0, scrollSpeed * Time.deltaTime, 0);
        }

        IEnumerator Stop()
        {
            yield return new WaitForSeconds(endDelay);
            ScrollingCreditsMenu.Close();
        }
    }
}
