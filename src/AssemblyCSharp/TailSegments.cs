/*
 * Builds and shows a player's tail: a head segment that follows the player, plus a list of body
 * segments, oldest first, with the newest nearest the player. Each segment prefab holds several
 * child models, and SetModelAndRotation enables the one whose tag fits the path through that hex
 * and turns the segment to match. Body segments are added with AddSegmentToTail, and DeleteSegment
 * removes the newest during rewinds.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AssemblyCSharp
{
    public class TailSegments : MonoBehaviour
    {
        public GameObject playerTailPrefab;
        public GameObject segmentBeneathPlayer;

        public List<GameObject> segments = new List<GameObject>();

        public void InitializeSegmentBeneathPlayer(Vector3 location)
        {
            segmentBeneathPlayer = CreateSegment(location, "head");
            // The head's collider is off so tail raycasts from IsHexAvailable and Shooter do not
            // find it under the player.
            segmentBeneathPlayer.GetComponent<Collider>().enabled = false;
            UpdateSegmentBeneathPlayer(0);
        }

        private GameObject CreateSegment(Vector3 location, string name)
        {
            GameObject segment = Instantiate(playerTailPrefab, new Vector3(location.x, 0.2f, location.z), Quaternion.identity);
            segment.name = name;
            return segment;
        }

        private void SetModelAndRotation(GameObject segment, int afterIndex, int beforeIndex)
        {
            string modelTag;
            int modelRotation;
            // afterIndex points out of the segment and beforeIndex back to the newest body
            // segment, or is -1 when there is none; the checks below treat indices as 0 to 5
            // around the hex.
            if (segments.Count == 0 || Shooter.IsShotCatcherAtLocation(segment.transform.position, segments[segments.Count - 1].transform.position))
            {
                modelTag = "startTail";
                modelRotation = afterIndex;
            }
            else if (Shooter.IsShooterAtLocation(segment.transform.position))
            {
                modelTag = "startTail";
                modelRotation = HexUtilities.GetNearest60DegreeAngle(segments[segments.Count - 1].transform.position - segment.transform.position, false);
            }
            else if (Mathf.Abs(afterIndex - beforeIndex) == 3)
            {
                modelTag = "straightTail";
                modelRotation = afterIndex;
            }
            else if (Mathf.Abs(afterIndex - beforeIndex) == 1 || Mathf.Abs(afterIndex - beforeIndex) == 5)
            {
                modelTag = "sharpRightTail";
                int max = Mathf.Max(afterIndex, beforeIndex);
                if (max == 5 && Mathf.Min(afterIndex, beforeIndex) == 0)
                {
                    max = 0;
                }
                modelRotation = max;
            }
            else
            {
                // Differences of 2 or 4 remain; for example after 1 and before 3 gives rotation 3,
                // and the wrap pairs 5/1 and 4/0 map to 1 and 0.
                modelTag = "rightTail";
                int max = Mathf.Max(afterIndex, beforeIndex);
                if (max == 5 && Mathf.Min(afterIndex, beforeIndex) == 1)
                {
                    max = 1;
                }
                else if (max == 4 && Mathf.Min(afterIndex, beforeIndex) == 0)
                {
                    max = 0;
                }
                modelRotation = max;
            }

            foreach (Transform child in segment.transform)
            {
                Renderer childRenderer = child.GetComponent<Renderer>();
                childRenderer.enabled = childRenderer.tag == modelTag;
            }
            // Rotation 3 gives a yaw of 180 - 180 = 0 degrees; rotation 0 gives 180.
            segment.transform.eulerAngles = new Vector3(0, 180 - 60 * modelRotation, 0);
        }

        public void UpdateSegmentBeneathPlayer(int angleIndex)
        {
            // Re-enables the root renderer that HideSegmentBeneathPlayer turned off;
            // SetModelAndRotation then sets the child models.
            segmentBeneathPlayer.GetComponent<Renderer>().enabled = true;
            int previousAngleIndex = segments.Count > 0 ? HexUtilities.GetNearest60DegreeAngle(segments[segments.Count - 1].transform.position - segmentBeneathPlayer.transform.position, false) : -1;
            SetModelAndRotation(segmentBeneathPlayer, angleIndex, previousAngleIndex);
        }

        public void AddSegmentToTail(Vector3 playerPosition, Vector3 position)
        {
            GameObject segment = CreateSegment(position, "body");

            int angleIndex = HexUtilities.GetNearest60DegreeAngle(playerPosition - position, false);
            int previousAngleIndex = segments.Count > 0 ? HexUtilities.GetNearest60DegreeAngle(segments[segments.Count - 1].transform.position - position, false) : -1;
            SetModelAndRotation(segment, angleIndex, previousAngleIndex);

            segments.Add(segment);
        }

        public void MoveSegmentBeneathPlayer(Vector3 playerPosition)
        {
            if (segmentBeneathPlayer != null)
            {
                segmentBeneathPlayer.transform.position = new Vector3(playerPosition.x, 0.2f, playerPosition.z);
            }
        }

        public void HideSegmentBeneathPlayer()
        {
            Renderer[] renderers = segmentBeneathPlayer.GetComponentsInChildren<Renderer>();
            for (int i = 0; i < renderers.Length; i++)
            {
                renderers[i].enabled = false;
            }
        }

        public void DeleteSegment()
        {
            // Needs at least one body segment, since index -1 throws.
            GameObject segment = segments[segments.Count - 1];
            segments.RemoveAt(segments.Count - 1);
            Destroy(segment);
        }
        
        public bool IsHexAvailable(Vector3 origin)
        {
            // With no body segments every hex counts as free.
            if (segments.Count == 0)
            {
                return true;
            }

            return !Physics.Raycast(origin + Vector3.up, Vector3.down, out _, Mathf.Infinity, LayerMask.GetMask("tail"));
        }
    }
}
