/*
 * Tests the player-facing world systems in scenes built in code: walking, interactable priority,
 * collectibles, inventory and skill use, soft borders, switchers, reactors, value applicators and
 * several trigger helpers. xUnit builds a new instance per test, so the constructor boots and
 * creates a new GameState before each test. Tests that need the player call BuildPlayerScene,
 * which wires Player, InputStateManagerPlayerContext, the skill list, inventory, popup and
 * collectible menu through private fields and then hands the input state to the player.
 * Interactable behaviour is written straight into InteractionManager.Instance.Interactables by
 * Behave or BehaveJson before any press that looks it up. Frames advance with StandIn.Step or
 * RunUntil, input comes from SetAxis and Press, and results are read back from GameState flags,
 * counters and strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BririRel;
using BririRel.HUD;
using BririRel.Interactable;
using BririRel.Inventory;
using BririRel.MainCharacter;
using BririRel.Menu;
using BririRel.Serialization.Schema;
using BririRel.Shader;
using BririRel.SkillSystem;
using BririRel.State;
using BririRel.SwitcherSystem;
using BririRel.Environment;
using BririRel.Audio;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using Action = System.Action;

namespace Game.Tests
{
    /// <summary>Jobs 16-23: walking, interactables, inventory, skills, soft border, switchers, collectibles, trigger helpers.</summary>
    public class PlayerWorldTests : TestGame
    {
        /// <summary>
        /// These scene handles are assigned only inside BuildPlayerScene in this class, so tests
        /// that never call it must not read them.
        /// </summary>
        protected InputStateManagerPlayerContext input;
        protected Player player;
        protected CollectiblePopup popup;
        protected CollectibleMenu collectibleMenu;
        protected InventoryManager inventory;
        protected SkillListManager skills;

        /// <summary>
        /// Boot runs before CreateNew, so each test starts with a GameState created after the boot.
        /// </summary>
        public PlayerWorldTests()
        {
            BootTests.Boot();
            GameState.CreateNew();
        }

        /// <summary>
        /// Keys are read without the prefix used in defines. A define written as "#ia/pw/desk_used"
        /// is read back as Flag("ia/pw/desk_used"), and "+ia/..." counters are read through
        /// GetCounterValue.
        /// </summary>
        protected static bool Flag(string key) => GameState.Instance.GetFlagValue(key);


        /// <summary>
        /// Goes through ExecuteDefines with a one-entry flag dictionary. The Reactor and Switcher
        /// tests expect their listeners to react inside this call, before any frame is stepped.
        /// </summary>
        protected static void Define(string key, bool value)
            => GameState.Instance.ExecuteDefines(new Definitions { flagDefinition = new Dictionary<string, bool> { [key] = value } });

        /// <summary>An interactable's behaviour as its JSON under Resources/interactableBehavior would give it: per action, one entry with a define.</summary>
        protected void Behave(string id, params (string action, string define)[] interactions)
        {
            // Each action becomes one entry keyed "a" that is also the root. For ("Interact",
            // "{\"#ia/pw/desk_used\":true}") this yields
            // "Interact":{"root":"a","interactionEntries":{"a":{"define":{"#ia/pw/desk_used":true}}}}.
            // The define text is inserted unescaped, so it must already be a JSON object. The
            // doubled braces in the interpolated string produce single braces.
            string json = string.Join(",", interactions.Select(i => $"\"{i.action}\":{{\"root\":\"a\",\"interactionEntries\":{{\"a\":{{\"define\":{i.define}}}}}}}"));
            // Wraps the actions as {"interactableId":id,"interactions":{...}} and overwrites any
            // behaviour already registered under the same id.
            InteractionManager.Instance.Interactables[id] = Parse<InteractableBehavior>($"{{\"interactableId\":\"{id}\",\"interactions\":{{{json}}}}}");
        }

        /// <summary>
        /// Takes the whole interactions object as raw JSON, for behaviours with more than one entry
        /// per action, such as FeedWithTape.
        /// </summary>
        protected void BehaveJson(string id, string interactionsJson)
        {
            InteractionManager.Instance.Interactables[id] = Parse<InteractableBehavior>($"{{\"interactableId\":\"{id}\",\"interactions\":{interactionsJson}}}");
        }

        /// <summary>
        /// Creates an object with a RectTransform of width by height, 100 by 100 by default, under
        /// parent. A null parent leaves it at the scene root.
        /// </summary>
        protected static GameObject UI(string name, Transform parent, float width = 100, float height = 100)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent);
            ((RectTransform)go.transform).sizeDelta = new Vector2(width, height);
            return go;
        }

        /// <summary>
        /// Adds T on a child named "Text". It is used for Image as well as for text components, so
        /// the child name says nothing about the component type.
        /// </summary>
        protected static T Text<T>(Transform parent) where T : Component => UI("Text", parent).AddComponent<T>();

        /// <summary>The "Player" scene: floor, player, the input manager with on-screen controls, skill and item lists, collectible popup and menu.</summary>
        protected void BuildPlayerScene()
        {
            // Each skill row carries a TextMeshProUGUI child, which the skill test reads for the
            // skill's name.
            GameObject skillRow = StandIn.Prefab("SkillRow", go => Text<TextMeshProUGUI>(go.transform), typeof(RectTransform));
            // Item rows carry an Image, which the inventory test reads for the item's sprite name.
            GameObject itemRow = StandIn.Prefab("ItemRow", null, typeof(RectTransform), typeof(Image));
            // The entry's private button, text and image fields are filled by hand here, because
            // nothing else in this setup assigns them.
            CollectibleMenuEntry entryPrefab = StandIn.Prefab("Entry", go =>
            {
                var entry = go.AddComponent<CollectibleMenuEntry>();
                go.AddComponent<ScrollOnSelect>();
                StandIn.Set(entry, "buttonComponent", go.GetComponent<Button>());
                StandIn.Set(entry, "textComponent", Text<TextMeshProUGUI>(go.transform));
                StandIn.Set(entry, "imageComponent", Text<Image>(go.transform));
            }, typeof(RectTransform)).GetComponent<CollectibleMenuEntry>();

            // The whole level is created in one Build call, and the Step after it runs one frame
            // before control goes to the player.
            StandIn.Build(() =>
            {
                // The box is 1 unit thick and centred at y = -0.5, so its top face is at y = 0.
                // The player starting at y = 1 stands on it, and the walk test expects y to stay
                // at 1.
                var floor = new GameObject("Floor").AddComponent<BoxCollider>();
                floor.size = new Vector3(40, 1, 40);
                floor.transform.position = new Vector3(0, -0.5f, 0);

                var p = new GameObject("Player") { tag = "Player" };
                p.transform.position = new Vector3(0, 1, 0);
                p.AddComponent<CharacterController>();
                // The controller declares only a "Charm" trigger parameter. The skill test checks
                // that parameter after a skill is used.
                p.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController(
                    new AnimatorControllerParameter { name = "Charm", type = AnimatorControllerParameterType.Trigger });
                player = p.AddComponent<Player>();
                // Tests read exclamationMark.enabled to see whether the player currently has an
                // interactable to offer.
                player.exclamationMark = new GameObject("Exclamation").AddComponent<SpriteRenderer>();
                player.exclamationMark.transform.SetParent(p.transform);

                // The canvas is a 1920 by 1080 root. The EventSystem created next is what
                // EventSystem.current returns in the collectible menu test.
                Transform canvas = UI("Canvas", null, 1920, 1080).AddComponent<Canvas>().transform;
                new GameObject("EventSystem").AddComponent<EventSystem>();

                // The on-screen controls from the HUD builder are handed to the input manager
                // below. One test reads the label of its Take control.
                var controls = HudAudioTests.BuildHud(canvas);

                skills = UI("SkillList", canvas).AddComponent<SkillListManager>();
                // The skill rows live under this VerticalLayoutGroup. Rows(skills) finds it as the
                // first layout group beneath the list.
                StandIn.Set(skills, "verticalLayoutGroup", UI("Rows", skills.transform).AddComponent<VerticalLayoutGroup>());
                StandIn.Set(skills, "skillEntryPrefab", skillRow);
                skills.selector = UI("Marker", skills.transform).AddComponent<SelectionMarker>();

                inventory = UI("Inventory", canvas).AddComponent<InventoryManager>();
                GameObject scroll = UI("ScrollView", inventory.transform);
                // Items are laid out under Content inside the ScrollView. Rows(inventory) reaches
                // them through the first VerticalLayoutGroup under the inventory, including
                // inactive ones.
                UI("Content", scroll.transform).AddComponent<VerticalLayoutGroup>();
                StandIn.Set(inventory, "scrollView", scroll);
                StandIn.Set(inventory, "selector", UI("Marker", scroll.transform).AddComponent<SelectionMarkerInventory>());
                StandIn.Set(inventory, "itemPrefab", itemRow);

                // The popup is 400 by 100. The popup test checks its anchoredPosition.x while it
                // slides.
                popup = UI("Popup", canvas, 400, 100).AddComponent<CollectiblePopup>();
                StandIn.Set(popup, "collectibleText", Text<TextMeshProUGUI>(popup.transform));
                StandIn.Set(popup, "tooltipText", Text<TextMeshProUGUI>(popup.transform));
                StandIn.Set(popup, "collectibleIcon", Text<Image>(popup.transform));

                GameObject menu = UI("CollectibleMenu", canvas);
                // The menu starts inactive. The collectible menu test expects it to be inactive
                // again after it closes.
                menu.SetActive(false);
                collectibleMenu = menu.AddComponent<CollectibleMenu>();
                // Entries are placed under a Content layout group inside a 600 by 500 Viewport.
                StandIn.Set(collectibleMenu, "collectibleMenuEntryListContent", UI("Content", UI("Viewport", menu.transform, 600, 500).transform).AddComponent<VerticalLayoutGroup>());
                StandIn.Set(collectibleMenu, "collectibleMenuEntryPrefab", entryPrefab);
                StandIn.Set(collectibleMenu, "collectibleViewPanelImage", Text<Image>(menu.transform));
                StandIn.Set(collectibleMenu, "collectibleViewPanelTextPanel", Text<Image>(menu.transform));
                StandIn.Set(collectibleMenu, "collectibleViewPanelText", Text<TextMeshProUGUI>(menu.transform));
                StandIn.Set(collectibleMenu, "collectiblePopup", popup);

                // All scene parts are injected into the input manager's private fields, so it can
                // open and close each list and forward input to the player.
                input = new GameObject("InputStateManager").AddComponent<InputStateManagerPlayerContext>();
                StandIn.Set(input, "player", player);
                StandIn.Set(input, "onScreenControls", controls);
                StandIn.Set(input, "skillList", skills);
                StandIn.Set(input, "inventory", inventory);
                StandIn.Set(input, "collectibleMenu", collectibleMenu);
                StandIn.Set(input, "collectiblePopup", popup);
            });
            // Unity runs Start on new components before their first Update, so this frame lets the
            // scene finish starting up before the state is set.
            StandIn.Step();
            // The scene change hands control to the player once the level is in.
            input.State = InputState.Player;
        }

        /// <summary>An interactable of a level: a trigger box with its outline.</summary>
        protected static Interactable Thing(string id, Vector3 at, int priority = 0)
        {
            // The interactable is placed at the given point, and Dress supplies everything else.
            var go = new GameObject(id);
            go.transform.position = at;
            return Dress(go, id, priority);
        }

        protected static Interactable Dress(GameObject go, string id, int priority = 0)
        {
            // The trigger box is what the player's movement enters and leaves. The tests use this
            // to make an interactable become current or stop being current.
            go.AddComponent<BoxCollider>().isTrigger = true;
            var sprite = go.AddComponent<SpriteRenderer>();
            // Only the material's name is set, to SpriteOutline.MATERIAL_NAME; its shader is null.
            sprite.sharedMaterial = new Material((UnityEngine.Shader)null) { name = SpriteOutline.MATERIAL_NAME };
            sprite.sprite = Sprite.Create(new Texture2D(16, 16), new Rect(0, 0, 16, 16), Vector2.zero);
            var outline = go.AddComponent<SpriteOutline>();
            var thing = go.AddComponent<Interactable>();
            thing.ID = id;
            // Priority and highlight are private fields, so they are set by name. Priority decides
            // which overlapping interactable is on top, and the default 0 is the lowest used in
            // these tests.
            StandIn.Set(thing, "priority", priority);
            StandIn.Set(thing, "highlight", outline);
            return thing;
        }

        /// <summary>
        /// A shown outline is how the tests tell which interactable is currently on top.
        /// </summary>
        protected static bool Outlined(Interactable thing) => thing.GetComponent<SpriteOutline>().ShowOutline;

        /// <summary>
        /// Thirty frames of full right input are expected to move the player between 1.5 and 2.5
        /// units along x, with z and y unchanged. The same thirty frames in Dialog, with the axis
        /// still at 1, must leave the position unchanged and IsWalking false. This shows that the
        /// state, not the input, gates movement.
        /// </summary>
        [Fact]
        public void Walk_moves_the_player_on_the_floor_in_state_Player_only()
        {
            BuildPlayerScene();
            StandIn.SetAxis("Horizontal", 1);
            StandIn.Step(30);
            Vector3 walked = player.transform.position;
            Assert.InRange(walked.x, 1.5f, 2.5f);
            Assert.Equal(0f, walked.z, 3);
            Assert.Equal(1f, walked.y, 2);
            Assert.True(player.GetComponent<Animator>().GetBool("IsWalking"));

            input.State = InputState.Dialog;
            StandIn.Step(30);
            Assert.Equal(walked, player.transform.position);
            Assert.False(player.GetComponent<Animator>().GetBool("IsWalking"));
        }
        /// <summary>
        /// The desk (priority 0) and lamp (priority 5) share one spot, so the lamp is on top. After
        /// the presses, leaving the spot must drop both the outline and the exclamation mark.
        /// </summary>
        [Fact]
        public void Interact_Look_and_Take_run_the_top_interactable_and_leaving_removes_it()
        {
            Behave("pw_desk", ("Interact", "{\"#ia/pw/desk_used\":true}"));
            Behave("pw_lamp", ("Look", "{\"#ia/pw/lamp_seen\":true}"), ("Take", "{\"#ia/pw/lamp_taken\":true}"));
            BuildPlayerScene();
            Interactable desk = null, lamp = null;
            StandIn.Build(() => { desk = Thing("pw_desk", new Vector3(3, 1, 0)); lamp = Thing("pw_lamp", new Vector3(3, 1, 0), 5); });
            StandIn.SetAxis("Horizontal", 1);
            // Walks right for up to 120 frames until the player reports an interactable. The axis
            // is reset right after, so later frames do not carry the player past the trigger.
            Assert.True(StandIn.RunUntil(() => player.CanInteractWithInteractable(), 120));
            StandIn.SetAxis("Horizontal", 0);
            Assert.True(Outlined(lamp));
            Assert.False(Outlined(desk));
            Assert.True(player.exclamationMark.enabled);

            // The lamp has no Interact: without fallback it passes, and the desk below takes it.
            Press("Interact");
            // The lamp defines both Look and Take, so these two presses run the lamp's entries.
            // Interact, as the comment above says, reaches the desk.
            Press("Look");
            Press("Take");
            Assert.True(Flag("ia/pw/desk_used") && Flag("ia/pw/lamp_seen") && Flag("ia/pw/lamp_taken"));
            // None of these interactions leaves the Player state.
            Assert.Equal(InputState.Player, input.State);

            StandIn.SetAxis("Horizontal", -1);
            // Walking left until nothing is reported means the player has left both triggers.
            Assert.True(StandIn.RunUntil(() => !player.CanInteractWithInteractable(), 120));
            Assert.False(Outlined(lamp));
            Assert.False(player.exclamationMark.enabled);
        }

        /// <summary>
        /// The shelf (priority 2) enters first and the book (priority 1) second. The shelf must
        /// stay on top, so the order in which triggers are entered does not override priority.
        /// </summary>
        [Fact]
        public void The_top_interactable_is_the_highest_priority_whatever_the_order_of_entering()
        {
            Behave("pw_shelf", ("Look", "{\"#ia/pw/shelf_seen\":true}"));
            Behave("pw_book", ("Look", "{\"#ia/pw/book_seen\":true}"));
            BuildPlayerScene();
            Interactable shelf = null, book = null;
            StandIn.Build(() => shelf = Thing("pw_shelf", player.transform.position, 2));
            // The Step between the two Build calls gives each trigger its own frame of entering.
            StandIn.Step();
            StandIn.Build(() => book = Thing("pw_book", player.transform.position, 1));
            StandIn.Step();
            Assert.True(Outlined(shelf));
            Assert.False(Outlined(book));

            Press("Look");
            Assert.True(Flag("ia/pw/shelf_seen"));
            Assert.False(Flag("ia/pw/book_seen"));
        }

        /// <summary>
        /// The note has the highest priority here (9) but is a collectible. It must answer Take but
        /// not Interact, label the Take control "Collect", and leave the exclamation mark hidden.
        /// </summary>
        [Fact]
        public void A_collectible_answers_Take_only_when_no_interactable_is_near()
        {
            Behave("col_pw_note", ("Take", "{\"+ia/pw/note_taken\":\"+1\"}"), ("Interact", "{\"#ia/pw/note_used\":true}"));
            Behave("pw_bin", ("Take", "{\"#ia/pw/bin_taken\":true}"));
            BuildPlayerScene();
            StandIn.Build(() => Thing("col_pw_note", player.transform.position, 9));
            StandIn.Step();
            var take = input.OnScreenControls.Controls[ControlKey.Take].GetComponentInChildren<TextMeshProUGUI>();
            Assert.Equal("Collect", take.text);
            Assert.False(player.exclamationMark.enabled);

            Press("Interact");
            Press("Take");
            Assert.False(Flag("ia/pw/note_used"));
            // The "+ia/pw/note_taken":"+1" define adds one to a counter that starts at zero,
            // giving 1.
            Assert.Equal(1, GameState.Instance.GetCounterValue("ia/pw/note_taken"));

            // A plain interactable of priority 0 joins the note at the same spot. Take must now go
            // to the bin, and the note's counter must stay at 1.
            StandIn.Build(() => Thing("pw_bin", player.transform.position));
            StandIn.Step();
            Press("Take");
            Assert.True(Flag("ia/pw/bin_taken"));
            Assert.Equal(1, GameState.Instance.GetCounterValue("ia/pw/note_taken"));
        }
        /// <summary>
        /// The root entry "use" defines nothing and only chains to "tape". "tape" runs its define
        /// only while the string value tmp/using_item equals "tape", so the vending machine is fed
        /// only while tape is the item in use.
        /// </summary>
        private const string FeedWithTape = "{\"Item\":{\"root\":\"use\",\"interactionEntries\":{\"use\":{\"nextEntries\":[\"tape\"]},"
            + "\"tape\":{\"require\":[{\"@tmp/using_item\":\"tape\"}],\"define\":{\"#ia/pw/vending_fed\":true}}}}}";

        /// <summary>
        /// Returns the active direct children of the list's first VerticalLayoutGroup, in sibling
        /// order. Children switched off are left out of the count.
        /// </summary>
        private List<GameObject> Rows(Component list) => list.GetComponentInChildren<VerticalLayoutGroup>(true).transform.Cast<Transform>()
            .Select(t => t.gameObject).Where(g => g.activeSelf).ToList();

        /// <summary>
        /// Items are collected as tape, then coins, and the rows must keep that order. Submitting
        /// the first row uses tape on the vending machine, clears tmp/using_item, closes the list
        /// and returns control to the player.
        /// </summary>
        [Fact]
        public void Inventory_lists_items_in_collect_order_and_Submit_uses_the_chosen_one()
        {
            BehaveJson("pw_vending", FeedWithTape);
            BuildPlayerScene();
            StandIn.Build(() => Thing("pw_vending", player.transform.position));
            // The defines come after the scene is built, so the item list must pick up items
            // collected while the scene is running.
            Define("itm/tape/collected", true);
            Define("itm/coins/collected", true);
            StandIn.Step();

            Press("OpenItemList", 2);
            Assert.Equal(InputState.Inventory, input.State);
            List<GameObject> rows = Rows(inventory);
            Assert.Equal(2, rows.Count);
            // Only the coins row is checked for a sprite name. The tape row's Image is expected to
            // have no sprite.
            Assert.Null(rows[0].GetComponent<Image>().sprite);
            Assert.Equal("inv_coins", rows[1].GetComponent<Image>().sprite.name);

            Press("Submit");
            Assert.True(Flag("ia/pw/vending_fed"));
            Assert.Null(GameState.Instance.GetStringValue("tmp/using_item"));
            Assert.Equal(InputState.Player, input.State);
            Assert.False(inventory.GetComponentInChildren<VerticalLayoutGroup>(true).gameObject.activeInHierarchy);

            // Every item used up: Submit on the emptied list closes it.
            Define("itm/tape/used", true);
            Define("itm/coins/used", true);
            // Opening the list again with both items marked used leaves nothing to choose. Submit
            // must still close the list back to the Player state.
            Press("OpenItemList", 2);
            Press("Submit");
            Assert.Equal(InputState.Player, input.State);
        }

        /// <summary>
        /// A behaviour registered under the item's id, "tape", is what Look on that item row runs.
        /// Look closes the list. A second opening shows that Cancel also returns to Player and
        /// hides the rows.
        /// </summary>
        [Fact]
        public void Look_on_an_item_runs_its_Look_and_Cancel_closes_the_list()
        {
            Behave("tape", ("Look", "{\"#ia/pw/tape_seen\":true}"));
            BuildPlayerScene();
            Define("itm/tape/collected", true);
            Press("OpenItemList", 2);
            Press("Look");
            Assert.True(Flag("ia/pw/tape_seen"));
            Assert.Equal(InputState.Player, input.State);

            Press("OpenItemList", 2);
            Press("Cancel");
            Assert.Equal(InputState.Player, input.State);
            Assert.False(inventory.GetComponentInChildren<VerticalLayoutGroup>(true).gameObject.activeInHierarchy);
        }

        /// <summary>
        /// The plant (priority 5) is on top but has no Item action, so using tape passes to the
        /// vending machine below it. Once the vending machine is gone, no interactable answers the
        /// item: HandleItemUsage returns false and the state stays Player.
        /// </summary>
        [Fact]
        public void Item_use_passes_an_interactable_without_an_answer_and_fails_when_none_answers()
        {
            BehaveJson("pw_vending", FeedWithTape);
            Behave("pw_plant", ("Look", "{}"));
            BuildPlayerScene();
            Interactable vending = null, plant = null;
            StandIn.Build(() => { vending = Thing("pw_vending", player.transform.position); plant = Thing("pw_plant", player.transform.position, 5); });
            StandIn.Step();
            ItemEntry tape = GameState.Instance.ItemState.GetItem("tape");

            Assert.True(player.HandleItemUsage(tape));
            Assert.True(Flag("ia/pw/vending_fed"));

            Object.Destroy(vending.gameObject);
            // Object.Destroy takes effect at the end of the frame, so one Step is needed before
            // the vending machine is really gone.
            StandIn.Step();
            Assert.False(player.HandleItemUsage(tape));
            Assert.Equal(InputState.Player, input.State);
        }

        /// <summary>
        /// Only Charm is learned. The list must show eight rows, with Charm first and the only one
        /// not tagged "NotSelectable". Submitting it must run the plant's Charm, set the Charm
        /// animator parameter, play the skill sound, hide the selector and enter Animation until
        /// control is asked back.
        /// </summary>
        [Fact]
        public void Skill_list_offers_learned_environmental_skills_and_using_one_plays_and_runs_it()
        {
            Behave("pw_plant", ("Charm", "{\"#ia/pw/plant_charmed\":true}"));
            var audio = Singleton<BririRel.Audio.AudioManager>.Instance;
            // The clip is 44100 samples in one channel at 44100 Hz, so it lasts one second. It is
            // appended under the name "skill_charm", and the test expects the effect source to be
            // playing after the skill runs.
            audio.sounds = audio.sounds.Append(new Sound { name = "skill_charm", clip = AudioClip.Create("skill_charm", 44100, 1, 44100, false), volume = 1, pitch = 1 }).ToArray();
            BuildPlayerScene();
            Interactable plant = null, pot = null;
            AnimationRedirector redirect = null;
            StandIn.Build(() =>
            {
                plant = Thing("pw_plant", player.transform.position, 5);
                // The redirector sits on the plant, not on the pot. This lets the test below move
                // the two out one after the other and check when the redirect string is cleared.
                redirect = plant.gameObject.AddComponent<AnimationRedirector>();
                (redirect.redirect, redirect.target, redirect.resolve) = ("Charm", "Charm", "Charm");
                pot = Thing("pw_pot", player.transform.position);
            });
            Define("skl/charm/learned", true);
            StandIn.Step();

            Press("OpenSkillList", 2);
            Assert.Equal(InputState.SkillMenu, input.State);
            List<GameObject> rows = Rows(skills);
            Assert.Equal(8, rows.Count);
            Assert.Equal("Charm", rows[0].GetComponentInChildren<TextMeshProUGUI>().text);
            Assert.Equal("Untagged", rows[0].tag);
            Assert.All(rows.Skip(1), row => Assert.Equal("NotSelectable", row.tag));

            Press("Submit");
            Assert.True(Flag("ia/pw/plant_charmed"));
            Assert.True(player.GetComponent<Animator>().GetBool("Charm"));
            Assert.True(((AudioSource)StandIn.Get(audio, "effectAudioSource")).isPlaying);
            Assert.False(skills.selector.gameObject.activeInHierarchy);
            Assert.Equal(InputState.Animation, input.State);

            player.AskToGetBackControl();
            Assert.Equal(InputState.Player, input.State);

            // The plant's redirect is on; leaving the pot, which has none, still removes the pot.
            Assert.Equal("Charm", GameState.Instance.GetStringValue("tmp/player/animation_redirect"));
            // The pot leaves first, while the plant with the redirect is still present. The
            // plant's later exit must then clear tmp/player/animation_redirect and leave no
            // interactable.
            pot.transform.position = new Vector3(30, 1, 0);
            StandIn.Step();
            plant.transform.position = new Vector3(-30, 1, 0);
            StandIn.Step();
            Assert.False(player.CanInteractWithInteractable());
            Assert.Null(GameState.Instance.GetStringValue("tmp/player/animation_redirect"));
            // A second redirector with the same three strings must give the same hash code as the
            // plant's, even though it is a different object.
            var twin = new GameObject("Twin").AddComponent<AnimationRedirector>();
            (twin.redirect, twin.target, twin.resolve) = ("Charm", "Charm", "Charm");
            Assert.Equal(redirect.GetHashCode(), twin.GetHashCode());
        }
        /// <summary>
        /// Walking right into the border must run its Interact once, which the counter reaching 1
        /// confirms. The walk back, started as the border's dialog would start it, must move the
        /// player left by distanceToWalkBack, accepting between 2 and 2.1 units, and then return to
        /// Player.
        /// </summary>
        [Fact]
        public void Soft_border_stops_the_player_runs_its_interaction_and_walks_the_player_back()
        {
            Behave("pw_border", ("Interact", "{\"+ia/pw/border_hits\":\"+1\"}"));
            BuildPlayerScene();
            StandIn.Build(() =>
            {
                var go = new GameObject("Border");
                go.transform.position = new Vector3(3, 1, 0);
                go.AddComponent<BoxCollider>().isTrigger = true;
                var border = go.AddComponent<SoftBorder>();
                border.ID = "pw_border";
                border.distanceToWalkBack = 2;
                border.walkBackDirection = Direction.Left;
            });
            StandIn.SetAxis("Horizontal", 1);
            Assert.True(StandIn.RunUntil(() => GameState.Instance.GetCounterValue("ia/pw/border_hits") == 1, 120));
            StandIn.SetAxis("Horizontal", 0);
            Assert.False(player.GetComponent<Animator>().GetBool("IsWalking"));
            // x is recorded after the stop, so the later check measures only the walk back.
            float x = player.transform.position.x;

            // The border's dialog ends with the event that the scene wires to the walk back.
            player.ExecuteSoftBorderWalkBack();
            // The walk back runs in the Animation state and must end in Player within 300 frames.
            Assert.Equal(InputState.Animation, input.State);
            Assert.True(StandIn.RunUntil(() => input.State == InputState.Player, 300));
            Assert.InRange(x - player.transform.position.x, 2f, 2.1f);
        }

        /// <summary>
        /// Builds one counter entry: when key's counter equals counter, look is the object to
        /// instantiate.
        /// </summary>
        private static SwitcherData Entry(string key, int counter, GameObject look)
            => new SwitcherData { key = key, variableType = VariableTypes.Counter, counterValue = counter, toInstantiate = look };

        /// <summary>A look for a Switcher with every kind of reaction: a lamp child shown, a light behaviour enabled, music, sound, a move.</summary>
        private static GameObject ReactingLook(string name) => StandIn.Prefab(name, go =>
        {
            var lamp = new GameObject("Lamp");
            lamp.transform.SetParent(go.transform);
            var light = go.AddComponent<MirrorPosition>();
            go.AddComponent<ReactionalObjects>().gameObjects = new[] { lamp };
            go.AddComponent<ReactionalComponents>().behaviors = new Behaviour[] { light };
            go.AddComponent<ReactionalMusic>().musicName = "bgm_exploration";
            go.AddComponent<ReactionalAudio>().soundName = "bgm_battle";
            var animator = go.AddComponent<ReactionalAnimator>();
            animator.animationTriggerOnActivate = "Open";
            animator.positionWhenDeactivated = new Vector3(0, 0, 7);
            go.AddComponent<Animator>();
            var positioner = go.AddComponent<ReactionalPositioner>();
            StandIn.Set(positioner, "positioningOnActivate", true);
            StandIn.Set(positioner, "localPosition", new Vector3(0, 0, 9));
        });

        /// <summary>
        /// The counter is 1 before the Switcher exists, so Ajar is chosen at load. At load its
        /// reactions are in their settled off state and the music is still the boot menu music.
        /// Raising the counter to 2 swaps in Open with every reaction turned on.
        /// </summary>
        [Fact]
        public void Switcher_picks_the_matching_child_at_load_settled_and_swaps_it_on_a_change_with_its_reactions()
        {
            GameObject closed = StandIn.Prefab("Closed"), ajar = ReactingLook("Ajar"), open = ReactingLook("Open");
            // SetCounterValue takes a function of the old value; this one ignores it and sets 1.
            GameState.Instance.SetCounterValue("ia/pw/gate", _ => 1);
            Switcher gate = null;
            StandIn.Build(() =>
            {
                gate = new GameObject("Gate").AddComponent<Switcher>();
                gate.dataList = new[] { Entry("ia/pw/gate", 0, closed), Entry("ia/pw/gate", 1, ajar), Entry("ia/pw/gate", 2, open) };
            });
            Transform look = gate.transform.GetChild(0);
            Assert.StartsWith("Ajar", look.name);
            Assert.False(look.Find("Lamp").gameObject.activeSelf);
            Assert.False(look.GetComponent<MirrorPosition>().enabled);
            Assert.False(look.GetComponent<Animator>().enabled);
            Assert.Equal(new Vector3(0, 0, 7), look.localPosition);
            Assert.Equal(Example.BootScene.MenuMusic, Singleton<AudioManager>.Instance.currentSong);

            // The counter goes from 1 to 2, so the Ajar child must be replaced by Open, leaving a
            // single child.
            GameState.Instance.ExecuteDefines(new Definitions { counterDefinition = new Dictionary<string, Func<int, int>> { ["ia/pw/gate"] = v => v + 1 } });
            StandIn.Step();
            look = gate.transform.GetChild(0);
            Assert.Equal(1, gate.transform.childCount);
            Assert.StartsWith("Open", look.name);
            Assert.True(look.Find("Lamp").gameObject.activeSelf);
            Assert.True(look.GetComponent<MirrorPosition>().enabled);
            Assert.True(look.GetComponent<Animator>().GetBool("Open"));
            Assert.Equal(new Vector3(0, 0, 9), look.localPosition);
            Assert.Equal("bgm_exploration", Singleton<AudioManager>.Instance.currentSong);

            // Two swaps in one frame leave one child, the last one.
            GameState.Instance.ExecuteDefines(new Definitions { counterDefinition = new Dictionary<string, Func<int, int>> { ["ia/pw/gate"] = _ => 1 } });
            GameState.Instance.ExecuteDefines(new Definitions { counterDefinition = new Dictionary<string, Func<int, int>> { ["ia/pw/gate"] = _ => 0 } });
            StandIn.Step();
            Assert.Equal(1, gate.transform.childCount);
            Assert.StartsWith("Closed", gate.transform.GetChild(0).name);
        }
        /// <summary>
        /// At counter 0 the locked look has no SceneChangeTrigger. After the counter becomes 1, the
        /// spawned trigger must take its name from nameOfSceneSwitcher and its destination scene,
        /// spawn and direction from the DoorSwitcher.
        /// </summary>
        [Fact]
        public void DoorSwitcher_points_the_spawned_door_at_its_destination()
        {
            GameObject locked = StandIn.Prefab("Locked"), open = StandIn.Prefab("Open", go => go.AddComponent<SceneChangeTrigger>());
            DoorSwitcher door = null;
            StandIn.Build(() =>
            {
                door = new GameObject("Door").AddComponent<DoorSwitcher>();
                door.dataList = new[] { Entry("ia/pw/door", 0, locked), Entry("ia/pw/door", 1, open) };
                door.nameOfSceneSwitcher = "ToHall";
                door.destinationSceneName = "Hall";
                door.destinationSceneSpawnName = "West";
                door.direction = Direction.Up;
            });
            Assert.Null(door.GetComponentInChildren<SceneChangeTrigger>());

            GameState.Instance.ExecuteDefines(new Definitions { counterDefinition = new Dictionary<string, Func<int, int>> { ["ia/pw/door"] = _ => 1 } });
            StandIn.Step();
            var trigger = door.GetComponentInChildren<SceneChangeTrigger>();
            Assert.Equal("ToHall", trigger.name);
            Assert.Equal(("Hall", "West", Direction.Up), (trigger.destinationSceneName, trigger.destinationSceneSpawnName, trigger.direction));
        }

        /// <summary>
        /// Two entries match true and one matches false. Defining the flag as true must fire only
        /// the first true entry, giving alarms 1, not 11. Defining another key fires nothing, and
        /// defining false fires the calm entry once.
        /// </summary>
        [Fact]
        public void Reactor_fires_the_event_of_the_first_matching_entry_only()
        {
            int alarms = 0, calms = 0;
            StandIn.Build(() =>
            {
                var reactor = new GameObject("Alarm").AddComponent<Reactor>();
                ReactorData Data(bool value, Action act)
                {
                    var data = new ReactorData { key = "ia/pw/alarm", variableType = VariableTypes.Flag, flagValue = value, activationEvent = new UnityEngine.Events.UnityEvent() };
                    data.activationEvent.AddListener(() => act());
                    return data;
                }
                reactor.dataList = new[] { Data(true, () => alarms++), Data(true, () => alarms += 10), Data(false, () => calms++) };
            });
            // Creating the Reactor alone fires none of the events.
            Assert.Equal(0, alarms + calms);
            Define("ia/pw/alarm", true);
            Define("ia/pw/other", true);
            Assert.Equal((1, 0), (alarms, calms));
            Define("ia/pw/alarm", false);
            Assert.Equal((1, 1), (alarms, calms));
        }

        /// <summary>
        /// Condition and value keys are relative to each child's id. For pw_chair1 they become
        /// "ia/pw_chair1/broken" and "ia/pw_chair1/height". Chair 1 is broken, so it is skipped and
        /// its height stays 0. Chair 2 has no broken flag, so it meets broken == false and gets
        /// height 3.
        /// </summary>
        [Fact]
        public void ValueApplicator_sets_the_value_on_each_child_interactable_meeting_the_condition()
        {
            ValueApplicator applicator = null;
            StandIn.Build(() =>
            {
                applicator = new GameObject("Chairs").AddComponent<ValueApplicator>();
                foreach (string id in new[] { "pw_chair1", "pw_chair2" }) Thing(id, Vector3.zero).transform.SetParent(applicator.transform);
                StandIn.Set(applicator, "condition", new StateData { key = "broken", variableType = VariableTypes.Flag, flagValue = false });
                StandIn.Set(applicator, "valueToSet", new StateData { key = "height", variableType = VariableTypes.Counter, counterValue = 3 });
            });
            Define("ia/pw_chair1/broken", true);
            applicator.Execute();
            Assert.Equal(0, GameState.Instance.GetCounterValue("ia/pw_chair1/height"));
            Assert.Equal(3, GameState.Instance.GetCounterValue("ia/pw_chair2/height"));
        }

        /// <summary>
        /// For a string condition, door 1 has no state value yet and is passed over, while door 2's
        /// "open" matches. The Switcher keyed on a string value must instantiate Home as soon as
        /// the value is defined, without a Step.
        /// </summary>
        [Fact]
        public void Value_conditions_pass_over_a_value_not_set_yet_and_the_Switcher_reacts_once_it_is_set()
        {
            GameObject home = StandIn.Prefab("Home");
            Switcher goal = null;
            ValueApplicator applicator = null;
            StandIn.Build(() =>
            {
                goal = new GameObject("Goal").AddComponent<Switcher>();
                goal.dataList = new[] { new SwitcherData { key = "ia/pw/goal", variableType = VariableTypes.Value, value = "home", toInstantiate = home } };
                applicator = new GameObject("Doors").AddComponent<ValueApplicator>();
                foreach (string id in new[] { "pw_door1", "pw_door2" }) Thing(id, Vector3.zero).transform.SetParent(applicator.transform);
                StandIn.Set(applicator, "condition", new StateData { key = "state", variableType = VariableTypes.Value, value = "open" });
                StandIn.Set(applicator, "valueToSet", new StateData { key = "seen", variableType = VariableTypes.Flag, flagValue = true });
            });
            GameState.Instance.SetStringValue("ia/pw_door2/state", "open");
            applicator.Execute();
            Assert.Equal((false, true), (Flag("ia/pw_door1/seen"), Flag("ia/pw_door2/seen")));

            GameState.Instance.ExecuteDefines(new Definitions { valueDefinition = new Dictionary<string, string> { ["ia/pw/goal"] = "home" } });
            Assert.StartsWith("Home", goal.transform.GetChild(0).name);
        }

        /// <summary>
        /// Entering the box must set ia/audio/&lt;triggerName&gt; and change the music. After the
        /// music is changed by hand, leaving and re-entering over 120 frames must not change it
        /// back, so the trigger acts only on its first entry.
        /// </summary>
        [Fact]
        public void MusicTrigger_changes_the_music_once_when_the_player_enters()
        {
            BuildPlayerScene();
            var audio = Singleton<AudioManager>.Instance;
            StandIn.Build(() =>
            {
                var go = new GameObject("HallMusic");
                go.transform.position = new Vector3(3, 1, 0);
                go.AddComponent<BoxCollider>().isTrigger = true;
                var trigger = go.AddComponent<MusicTrigger>();
                trigger.musicName = "bgm_exploration";
                trigger.triggerName = "pw_hall";
            });
            StandIn.SetAxis("Horizontal", 1);
            Assert.True(StandIn.RunUntil(() => Flag("ia/audio/pw_hall"), 120));
            Assert.Equal("bgm_exploration", audio.currentSong);

            // The manual change to bgm_battle makes a second firing detectable, since a firing
            // would switch the music back to bgm_exploration.
            audio.ChangeMusic("bgm_battle");
            StandIn.SetAxis("Horizontal", -1);
            StandIn.Step(60);
            StandIn.SetAxis("Horizontal", 1);
            StandIn.Step(60);
            Assert.Equal("bgm_battle", audio.currentSong);
        }
        /// <summary>A collectible as a level holds it: Switcher (lying look until collected), Reactor telling the collection, the lying look placed.</summary>
        private static CollectibleSwitcher Collectible(string id, Vector3 at)
        {
            // The lying look is dressed as an interactable with the collectible's own id.
            GameObject lying = StandIn.Prefab("Lying", go => Dress(go, id));
            var root = new GameObject(id + "Switcher");
            root.transform.position = at;
            var collectible = root.AddComponent<CollectibleSwitcher>();
            Object.Instantiate(lying, root.transform);
            root.AddComponent<Switcher>().dataList = new[]
            {
                new SwitcherData { variableType = VariableTypes.Flag, flagValue = true },
                new SwitcherData { key = $"col/{id}/collected", variableType = VariableTypes.Flag, flagValue = false, toInstantiate = lying },
            };
            var told = new UnityEngine.Events.UnityEvent();
            told.AddListener(collectible.TriggerCollected);
            root.AddComponent<Reactor>().dataList = new[] { new ReactorData { variableType = VariableTypes.Flag, flagValue = true, activationEvent = told } };
            return collectible;
        }

        /// <summary>
        /// Two collectibles are collected in the same frame. The letter's popup must show first,
        /// slide in past x = -400 within 30 frames and still be showing 100 frames later. The
        /// report must follow once the letter slides out, and the queue must be empty within 300
        /// more frames.
        /// </summary>
        [Fact]
        public void Collecting_queues_popups_that_slide_in_wait_slide_out_and_show_the_next()
        {
            BuildPlayerScene();
            CollectibleSwitcher letter = null;
            StandIn.Build(() => { letter = Collectible("col_player_letter", new Vector3(5, 1, 0)); Collectible("col_riot_report", new Vector3(8, 1, 0)); });
            StandIn.Step();
            // The single child is the lying look instantiated by Collectible.
            Assert.Equal(1, letter.transform.childCount);
            var rect = (RectTransform)popup.transform;

            Define("col/col_player_letter/collected", true);
            Define("col/col_riot_report/collected", true);
            StandIn.Step();
            // The letter's lying look must be gone in the frame its collected flag is set.
            Assert.Equal(0, letter.transform.childCount);
            Assert.Equal("col_player_letter", popup.CurrentDisplay.ID);
            Assert.Equal("Collectible found: Letter to Yourself", popup.GetComponentInChildren<TextMeshProUGUI>().text);
            Assert.True(StandIn.RunUntil(() => rect.anchoredPosition.x <= -400f, 30));
            StandIn.Step(100);
            Assert.Equal("col_player_letter", popup.CurrentDisplay.ID);
            Assert.True(StandIn.RunUntil(() => popup.CurrentDisplay?.ID == "col_riot_report", 60));
            // The first slid back out; the next starts sliding in from the closed position.
            Assert.InRange(rect.anchoredPosition.x, -32f, 0f);
            Assert.True(StandIn.RunUntil(() => popup.CurrentDisplay == null, 300));
        }

        /// <summary>
        /// Only the letter is collected. The menu must pause the game with timeScale 0, list 36
        /// entries, show the letter by name and the next entry as "Undiscovered" with the unknown
        /// icon, and describe whichever entry is selected. Pressing Collectibles again closes the
        /// menu and restores timeScale 1.
        /// </summary>
        [Fact]
        public void Collectible_menu_lists_all_36_found_or_not_and_describes_the_selected_one()
        {
            Define("col/col_player_letter/collected", true);
            BuildPlayerScene();
            Press("Collectibles", 3);
            Assert.Equal(InputState.CollectibleMenu, input.State);
            Assert.Equal(0f, Time.timeScale);
            var entries = collectibleMenu.GetComponentsInChildren<CollectibleMenuEntry>();
            Assert.Equal(36, entries.Length);
            Assert.Equal("Letter to Yourself", entries[0].GetComponentInChildren<TextMeshProUGUI>().text);
            Assert.Equal("Undiscovered", entries[1].GetComponentInChildren<TextMeshProUGUI>().text);
            Assert.Equal("col_unknown_icon", entries[1].GetComponentInChildren<Image>().sprite.name);
            var description = (TextMeshProUGUI)StandIn.Get(collectibleMenu, "collectibleViewPanelText");
            Assert.StartsWith("Letter to Yourself: ", description.text);

            StandIn.SetAxis("Vertical", -1);
            StandIn.Step();
            // The axis is released after one frame, so the selection moves by exactly one entry.
            StandIn.SetAxis("Vertical", 0);
            Assert.Same(entries[1].gameObject, EventSystem.current.currentSelectedGameObject);
            Assert.Equal("You have not found this yet.", description.text);

            Press("Collectibles");
            Assert.Equal(InputState.Player, input.State);
            Assert.Equal(1f, Time.timeScale);
            Assert.False(collectibleMenu.gameObject.activeSelf);
        }

        /// <summary>
        /// The crate is a second trigger overlapping the box from the start. Two frames with it
        /// there must not run the gate interaction. Only the player's entry adds 1 to the counter,
        /// and the later exit must fire the exit event once without running the interaction again.
        /// </summary>
        [Fact]
        public void InteractionTriggerbox_runs_its_interaction_when_the_player_enters_and_tells_the_exit()
        {
            Behave("pw_gate", ("Interact", "{\"+ia/pw/gate_passes\":\"+1\"}"));
            BuildPlayerScene();
            int exits = 0;
            StandIn.Build(() =>
            {
                var go = new GameObject("GateBox");
                go.transform.position = new Vector3(3, 1, 0);
                go.AddComponent<BoxCollider>().isTrigger = true;
                var box = go.AddComponent<InteractionTriggerbox>();
                StandIn.Set(box, "interactionIdentifier", "pw_gate");
                StandIn.Set(box, "actionType", ActionType.Interact);
                var enter = new TriggerEnterEvent();
                // The interaction runs because the enter event is wired to box.Interact here. The
                // box's actionType chooses Interact among pw_gate's actions.
                enter.AddListener(_ => box.Interact());
                var exit = new TriggerExitEvent();
                exit.AddListener(_ => exits++);
                StandIn.Set(box, "onTriggerEnterEvents", enter);
                StandIn.Set(box, "onTriggerExitEvents", exit);
                var crate = new GameObject("Crate");
                crate.transform.position = new Vector3(3, 1, 0);
                crate.AddComponent<BoxCollider>().isTrigger = true;
            });
            StandIn.Step(2);
            Assert.Equal(0, GameState.Instance.GetCounterValue("ia/pw/gate_passes"));

            StandIn.SetAxis("Horizontal", 1);
            Assert.True(StandIn.RunUntil(() => GameState.Instance.GetCounterValue("ia/pw/gate_passes") == 1, 120));
            Assert.True(StandIn.RunUntil(() => exits == 1, 120));
            Assert.Equal(1, GameState.Instance.GetCounterValue("ia/pw/gate_passes"));
        }

        /// <summary>
        /// Running the change must switch input to SceneChange and fade the black image in. The
        /// player must land on the reference point within 5 frames of full black, and the state set
        /// in stateAfterPositionChange must follow once the image is clear again.
        /// </summary>
        [Fact]
        public void PositionChanger_moves_the_player_behind_a_fade_and_hands_on_the_input_state()
        {
            BuildPlayerScene();
            PositionChanger changer = null;
            StandIn.Build(() =>
            {
                changer = new GameObject("Ladder").AddComponent<PositionChanger>();
                var top = new GameObject("Top").transform;
                top.position = new Vector3(6, 4, 2);
                StandIn.Set(changer, "positionReference", top);
                StandIn.Set(changer, "stateAfterPositionChange", InputState.Player);
            });
            var black = (CanvasGroup)StandIn.Get(Singleton<BririRel.SceneChange.SceneChangeManager>.Instance, "blackImage");
            changer.ExecutePositionChange();
            Assert.Equal(InputState.SceneChange, input.State);
            Assert.True(StandIn.RunUntil(() => black.alpha >= 1f, 120));
            // The player is moved while the screen is black, so the fade hides the jump.
            Assert.True(StandIn.RunUntil(() => player.transform.position == new Vector3(6, 4, 2), 5));
            Assert.True(StandIn.RunUntil(() => input.State == InputState.Player, 120));
            Assert.Equal(0f, black.alpha);
        }

        /// <summary>
        /// While movement is blocked, right input must run the wall's Interact and leave x at 0.
        /// After release, the same held input must move the player more than 0.5 units in 10
        /// frames.
        /// </summary>
        [Fact]
        public void MovementBlocker_turns_walking_into_interacting_until_released()
        {
            Behave("pw_wall", ("Interact", "{\"#ia/pw/wall_pushed\":true}"));
            BuildPlayerScene();
            StandIn.Build(() => Thing("pw_wall", player.transform.position));
            StandIn.Step();
            var blocker = new GameObject("Blocker").AddComponent<MovementBlocker>();
            blocker.BlockMovement(true);
            StandIn.SetAxis("Horizontal", 1);
            StandIn.Step(10);
            Assert.True(Flag("ia/pw/wall_pushed"));
            Assert.Equal(0f, player.transform.position.x);

            blocker.BlockMovement(false);
            StandIn.Step(10);
            Assert.True(player.transform.position.x > 0.5f);
        }

        /// <summary>
        /// The shadow mirrors x only, because y is off and the player's z stays 0. Walking left
        /// turns both rotators to 270 degrees. Walking down then turns only the velocity-based one,
        /// to 180, while Simple keeps 270.
        /// </summary>
        [Fact]
        public void MirrorPosition_and_MirrorPlayerRotation_follow_the_player()
        {
            BuildPlayerScene();
            Transform shadow = null, simple = null, byVelocity = null;
            StandIn.Build(() =>
            {
                var mirror = new GameObject("Shadow").AddComponent<MirrorPosition>();
                mirror.mirrorObject = player.transform;
                // With y off the shadow keeps its own y of 0 instead of the player's 1. The test
                // expects (player x, 0, 0).
                StandIn.Set(mirror, "y", false);
                shadow = mirror.transform;
                var turn = new GameObject("Simple").AddComponent<MirrorPlayerRotation>();
                turn.player = player;
                StandIn.Set(turn, "calculationMethod", MirrorPlayerRotation.RotationMirrorCalculationMethod.Simple);
                simple = turn.transform;
                turn = new GameObject("Velocity").AddComponent<MirrorPlayerRotation>();
                turn.player = player;
                StandIn.Set(turn, "calculationMethod", MirrorPlayerRotation.RotationMirrorCalculationMethod.VelocityBased);
                byVelocity = turn.transform;
            });
            StandIn.SetAxis("Horizontal", -1);
            StandIn.Step(20);
            Assert.Equal(new Vector3(player.transform.position.x, 0, 0), shadow.position);
            Assert.Equal(270f, simple.eulerAngles.y, 1);
            Assert.Equal(270f, byVelocity.eulerAngles.y, 1);

            StandIn.SetAxis("Horizontal", 0);
            StandIn.SetAxis("Vertical", -1);
            StandIn.Step(20);
            Assert.Equal(270f, simple.eulerAngles.y, 1);
            Assert.Equal(180f, byVelocity.eulerAngles.y, 1);
        }
    }
}
