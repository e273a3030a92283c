/*
 * Dog-navigation grid cell kinds; Empty is the default zero value.
 */
namespace BririRel.DogNavigation
{
    public enum GridFieldType
    {
        Empty,
        Pulled,
        Obstacle,
        Return,
        Pull,
    }
}
