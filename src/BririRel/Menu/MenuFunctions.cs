/*
 * Static entry points used by menus: starting, shortcut-starting or loading a game, opening the
 * store page, quitting and applying cheat modules. Each start path first puts a GameState in
 * place, then runs the caller's optional prepareGameState hook, then hands over to the
 * SceneChangeManager. This order lets the hook see and change the fresh or loaded state before any
 * scene loads.
 */
using UnityEngine;
using System;
using BririRel.Serialization;
using BririRel.SceneChange;
using BririRel.Achievements;
using BririRel.State;

namespace BririRel.Menu
{
    public static class MenuFunctions
    {
        public const string SteamURL = "https://store.steampowered.com/app/YOUR_STEAM_APP_ID/Ghosts_and_Bureaucracy/";

        /// <summary>
        /// Creates a new GameState.
        /// </summary>
        public static void NewGame(Action prepareGameState = null, bool? skipStartDialog = null)
        {
            GameState.CreateNew();
            prepareGameState?.Invoke();
            SceneChangeManager.Instance.InitiateBeginOfGame(skipStartDialog);
        }

        public static void ShortcutNewGame(string startScene, string startSpawnPoint, Action prepareGameState = null, bool? skipStartDialog = null)
        {
            // The start scene and spawn point are written before the hook runs, so the hook can
            // still override them. Unlike NewGame, this passes true as the second argument to
            // InitiateBeginOfGame.
            var gameState = GameState.CreateNew();
            gameState.CurrentScene = startScene;
            gameState.LastSceneChangeTrigger = startSpawnPoint;
            prepareGameState?.Invoke();
            SceneChangeManager.Instance.InitiateBeginOfGame(skipStartDialog, true);
        }

        public static void LoadGame(Action prepareGameState = null)
        {
            GameState.Load();
            prepareGameState?.Invoke();

            // A demo save in which the player has already decided on the riot form goes to the
            // store promo page instead of back into the game.
            if (GameState.Instance.GetFlagValue("ia/global/demo") && GameState.Instance.GetFlagValue("ia/player/decided_on_riot_form"))
            {
                SceneChangeManager.Instance.ToStorePromoPage();
            }
            else
            {
                SceneChangeManager.Instance.MovePlayerToCurrentScene();
            }
        }

        public static void ChangeLanguage()
        {
            Debug.Log("Language-changing not implemented yet");
        }

        public static void OpenStorePage()
        {
            if (SteamHandler.Instance != null)
            {
                // When the Steam handler exists, the Steam client URL prefix makes the page open
                // inside the Steam client rather than the system browser.
                Application.OpenURL("steam://openurl/" + SteamURL);
            }
            else
            {
                Application.OpenURL(SteamURL);
            }
        }

        public static void ExitGame()
        {
            Application.Quit();

            if (SteamHandler.Instance != null)
            {
                SteamHandler.Instance.EndSteamInteraction();
            }
        }

        public static void ApplyCheats(GameObject cheatRoot)
        {
            // activeSelf is the root's own flag, so an inactive object skips its whole subtree
            // even if children are active. An active object applies its own module first, then
            // recurses depth-first into each child.
            if (!cheatRoot.activeSelf) return;

            var module = cheatRoot.GetComponent<CheatModule>();
            module?.ApplyDefinitions();

            foreach (Transform transform in cheatRoot.transform)
            {
                ApplyCheats(transform.gameObject);
            }
        }

        public static void ApplyCheats(System.Collections.Generic.IEnumerable<CheatModule> modules)
        {
            // Applies the modules in the given order, with no active-state check.
            foreach (var module in modules)
            {
                module.ApplyDefinitions();
            }
        }
    }
}
