using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace AssemblyCSharp
{
    /// <summary>
    /// Geometry of the pointy-topped hex grid and the shared fade. Neighbouring hexes are sqrt(3)
    /// apart; direction i points 60 * i degrees counter-clockwise from +x, seen from above.
    /// </summary>
    public static class HexUtilities
    {
        public static readonly Vector3[] movementDeltas = new Vector3[] {
            new Vector3(Mathf.Sqrt(3), 0, 0),
            new Vector3(Mathf.Sqrt(3) / 2, 0, 1.5f),
            new Vector3(-Mathf.Sqrt(3) / 2, 0, 1.5f),
            new Vector3(-Mathf.Sqrt(3), 0, 0),
            new Vector3(-Mathf.Sqrt(3) / 2, 0, -1.5f),
            new Vector3(Mathf.Sqrt(3) / 2, 0, -1.5f),
        };

        /// <summary>
        /// A positive angle about rotationAxes[i] rolls the piece toward movementDeltas[i].
        /// </summary>
        public static readonly Vector3[] rotationAxes =
            movementDeltas.Select(delta => Vector3.Cross(Vector3.up, delta).normalized).ToArray();

        /// <summary>
        /// Seconds one flip takes.
        /// </summary>
        public static float FLIP_SPEED = 0.25f;

        public delegate void OnFadeComplete();

        /// <summary>
        /// The index of the direction nearest to v; screen vectors are read as (x, y), world
        /// vectors as (x, z).
        /// </summary>
        public static int GetNearest60DegreeAngle(Vector3 v, bool isScreenSpace)
        {
            float angle = Mathf.Atan2(isScreenSpace ? v.y : v.z, v.x) * Mathf.Rad2Deg;
            int index = (int)Mathf.Round(angle / 60f) % 6;
            return index < 0 ? index + 6 : index;
        }

        public static float GetNearestValidLocation(float value, float step)
        {
            return Mathf.Round(value / step) * step;
        }

        /// <summary>
        /// A 180 degree roll about the direction's axis through the pivot, halfway between the two
        /// points, carries the piece from one to the other, however far apart they are.
        /// </summary>
        public static void CalculateJump(Vector3 from, Vector3 to, out int directionIndex, out Vector3 pivotPoint)
        {
            directionIndex = GetNearest60DegreeAngle(to - from, false);
            pivotPoint = (from + to) / 2f;
        }

        public static IEnumerator DoFade(Image image, float speed, bool fadeOut, OnFadeComplete onComplete)
        {
            return DoFade(image, speed, 0f, fadeOut, onComplete);
        }

        /// <summary>
        /// After the delay, moves the image's alpha from 1 to 0, or from 0 to 1 when fading out,
        /// by speed per second.
        /// </summary>
        public static IEnumerator DoFade(Image image, float speed, float delay, bool fadeOut, OnFadeComplete onComplete)
        {
            if (delay > 0)
            {
                yield return new WaitForSeconds(delay);
            }
            Color color = image.color;
            for (float alpha = 0; alpha < 1; alpha += speed * Time.deltaTime)
            {
                color.a = fadeOut ? alpha : 1 - alpha;
                image.color = color;
                yield return null;
            }
            color.a = fadeOut ? 1 : 0;
            image.color = color;
            onComplete();
        }
    }
}
