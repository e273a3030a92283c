/*
 * Projectile kinds; Random1 and Random2 have the fixed values 98 and 99.
 */
namespace BririRel.Serialization.Schema
{
    public enum ProjectileTyp
    {
        Deflectable,
        Shootable,
        Circle,
        Shy,
        Random1 = 98,
        Random2 = 99,
    }
}
