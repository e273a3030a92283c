/*
 * Manages on-screen control hints. Start builds a lookup from the inspector's ControlKey-to-button
 * mappings, and each context method shows the buttons whose keys are in a flag set and then sets
 * their labels. A label is a localization id of the form key plus "_button", optionally under a
 * context prefix, and it falls back to the unprefixed id. The id last applied per key is kept so
 * UpdateControlKeyTexts can re-read the texts. The controller type persists in PlayerPrefs, and
 * ChangeVisual swaps button sprites from UIResourceManager's atlas for that type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using BririRel.DialogSystem;
using BririRel.Serialization.Converter;

namespace BririRel.HUD {
    public class OnScreenControls : MonoBehaviour {
        #region Structs

        [Serializable]
        private struct ControlButtonMapping {
            public ControlKey controlKey;
            public ControlButton controlButton;
        }

        #endregion

        #region Constants

        /// <summary>
        /// Forms label ids; for example, the key Take gives "Take_button".
        /// </summary>
        private const string ControlButtonTextSuffix = "_button";

        /// <summary>
        /// Forms physical-button ids; for example, the key Interact with Xbox gives
        /// "Interact_control_Xbox".
        /// </summary>
        private const string PhysicalControlButtonNameSuffix = "_control_";

        public const InputType DefaultVisualKey = InputType.Xbox;

        #endregion

        #region Variables & Properties

        /// <summary>
        /// Keys must be unique, because ToDictionary in Start throws on duplicates.
        /// </summary>
        [SerializeField] private ControlButtonMapping[] controls;

        private Dictionary<ControlKey, ControlButton> _controls;

        /// <summary>
        /// Per key, the localization id of the text currently shown on its button.
        /// </summary>
        private Dictionary<ControlKey, string> controlsTextId;

        /// <summary>
        /// The current controller-type.
        /// </summary>
        public static InputType CurrentInputType {
            // Stored as an int under the key "InputType"; it reads as 0 when nothing has been
            // saved.
            get => (InputType) PlayerPrefs.GetInt("InputType", 0);
            set => PlayerPrefs.SetInt("InputType", (int) value);
        }

        private AtlasManager SpriteAtlas { get; set; }


        public IReadOnlyDictionary<ControlKey, ControlButton> Controls => _controls;

        #endregion

        #region Functions

        private void Start() {
            // Every other member relies on these lookups, so nothing may use them before Start has
            // run.
            _controls = controls.ToDictionary(v => v.controlKey, v => v.controlButton);
            controlsTextId = controls.ToDictionary(v => v.controlKey, v => $"{v.controlKey}{ControlButtonTextSuffix}");
            ChangeVisual(CurrentInputType);
            SetAllDefaultControlTexts();
            // Buttons stay hidden until a context method enables some of them.
            Hide();
        }

        private void Update() {
            if (Input.GetButtonDown("SwitchControls")) {
                ToggleVisuals();
            }
        }

        public void ToggleVisuals() {
            // Toggles between enum values 0 and 1; any other stored value switches to 0.
            ChangeVisual((InputType) ((int) CurrentInputType != 0 ? 0 : 1));
        }

        /// <summary>
        /// This changes the user interface (when given correct inputType) like
        /// keyboard to controller.
        /// </summary>
        /// <param name="inputType">input type</param>
        /// <returns>successful change or not</returns>
        public bool ChangeVisual(InputType inputType) {
            // If no atlas is loaded for the type, the sprites and the stored type stay unchanged
            // and false is returned.
            var success = UIResourceManager.Instance.ControlVisuals.TryGetValue(inputType, out var atlas);
            if (success) {
                Debug.Log($"Switching on-screen controls to Input Type {inputType}");
                SpriteAtlas = atlas;
                CurrentInputType = inputType;

                foreach (var (controlKey, controlButton) in _controls) {
                    // Each sprite is looked up in the atlas by the key's enum name.
                    controlButton.SetSprite(SpriteAtlas.GetSprite(controlKey.ToString()));
                }
            }
            else {
                Debug.LogError($"No control visual loaded for: '{inputType}'");
            }

            return success;
        }

        /// <summary>
        /// Reacts to enable or disable control buttons based on context the player is in.
        /// </summary>
        /// <param name="interactableId">Interactable Id of interactable player is able to interact with</param>
        public void SetInteractableContext(string interactableId) {
            DisplayControls(ControlKey.Interactable);
            // interactableId is overwritten with the parse's first output and then serves as the
            // text prefix.
            Utility.TryParseNumericInteractableId(interactableId, out interactableId, out _);
            SetControlTextInContext(ControlKey.Interact, interactableId);
        }

        /// <summary>
        /// Reacts to have the right control visible and set, when player can collect an item.
        /// </summary>
        /// <param name="interactableId">Interactable Id of interactable player is able to collect</param>
        public void SetCollectibleContext(string interactableId) {
            DisplayControls(ControlKey.Collectible);
            // The Take label uses the fixed prefix "col" rather than the passed id.
            SetControlTextInContext(ControlKey.Take, "col");
        }

        public void SetFreeRoamContext() {
            DisplayControls(ControlKey.FreeRoam);
            // No prefix is given, so Take shows its default text.
            SetControlTextInContext(ControlKey.Take);
        }

        public void SetDogNavigationContext() {
            DisplayControls(ControlKey.DogNavigation);
            SetControlTextInContext(ControlKey.Interact, "dogNavigation");
            SetControlTextInContext(ControlKey.Take, "dogNavigation");
            SetControlTextInContext(ControlKey.ItemList, "dogNavigation");
        }

        public void SetCollapseMinigameContext() {
            DisplayControls(ControlKey.Menu);
        }

        public void Hide() {
            DisplayControls(ControlKey.None);

        }

        public void UpdateControlKeyTexts() {
            LocalizationManager lm = LocalizationManager.Instance;
            foreach (var (controlKey, controlButton) in _controls) {
                var id = controlsTextId[controlKey];
                controlButton.SetText(lm.GetText(id));
            }
        }

        private void SetControlTextInContext(ControlKey controlKey, string prefix = "") {
            // An empty prefix means the default label and id are used.
            if (prefix.IsNullOrEmpty()) {
                SetDefaultControlText(controlKey);
                return;
            }

            // For example, the prefix "dogNavigation" with the key Take gives
            // "dogNavigation/Take_button".
            var id = $"{prefix}/{controlKey}{ControlButtonTextSuffix}";
            if (LocalizationManager.Instance.TryGetText(id, out var text)) {
                SetControlText(controlKey, text);
                // The remembered id changes only when the text exists, so UpdateControlKeyTexts
                // never reads a missing id.
                controlsTextId[controlKey] = id;
            }
            else {
                SetDefaultControlText(controlKey);
            }
        }

        private void SetDefaultControlText(ControlKey controlKey) {
            if (LocalizationManager.Instance.TryGetText($"{controlKey}{ControlButtonTextSuffix}", out var text)) {
                SetControlText(controlKey, text);
                controlsTextId[controlKey] = $"{controlKey}{ControlButtonTextSuffix}";
            }
            else {
                // The button keeps its previous text and id.
                Debug.LogWarning($"ControlKey '{controlKey}' couldn't be localized.");
            }
        }

        private void SetControlText(ControlKey controlKey, string text) {
            // x & (x - 1) is zero only when at most one bit is set. For example, 4 & 3 = 0 passes,
            // while 6 & 5 = 4 throws.
            if ((int) controlKey != 0 && ((int) controlKey & ((int) controlKey - 1)) != 0)
                throw new ArgumentException("Multiple flags are not supported", nameof(controlKey));
            // A key without a mapped button throws KeyNotFoundException.
            _controls[controlKey].SetText(text);
        }

        public void SetAllDefaultControlTexts() {
            Controls.Keys.ForEach(SetDefaultControlText);
        }

        private void DisplayControls(ControlKey controlKeys) {
            foreach (var (key, button) in _controls) {
                // HasFlag is true when all of the key's bits are in the passed set, so a set with
                // several bits can show several buttons at once.
                button.gameObject.SetActive(controlKeys.HasFlag(key));
            }
        }

        public static string GetPhysicalControlButtonName(ControlKey controlKey,
            InputType inputType = InputType.Xbox) {
            // Same single-flag check as in SetControlText, so the id names exactly one key.
            if ((int) controlKey != 0 && ((int) controlKey & ((int) controlKey - 1)) != 0)
                throw new ArgumentException("Multiple flags are not supported", nameof(controlKey));
            return LocalizationManager.Instance.GetText($"{controlKey}{PhysicalControlButtonNameSuffix}{inputType}");
        }

        #endregion
    }
}
