/*
 * Lazily created singleton that loads UI resources once, in its constructor, from Resources. It
 * loads the continue-symbol atlas and one control-sprite atlas for each InputType whose folder
 * contains sprites. It also loads actor information from a JSON resource and speaker prefabs keyed
 * by name without the speaker suffix. Callers then read everything through get-only properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using BririRel.Interactable;
using BririRel.Serialization;

namespace BririRel.HUD {
    public class UIResourceManager {
        #region Constants

        private const string ControlVisualsLocation = "controlVisuals";
        private const string ControlVisualNamePrefix = "control_visuals_";
        private const string ActorInformationsFileName = "actors";
        private const string ActorSpeakerLocation = "DBActorSpeakers";
        private const string ActorSpeakerSuffix = "_DBSpeaker";

        #endregion

        #region Singleton

        private static UIResourceManager _instance;

        /// <summary>
        /// The first access builds the instance, and Initialize stores it so later accesses reuse
        /// it.
        /// </summary>
        public static UIResourceManager Instance => _instance ?? Initialize();

        #endregion

        #region Variables & Properties

        public AtlasManager ContinueSymbols { get; }

        public Dictionary<InputType, AtlasManager> ControlVisuals { get; }

        public Dictionary<string, ActorInformation> ActorInformations { get; }

        public Dictionary<string, GameObject> ActorSpeakerPrefabs { get; }

        #endregion

        #region Functions

        private UIResourceManager() {
            ContinueSymbols = new AtlasManager("ContinueSymbols", true);

            ControlVisuals = new Dictionary<InputType, AtlasManager>();
            foreach (InputType visualKey in Enum.GetValues(typeof(InputType))) {
                // For example, Xbox loads from "controlVisuals/control_visuals_Xbox".
                Sprite[] sprites = Resources.LoadAll<Sprite>($"{ControlVisualsLocation}/{ControlVisualNamePrefix}{visualKey}");
                // Types without sprites get no entry, so ChangeVisual returns false for them.
                if (sprites.Length > 0) {
                    ControlVisuals.Add(visualKey, new AtlasManager(sprites.ToList(), "unknown sprite atlas"));
                }
                else {
                    Debug.LogWarning($"No control visuals found for: '{visualKey}' ({ControlVisualNamePrefix}{visualKey})");
                }
            }

            ActorInformations = SerializationSystem.LoadResourceJson<Dictionary<string, ActorInformation>>(ActorInformationsFileName);

            ActorSpeakerPrefabs = new Dictionary<string, GameObject>();
            foreach (GameObject speaker in Resources.LoadAll<GameObject>(ActorSpeakerLocation)) {
                // Replace removes every occurrence of the suffix, for example "guide_DBSpeaker"
                // becomes "guide". Two prefabs that give the same id make Add throw.
                string actorId = speaker.name.Replace(ActorSpeakerSuffix, "");
                ActorSpeakerPrefabs.Add(actorId, speaker);
            }
        }

        private static UIResourceManager Initialize() {
            return _instance = new UIResourceManager();
        }

        #endregion
    }
}
