/*
 * Keeps a level-select tile's look in step with its status. InitializeMaterial builds a darkened
 * copy of the tile's material and shows it. UpdateLevelHex then swaps the first child's shared
 * material as the status changes, and for some statuses also the tint of the child named
 * levelIcon. InitializeMaterial must run first, because the LOCKED and COMPLETED cases reuse the
 * two materials it stores.
 */
using UnityEngine;

namespace AssemblyCSharp
{
    public class LevelSelectHex : MonoBehaviour
    {
        public enum LevelStatus { LOCKED, UNLOCKED, COMPLETED, SELECTED }
        public LevelStatus levelStatus = LevelStatus.LOCKED;

        private Material originalMaterial;
        private Material lockedMaterial;

        public void InitializeMaterial()
        {
            // The shared material is read before .material is touched. Accessing Renderer.material
            // gives the renderer its own copy, and after that sharedMaterial would return that
            // copy instead of the original asset.
            originalMaterial = transform.GetChild(0).GetComponent<Renderer>().sharedMaterial;
            lockedMaterial = transform.GetChild(0).GetComponent<Renderer>().material;

            // Darken original material.
            Color.RGBToHSV(originalMaterial.color, out float H, out float S, out float V);
            // Darken the color by a fixed amount.
            float darkenAmount = 0.8f;
            // Only V changes, so hue and saturation stay, and it stops at black. Example: V 1.0
            // becomes 0.2.
            lockedMaterial.color = Color.HSVToRGB(H, S, Mathf.Clamp01(V - darkenAmount));

            // Change to locked material.
            transform.GetChild(0).GetComponent<Renderer>().sharedMaterial = lockedMaterial;
        }

        public void UpdateLevelHex(LevelStatus levelStatus)
        {
            this.levelStatus = levelStatus;

            switch (levelStatus)
            {
                case LevelStatus.COMPLETED:
                    // Set to original material.
                    transform.GetChild(0).GetComponent<Renderer>().sharedMaterial = originalMaterial;
                    transform.Find("levelIcon").GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, 0.65f);
                    break;
                case LevelStatus.UNLOCKED:
                    // Change to unlocked material.
                    transform.GetChild(0).GetComponent<Renderer>().sharedMaterial = LevelManager.instance.levelUnlocked;
                    transform.Find("levelIcon").GetComponent<SpriteRenderer>().color = Color.white;
                    break;
                case LevelStatus.SELECTED:
                    // SELECTED changes only the material, so the icon keeps whatever tint the
                    // previous status set.
                    transform.GetChild(0).GetComponent<Renderer>().sharedMaterial = LevelManager.instance.levelSelected;
                    break;
                case LevelStatus.LOCKED:
                    transform.GetChild(0).GetComponent<Renderer>().sharedMaterial = lockedMaterial;
                    break;
                default:
                    break;
            }
        }
    }
}
