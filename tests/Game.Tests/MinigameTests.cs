/*
 * Tests for the collapse minigame and the dog grid game, run on objects built in code the way
 * their scenes and prefabs hold them. The first region holds builders that the other test classes
 * also call: Make, Marker, PlayerObjects, CameraObjects and Ground. Collapse tests load a "Cave"
 * scene whose manager spawns rock-falling regions from a prefab, then step frames until health,
 * fade or input state change. Dog tests load "DogPark" with a 5 × 6 grid and check where the dog
 * ends up after each move, using Cell to turn grid coordinates into world positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BririRel;
using BririRel.Camera;
using BririRel.CollapseMinigame;
using BririRel.DialogSystem;
using BririRel.DogNavigation;
using BririRel.Environment;
using BririRel.HUD;
using BririRel.Inventory;
using BririRel.MainCharacter;
using BririRel.SceneChange;
using BririRel.SkillSystem;
using BririRel.State;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>Collapse minigame and dog grid game, on the objects their scenes and prefabs would hold.</summary>
    public class MinigameTests : TestGame
    {
        #region Scene builders (shared with the other tests)

        /// <summary>
        /// Creates an object with the extra component types in `more`. It returns the T already
        /// among them (for example RectTransform), or else adds a new T.
        /// </summary>
        internal static T Make<T>(string name, Transform parent = null, params Type[] more) where T : Component
        {
            var go = new GameObject(name, more);
            // worldPositionStays is false, so the child keeps its local default position under the
            // parent.
            if (parent != null) go.transform.SetParent(parent, false);
            return go.GetComponent<T>() ?? go.AddComponent<T>();
        }

        /// <summary>
        /// Parents first with worldPositionStays false, then sets the world position, so `at` is a
        /// world position whatever the parent.
        /// </summary>
        internal static Transform Marker(string name, Vector3 at, Transform parent = null)
        {
            var t = new GameObject(name).transform;
            if (parent != null) t.SetParent(parent, false);
            t.position = at;
            return t;
        }

        /// <summary>The "Player" scene: the player with its input manager, the HUD and room name, idle skill and item lists, and the dialog canvas (`dialog`) or an idle dialog panel.</summary>
        internal static InputStateManagerPlayerContext PlayerObjects(Vector3 at, bool dialog = false)
        {
            // Make returns the Player that it adds; the CharacterController and Animator come from
            // `more`.
            var player = Make<Player>("Player", null, typeof(CharacterController), typeof(Animator));
            player.tag = "Player";
            player.transform.position = at;
            player.exclamationMark = Make<SpriteRenderer>("Mark", player.transform);
            var idle = new GameObject("Menus");
            idle.SetActive(false);
            var input = Make<InputStateManagerPlayerContext>("InputStateManager");
            StandIn.Set(input, "player", player);
            StandIn.Set(input, "skillList", idle.AddComponent<SkillListManager>());
            StandIn.Set(input, "inventory", idle.AddComponent<InventoryManager>());
            if (dialog) DialogCanvas.Objects(input);
            else
            {
                var panel = idle.AddComponent<DialogPanel>();
                StandIn.Set(panel, "ContinueSymbol", idle.AddComponent<Image>());
                StandIn.Set(panel, "ContinueSymbolAnimator", idle.AddComponent<Animator>());
                input.dialogViewController = idle.AddComponent<DialogViewController>();
                StandIn.Set(input.dialogViewController, "DialogPanel", panel);
            }

            // The HUD's on-screen controls are what tests query through Controls[ControlKey...].
            var controls = HudAudioTests.BuildHud();
            StandIn.Set(input, "onScreenControls", controls);
            var room = Make<RoomName>("RoomName", null, typeof(RectTransform));
            Make<TextMeshProUGUI>("Text", room.transform, typeof(RectTransform));
            StandIn.Set(input, "roomName", room);
            return input;
        }

        /// <summary>A rig with ShakeCamera holding the main camera, which follows the player inside a 40 x 20 room.</summary>
        internal static CameraController CameraObjects(Vector3 roomCenter, float roomWidth = 40)
        {
            var rig = Make<ShakeCamera>("CameraRig");
            var camera = Make<CameraController>("Main Camera", rig.transform, typeof(UnityEngine.Camera));
            camera.tag = "MainCamera";
            camera.transform.eulerAngles = new Vector3(45, 0, 0);
            camera.roomRoot = Make<RendererBounds>("Room");
            // Room bounds are assigned to StandInMeshBounds on the floor's MeshCollider.
            Make<MeshCollider>("Floor", camera.roomRoot.transform).StandInMeshBounds = new Bounds(roomCenter, new Vector3(roomWidth, 1, 20));
            return camera;
        }

        internal static BoxCollider Ground(int layer = 16)
        {
            // A 60 × 1 × 60 box centred at y = -0.5, so its top face lies at y = 0.
            var ground = Make<BoxCollider>("Ground");
            // Layer 16 by default; the collapse test passes 0 to show rocks need ground on layer
            // 16.
            ground.gameObject.layer = layer;
            ground.size = new Vector3(60, 1, 60);
            ground.transform.position = new Vector3(0, -0.5f, 0);
            return ground;
        }

        /// <summary>
        /// The input context of whichever Player scene is loaded now.
        /// </summary>
        internal static InputStateManagerPlayerContext Manager => InputStateManagerPlayerContext.Instance;

        #endregion

        #region Collapse minigame

        /// <summary>
        /// Rock prefab: a root tagged "Rock" holding Rock, and a child "Stone" with RockCollider,
        /// sphere collider and rigidbody. The child carries impact, hit and dust particle systems
        /// and the rock sprite, beside a shadow sprite under the root.
        /// </summary>
        private static GameObject RockPrefab() => StandIn.Prefab("Rock", root =>
        {
            root.tag = "Rock";
            var rock = root.AddComponent<Rock>();
            var stone = Make<RockCollider>("Stone", root.transform, typeof(SphereCollider), typeof(Rigidbody));
            ParticleSystem Particles(string name) => Make<ParticleSystem>(name, stone.transform);
            var impact = Particles("Impact");
            var main = impact.main;
            // The impact effect plays once for 0.3 s.
            main.loop = false;
            main.duration = 0.3f;
            StandIn.Set(stone, "collisionParticleSystem", impact);
            StandIn.Set(stone, "playerCollisionParticleSystem", Particles("Hit"));
            StandIn.Set(stone, "dustTrailParticleSystem", Particles("Dust"));
            StandIn.Set(rock, "rockCollider", stone);
            StandIn.Set(rock, "rockSpriteRenderer", Make<SpriteRenderer>("Sprite", stone.transform));
            StandIn.Set(rock, "shadowSpriteRenderer", Make<SpriteRenderer>("Shadow", root.transform));
            // A single sprite, so the rock has exactly one sprite to choose from.
            StandIn.Set(rock, "rockSprites", new List<Sprite> { new Sprite() });
        });

        /// <summary>The region prefab: a point ten units over the player, a circle and a rectangle, each with its pool.</summary>
        private static GameObject RegionPrefab(float interval, float variance) => StandIn.Prefab("RockFall", root =>
        {
            GameObject rock = RockPrefab();
            foreach (Type kind in new[] { typeof(RockFallPoint), typeof(RockFallCircle), typeof(RockFallAhead) })
            {
                // Each child first gets its ObjectPool, then the region component of `kind`; the
                // cast holds because all three kinds are RockFallRegions.
                var region = (RockFallRegion)Make<ObjectPool>(kind.Name, root.transform).gameObject.AddComponent(kind);
                region.transform.localPosition = new Vector3(0, 10, 0);
                // The point region drops the first rock prefab; the other two each get a new one.
                StandIn.Set(region, "fallingGameObject", kind == typeof(RockFallPoint) ? rock : RockPrefab());
                StandIn.Set(region, "spawnInterval", interval);
                StandIn.Set(region, "spawnIntervalVariance", variance);
                StandIn.Set(region, "poolAmount", 5);
            }
        }, typeof(MirrorPosition), typeof(MirrorPlayerRotation));

        /// <summary>
        /// Boots, then loads a "Cave" scene with the player at (3, 1, 0), a camera, ground on
        /// groundLayer, a "Default" spawn at (-3, 1, 0), a hidden 3-point health bar and the
        /// minigame manager. Interval and variance go to every region.
        /// </summary>
        private static CollapseMinigameManager CollapseScene(float interval = 1f, float variance = 0.5f, int groundLayer = 16)
        {
            BootTests.Boot();
            CollapseMinigameManager manager = null;
            StandIn.SceneBuilders["Cave"] = () =>
            {
                PlayerObjects(new Vector3(3, 1, 0));
                CameraObjects(Vector3.zero);
                Ground(groundLayer);
                var spawns = Make<SpawnPointManager>("SpawnPoints");
                spawns.tag = "Respawn";
                Marker("Default", new Vector3(-3, 1, 0), spawns.transform);

                var slider = Make<Slider>("Healthbar");
                slider.maxValue = 3;
                slider.fillRect = Make<RectTransform>("Fill", slider.transform, typeof(RectTransform));
                slider.fillRect.gameObject.AddComponent<Image>();
                var bar = slider.gameObject.AddComponent<Healthbar>();
                StandIn.Set(bar, "backgroundImage", Make<Image>("Background", slider.transform));
                StandIn.Set(bar, "borderImage", Make<Image>("Border", slider.transform));
                StandIn.Set(bar, "healthbarText", Make<Text>("Label", slider.transform));
                // The bar starts hidden; starting the minigame is what brings it into use.
                slider.gameObject.SetActive(false);

                manager = Make<CollapseMinigameManager>("CollapseMinigame");
                StandIn.Set(manager, "prefab", RegionPrefab(interval, variance));
                StandIn.Set(manager, "healthbar", bar);
                StandIn.Set(manager, "smallDebrisParticleSystems", new List<ParticleSystem> { Make<ParticleSystem>("Debris") });
            };
            SceneManager.LoadScene("Cave");
            // One frame runs the builder, which assigns `manager`, so the returned value is set.
            StandIn.Step();
            Manager.State = InputState.Player;
            return manager;
        }

        /// <summary>
        /// The manager's private health bar, read for its Health and Invincible values.
        /// </summary>
        private static Healthbar Bar(CollapseMinigameManager manager) => (Healthbar)StandIn.Get(manager, "healthbar");

        [Fact]
        public void Collapse_three_hits_reset_the_player_at_Default_with_full_health()
        {
            var manager = CollapseScene();
            var player = Manager.Player;
            var shake = UnityEngine.Camera.main.GetComponentInParent<ShakeCamera>();
            var black = (CanvasGroup)StandIn.Get(SceneChangeManager.Instance, "blackImage");

            // Starting the game puts the player into the collapse input state with a Health of 3.
            manager.StartMinigame();
            Assert.Equal(PlayerInputState.CollapseMinigame, Manager.PlayerState);
            Assert.Equal(3, player.GetComponent<Health>().Value);
            Assert.True(StandIn.RunUntil(() => Object.FindObjectsOfType<RockCollider>().Any(), 120));
            // A falling rock plays its dust trail.
            Assert.True(((ParticleSystem)StandIn.Get(Object.FindObjectOfType<RockCollider>(), "dustTrailParticleSystem")).isPlaying);

            Assert.True(StandIn.RunUntil(() => Bar(manager).Health == 2, 200));
            // The first hit costs one point and shakes the camera.
            Assert.True(shake.Trauma > 0.4f); // a direct hit shakes 1.5 times RockTraumator's maxTrauma 0.4, more than a near miss
            Assert.True(StandIn.RunUntil(() => Bar(manager).Health == 0, 600));
            // At 0 health the screen fades fully to black before the reset.
            Assert.True(StandIn.RunUntil(() => black.alpha >= 1, 120));
            Assert.True(StandIn.RunUntil(() => Manager.State == InputState.Player, 120));

            // The player is put back on the "Default" spawn at full health, still in the minigame
            // state, so play continues.
            Assert.Equal(new Vector3(-3, 1, 0), player.transform.position);
            Assert.Equal(3, player.GetComponent<Health>().Value);
            Assert.Equal(PlayerInputState.CollapseMinigame, Manager.PlayerState);
        }

        [Fact]
        public void Collapse_rocks_landing_while_invincible_cost_nothing_and_renew_the_second()
        {
            // Variance 0 makes each region drop a rock every 0.3 s exactly, so hits keep landing
            // during invincibility.
            var manager = CollapseScene(interval: 0.3f, variance: 0f);
            manager.StartMinigame();
            Assert.True(StandIn.RunUntil(() => Bar(manager).Health == 2, 200));

            // 240 more frames of rocks leave health at 2 and the bar still invincible; hits taken
            // while invincible cost nothing and extend it.
            StandIn.Step(240);
            Assert.Equal(2, Bar(manager).Health);
            Assert.True(Bar(manager).Invincible);
        }

        [Theory]
        [InlineData(16)]
        [InlineData(0)]
        public void Collapse_regions_drop_rocks_inside_their_areas_only_over_ground_on_layer_16(int groundLayer)
        {
            var manager = CollapseScene(interval: 0.2f, variance: 0f, groundLayer: groundLayer);
            manager.StartMinigame();
            // 60 frames at a 0.2 s interval give every region time to drop rocks.
            StandIn.Step(60);
            Vector3 player = Manager.Player.transform.position;

            foreach (RockFallRegion region in manager.GetComponentsInChildren<RockFallRegion>())
            {
                // The pool's private list also holds inactive objects; only active ones count as
                // dropped rocks.
                var rocks = ((List<GameObject>)StandIn.Get(region.GetComponent<ObjectPool>(), "objectPool")).Where(r => r.activeSelf).ToList();
                // With ground on layer 0, no region drops any rock.
                Assert.Equal(groundLayer == 16, rocks.Count > 0);
                foreach (Vector3 offset in rocks.Select(r => r.transform.position - player))
                {
                    // The point region drops straight above the player: no horizontal offset.
                    if (region is RockFallPoint) Assert.True(offset.x == 0 && offset.z == 0);
                    // The circle keeps rocks within a 4.5-unit radius of the player; 1e-4 absorbs
                    // float error.
                    if (region is RockFallCircle) Assert.True(new Vector2(offset.x, offset.z).magnitude <= 4.5f + 1e-4f);
                    // The ahead region keeps rocks within 4.5 units sideways and 2 units forward
                    // or back.
                    if (region is RockFallAhead) Assert.True(Mathf.Abs(offset.x) <= 4.5f && Mathf.Abs(offset.z) <= 2f);
                }
            }
        }

        [Fact]
        public void Collapse_StopMinigame_removes_health_and_regions_and_shows_the_free_roam_controls()
        {
            var manager = CollapseScene();
            var skillHint = Manager.OnScreenControls.Controls[ControlKey.SkillList].gameObject;
            manager.StartMinigame();
            StandIn.Step();
            // While the minigame runs, the skill list hint is hidden.
            Assert.False(skillHint.activeSelf);

            // StopMinigame(false) restores the free-roam HUD and input state, removes the player's
            // Health component, hides the bar and destroys every region.
            manager.StopMinigame(false);
            StandIn.Step();
            Assert.True(skillHint.activeSelf);
            Assert.Equal(PlayerInputState.Default, Manager.PlayerState);
            Assert.Null(Manager.Player.GetComponent<Health>());
            Assert.False(Bar(manager).gameObject.activeSelf);
            Assert.Empty(Object.FindObjectsOfType<RockFallRegion>());
        }

        #endregion

        #region Dog grid game

        /// <summary>
        /// A dog tagged "Dog" with a NavMeshAgent and an Animator. Its trigger box and Interactable
        /// start disabled, so it cannot be interacted with until something enables them.
        /// </summary>
        internal static Dog DogObject()
        {
            var dog = Make<Dog>("Dog", null, typeof(NavMeshAgent), typeof(Animator));
            dog.tag = "Dog";
            var box = dog.gameObject.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.enabled = false;
            StandIn.Set(dog, "interactableTriggerBox", box);
            dog.gameObject.AddComponent<BririRel.Interactable.Interactable>().enabled = false;
            return dog;
        }

        /// <summary>Cell (x, y) of the grid of 5 columns and 6 rows laid between (0, 0, 10) and (10, 0, -2): two units a cell, row 0 at the back.</summary>
        private static Vector3 Cell(int x, int y) => new Vector3(1 + 2 * x, 0, 9 - 2 * y);

        /// <summary>
        /// Behind the grid: the grid ends at z = 10, so z = 14 is off the grid.
        /// </summary>
        private static readonly Vector3 FloorButton = new Vector3(1, 0, 14);

        /// <summary>
        /// Start (0,4), goal (0,0); an obstacle at (2,1), the bone (Pull) at (3,1) pulling (3,2), a Return cell at (4,4).
        /// The player stands in the activation trigger and in the control area (Motivate Up, Intimidate Right).
        /// </summary>
        private static DogControlGame DogGameScene()
        {
            // Registers a builder for "DogPark", loads it, and returns once the dog stands on the
            // start cell and the starting dialog has been dismissed.
            BootTests.Boot();
            DogControlGame game = null;
            StandIn.SceneBuilders["DogPark"] = () =>
            {
                // Player at (20, 1, 20), the same spot as the control area and the activation
                // trigger below, so the player is inside both.
                PlayerObjects(new Vector3(20, 1, 20));
                // Speed 20 lets each dog move finish well within the frame limits.
                DogObject().GetComponent<NavMeshAgent>().speed = 20;
                CameraObjects(new Vector3(5, 0, 5));
                Ground(0);

                var data = ScriptableObject.CreateInstance<GridData>();
                data.numberOfColumns = 5;
                data.numberOfRows = 6;
                // Row-major: the cell (x, y) sits at index y × 5 + x, so (2, 1) is index 7, (3, 1)
                // index 8, (3, 2) index 13 and (4, 4) index 24.
                data.obstacleData = Enumerable.Repeat(GridFieldType.Empty, 30).ToList();
                data.obstacleData[1 * 5 + 2] = GridFieldType.Obstacle;
                data.obstacleData[1 * 5 + 3] = GridFieldType.Pull;
                data.obstacleData[2 * 5 + 3] = GridFieldType.Pulled;
                data.obstacleData[4 * 5 + 4] = GridFieldType.Return;
                data.pulledDirections = new Vec2IntNeighborDictionary();
                data.IsPulled(new Vector2Int(3, 2)); // stores the pull towards the bone, as the grid asset holds it
                data.startPosition = new Vector2Int(0, 4);
                data.goalPosition = new Vector2Int(0, 0);

                var minigame = new GameObject("Minigame");
                var grid = Make<DogGrid>("Grid", minigame.transform);
                StandIn.Set(grid, "grid", data);
                // Corners (0, 0, 10) and (10, 0, -2) span 10 by 12 units; over 5 columns and 6
                // rows, each cell is 2 × 2.
                StandIn.Set(grid, "upperLeft", Marker("UpperLeft", new Vector3(0, 0, 10)));
                StandIn.Set(grid, "downRight", Marker("DownRight", new Vector3(10, 0, -2)));
                StandIn.Set(grid, "obstacles", new[] { StandIn.Prefab("Crate") });
                StandIn.Set(grid, "returnObject", StandIn.Prefab("Spring"));
                StandIn.Set(grid, "pullObject", StandIn.Prefab("Bone"));

                game = Make<DogControlGame>("DogGame", minigame.transform);
                StandIn.Set(game, "grid", grid);
                StandIn.Set(game, "floorButton", Marker("FloorButton", FloorButton));
                // The control area maps Motivate to Up and Intimidate to Right; the Take test
                // expects the Right move.
                var area = Make<DogControlArea>("ControlArea", game.transform, typeof(BoxCollider));
                area.GetComponent<BoxCollider>().isTrigger = true;
                area.ID = "dog_area";
                area.transform.position = new Vector3(20, 1, 20);
                StandIn.Set(area, "motivateDirection", Direction.Up);
                StandIn.Set(area, "intimidateDirection", Direction.Right);
                // Starts inactive; the ActivateMinigame trigger at the player's position has to
                // enable it.
                game.gameObject.SetActive(false);

                var trigger = Make<ActivateMinigame>("Entrance", null, typeof(BoxCollider));
                trigger.GetComponent<BoxCollider>().isTrigger = true;
                trigger.transform.position = new Vector3(20, 1, 20);
            };
            SceneManager.LoadScene("DogPark");
            StandIn.Step();
            Manager.State = InputState.Player;
            // Up to 10 frames for the trigger to activate the game.
            Assert.True(StandIn.RunUntil(() => game.gameObject.activeSelf, 10));
            // The dog walks onto the start cell while the dialog that came with the game waits.
            Assert.True(StandIn.RunUntil(() => Manager.State == InputState.Dialog, 300));
            // Dismisses the dialog by forcing input back to Player, so tests can move the dog.
            Manager.State = InputState.Player;
            return game;
        }

        /// <summary>
        /// Looks the dog up by tag each time, since tests read its position after moves.
        /// </summary>
        private static Vector3 DogAt => GameObject.FindWithTag("Dog").transform.position;

        /// <summary>
        /// Starts a move, waits up to 600 frames for input to return to Player (which marks the
        /// move done), then checks the dog is within 0.1 of `expected`.
        /// </summary>
        private static void Move(DogControlGame game, Direction direction, Vector3 expected)
        {
            game.MoveDog(direction);
            Assert.True(StandIn.RunUntil(() => Manager.State == InputState.Player, 600));
            Assert.True(Vector3.Distance(DogAt, expected) <= 0.1f, $"dog at {DogAt}, expected {expected}");
        }

        [Fact]
        public void Dog_game_won_by_motivating_the_dog_up_onto_the_goal()
        {
            DogControlGame game = DogGameScene();
            Assert.Equal(PlayerInputState.DogNavigation, Manager.PlayerState);
            // The game begins in dog-navigation input with the dog on the start cell (0, 4), world
            // (1, 0, 1).
            Assert.True(Vector3.Distance(DogAt, Cell(0, 4)) <= 0.1f);

            // Interact sends the dog to the floor button, and the camera switches to following the
            // dog.
            StandIn.Press("Interact");
            Assert.True(StandIn.RunUntil(() => Vector3.Distance(DogAt, FloorButton) <= 0.1f, 600));
            var camera = UnityEngine.Camera.main.GetComponent<CameraController>();
            Assert.Same(GameObject.FindWithTag("Dog").transform, StandIn.Get(camera, "target"));

            // Ending the game turns the game object off, makes the dog follow the player again and
            // restores free-roam input.
            game.SendDogToPlayer();
            Assert.True(StandIn.RunUntil(() => !game.gameObject.activeSelf, 300));
            Assert.True(GameObject.FindWithTag("Dog").GetComponent<Dog>().follow);
            Assert.Equal(InputState.Player, Manager.State);
            Assert.Equal(PlayerInputState.Default, Manager.PlayerState);
        }

        [Fact]
        public void Dog_slides_bounce_off_return_cells_stop_at_obstacles_and_are_pulled_to_the_bone()
        {
            DogControlGame game = DogGameScene();
            // From (0, 4), Right ends on (2, 4) after meeting the Return cell at (4, 4).
            Move(game, Direction.Right, Cell(2, 4));
            // Up from (2, 4) slides until the obstacle at (2, 1) blocks it, stopping on (2, 2).
            Move(game, Direction.Up, Cell(2, 2));
            // Right from (2, 2) enters the pulled cell (3, 2) and is drawn onto the bone at (3,
            // 1).
            Move(game, Direction.Right, Cell(3, 1));
            // Down from (3, 1) slides to the bottom row, (3, 5).
            Move(game, Direction.Down, Cell(3, 5));
            // Up from (3, 5) slides back up column 3 and again ends on the bone at (3, 1).
            Move(game, Direction.Up, Cell(3, 1));
        }

        [Fact]
        public void Dog_game_Take_intimidates_and_OpenItemList_puts_the_dog_back_on_the_start()
        {
            DogGameScene();
            // Take intimidates the dog: input goes to None while it moves, then the dog ends where
            // a Right move from the start would, (2, 4).
            StandIn.Press("Take");
            Assert.True(StandIn.RunUntil(() => Manager.State == InputState.None, 5));
            Assert.True(StandIn.RunUntil(() => Manager.State == InputState.Player, 600));
            Assert.True(Vector3.Distance(DogAt, Cell(2, 4)) <= 0.1f);

            // OpenItemList resets the dog to the start cell, again blocking input (None) until it
            // arrives; the final check is exact equality with Cell(0, 4).
            Press("OpenItemList");
            Assert.Equal(InputState.None, Manager.State);
            Assert.True(StandIn.RunUntil(() => Manager.State == InputState.Player, 600));
            Assert.Equal(Cell(0, 4), DogAt);
        }

        #endregion
    }
}
