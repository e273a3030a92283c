/*
 * Bit flags for HUD control keys, which the named sets combine per context. FreeRoam is 8|16|32|64
 * = 120. InItemList holds the same seven bits as Interactable (127). All sets every bit through
 * ~0.
 */
using System;

namespace BririRel.HUD
{
    [Flags]
    public enum ControlKey
    {
        None = 0,
        Look = 1 << 0,
        Take = 1 << 1,
        Interact = 1 << 2,
        SkillList = 1 << 3,
        ItemList = 1 << 4,
        CollectibleList = 1 << 5,
        Menu = 1 << 6,
        
        Interactable = Look | Take | Interact | SkillList | ItemList | CollectibleList | Menu,
        FreeRoam = SkillList | ItemList | CollectibleList | Menu,
        DogNavigation = Take | Interact | ItemList | CollectibleList | Menu,
        Collectible = Take | SkillList | ItemList | CollectibleList | Menu,
        InSkillList = Take | Interact | SkillList | ItemList | CollectibleList | Menu,
        InItemList = Look | Take | Interact | SkillList | ItemList | CollectibleList | Menu,
        All = ~0
    }
}
