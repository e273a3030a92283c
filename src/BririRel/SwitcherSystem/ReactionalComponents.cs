/*
 * Enables every listed Behaviour on Activate and disables them all on Deactivate, so a spawned
 * switcher object can toggle its own components.
 */
using UnityEngine;

namespace BririRel.SwitcherSystem
{

    public class ReactionalComponents : MonoBehaviour, IReactional
    {

        public Behaviour[] behaviors;

        public void Activate()
        {
            foreach (var behavior in behaviors)
            {
                behavior.enabled = true;
            }
        }

        public void Deactivate()
        {
            foreach (var behavior in behaviors)
            {
                behavior.enabled = false;
            }
        }
    }
}
