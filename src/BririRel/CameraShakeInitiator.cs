using UnityEngine;

namespace BririRel
{
    /// <summary>
    /// Used by animations and InputParser to trigger camera shake. <see cref="ShakeCamera"/>
    /// </summary>
    /// Must be put on the same gameobjekt as the animator for it to work properly in cutscenes
    public class CameraShakeInitiator : MonoBehaviour
    {
        [SerializeField]
        float traumaToAdd;

        /// <summary>
        /// Uses the inspector amount so animation events can call it without an argument.
        /// </summary>
        public void AddTraumaToCamera()
        {
            AddTraumaToCamera(traumaToAdd);
        }

        public void AddTraumaToCamera(float trauma)
        {
            // GetComponentInParent also checks the main camera itself; the setter caps the sum at
            // 1.
            UnityEngine.Camera.main.GetComponentInParent<ShakeCamera>().Trauma += trauma;
        }
    }
}
