using UnityEngine;

namespace Assets.Pixelation.Example.Scripts
{
    /// <summary>
    /// Simple base class for image effects
    /// </summary>
    [RequireComponent(typeof(Camera))]
    [AddComponentMenu("")]
    public class ImageEffectBase : MonoBehaviour
    {
        public Shader shader;

        private Material m_Material;

        // Use this for initialization
        protected virtual void Start()
        {
            // Disable if we don't support image effects
            if (!SystemInfo.supportsImageEffects)
            {
                enabled = false;
                return;
            }

            // Disable the image effect if the shader can't
            // run on the users graphics card
            if (!shader || !shader.isSupported)
                enabled = false;
        }

        /// <summary>
        /// The material is created on first use from shader. It is hidden and never saved with the
        /// scene.
        /// </summary>
        protected Material material
        {
            get
            {
                if (m_Material == null)
                {
                    m_Material = new Material(shader);
                    // The material is recreated on the next access after OnDisable destroys it.
                    m_Material.hideFlags = HideFlags.HideAndDontSave;
                }
                return m_Material;
            }
        }

        protected virtual void OnDisable()
        {
            if (m_Material)
            {
                // Destroy is not allowed in edit mode, which the subclass runs in, so
                // DestroyImmediate is used.
                DestroyImmediate(m_Material);
            }
        }
    }
}
