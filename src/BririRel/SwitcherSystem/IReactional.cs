/*
 * Parts of a spawned object that Switcher activates or deactivates.
 */
namespace BririRel.SwitcherSystem
{
    public interface IReactional
    {
        void Activate();

        void Deactivate();
    }
}
