/*
 * Adds an alpha clip threshold to the SpriteDiffuser material setup. Changing AlphaClipThreshold
 * rebuilds the whole MaterialPropertyBlock and sets it on the renderer. This happens only when the
 * renderer's shared material has this class's material name.
 */
using System;
using UnityEngine;

namespace BririRel.Shader{
    
    public class SpriteDiffuserCutoff : SpriteDiffuser
    {
        /// <summary>
        /// Hides the base constant, so the name check below compares against this material's name.
        /// </summary>
        public new const string MATERIAL_NAME = "SpriteDiffuserCutoff";
        
        [SerializeField] [Range(0f, 1f)] private float alphaClipThreshold = .5f;

        public float AlphaClipThreshold
        {
            get => alphaClipThreshold;
            set
            {
                // An unchanged value skips the rebuild.
                if (alphaClipThreshold != value)
                {
                    alphaClipThreshold = value;
                    SetMaterialProperties();
                }
            }
        }
        protected static readonly int alphaClipThresholdId = UnityEngine.Shader.PropertyToID("_AlphaClipThreshold");
        
        /// <summary>
        /// Rewrites the base properties as well as the threshold, because SetPropertyBlock replaces
        /// the renderer's whole block.
        /// </summary>
        protected override void SetMaterialProperties()
        {
            if(!Renderer)
                return;
            if (Renderer.sharedMaterial.name != MATERIAL_NAME)
            {
                Debug.LogWarning("Material of SpriteRenderer not set to SpriteDiffuserCutoff. Please make sure this component only is attached to a sprite with this material.");
                return;//disable further changing of material
            }
  
            if (materialProperties == null)
                materialProperties = new MaterialPropertyBlock();

            // A renderer without a sprite, or without an emission sprite, gets the black texture
            // instead.
            materialProperties.SetTexture(spriteTextureId, Renderer.sprite != null ? Renderer.sprite.texture : Texture2D.blackTexture);
            materialProperties.SetFloat(specularId, Specular);
            materialProperties.SetFloat(smoothnessId, Smoothness);
            materialProperties.SetTexture(emissionId, Emission != null ? Emission.texture : Texture2D.blackTexture);
            materialProperties.SetColor(emissionColorId, EmissionColor);
            materialProperties.SetFloat(emissionBrightnessId, EmissionBrightness);
            materialProperties.SetFloat(alphaClipThresholdId, AlphaClipThreshold);
            Renderer.SetPropertyBlock(materialProperties);
        }
    }
}
