/*
 * Tests that drive the game through its main menu, save files, door scene changes and cheat
 * modules, checking the resulting scenes, player position and game state. Helpers register scene
 * builders by scene name in StandIn.SceneBuilders; tests register them before BootTests.Boot so
 * the scenes they load can be built. After a menu or SceneChangeManager call, a test steps frames
 * with StandIn.RunUntil, with a step limit, until the input state or loaded scenes match. The
 * tests share GameState.Instance and the save written by GameState.Save or Saved, which
 * GameState.Load and the menu's load path read back.
 */
using System.Linq;
using BririRel;
using BririRel.Debugging;
using BririRel.Environment;
using BririRel.HUD;
using BririRel.Interactable;
using BririRel.MainCharacter;
using BririRel.Menu;
using BririRel.SceneChange;
using BririRel.Serialization.Schema;
using BririRel.State;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>New game, save, load, door scene changes, autosave and cheat modules.</summary>
    public class SaveLoadTests : TestGame
    {
        // ---- scenes and objects as the game's scenes would hold them ----

        static T Ui<T>(string name, Transform parent = null) where T : Component
        {
            // The object is created with a RectTransform so that Button, MenuPanel and
            // TextMeshProUGUI have a rect to lay out in; with no parent it stays at the scene
            // root.
            var go = new GameObject(name, typeof(RectTransform));
            if (parent != null) go.transform.SetParent(parent);
            return go.AddComponent<T>();
        }

        /// <summary>The "Player" scene: the player, its input manager, the HUD room name and the dialog view.</summary>
        static void PlayerScene() => StandIn.SceneBuilders["Player"] = () => MinigameTests.PlayerObjects(Vector3.zero, dialog: true);

        /// <summary>A level: a floor, a "Respawn"-tagged SpawnPointManager with named children at x; the office has a door to the hallway.</summary>
        static void Level(string name, params (string spawn, float x)[] spawns) => StandIn.SceneBuilders[name] = () =>
        {
            // With its centre at y = -1.5 and a height of 1, the floor's top face is at y = -1,
            // below the spawn points at y = 0.
            var floor = new GameObject("Floor").AddComponent<BoxCollider>();
            floor.size = new Vector3(100, 1, 100);
            floor.transform.position = new Vector3(0, -1.5f, 0);
            // Each spawn point is a child of the manager, named and placed at its x. For example,
            // Level("Hallway", ("FromOffice", 10f)) puts FromOffice at (10, 0, 0), which is where
            // AssertPlayerAt(10) expects the player after the door.
            var manager = new GameObject("SpawnPoints") { tag = "Respawn" }.AddComponent<SpawnPointManager>();
            foreach (var (spawn, x) in spawns)
            {
                var point = new GameObject(spawn);
                point.transform.SetParent(manager.transform);
                point.transform.position = new Vector3(x, 0, 0);
            }
            // Only the office gets a door, so the hallway and "Empty" levels end here.
            if (name != "ClerkTwinOffice") return;
            var door = new GameObject("Door").AddComponent<BoxCollider>();
            door.isTrigger = true;
            door.size = new Vector3(1, 4, 4);
            // The trigger is 1 wide on x around x = 3, spanning 2.5 to 3.5, so a player spawned at
            // (3, 0, 0) starts inside it. Direction.Right pairs with the test's Horizontal axis at
            // 1.
            door.transform.position = new Vector3(3, 0, 0);
            var trigger = door.gameObject.AddComponent<SceneChangeTrigger>();
            trigger.destinationSceneName = "Hallway";
            trigger.destinationSceneSpawnName = "FromOffice";
            trigger.direction = Direction.Right;
        };

        /// <summary>The main menu with its buttons; cheat modules hang under cheatModuleRoot.</summary>
        static void MainMenuScene(System.Action<GameObject> cheats = null) => StandIn.SceneBuilders["MainMenu"] = () =>
        {
            // The menu's fields are filled by name with StandIn.Set. The settings panel starts
            // inactive, and the load button carries a text child and a MenuButton on the Button's
            // own object, so tests can read "loadGameButton" back and check that Button's
            // interactable.
            var menu = new GameObject("MainMenu").AddComponent<MainMenu>();
            var settings = Ui<MenuPanel>("Settings");
            settings.gameObject.SetActive(false);
            var load = Ui<Button>("Load");
            Ui<TextMeshProUGUI>("Text", load.transform);
            foreach (string button in new[] { "defaultButton", "devQuickstartButton", "newGameButton", "shortcutButton", "exitButton" })
                StandIn.Set(menu, button, Ui<Button>(button));
            StandIn.Set(menu, "loadGameButton", load.gameObject.AddComponent<MenuButton>());
            StandIn.Set(menu, "settingsMenuPanelCanvas", settings);
            var root = new GameObject("Cheats");
            // The callback adds cheat modules under the root before it becomes cheatModuleRoot;
            // with no callback the root stays empty.
            cheats?.Invoke(root);
            StandIn.Set(menu, "cheatModuleRoot", root);
        };

        /// <summary>
        /// Adds one flag entry whose value is true. With active false the entry is kept but marked
        /// inactive, which ApplyCheats is expected to skip.
        /// </summary>
        static CheatModule Cheat(GameObject parent, string flag, bool active = true)
        {
            var module = new GameObject("Cheat " + flag).AddComponent<CheatModule>();
            module.transform.SetParent(parent.transform);
            module.flags.Add(new FlagKVP { active = active, key = flag, value = true });
            return module;
        }

        /// <summary>
        /// Office spawns are Entrance at x = 1 and Default at x = -2; hallway spawns are FromOffice
        /// at x = 10 and Default at x = 5. A new game is expected to land at Entrance (1), and an
        /// unknown hallway spawn at Default (5).
        /// </summary>
        static void World()
        {
            PlayerScene();
            Level("ClerkTwinOffice", ("Entrance", 1f), ("Default", -2f));
            Level("Hallway", ("FromOffice", 10f), ("Default", 5f));
        }

        /// <summary>
        /// The player is looked up by name on each access, so after the "Player" scene is reloaded
        /// this returns the new instance.
        /// </summary>
        static Player ThePlayer => GameObject.Find("Player").GetComponent<Player>();
        /// <summary>
        /// Passes within a distance of 0.01, and the failure message shows the actual position.
        /// </summary>
        static void AssertPlayerAt(float x) => Assert.True(Vector3.Distance(new Vector3(x, 0, 0), ThePlayer.transform.position) < 0.01f, ThePlayer.transform.position.ToString());
        /// <summary>
        /// Falls back to InputState.None when no InputStateManager exists, so RunUntil predicates
        /// can be checked at any time.
        /// </summary>
        static InputState State => InputStateManager.Instance?.State ?? InputState.None;

        // ---- jobs ----

        [Fact]
        public void NewGame_applies_cheats_loads_the_start_level_and_runs_the_opening_interaction()
        {
            World();
            MainMenuScene(root => Cheat(root, "ia/test/cheated"));
            BootTests.Boot();
            // The old flag is defined after boot; the asserts below expect NewGame to drop it
            // while applying the cheat flag.
            GameState.CreateNew().ExecuteDefines(new Definitions { flagDefinition = { ["ia/test/old"] = true } });

            Object.FindObjectOfType<MainMenu>().NewGame();
            // Waiting for the Dialog state shows the opening interaction has started; 600 is the
            // step limit.
            Assert.True(StandIn.RunUntil(() => State == InputState.Dialog, 600));

            Assert.True(SceneManager.GetSceneByName("Player").isLoaded);
            Assert.True(SceneManager.GetSceneByName("ClerkTwinOffice").isLoaded);
            Assert.False(SceneManager.GetSceneByName("MainMenu").isLoaded);
            Assert.True(GameState.Instance.GetFlagValue("ia/test/cheated"));
            Assert.False(GameState.Instance.GetFlagValue("ia/test/old"));
            // x = 1 is the office's Entrance spawn.
            AssertPlayerAt(1);
            Assert.Equal("Entrance", GameState.Instance.LastSceneChangeTrigger);
            Assert.True(InteractionManager.Instance.ActiveInteraction);
            Assert.Equal("Pat", GameState.Instance.GetStringValue("ia/player/name"));
        }

        [Fact]
        public void LoadGame_in_the_main_menu_puts_the_player_back_at_the_saved_spawn_point()
        {
            World();
            MainMenuScene();
            Saved("Hallway", "FromOffice", "ia/test/saved");
            // A fresh in-memory state replaces the one Saved built, so the flag and position
            // checked below can only come from the save file.
            GameState.CreateNew();
            BootTests.Boot();
            var menu = Object.FindObjectOfType<MainMenu>();
            // The load button is interactable because a save now exists; the store-promo test
            // checks the opposite with no save.
            Assert.True(((MenuButton)StandIn.Get(menu, "loadGameButton")).GetComponent<Button>().interactable);

            menu.LoadGame();
            Assert.True(StandIn.RunUntil(() => SceneManager.GetSceneByName("Hallway").isLoaded && State == InputState.Player, 600));

            Assert.True(GameState.Instance.GetFlagValue("ia/test/saved"));
            AssertPlayerAt(10);
            Assert.Equal("FromOffice", GameState.Instance.LastSceneChangeTrigger);
        }

        [Fact]
        public void A_door_with_its_own_direction_held_moves_the_player_to_the_named_spawn_point()
        {
            World();
            MainMenuScene();
            BootTests.Boot();
            // Skipping the start dialog lets the state reach Player without an interaction to
            // finish first.
            Object.FindObjectOfType<MainMenu>().NewGameSkipStartDialog();
            Assert.True(StandIn.RunUntil(() => State == InputState.Player, 600));
            Assert.True(GameState.Instance.GetFlagValue("ia/player/headlamp_off"));
            // (3, 0, 0) lies inside the office door's trigger.
            ThePlayer.Spawn(new Vector3(3, 0, 0));

            // Inside the door, another direction or none changes nothing.
            StandIn.SetAxis("Vertical", 1);
            // Twenty steps with Vertical held give the door time to react; the state must stay
            // Player.
            StandIn.Step(20);
            Assert.Equal(InputState.Player, State);
            StandIn.SetAxis("Vertical", 0);
            StandIn.Step(20);
            Assert.Equal(InputState.Player, State);

            // Holding Horizontal at 1 matches the door's Direction.Right, so the scene change
            // starts.
            StandIn.SetAxis("Horizontal", 1);
            Assert.True(StandIn.RunUntil(() => State == InputState.SceneChange, 300));
            // The axis is released so the player is not still pushing right once the hallway
            // loads.
            StandIn.SetAxis("Horizontal", 0);
            Assert.True(StandIn.RunUntil(() => State == InputState.Player, 600));

            Assert.False(SceneManager.GetSceneByName("ClerkTwinOffice").isLoaded);
            Assert.True(SceneManager.GetSceneByName("Hallway").isLoaded);
            AssertPlayerAt(10);
            Assert.Equal("Hallway", GameState.Instance.CurrentScene);
            Assert.Equal("FromOffice", GameState.Instance.LastSceneChangeTrigger);
            // Entering a room sets a flag named by RoomName.stateIdentifierBeginning followed by
            // the scene name.
            Assert.True(GameState.Instance.GetFlagValue(RoomName.stateIdentifierBeginning + "Hallway"));

            // Moved into the current scene with the "Player" scene loaded afresh.
            Player before = ThePlayer;
            // Passing true reloads the "Player" scene. The state must enter SceneChange within 10
            // steps and then return to Player.
            SceneChangeManager.Instance.MovePlayerToCurrentScene(true);
            Assert.True(StandIn.RunUntil(() => State == InputState.SceneChange, 10));
            Assert.True(StandIn.RunUntil(() => State == InputState.Player, 600));
            Assert.NotSame(before, ThePlayer);
            AssertPlayerAt(10);
        }

        [Fact]
        public void Cheat_modules_and_the_ValueDebugger_write_into_the_game_state_and_skip_what_is_inactive()
        {
            // Only GameState is needed here; no scenes are booted.
            GameState.CreateNew();
            var root = new GameObject("Cheats");
            var module = Cheat(root, "ia/test/flag");
            module.counter.Add(new CounterKVP { active = true, key = "ia/test/count", value = 3 });
            module.values.Add(new ValueKVP { active = true, key = "ia/test/name", value = "Pat" });
            Cheat(root, "ia/test/entry_off", active: false);
            var off = Cheat(root, "ia/test/subtree_off").gameObject;
            Cheat(off, "ia/test/below_off");
            // The subtree is deactivated after its child module is added, so both the module and
            // the one below it sit in an inactive hierarchy and are expected to be skipped.
            off.SetActive(false);
            MenuFunctions.ApplyCheats(root);
            Assert.True(GameState.Instance.GetFlagValue("ia/test/flag"));
            Assert.Equal("Pat", GameState.Instance.GetStringValue("ia/test/name"));
            Assert.False(GameState.Instance.GetFlagValue("ia/test/entry_off"));
            Assert.False(GameState.Instance.GetFlagValue("ia/test/subtree_off"));
            Assert.False(GameState.Instance.GetFlagValue("ia/test/below_off"));

            var debugger = new GameObject("Debugger").AddComponent<ValueDebugger>();
            // A "+" prefix addresses counters, so the counter of 3 reads as "3" and SetValue("7")
            // stores 7.
            debugger.identifier = "+ia/test/count";
            Assert.Equal("3", debugger.GetValue());
            debugger.SetValue("7");
            Assert.Equal(7, GameState.Instance.GetCounterValue("ia/test/count"));
            // A "#" prefix addresses flags; after SetValue("yes") the flag reads back as "True".
            debugger.identifier = "#ia/test/flag";
            debugger.SetValue("yes");
            Assert.Equal("True", debugger.GetValue());
            // With no prefix, GetValue is expected to return an empty string.
            debugger.identifier = "ia/test/flag";
            Assert.Equal("", debugger.GetValue());
        }

        // ---- rules the jobs rest on ----

        [Fact]
        public void A_save_read_back_holds_every_holder_the_item_and_skill_order_and_the_entry_types()
        {
            // Define keys of the form "itm/<id>/collected", "skl/<id>/learned" and
            // "col/<id>/collected" are expected to create entries in ItemState, SkillState and
            // CollectibleState under the id.
            var state = GameState.CreateNew();
            state.ExecuteDefines(new Definitions
            {
                flagDefinition = { ["itm/tape/collected"] = true, ["itm/coins/collected"] = true, ["skl/cry/learned"] = true, ["skl/anger/learned"] = true, ["col/col_vet_bill/collected"] = true },
                counterDefinition = { ["ia/clerk/visits"] = i => 2 },
                valueDefinition = { ["ia/player/goal"] = "goal/find_form" }
            });
            state.DetachedDogPosition = new Vector3(1, 2, 3);
            state.Save();

            // Load returns true when a save was read and replaces GameState.Instance, so the
            // checks below read the loaded state.
            Assert.True(GameState.Load());
            var loaded = GameState.Instance;
            Assert.IsType<ItemEntry>(loaded.ItemState.changeableStates["coins"]);
            Assert.IsType<SkillEntry>(loaded.SkillState.changeableStates["cry"]);
            Assert.IsType<CollectibleEntry>(loaded.CollectibleState.changeableStates["col_vet_bill"]);
            // Exactly one collectible is collected, and it reports Collected.
            Assert.True(loaded.CollectibleState.GetCollectedCollectibles().Single().Collected);
            Assert.Equal(2, loaded.GetCounterValue("ia/clerk/visits"));
            Assert.Equal("goal/find_form", loaded.GetStringValue("ia/player/goal"));
            Assert.Equal(new Vector3(1, 2, 3), loaded.DetachedDogPosition);
            loaded.ExecuteDefines(new Definitions { flagDefinition = { ["itm/soda/collected"] = true, ["skl/cool/learned"] = true } });
            // Tape and coins were collected before the save and soda after the load, so the order
            // must survive the round trip. Skills are checked the same way, with Take(3) because
            // the list may hold more entries.
            Assert.Equal(new[] { "tape", "coins", "soda" }, loaded.ItemState.GetOrderedInventoryItems().Select(i => i.ID));
            Assert.Equal(new[] { "cry", "anger", "cool" }, loaded.SkillState.GetOrderedListOfSkillEntries().Take(3).Select(s => s.ID));
        }

        [Fact]
        public void A_missing_spawn_point_falls_back_to_Default_then_to_the_origin()
        {
            World();
            // "Empty" has no spawn points at all, not even Default.
            Level("Empty");
            BootTests.Boot();
            MenuFunctions.NewGame(null, true);
            Assert.True(StandIn.RunUntil(() => State == InputState.Player, 600));

            // "Nowhere" names no spawn point, so the hallway is expected to fall back to its
            // Default at x = 5.
            SceneChangeManager.Instance.MovePlayerToOtherScene("Hallway", "Nowhere");
            Assert.True(StandIn.RunUntil(() => SceneManager.GetSceneByName("Hallway").isLoaded && State == InputState.Player, 600));
            AssertPlayerAt(5);
            Assert.Equal("Default", GameState.Instance.LastSceneChangeTrigger);

            // Moving the player to x = 7 first means that ending at 0 shows the player was placed
            // at the origin, not left where it was.
            ThePlayer.transform.position = new Vector3(7, 0, 0);
            SceneChangeManager.Instance.MovePlayerToOtherScene("Empty", "Nowhere");
            Assert.True(StandIn.RunUntil(() => SceneManager.GetSceneByName("Empty").isLoaded && State == InputState.Player, 600));
            AssertPlayerAt(0);
            // With no Default in "Empty", the player goes to the origin and the trigger is
            // recorded as "zero".
            Assert.Equal("zero", GameState.Instance.LastSceneChangeTrigger);
        }

        [Fact]
        public void Load_is_offered_only_with_a_save_and_a_demo_save_past_the_riot_form_goes_to_the_store_promo()
        {
            World();
            MainMenuScene();
            BootTests.Boot();
            // No save exists yet, so the load button is not interactable.
            Assert.False(((MenuButton)StandIn.Get(Object.FindObjectOfType<MainMenu>(), "loadGameButton")).GetComponent<Button>().interactable);

            // A demo save with the riot-form flag is expected to open "StorePromo" as the active
            // scene instead of the saved hallway.
            Saved("Hallway", "FromOffice", "ia/global/demo", "ia/player/decided_on_riot_form");
            MenuFunctions.LoadGame();
            Assert.True(StandIn.RunUntil(() => SceneManager.GetActiveScene().name == "StorePromo", 600));
            Assert.False(SceneManager.GetSceneByName("Hallway").isLoaded);

            // The same demo save without the riot-form flag loads the hallway normally.
            Saved("Hallway", "FromOffice", "ia/global/demo");
            MenuFunctions.LoadGame();
            Assert.True(StandIn.RunUntil(() => SceneManager.GetSceneByName("Hallway").isLoaded && State == InputState.Player, 600));
        }

        /// <summary>
        /// Builds a new state with the given scene, spawn name and flags all set to true, then
        /// writes it as the save file.
        /// </summary>
        static void Saved(string scene, string spawn, params string[] flags)
        {
            var state = GameState.CreateNew();
            state.CurrentScene = scene;
            state.LastSceneChangeTrigger = spawn;
            state.ExecuteDefines(new Definitions { flagDefinition = flags.ToDictionary(f => f, f => true) });
            state.Save();
        }
    }
}
