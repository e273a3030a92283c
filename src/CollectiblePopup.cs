/*
 * Shows a sliding popup for each collected collectible, one popup at a time. Start subscribes
 * EnqueuePopup to CollectibleSwitcher.OnCollected. EnqueuePopup looks the id up in the game state
 * and either shows the entry at once or queues it while another popup is running. Each popup
 * slides to the opened anchored x, waits, slides back, then starts the next queued entry. A
 * non-null slideCoroutine marks a popup in progress. ClosePopupImmediately cuts the current popup
 * short and can also drop the queue.
 */
using System.Collections;
using System.Collections.Generic;
using BririRel.DialogSystem;
using BririRel.HUD;
using BririRel.Interactable;
using BririRel.State;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CollectiblePopup : MonoBehaviour {
    [SerializeField]
    private TextMeshProUGUI collectibleText;
    [SerializeField]
    private TextMeshProUGUI tooltipText;
    [SerializeField]
    private Image collectibleIcon;
    [SerializeField]
    private float slideSpeed = 1600f;
    [SerializeField]
    private float waitBeforeClose = 2f;

    private RectTransform rectTransform;
    private Vector2 closedPosition;
    private Vector2 openedPosition;
    private Coroutine slideCoroutine;
    private Queue<CollectibleEntry> jobQueue = new Queue<CollectibleEntry>();

    public CollectibleEntry CurrentDisplay { get; private set; }

    private void Awake() {
        rectTransform = GetComponent<RectTransform>();
        // Closed keeps x at 0, and opened shifts the panel left by its own width. For example, a
        // width of 400 gives an opened x of -400. Both keep the y from Awake.
        closedPosition = new Vector2(0f, rectTransform.anchoredPosition.y);
        openedPosition = new Vector2(-rectTransform.rect.width, rectTransform.anchoredPosition.y);
    }

    private void Start() {
        CollectibleSwitcher.OnCollected += EnqueuePopup;
    }

    public void EnqueuePopup(string collectibleId) {
        ChangeableState state;
        if (!GameState.Instance.CollectibleState.changeableStates.TryGetValue(collectibleId, out state)) {
            Debug.LogError("CollectibleSwitcher with an Interactable: \"" + collectibleId + "\" was collected that does not correspond to an CollectibleEntry in CollectibleStateManager");
            return;
        }
        // The cast assumes every state in CollectibleState is a CollectibleEntry. Any other type
        // throws InvalidCastException here.
        CollectibleEntry entry = (CollectibleEntry)state;
        // An entry is shown directly only when nothing is sliding and nothing is waiting, so
        // popups keep the order in which items were collected.
        if (slideCoroutine == null && jobQueue.Count == 0) {
            ShowPopup(entry);
            return;
        }
        jobQueue.Enqueue(entry);
    }

    public void ClosePopupImmediately(bool clearQueue = false) {
        if (slideCoroutine != null) {
            StopCoroutine(slideCoroutine);
            CurrentDisplay = null;
            slideCoroutine = null;
        }
        // The panel snaps back to closed even if no popup was running.
        rectTransform.anchoredPosition = closedPosition;
        if (clearQueue) {
            jobQueue.Clear();
            return;
        }
        // Without clearing, the next queued entry starts at once from the closed position.
        if (jobQueue.Count > 0) {
            ShowPopup(jobQueue.Dequeue());
        }
    }

    private void ShowPopup(CollectibleEntry collectible) {
        SetText(collectible.ID);
        collectibleIcon.sprite = Resources.Load<Sprite>(collectible.ViewPanelImagePath);
        CurrentDisplay = collectible;
        slideCoroutine = StartCoroutine(SlidePopupOverTime());
    }

    private IEnumerator SlidePopupOverTime() {
        yield return Slide(openedPosition);
        yield return new WaitForSeconds(waitBeforeClose);
        yield return Slide(closedPosition);
        // Chaining straight into the next entry keeps slideCoroutine set, so EnqueuePopup keeps
        // queueing until the queue drains.
        if (jobQueue.Count > 0) {
            ShowPopup(jobQueue.Dequeue());
        } else {
            CurrentDisplay = null;
            slideCoroutine = null;
        }
    }

    private IEnumerator Slide(Vector2 to) {
        Vector2 position = rectTransform.anchoredPosition;
        while (Mathf.Abs(position.x - to.x) > 0.01f) {
            // Each fixed step moves the panel by slideSpeed times the fixed step length. For
            // example, 1600 * 0.02 gives 32 units per step.
            position.x = Mathf.MoveTowards(position.x, to.x, slideSpeed * Time.fixedDeltaTime);
            rectTransform.anchoredPosition = position;
            yield return new WaitForFixedUpdate();
        }
    }

    private void SetText(string collectibleId) {
        LocalizationManager localization = LocalizationManager.Instance;
        // The localized templates use %s, which is rewritten to {0} so string.Format can insert
        // the value.
        string popupTemplate = localization.GetText("collectible_popup_template", false).Replace("%s", "{0}");
        string collectibleName = localization.GetText(collectibleId, true);
        string popupText = string.Format(popupTemplate, collectibleName);
        collectibleText.SetText(popupText);
        string tooltipTemplate = localization.GetText("collectible_popup_tooltip", false).Replace("%s", "{0}");
        // The button name follows the current input type, so the tooltip names the control for
        // whichever device is in use when the popup opens.
        string buttonName = OnScreenControls.GetPhysicalControlButtonName(ControlKey.CollectibleList, OnScreenControls.CurrentInputType);
        string tooltip = string.Format(tooltipTemplate, buttonName);
        tooltipText.SetText(tooltip);
    }

    private void OnDestroy() {
        // OnCollected is reached through the type name. Without this removal the event would keep
        // calling EnqueuePopup on a destroyed popup.
        CollectibleSwitcher.OnCollected -= EnqueuePopup;
    }
}
