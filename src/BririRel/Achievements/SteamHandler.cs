/*
 * Connects to Steam on Start through the Steamworks library. Only if SteamClient.Init succeeds
 * does it publish itself as Instance and cache the user's achievements by identifier. On failure
 * it logs a warning and destroys its GameObject, so Instance stays unset and callers skip
 * unlocking. UnlockAchievement ignores unknown identifiers, and EndSteamInteraction shuts the
 * client down.
 */
using System;
using System.Collections.Generic;
using Steamworks;
using Steamworks.Data;
using UnityEngine;

namespace BririRel.Achievements
{
    public class SteamHandler : MonoBehaviour
    {
        private const uint SteamAppId = 0;

        private static SteamHandler _instance;
        public static SteamHandler Instance => _instance;

        private void Start()
        {
            try
            {
                SteamClient.Init(SteamAppId, true);
            }
            catch (Exception)
            {
                Debug.LogWarning("Steam not available");
                Destroy(gameObject);
                return;
            }

            // Instance is assigned only after Init succeeds, which is what AchievementHandler's
            // null check relies on when Steam is absent.
            _instance = this;
            foreach (var achievement in SteamUserStats.Achievements)
                achievements[achievement.Identifier] = achievement;
        }

        private readonly Dictionary<string, Achievement> achievements = new Dictionary<string, Achievement>();

        public void UnlockAchievement(string achievementId)
        {
            if (!achievements.TryGetValue(achievementId, out var achievement)) return;
            achievement.Trigger(true);
        }

        public void EndSteamInteraction()
        {
            SteamClient.Shutdown();
        }
    }
}
