/*
 * Enumerates ten input states, from Player through None.
 */
namespace BririRel.State
{
    public enum InputState
    {
        Player,
        SkillMenu,
        Inventory,
        PauseMenu,
        Dialog,
        Battle,
        Animation,
        SceneChange,
        CollectibleMenu,
        None
    }
}
