/*
 * Drives an outline effect on a sprite by writing its settings into a MaterialPropertyBlock on the
 * sibling SpriteRenderer, so sprites sharing one material can each show their own outline. Every
 * setter refreshes the block only when its value changes. Enabling, disabling, inspector edits and
 * animation refresh it too, in the editor as well as in play. A refresh does nothing unless the
 * shared material has the expected name, and it first resolves a colour preset into the outline
 * colour.
 */
using System;
using UnityEngine;

namespace BririRel.Shader
{
    [RequireComponent(typeof(SpriteRenderer))]
    [AddComponentMenu("Effects/Sprite Outline")]
    [DisallowMultipleComponent]
    [ExecuteAlways]
    public class SpriteOutline : MonoBehaviour
    {
        /// <summary>
        /// Shader property ids are looked up once per type and reused by every refresh.
        /// </summary>
        private static readonly int spriteTextureId = UnityEngine.Shader.PropertyToID("_MainTex");
        private static readonly int showOutlineId = UnityEngine.Shader.PropertyToID("_ShowOutline");
        private static readonly int onlyShowOutlineId = UnityEngine.Shader.PropertyToID("_OnlyShowOutline");
        private static readonly int outlineWidthId = UnityEngine.Shader.PropertyToID("_OutlineWidth");
        private static readonly int outlineColorId = UnityEngine.Shader.PropertyToID("_OutlineColor");
        private static readonly int outlineAlphaId = UnityEngine.Shader.PropertyToID("_OutlineAlpha");
        private static readonly int emissiveId = UnityEngine.Shader.PropertyToID("_Emissive");
        private static readonly int emissionBrightnessId = UnityEngine.Shader.PropertyToID("_EmissionBrightness");
        private static readonly int use8wayId = UnityEngine.Shader.PropertyToID("_8way");
        private static readonly int fixTransparencyId = UnityEngine.Shader.PropertyToID("_FixTransparency");
        private static readonly int alphaThresholdId = UnityEngine.Shader.PropertyToID("_AlphaThreshold");
        private static readonly int transparencyEdgeRangeId = UnityEngine.Shader.PropertyToID("_TransparencyEdgeRange");
        private static readonly int transparencyEdgeFuzzinessId = UnityEngine.Shader.PropertyToID("_TransparencyEdgeFuzziness");
        private static readonly int specularId = UnityEngine.Shader.PropertyToID("_Specular");
        private static readonly int smoothnessId = UnityEngine.Shader.PropertyToID("_Smoothness");

        /// <summary>
        /// Name the renderer's shared material must carry for any refresh to take effect.
        /// </summary>
        public const string MATERIAL_NAME = "SpriteOutlineMaterial";
        
        [Tooltip("Toggle to show the outline")]
        [SerializeField] private bool showOutline;
        [Tooltip("Only show the outline, and not the sprite itself")]
        [SerializeField] private bool onlyShowOutline;
        [Tooltip("Width of the outline, in texels")]
        [SerializeField] [Range(0f, 10f)] private float outlineWidth = 1f;
        /// <summary>
        /// Any value other than None overwrites outlineColor on each refresh, so a hand-set
        /// colour only lasts while the preset is None.
        /// </summary>
        [SerializeField] private OutlineColorPreset colorPreset = OutlineColorPreset.Interactable;
        [Tooltip("Color of the outline")]
        [SerializeField] [ColorUsage(false, true)] protected Color outlineColor = Color.yellow;
        [Tooltip("Set the transparency of the outline")]
        [SerializeField] [Range(0f, 1f)] private float outlineAlpha = 1f;
        [Tooltip("Toggle to make outline emissive")]
        [SerializeField] private bool emissive = true;
        [Tooltip("Set the emission brightness")]
        [SerializeField] [Range(0f, 5f)] private float emissionBrightness = 1f;
        [Tooltip("Use enhanced outline calculation that can fix issues around sharp bends and corners")]
        [SerializeField] private bool use8way = false;
        [Tooltip("Use different outline calculations to fix issues with partially transparent sprites")]
        [SerializeField] private bool fixTransparency = false;
        [Tooltip("Adjusts the alpha threshold where the sprite is cut off")]
        [SerializeField] [Range(0f, 1f)] private float alphaThreshold = 0.5f;
        [Tooltip("When fixing transparency, the alpha range that is included")]
        [SerializeField] [Range(0f, 1f)] private float transparencyEdgeRange = 0f;
        [Tooltip("When fixing transparency, the fuzziness of the calculated border ")]
        [SerializeField] [Range(0f, 1f)] private float transparencyEdgeFuzziness = 0.7f;
        [SerializeField] [Range(0f, 1f)] private float specular = 0f;
        [SerializeField] [Range(0f, 1f)] private float smoothness = .5f;

        /// <summary>
        /// Created on the first refresh and reused; every property is written on each refresh, not
        /// just the changed one.
        /// </summary>
        private MaterialPropertyBlock materialProperties;

        private static Material spriteOutLineMaterial;
        /// <summary>
        /// Cached in Awake; until then refreshes return early.
        /// </summary>
        public SpriteRenderer Renderer { get; private set; }
        
        /// <summary>
        /// As with every setter below, assigning the current value skips the rebuild.
        /// </summary>
        public bool ShowOutline
        {
            get => showOutline;
            set
            {
                if (showOutline != value)
                {
                    showOutline = value;
                    SetMaterialProperties();
                }
            }
        }

        public bool OnlyShowOutline
        {
            get => onlyShowOutline;
            set
            {
                if (onlyShowOutline != value)
                {
                    onlyShowOutline = value;
                    SetMaterialProperties();
                }
            }
        }

        public float OutlineWidth
        {
            get => outlineWidth;
            set
            {
                if (outlineWidth != value)
                {
                    outlineWidth = value;
                    SetMaterialProperties();
                }
            }
        }

        public OutlineColorPreset ColorPreset
        {
            get => colorPreset;
            set
            {
                if (colorPreset != value)
                {
                    colorPreset = value;
                    SetMaterialProperties();
                }
            }
        }

        public Color OutlineColor
        {
            get => outlineColor;
            set
            {
                if (outlineColor != value)
                {
                    outlineColor = value;
                    SetMaterialProperties();
                }
            }
        }

        public float OutlineAlpha
        {
            get => outlineAlpha;
            set
            {
                if (outlineAlpha != value)
                {
                    outlineAlpha = value;
                    SetMaterialProperties();
                }
            }
        }

        public bool Emissive
        {
            get => emissive;
            set
            {
                if (emissive != value)
                {
                    emissive = value;
                    SetMaterialProperties();
                }
            }
        }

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

        public bool Use8Way
        {
            get => use8way;
            set
            {
                if (use8way != value)
                {
                    use8way = value;
                    SetMaterialProperties();
                }
            }
        }

        public bool FixTransparency
        {
            get => fixTransparency;
            set
            {
                if (fixTransparency != value)
                {
                    fixTransparency = value;
                    SetMaterialProperties();
                }
            }
        }

        public float AlphaThreshold
        {
            get => alphaThreshold;
            set
            {
                if (alphaThreshold != value)
                {
                    alphaThreshold = value;
                    SetMaterialProperties();
                }
            }
        }

        public float TransparencyEdgeRange
        {
            get => transparencyEdgeRange;
            set
            {
                if (transparencyEdgeRange != value)
                {
                    transparencyEdgeRange = value;
                    SetMaterialProperties();
                }
            }
        }

        public float TransparencyEdgeFuzziness
        {
            get => transparencyEdgeFuzziness;
            set
            {
                if (transparencyEdgeFuzziness != value)
                {
                    transparencyEdgeFuzziness = value;
                    SetMaterialProperties();
                }
            }
        }

        public float Specular
        {
            get => specular;
            set
            {
                if (specular != value)
                {
                    specular = value;
                    SetMaterialProperties();
                }
            }
        }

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

        private void Awake()
        {
            Renderer = GetComponent<SpriteRenderer>();
        }

        private void OnEnable()
        {
            SetMaterialProperties();
        }

        /// <summary>
        /// Runs once the component is no longer active and enabled, so the refresh writes both
        /// outline toggles as 0.
        /// </summary>
        private void OnDisable()
        {
            SetMaterialProperties();
        }

        /// <summary>
        /// Inspector edits on an inactive or disabled component are not pushed; OnEnable pushes
        /// them later.
        /// </summary>
        private void OnValidate()
        {
            if(!isActiveAndEnabled)
                return;
            SetMaterialProperties();
        }

        /// <summary>
        /// Animation writes the serialized fields directly, bypassing the setters, so the block is
        /// rebuilt here.
        /// </summary>
        private void OnDidApplyAnimationProperties()
        {
            SetMaterialProperties();
        }

        private void SetMaterialProperties()
        {
            if (!Renderer)
                return;
            // With any other material this logs a warning and leaves the renderer untouched, so
            // these values reach only the outline material.
            if (Renderer.sharedMaterial.name != MATERIAL_NAME)
            {
                Debug.LogWarning("Material of SpriteRenderer not set to SpriteOutlineMaterial. Please make sure this component only is attached to a sprite with this material.");
                return;//disable further changing of material
            }

            // This assignment goes through the OutlineColor setter, so a changed colour triggers
            // one nested refresh. In that refresh the resolved colour already matches, so the
            // recursion stops there, and the block is then written once more below.
            if (ColorPreset != OutlineColorPreset.None)
            {
                OutlineColor = ColorPreset.Resolve();
            }
  
            if (materialProperties == null)
                materialProperties = new MaterialPropertyBlock();

            // A renderer without a sprite gets the black texture.
            materialProperties.SetTexture(spriteTextureId, Renderer.sprite != null ? Renderer.sprite.texture : Texture2D.blackTexture);
            // The outline toggles also depend on isActiveAndEnabled, which is how disabling hides
            // the outline; booleans reach the shader as 0 or 1.
            materialProperties.SetInt(showOutlineId, isActiveAndEnabled && showOutline ? 1 : 0);
            materialProperties.SetInt(onlyShowOutlineId, isActiveAndEnabled && onlyShowOutline ? 1 : 0);
            materialProperties.SetFloat(outlineWidthId, OutlineWidth);
            materialProperties.SetColor(outlineColorId, OutlineColor);
            materialProperties.SetFloat(outlineAlphaId, OutlineAlpha);
            materialProperties.SetInt(emissiveId, Emissive ? 1 : 0);
            materialProperties.SetFloat(emissionBrightnessId, EmissionBrightness);
            materialProperties.SetInt(use8wayId, Use8Way ? 1 : 0);
            materialProperties.SetInt(fixTransparencyId, FixTransparency ? 1 : 0);
            materialProperties.SetFloat(alphaThresholdId, AlphaThreshold);
            materialProperties.SetFloat(transparencyEdgeRangeId, TransparencyEdgeRange);
            materialProperties.SetFloat(transparencyEdgeFuzzinessId, TransparencyEdgeFuzziness);
            materialProperties.SetFloat(specularId, Specular);
            materialProperties.SetFloat(smoothnessId, Smoothness);
            Renderer.SetPropertyBlock(materialProperties);
        }
    }
}
