/*
 * Launches a player from a shooter hex to the nearest free catcher along the shooter's right axis.
 * Start collects and sorts those catchers once. HandleShooter, run from Player.InitiatePlayerMove,
 * starts the flip; when it lands it adds a tail segment on the shooter hex, checks for a win and
 * calls InitiatePlayerMove again, so a catcher that sits on a shooter chains another shot. The
 * static location helpers let move validation and tail drawing query shooters and catchers under a
 * point.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AssemblyCSharp
{
    public class Shooter : MonoBehaviour
    {
        public ParticleSystem shooterActivationEffect;
        public AudioSource shootSFX;
        public GameObject CatcherActivationEffect;

        /// <summary>
        /// Catcher objects, the parents of the hit colliders, nearest first; this order lets
        /// GetNearestCatcher return the first free one.
        /// </summary>
        public List<GameObject> sortedValidCatchers;

        void Start()
        {
            foreach (RaycastHit hit in Physics.RaycastAll(this.transform.position, this.transform.right, Mathf.Infinity, LayerMask.GetMask("catcher")))
            {
                sortedValidCatchers.Add(hit.transform.parent.gameObject);
            }

            sortedValidCatchers.Sort(new SortByNearest(this.transform.position));
        }

        public static void HandleShooter(Player player)
        {
            if (Physics.Raycast(player.transform.position + Vector3.up, Vector3.down, out RaycastHit hit, Mathf.Infinity, LayerMask.GetMask("shooter")))
            {
                Shooter shooter = hit.collider.GetComponent<Shooter>();
                GameObject catcher = shooter.GetNearestCatcher();
                if (catcher != null)
                {
                    player.isShooting = true;
                    shooter.shooterActivationEffect.Play();
                    shooter.shootSFX.Play();
                    Camera.main.GetComponent<CameraShake>().ShakeCamera(0.1f, 0.2f);

                    HexUtilities.CalculateJump(shooter.transform.position, catcher.transform.position, out int directionIndex, out Vector3 pivotPoint);
                    TailSegments tailSegments = player.tailSegments;
                    // The head segment is pointed toward the catcher before the flip, since the
                    // player leaves the shooter hex in that direction.
                    tailSegments.UpdateSegmentBeneathPlayer(directionIndex);
                    shooter.StartCoroutine(player.FlipPlayer(180, directionIndex, pivotPoint, () =>
                    {
                        // The new segment sits on the shooter hex facing the catcher, so a later
                        // rewind flips the player back onto the shooter.
                        tailSegments.AddSegmentToTail(catcher.transform.position, shooter.transform.position);
                        Controller.CheckForWinCondition();

                        Instantiate(shooter.CatcherActivationEffect, catcher.transform.position, Quaternion.identity);
                        Camera.main.GetComponent<CameraShake>().ShakeCamera(0.1f, 0.3f);
                        // Runs only after landing, so the reset pose becomes the catcher hex
                        // before any further shooter check.
                        player.InitiatePlayerMove();
                        player.isShooting = false;
                    }));
                }
            }
        }

        public GameObject GetNearestCatcher()
        {
            foreach (GameObject catcher in sortedValidCatchers)
            {
                // A catcher is free when neither a tail segment nor a player lies under it; null
                // is returned when every catcher is blocked.
                if (!Physics.Raycast(catcher.transform.position + Vector3.up, Vector3.down, out _, Mathf.Infinity, LayerMask.GetMask("tail")) &&
                        !Physics.Raycast(catcher.transform.position + Vector3.up, Vector3.down, out _, Mathf.Infinity, LayerMask.GetMask("player")))
                {
                    return catcher;
                }
            }
            return null;
        }

        private class SortByNearest : IComparer<GameObject>
        {
            Vector3 shooterPosition;
            public SortByNearest(Vector3 shooterPosition)
            {
                this.shooterPosition = shooterPosition;
            }
            public int Compare(GameObject a, GameObject b)
            {
                if (a == b)
                {
                    return 0;
                }

                float aDistance = (shooterPosition - a.transform.position).magnitude;
                float bDistance = (shooterPosition - b.transform.position).magnitude;

                // Equal distances give -1, not 0; only identical objects compare as equal.
                return aDistance - bDistance > 0 ? 1 : -1;
            }
        }

        public static bool IsShooterAtLocation(Vector3 position)
        {
            return GetShooterAtLocation(position) != null;
        }

        public static Shooter GetShooterAtLocation(Vector3 position)
        {
            if (!Physics.Raycast(position + Vector3.up, Vector3.down, out RaycastHit hit, Mathf.Infinity, LayerMask.GetMask("shooter")))
            {
                return null;
            }
            else
            {
                return hit.collider.GetComponent<Shooter>();
            }
        }

        public static GameObject GetCatcherAtLocation(Vector3 position)
        {
            if (!Physics.Raycast(position + Vector3.up, Vector3.down, out RaycastHit hit, Mathf.Infinity, LayerMask.GetMask("catcher")))
            {
                return null;
            }
            else
            {
                return hit.transform.parent.gameObject;
            }
        }

        /// <summary>
        /// Player.GetValidAdjacentHexes rejects a hex where this is true, meaning a shooter whose
        /// catchers are all blocked by tail or player.
        /// </summary>
        public static bool IsShooterWithNoCatchersAtLocation(Vector3 position)
        {
            if (Physics.Raycast(position + Vector3.up, Vector3.down, out RaycastHit hit, Mathf.Infinity, LayerMask.GetMask("shooter"))
                && hit.collider.GetComponent<Shooter>().GetNearestCatcher() == null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks only that a catcher lies under one point and a shooter under the other, not that
        /// the two belong together.
        /// </summary>
        public static bool IsShotCatcherAtLocation(Vector3 position, Vector3 possibleShooterPosition)
        {
            return Physics.Raycast(position + Vector3.up, Vector3.down, out _, Mathf.Infinity, LayerMask.GetMask("catcher")) &&
                Physics.Raycast(possibleShooterPosition + Vector3.up, Vector3.down, out _, Mathf.Infinity, LayerMask.GetMask("shooter"));
        }
    }
}
