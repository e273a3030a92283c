/*
 * Five shy states for the dialog battle, from Entry to Retreat.
 */
namespace BririRel.DialogBattle
{
    public enum ShyState
    {
        Entry,
        Activating,
        Unshy,
        Shy,
        Retreat
    }
}
