/*
 * Player input modes: default, collapse minigame or dog navigation.
 */
namespace BririRel.State
{
    public enum PlayerInputState
    {
        Default,
        CollapseMinigame,
        DogNavigation
    }
}
