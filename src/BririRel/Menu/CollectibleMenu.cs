/*
 * Builds a scrolling list of rows from the collectibles in game state and shows the selected
 * collectible's localized description and image in a side view panel. UpdateNavigation matches
 * rows to the collectible data, then a coroutine waits for layout before it measures heights,
 * wires explicit wrap-around navigation and picks the first selection. Selecting a row calls back
 * through ScrollOnSelect into OnCollectibleMenuEntrySelected, which scrolls the list if needed and
 * refreshes the view panel. All scroll math uses offsets from the content's anchored position
 * recorded in Awake.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BririRel.DialogSystem;
using BririRel.HUD;
using BririRel.State;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using WaitForSeconds = UnityEngine.WaitForSeconds;

namespace BririRel.Menu
{
    public class CollectibleMenu : Menu
    {
        [SerializeField]
        private VerticalLayoutGroup collectibleMenuEntryListContent;
        [SerializeField]
        private CollectibleMenuEntry collectibleMenuEntryPrefab;
        /// <summary>
        /// Scroll speed in anchored-position units per second; each step of MoveViewPortOverTime
        /// moves this times the multiplier times the fixed delta time.
        /// </summary>
        [SerializeField]
        private int collectibleMenuEntryListScrollSpeed = 1000;
        /// <summary>
        /// Used in place of 1 when selection jumps between the first and last row, so the long
        /// wrap-around scroll takes less time.
        /// </summary>
        [SerializeField]
        private float wrapAroundScrollSpeedMultiplier = 3f;
        /// <summary>
        /// Number of rows kept between the selected row and a viewport edge before the list
        /// scrolls.
        /// </summary>
        [SerializeField]
        [Range(0, 7)]
        private int selectedEntryCountDistanceBeforeScroll = 1;
        [SerializeField]
        private Image collectibleViewPanelImage;
        [SerializeField]
        private Image collectibleViewPanelTextPanel;
        [SerializeField]
        private TextMeshProUGUI collectibleViewPanelText;
        [SerializeField]
        private CollectiblePopup collectiblePopup;

        private const string UNKNOWN_COLLECTIBLE_ID = "col_unknown";
        private const string UNDISCOVERED_COLLECTIBLE_ID = "col_undiscovered";
        private const string NO_COLLECTIBLES_TEXT_ID = "no_cols_desc";
        private const string NO_COLLECTIBLES_IMAGE_PATH = "no_cols_view";

        private RectTransform collectibleMenuEntryListContentRectTransform;
        private float collectibleMenuEntryListViewportHeight;
        private float collectibleMenuEntryListContentHeight;
        private float collectibleMenuEntryHeight;
        /// <summary>
        /// Content anchored position captured in Awake; scroll offsets are measured from it, so an
        /// offset of zero is the start of the list.
        /// </summary>
        private Vector2 collectibleMenuEntryListContentInitialAnchoredPositionOffset;

        private readonly List<CollectibleMenuEntry> collectibleMenuEntries = new List<CollectibleMenuEntry>();

        /// <summary>
        /// Row selected before the current move; MoveViewport compares its sibling index with the
        /// new row's to detect wrap-around.
        /// </summary>
        private GameObject currentCollectibleMenuEntry;
        /// <summary>
        /// Running scroll animation, held so a new scroll can stop it; MoveViewPortOverTime clears
        /// it once the target is reached.
        /// </summary>
        private Coroutine MoveViewportCoroutine;

        private bool DisplayCollectibleViewPanelText
        {
            get => collectibleViewPanelTextPanel.gameObject.activeSelf;
            set => collectibleViewPanelTextPanel.gameObject.SetActive(value);
        }

        /// <summary>
        /// Current scroll offset relative to the position recorded in Awake.
        /// </summary>
        private Vector2 CurrentCollectibleMenuEntryListContentAnchoredPositionOffset =>
            collectibleMenuEntryListContent.GetComponent<RectTransform>().anchoredPosition - collectibleMenuEntryListContentInitialAnchoredPositionOffset;

        private void Awake()
        {
            collectibleMenuEntryListContentRectTransform = collectibleMenuEntryListContent.GetComponent<RectTransform>();
            collectibleMenuEntryListContentInitialAnchoredPositionOffset = collectibleMenuEntryListContentRectTransform.anchoredPosition;
            // Viewport height is read from the content's parent rect.
            collectibleMenuEntryListViewportHeight = collectibleMenuEntryListContent.transform.parent.GetComponent<RectTransform>().rect.height;
            // Removes rows placed in the scene at edit time so the list holds only rows built from
            // game state; Destroy takes effect at the end of the frame.
            foreach (Transform child in collectibleMenuEntryListContent.transform)
                Destroy(child.gameObject);
        }

        /// <summary>
        /// Leaves out the base class's immediate SetSelectionToDefault; DelayedUpdateNavigation
        /// selects once layout has run.
        /// </summary>
        protected override void OnEnable()
        {
            UpdateNavigation();
        }

        public override void UpdateNavigation()
        {
            List<CollectibleEntry> collectibles = GameState.Instance.CollectibleState.GetCollectibles();

            // Rows are matched to collectibles by index: surplus rows at the tail are destroyed
            // and dropped, kept rows are refilled, and missing rows are created. For example, 5
            // rows and 3 collectibles leave rows 0 to 2, each refilled with new data.
            if (collectibleMenuEntries.Count > collectibles.Count)
            {
                collectibleMenuEntries.Skip(collectibles.Count).ForEach(button => Destroy(button.gameObject));
                collectibleMenuEntries.RemoveRange(collectibles.Count, collectibleMenuEntries.Count - collectibles.Count);
            }

            for (int i = 0; i < collectibleMenuEntries.Count; i++)
                InitializeCollectibleMenuEntry(collectibleMenuEntries[i], collectibles[i]);
            for (int i = collectibleMenuEntries.Count; i < collectibles.Count; i++)
                collectibleMenuEntries.Add(ConstructCollectibleMenuEntry(collectibles[i]));

            // Heights and selection depend on the layout group having placed the new rows, so they
            // run after layout completes.
            StartCoroutine(DelayedUpdateNavigation());
        }

        private IEnumerator DelayedUpdateNavigation()
        {
            yield return new WaitForLayoutCompletion();
            collectibleMenuEntryListContentHeight = collectibleMenuEntryListContentRectTransform.rect.height;
            // Treats rows as one shared height; for example, content 1000 high with 10 rows gives
            // 100 per row, spacing included.
            collectibleMenuEntryHeight = collectibleMenuEntryListContentHeight / collectibleMenuEntries.Count;
            // The first row becomes the default selection, or none when the list is empty.
            defaultButton = collectibleMenuEntries.Count > 0 ? collectibleMenuEntries[0].GetComponent<Button>() : null;

            FixNavigation();
            SetSelectionToDefault();
        }

        public override void SetSelectionToDefault()
        {
            // If the popup is still showing a collectible, the popup is closed and that
            // collectible's row is selected instead of the first row. Single needs exactly one row
            // with that ID and throws otherwise.
            CollectibleEntry currentCollectible = collectiblePopup.CurrentDisplay;
            if (currentCollectible != null)
            {
                collectiblePopup.ClosePopupImmediately();
                CollectibleMenuEntry menuEntry = collectibleMenuEntries.Single(entry => entry.collectibleId.Equals(currentCollectible.ID));
                currentCollectibleMenuEntry = menuEntry.gameObject;
                EventSystem.current.SetSelectedGameObject(menuEntry.gameObject);
                // This focus waits for layout and then animates, while the first-row case below
                // jumps instantly.
                StartCoroutine(DelayedFocus(menuEntry.GetComponent<ScrollOnSelect>()));
            }
            else if (defaultButton != null)
            {
                currentCollectibleMenuEntry = defaultButton.gameObject;
                EventSystem.current.SetSelectedGameObject(defaultButton.gameObject);
                StartCoroutine(DelayedFocus(defaultButton.GetComponent<ScrollOnSelect>(), true));
            }
            else
            {
                // With no rows, selection is cleared and the view panel gets the no-collectibles
                // text and image.
                EventSystem.current.SetSelectedGameObject(null);
                collectibleViewPanelText.SetText(LocalizationManager.Instance.GetText(NO_COLLECTIBLES_TEXT_ID));
                collectibleViewPanelImage.sprite = Resources.Load<Sprite>(NO_COLLECTIBLES_IMAGE_PATH);
            }
        }

        private void ResumeGame()
        {
            InputStateManager.Instance.State = InputState.Player;
            Time.timeScale = 1;
            gameObject.SetActive(false);
        }

        private void ToggleTextDisplay()
        {
            DisplayCollectibleViewPanelText = !DisplayCollectibleViewPanelText;
            Debug.Log("Toggle");
        }

        private CollectibleMenuEntry ConstructCollectibleMenuEntry(CollectibleEntry dataEntry)
        {
            // Rows are parented to the layout group so it positions them.
            CollectibleMenuEntry newEntry = Instantiate(collectibleMenuEntryPrefab, collectibleMenuEntryListContent.transform);
            InitializeCollectibleMenuEntry(newEntry, dataEntry);
            return newEntry;
        }

        /// <summary>
        /// A collected row uses the collectible's own ID as its localization key, and any other row
        /// uses the undiscovered key. The icon falls back to the unknown icon when the collectible
        /// is uncollected or its image path loads nothing.
        /// </summary>
        private static void InitializeCollectibleMenuEntry(CollectibleMenuEntry menuEntry, CollectibleEntry dataEntry)
        {
            menuEntry.collectibleId = dataEntry.ID;
            menuEntry.SetText(LocalizationManager.Instance.GetText(dataEntry.Collected ? dataEntry.ID : UNDISCOVERED_COLLECTIBLE_ID));
            Sprite image = Resources.Load<Sprite>(dataEntry.MenuEntryImagePath);
            menuEntry.SetImage(image != null && dataEntry.Collected ? image : Resources.Load<Sprite>("col_unknown_icon"));
        }

        /// <summary>
        /// Gives each row explicit up and down links that wrap: the first row's up goes to the
        /// last, and the last row's down goes to the first. A single row gets no links, and left
        /// and right are cleared.
        /// </summary>
        private void FixNavigation()
        {
            List<Button> buttons = collectibleMenuEntries.Select(entry => entry.GetComponent<Button>()).ToList();

            for (int i = 0; i < buttons.Count; i++)
            {
                Button indexedButton = buttons[i];
                Navigation newNavigation = new Navigation()
                {
                    mode = Navigation.Mode.Explicit,
                    selectOnUp = i > 0 ? buttons[i - 1] : buttons.Count > 1 ? buttons[buttons.Count - 1] : null,
                    selectOnDown = i < buttons.Count - 1 ? buttons[i + 1] : buttons.Count > 1 ? buttons[0] : null,
                    selectOnLeft = null,
                    selectOnRight = null
                };
                indexedButton.navigation = newNavigation;
                // Clears earlier listeners so repeated navigation updates on reused rows do not
                // stack toggle handlers.
                indexedButton.onClick.RemoveAllListeners();
                indexedButton.onClick.AddListener(ToggleTextDisplay);
                // Selecting a row now routes through OnCollectibleMenuEntrySelected.
                indexedButton.GetComponent<ScrollOnSelect>().onSelectAction = OnCollectibleMenuEntrySelected;
            }
        }

        private void OnCollectibleMenuEntrySelected(GameObject entry, bool instant = false)
        {
            MoveViewport(entry, instant);
            DisplayCollectible(entry.GetComponent<CollectibleMenuEntry>().collectibleId);
        }

        private void DisplayCollectible(string collectibleId)
        {
            // Each new selection shows the text panel again, undoing an earlier click toggle.
            DisplayCollectibleViewPanelText = true;

            // An ID missing from the state table falls back to the unknown entry. Uncollected
            // entries show the undiscovered description and image, and an image path that loads
            // nothing falls back to the unknown entry's image.
            CollectibleEntry collectibleEntry = GameState.Instance.CollectibleState.changeableStates.TryGetValue(collectibleId, out ChangeableState currentState) ? (CollectibleEntry)currentState : new CollectibleEntry(UNKNOWN_COLLECTIBLE_ID);
            CollectibleEntry undiscoveredCollectible = new CollectibleEntry(UNDISCOVERED_COLLECTIBLE_ID);
            collectibleViewPanelText.SetText(LocalizationManager.Instance.GetText(collectibleEntry.Collected ? collectibleEntry.DescriptionTextId : undiscoveredCollectible.DescriptionTextId));

            Sprite image = Resources.Load<Sprite>(collectibleEntry.Collected ? collectibleEntry.ViewPanelImagePath : undiscoveredCollectible.ViewPanelImagePath);
            CollectibleEntry unknownCollectible = new CollectibleEntry(UNKNOWN_COLLECTIBLE_ID);
            collectibleViewPanelImage.sprite = image != null ? image : Resources.Load<Sprite>(unknownCollectible.ViewPanelImagePath);
        }

        /// <summary>
        /// Scrolls only when the selected row would sit nearer than the configured row distance to
        /// a viewport edge; row positions are negated local positions. With row height 100,
        /// viewport 400, distance 1 and offset 0, a row at 350 exceeds 0+400-100=300, so the target
        /// is 350-400+200=150 past the initial position. From offset 150, a row at 200 falls below
        /// 150+100, so the target is 200-100=100.
        /// </summary>
        private void MoveViewport(GameObject entry, bool instant = false)
        {
            Vector3 entryPosition = -entry.transform.localPosition;
            // At the very start or end of the scroll range, with the row inside the edge margin,
            // nothing can move, so the method returns. The end offset is content height minus
            // viewport height.
            bool atTop = Mathf.Abs(CurrentCollectibleMenuEntryListContentAnchoredPositionOffset.y) < 0.01f && entryPosition.y <= collectibleMenuEntryHeight * selectedEntryCountDistanceBeforeScroll;
            bool atBottom = Mathf.Abs(CurrentCollectibleMenuEntryListContentAnchoredPositionOffset.y - (collectibleMenuEntryListContentHeight - collectibleMenuEntryListViewportHeight)) < 0.01f && entryPosition.y >= collectibleMenuEntryListContentHeight - collectibleMenuEntryHeight * (selectedEntryCountDistanceBeforeScroll + 1);

            if (atTop || atBottom)
                return;

            Vector2 targetAnchoredPositionOffset;
            if (entryPosition.y > CurrentCollectibleMenuEntryListContentAnchoredPositionOffset.y + collectibleMenuEntryListViewportHeight - collectibleMenuEntryHeight * selectedEntryCountDistanceBeforeScroll)
                targetAnchoredPositionOffset = collectibleMenuEntryListContentInitialAnchoredPositionOffset + new Vector2(0, entryPosition.y - collectibleMenuEntryListViewportHeight + collectibleMenuEntryHeight * (selectedEntryCountDistanceBeforeScroll + 1));
            else if (entryPosition.y < CurrentCollectibleMenuEntryListContentAnchoredPositionOffset.y + collectibleMenuEntryHeight * selectedEntryCountDistanceBeforeScroll)
                targetAnchoredPositionOffset = collectibleMenuEntryListContentInitialAnchoredPositionOffset + new Vector2(0, entryPosition.y - collectibleMenuEntryHeight * selectedEntryCountDistanceBeforeScroll);
            else
                return;

            // Stops a running animation so two coroutines do not drive the anchored position at
            // once.
            if (MoveViewportCoroutine != null)
                StopCoroutine(MoveViewportCoroutine);

            if (instant)
            {
                collectibleMenuEntryListContentRectTransform.anchoredPosition = targetAnchoredPositionOffset;
            }
            else
            {
                // A wrap-around is a jump between the first and last child, whose sibling indices
                // differ by the child count minus one.
                bool wrappingAround = Mathf.Abs(currentCollectibleMenuEntry.transform.GetSiblingIndex() - entry.transform.GetSiblingIndex()) == collectibleMenuEntryListContent.transform.childCount - 1;
                MoveViewportCoroutine = StartCoroutine(MoveViewPortOverTime(targetAnchoredPositionOffset, wrappingAround ? wrapAroundScrollSpeedMultiplier : 1));
            }

            currentCollectibleMenuEntry = entry;
        }

        /// <summary>
        /// Moves the content's y toward the target in fixed-size steps and leaves x alone. Waits
        /// use real time, so scrolling still runs while time scale is zero. With speed 1000 and a
        /// fixed delta of 0.02, each step is 20 units, or 60 with a wrap multiplier of 3.
        /// </summary>
        private IEnumerator MoveViewPortOverTime(Vector2 targetPosition, float speedMultiplier = 1f)
        {
            while (Mathf.Abs(targetPosition.y - collectibleMenuEntryListContentRectTransform.anchoredPosition.y) > 0.01f)
            {
                collectibleMenuEntryListContentRectTransform.anchoredPosition = new Vector2
                {
                    x = collectibleMenuEntryListContentRectTransform.anchoredPosition.x,
                    y = Mathf.MoveTowards
                    (
                        collectibleMenuEntryListContentRectTransform.anchoredPosition.y,
                        targetPosition.y,
                        collectibleMenuEntryListScrollSpeed * speedMultiplier * Time.fixedDeltaTime
                    )
                };
                yield return new WaitForSecondsRealtime(Time.fixedDeltaTime); 
            }
            MoveViewportCoroutine = null;
        }

        /// <summary>
        /// Waits for layout so the row's final position is known before it is scrolled into view.
        /// </summary>
        private static IEnumerator DelayedFocus(ScrollOnSelect focusable, bool instant = false)
        {
            yield return new WaitForLayoutCompletion();
            focusable.Focus(instant);
        }
    }
}
