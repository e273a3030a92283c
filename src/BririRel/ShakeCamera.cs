using UnityEngine;

namespace BririRel
{
    /// <summary>
    /// Camera shake concept viable for 2DTopDown
    /// </summary>
    public class ShakeCamera : MonoBehaviour
    {
        #region Unity and Init
        // Start is called before the first frame update
        protected virtual void Start()
        {
            // Shaking writes the position as an offset from the origin, so the rig is placed there
            // first.
            transform.position = Vector3.zero;

            // Rotation is applied to the first child, so the rig needs at least one child.
            shaked = transform.GetChild(0);

        }

        private void Update()
        {
            //Shake
            if(ShakeEnabled && Trauma > float.Epsilon)
            {
                ShakeAccordingToTrauma();
            }
            else
            {
                // With no trauma left, or shaking switched off, the rig goes back to rest.
                SetToDefaultPosition();
            }
            //Stop shake
            Trauma -= shakeDecline * Time.deltaTime;
        }
        #endregion

        #region Shake Logic
        #region Fields
        /// <summary>
        /// Maximal angle that will be shake, when the concept reaches maxHorizonChance
        /// </summary>
        [SerializeField] protected float maxShakeAngle = 0.5f;

        /// <summary>
        /// Maximal offset that will be shake, when the concept reaches maxHorizoinChance
        /// </summary>
        /// Could be two different variables for x and y when we need to expand the shake afterwards
        [SerializeField] protected float maxShakeOffset  = 0.1f;

        /// <summary>
        /// Trauma that will be lost per second
        /// </summary>
        [SerializeField] protected float shakeDecline = 5.0f;

        /// <summary>
        /// PerlinNoiseIterator Angle
        /// </summary>
        protected PerlinNoiseIterator1D angleNoise = new PerlinNoiseIterator1D(1.2f, 2.1f);

        /// <summary>
        /// Perlin noiseIterator XDirection
        /// </summary>
        protected PerlinNoiseIterator1D xNoise = new PerlinNoiseIterator1D(2.5f, 5.3f);

        /// <summary>
        /// Perlin noiseIterator YDirection
        /// </summary>
        protected PerlinNoiseIterator1D yNoise = new PerlinNoiseIterator1D(0.4f, 3.7f);

        /// <summary>
        /// Minimum value the trauma is clamped to
        /// </summary>
        [SerializeField] protected float traumaMinimum;

        [SerializeField] private float _trauma;
        #endregion

        #region Properties        
        /// <summary>
        /// Static, so it turns shaking off for every ShakeCamera at once.
        /// </summary>
        public static bool ShakeEnabled { get; set; } = true;

        public float Trauma
        {
            get => _trauma;
            // Adding 0.7 to a trauma of 0.6 gives 1, not 1.3.
            set => _trauma = Mathf.Clamp(value, traumaMinimum, 1);
        }

        /// <summary>
        /// Shaking Object who can be used for specific impact shaking again (separatly)
        /// </summary>
        protected Transform shaked;
        #endregion
        #endregion

        #region Shake Methods
        /// <summary>
        /// Does the Shake adjustment with perlin noise.
        /// </summary>
        protected virtual void ShakeAccordingToTrauma()
        {
            Debug.Log("Shaking, trauma " + Trauma);
            // Trauma is squared, so a trauma of 0.5 gives a quarter of the maximum: at most 0.125
            // degrees with the default maxShakeAngle of 0.5.
            float angle = maxShakeAngle * Trauma * Trauma * MapPerlinNoise(angleNoise.Current);
            float offsetX = maxShakeOffset * Trauma * Trauma * MapPerlinNoise(xNoise.Current);
            float offsetY = maxShakeOffset * Trauma * Trauma * MapPerlinNoise(yNoise.Current);

            Vector3 newPositionParent = Vector3.zero;

            newPositionParent += new Vector3(offsetX, offsetY, 0);
            transform.position = newPositionParent;

            Vector3 currentEulerAngles = shaked.eulerAngles;
            currentEulerAngles.z =angle;

            shaked.eulerAngles = currentEulerAngles;


            // Advanced after reading, so the next frame uses new noise values.
            MovePerlinIterators();
        }

        protected virtual void SetToDefaultPosition()
        {
            transform.position = Vector3.zero;
            Vector3 eulerAngles = shaked.eulerAngles;
            eulerAngles.z = 0;
            shaked.eulerAngles = eulerAngles;
        }

        /// <summary>
        /// Moves the iterators and generate new perlin values
        /// </summary>
        public void MovePerlinIterators()
        {
            angleNoise.MoveNext();
            xNoise.MoveNext();
            yNoise.MoveNext();
        }

        /// <summary>
        /// 0 maps to -1, 0.5 to 0 and 1 to 1.
        /// </summary>
        public float MapPerlinNoise(float perlinValue) => (perlinValue - 0.5f) * 2; //map from [0 .. 1] to [-1 .. 1] 
        #endregion
    }
}
