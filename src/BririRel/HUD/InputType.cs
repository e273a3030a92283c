/*
 * Two input device kinds; the first listed is the default zero value.
 */
namespace BririRel.HUD
{
    public enum InputType
    {
        Xbox,
        Keyboard

    }
}
