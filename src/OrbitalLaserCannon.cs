/*
 * Plays the final-level cutscene with DOTween. Start records the camera pose, fades out the
 * musicManager ambience and starts endless back-and-forth rotations on the ring, base and solar
 * panels. Controller starts PlayCutscene, which moves the camera and charges the cannon, hides the
 * players, tails and level, snaps the camera back and fades in the picnic images with the laser
 * and flames. When it finishes, Update waits for a click to run ExitOLC. ExitOLC crossfades the
 * audio back and reports completion to LevelManager.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using AssemblyCSharp;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class OrbitalLaserCannon : MonoBehaviour {
    [SerializeField] private Image picnicScene;
    [SerializeField] private Image picnicBackground;
    [SerializeField] private Transform cameraTransform;
    [SerializeField] private GameObject planet;
    [SerializeField] private Transform moveCameraHereTransform;
    [SerializeField] private GameObject levelPieces;
    [SerializeField] private AudioSource music;

    public GameObject Cannon;
    public GameObject Laser;
    public GameObject Earth;
    public GameObject ChargeLightParticle;
    public GameObject Picnic;
    public GameObject PicnicLaser;
    public GameObject ScorchMark;
    public GameObject CandleFlame1;
    public GameObject CandleFlame2;
    public GameObject CandleFlame3;
    public GameObject LaserChargeParticles;
    public GameObject ScreenWipeParticle;
    public GameObject MuzzleFlashParticle;
    public GameObject topRing;
    public GameObject topBase;
    public GameObject solarPanels;

    /// <summary>
    /// Camera pose from Start, restored once the level is hidden.
    /// </summary>
    private Vector3 originalCameraPosition;
    private Vector3 originalCameraRotation;

    /// <summary>
    /// Update accepts the exit click only after the cutscene has completed, and only once.
    /// </summary>
    bool cutsceneActive = false;
    bool cutsceneComplete = false;
    bool exiting = false;

    /// <summary>
    /// The musicManager source is faded to silence at Start; its original volume is kept so that
    /// ExitOLC can restore it.
    /// </summary>
    private AudioSource musicManagerAmbienceSource;
    private float musicManagerAmbientSourceOriginalVolume;

    // Use this for initialization
    void Start() {
        originalCameraPosition = cameraTransform.position;
        originalCameraRotation = cameraTransform.rotation.eulerAngles;

        musicManagerAmbienceSource = GameObject.Find("musicManager").GetComponent<AudioSource>();
        musicManagerAmbientSourceOriginalVolume = musicManagerAmbienceSource.volume;
        musicManagerAmbienceSource.DOFade(0f, 1f);

        // SetLoops(-1, Yoyo) makes these idle motions run back and forth until killed.
        topRing.transform.DOLocalRotate(Vector3.down * 20f, 1f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);
        solarPanels.transform.DOLocalRotate(Vector3.up * 10f, 1f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);
        topBase.transform.DOLocalRotate(Vector3.up * 20f, 1f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);
    }

    public IEnumerator PlayCutscene() {
        cutsceneActive = true;

        music.DOFade(0f, 0.5f);

        // The camera's move and rotation run together over 3.5 s; the callbacks only log.
        cameraTransform.DOMove(moveCameraHereTransform.position, 3.5f).OnComplete(() => {
            Debug.Log("movement complete" + cameraTransform.position + " should be at " + moveCameraHereTransform.position);
        });
        cameraTransform.DORotateQuaternion(moveCameraHereTransform.rotation, 3.5f).OnComplete(() => {
            Debug.Log("rotation complete" + cameraTransform.rotation + " should be at " + moveCameraHereTransform.rotation);
        });

        Cannon.transform.DOShakePosition(0.2f, 0.05f, 1000);

        // The idle loops are killed so that the faster 0.2 s loops replace them; blendable
        // rotations can stack on the same transform.
        topRing.transform.DOKill();
        topBase.transform.DOKill();

        topRing.transform.DOBlendableLocalRotateBy(Vector3.down * 60f, 0.2f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);
        topBase.transform.DOBlendableLocalRotateBy(Vector3.up * 60f, 0.2f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);

        solarPanels.transform.DOKill();
        for (int i = 0; i < solarPanels.transform.childCount; i++) {
            // Panel i turns to i * 120 degrees. SetDelay(i / 2) uses integer division, so panels 0
            // and 1 start at once and panels 2 and 3 after 1 s.
            solarPanels.transform.GetChild(i).DOLocalRotate(Vector3.up * (i * 120), 1f).SetDelay(i / 2);
        }
        topRing.transform.DOLocalMoveY(-1.2f, 0.8f).SetDelay(2f);
        topBase.transform.DOLocalMoveY(1.2f, 0.8f).SetDelay(2f);

        // A stronger shake begins after 1 s and runs for 2 s.
        Cannon.transform.DOShakePosition(2f, 0.4f, 100).SetDelay(1);

        GetComponent<AudioSource>().Play();
        LaserChargeParticles.SetActive(true);
        ChargeLightParticle.SetActive(true);

        yield return new WaitForSeconds(3f);

        // Hides every player's tail segments, the segment beneath it and the player itself before
        // the wipe.
        foreach (Player p in Controller.players) {
            foreach (GameObject segment in p.tailSegments.segments) {
                segment.SetActive(false);
            }
            p.tailSegments.segmentBeneathPlayer.SetActive(false);
            p.gameObject.SetActive(false);
        }
        levelPieces.SetActive(false);

        ScreenWipeParticle.SetActive(true);
        LaserChargeParticles.SetActive(false);
        planet.SetActive(false);

        yield return new WaitForSeconds(0.5f);

        Cannon.SetActive(false);

        // Kills any running camera tween, then uses zero-duration tweens to snap back to the saved
        // pose.
        cameraTransform.DOKill();
        cameraTransform.DOMove(originalCameraPosition, 0f);
        cameraTransform.DORotate(originalCameraRotation, 0f);

        yield return new WaitForSeconds(0.5f);

        picnicScene.DOFade(1f, 1f);
        picnicBackground.DOFade(1f, 1f);

        yield return new WaitForSeconds(2f);

        music.DOFade(1f, 4f);

        yield return new WaitForSeconds(0.2f);

        PicnicLaser.SetActive(true);

        yield return new WaitForSeconds(0.2f);

        // The laser slides 50 units right and 50 down in 0.2 s as the scorch mark appears.
        PicnicLaser.transform.DOMove(PicnicLaser.transform.position + new Vector3(50f, -50f, 0f), 0.2f);
        ScorchMark.SetActive(true);

        // The candle flames light one after another, 0.05 s apart.
        yield return new WaitForSeconds(0.05f);
        CandleFlame1.SetActive(true);
        yield return new WaitForSeconds(0.05f);
        CandleFlame2.SetActive(true);
        yield return new WaitForSeconds(0.05f);
        CandleFlame3.SetActive(true);
        yield return new WaitForSeconds(0.05f);


        music.DOFade(1f, 4f);
        Laser.SetActive(false);
        PicnicLaser.SetActive(false);

        yield return new WaitForSeconds(2f);

        // Stops the cannon's ring and base loops before the exit becomes possible.
        topRing.transform.DOKill();
        topBase.transform.DOKill();

        cutsceneComplete = true;
    }

    private void Update() {
        if (cutsceneActive && cutsceneComplete && !exiting) {
            if (Input.GetMouseButtonDown(0)) {
                StartCoroutine(ExitOLC());
            }
        }
    }

    IEnumerator ExitOLC() {
        // Set first, so that further clicks during the fade do not start a second exit.
        exiting = true;
        music.DOFade(0f, 2f);
        musicManagerAmbienceSource.DOFade(musicManagerAmbientSourceOriginalVolume, 2f);

        // Waits for both 2 s fades before leaving the level as completed.
        yield return new WaitForSeconds(2f);

        LevelManager.OnLevelComplete(true);
    }
}
