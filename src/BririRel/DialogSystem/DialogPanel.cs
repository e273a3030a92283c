/*
 * Splits a long dialog string into sections that each fit in the text box, and shows one section
 * per call to DisplayNextTextSection. The split uses the line and word counts that TextMeshPro
 * reports after a forced layout. Rich-text open tags left unclosed at a section break are carried
 * over and prefixed to the next section, so the formatting continues. An animated continue symbol
 * marks whether more text follows or which end marker applies. The finish callback runs only on
 * the call made after the last section is already on screen.
 */
using BririRel.HUD;
using BririRel.State;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = System.Object;

namespace BririRel.DialogSystem {
    public class DialogPanel : TextPanel {
        public static readonly Regex TextModifierPattern =
            new Regex("(?<openTag><.+?>)+(?<enclosingText>.*?)(?<closeTag></.+?>)+",
                      RegexOptions.Compiled);

        public static readonly Regex TextModifierStartPattern =
            new Regex("(?<openTag><(?<modifier>[^/]+?)(=(?<modifierValue>.*?))?>)",
                      RegexOptions.Compiled);

        public static readonly Regex TextModifierEndPattern =
            new Regex("(?<close></(?<modifier>.+?)>)",
                      RegexOptions.Compiled);

        public int maxCharacters = 200;

        /// <summary>
        /// Number of rendered lines in one section. The first word on line index maxLines starts
        /// the next section.
        /// </summary>
        public int maxLines = 3;

        private bool firstText = true;

        private string CurrentText { get; set; }

        private int CurrentTextIndex { get; set; }

        private ContinueSymbolType EndContinueSymbolType { get; set; }

        private Image ContinueSymbol { get; set; }

        private Animator ContinueSymbolAnimator { get; set; }

        private ContinueSymbolType CurrentContinueSymbolType { get; set; }

        private DialogInput DialogInput { get; set; }

        private string CrossPanelModifier { get; set; }

        private bool hasCrossPanelModifier => !CrossPanelModifier.IsNullOrEmpty();

        public Action OnFinished { get; set; }

        /// <summary>
        /// Becomes true as soon as the last section has been inserted, not when OnFinished runs.
        /// The non-overflow branch pushes CurrentTextIndex to Length + 1.
        /// </summary>
        public bool Finished => CurrentText == null || CurrentTextIndex >= CurrentText.Length;

        protected override void Awake() {
            base.Awake();

            // Relies on child hierarchy order: TextPanel.Awake takes images 0 and 1 as background
            // and border, and the third Image found is the continue symbol.
            ContinueSymbol = GetComponentsInChildren<Image>()[2];
            ContinueSymbolAnimator = ContinueSymbol.GetComponent<Animator>();

            DialogInput = GetComponent<DialogInput>();
        }

        /// <summary>
        ///     Do not use the basic DisplayText. Always supply a continue symbol (type)
        /// </summary>
        /// <param name="text">Text to be displayed</param>
        [Obsolete("Do not call. ContinueSymbolType parameter is needed to display dialog", true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void DisplayText(string text) {
            throw new NotSupportedException("ContinueSymbolType parameter is needed to display dialog");
        }

        /// <summary>
        /// Resets the text state and shows the first section. type is the symbol shown once the
        /// final section is reached.
        /// </summary>
        public void DisplayText(string text, ContinueSymbolType type, Action onFinished) {
            InitializeDisplayTextState(text, type, onFinished);

            DisplayNextTextSection();
        }

        /// <summary>
        /// The first call after the panel is enabled skips the "PushedEnter" trigger, and later
        /// calls fire it. The sprite and animator integer change only when the type differs from
        /// the last one. OnEnable resets that to None, so the first symbol after enabling is always
        /// applied unless it is None itself.
        /// </summary>
        public void DisplayContinueSymbol(ContinueSymbolType type) {
            if (firstText) {
                firstText = false;
            } else {
                ContinueSymbolAnimator.SetTrigger("PushedEnter");
            }

            if (CurrentContinueSymbolType != type) {
                CurrentContinueSymbolType = type;

                ContinueSymbol.sprite = UIResourceManager.Instance.ContinueSymbols.GetSprite((Int32)type);

                ContinueSymbolAnimator.SetInteger("SymbolType", (Int32)type);
            }
        }

        public void DisplayNextTextSection() {
            if (!Finished) {
                InsertTextSnippet();

                // If we are in dialog, we can display the continue symbol
                // Else we are making a choice and need to wait for input before displaying the next part
                if (InputStateManager.Instance.State == InputState.Dialog) {
                    EvaluateWhichContinueSymbolToDisplay();
                }
            } else {
                // Resets the continue symbol's rotation and disables input before invoking the
                // callback, so a callback that starts new dialog can re-enable input.
                var rt = ContinueSymbol.GetComponent<RectTransform>();
                rt.eulerAngles = new Vector3(0, 0, 0);
                DialogInput.enabled = false;

                OnFinished?.Invoke();
            }
        }

        public void EvaluateWhichContinueSymbolToDisplay() {
            if (!Finished) {
                DisplayContinueSymbol(ContinueSymbolType.Continue);
            } else {
                DisplayContinueSymbol(EndContinueSymbolType);
            }
        }

        private void InsertTextSnippet() {
            var textSnippet = CurrentText.Substring(CurrentTextIndex);

            TextComponent.SetText(textSnippet);
            TextComponent.ForceMeshUpdate(true);

            var textInfo = TextComponent.textInfo;

            // The text overflows only if there are more than maxLines lines and the first hidden
            // line actually holds characters, which rules out a trailing empty line.
            if (textInfo.lineCount > maxLines && textInfo.lineInfo[maxLines].characterCount != 0) {
                var textSnippetWordInfos = textSnippet.ToWordInfos();

                // Sums TextMeshPro word counts of the visible lines. For example, lines of 4, 5
                // and 3 words give 12, so word 11 is the last shown and word 12 starts the next
                // section. This relies on ToWordInfos counting words the same way TextMeshPro
                // does.
                int displayableWordCount =
                    textInfo.lineInfo
                            .Take(maxLines)
                            .Aggregate(0, (wordCount, lineInfo) => wordCount + lineInfo.wordCount);

                int lastDisplayedWordEndIndex = textSnippetWordInfos[displayableWordCount - 1].endIndex;

                // Indexes in word infos are relative to the snippet, so adding the next word's
                // start skips the whitespace at the break.
                CurrentTextIndex += textSnippetWordInfos[displayableWordCount].startIndex;

                var displayableText = textSnippet.Substring(0, lastDisplayedWordEndIndex + 1);

                // The carried-over tags from the previous section are prefixed first, so the
                // orphan check below also sees them and carries them on again if they are still
                // unclosed.
                if (hasCrossPanelModifier) {
                    displayableText = CrossPanelModifier + displayableText;

                    CrossPanelModifier = null;
                }

                CrossPanelModifier = CheckForOprhanedTextModifierTags(displayableText);

                base.DisplayText(displayableText);
            } else {
                // The rest fits, so the index moves past the end and Finished becomes true. The
                // text was already set by SetText above, so it is only redrawn when a carried
                // prefix must be added.
                CurrentTextIndex += textSnippet.Length + 1;

                // Once CrossPanelModifier is used once, it should be "consumed" and discarded
                if (hasCrossPanelModifier) {
                    base.DisplayText(CrossPanelModifier + textSnippet);
                    CrossPanelModifier = null;
                }
            }
        }

        /// <summary>
        /// Walks start tags from the last one backwards while consuming end tags from the last one
        /// backwards. A start tag whose position lies after the current end tag, or with no end
        /// tags left, is orphaned. Tags are paired by position only, not by name. For
        /// "&lt;b&gt;a&lt;i&gt;b&lt;/i&gt;c", the &lt;i&gt; pairs with &lt;/i&gt; and &lt;b&gt; is
        /// returned. Returns null unless there are more start tags than end tags.
        /// </summary>
        private String CheckForOprhanedTextModifierTags(String text) {
            var startTagMatches = TextModifierStartPattern.Matches(text);
            var endTagMatches = TextModifierEndPattern.Matches(text);

            if (startTagMatches.Count > endTagMatches.Count) {
                var orphanedStartTags = new List<Match>();

                int startTagIndex = startTagMatches.Count - 1;
                int endTagIndex = endTagMatches.Count - 1;

                for (; startTagIndex >= 0; startTagIndex--) {
                    var startModifier = startTagMatches[startTagIndex].Groups["modifier"];
                    var endModifier = endTagIndex < 0 ? null : endTagMatches[endTagIndex].Groups["modifier"];

                    if (startModifier.Index > (endModifier?.Index ?? -1)) {
                        orphanedStartTags.Add(startTagMatches[startTagIndex]);
                    } else {
                        endTagIndex -= 1;
                    }
                }

                // Prepending each match while iterating backwards restores the tags' original
                // left-to-right order.
                return orphanedStartTags.Aggregate("",
                                                   (crossPanelModifier, match) =>
                                                       match.Value + crossPanelModifier);
            }

            return null;
        }

        private void InitializeDisplayTextState(String text, ContinueSymbolType type, Action onFinished) {
            OnFinished = onFinished;
            EndContinueSymbolType = type;

            CurrentText = text;
            CurrentTextIndex = 0;
        }

        /// <summary>
        /// Runs each time the panel is reactivated, so the next symbol display skips the press
        /// animation and reapplies the sprite.
        /// </summary>
        private void OnEnable() {
            CurrentContinueSymbolType = ContinueSymbolType.None;
            firstText = true;
        }
    }
}
