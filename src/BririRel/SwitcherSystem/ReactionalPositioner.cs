/*
 * Moves this object to the serialized local position on Activate, on Deactivate, on both or on
 * neither, as the two flags choose. Otherwise the position is left alone.
 */
using UnityEngine;

namespace BririRel.SwitcherSystem
{

    public class ReactionalPositioner : MonoBehaviour, IReactional
    {

        [SerializeField] private bool positioningOnActivate;
        [SerializeField] private bool positioningOnDeactivate;

        [SerializeField] private Vector3 localPosition;

        public void Activate()
        {
            if (positioningOnActivate)
            {
                transform.localPosition = localPosition;
            }
        }

        public void Deactivate()
        {
            if (positioningOnDeactivate)
            {
                transform.localPosition = localPosition;
            }
        }
    }
}
