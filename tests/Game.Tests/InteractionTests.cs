/*
 * Runs interactions from the shipped JSON through InteractionManager and checks the dialog canvas,
 * the game state and the input state after each Submit. xUnit makes a new instance for every test,
 * so the constructor boots the game, builds the canvas, starts a fresh GameState and acquires the
 * dialog view controller before each test. Most tests start interactions through Run by id and
 * action; some parse interactions from inline JSON and drive InteractionTraverser directly.
 * Dispose removes the event listeners a test created.
 */
using System.Linq;
using BririRel;
using BririRel.Achievements;
using BririRel.Audio;
using BririRel.DialogSystem;
using BririRel.Interactable;
using BririRel.Menu;
using BririRel.SceneChange;
using BririRel.Serialization.Schema;
using BririRel.SkillSystem;
using BririRel.State;
using Steamworks;
using Steamworks.Data;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>Interactions from the shipped JSON, run through InteractionManager on the dialog canvas.</summary>
    public class InteractionTests : TestGame
    {
        private readonly DialogCanvas ui;
        private readonly GameState state;

        public InteractionTests()
        {
            BootTests.Boot();
            ui = DialogCanvas.Build();
            state = GameState.CreateNew();
            // Without the dialog view controller, no interaction has a place to show its lines.
            Assert.True(InteractionManager.Instance.AcquireDialogViewController());
            StandIn.Step();
        }

        /// <summary>
        /// When fallback is true, undefined actions and ids go to the default entry and the default
        /// interactable. When it is false, Run returns false instead.
        /// </summary>
        private static bool Run(string id, ActionType action, bool fallback = true)
            => InteractionManager.Instance.HandleInteraction(id, action, fallback);

        [Fact]
        public void An_interaction_shows_its_lines_applies_defines_and_gives_input_back_to_the_player()
        {
            // Music is set first so the change the interaction's defines make to bgm_maintheme can
            // be seen.
            Singleton<AudioManager>.Instance.ChangeMusic("bgm_exploration");
            Assert.True(Run("player/begin", ActionType.Interact));
            Assert.Equal(InputState.Dialog, ui.Input.State);
            Assert.Equal("Ugh... where am I?", ui.Text.text);
            // The defines of the first entry apply as soon as its line shows.
            Assert.Equal("Pat", state.GetStringValue("ia/player/name"));

            Press("Submit", 2);
            Assert.Equal("Pull yourself together, Pat. Headlamp off, let's go.", ui.Text.text);
            Assert.True(state.GetFlagValue("ia/player/headlamp_off"));
            Assert.Equal("bgm_maintheme", Singleton<AudioManager>.Instance.currentSong);

            Press("Submit", 2);
            // After the last line, the interaction ends, input goes back to the player and the
            // text is hidden.
            Assert.False(InteractionManager.Instance.ActiveInteraction);
            Assert.Equal(InputState.Player, ui.Input.State);
            Assert.False(ui.Text.gameObject.activeInHierarchy);
        }

        [Fact]
        public void A_choice_lists_the_options_and_goes_on_with_the_one_marked()
        {
            Run("clerk", ActionType.Interact);
            // The speaker's name takes the clerk's colour.
            Assert.Equal("0075E4", ColorUtility.ToHtmlStringRGB(ui.Speaker.color));
            Press("Submit", 2);
            Assert.Equal("What do you want?", ui.Text.text);
            Assert.True(ui.Choices.activeSelf);
            // The continue symbol's animator switches to the choice symbol while options are
            // listed.
            Assert.Equal((int)ContinueSymbolType.Choice, ui.ContinueSymbol.GetComponent<Animator>().GetInteger("SymbolType"));
            Assert.Equal(new[] { "I need a form, please.", "Leave" }, ui.List.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Select(t => t.text));

            // A single downward frame moves from the first option to Leave.
            StandIn.SetAxis("Vertical", -1);
            StandIn.Step();
            StandIn.SetAxis("Vertical", 0);
            Press("Submit", 2);
            Assert.False(ui.Choices.activeSelf);
            Assert.Equal("Never mind. Goodbye.", ui.Text.text);

            Press("Submit", 2);
            Assert.Equal(InputState.Player, ui.Input.State);

            // Talked to again: the press that turns the page to the menu picks nothing.
            Run("clerk", ActionType.Interact);
            Press("Submit", 2);
            Assert.True(ui.Choices.activeSelf);
            // With two options, two downward moves wrap back to the first, so Submit picks the
            // form request and its define raises the asked counter to 1.
            for (int step = 0; step < 2; step++)
            {
                StandIn.SetAxis("Vertical", -1);
                StandIn.Step();
                StandIn.SetAxis("Vertical", 0);
                StandIn.Step(10);
            }
            Press("Submit", 2);
            Assert.Equal("I need a form, please.", ui.Text.text);
            Assert.Equal(1, state.GetCounterValue("ia/clerk/asked"));
        }

        [Fact]
        public void Requirements_pick_the_branch_and_jumps_go_within_and_across_interactions()
        {
            // The met flag and a count of 2 select the repeat branch, whose line includes the
            // counter's value.
            state.SetFlagValue("ia/clerk/met", true);
            state.SetCounterValue("ia/clerk/asked", _ => 2);
            Run("clerk", ActionType.Interact);
            Assert.Equal("You again? That makes 2 questions.", ui.Text.text);
            Press("Submit", 2);
            Assert.Equal("What do you want?", ui.Text.text);

            // The running interaction is aborted so Look can start. Its entry then jumps into the
            // Interact entries.
            InteractionManager.Instance.AbortInteraction();
            Run("clerk", ActionType.Look);
            Assert.Equal("A tired clerk behind a desk. Let's talk.", ui.Text.text);
            Press("Submit", 2);
            Assert.Equal("You again? That makes 2 questions.", ui.Text.text);
        }

        [Fact]
        public void Several_open_branches_need_a_choice_and_a_choice_with_one_open_branch_goes_straight_on()
        {
            // "yes" needs the brave flag and "no" needs nothing. "both" lists two next entries
            // with no choice between them.
            var interaction = Parse<Interaction>(@"{ ""root"": ""ask"", ""interactionEntries"": {
                ""ask"": { ""phrase"": ""ask"", ""choices"": [ ""yes"", ""no"" ] },
                ""yes"": { ""phrase"": ""yes"", ""require"": [ { ""#ia/t/brave"": true } ] },
                ""no"": { ""phrase"": ""no"" },
                ""both"": { ""nextEntries"": [ ""yes"", ""no"" ] } } }");
            var single = new InteractionTraverser(interaction, "t");
            // Without the flag only "no" is open, so the traverser goes straight on to it with no
            // choice.
            Assert.True(single.TraverseInteraction());
            Assert.False(single.OnChoice);
            Assert.Equal("no", single.NextEntries.Single().key);

            state.SetFlagValue("ia/t/brave", true);
            var choice = new InteractionTraverser(interaction, "t");
            choice.TraverseInteraction();
            Assert.True(choice.OnChoice);
            // Once both branches are open, jumping to "both" leaves two open entries and no
            // choice, and the traversal throws.
            choice.JumpToEntryOnNextCall("both");
            Assert.Throws<System.InvalidOperationException>(() => choice.TraverseInteraction());
        }

        [Fact]
        public void The_default_entry_and_the_default_interactable_catch_what_is_not_defined()
        {
            // The item in use is kept in a tmp string, which is cleared once the interaction ends.
            state.SetStringValue("tmp/using_item", "coins");
            Run("clerk", ActionType.Item);
            Assert.Equal("Coins for the form machine? Thank you.", ui.Text.text);
            Assert.True(state.GetFlagValue("itm/coins/used"));
            Press("Submit", 2);
            Assert.Null(state.GetStringValue("tmp/using_item"));

            // With no item set now, the default item entry answers.
            Run("clerk", ActionType.Item);
            Assert.Equal("What am I supposed to do with that?", ui.Text.text);
            // poster has no Look defined, and clerk has no Take, so the default interactable
            // answers both.
            Run("poster", ActionType.Look);
            Assert.Equal("Nothing special.", ui.Text.text);
            Run("clerk", ActionType.Take);
            Assert.Equal("I can't take that.", ui.Text.text);

            InteractionManager.Instance.AbortInteraction();
            // With fallback off, nothing is defined for these, so Run returns false and no
            // interaction starts.
            Assert.False(Run("poster", ActionType.Look, false));
            Assert.False(Run("clerk", ActionType.Take, false));
            Assert.False(InteractionManager.Instance.ActiveInteraction);
        }

        [Fact]
        public void A_numbered_id_keeps_its_own_variables_and_a_fade_entry_fades_and_plays_its_sound()
        {
            var audio = Singleton<AudioManager>.Instance;
            // Adds the unlock sound, since the fade entry plays it.
            audio.sounds = audio.sounds.Append(new Sound { name = "door_unlock", clip = AudioClip.Create("door_unlock", 44100, 1, 44100, false), volume = 1, pitch = 1 }).ToArray();
            // The scene-change black image is read to follow the fade.
            var black = (CanvasGroup)StandIn.Get(Singleton<SceneChangeManager>.Instance, "blackImage");
            var effects = (AudioSource)StandIn.Get(audio, "effectAudioSource");

            Run("door$007", ActionType.Interact);
            Assert.Equal("Locked. You turn the old key.", ui.Text.text);
            // A numbered id writes its own variables under ia/door$007, not under ia/door.
            Assert.True(state.GetFlagValue("ia/door$007/open"));
            Assert.False(state.GetFlagValue("ia/door/open"));

            Press("Submit", 2);
            // The fade goes fully black, the next line and its sound come while it is dark, and
            // then it fades back in, each stage within its frame limit.
            Assert.True(StandIn.RunUntil(() => black.alpha >= 1f, 120));
            Assert.True(StandIn.RunUntil(() => ui.Text.text == "Click. The door is open now." && effects.isPlaying, 5));
            Assert.True(StandIn.RunUntil(() => black.alpha <= 0f, 120));
            Press("Submit", 2);

            Run("door$007", ActionType.Interact);
            Assert.Equal("The door is already open.", ui.Text.text);
            // door$003 has its own flag, so it is still locked.
            Run("door$003", ActionType.Interact);
            Assert.Equal("Locked. You turn the old key.", ui.Text.text);
        }

        [Fact]
        public void Numbered_keys_take_the_number_after_the_id_only_and_this_keys_belong_to_the_interactable()
        {
            var door = Parse<InteractableBehavior>(@"{ ""interactableId"": ""door"", ""interactions"": { ""Interact"": { ""root"": ""a"",
                ""interactionEntries"": { ""a"": { ""define"": { ""#$this/bolted"": true, ""#door_open"": true } } } } } }");
            // Id "door" with number 7 becomes door$007. Both "$this/bolted" and the plain
            // "door_open" land under ia/door$007/, and the "door" inside "door_open" is not
            // numbered.
            new InteractionTraverser(door.interactions[ActionType.Interact], "door", 7).TraverseInteraction();
            Assert.True(state.GetFlagValue("ia/door$007/bolted"));
            Assert.True(state.GetFlagValue("ia/door$007/door_open"));
        }

        [Fact]
        public void Entry_events_reach_the_listener_the_achievements_and_the_demo_end()
        {
            // Marks the Steam client as running with first_question known, so AchievementHandler
            // can set it.
            SteamClient.StandInClientRunning(new Achievement("first_question"));
            int challenged = 0;
            StandIn.Build(() =>
            {
                // Kept in a field so Dispose can destroy it.
                listeners = new GameObject("Listeners");
                listeners.AddComponent<SteamHandler>();
                listeners.AddComponent<AchievementHandler>();
                listeners.AddComponent<DemoEndEventListener>();
                var listener = listeners.AddComponent<InteractableEventListener>();
                var onEvent = new InteractableEvent();
                onEvent.AddListener(() => challenged++);
                // The listener reacts only to the event named clerk_challenged.
                StandIn.Set(listener, "eventCaseIdentifier", "clerk_challenged");
                StandIn.Set(listener, "onInteractableEvent", onEvent);
            });
            StandIn.Step();

            Run("clerk", ActionType.Interact);
            Press("Submit", 2);
            Press("Submit", 2);
            Assert.Equal("I need a form, please.", ui.Text.text);
            // The achievement is set on the form-request line, but the challenge event only fires
            // on the next Submit.
            Assert.True(new Achievement("first_question").State);
            Assert.Equal(0, challenged);
            Press("Submit", 2);
            Assert.Equal(1, challenged);

            InteractionManager.Instance.AbortInteraction();
            // exit_door saves the game and ends the demo, which loads StorePromo within 300
            // frames.
            Run("exit_door", ActionType.Interact);
            Assert.True(GameState.CheckSaveGame());
            Assert.True(StandIn.RunUntil(() => SceneManager.GetActiveScene().name == "StorePromo", 300));
        }

        private GameObject listeners;

        public override void Dispose()
        {
            // The listeners hold on to the static event until they are destroyed.
            if (listeners) Object.DestroyImmediate(listeners);
            // Runs after the listeners are destroyed.
            base.Dispose();
        }
    }
}
