using System;
using System.Collections.Generic;
using System.Linq;
using BririRel;
using BririRel.DialogBattle;
using BririRel.DialogSystem;
using BririRel.Environment;
using BririRel.HUD;
using BririRel.Interactable;
using BririRel.SceneChange;
using BririRel.Serialization.Schema;
using BririRel.SkillSystem;
using BririRel.State;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace Game.Tests
{
    public class BattleTests : TestGame
    {
        private const string Level = "BattleLevel";
        /// <summary>
        /// DefaultSpawn and Entrance are the positions of the level's spawn points of those names;
        /// LeftAt is where StartInLevel leaves the player, so a won battle is expected to bring the
        /// player back there.
        /// </summary>
        private static readonly Vector3 DefaultSpawn = new Vector3(-4, 1, 0), Entrance = new Vector3(2, 1, 0), LeftAt = new Vector3(3, 1, 1);

        [Fact]
        public void Battle_from_the_clerk_entry_won_returns_to_the_spot_and_the_interaction_goes_on()
        {
            EnterClerkBattle();
            Assert.Equal(Text("clerk_btl/first/introPhrase/0"), Shown());
            Submit(2);
            ChooseAfterRound(0); // empathy_listen: 50 to each side, retry
            Submit(2);
            // The listen option sets this flag, and that is what lets charm be chosen in the next
            // round.
            Assert.True(GameState.Instance.GetFlagValue("btl/listened"));
            ChooseAfterRound(1); // charm, now allowed: the clerk falls to 0
            Submit();
            Assert.Equal(Text("clerk_btl/first/winPhrase/0"), Shown());
            Submit();

            // Waiting on the coins flag shows the clerk's interaction carried on after the return
            // to the level, within 600 frames.
            Assert.True(StandIn.RunUntil(() => GameState.Instance.GetFlagValue("itm/coins/collected"), 600));
            Assert.Equal(LeftAt, GameObject.Find("Player").transform.position);
            Assert.Equal(Level, GameState.Instance.CurrentScene);
            // One more submit ends what is left of the talk, after which no interaction is active.
            Submit();
            Assert.False(InteractionManager.Instance.ActiveInteraction);
        }

        [Fact]
        public void Battle_lost_shows_the_lose_phrase_and_rolls_back_to_the_default_spawn()
        {
            EnterClerkBattle();
            // The met flag is set by the talk that leads into the battle; the last assertion
            // checks that losing undoes it.
            Assert.True(GameState.Instance.GetFlagValue("ia/clerk/met"));
            Submit(2);
            ChooseAfterRound(0);
            Submit(2);
            ChooseAfterRound(0); // the second selfDamage of 50 takes the player's last health
            Submit(2);
            Assert.Equal(Text("clerk_btl/first/losePhrase/0"), Shown());
            Submit();

            // Waits for the player to reappear with no interaction active, then runs one more
            // frame before the position is read.
            Assert.True(StandIn.RunUntil(() => GameObject.Find("Player") != null && !InteractionManager.Instance.ActiveInteraction, 600));
            StandIn.Step();
            Assert.Equal(DefaultSpawn, GameObject.Find("Player").transform.position);
            Assert.Equal("Default", GameState.Instance.LastSceneChangeTrigger);
            Assert.False(GameState.Instance.GetFlagValue("ia/clerk/met")); // state of temp.json, written as the talk began
        }

        [Fact]
        public void Dodge_round_spawns_the_four_kinds_the_player_turns_and_shoots_and_the_round_ends_when_none_is_left()
        {
            // A 10-second round, against the default 0.5, leaves time for all four projectile
            // kinds to spawn.
            StartInLevel(battleDuration: 10f);
            Singleton<SceneChangeManager>.Instance.EnterDialogBattle("clerk", "first");
            Assert.True(StandIn.RunUntil(() => Shown() != null, 600));
            Submit(2);
            var player = Object.FindObjectOfType<BattleBoxPlayer>();
            var seen = new HashSet<string>();
            int hits = 0;
            // Counts each change of the player's health slider as one hit; each hit costs 10
            // health, as checked below.
            player.healthbar.GetComponent<Slider>().onValueChanged.AddListener(_ => hits++);
            var sounds = new List<string>(); // the effects asked of the AudioManager (which holds no such clips here)
            Application.LogCallback listen = (message, _, _) => sounds.Add(message);
            Application.logMessageReceived += listen;

            // Faces the nearest incoming projectile (the shield stops deflectables) and shoots at shootables.
            Assert.True(StandIn.RunUntil(() =>
            {
                var flying = Object.FindObjectsOfType<EnemyProjectile>();
                foreach (var p in flying) seen.Add(p.projectileType);
                // Circle projectiles are left out when picking whom to face, though they still
                // count among the seen kinds.
                var next = flying.Where(p => !(p is CircleProjectile)).OrderBy(p => (p.transform.position - player.transform.position).magnitude).FirstOrDefault();
                if (next != null)
                {
                    Vector3 d = next.transform.position - player.transform.position;
                    // Turns along the larger component of the offset: with d = (3, -1) Horizontal
                    // becomes 1 and Vertical 0, so the player faces right; with d = (0.5, -2)
                    // Horizontal is 0 and Vertical -1.
                    StandIn.SetAxis("Horizontal", Mathf.Abs(d.x) > Mathf.Abs(d.y) ? Mathf.Sign(d.x) : 0);
                    StandIn.SetAxis("Vertical", Mathf.Abs(d.x) > Mathf.Abs(d.y) ? 0 : Mathf.Sign(d.y));
                    // Fires only when the nearest projectile is a shootable one.
                    if (next is ShootableProjectile) StandIn.Press("Submit");
                }
                // The appearing SkillEntryBox marks the end of the round and ends the loop,
                // bounded at 3000 frames.
                return Object.FindObjectOfType<SkillEntryBox>() != null;
            }, 3000));
            Application.logMessageReceived -= listen;
            Assert.Contains(sounds, m => m.Contains("battle_shot_blocked"));    // a deflectable met the turned shield
            Assert.Contains(sounds, m => m.Contains("battle_shot_collision"));  // a shot met a shootable
            // The kinds are sorted, so the order in which they flew doesn't matter.
            Assert.Equal(new[] { "circle", "deflectable", "shootable", "shy" }, seen.OrderBy(t => t));
            // At least one hit, and at most nine, so health stays at 10 or more and the player
            // doesn't lose.
            Assert.InRange(hits, 1, 9); // what got through cost 10 health each
            Assert.Equal(100 - 10 * hits, player.healthbar.Health);
            Assert.Equal(0, BattleBoxManager.ActiveProjectiles);
            // Including inactive children, no projectile under the box may still be enabled;
            // pooled ones that were turned off are allowed.
            Assert.DoesNotContain(player.transform.parent.GetComponentsInChildren<Transform>(true), t => t.GetComponent<EnemyProjectile>() && t.gameObject.activeSelf);
        }

        [Fact]
        public void Easy_mode_toggle_slows_and_spaces_the_projectiles_and_the_health_bar_shows_each_hit()
        {
            // A 3-second round gives time for two spawns and a first hit.
            StartInLevel(battleDuration: 3f);
            Singleton<SceneChangeManager>.Instance.EnterDialogBattle("clerk", "first");
            Assert.True(StandIn.RunUntil(() => Shown() != null, 600));
            // The toggle is stored in PlayerPrefs as EasyDB = 1 and shown by the manager's
            // easyBattleText, a non-public field read by reflection.
            Press("ToggleEasyDB");
            Assert.Equal(1, PlayerPrefs.GetInt("EasyDB"));
            Assert.True(((TextMeshProUGUI)StandIn.Get(Object.FindObjectOfType<BattleManager>(), "easyBattleText")).enabled);
            Submit(2);

            var health = Object.FindObjectOfType<BattleBoxPlayer>().healthbar;
            var spawned = new List<(EnemyProjectile projectile, float time)>();
            Assert.True(StandIn.RunUntil(() =>
            {
                // Records each projectile once, with the time of the frame it was first seen,
                // until the first hit lowers health.
                foreach (var p in Object.FindObjectsOfType<EnemyProjectile>().Where(p => spawned.All(s => s.projectile != p)))
                    spawned.Add((p, Time.time));
                return health.Health < 100;
            }, 1200));
            // speed 4 (the shy's own 3) times 0.75; the spawn interval 0.8 (or the step's 0.4) times 1.5
            Assert.All(spawned, s => Assert.Equal(s.projectile is ShyProjectile ? 2.25f : 3f, s.projectile.Speed, 3));
            float gap = spawned[1].time - spawned[0].time;
            // Accepts 0.4 × 1.5 = 0.6 or 0.8 × 1.5 = 1.2 seconds between the first two spawns,
            // within 0.02 to allow for frame timing.
            Assert.True(Math.Abs(gap - 0.6f) < 0.02f || Math.Abs(gap - 1.2f) < 0.02f, gap.ToString());

            // One hit of 10 leaves 90 of 100.
            Assert.Equal("90/100", health.transform.Find("HealthbarText").GetComponent<Text>().text);
            // popup[1] is the Front text of DamageDisplay: HealthbarText holds a plain Text, and
            // Back is made before Front.
            var popup = health.GetComponentsInChildren<TextMeshProUGUI>();
            Assert.Equal("-10", popup[1].text);
            // Alpha is dropped before comparing, so only the colour is checked while the popup may
            // be fading.
            Assert.Equal(Color.red, new Color(popup[1].color.r, popup[1].color.g, popup[1].color.b));
            var shake = Object.FindObjectOfType<UIShake>();
            Assert.True(shake.Trauma > 0);
            StandIn.Step();
            // The hit added trauma to the UIShake; one more frame moves its anchoredPosition off
            // zero.
            Assert.NotEqual(Vector2.zero, ((RectTransform)shake.transform).anchoredPosition);
            // The popup hides itself again within 90 frames.
            Assert.True(StandIn.RunUntil(() => !popup[1].gameObject.activeSelf, 90));
        }

        [Fact]
        public void Options_are_filtered_by_requirements_and_learned_skills_and_a_choice_runs_its_own_option()
        {
            StartInLevel();
            // Four options: charm requires #ok, anger is a skill not marked learned in
            // StartInLevel, and empathy_b is listed twice and defines #ok when chosen.
            TesterBattle(@"{ ""id"": ""empathy_a"", ""phrases"": [] },
                { ""id"": ""charm"", ""require"": [ { ""#ok"": true } ], ""phrases"": [] },
                { ""id"": ""anger"", ""phrases"": [] },
                { ""id"": ""empathy_b"", ""displayCount"": 2, ""phrases"": [], ""action"": { ""define"": { ""#ok"": true } } }");
            Singleton<SceneChangeManager>.Instance.EnterDialogBattle("tester", "b");
            // With #ok unset, charm is left out, the unlearned anger shows as ??? and empathy_b
            // appears twice by its displayCount.
            Assert.Equal(new[] { "empathy_a", "???", "empathy_b", "empathy_b" }, ChoicesAfterRound());
            // The ??? entry for anger is tagged so the marker can't rest on it.
            Assert.Equal("NotSelectable", Entries()[1].tag);
            Choose(1); // the marker steps over the unlearned "anger" to the first "empathy_b"
            // The #ok define of the chosen option is read back as the flag btl/ok.
            Assert.True(GameState.Instance.GetFlagValue("btl/ok"));
            // Once #ok holds, charm is listed by its localized text ahead of the ??? for anger.
            Assert.Equal(new[] { "empathy_a", Text("charm"), "???", "empathy_b", "empathy_b" }, ChoicesAfterRound());
        }

        [Fact]
        public void Staying_on_a_stage_shows_its_retry_phrase_and_nextStage_moves_to_the_next_stage()
        {
            StartInLevel();
            // Stage s has an option that stays and one that moves to t; the second string is
            // spliced after s, so it begins with a comma.
            TesterBattle(@"{ ""id"": ""empathy_stay"", ""phrases"": [] }, { ""id"": ""empathy_go"", ""phrases"": [], ""nextStage"": ""t"" }",
                @", ""t"": { ""introPhrase"": [ { ""phrase"": ""$/0"" } ], ""retryPhrase"": [ { ""phrase"": ""$/0"" } ], ""skillOptions"": [ { ""id"": ""empathy_x"", ""phrases"": [] } ] }");
            Singleton<SceneChangeManager>.Instance.EnterDialogBattle("tester", "b");
            ChoicesAfterRound();
            // The shown text is the phrase's full key, built from $ and the battle, stage and
            // phrase list it sits in.
            Assert.Equal("tester_btl/b/s/introPhrase/0", Shown());
            // empathy_stay has no nextStage, so the same stage comes round again, this time with
            // its retry phrase.
            Choose(0);
            ChoicesAfterRound();
            Assert.Equal("tester_btl/b/s/retryPhrase/0", Shown());
            Choose(1); // a new stage starts with its intro, not its retry phrase
            Assert.Equal(new[] { "empathy_x" }, ChoicesAfterRound());
            Assert.Equal("tester_btl/b/t/introPhrase/0", Shown());
            Choose(1); // the marker passes over the hidden second entry
            ChoicesAfterRound();
            Assert.Equal("tester_btl/b/t/retryPhrase/0", Shown());
        }

        [Fact]
        public void A_round_result_ends_the_battle_by_forceWin_by_a_knockout_of_both_and_by_forceLoseNoLosePhrase()
        {
            StartInLevel();
            // Three options: an outright win, 100 damage to each side, and a loss that skips the
            // lose phrase.
            TesterBattle(@"{ ""id"": ""empathy_win"", ""phrases"": [], ""action"": { ""forceWin"": true } },
                { ""id"": ""empathy_both"", ""phrases"": [], ""action"": { ""damage"": 100, ""selfDamage"": 100 } },
                { ""id"": ""empathy_lose"", ""phrases"": [], ""action"": { ""forceLoseNoLosePhrase"": true } }");
            var scenes = Singleton<SceneChangeManager>.Instance;
            scenes.EnterDialogBattle("tester", "b");
            ChoicesAfterRound();
            // forceWin wins though nothing dealt damage, and the enemy bar still ends at 0.
            Choose(0);
            Assert.Equal("tester_btl/b/winPhrase/0", Shown());
            // enemyHealth is a non-public field, so it is read through StandIn.Get.
            Assert.Equal(0, ((Healthbar)StandIn.Get(Object.FindObjectOfType<BattleManager>(), "enemyHealth")).Health);
            Submit();
            Assert.True(StandIn.RunUntil(() => GameObject.Find("Player") != null, 600));
            StandIn.Step();
            // A win brings the player back to LeftAt, where it stood before the battle.
            Assert.Equal(LeftAt, GameObject.Find("Player").transform.position);
            Assert.True(StandIn.RunUntil(() => InputStateManager.Instance.State == InputState.Player, 300)); // no talk goes on after it

            scenes.EnterDialogBattle("tester", "b");
            ChoicesAfterRound();
            Choose(1); // both fall to 0: the player's death counts first
            Assert.Equal("tester_btl/b/losePhrase/0", Shown());
            Submit();
            Assert.True(StandIn.RunUntil(() => GameObject.Find("Player") != null, 600));
            StandIn.Step();
            // The loss sends the player to DefaultSpawn instead.
            Assert.Equal(DefaultSpawn, GameObject.Find("Player").transform.position);

            scenes.EnterDialogBattle("tester", "b");
            ChoicesAfterRound();
            Choose(2); // no lose phrase: straight back
            // No lose phrase needs submitting; the test only waits for the player to return.
            Assert.True(StandIn.RunUntil(() => GameObject.Find("Player") != null, 600));
        }

        [Fact]
        public void PatternEnumerator_turns_each_step_by_its_shift_from_one_random_reference_direction()
        {
            // Six steps with shifts 0, 1, 2, 3, 5 and -1; the first entry has no directionShift
            // and is expected to keep the reference direction, so a missing shift counts as 0.
            var pattern = Parse<ProjectilePatternSpecification[]>(@"[ { ""type"": ""Deflectable"" }, { ""type"": ""Shootable"", ""directionShift"": 1 },
                { ""type"": ""Random1"", ""directionShift"": 2 }, { ""type"": ""Random2"", ""directionShift"": 3 },
                { ""type"": ""Shy"", ""directionShift"": 5 }, { ""type"": ""Circle"", ""directionShift"": -1 } ]");
            var shifts = new[] { 0, 1, 2, 3, 5, -1 };
            // Clockwise order, so a shift of 1 turns a quarter to the right of the reference.
            var clockwise = new[] { Direction.Up, Direction.Right, Direction.Down, Direction.Left };
            var references = new HashSet<Direction>();
            // Over 200 seeds each of the four directions turns up as reference.
            for (int seed = 0; seed < 200; seed++)
            {
                Random.InitState(seed);
                // The pool array holds four null entries; the test reads only CurrentDirection.
                var steps = new PatternEnumerator(pattern, new ObjectPool[4]);
                var directions = new List<Direction>();
                while (steps.MoveNext()) directions.Add(steps.CurrentDirection);
                int start = Array.IndexOf(clockwise, directions[0]);
                // Each step is its shift from the first, taken mod 4, with +4 keeping -1
                // non-negative: with a first of Left (index 3), shift 5 gives (3 + 5 + 4) % 4 = 0,
                // Up, and shift -1 gives (3 - 1 + 4) % 4 = 2, Down.
                Assert.Equal(shifts.Select(s => clockwise[(start + s + 4) % 4]), directions);
                references.Add(directions[0]);

                // The same seed gives the same pattern: shuffling keeps to the seeded random state.
                Random.InitState(seed);
                var again = new PatternEnumerator(pattern, new ObjectPool[4]);
                again.MoveNext();
                Assert.Equal(directions[0], again.CurrentDirection);
            }
            Assert.Equal(4, references.Count); // each of the four occurs as reference, None never
        }

        // ---- driving the game ----

        private static void Submit(int times = 1)
        {
            for (int i = 0; i < times; i++) Press("Submit", 5);
        }

        private static string Text(string key) => LocalizationManager.Instance.GetText(key);

        /// <summary>
        /// Null while no DialogPanel exists, so waiting for it to be non-null waits for the dialog;
        /// the panel's first TextMeshProUGUI is its Text child, since Background and Border hold
        /// Images.
        /// </summary>
        private static string Shown() => Object.FindObjectOfType<DialogPanel>()?.GetComponentInChildren<TextMeshProUGUI>().text;

        /// <summary>Runs the dodge round out and returns the texts of the choice list.</summary>
        private static string[] ChoicesAfterRound()
        {
            Assert.True(StandIn.RunUntil(() => Object.FindObjectOfType<SkillEntryBox>() != null, 3000));
            // Two more frames run before the entries are read.
            StandIn.Step(2);
            return Entries().Select(t => t.text).ToArray();
        }

        /// <summary>
        /// The entries are the texts under the box's List, one per shown option; the box's own
        /// panel Text sits outside List and isn't counted.
        /// </summary>
        private static TextMeshProUGUI[] Entries() => Object.FindObjectOfType<SkillEntryBox>().GetComponentInChildren<VerticalLayoutGroup>().GetComponentsInChildren<TextMeshProUGUI>();

        private static void ChooseAfterRound(int index)
        {
            ChoicesAfterRound();
            Choose(index);
        }

        /// <summary>Moves the marker down `steps` times and submits.</summary>
        private static void Choose(int steps)
        {
            // Each step holds Vertical at -1 for one frame, then releases it for 10, so each step
            // is a separate press of the axis.
            for (int i = 0; i < steps; i++)
            {
                StandIn.SetAxis("Vertical", -1);
                StandIn.Step();
                StandIn.SetAxis("Vertical", 0);
                StandIn.Step(10);
            }
            Submit();
        }

        /// <summary>Battle data of a character "tester": battle "b" with stage "s" holding the given options.</summary>
        private static void TesterBattle(string options, string moreStages = "")
        {
            // Replaces any data for tester; root s is where the battle starts, and options and
            // moreStages are spliced straight into the JSON text, so both must be valid fragments
            // there.
            DialogBattleDataManager.Instance.CharacterBattleInfo["tester"] = Parse<CharacterDialogBattleData>(@"{ ""characterId"": ""tester"", ""dialogBattles"": { ""b"": {
                ""difficulty"": ""normal"", ""root"": ""s"", ""introPhrase"": [], ""winPhrase"": [ { ""phrase"": ""$/0"" } ], ""losePhrase"": [ { ""phrase"": ""$/0"" } ],
                ""dialogStages"": { ""s"": { ""introPhrase"": [ { ""phrase"": ""$/0"" } ], ""retryPhrase"": [ { ""phrase"": ""$/0"" } ], ""skillOptions"": [ " + options + " ] }" + moreStages + " } } } }");
        }

        /// <summary>A fresh game in the test level, the player standing at LeftAt.</summary>
        private static void StartInLevel(float battleDuration = 0.5f)
        {
            BootTests.Boot();
            // A fixed seed makes the projectile patterns the same on every run.
            Random.InitState(7);
            // Only empathy and charm are marked learned, so any other skill, such as anger, counts
            // as unlearned.
            GameState.CreateNew().ExecuteDefines(Parse<Definitions>(@"{ ""#skl/empathy/learned"": true, ""#skl/charm/learned"": true }"));
            StandIn.SceneBuilders["Player"] = () => MinigameTests.PlayerObjects(Vector3.zero, dialog: true);
            StandIn.SceneBuilders[Level] = LevelScene;
            StandIn.SceneBuilders["Dialog Battle"] = () => BattleScene(battleDuration);
            RegisterProjectiles();
            // Enters the level at its Entrance spawn point, then waits up to 600 frames for the
            // player to have control.
            Singleton<SceneChangeManager>.Instance.MovePlayerToOtherScene(Level, "Entrance");
            Assert.True(StandIn.RunUntil(() => InputStateManager.Instance?.State == InputState.Player, 600));
            // Then moves the player to LeftAt, the spot a won battle should return to.
            GameObject.Find("Player").transform.position = LeftAt;
        }

        /// <summary>Talks to the clerk up to the entry "fight", whose "dialogBattle" is "clerk/first".</summary>
        private static void EnterClerkBattle()
        {
            StartInLevel();
            InteractionManager.Instance.HandleInteraction("clerk", ActionType.Interact);
            Submit(4); // "first", choice "ask" in "menu", "ask", "fight"
            // The four submits end the talk at the fight entry, which loads the battle scene.
            Assert.True(StandIn.RunUntil(() => SceneManager.GetActiveScene().name == "Dialog Battle", 600));
            Assert.True(StandIn.RunUntil(() => Shown() != null, 120));
        }

        // ---- scenes and prefabs, built as the scenes and Resources would hold them ----

        private static GameObject Go(string name, Transform parent = null, params Type[] types)
        {
            var go = new GameObject(name, types);
            // With worldPositionStays false the child keeps the local position it was given.
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        private static TextMeshProUGUI Tmp(string name, Transform parent)
        {
            var text = Go(name, parent, typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
            ((RectTransform)text.transform).sizeDelta = new Vector2(1200, 200);
            return text;
        }

        /// <summary>A text panel: background and border images, then its text.</summary>
        private static GameObject Panel(string name, Transform parent)
        {
            var panel = Go(name, parent, typeof(RectTransform));
            Go("Background", panel.transform, typeof(RectTransform)).AddComponent<Image>();
            Go("Border", panel.transform, typeof(RectTransform)).AddComponent<Image>();
            Tmp("Text", panel.transform);
            return panel;
        }

        private static BattleActorSpeakerImage Speaker(string name, Transform parent)
        {
            var go = Go(name, parent, typeof(RectTransform));
            // Set returns the component it filled, so the speaker comes back with its content
            // child already assigned.
            return StandIn.Set(go.AddComponent<BattleActorSpeakerImage>(), "content", Go("Content", go.transform, typeof(RectTransform)));
        }

        private static DialogViewController BattleDialogCanvas()
        {
            var canvas = Go("DialogCanvas", null, typeof(RectTransform));
            canvas.AddComponent<Canvas>();
            var dialog = Panel("DialogPanel", canvas.transform);
            Go("Continue", dialog.transform, typeof(RectTransform)).AddComponent<Image>().gameObject.AddComponent<Animator>();
            dialog.AddComponent<DialogPanel>();
            dialog.AddComponent<DialogInput>();
            Panel("SpeakerPanel", canvas.transform).AddComponent<SpeakerPanel>();
            var choice = Panel("Choice", canvas.transform);
            Go("List", choice.transform, typeof(RectTransform)).AddComponent<VerticalLayoutGroup>();
            Go("Marker", choice.transform, typeof(RectTransform)).AddComponent<SelectionMarker>();
            // Options are made from an entry prefab holding a single TextMeshProUGUI.
            choice.AddComponent<SkillEntryBox>().skillEntryPrefab = EntryPrefab();
            var controller = canvas.AddComponent<DialogViewController>();
            StandIn.Set(controller, "dialogCanvas", canvas.GetComponent<Canvas>());
            // The left speaker comes first, the right second; BattleScene relies on that order for
            // the player and the opponent.
            return StandIn.Set(controller, "actorSpeakerImages", new List<ActorSpeakerImage>
                { Speaker("Left", canvas.transform), Speaker("Right", canvas.transform) });
        }

        /// <summary>
        /// The entry is made as an asset, so it is no part of the scene and runs no lifecycle.
        /// </summary>
        private static TextMeshProUGUI EntryPrefab() => StandIn.Prefab("Entry", go => go.AddComponent<TextMeshProUGUI>(), typeof(RectTransform)).GetComponent<TextMeshProUGUI>();

        private static void LevelScene()
        {
            MinigameTests.Ground();
            var points = Go("SpawnPoints");
            points.tag = "Respawn";
            points.AddComponent<SpawnPointManager>();
            // The spawn points are named Default and Entrance, the names that the move into the
            // level and the lose path refer to.
            Go("Default", points.transform).transform.position = DefaultSpawn;
            Go("Entrance", points.transform).transform.position = Entrance;
        }

        private static T Shaker<T>(string name) where T : ShakeCamera
        {
            var go = Go(name, null, typeof(RectTransform));
            Go("Shaked", go.transform, typeof(RectTransform));
            return go.AddComponent<T>();
        }

        private static Healthbar HealthBar(string name, UIShake shake)
        {
            var go = Go(name, null, typeof(RectTransform));
            var slider = go.AddComponent<Slider>();
            slider.maxValue = 100;
            slider.value = 100;
            slider.fillRect = (RectTransform)Go("Fill", go.transform, typeof(RectTransform), typeof(Image)).transform;
            Go("HealthbarText", go.transform, typeof(RectTransform)).AddComponent<Text>();
            var popup = Go("DamageDisplay", go.transform, typeof(RectTransform));
            Tmp("Back", popup.transform);
            Tmp("Front", popup.transform);
            // Both bars' damage popups share the panel's UIShake, the one the easy-mode test
            // expects to move.
            var display = StandIn.Set(popup.AddComponent<DamageDisplay>(), "shake", shake);
            return StandIn.Set(go.AddComponent<Healthbar>(), "dmgDisplay", display);
        }

        private static void Trigger<T>(string name, Transform parent, float size) where T : MonoBehaviour
        {
            var box = Go(name, parent).AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            box.size = new Vector2(size, size);
            box.gameObject.AddComponent<T>();
        }

        /// <summary>The "Dialog Battle" scene: battle box with its four pools and the player, health bars, dialog.</summary>
        private static void BattleScene(float battleDuration)
        {
            Go("InputStateManager").AddComponent<InputStateManager>();
            var dialog = BattleDialogCanvas();
            var speakers = dialog.GetComponentsInChildren<BattleActorSpeakerImage>();
            var camera = Shaker<ShakeCamera>("BattleCamera");
            var panelShake = Shaker<UIShake>("Panel");
            Healthbar playerHealth = HealthBar("PlayerHealth", panelShake), enemyHealth = HealthBar("EnemyHealth", panelShake);

            var box = Go("BattleBox");
            // Four pools sit on the box, matching the four PatternEnumerator takes.
            for (int i = 0; i < 4; i++) box.AddComponent<ObjectPool>();
            box.AddComponent<BattleBoxManager>();
            var player = Go("BattleBoxPlayer", box.transform, typeof(SpriteRenderer), typeof(ObjectPool));
            player.tag = "Player";
            player.AddComponent<CircleCollider2D>().radius = 0.3f;
            var shield = Go("Shield", player.transform);
            shield.tag = "Shield";
            // The shield sits 0.6 above the player and the shot spawn point 0.9, beyond it, so
            // turning the player turns both with it.
            shield.transform.localPosition = new Vector3(0, 0.6f, 0);
            shield.AddComponent<BoxCollider2D>().size = new Vector2(1, 0.2f);
            StandIn.Set(shield.AddComponent<Shield>(), "cameraShake", camera);
            Go("ProjectileSpawn", player.transform).transform.localPosition = new Vector3(0, 0.9f, 0);
            var boxPlayer = StandIn.Set(player.AddComponent<BattleBoxPlayer>(), "cameraShake", camera);
            boxPlayer.healthbar = playerHealth;
            boxPlayer.bloodEffect = Go("Blood", null, typeof(RectTransform)).AddComponent<Image>();
            // The shy projectile's activate box is 6 wide and its kill box 11, both centred on the
            // box.
            Trigger<ShyActivateBox>("ShyActivate", box.transform, 6);
            Trigger<ShyKillBox>("ShyKill", box.transform, 11);

            var manager = Go("BattleManager").AddComponent<BattleManager>();
            // Fills the manager's fields by reflection as the inspector would; the first speaker
            // is the left one and speaks for the player.
            foreach (var (field, value) in new (string, object)[] {
                ("battleDuration", battleDuration), ("battleBox", box.GetComponent<BattleBoxManager>()), ("playerHealth", playerHealth),
                ("enemyHealth", enemyHealth), ("playerSpeakerImage", speakers[0]), ("opponentSpeakerImage", speakers[1]),
                ("skipBattlesText", Tmp("Skip", null)), ("easyBattleText", Tmp("Easy", null)), ("dialogViewController", dialog) })
                StandIn.Set(manager, field, value);
        }

        /// <summary>
        /// Prefab named after the projectile type: build adds its colliders and children first,
        /// then T is added and given its type string, which the dodge test collects, and after can
        /// fill T's own fields.
        /// </summary>
        private static GameObject Projectile<T>(string type, Action<GameObject> build, Action<T> after = null) where T : EnemyProjectile
            => StandIn.Prefab(typeof(T).Name, go =>
            {
                build(go);
                var projectile = go.AddComponent<T>();
                projectile.projectileType = type;
                after?.Invoke(projectile);
            }, typeof(SpriteRenderer));

        private static ParticleSystem Particles(string name, GameObject parent) => Go(name, parent.transform).AddComponent<ParticleSystem>();

        private static void RegisterProjectiles()
        {
            // Shared by the deflectable, shootable and shy projectiles: a circle collider of
            // radius 0.2.
            Action<GameObject> collider = go => go.AddComponent<CircleCollider2D>().radius = 0.2f;
            StandIn.RegisterResource("DeflectableProjectile", Projectile<DeflectableProjectile>("deflectable", collider));
            StandIn.RegisterResource("ShootableProjectile", Projectile<ShootableProjectile>("shootable", collider));
            // The shy projectile gets a Rotating child besides its collider.
            StandIn.RegisterResource("ShyProjectile", Projectile<ShyProjectile>("shy", go => { collider(go); Go("Rotating", go.transform); }));
            StandIn.RegisterResource("CircleProjectile", Projectile<CircleProjectile>("circle", go =>
            {
                go.AddComponent<LineRenderer>();
                // The circle holds four shootable parts, each with its own destroy and hit
                // particles, and a ring carrying a CircleCollider.
                for (int i = 0; i < 4; i++)
                {
                    var part = Go("Shootable" + i, go.transform, typeof(CapsuleCollider2D), typeof(SpriteRenderer));
                    var shootable = part.AddComponent<CircleShootable>();
                    shootable.destroyParticleSystem = Particles("Destroy", part);
                    shootable.playerHitParticleSystem = Particles("Hit", part);
                }
                var ring = Go("Ring", go.transform);
                ring.AddComponent<BoxCollider2D>().size = new Vector2(0.4f, 0.4f);
                ring.AddComponent<CircleCollider>();
            }, circle =>
            {
                // The circle's own particle fields are non-public, so they are set after the
                // component exists.
                StandIn.Set(circle, "destroyParticleSystem", Particles("Destroy", circle.gameObject));
                StandIn.Set(circle, "playerHitParticleSystem", Particles("Hit", circle.gameObject));
            }));
            StandIn.RegisterResource("PlayerProjectile", StandIn.Prefab("PlayerProjectile", go =>
            {
                // The player's shot is tagged PlayerProjectile and has a collider of radius 0.1.
                go.tag = "PlayerProjectile";
                go.AddComponent<CircleCollider2D>().radius = 0.1f;
                go.AddComponent<PlayerProjectile>();
            }));
        }
    }
}
