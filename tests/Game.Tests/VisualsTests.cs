using System;
using System.Collections.Generic;
using System.IO;
using BririRel.Shader;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    public class VisualsTests : TestGame
    {
        /// <summary>Builds one object as a scene holds it and runs its first frame.</summary>
        private static GameObject Scene(Action<GameObject> build)
        {
            // go starts as null and is assigned inside the lambda, so the object that the build
            // action received is what gets returned after Build has run the delegate.
            GameObject go = null;
            StandIn.Build(() => build(go = new GameObject("Object", typeof(RectTransform))));
            // This one Step lets the added components run their first frame before the caller
            // inspects them.
            StandIn.Step();
            return go;
        }

        /// <summary>
        /// Only the material's name differs between calls; tests pass the component's own
        /// MATERIAL_NAME or another name to see whether it writes into a material that isn't its
        /// own.
        /// </summary>
        private static T Sprite<T>(string material) where T : Component => Scene(go =>
        {
            var renderer = go.AddComponent<SpriteRenderer>();
            renderer.sharedMaterial = new Material(UnityEngine.Shader.Find("Sprites/Custom")) { name = material };
            // A real 8x8 sprite is assigned so that a later test can clear it and check the case
            // with no sprite.
            renderer.sprite = UnityEngine.Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), Vector2.zero);
            // T is added last, so the renderer it uses already carries the material and the
            // sprite.
            go.AddComponent<T>();
        }).GetComponent<T>();

        /// <summary>
        /// The block is fetched again on every call, so each assertion sees the state left by the
        /// latest property change and not an earlier copy.
        /// </summary>
        private static MaterialPropertyBlock Block(Component c)
        {
            var block = new MaterialPropertyBlock();
            c.GetComponent<Renderer>().GetPropertyBlock(block);
            return block;
        }

        [Fact]
        public void Log_viewer_draws_a_logged_line()
        {
            var output = new StringWriter();
            TextWriter console = Console.Out;
            // The viewer's output is captured from Console.Out, and the finally block puts the
            // previous writer back even if a step throws.
            Console.SetOut(output);
            try
            {
                Scene(go => { go.AddComponent<Reporter>(); go.AddComponent<ReporterGUI>(); });
                Debug.LogWarning("door is locked");
                // The warning is logged after the viewer's first frame, so one more frame is
                // needed for the viewer to draw it.
                StandIn.Step();
            }
            finally { Console.SetOut(console); }
            Assert.Contains("[Warning] door is locked", output.ToString());
        }

        [Fact]
        public void Outline_shows_and_hides_with_preset_and_own_colours()
        {
            var outline = Sprite<SpriteOutline>(SpriteOutline.MATERIAL_NAME);

            outline.ShowOutline = true;
            Assert.Equal(1, Block(outline).GetInt("_ShowOutline"));
            // No preset has been set at this point, so the colour written is the one Interactable
            // resolves to.
            Assert.Equal(OutlineColorPreset.Interactable.Resolve(), Block(outline).GetColor("_OutlineColor"));
            outline.ColorPreset = OutlineColorPreset.Actor;
            Assert.Equal(OutlineColorPreset.Actor.Resolve(), Block(outline).GetColor("_OutlineColor"));
            // The preset is cleared to None before the own colour is set, so the test never relies
            // on which one wins while a preset is active.
            outline.ColorPreset = OutlineColorPreset.None;
            outline.OutlineColor = Color.green;
            Assert.Equal(Color.green, Block(outline).GetColor("_OutlineColor"));
            outline.ShowOutline = false;
            Assert.Equal(0, Block(outline).GetInt("_ShowOutline"));

            // A renderer with no sprite yet still takes the outline.
            outline.GetComponent<SpriteRenderer>().sprite = null;
            outline.ShowOutline = true;
            Assert.Equal(1, Block(outline).GetInt("_ShowOutline"));
        }

        [Fact]
        public void Outline_is_hidden_while_disabled_and_never_written_into_another_material()
        {
            var outline = Sprite<SpriteOutline>(SpriteOutline.MATERIAL_NAME);
            outline.ShowOutline = true;
            outline.enabled = false;
            // ShowOutline stays true while the component is disabled, yet the block holds 0;
            // enabling the component again brings back 1.
            Assert.Equal(0, Block(outline).GetInt("_ShowOutline"));
            outline.enabled = true;
            Assert.Equal(1, Block(outline).GetInt("_ShowOutline"));

            var other = Sprite<SpriteOutline>("Sprite Diffuser");
            other.ShowOutline = true;
            // The material has a name the outline does not own, so nothing at all is written and
            // the block stays empty.
            Assert.True(Block(other).isEmpty);
        }

        [Fact]
        public void Diffusers_fill_their_property_blocks_for_their_own_material_only()
        {
            var diffuser = Sprite<SpriteDiffuser>(SpriteDiffuser.MATERIAL_NAME);
            diffuser.Specular = 0.3f;
            Assert.Equal(0.3f, Block(diffuser).GetFloat("_Specular"));
            // No emission texture has been given, so the block holds Texture2D.blackTexture.
            Assert.Same(Texture2D.blackTexture, Block(diffuser).GetTexture("_Emission"));

            var cutoff = Sprite<SpriteDiffuserCutoff>(SpriteDiffuserCutoff.MATERIAL_NAME);
            cutoff.AlphaClipThreshold = 0.2f;
            cutoff.EmissionBrightness = 3f;
            Assert.Equal(0.2f, Block(cutoff).GetFloat("_AlphaClipThreshold"));
            Assert.Equal(3f, Block(cutoff).GetFloat("_EmissionBrightness"));

            // A cutoff diffuser placed on the plain diffuser's material writes nothing, even for
            // the Specular property that both share.
            var misplaced = Sprite<SpriteDiffuserCutoff>(SpriteDiffuser.MATERIAL_NAME);
            misplaced.Specular = 0.3f;
            Assert.True(Block(misplaced).isEmpty);
        }

        [Fact]
        public void Text_gradient_colours_the_vertices_by_its_angle_every_frame()
        {
            var go = Scene(go =>
            {
                var text = go.AddComponent<Text>();
                text.text = "ab";
                var gradient = go.AddComponent<UITextGradient>();
                gradient.m_color1 = Color.red;
                gradient.m_color2 = Color.blue;
                // SetDirty pointed at the text is what lets a later change of angle show up in the
                // mesh after one Step.
                go.AddComponent<SetDirty>().m_graphic = text;
            });
            // Reads the colour of vertex i from the text's non-public mesh through StandIn.Get.
            Color Vertex(int i)
            {
                var v = new UIVertex();
                ((VertexHelper)StandIn.Get(go.GetComponent<Text>(), "mesh")).PopulateUIVertex(ref v, i);
                return v.color;
            }

            // Angle 0: bottom corners take color2, top corners color1, in each glyph's quad.
            Assert.Equal(new[] { Color.blue, Color.red, Color.red, Color.blue, Color.blue, Color.red }, new[] { Vertex(0), Vertex(1), Vertex(2), Vertex(3), Vertex(4), Vertex(5) });
            go.GetComponent<UITextGradient>().m_angle = 90;
            // The new angle is only applied when the text is rebuilt on this frame.
            StandIn.Step();
            // Angle 90: the left corners take color1, the right corners color2.
            Assert.Equal(new[] { Color.red, Color.red, Color.blue, Color.blue }, new[] { Vertex(0), Vertex(1), Vertex(2), Vertex(3) });
        }

        [Fact]
        public void Dialog_highlight_fades_its_background_and_runs_its_particles()
        {
            var highlight = Scene(go =>
            {
                go.AddComponent<DialogHighlight>();
                var background = new GameObject("Background", typeof(RectTransform), typeof(CanvasGroup), typeof(Image));
                background.transform.SetParent(go.transform);
                new GameObject("Particles", typeof(ParticleSystem)).transform.SetParent(go.transform);
            }).GetComponent<DialogHighlight>();
            var background = highlight.GetComponentInChildren<CanvasGroup>();
            var particles = highlight.GetComponentInChildren<ParticleSystem>();
            // After the first frame the background image is black at 0.4 alpha.
            Assert.Equal(new Color(0f, 0f, 0f, 0.4f), highlight.GetComponentInChildren<Image>().color);

            highlight.Show();
            Assert.True(particles.isPlaying);
            StandIn.Step(10);
            // The hide comes ten frames after the show, while the fade-in may still be running.
            highlight.Hide();
            Assert.False(particles.isPlaying);
            // The fade-in is stopped, so the fade-out alone takes the alpha down.
            Assert.True(StandIn.RunUntil(() => background.alpha < 0.01f, 15));
            highlight.Show();
            // A second Show after a hide must bring the alpha back above 0.99 within the given
            // number of frames.
            Assert.True(StandIn.RunUntil(() => background.alpha > 0.99f, 35));
        }

        [Fact]
        public void Scene_helpers_light_turn_fit_the_camera_and_outlive_scene_loads()
        {
            var ambient = new Color(0.5f, 0.2f, 0.1f, 1f);
            Scene(go => StandIn.Set(go.AddComponent<LightSwitch>(), "color", ambient));
            Assert.Equal(ambient, RenderSettings.ambientLight);
            // With activateOnStart set to false, the first frame leaves the ambient light set by
            // the previous switch; only Activate applies red.
            var idle = Scene(go => StandIn.Set(StandIn.Set(go.AddComponent<LightSwitch>(), "color", Color.red), "activateOnStart", false));
            Assert.Equal(ambient, RenderSettings.ambientLight);
            idle.GetComponent<LightSwitch>().Activate();
            Assert.Equal(Color.red, RenderSettings.ambientLight);

            var turning = Scene(go => { go.transform.eulerAngles = new Vector3(0, 10, 0); go.AddComponent<Rotate>(); });
            StandIn.Step(59);
            // Sixty frames in all (one in Scene and 59 here) turn the object from 10 to 110
            // degrees, checked to one decimal place.
            Assert.Equal(110f, turning.transform.eulerAngles.y, 1);

            var camera = Scene(go =>
            {
                var reference = new GameObject("Canvas", typeof(RectTransform)).GetComponent<RectTransform>();
                reference.sizeDelta = new Vector2(1920, 1080);
                go.AddComponent<Camera>().aspect = 1.6f;
                StandIn.Set(go.AddComponent<MacFixAspecRatio>(), "reference", reference);
            });
            // The expected 600 equals half of 1920 / 1.6, which is half the height that keeps the
            // reference width visible at this aspect.
            Assert.Equal(600f, camera.GetComponent<Camera>().orthographicSize, 3);

            var kept = Scene(go => go.AddComponent<SceneIndependentObject>());
            SceneManager.LoadScene("Next");
            StandIn.Step();
            // Unity's overloaded != treats a destroyed object as null, so this checks that the
            // object survived the scene load.
            Assert.True(kept != null);
        }

        [Fact]
        public void Particle_controls_and_save_notification_act_on_their_targets()
        {
            var systems = new List<ParticleSystem>();
            var controls = Scene(go =>
            {
                for (int i = 0; i < 2; i++) systems.Add(new GameObject("Charm" + i).AddComponent<ParticleSystem>());
                StandIn.Set(go.AddComponent<ParticleSystemControls>(), "particleSystems", systems);
            }).GetComponent<ParticleSystemControls>();
            // The controls take an index into the assigned list, so only the second system plays.
            controls.StartParticleSystem(1);
            Assert.Equal(new[] { false, true }, new[] { systems[0].isPlaying, systems[1].isPlaying });
            controls.StopCharmParticleSystem(1);
            Assert.False(systems[1].isPlaying);

            // The Animator sits on the same object, and Show sets its Saving bool.
            var notification = Scene(go => { go.AddComponent<Animator>(); go.AddComponent<SaveNotification>(); });
            notification.GetComponent<SaveNotification>().Show();
            Assert.True(notification.GetComponent<Animator>().GetBool("Saving"));
        }

        [Fact]
        public void Material_factory_caches_per_shader_and_disposes_its_materials()
        {
            var factory = new MaterialFactory();
            Material blur = factory.Get("Hidden/Post FX/Blur");
            Assert.Equal("PostFX - Blur", blur.name);
            Assert.Same(blur, factory.Get("Hidden/Post FX/Blur"));
            // The name is the shader name's last path segment after "PostFX - "; a name with no
            // slash is used whole.
            Assert.Equal("PostFX - Plain", factory.Get("Plain").name);
            // An empty shader name is rejected with ArgumentException.
            Assert.Throws<ArgumentException>(() => factory.Get(""));

            factory.Dispose();
            // The destroy takes effect at the next frame, so a Step is needed before the material
            // compares equal to null.
            StandIn.Step();
            Assert.True(blur == null);
            // After Dispose the cache no longer returns the old material, so a new one is built.
            Assert.NotSame(blur, factory.Get("Hidden/Post FX/Blur"));
        }
    }
}
