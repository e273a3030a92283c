using System;
using System.Collections.Generic;

namespace UnityEngine.PostProcessing
{
    /// <summary>
    /// Creates and caches materials per shader name, so each shader is only instantiated once.
    /// </summary>
    public sealed class MaterialFactory : IDisposable
    {
        private Dictionary<string, Material> m_Materials;

        public MaterialFactory()
        {
            m_Materials = new Dictionary<string, Material>();
        }

        /// <summary>
        /// Gets the cached material for the given shader, creating it on first use.
        /// </summary>
        /// <param name="shaderName">The name of the shader.</param>
        /// <returns>The material using the shader.</returns>
        public Material Get(string shaderName)
        {
            Material material;

            // Only the first call for a shader name creates a material; later calls return that
            // same instance, so changes to it are seen by every caller.
            if (!m_Materials.TryGetValue(shaderName, out material))
            {
                Shader shader = Shader.Find(shaderName);

                if (shader == null)
                {
                    // Throws rather than caching a material without a shader.
                    throw new ArgumentException(string.Format("Shader not found ({0})", shaderName));
                }

                // "Hidden/Blur" is named "PostFX - Blur". With no '/', LastIndexOf gives -1 and
                // the full name is kept.
                material = new Material(shader)
                {
                    name = string.Format("PostFX - {0}", shaderName.Substring(shaderName.LastIndexOf("/") + 1)),
                    hideFlags = HideFlags.DontSave
                };

                m_Materials.Add(shaderName, material);
            }

            return material;
        }

        /// <summary>
        /// Destroys all cached materials.
        /// </summary>
        public void Dispose()
        {
            foreach (Material material in m_Materials.Values)
            {
                GraphicsUtils.Destroy(material);
            }

            // Cleared after destroying, so a later Get builds new materials instead of returning
            // destroyed ones.
            m_Materials.Clear();
        }
    }
}
