/*
 * Side flags with one bit each for Top, Right, Bottom and Left.
 */
namespace BririRel.HUD
{
    public enum Orientation
    {
        None = 0,
        Top = 1 << 0,
        Right = 1 << 1,
        Bottom = 1 << 2,
        Left = 1 << 3
    }
}
