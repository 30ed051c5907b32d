using System;
using Assets.Pixelation.Example.Scripts;
using UnityEngine;

namespace Assets.Pixelation.Scripts
{
    [ExecuteInEditMode]
    [AddComponentMenu("Image Effects/Color Adjustments/Pixelation")] 
    public class Pixelation : ImageEffectBase 
    {
        [Range(64f, 512f)]
        public float BlockCount = 128f;

        //Called by camera to apply image effect
        void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            // The aspect comes from the camera this component is attached to.
            float aspect = GetComponent<Camera>().aspect;
            
            // Rows are divided by the aspect so the blocks stay square. 128 columns at 16:9 give
            // 72 rows.
            Vector2 blockCount = new Vector2(BlockCount, BlockCount/aspect);
            Vector2 blockSize = new Vector2(1.0f/blockCount.x, 1.0f/blockCount.y);
            material.SetVector("BlockCount", blockCount);
            material.SetVector("BlockSize", blockSize);

            Graphics.Blit(source, destination, material);
        }
    }
}
