/*
 * Unlocks Steam achievements from interactable events. It subscribes in Awake and unsubscribes in
 * OnDestroy. For an identifier such as "Achievement/door_open" it strips the prefix and asks
 * SteamHandler to unlock "door_open". Other events, and a missing SteamHandler, are ignored.
 */
using BririRel.Interactable;
using UnityEngine;

namespace BririRel.Achievements
{
    public class AchievementHandler : MonoBehaviour
    {
        private const string EventPrefix = "Achievement/";

        private void Awake()
        {
            InteractableEventManager.InteractableEvent += OnInteractableEvent;
        }

        private void OnInteractableEvent(string eventCaseIdentifier)
        {
            if (!eventCaseIdentifier.StartsWith(EventPrefix)) return;
            var achievementId = eventCaseIdentifier.Substring(EventPrefix.Length);
            if (SteamHandler.Instance == null) return;
            SteamHandler.Instance.UnlockAchievement(achievementId);
        }

        private void OnDestroy()
        {
            InteractableEventManager.InteractableEvent -= OnInteractableEvent;
        }
    }
}
