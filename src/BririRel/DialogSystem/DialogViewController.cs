/*
 * Drives the dialog canvas: it finds the selection, speaker and dialog panels in Awake, then shows
 * a localized phrase with its speaker, highlight and portrait. When a line ends in a choice, the
 * dialog panel's finish callback is replaced by the private DisplayChoice. The public
 * DisplayChoice stores the choices as PendingChoices, so either call order works. The choices
 * appear as soon as the last text section is shown, and a later finish callback finds nothing
 * pending and does nothing. Portraits use two images: the "player" speaker goes left and every
 * other speaker goes right.
 */
using BririRel.HUD;
using BririRel.Serialization;
using BririRel.Serialization.Schema;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using UnityEngine;
using Action = System.Action;

namespace BririRel.DialogSystem {
    public class DialogViewController : MonoBehaviour {
        /// <summary>
        /// Used when no speaker id is given but the speaker panel cannot be hidden.
        /// </summary>
        private const String DefaultSpeakerId = "no_speaker";

        [SerializeField]
        private Canvas dialogCanvas;

        [SerializeField]
        private List<ActorSpeakerImage> actorSpeakerImages;

        [SerializeField]
        private DialogHighlight dialogHighlight;

        [SerializeField]
        private Boolean hideOnStart = true;

        private IEnumerable<SelectionEntry> PendingChoices { get; set; }

        private SelectionSystem SelectionSystem { get; set; }

        private SpeakerPanel SpeakerPanel { get; set; }

        public DialogPanel DialogPanel { get; private set; }

        private DialogInput DialogInput { get; set; }

        /// <summary>
        /// The serialized list must hold at least two images. Index 0 is the left portrait and
        /// index 1 the right one.
        /// </summary>
        public ActorSpeakerImage LeftActorSpeakerImage => actorSpeakerImages[0];

        public ActorSpeakerImage RightActorSpeakerImage => actorSpeakerImages[1];

        private void Awake() {
            SelectionSystem = dialogCanvas.transform.GetComponentInChildren<SelectionSystem>();
            SpeakerPanel = dialogCanvas.transform.GetComponentInChildren<SpeakerPanel>();
            DialogPanel = dialogCanvas.transform.GetComponentInChildren<DialogPanel>();
            // Taken from the dialog panel's object, so it is the same input component that
            // DialogPanel disables on finishing.
            DialogInput = DialogPanel.GetComponent<DialogInput>();
        }

        private void Start() {
            if (hideOnStart) {
                CloseDialogCanvasComponents();
            }
        }

        /// <summary>
        /// sections is treated as flags and each set flag is handled independently, so a combined
        /// value recolors several panels. The speaker panel gets both its border and text
        /// recolored.
        /// </summary>
        public void ChangeColor(Color color, DialogSection sections = DialogSection.Dialog) {
            if (sections.HasFlag(DialogSection.SpeakerPanel)) {
                SpeakerPanel.SetBorderColor(color);
                SpeakerPanel.SetTextColor(color);
            }

            if (sections.HasFlag(DialogSection.DialogPanel)) {
                DialogPanel.SetBorderColor(color);
            }

            if (sections.HasFlag(DialogSection.SelectionPanel)) {
                SelectionSystem.SetBorderColor(color);
            }
        }

        /// <summary>
        /// When choice is true, callback is never invoked, because the finish action becomes
        /// DisplayChoice instead.
        /// </summary>
        public void DisplayDialog(String phraseId, String speakerId, Boolean dialogEnd = false, Boolean choice = false,
                                  InteractionHighlight highlight = InteractionHighlight.None, Action callback = null) {
            DisplayHighlight(highlight);
            DisplaySpeaker(speakerId);

            // A choice takes priority over dialogEnd, so both set shows the Choice marker.
            var endType = choice ? ContinueSymbolType.Choice : dialogEnd ? ContinueSymbolType.End : ContinueSymbolType.Continue;

            DisplayText(phraseId, endType, choice ? DisplayChoice : callback);

            // Enabled after the text is set, because DialogPanel disables this input when a
            // previous dialog finished, and the player needs it to advance sections.
            DialogInput.enabled = true;
        }

        /// <summary>
        /// Does nothing if no choices are pending. It disables dialog input so presses go to the
        /// selection, and builds new entries with localized text from each entry's text key.
        /// Clearing PendingChoices makes the choices show only once, whether triggered here or by
        /// the finish callback.
        /// </summary>
        private void DisplayChoice() {
            if (PendingChoices == null) {
                return;
            }

            if (!SelectionSystem.gameObject.activeSelf) {
                SelectionSystem.gameObject.SetActive(true);
            }

            DialogInput.enabled = false;

            var lm = LocalizationManager.Instance;

            SelectionSystem.DisplaySelection(PendingChoices.Select(entry =>
                                                                       new SelectionEntry(lm.GetText(entry.text),
                                                                                          entry.color,
                                                                                          entry.key,
                                                                                          entry.selectable)).ToList());

            PendingChoices = null;
        }

        /// <summary>
        /// The selection callback is set before the choices might be displayed. If the panel is not
        /// finished yet, the choices wait for DialogPanel's finish callback. Finished is also true
        /// when the panel holds no text at all.
        /// </summary>
        public void DisplayChoice(IEnumerable<SelectionEntry> choices, Action<Int32> callback = null) {
            SelectionSystem.OnSelection = callback;
            PendingChoices = choices;

            if (DialogPanel.Finished) {
                DisplayChoice();
            }
        }

        public void CloseDialogCanvasComponents() {
            HideDialog();
            HideChoice();
            HideActorSpeaker();
        }

        public void HideDialog() {
            DialogPanel.gameObject.SetActive(false);
            SpeakerPanel.gameObject.SetActive(false);
        }

        public void HideChoice() {
            SelectionSystem.gameObject.SetActive(false);
        }

        /// <summary>
        /// Removes the speaker from every portrait image in the list.
        /// </summary>
        public void HideActorSpeaker(ActorSpeakerPosition position = ActorSpeakerPosition.Both) {
            actorSpeakerImages.ForEach(asi => asi.RemoveSpeaker());
        }

        /// <summary>
        /// A null id with hideOnNull and a hideable panel hides the speaker panel and marks both
        /// portraits as not speaking. Otherwise the default id is shown. Colors are stripped from
        /// the localized name. A portrait is set only if a prefab exists for the id, and both sides
        /// stop speaking when it does not.
        /// </summary>
        private void DisplaySpeaker(String speakerId = null, Boolean hideOnNull = true) {
            if (speakerId == null) {
                // Is default speaker
                if (hideOnNull && SpeakerPanel.hideable) {
                    if (SpeakerPanel.gameObject.activeSelf) {
                        SpeakerPanel.gameObject.SetActive(false);
                    }

                    SetActorSpeakerSpeaking(ActorSpeakerPosition.Both, false);

                    return;
                } else {
                    speakerId = DefaultSpeakerId;
                }
            }

            if (!SpeakerPanel.gameObject.activeSelf) {
                SpeakerPanel.gameObject.SetActive(true);
            }

            var text = LocalizationManager.Instance.GetText(speakerId);
            SpeakerPanel.DisplayText(LocalizationManager.RemoveColors(text));

            if (UIResourceManager.Instance.ActorSpeakerPrefabs.ContainsKey(speakerId)) {
                SetActorSpeaker(speakerId, true);
            } else {
                SetActorSpeakerSpeaking(ActorSpeakerPosition.Both, false);
            }
        }

        private void DisplayText(String phraseId, ContinueSymbolType type, Action callback) {
            if (!DialogPanel.gameObject.activeSelf) {
                DialogPanel.gameObject.SetActive(true);
            }

            var text = LocalizationManager.Instance.GetText(phraseId);

            DialogPanel.DisplayText(text, type, callback);
        }

        /// <summary>
        /// Only ImportantDialog and ImportantChoice show the highlight, and every other known value
        /// hides it. An unknown value throws, but only when a highlight object is assigned.
        /// </summary>
        private void DisplayHighlight(InteractionHighlight highlight) {
            if (dialogHighlight != null) {
                switch (highlight) {
                    case InteractionHighlight.None:
                        dialogHighlight.Hide();

                        break;
                    case InteractionHighlight.Dialog:
                        dialogHighlight.Hide();

                        break;
                    case InteractionHighlight.Choice:
                        dialogHighlight.Hide();

                        break;
                    case InteractionHighlight.Important:
                        dialogHighlight.Hide();

                        break;
                    case InteractionHighlight.ImportantDialog:
                        dialogHighlight.Show();

                        break;
                    case InteractionHighlight.ImportantChoice:
                        dialogHighlight.Show();

                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(highlight), highlight, null);
                }
            }
        }

        /// <summary>
        /// Picks the side from the speaker id, assigns the speaker, and when speaking is given also
        /// updates the speaking state of both sides.
        /// </summary>
        private void SetActorSpeaker(String speakerId, Boolean? speaking = null) {
            var target = DecideActorSpeakerImage(speakerId, out var other);

            SetActorSpeaker(target, speakerId);

            if (speaking.HasValue) {
                SetActorSpeakerSpeaking(target, other, speaking.Value);
            }
        }

        private void SetActorSpeaker(ActorSpeakerImage target, String speakerId) {
            if (!target.gameObject.activeSelf) {
                target.gameObject.SetActive(true);
            }

            target.SetSpeaker(speakerId);
        }

        private void SetActorSpeakerSpeaking(String speakerId, Boolean speaking) {
            var target = DecideActorSpeakerImage(speakerId, out var other);

            SetActorSpeakerSpeaking(target, other, speaking);
        }

        /// <summary>
        /// The other image is activated and set to not speaking only when target starts speaking,
        /// so at most one side is marked as speaking by this call.
        /// </summary>
        private void SetActorSpeakerSpeaking(ActorSpeakerImage target, ActorSpeakerImage other, Boolean speaking) {
            if (!target.gameObject.activeSelf) {
                target.gameObject.SetActive(true);
            }

            target.SetSpeaking(speaking);

            if (speaking) {
                if (!other.gameObject.activeSelf) {
                    other.gameObject.SetActive(true);
                }

                other.SetSpeaking(false);
            }
        }

        private void SetActorSpeakerSpeaking(ActorSpeakerImage target, Boolean speaking) {
            if (!target.gameObject.activeSelf) {
                target.gameObject.SetActive(true);
            }

            target.SetSpeaking(speaking);
        }

        /// <summary>
        /// Activates every flagged image first, then applies the speaking state to each single
        /// flag.
        /// </summary>
        private void SetActorSpeakerSpeaking(ActorSpeakerPosition positions, Boolean speaking) {
            SetActorSpeakerActive(positions, true);

            positions.GetFlags()
                     .Select(GetActorSpeakerImageByPosition)
                     .ForEach(target => { target.SetSpeaking(speaking); });
        }

        private void SetActorSpeakerActive(ActorSpeakerPosition positions, Boolean active) {
            positions.GetFlags()
                     .Select(GetActorSpeakerImageByPosition)
                     .ForEach(target => { target.gameObject.SetActive(active); });
        }

        private ActorSpeakerImage DecideActorSpeakerImage(String speakerId, out ActorSpeakerImage other) {
            ActorSpeakerImage target;

            // This is an exact ordinal match, so any other casing of "player" goes to the right
            // side.
            if (String.Equals(speakerId, "player")) {
                target = LeftActorSpeakerImage;
                other = RightActorSpeakerImage;
            } else {
                target = RightActorSpeakerImage;
                other = LeftActorSpeakerImage;
            }

            return target;
        }

        private ActorSpeakerImage GetActorSpeakerImageByPosition(ActorSpeakerPosition position) {
            // x & (x - 1) clears the lowest set bit, so a non-zero result means more than one flag
            // is set. For example, 0b0110 & 0b0101 = 0b0100. A zero value passes this check and is
            // handled by the switch.
            if ((position & (position - 1)) != 0) {
                throw new ArgumentException("Multiple flags are not supported", nameof(position));
            }

            switch (position) {
                case ActorSpeakerPosition.Left:
                    return LeftActorSpeakerImage;
                case ActorSpeakerPosition.Right:
                    return RightActorSpeakerImage;
                case ActorSpeakerPosition.Unknown:
                default:
                    throw new InvalidEnumArgumentException(nameof(position), (int)position, typeof(ActorSpeakerPosition));
            }
        }
    }
}
