/*
 * Builds the dialog canvas of the "Player" scene from plain GameObjects and tests dialog paging,
 * text placeholders and dialog paused for an animation. DialogCanvas.Objects creates the hierarchy
 * and writes the private references through StandIn.Set. DialogCanvas.Build first registers the
 * portrait prefabs as resources and then builds the canvas inside StandIn.Build. The DialogTests
 * constructor boots, makes a fresh GameState, builds the canvas, steps once and puts input into
 * the Dialog state. Each test then calls the controller and presses buttons.
 */
using System.Collections.Generic;
using BririRel.DialogSystem;
using BririRel.HUD;
using BririRel.Interactable;
using BririRel.SkillSystem;
using BririRel.State;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The dialog canvas of the "Player" scene, built as the scene holds it: DialogViewController
    /// with its speaker portraits, SpeakerPanel, DialogPanel, DialogChoiceSystem with its
    /// SelectionMarker, and the "InputStateManager" object.
    /// </summary>
    internal class DialogCanvas
    {
        public DialogViewController Controller;
        public InputStateManager Input;
        public TextMeshProUGUI Speaker, Text;
        public Image ContinueSymbol;
        public DialogActorSpeakerImage Left, Right;
        public GameObject Choices;
        public VerticalLayoutGroup List;
        public SelectionMarker Marker;

        public static DialogCanvas Build()
        {
            // UIResourceManager loads the portraits from Resources on its first use, as at a game start.
            foreach (string actor in new[] { "player", "clerk" })
                StandIn.RegisterResource($"DBActorSpeakers/{actor}_DBSpeaker", StandIn.Prefab($"{actor}_DBSpeaker", null, typeof(Animator)));
            // Boot has already created the manager, so clearing its cached instance makes the next
            // use load again and see the prefabs registered above.
            StandIn.Set(UIResourceManager.Instance, "_instance", null);

            DialogCanvas c = null;
            // c is read right after, so Build must run the lambda before it returns.
            StandIn.Build(() => c = Objects());
            return c;
        }

        /// <summary>The canvas's objects, for a scene builder; `input` is the scene's input manager, else a plain one is made.</summary>
        internal static DialogCanvas Objects(InputStateManager input = null)
        {
            var c = new DialogCanvas();
            // Root canvas sized 1920 × 1080 with no parent; the panels and portraits hang under
            // it.
            var canvas = UI("DialogCanvas", null, 1920, 1080).AddComponent<Canvas>();
            c.Controller = canvas.gameObject.AddComponent<DialogViewController>();
            StandIn.Set(c.Controller, "dialogCanvas", canvas);
            // Each panel gets a Background and a Border image child, as the scene's panels have.
            GameObject Panel(string name, float width)
            {
                var panel = UI(name, canvas.transform, width, 200);
                UI("Background", panel.transform).AddComponent<Image>();
                UI("Border", panel.transform).AddComponent<Image>();
                return panel;
            }

            var speaker = Panel("SpeakerPanel", 350);
            speaker.AddComponent<SpeakerPanel>();
            c.Speaker = UI("Text", speaker.transform, 350).AddComponent<TextMeshProUGUI>();

            var dialog = Panel("DialogPanel", 900);
            dialog.AddComponent<DialogPanel>();
            dialog.AddComponent<DialogInput>();
            c.ContinueSymbol = UI("ContinueSymbol", dialog.transform).AddComponent<Image>();
            c.ContinueSymbol.gameObject.AddComponent<Animator>();
            c.Text = UI("Text", dialog.transform, 900).AddComponent<TextMeshProUGUI>();

            c.Choices = Panel("Choices", 500);
            var choices = c.Choices.AddComponent<DialogChoiceSystem>();
            choices.padding = new RectOffset(10, 10, 10, 10);
            // Template from which the choice system makes its entries.
            choices.entryPrefab = StandIn.Prefab("Entry", null, typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
            c.List = UI("List", c.Choices.transform, 400, 140).AddComponent<VerticalLayoutGroup>();
            c.Marker = UI("Marker", c.Choices.transform, 30, 30).AddComponent<SelectionMarker>();

            DialogActorSpeakerImage Portrait(string name)
            {
                var portrait = UI(name, canvas.transform);
                var image = portrait.AddComponent<DialogActorSpeakerImage>();
                StandIn.Set(image, "content", UI("Content", portrait.transform));
                StandIn.Set(image, "hideAnimator", portrait.AddComponent<Animator>());
                return image;
            }
            c.Left = Portrait("Left");
            c.Right = Portrait("Right");

            // Left comes first and Right second; the tests show "player" placed left and "clerk"
            // placed right.
            StandIn.Set(c.Controller, "actorSpeakerImages", new List<ActorSpeakerImage> { c.Left, c.Right });

            // A scene builder can pass its own input manager; either way it is pointed at this
            // controller so dialog input reaches it.
            c.Input = input ?? new GameObject("InputStateManager").AddComponent<InputStateManager>();
            c.Input.dialogViewController = c.Controller;
            return c;
        }

        /// <summary>
        /// Every UI object gets a RectTransform; a null parent leaves it at the scene root, and the
        /// size defaults to 100 × 100.
        /// </summary>
        private static GameObject UI(string name, Transform parent, float width = 100, float height = 100)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent);
            ((RectTransform)go.transform).sizeDelta = new Vector2(width, height);
            return go;
        }
    }

    /// <summary>Dialog lines, localization and dialog paused for an animation, on the dialog canvas.</summary>
    public class DialogTests : TestGame
    {
        private const string Notice = "notice_board/Look/look";
        private readonly DialogCanvas ui;

        public DialogTests()
        {
            BootTests.Boot();
            GameState.CreateNew();
            ui = DialogCanvas.Build();
            StandIn.Step();
            // Only in the Dialog state do Submit presses reach the dialog.
            ui.Input.State = InputState.Dialog;
        }

        /// <summary>
        /// "Submit" by default; one test passes "DialogSubmitAlt" to show that the other button
        /// also advances.
        /// </summary>
        private static void Submit(string button = "Submit") => Press(button);

        /// <summary>
        /// The continue symbol's animator integer, compared with ContinueSymbolType values cast to
        /// int.
        /// </summary>
        private int Symbol => ui.ContinueSymbol.GetComponent<Animator>().GetInteger("SymbolType");

        [Fact]
        public void A_dialog_line_shows_the_speaker_on_its_side_and_pages_three_lines_a_press()
        {
            int finished = 0;
            StandIn.Set(ui.Left, "hideAnimator", null); // a portrait may have no hide animation
            ui.Controller.DisplayDialog(Notice, "player", true, callback: () => finished++);

            Assert.Equal("Ghost", ui.Speaker.text);
            Assert.Equal("player", ui.Left.ActorId);
            Assert.Null(ui.Right.ActorId);
            // The first page holds three text lines, and one press shows the rest.
            Assert.Equal(3, ui.Text.textInfo.lineCount);
            Assert.StartsWith("The notice board is covered in forms:", ui.Text.text);
            Assert.EndsWith("and one <color=#FFCC00>yellow form for the clerk only, stamped twice", ui.Text.text);
            Assert.Equal((int)ContinueSymbolType.Continue, Symbol);
            Assert.Equal("1", ui.ContinueSymbol.sprite.name);

            Submit();
            // A colour tag left open at the page break goes on over the next page.
            Assert.Equal("<color=#FFCC00>and signed in green ink</color>. Nobody has read it yet.", ui.Text.text);
            // On the last page the symbol switches from Continue to End, and the callback has not
            // run yet.
            Assert.Equal((int)ContinueSymbolType.End, Symbol);
            Assert.Equal(0, finished);
            Submit("DialogSubmitAlt");
            // The press on the last page closes the dialog and runs the callback once; the later
            // press does not run it again.
            Assert.Equal(1, finished);
            Submit();
            Assert.Equal(1, finished);

            // The speaker panel drops colour tags and keeps the words around them.
            ui.Controller.DisplayDialog(Notice, "The <color=#FF0000>red</color> clerk");
            // The words are also capitalised: "The red clerk" becomes "The Red Clerk".
            Assert.Equal("The Red Clerk", ui.Speaker.text);
        }

        [Fact]
        public void Texts_fill_counters_flags_values_and_other_texts_and_map_colour_names()
        {
            // The manager must hold the controller before HandleInteraction can show text on it.
            Assert.True(InteractionManager.Instance.AcquireDialogViewController());
            InteractionManager.Instance.HandleInteraction("notice_board", ActionType.Interact);
            // Counter 1, flag True, an unset string value "null", and the colour name replaced by
            // its hex tag.
            Assert.Equal("Visitors: 1. Checked: True. Signed: null. Pinned: <color=#FFCC00>coins</color>.", ui.Text.text);

            var lm = LocalizationManager.Instance;
            GameState.Instance.SetStringValue("ia/player/name", "Pat");
            // The same placeholder now reads the string value just set.
            Assert.Contains("Signed: Pat.", lm.GetText("notice_board/Interact/read"));
            // A missing key comes back as the key itself, while TryGetText reports false and sets
            // its output to null.
            Assert.Equal("no/such/text", lm.GetText("no/such/text"));
            Assert.False(lm.TryGetText("no/such/text", out string none, false));
            Assert.Null(none);
            // A placeholder with no closing brace is rejected with a FormatException.
            Assert.Throws<System.FormatException>(() => lm.GetKeywords("Signed: {@ia/player/name"));
        }

        [Fact]
        public void A_dialog_paused_for_an_animation_ignores_submit_until_it_is_resumed()
        {
            var animation = new GameObject("Door").AddComponent<DialogBlockingAnimation>();
            ui.Controller.DisplayDialog(Notice, "clerk");
            Assert.Equal("clerk", ui.Right.ActorId);
            string first = ui.Text.text;

            animation.ChangeToAnimationState();
            Assert.Equal(InputState.Animation, ui.Input.State);
            // While paused, no continue symbol is shown and Submit leaves the text unchanged.
            Assert.Equal((int)ContinueSymbolType.None, Symbol);
            Submit();
            Assert.Equal(first, ui.Text.text);

            animation.ChangeBackToDialogState();
            Assert.Equal(InputState.Dialog, ui.Input.State);
            // Resuming brings back the Dialog state and the Continue symbol, and the next press
            // pages on.
            Assert.Equal((int)ContinueSymbolType.Continue, Symbol);
            Submit();
            Assert.NotEqual(first, ui.Text.text);
        }
    }
}
