using System;
using System.Collections.Generic;
using FullSerializer;
using BririRel.Serialization;
using BririRel.Serialization.Schema;
using UnityEngine;

namespace BririRel.State
{
    /// <summary>
    /// The GameState class stores the savegame in BririRel. 
    /// </summary>
    public class GameState : IStateHolder
    {
        #region static
        /// <returns>The GameState currently loaded in the BRIRIREL.Handlers.Main game controller.</returns>
        public static GameState Instance
        {
            get
            {
                // Never creates a state on demand: until CreateNew or a successful Load has run,
                // reading Instance throws.
                return _instance ?? Initialize();
            }
        }

        /// <summary>
        /// This array contains chars that specifiy when a flag or counter or string should match one entry in the BririRel.state:
        /// Key -> ItemStateId -> intern flag/counter/string id.
        /// For example: "knife_01/used"
        /// </summary>
        public static char[] ReferenceSplitter { get; } = { '/' };
        #endregion

        #region constants
        private const string SaveGameName = "gameState.json";

        private const string TempAutoSaveName = "temp.json";

        [fsProperty]
        public string CurrentScene { get; set; } = "Mainhall";
        [fsProperty]
        public string LastSceneChangeTrigger { get; set; } = "GameStart";
        #endregion

        #region fields&properties
        private static GameState _instance = null;

        [fsProperty]
        public SkillStateManager SkillState { get; set; }
        [fsProperty]
        public ChangeableStateManager InteractableState { get; set; }
        [fsProperty]
        public ItemStateManager ItemState { get; set; }
        [fsProperty]
        public CollectibleStateManager CollectibleState { get; set; }
        [fsIgnore]
        public ChangeableState TemporaryDefinitions { get; set; }

        [fsProperty]
        public string DetachedDogScene { get; set; }
        /// <summary>
        /// Nullable so that the save can record that no position is set.
        /// </summary>
        [fsProperty]
        public Vector3? DetachedDogPosition { get; set; }

        [fsProperty]
        public HUD.InputType CurrentInputType { get; set; }
        #endregion

        #region events
        public static event EventHandler<EAStateChange<bool>> flagChanges;

        public static event EventHandler<EAStateChange<int>> counterChanges;

        public static event EventHandler<EAStateChange<string>> valueChanges;
        #endregion

        #region private static methods
        private static GameState Initialize()
        {
            throw new InvalidOperationException("No gamestate to access. Load or create new gamestate");
        }

        /// <summary>
        /// This function returns an instance of <see cref="GameState"/> with all substates necessary to run the game.
        /// </summary>
        /// <returns></returns>
        private static GameState CreateNewGameState()
        {
            Debug.Log("Creating new GameState");
            // All holders are built together; a holder left null here would make paths with its
            // prefix fail.
            GameState newGameState = new GameState
            {
                SkillState = new SkillStateManager(),
                InteractableState = new ChangeableStateManager(),
                ItemState = new ItemStateManager(),
                CollectibleState = new CollectibleStateManager(),
                TemporaryDefinitions = new ChangeableState("temporaryState")
            };
            newGameState.SkillState.InitializeSkillState();

            return newGameState;
        }

        /// <returns>The instance of <see cref="GameState"/> with the chosed filename.</returns>
        /// <param name="gameState">The instance of the game state.</param>
        /// <param name="filename">The selected filename</param>
        private static bool TryLoadGameState(string filename, out GameState gameState)
        {
            var mightExist = CheckSaveGame(filename);
            if (mightExist)
            {
                gameState = SerializationSystem.LoadPersistentJson<GameState>(filename);
                // The temporary holder is not persisted, so it has to be recreated after
                // deserializing.
                gameState.TemporaryDefinitions = new ChangeableState("temporaryState");
                return mightExist;
            } 
            Debug.Log(filename + " does not exist");
            gameState = null;
            return mightExist;
        }
        #endregion

        #region public static methods
        /// <summary>
        /// This function checks if any game save exists with the chosen filename.
        /// </summary>
        /// <returns><c>true</c>, if old savegame was checked, <c>false</c> otherwise.</returns>
        /// <param name="filename">Filename.</param>
        public static bool CheckSaveGame(string filename = SaveGameName)
        {
            return FileProvider.Exists(filename, LoadType.PersistentData);
        }
        #endregion

        #region public non-static methods
        public void ResetGameState()
        {
            CreateNew();
        }

        /// <summary>
        /// This function returns the evaluation of given requirements - which represents itself by returning true if one entry in the list is true.
        /// </summary>
        /// <returns><c>true</c>, if the list is empty or one requirement is met, <c>false</c> otherwise.</returns>
        /// <param name="listOfRequirements">A list of requirements of a <see cref="Transition"/>.</param>
        public bool CheckRequirementList(List<Requirements> listOfRequirements)
        {
            // An empty list counts as met; otherwise the list is an OR of entries, each one an AND
            // of its conditions.
            if (listOfRequirements.Count <= 0)
            {
                return true;
            }

            foreach (var req in listOfRequirements)
            {
                if (CheckRequirement(req))
                {
                    return true;
                }
            }
            return false;

        }

        /// <summary>
        /// This function returns the evaluation of given requirements - which represents itself by returning true if all conditions are met by the current game state.
        /// </summary>
        /// <returns><c>true</c>, if all conditions are met, <c>false</c> otherwise.</returns>
        /// <param name="require">Require.</param>
        public bool CheckRequirement(Requirements require)
        {
            foreach (var entry in require.flagRequirements)
            {
                // Reading through the normal getters means checking a requirement can itself add
                // missing keys with default values.
                if (!entry.Value(GetFlagValue(entry.Key)))
                {
                    return false;
                }
            }

            foreach (var entry in require.counterRequirements)
            {
                if (!entry.Value(GetCounterValue(entry.Key)))
                {
                    return false;
                }
            }

            foreach (var entry in require.valueRequirements)
            {
                if (!entry.Value(GetStringValue(entry.Key)))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// This function receives a <see cref="Definitions"/> object and passes the given values to the according states
        /// </summary>
        /// <param name="define">Define.</param>
        public void ExecuteDefines(Definitions define)
        {
            EAStateChange<bool> flagEArgs = new EAStateChange<bool>();
            EAStateChange<int> counterEArgs = new EAStateChange<int>();
            EAStateChange<string> valueEArgs = new EAStateChange<string>();

            // A null batch does nothing and raises no events.
            if (define != null)
            {
                foreach (var entry in define.flagDefinition)
                {
                    // All values are written before any event fires, so listeners see the whole
                    // batch applied.
                    var changeValue = SetFlagValue(entry.Key, entry.Value);
                    flagEArgs.Add(entry.Key, changeValue);
                }

                foreach (var entry in define.counterDefinition)
                {
                    // The stored value, the result of the function, is reported, not the function.
                    var changeValue = SetCounterValue(entry.Key, entry.Value);
                    counterEArgs.Add(entry.Key, changeValue);
                }

                foreach (var entry in define.valueDefinition)
                {
                    var changeValue = SetStringValue(entry.Key, entry.Value);
                    valueEArgs.Add(entry.Key, changeValue);
                }

                // Each event is raised only if its kind had entries; the order is flags, counters,
                // then strings.
                if (flagEArgs.ContainsChanges())
                {
                    flagChanges?.Invoke(this, flagEArgs);
                }
                if (counterEArgs.ContainsChanges())
                {
                    counterChanges?.Invoke(this, counterEArgs);
                }
                if (valueEArgs.ContainsChanges())
                {
                    valueChanges?.Invoke(this, valueEArgs);
                }
            }
        }

        public bool GetFlagValue(string identifier)
        {
            var stateIdAndStateHolder = GetStateIdAndStateHolder(identifier);
            return stateIdAndStateHolder.Item2.GetFlagValue(stateIdAndStateHolder.Item1);
        }

        public bool SetFlagValue(string identifier, bool value)
        {
            var stateIdAndStateHolder = GetStateIdAndStateHolder(identifier);
            return stateIdAndStateHolder.Item2.SetFlagValue(stateIdAndStateHolder.Item1, value);
        }

        public int GetCounterValue(string identifier)
        {
            var stateIdAndStateHolder = GetStateIdAndStateHolder(identifier);
            // The holder cannot be null for known prefixes because GetStateHolder throws on
            // unknown ones, so -1 appears only when a holder property is null.
            if (stateIdAndStateHolder.Item2 != null)
            {
                return stateIdAndStateHolder.Item2.GetCounterValue(stateIdAndStateHolder.Item1);
            }
            return -1;
        }

        public int SetCounterValue(string identifier, Func<int, int> counterChange)
        {
            var stateIdAndStateHolder = GetStateIdAndStateHolder(identifier);
            return stateIdAndStateHolder.Item2.SetCounterValue(stateIdAndStateHolder.Item1, counterChange);
        }

        public string GetStringValue(string identifier)
        {
            var stateIdAndStateHolder = GetStateIdAndStateHolder(identifier);
            if (stateIdAndStateHolder.Item2 != null)
            {
                return stateIdAndStateHolder.Item2.GetStringValue(stateIdAndStateHolder.Item1);
            }
            // Returns an empty string, not null, only when the holder itself is null.
            return "";
        }

        public string SetStringValue(string identifier, string value)
        {
            var stateIdAndStateHolder = GetStateIdAndStateHolder(identifier);
            return stateIdAndStateHolder.Item2.SetStringValue(stateIdAndStateHolder.Item1, value);
        }
        #endregion

        #region static saveload methods
        /// <summary>
        /// Save a temporary state. Mostly used by the battle system
        /// </summary>
        public void CreateTemporaryAutoSaveGame()
        {
            Save(TempAutoSaveName);
        }

        /// <summary>
        /// This function will try to load the temporary saved game by the given filename <see cref="TempAutoSaveName"/>
        /// </summary>
        public bool LoadTemporaryAutoSave()
        {
            return Load(TempAutoSaveName);
        }

        /// <summary>
        /// Creates a new game state and overrides the current gameState. Must be saved explicitly afterwards.
        /// </summary>
        /// <returns>The new game state.</returns>
        public static GameState CreateNew()
        {
            return _instance = CreateNewGameState();
        }

        /// <summary>
        /// Save the current game state by the standard filename.
        /// </summary>
        public void Save()
        {
            Debug.Log("Saving game...");
            Save(SaveGameName);
        }

        /// <returns>Whether the saved <see cref="GameState"/> with the standard file name <see cref="SaveGameName"/> was loaded.</returns>
        public static bool Load()
        {
            Debug.Log("Loading savegame...");
            return Load(SaveGameName);
        }

        /// <returns>Whether loading the instance of <see cref="GameState"/> by <see cref="TryLoadGameState(string, out GameState)"/> succeeded</returns>
        /// <param name="filename">The filename defined for storing the savegamestate.</param>
        /// <param name="noLoadOnFailure">by default true, <see langword="false"/> for overriding the gamestate even if no load execution was successfull.</param>
        private static bool Load(string filename, bool noLoadOnFailure = true)
        {
            GameState gameState;
            var loadSuccess = TryLoadGameState(filename, out gameState);
            // With the default, a failed load keeps the current instance; passing false replaces
            // it with null.
            if (loadSuccess || !noLoadOnFailure) _instance = gameState;
            return loadSuccess;
        }

        /// <summary>
        /// This function stores the current instance of <see cref="GameState"/> by the given file name.
        /// </summary>
        /// <param name="filename">Filename.</param>
        private void Save(string filename)
        {
            SerializationSystem.SavePersistentJson(filename, this);
        }
        #endregion

        #region helper
        /// <summary>
        /// This function will return the <see cref="IStateHolder"/> specified by the identifier phrase: 
        /// - 'ia' <see cref="GameState.InteractableState"/>
        /// - 'itm' <see cref="GameState.ItemState"/>
        /// - 'btl' or 'tmp' <see cref="GameState.TemporaryDefinitions"/>
        /// - 'col' <see cref="GameState.CollectibleState"/>
        /// - 'skl' <see cref="GameState.SkillState"/>
        /// </summary>
        /// <param name="stateHolderIdentifier">An identifier of a <see cref="IStateHolder"/>
        /// - 'ia'
        /// - 'btl'
        /// - 'tmp'
        /// - 'itm'
        /// - 'col'
        /// - 'skl'
        /// </param>
        /// <returns>the <see cref="IStateHolder"/> of the chosen phrase</returns>
        private IStateHolder GetStateHolder(string stateHolderIdentifier)
        {
            // The prefix before the first '/' picks the holder; "btl" and "tmp" both reach the
            // same temporary holder.
            switch (stateHolderIdentifier)
            {
                case "ia":
                    return InteractableState;
                case "itm":
                    return ItemState;
                case "col":
                    return CollectibleState;
                case "skl":
                    return SkillState;
                case "btl":
                case "tmp":
                    return TemporaryDefinitions;
                default:
                    throw new ArgumentException("State couldn't be changed: No stateholder found identified by '" + stateHolderIdentifier + "'");
            }
        }

        private Tuple<string, IStateHolder> GetStateIdAndStateHolder(string identifier)
        {
            // As in the managers, the identifier must contain a '/'; a full path such as
            // "itm/knife_01/used" is split into "itm" and "knife_01/used", and the rest is split
            // again in the holder.
            var stateAndFieldId = identifier.Split(ReferenceSplitter, 2);
            var state = GetStateHolder(stateAndFieldId[0]);
            return new Tuple<string, IStateHolder>(stateAndFieldId[1], state);
        }
        #endregion
    }
}
