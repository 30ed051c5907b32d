using System.Collections;
using UnityEngine;

namespace AssemblyCSharp
{
    public class CameraShake : MonoBehaviour
    {
        private Vector3 restPosition;
        private int activeShakes;

        /// <summary>
        /// For duration seconds the camera jitters by up to magnitude around where it was; when the
        /// last shake ends it is put back there.
        /// </summary>
        public void ShakeCamera(float duration, float magnitude)
        {
            StartCoroutine(Shake(duration, magnitude));
        }

        private IEnumerator Shake(float duration, float magnitude)
        {
            if (activeShakes++ == 0)
            {
                restPosition = transform.localPosition;
            }
            for (float time = 0; time < duration; time += Time.deltaTime)
            {
                transform.localPosition = restPosition + Random.insideUnitSphere * magnitude;
                yield return null;
            }
            if (--activeShakes == 0)
            {
                transform.localPosition = restPosition;
            }
        }
    }
}
