using UnityEngine;

namespace AssemblyCSharp
{
    /// <summary>
    /// Plays the object's AudioSource at a random pitch, so landings don't all sound alike.
    /// </summary>
    public class SoundRandomizer : MonoBehaviour
    {
        public float minPitch = 0.85f;
        public float maxPitch = 1.15f;

        public void PlaySound()
        {
            AudioSource audioSource = GetComponent<AudioSource>();
            audioSource.pitch = Random.Range(minPitch, maxPitch);
            audioSource.Play();
        }
    }
}
