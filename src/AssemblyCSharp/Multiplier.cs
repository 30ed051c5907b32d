/*
 * Clones players on multiplier hexes and undoes that during rewind, using a static singleton so
 * the static methods can reach scene data. Awake stores the instance, and InitializeMultipliers
 * must run after it to fill the hex list and the shared audio source. HandleMultiplier adds a
 * player from each free multiplier hex to the caller's list. HandleMultiplierRewind removes a
 * rewinding clone once its tail is gone.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AssemblyCSharp
{
    public class Multiplier : MonoBehaviour
    {
        private static Multiplier instance;

        [SerializeField]
        private ParticleSystem activationParticles;

        [SerializeField]
        private ParticleSystem deactivationParticles;

        [SerializeField]
        private AudioClip activationSFX;

        [SerializeField]
        private AudioClip deactivationSFX;

        private AudioSource audioSource;

        /// <summary>
        /// Multiplier hex objects found under specialHexes; each has a Multiplier in its children
        /// and, as its first child, the player that HandleMultiplier activates.
        /// </summary>
        private List<GameObject> multipliers = new List<GameObject>();

        private void Awake()
        {
            instance = this;
        }


        public static void HandleMultiplier(List<Player> players)
        {
            bool hasPlayerToMultiply = false;
            foreach (Player player in players)
            {
                // Casts down from one unit above the player to hit the hex beneath it; one player
                // on any multiplier triggers every multiplier.
                if (Physics.Raycast(player.transform.position + Vector3.up, Vector3.down, out _, Mathf.Infinity, LayerMask.GetMask("multiplier")))
                {
                    hasPlayerToMultiply = true;
                    break;
                }
            }

            if (hasPlayerToMultiply)
            {
                instance.audioSource.PlayOneShot(instance.activationSFX);
                Camera.main.GetComponent<CameraShake>().ShakeCamera(0.1f, 0.05f);

                foreach (var multiplier in instance.multipliers)
                {
                    multiplier.GetComponentInChildren<Multiplier>().activationParticles.Play();
                    // A hex that already has a player under the ray gets particles but adds no
                    // second player.
                    if (!Physics.Raycast(multiplier.transform.position + Vector3.up, Vector3.down, out _, Mathf.Infinity, LayerMask.GetMask("player")))
                    {
                        GameObject multipliedPlayer = multiplier.transform.GetChild(0).gameObject;
                        multipliedPlayer.SetActive(true);
                        // The loop over players ended before this point, so growing the caller's
                        // list here does not disturb it.
                        players.Add(multipliedPlayer.GetComponent<Player>());
                    }
                }
            }
        }

        public static bool HandleMultiplierRewind(GameObject player)
        {
            RaycastHit hit;
            if (Physics.Raycast(player.transform.position + Vector3.up, Vector3.down, out hit, Mathf.Infinity, LayerMask.GetMask("multiplier")))
            {
                Player p = player.GetComponent<Player>();
                hit.collider.gameObject.GetComponentInChildren<Multiplier>().deactivationParticles.Play();
                instance.deactivationParticles.Play();

                // With no tail left the clone is back on its start hex, so it is dropped from
                // Controller.players and hidden, and true tells RewindPlayer to stop.
                if (p.tailSegments.segments.Count == 0)
                {
                    Controller.players.Remove(p);
                    p.isRewinding = false;
                    player.SetActive(false);
                    return true;
                }

                instance.audioSource.PlayOneShot(instance.deactivationSFX);
            }
            return false;
        }

        public static void InitializeMultipliers()
        {
            foreach (Transform hex in GameObject.Find("specialHexes").transform)
            {
                if (hex.name.Contains("multiplier"))
                {
                    instance.multipliers.Add(hex.gameObject);
                    // Each match overwrites this, so the sound comes from the last multiplier hex
                    // found.
                    instance.audioSource = hex.gameObject.GetComponentInChildren<AudioSource>();
                }
            }
        }
    }
}
