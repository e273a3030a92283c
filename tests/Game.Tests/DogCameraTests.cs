/*
 * Tests the dog companion across scene changes and its commands, and the camera's follow,
 * room-centre mode and shake. DogWorld boots, makes a GameState with dog level 1 and registers
 * builders for the "Player" scene and for two levels, each with named spawn points under a
 * "Respawn"-tagged SpawnPointManager. Go asks SceneChangeManager to move the player and waits
 * until input is back in the Player state. The camera tests build a player and a camera rig with
 * CameraScene, move the target and step frames. Object helpers come from MinigameTests through the
 * static import.
 */
using System;
using System.Collections.Generic;
using BririRel;
using BririRel.Camera;
using BririRel.DialogBattle;
using BririRel.Environment;
using BririRel.MainCharacter;
using BririRel.SceneChange;
using BririRel.State;
using UnityEngine;
using Xunit;
using static Game.Tests.MinigameTests;

namespace Game.Tests
{
    /// <summary>The dog companion across scene changes and its commands; the camera's follow and shake.</summary>
    public class DogCameraTests : TestGame
    {
        /// <summary>
        /// Hall's spawn points are Stairs at x = 5 and Door at x = -5; Yard's are Gate at z = 8 and
        /// Default at -Gate.
        /// </summary>
        private static readonly Vector3 Stairs = new Vector3(5, 1, 0), Door = new Vector3(-5, 1, 0), Gate = new Vector3(0, 1, 8);

        /// <summary>Boots, and registers the "Player" scene (player, dog) and two levels: Hall (Stairs$L1, Door) and Yard (Gate, Default).</summary>
        private static void DogWorld(bool detachedDog = false)
        {
            BootTests.Boot();
            // The counter update function ignores the old value and sets it to 1.
            GameState.CreateNew().SetCounterValue("ia/dog/dogLevel", _ => 1);
            StandIn.SceneBuilders["Player"] = () =>
            {
                PlayerObjects(Vector3.zero);
                // The detached-dog flag is set on the dog object when the Player scene is built.
                StandIn.Set(DogObject(), "spawnDetachedDog", detachedDog);
            };
            // Registers a level builder that adds ground and one marker per spawn point under a
            // SpawnPointManager tagged "Respawn".
            void Level(string name, params (string name, Vector3 at)[] points)
            {
                StandIn.SceneBuilders[name] = () =>
                {
                    Ground();
                    var spawns = Make<SpawnPointManager>("SpawnPoints");
                    spawns.tag = "Respawn";
                    foreach (var (point, at) in points) Marker(point, at, spawns.transform);
                };
            }
            Level("Hall", ("Stairs$L1", Stairs), ("Door", Door));
            Level("Yard", ("Gate", Gate), ("Default", -Gate));
        }

        private static void Go(string scene, string spawnPoint)
        {
            SceneChangeManager.Instance.MovePlayerToOtherScene(scene, spawnPoint);
            // Manager is null until the Player scene exists, so it is checked before its State; a
            // limit of 300 bounds the wait.
            Assert.True(StandIn.RunUntil(() => Manager != null && Manager.State == InputState.Player, 300));
        }

        private static Dog Dog => SceneChangeManager.Instance.dog;

        [Fact]
        public void Dog_spawns_with_the_player_on_its_level_and_follows_him()
        {
            DogWorld();
            Go("Hall", "Stairs$L1");
            Assert.True(Dog.gameObject.activeSelf);
            Assert.Equal(Stairs, Dog.transform.position);

            Manager.Player.transform.position = Stairs + new Vector3(10, 0, 0);
            StandIn.Step(300);
            float distance = Vector3.Distance(Dog.transform.position, Manager.Player.transform.position);
            // After 300 steps the dog is expected to end between its move-away and stop-follow
            // distances from the player.
            Assert.InRange(distance, Dog.moveAwayDistance, Dog.stopFollowDistance);
        }

        [Fact]
        public void Dog_stays_where_it_was_left_when_the_spawn_point_is_on_another_level()
        {
            DogWorld(detachedDog: true);
            Go("Hall", "Stairs$L1");
            // With following off and a detached dog, the dog stays in Hall when the player leaves.
            Dog.follow = false;

            Go("Yard", "Gate");
            // In Yard the dog is hidden, and Hall is recorded as the scene where it was left.
            Assert.False(Dog.gameObject.activeSelf);
            Assert.Equal("Hall", GameState.Instance.DetachedDogScene);

            Go("Hall", "Door");
            Assert.True(Dog.gameObject.activeSelf);
            // Back in Hall through Door, the dog is at Stairs, where it was left, not at the
            // player's spawn point.
            Assert.Equal(Stairs, Dog.transform.position);

            Go("Yard", "Default");
            Assert.Equal(-Gate, Dog.transform.position);
            // Reaching Yard's Default puts the dog with the player and clears the recorded scene.
            Assert.Null(GameState.Instance.DetachedDogScene);
        }

        [Fact]
        public void DogRepositioner_sends_puts_switches_and_hides_the_dog()
        {
            DogWorld();
            Go("Hall", "Stairs$L1");
            var repositioner = Make<DogRepositioner>("Repositioner");
            var marker = Marker("Marker", new Vector3(0, 1, -6));

            repositioner.SendDogToPosition(marker.gameObject);
            Assert.False(Dog.follow);
            // Sending the dog turns off following and makes it walk until it stands exactly on the
            // marker.
            Assert.True(StandIn.RunUntil(() => Dog.transform.position == marker.position, 300));

            repositioner.PutDogAtPosition(Door);
            repositioner.ChangeToInteractableMode("dog/sleeping");
            Assert.Equal(Door, Dog.transform.position);
            Assert.Equal("dog/sleeping", Dog.GetComponent<BririRel.Interactable.Interactable>().ID);
            // In interactable mode the dog takes the given interactable ID and its box collider is
            // on.
            Assert.True(Dog.GetComponent<BoxCollider>().enabled);

            repositioner.ChangeBackFromInteractableMode();
            repositioner.SendDogBackToPlayer();
            Assert.True(Dog.follow);
            Assert.False(Dog.GetComponent<BoxCollider>().enabled);
            // Back to the player: following on, collider off, and the nav agent aims at the
            // player's spot, Stairs.
            Assert.Equal(Stairs, Dog.navMeshAgent.destination);

            repositioner.SetDogActive(false);
            Assert.False(Dog.gameObject.activeSelf);
        }

        [Fact]
        public void Hallway4_stairs_put_the_dog_in_the_bag_and_let_it_out_again()
        {
            DogWorld();
            Go("Hall", "Stairs$L1");
            // A trigger box at Door; the positioner on it holds a private bagSwitcher set to the
            // marker.
            var stairs = Make<DogRepositioner>("DogStairs", null, typeof(BoxCollider));
            stairs.GetComponent<BoxCollider>().isTrigger = true;
            stairs.transform.position = Door;
            var bag = Marker("BagSwitcher", new Vector3(-8, 1, 0));
            StandIn.Set(stairs.gameObject.AddComponent<Hallway4DogStairPositioner>(), "bagSwitcher", bag);

            Manager.Player.transform.position = Door;
            // The player entering the trigger sets the in-bag flag, hides the dog at the bag
            // marker, and input comes back afterwards.
            Assert.True(StandIn.RunUntil(() => GameState.Instance.GetFlagValue("ia/hw4_dog/in_bag"), 120));
            Assert.False(Dog.gameObject.activeSelf);
            Assert.Equal(bag.position, Dog.transform.position);
            Assert.True(StandIn.RunUntil(() => Manager.State == InputState.Player, 120));

            Manager.Player.transform.position = Stairs;
            // Moving the player away from the trigger clears the flag and shows the dog again.
            Assert.True(StandIn.RunUntil(() => !GameState.Instance.GetFlagValue("ia/hw4_dog/in_bag"), 120));
            Assert.True(Dog.gameObject.activeSelf);

            // In and out again before the first fade is done: both fades end and give the input back.
            Assert.True(StandIn.RunUntil(() => Manager.State == InputState.Player, 120));
            Manager.Player.transform.position = Door;
            StandIn.Step();
            Manager.Player.transform.position = Stairs;
            // Entering and leaving one step apart still ends, after 240 steps, in the Player state
            // with the dog out of the bag.
            StandIn.Step(240);
            Assert.Equal(InputState.Player, Manager.State);
            Assert.False(GameState.Instance.GetFlagValue("ia/hw4_dog/in_bag"));
        }

        #region Camera

        /// <summary>
        /// mode is a private enum, so the int is turned into that enum type with Enum.ToObject; 0
        /// is the default mode and 1 is the room-centre mode tested below.
        /// </summary>
        private static (CharacterController player, CameraController camera) CameraScene(int mode = 0, float roomWidth = 40)
        {
            CharacterController player = null;
            CameraController camera = null;
            StandIn.Build(() =>
            {
                player = Make<CharacterController>("Player");
                player.tag = "Player";
                camera = CameraObjects(Vector3.zero, roomWidth);
                StandIn.Set(camera, "mode", Enum.ToObject(StandIn.Get(camera, "mode").GetType(), mode));
            });
            StandIn.Step();
            return (player, camera);
        }

        [Fact]
        public void Camera_follows_the_player_up_to_the_room_border()
        {
            var (player, camera) = CameraScene();
            // Half the 40-wide room is 20; subtracting 5 × 1920/1080 ≈ 8.89 puts the furthest
            // camera x at about 11.11.
            float xMax = 20 - 5f * 1920 / 1080;

            player.transform.position = new Vector3(6, 0, 0);
            StandIn.Step(180);
            Assert.Equal(6, camera.transform.position.x, 2);
            // Expected height is 0 + 1 + 20 = 21 for a player at y = 0.
            Assert.Equal(0 + 1 + 20, camera.transform.position.y, 2);

            player.transform.position = new Vector3(18, 0, 0);
            StandIn.Step(180);
            Assert.Equal(xMax, camera.transform.position.x, 2);

            // Another target, as the dog game sets: the camera keeps its height above it.
            var dog = new GameObject("Dog").transform;
            dog.position = new Vector3(2, 3, 0);
            camera.SetNewGoal(dog);
            StandIn.Step(180);
            // For the target at y = 3, the expected height is 3 + 20 = 23.
            Assert.Equal(3 + 20, camera.transform.position.y, 2);
        }

        [Theory]
        [InlineData(40)]
        [InlineData(10)] // narrower than the view
        public void Camera_in_ShowRoomCenter_mode_looks_at_the_room_centre_and_stays(float roomWidth)
        {
            var (player, camera) = CameraScene(mode: 1, roomWidth);
            // The same point (0, 19.5, -20) is expected for a 40-wide room and for a 10-wide one.
            var expected = new Vector3(0, -0.5f + 20, -20);
            Assert.True(Vector3.Distance(expected, camera.transform.position) < 1e-3f);

            player.transform.position = new Vector3(15, 0, 0);
            StandIn.Step(60);
            Assert.True(Vector3.Distance(expected, camera.transform.position) < 1e-3f);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Trauma_shakes_both_ways_and_dies_away(bool ui)
        {
            ShakeCamera shake = null;
            StandIn.Build(() =>
            {
                // The UI case shakes a RectTransform panel with a Content child; the other case
                // uses the ShakeCamera found above the camera rig.
                shake = ui ? Make<UIShake>("Panel", null, typeof(RectTransform)) : CameraObjects(Vector3.zero).GetComponentInParent<ShakeCamera>();
                if (ui) Make<RectTransform>("Content", shake.transform, typeof(RectTransform));
            });
            var initiator = Make<CameraShakeInitiator>("Initiator");
            StandIn.Set(initiator, "traumaToAdd", 0.7f);
            StandIn.Step();
            float Offset() => ui ? shake.GetComponent<RectTransform>().anchoredPosition.x : shake.transform.position.x;

            var offsets = new List<float>();
            for (int i = 0; i < 120; i++)
            {
                // Trauma is raised again each frame for 120 frames, so the shake never dies away
                // during the sampling.
                if (ui) shake.Trauma = 1; else initiator.AddTraumaToCamera();
                StandIn.Step();
                offsets.Add(Offset());
            }
            Assert.Contains(offsets, x => x > 0);
            Assert.Contains(offsets, x => x < 0);
            // The offsets must take both signs and stay within ±0.1.
            Assert.All(offsets, x => Assert.InRange(x, -0.1f, 0.1f));

            // Switched off mid-shake, the rig is back at rest at once.
            ShakeCamera.ShakeEnabled = false;
            // ShakeEnabled is static, so the finally block switches it back on for the tests that
            // follow.
            try
            {
                StandIn.Step();
                Assert.Equal(0, Offset());
                // IEEERemainder brings 360° down to 0, so a rest angle stored as 0 or 360 both
                // pass.
                Assert.Equal(0, Math.IEEERemainder(shake.transform.GetChild(0).eulerAngles.z, 360), 3);
            }
            finally { ShakeCamera.ShakeEnabled = true; }

            StandIn.Step(20);
            // Twenty steps with no new trauma bring it back to exactly 0.
            Assert.Equal(0, shake.Trauma);
        }

        #endregion
    }
}
