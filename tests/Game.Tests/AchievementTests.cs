/*
 * Checks that achievements unlock through a running Steam client and that, without a client, the
 * Steam handler logs, removes itself and leaves achievement events harmless. Scene builds the
 * Steam and achievement handlers together as a scene would hold them, then runs one frame before
 * the test drives events. The first test sets up the client before building the scene. The second
 * collects the log only while the scene is built.
 */
using System.Collections.Generic;
using BririRel.Achievements;
using BririRel.Interactable;
using BririRel.Menu;
using Steamworks;
using Steamworks.Data;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class AchievementTests : TestGame
    {
        /// <summary>The scene's Steam handler and achievement handler, on objects of their own.</summary>
        private static SteamHandler Scene()
        {
            SteamHandler steam = null;
            StandIn.Build(() =>
            {
                steam = new GameObject("Steam").AddComponent<SteamHandler>();
                new GameObject("Achievements").AddComponent<AchievementHandler>();
            });
            StandIn.Step();
            return steam;
        }

        /// <summary>
        /// Reads the unlock state through a new Achievement for the id, not through a handle kept
        /// by the test.
        /// </summary>
        private static bool Unlocked(string id) => new Achievement(id).State;

        [Fact]
        public void Achievement_event_unlocks_it_through_the_running_client_and_exit_shuts_it_down()
        {
            // Both achievements start locked, and the client runs before the scene is built.
            SteamClient.StandInClientRunning(new Achievement("first_question"), new Achievement("door_opened"));
            Scene();

            // Neither a bare id nor an Achievement/ id the client doesn't hold unlocks anything;
            // only the prefixed known id does.
            InteractableEventManager.Invoke("first_question");
            InteractableEventManager.Invoke("Achievement/unknown");
            Assert.False(Unlocked("first_question"));
            InteractableEventManager.Invoke("Achievement/first_question");
            Assert.True(Unlocked("first_question"));
            Assert.False(Unlocked("door_opened"));

            // MainMenu is made as a prefab, so it runs no lifecycle and only its ExitGame is
            // exercised.
            StandIn.Prefab("MainMenu", null, typeof(MainMenu)).GetComponent<MainMenu>().ExitGame();
            Assert.True(StandIn.QuitRequested);
            Assert.False(SteamClient.IsValid);
        }

        [Fact]
        public void Without_a_client_the_handler_logs_destroys_itself_and_events_are_ignored()
        {
            var log = new List<string>();
            Application.LogCallback collect = (message, stack, type) => log.Add(message);
            Application.logMessageReceived += collect;
            var steam = Scene();
            Application.logMessageReceived -= collect;

            Assert.Contains("Steam not available", log);
            // Compared with ==, as in Unity, so that a destroyed component counts as null though
            // the test still holds the reference.
            Assert.True(steam == null);
            Assert.True(SteamHandler.Instance == null);
            Assert.Null(Record.Exception(() => InteractableEventManager.Invoke("Achievement/first_question")));
        }
    }
}
