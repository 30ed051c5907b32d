/*
 * Makes the walls under a sticker hex travel with the player and puts them back on rewind. Start
 * records the child walls tagged levelWall, with their world pose and scale, in lists of matching
 * index. HandleSticker, called for the hex under a player, either parents those walls to the
 * player or restores the recorded parent, pose and scale.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AssemblyCSharp
{
    public class Sticker : MonoBehaviour
    {
        public ParticleSystem activationParticle;
        public ParticleSystem deactivationParticle;
        public AudioSource activationAudio;
        public AudioSource deactivationAudio;

        /// <summary>
        /// Indexes match across these four lists, which are filled once in Start.
        /// </summary>
        private List<GameObject> stickyWalls;
        private List<Vector3> originalPositions;
        private List<Quaternion> originalRotations;
        private List<Vector3> originalScales;

        void Start()
        {
            stickyWalls = new List<GameObject>();
            foreach (Transform child in this.transform)
            {
                if (child.tag == "levelWall")
                {
                    stickyWalls.Add(child.gameObject);
                }
            }

            originalPositions = new List<Vector3>();
            originalRotations = new List<Quaternion>();
            originalScales = new List<Vector3>();
            foreach (GameObject stickyWall in stickyWalls)
            {
                originalPositions.Add(stickyWall.transform.position);
                originalRotations.Add(stickyWall.transform.rotation);
                originalScales.Add(stickyWall.transform.localScale);
            }
        }

        public static void HandleSticker(Transform playerTransform, bool isRewinding)
        {
            if (Physics.Raycast(playerTransform.position + Vector3.up, Vector3.down, out RaycastHit hit, Mathf.Infinity, LayerMask.GetMask("sticker")))
            {
                Sticker sticker = hit.collider.GetComponent<Sticker>();
                Camera.main.GetComponent<CameraShake>().ShakeCamera(0.1f, 0.1f);

                if (isRewinding)
                {
                    sticker.deactivationAudio.Play();
                    sticker.deactivationParticle.Play();
                }
                else
                {
                    sticker.activationAudio.Play();
                    sticker.activationParticle.Play();
                }

                for (int i = 0; i < sticker.stickyWalls.Count; i++)
                {
                    GameObject stickyWall = sticker.stickyWalls[i];
                    if (isRewinding)
                    {
                        // Reparenting keeps the world pose, then the recorded pose and scale are
                        // set, since localScale may have been adjusted while parented to the
                        // player.
                        stickyWall.transform.SetParent(sticker.transform, true);
                        stickyWall.transform.SetPositionAndRotation(sticker.originalPositions[i], sticker.originalRotations[i]);
                        stickyWall.transform.localScale = sticker.originalScales[i];
                    }
                    else
                    {
                        // Keeping the world pose means the wall does not jump on attach, then
                        // turns with every later flip of the player.
                        stickyWall.transform.SetParent(playerTransform, true);
                    }
                }
            }
        }
    }
}
