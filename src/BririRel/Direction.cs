/*
 * Four directions, plus None as the default zero value.
 */
namespace BririRel
{
    public enum Direction
    {
        None,
        Up,
        Right,
        Down,
        Left
    }
}
