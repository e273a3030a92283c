/*
 * Runs the base swap, then configures the SceneChangeTrigger found on this object or its active
 * children. It copies in the door's target scene, spawn name and direction, and renames the
 * trigger's GameObject. Each spawned door prefab therefore leads where this switcher's fields say.
 */
using BririRel.Environment;
using BririRel.State;
using UnityEngine;

namespace BririRel.SwitcherSystem
{
    public class DoorSwitcher : Switcher
    {
        public string nameOfSceneSwitcher;
        public string destinationSceneName;
        public string destinationSceneSpawnName;
        public Direction direction;
        protected override void SwitchObject(GameObject toInstantiate, bool asReaction)
        {
            base.SwitchObject(toInstantiate, asReaction);
            SceneChangeTrigger sceneChangeTrigger = GetComponentInChildren<SceneChangeTrigger>();
            if (sceneChangeTrigger != null)
            {
                sceneChangeTrigger.gameObject.name = nameOfSceneSwitcher;
                sceneChangeTrigger.destinationSceneName = destinationSceneName;
                sceneChangeTrigger.destinationSceneSpawnName = destinationSceneSpawnName;
                sceneChangeTrigger.direction = direction;
            }
            else
            {
                // Also reached for a null prefab, because the old child is already detached and
                // nothing was spawned.
                Debug.LogWarning("Spawned object doesn't contain scene change trigger. " +
                                  "This violates purpose of door switcher");
            }
        }
    }
}
