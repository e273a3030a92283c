/*
 * Menu that starts a new game from a shortcut with chosen decisions. The confirm button becomes
 * interactable only once every ToggleButtonGroup has an active choice. Confirming starts a new
 * game at ClerkTwinOffice, Entrance, with ApplyDecisions as the callback. blockingInput makes sure
 * that only the first of BackToMenu or ConfirmDecisions takes effect.
 */
using System.Collections.Generic;
using System.Linq;
using BririRel;
using BririRel.Menu;
using BririRel.SceneChange;
using BririRel.State;
using UnityEngine;

public class ShortcutMenu : BririRel.Menu.Menu {
    private bool blockingInput;

    [SerializeField]
    private MenuButton confirmButton;
    [SerializeField]
    private List<GameObject> gamestartCheatModules;
    [SerializeField]
    private List<ToggleButtonGroup> toggleButtonGroups = new List<ToggleButtonGroup>();

    public void BackToMenu() {
        if (!blockingInput) {
            Singleton<SceneChangeManager>.Instance.ToMainMenu();
            blockingInput = true;
        }
    }

    public void ConfirmDecisions() {
        if (!blockingInput) {
            MenuFunctions.ShortcutNewGame("ClerkTwinOffice", "Entrance", ApplyDecisions, true);
            blockingInput = true;
        }
    }

    public void UpdateConfirmButton() {
        confirmButton.SetInteractable(toggleButtonGroups.TrueForAll(group => group.ActiveValue != null));
    }

    public override void UpdateNavigation() {
        UpdateConfirmButton();
    }

    private void ApplyDecisions() {
        // The cheat modules from the fixed module objects are applied before the modules chosen
        // through the toggle groups.
        MenuFunctions.ApplyCheats(gamestartCheatModules.SelectMany(go => go.GetComponentsInChildren<CheatModule>()));
        MenuFunctions.ApplyCheats(toggleButtonGroups.Select(group => group.ActiveValue));
    }
}
