/*
 * Feeds a sprite's lighting and emission settings to its renderer through a MaterialPropertyBlock,
 * so each sprite gets its own values while sharing one material. Every public property setter and
 * the Unity callbacks for enable, disable, inspector edits and animation funnel into
 * SetMaterialProperties, which rewrites the whole block each time. The renderer must use a
 * material whose name is exactly MATERIAL_NAME; otherwise nothing is applied and a warning is
 * logged. ExecuteInEditMode makes the same updates happen in the editor.
 */
using UnityEngine;

namespace BririRel.Shader
{
    [RequireComponent(typeof(SpriteRenderer))]
    [DisallowMultipleComponent]
    [ExecuteInEditMode]
    public class SpriteDiffuser : MonoBehaviour
    {
        /// <summary>
        /// Compared exactly and case-sensitively against the renderer's sharedMaterial name, so a
        /// renamed material is rejected.
        /// </summary>
        public const string MATERIAL_NAME = "Sprite Diffuser";

        public SpriteRenderer Renderer { get; private set; }

        /// <summary>
        /// Shader property IDs are looked up once for the type; each string must match a property
        /// name in the material's shader.
        /// </summary>
        protected static readonly int spriteTextureId = UnityEngine.Shader.PropertyToID("_MainTex");
        protected static readonly int specularId = UnityEngine.Shader.PropertyToID("_Specular");
        protected static readonly int smoothnessId = UnityEngine.Shader.PropertyToID("_Smoothness");
        protected static readonly int emissionId = UnityEngine.Shader.PropertyToID("_Emission");
        protected static readonly int emissionColorId = UnityEngine.Shader.PropertyToID("_EmissionColor");
        protected static readonly int emissionBrightnessId = UnityEngine.Shader.PropertyToID("_EmissionBrightness");

        /// <summary>
        /// Range only limits the inspector slider; values set through Specular are not clamped.
        /// </summary>
        [SerializeField, Range(0, 1)] private float specular;

        public float Specular
        {
            get => specular;
            set
            {
                // Exact float comparison: an unchanged value skips the rebuild, and any other
                // value triggers a full SetMaterialProperties.
                if (specular != value)
                {
                    specular = value;
                    SetMaterialProperties();
                }
            }
        }

        [SerializeField, Range(0, 1)] private float smoothness = 0.5f;

        public float Smoothness
        {
            get => smoothness;
            set
            {
                if (smoothness != value)
                {
                    smoothness = value;
                    SetMaterialProperties();
                }
            }
        }

        [Tooltip("Emission map")] [SerializeField] private Sprite emission;

        public Sprite Emission
        {
            get => emission;
            set
            {
                if (emission != value)
                {
                    emission = value;
                    SetMaterialProperties();
                }
            }
        }

        /// <summary>
        /// HDR color without alpha, so its components can exceed 1.
        /// </summary>
        [Tooltip("Color of the emission")] [SerializeField, ColorUsage(false, true)]
        private Color emissionColor = Color.white;

        public Color EmissionColor
        {
            get => emissionColor;
            set
            {
                if (emissionColor != value)
                {
                    emissionColor = value;
                    SetMaterialProperties();
                }
            }
        }

        [Tooltip("Brightness of the emission. Value over 1 over-saturates")]
        [SerializeField, Range(0f, 5f)]
        private float emissionBrightness = 1f;

        public float EmissionBrightness
        {
            get => emissionBrightness;
            set
            {
                if (emissionBrightness != value)
                {
                    emissionBrightness = value;
                    SetMaterialProperties();
                }
            }
        }

        /// <summary>
        /// Created on first use and reused for every later rebuild.
        /// </summary>
        protected MaterialPropertyBlock materialProperties;
        protected static Material spriteOutLineMaterial;

        protected virtual void Awake()
        {
            // Until this runs, Renderer is null and SetMaterialProperties returns without doing
            // anything.
            Renderer = GetComponent<SpriteRenderer>();
        }

        protected virtual void OnEnable()
        {
            SetMaterialProperties();
        }

        protected virtual void OnDisable()
        {
            SetMaterialProperties();
        }

        protected virtual void OnValidate()
        {
            // Inspector edits on an inactive or disabled component stay in the fields but reach
            // the renderer only on the next OnEnable.
            if (!isActiveAndEnabled)
            {
                return;
            }

            SetMaterialProperties();
        }

        protected virtual void OnDidApplyAnimationProperties()
        {
            // Animation writes the serialized fields directly, bypassing the property setters, so
            // the block is rebuilt here.
            SetMaterialProperties();
        }

        protected virtual void SetMaterialProperties()
        {
            if (!Renderer)
            {
                return;
            }

            // The check runs on every call, so the warning repeats for each property change or
            // callback while the material is wrong.
            if (!Renderer.sharedMaterial.name.Equals(MATERIAL_NAME))
            {
                Debug.LogWarning(
                    "Material of SpriteRenderer not set to Sprite Diffuser. Please make sure this component only is attached to a sprite with this material.");
                return;
            }


            if (materialProperties == null)
            {
                materialProperties = new MaterialPropertyBlock();
            }

            // A missing sprite or emission map falls back to Texture2D.blackTexture.
            materialProperties.SetTexture(spriteTextureId, Renderer.sprite != null ? Renderer.sprite.texture : Texture2D.blackTexture);
            materialProperties.SetFloat(specularId, Specular);
            materialProperties.SetFloat(smoothnessId, Smoothness);
            materialProperties.SetTexture(emissionId,
                Emission != null ? Emission.texture : Texture2D.blackTexture);
            materialProperties.SetColor(emissionColorId, EmissionColor);
            materialProperties.SetFloat(emissionBrightnessId, EmissionBrightness);
            // Applies to this renderer only; the shared material asset itself is left unchanged.
            Renderer.SetPropertyBlock(materialProperties);
        }
    }
}
