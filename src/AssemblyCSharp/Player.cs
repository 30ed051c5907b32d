/*
 * Drives one hex-rolling player piece whose every move is a half-turn flip about a hex edge, after
 * which the pose is snapped to the grid and stored as the reset pose. InitiatePlayerMove records
 * that pose, moves the head segment under the player and hands off to Shooter. RewindPlayer walks
 * the piece back along its tail one flip at a time, deleting segments and consulting Sticker and
 * Multiplier at each hex. GetValidAdjacentHexes reports which neighbours can be entered from the
 * stored pose.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;

namespace AssemblyCSharp
{
    public class Player : MonoBehaviour
    {
        public TailSegments tailSegments;
        public GameObject landEffect;
        public GameObject errorEffect;
        public ParticleSystem errorParticle;
        public AudioSource errorAudio;
        public GameObject levelCompleteEffect;
        public GameObject rewindDurationEffect;
        public GameObject rewindCompleteEffect;
        public ParticleSystem playerActiveEffect;
        public ParticleSystem flipEffect;

        public bool isFlipping;
        public bool isRewinding;
        public bool isShooting;

        /// <summary>
        /// Pose before the current flip; FlipPlayer restores it and then applies an exact
        /// half-turn, so frame timing cannot leave the piece off by a fraction of a degree.
        /// </summary>
        private Vector3 resetAngle;
        public Vector3 resetTilePosition;

        private CameraShake camShake;
        private SoundRandomizer soundRandomizer;
        private ParticleSystem landingParticles;

        void Start()
        {
            tailSegments.InitializeSegmentBeneathPlayer(this.transform.position);

            camShake = Camera.main.GetComponent<CameraShake>();
            soundRandomizer = landEffect.GetComponent<SoundRandomizer>();
            landingParticles = landEffect.GetComponent<ParticleSystem>();
        }

        public void ResetPlayerMovement()
        {
            this.transform.position = resetTilePosition;
            this.transform.eulerAngles = resetAngle;
        }

        public void InitiatePlayerMove()
        {
            resetTilePosition = this.transform.position;
            resetAngle = this.transform.eulerAngles;
            tailSegments.MoveSegmentBeneathPlayer(this.transform.position);
            Shooter.HandleShooter(this);
        }

        public IEnumerator RewindPlayer(int stepsToMove, Vector3 clickedSegmentPosition)
        {
            GameObject activeRewindEffect = null;

            isRewinding = true;
            tailSegments.HideSegmentBeneathPlayer();
            if (this.gameObject.name == "player")
            {
                camShake.ShakeCamera(0.1f, 0.1f);
                activeRewindEffect = Instantiate(rewindDurationEffect, clickedSegmentPosition, Quaternion.Euler(Vector3.zero));
            }
            // A new step starts only when no flip is running; FlipPlayer sets isFlipping before
            // its first yield, so the next frame waits.
            while (stepsToMove > 0)
            {
                if (!isFlipping)
                {
                    Sticker.HandleSticker(this.transform, true);
                    if (Multiplier.HandleMultiplierRewind(this.gameObject))
                    {
                        break;
                    }

                    // The newest tail segment is the hex the piece came from, so the piece flips
                    // back onto it.
                    Vector3 destination = tailSegments.segments[tailSegments.segments.Count - 1].transform.position;

                    HexUtilities.CalculateJump(this.transform.position, destination, out int directionIndex, out Vector3 pivotPoint);

                    StartCoroutine(FlipPlayer(180, directionIndex, pivotPoint, () =>
                    {
                        tailSegments.DeleteSegment();
                        resetTilePosition = this.transform.position;
                        resetAngle = this.transform.eulerAngles;
                        // The lambda reads stepsToMove when the flip lands, after the decrement
                        // below; in a 3-step rewind only the third flip sees 0 and finishes by
                        // rebuilding the head segment and calling InitiatePlayerMove.
                        if (stepsToMove == 0)
                        {
                            isRewinding = false;
                            tailSegments.UpdateSegmentBeneathPlayer(directionIndex);
                            InitiatePlayerMove();
                        }
                    }));

                    stepsToMove--;
                }
                yield return null;
            }
            // The loop ends as soon as the last flip starts, so the completion effect can appear
            // before that flip lands.
            if (activeRewindEffect != null)
            {
                Instantiate(rewindCompleteEffect, activeRewindEffect.transform.position, Quaternion.Euler(Vector3.zero));
                Destroy(activeRewindEffect, 0.1f);
            }
        }

        public delegate void DoAfterFlip();

        public IEnumerator FlipPlayer(float angle, int directionIndex, Vector3 pivotPoint, DoAfterFlip doAfterFlip)
        {
            isFlipping = true;
            flipEffect.Play();
            for (float time = 0; time < HexUtilities.FLIP_SPEED; time += Time.deltaTime)
            {
                // Turns by this frame's share of the angle: with FLIP_SPEED 0.5 and a 0.02 s
                // frame, 0.02 / 0.5 * 180 = 7.2 degrees.
                this.transform.RotateAround(pivotPoint, HexUtilities.rotationAxes[directionIndex], Time.deltaTime / HexUtilities.FLIP_SPEED * angle);
                yield return null;
            }
            // The looped turn can overshoot, so the pose is reset and the half-turn applied in one
            // call; the angle argument only shapes the animation.
            ResetPlayerMovement();
            this.transform.RotateAround(pivotPoint, HexUtilities.rotationAxes[directionIndex], 180);
            SnapPlayerToValidPosition();
            landingParticles.Play();
            soundRandomizer.PlaySound();
            doAfterFlip();
            isFlipping = false;
        }

        private void SnapPlayerToValidPosition()
        {
            float snappedX = HexUtilities.GetNearestValidLocation(this.transform.position.x, Mathf.Sqrt(3) / 2);
            float snappedZ = HexUtilities.GetNearestValidLocation(this.transform.position.z, 0.5f);

            float snappedPitch = HexUtilities.GetNearestValidLocation(this.transform.eulerAngles.x, 60);
            float snappedYaw = HexUtilities.GetNearestValidLocation(this.transform.eulerAngles.y, 60);
            float snappedRoll = HexUtilities.GetNearestValidLocation(this.transform.eulerAngles.z, 60);

            // Height is fixed at 0.4, while each coordinate and Euler angle goes to
            // GetNearestValidLocation with its grid step: sqrt(3)/2 on x, 0.5 on z, 60 degrees for
            // angles.
            this.transform.position = new Vector3(snappedX, 0.4f, snappedZ);
            this.transform.eulerAngles = new Vector3(snappedPitch, snappedYaw, snappedRoll);
        }

        public bool[] GetValidAdjacentHexes()
        {
            // A direction stays valid only if every check passes: no wall within one step, some
            // collider under the target, no shooter there whose catchers are all blocked, and no
            // player there; all checks start from the stored pose, not the mid-flip transform.
            bool[] validDirections = new[] { true, true, true, true, true, true };

            for (int directionIndex = 0; directionIndex < validDirections.Length; directionIndex++)
            {
                validDirections[directionIndex] &= IsFreeOfWalls(resetTilePosition, HexUtilities.movementDeltas[directionIndex]);
                validDirections[directionIndex] &= IsTileAtLocation(resetTilePosition + HexUtilities.movementDeltas[directionIndex]);
                validDirections[directionIndex] &= !Shooter.IsShooterWithNoCatchersAtLocation(resetTilePosition + HexUtilities.movementDeltas[directionIndex]);
                validDirections[directionIndex] &= !IsPlayerAtLocation(resetTilePosition + HexUtilities.movementDeltas[directionIndex]);
            }
            return validDirections;
        }

        private static bool IsFreeOfWalls(Vector3 position, Vector3 direction)
        {
            // True means no wall within one hex step, sqrt(3).
            return !Physics.Raycast(position, direction, Mathf.Sqrt(3), LayerMask.GetMask("wall"));
        }

        private static bool IsTileAtLocation(Vector3 location)
        {
            // No layer mask is given, so any collider under the point counts as a tile.
            return Physics.Raycast(location + Vector3.up, Vector3.down);
        }

        private static bool IsPlayerAtLocation(Vector3 location)
        {
            return Physics.Raycast(location + Vector3.up, Vector3.down, Mathf.Infinity, LayerMask.GetMask("player"));

        }
    }
}
