/*
 * Drives the hub screen's timed transitions as static coroutines. They share scene objects that
 * InitializeFields caches once, so it must run before any of them. Each transition counts a timer
 * i down from its duration to zero and passes i/duration to Lerp; a call written Lerp(end, start,
 * t) therefore moves the value from start to end. A puzzle round trip runs StartPuzzleEffect into
 * the level, then PuzzleExitedEffect or UnlockNewLevelsEffect on return, and the latter chains the
 * board zoom-out and the console zoom. Several transitions clear LevelManager.inputEnabled while
 * running, so the button callbacks ignore clicks until it is set again.
 */
using System.Collections;
using System.Collections.Generic;
using Steamworks;
using UnityEngine;
using AssemblyCSharp;
using Assets.Pixelation.Scripts;
using UnityEngine.UI;
using DG.Tweening;


/// <summary>
/// One instance is expected. InitializeFields stores it so the static coroutines can reach its
/// serialized prefabs, clips and sprites and can start nested coroutines on it.
/// </summary>
public class HubScreenEffects : MonoBehaviour
{
    // stored at initialization
    public static HubScreenEffects instance;
    /// <summary>
    /// Carries the Pixelation component, and its position is animated when entering a puzzle.
    /// </summary>
    static GameObject mainCamera;

    /// <summary>
    /// The two poses the level board is snapped or interpolated between: zoomInitial is the
    /// collapsed board and zoomFinal the expanded one.
    /// </summary>
    static GameObject zoomInitial;
    static GameObject zoomFinal;
    public static GameObject levelSelect;
    /// <summary>
    /// Disabled while the board is expanded and re-enabled when it collapses.
    /// </summary>
    static Collider levelSelectCollider;
    public static AudioSource audioSource;
    /// <summary>
    /// Low-pass filter on the music object, animated by FadeMusicFilter.
    /// </summary>
    static AudioLowPassFilter musicFilter;

    /// <summary>
    /// Cutoff frequencies in Hz that FadeMusicFilter moves the music filter between.
    /// </summary>
    const float lowPassFilterFadeValue = 2000.0f;
    const float lowPassFilterDefaultValue = 6000.0f;

    /// <summary>
    /// The effect prefabs are instantiated as children of a hex's transform, so they appear at that
    /// hex.
    /// </summary>
    [SerializeField]
    GameObject selectionEffectPrefab;
    [SerializeField]
    GameObject completionEffectPrefab;
    [SerializeField]
    GameObject unlockEffectPrefab;
    [SerializeField]
    AudioClip levelSelectUpSFX;
    [SerializeField]
    AudioClip levelSelectDownSFX;
    public AudioClip consoleActivateSFX;
    public AudioClip consoleDeactivateSFX;
    public AudioClip consoleOpenJournalSFX;
    [SerializeField]
    AudioClip levelCompleteSoundEffect;
    [SerializeField]
    ParticleSystem journalUnlockParticles;
    /// <summary>
    /// UI overlay whose alpha every full-screen fade here animates; its RGB is never changed, only
    /// alpha.
    /// </summary>
    public static Image everythingFade;
    /// <summary>
    /// Alpha 0 while the board is collapsed and backgroundCanvasFadeValue while it is expanded.
    /// </summary>
    static SpriteRenderer backgroundFade;
    /// <summary>
    /// Alpha that backgroundFade reaches when the board expands and that everythingFade reaches
    /// when the console opens.
    /// </summary>
    const float backgroundCanvasFadeValue = 0.78f;
    static SpriteRenderer consoleImage;
    /// <summary>
    /// Swapped with consoleSpriteSelected for 0.1 s to flash the console when it opens.
    /// </summary>
    [SerializeField]
    Sprite consoleSprite;
    [SerializeField]
    Sprite consoleSpriteSelected;

    /// <summary>
    /// Receives the selected level name once StartPuzzleEffect's fade has finished.
    /// </summary>
    public delegate void OnEffectComplete(string selectedLevel);
    /// <summary>
    /// Finds every shared object by scene name, so each named object must exist when this runs.
    /// levelSelect and the zoom poses must be looked up before the board is snapped to zoomInitial,
    /// leaving it collapsed.
    /// </summary>
    public static void InitializeFields(HubScreenEffects that)
    {
        instance = that;
        levelSelect = GameObject.Find("levelSelect");
        mainCamera = GameObject.Find("mainCamera");
        musicFilter = GameObject.Find("musicManager").GetComponent<AudioLowPassFilter>();
        levelSelectCollider = levelSelect.GetComponent<Collider>();
        zoomInitial = GameObject.Find("zoomInitial");
        zoomFinal = GameObject.Find("zoomFinal");
        audioSource = instance.GetComponent<AudioSource>();
        levelSelect.transform.position = zoomInitial.transform.position;
        levelSelect.transform.eulerAngles = zoomInitial.transform.eulerAngles;
        levelSelect.transform.localScale = zoomInitial.transform.localScale;
        consoleImage = GameObject.Find("consoleImage").GetComponent<SpriteRenderer>();
        backgroundFade = GameObject.Find("backgroundFade").GetComponent<SpriteRenderer>();
        everythingFade = GameObject.Find("everythingFade").GetComponent<Image>();

        AdjustComponentsBasedOnScreenResolution();
    }

    static void AdjustComponentsBasedOnScreenResolution()
    {
        // The cast comes before the division; integer division would turn 1920/1080 into 1.
        float aspect = (float)Screen.width/Screen.height;
        // For example, 1024x768 gives 1.33 and gets the wider field of view, while 1920x1080 gives
        // 1.78 and is left as is.
        if (aspect < 1.4)
        {
            Camera.main.fieldOfView = 86;
        }  
    }

    public static IEnumerator SelectLevelEffect(Transform hitInfoTransform)
    {
        // Spawns the selection effect under the clicked hex.
        Instantiate(instance.selectionEffectPrefab, hitInfoTransform);
        LevelSelectHex levelSelectHex = hitInfoTransform.GetComponent<LevelSelectHex>();
        // The current status is saved so the hex can return to it after the 0.2 s highlight.
        LevelSelectHex.LevelStatus oldStatus = levelSelectHex.levelStatus;
        levelSelectHex.UpdateLevelHex(LevelSelectHex.LevelStatus.SELECTED);
        yield return new WaitForSeconds(0.2f);
        levelSelectHex.UpdateLevelHex(oldStatus);
    }
    // Plays the selected effect prefab

    public static IEnumerator StartPuzzleEffect(string selectedLevel, OnEffectComplete onComplete)
    {
        // Input stays off when this finishes; nothing here re-enables it.
        LevelManager.inputEnabled = false;
        yield return new WaitForSeconds(0.3f);
        Vector3 startPosition = new Vector3(0f, 10f, 0f);
        // selectedLevel must name a scene object. The camera ends one unit above it.
        Vector3 endPosition = GameObject.Find(selectedLevel).transform.position + new Vector3(0f, 1f, 0f);
        Pixelation pixelation = mainCamera.GetComponent<Pixelation>();
        float startBlockCount = pixelation.BlockCount;
        // Over 0.5 s both fades reach full alpha and the camera moves from (0,10,0) toward the
        // hex. backgroundFade takes everythingFade's colour, RGB included.
        for (float i = 0.5f; i >= 0; i -= Time.deltaTime)
        {
            Color c = everythingFade.color;
            c.a = 1.0f - i/0.5f; // Interpolate alpha of realtime fade value over time
            everythingFade.color = c;
            backgroundFade.color = c;
            mainCamera.transform.position = Vector3.Lerp(endPosition, startPosition, i/0.5f);
            // Goes linearly from the starting block count at i=0.5 toward 8 as i reaches 0. With a
            // start of 368, i=0.25 gives 0.25*360/0.5+8 = 188.
            pixelation.BlockCount = i * (startBlockCount - 8f)/0.5f + 8f;
            yield return null;
        }
        // The music filter fade is started, not awaited, so onComplete runs at once.
        instance.StartCoroutine(FadeMusicFilter(true));
        onComplete(selectedLevel);
    }
    // Zoom to puzzle scene

    public static void FadeInHubScreen()
    {
        // Input is re-enabled only in the DoFade callback, after the overlay fade ends.
        LevelManager.inputEnabled = false;
        Color c = backgroundFade.color;
        c.a = 0f;
        backgroundFade.color = c;
        levelSelect.SetActive(true);
        // Clears the background tint and shows the board so the hub appears collapsed.
        instance.StartCoroutine(HexUtilities.DoFade(everythingFade, 1f, false, () => { LevelManager.inputEnabled = true; }));
    }

    public static IEnumerator PuzzleExitedEffect()
    {
        // Snaps straight to the expanded-board state (zoomFinal pose, background alpha 0.78, block
        // count 368), which ZoomLevelSelect(true) also ends in. The camera goes back to its hub
        // position.
        instance.StartCoroutine(FadeMusicFilter(false));
        levelSelect.transform.position = zoomFinal.transform.position;
        levelSelect.transform.eulerAngles = zoomFinal.transform.eulerAngles;
        levelSelect.transform.localScale = zoomFinal.transform.localScale;
        Color c = backgroundFade.color;
        c.a = backgroundCanvasFadeValue;
        backgroundFade.color = c;
        mainCamera.transform.position = new Vector3(0f, 10f, 0f);
        mainCamera.GetComponent<Pixelation>().BlockCount = 368;
        // Fades the overlay from alpha 1 to 0 over 0.8 s to reveal the hub.
        for (float i = 0.8f; i >= 0; i -= Time.deltaTime)
        {
            c = everythingFade.color;
            c.a = i/0.8f;
            everythingFade.color = c;
            yield return null;
        }
        LevelManager.inputEnabled = true;
    }
    
    public static IEnumerator AfterOrbitalCutsceneCompleteEffect()
    {
        // Yielding on StartCoroutine waits for the fade to finish before the console opens with
        // the journal entry set by OnLevelComplete.
        yield return instance.StartCoroutine(HexUtilities.DoFade(everythingFade, 1f, false, () => { }));
        yield return ZoomConsoleSelect(ZoomConsoleOptions.LevelComplete, LevelManager.newJournalEntry);

        // The achievement is read first, so it is set only if it is not already held and only when
        // Steam is initialized.
        if (SteamManager.Initialized) {
            bool acquired = false;
            SteamUserStats.GetAchievement("A_GENUINE_ACT_OF_LOVE", out acquired);
            if (!acquired) {
                SteamUserStats.SetAchievement("A_GENUINE_ACT_OF_LOVE");
            }
        }
    }

    public static IEnumerator UnlockNewLevelsEffect()
    {
        // PuzzleExitedEffect re-enables input when it ends, so input is cleared again right after
        // it.
        yield return instance.StartCoroutine(PuzzleExitedEffect());
        LevelManager.inputEnabled = false;
        // The level's hex is found by the scene name, so each puzzle scene must share its hex's
        // name.
        GameObject completedLevel = GameObject.Find(LevelManager.currentScene);
        Instantiate(instance.completionEffectPrefab, completedLevel.transform);
        audioSource.PlayOneShot(instance.levelCompleteSoundEffect);
        completedLevel.GetComponent<LevelSelectHex>().UpdateLevelHex(LevelSelectHex.LevelStatus.SELECTED);
        yield return new WaitForSeconds(0.5f);
        // The sound plays a second time only when this completion unlocks something or finishes
        // the game.
        if (LevelManager.unlockedPuzzles.Count > 0 || LevelManager.solvedPuzzles.Count == LevelManager.NUM_PUZZLES)
        {
            audioSource.PlayOneShot(instance.levelCompleteSoundEffect);
        }
        List<string> levelsToUnlock;
        // On the last solve every solved level, this one included, gets the unlock effect instead
        // of the prerequisite unlocks.
        if (LevelManager.solvedPuzzles.Count == LevelManager.NUM_PUZZLES)
        {
            levelsToUnlock = LevelManager.solvedPuzzles;
        }
        else
        {
            levelsToUnlock = LevelManager.unlockedPuzzles;
        }
        foreach (string levelName in levelsToUnlock)
        {
            GameObject level = GameObject.Find(levelName);
            Instantiate(instance.unlockEffectPrefab, level.transform);
            level.GetComponent<LevelSelectHex>().UpdateLevelHex(LevelSelectHex.LevelStatus.SELECTED);
        }
        yield return new WaitForSeconds(0.5f);
        // Timeline: completion flash, then unlock flashes after 0.5 s, then this hex turns
        // COMPLETED, and 0.5 s later the unlocked hexes turn UNLOCKED. On the last solve that
        // final pass also sets this hex back to UNLOCKED, matching how Awake shows a finished
        // save.
        completedLevel.GetComponent<LevelSelectHex>().UpdateLevelHex(LevelSelectHex.LevelStatus.COMPLETED);
        yield return new WaitForSeconds(0.5f);
        foreach (string levelName in levelsToUnlock)
        {
            GameObject level = GameObject.Find(levelName);
            level.GetComponent<LevelSelectHex>().UpdateLevelHex(LevelSelectHex.LevelStatus.UNLOCKED);
        }
        // Emptied after both loops have used it, so the next completion starts with only its own
        // unlocks.
        LevelManager.unlockedPuzzles.Clear();
        yield return ZoomLevelSelect(false);

        // Waits for the glyph sequence, then flashes the journal particles and opens the console
        // on the new entry.
        yield return Glyphinator.instance.SpawnGlyph();


        instance.journalUnlockParticles.Play();
        audioSource.PlayOneShot(instance.consoleDeactivateSFX);
        yield return new WaitForSeconds(0.3f);
        yield return ZoomConsoleSelect(ZoomConsoleOptions.LevelComplete, LevelManager.newJournalEntry);
    }

    /// <summary>
    /// true expands the board over 0.5 s: background alpha 0→0.78, block count 512→368, board
    /// zoomInitial→zoomFinal. false reverses this over 0.3 s. Halfway through an expand (i=0.25)
    /// alpha is 0.39 and the block count is 440.
    /// </summary>
    public static IEnumerator ZoomLevelSelect(bool toOrFrom)
    {
        LevelManager.inputEnabled = false;
        Pixelation pixelation = mainCamera.GetComponent<Pixelation>();
        pixelation.enabled = true;
        
        if (toOrFrom)
        {
            audioSource.PlayOneShot(instance.levelSelectUpSFX, 0.4f);
        }
        else
        {
            audioSource.PlayOneShot(instance.levelSelectDownSFX, 0.5f);
        }
        
        float transitionTime = toOrFrom ? 0.5f : 0.3f;

        Color color = backgroundFade.color;
        // The last frame stops short of t=0, so the exact end state is applied after the loop.
        for (float i = transitionTime; i >= 0; i -= Time.deltaTime)
        {
            if (toOrFrom)
            {
                color.a = Mathf.Lerp(backgroundCanvasFadeValue, 0f, i/transitionTime);
                pixelation.BlockCount = Mathf.Lerp(368f, 512f, i/transitionTime);
                levelSelect.transform.position = Vector3.Lerp(zoomFinal.transform.position, zoomInitial.transform.position, i/transitionTime);
                levelSelect.transform.eulerAngles = Vector3.Lerp(zoomFinal.transform.eulerAngles, zoomInitial.transform.eulerAngles, i/transitionTime);
                levelSelect.transform.localScale = Vector3.Lerp(zoomFinal.transform.localScale, zoomInitial.transform.localScale, i/transitionTime);
            }
            else
            {
                color.a = Mathf.Lerp(0f, backgroundCanvasFadeValue, i/transitionTime);
                pixelation.BlockCount = Mathf.Lerp(512f, 368f, i/transitionTime);
                levelSelect.transform.position = Vector3.Lerp(zoomInitial.transform.position, zoomFinal.transform.position, i/transitionTime);
                levelSelect.transform.eulerAngles = Vector3.Lerp(zoomInitial.transform.eulerAngles, zoomFinal.transform.eulerAngles, i/transitionTime);
                levelSelect.transform.localScale = Vector3.Lerp(zoomInitial.transform.localScale, zoomFinal.transform.localScale, i/transitionTime);
                
            }
            backgroundFade.color = color;
            yield return null;
        }
        if (toOrFrom)
        {
            color.a = backgroundCanvasFadeValue;
            backgroundFade.color = color;
            pixelation.BlockCount = 368f;
            levelSelect.transform.position = zoomFinal.transform.position;
            levelSelect.transform.eulerAngles = zoomFinal.transform.eulerAngles;
            levelSelect.transform.localScale = zoomFinal.transform.localScale;
            // While the board is expanded the console button and the board collider are disabled;
            // collapsing turns both back on.
            LevelManager.instance.levelSelectExpanded = true;
            StoryConsole.consoleButton.enabled = false;
            levelSelectCollider.enabled = false;
        }
        else
        {
            color.a = 0f;
            backgroundFade.color = color;
            pixelation.BlockCount = 512f;
            levelSelect.transform.position = zoomInitial.transform.position;
            levelSelect.transform.eulerAngles = zoomInitial.transform.eulerAngles;
            levelSelect.transform.localScale = zoomInitial.transform.localScale;
            LevelManager.instance.levelSelectExpanded = false;
            StoryConsole.consoleButton.enabled = true;
            levelSelectCollider.enabled = true;
        }
        LevelManager.inputEnabled = true;
    }
    // Zooms the level board in or out depending on toOrFrom

    public static void ResetLevelSelect()
    {
        // Hides the board in its collapsed pose with pixelation off and the console button
        // disabled. FadeInHubScreen, or a console zoom other than close, shows it again.
        mainCamera.GetComponent<Pixelation>().enabled = false;
        levelSelect.transform.position = zoomInitial.transform.position;
        levelSelect.transform.eulerAngles = zoomInitial.transform.eulerAngles;
        levelSelect.transform.localScale = zoomInitial.transform.localScale;
        levelSelect.SetActive(false);
        StoryConsole.consoleButton.enabled = false;
    }

    public static IEnumerator ZoomConsoleSelect(ZoomConsoleOptions zoomConsoleOptions)
    {
        // Uses a null entry, which only the LevelComplete path reads.
        return ZoomConsoleSelect(zoomConsoleOptions, null);
    }

    /// <summary>
    /// OpenConsole and LevelComplete flash the console sprite, then over 0.2 s raise the overlay
    /// alpha 0→0.78 and slide the expanded console from (0,550) to (0,0). CloseConsole skips the
    /// flash and runs the same slide and fade in reverse.
    /// </summary>
    public static IEnumerator ZoomConsoleSelect(ZoomConsoleOptions zoomConsoleOptions, JournalEntry journalEntry)
    {
        if (LevelManager.playOrbitalCutsceneOnConsoleClose)
        {
            // When the cutscene is pending, input is cleared and stays off through the close,
            // because the cutscene starts at the end.
            LevelManager.inputEnabled = false;
        }
        if (zoomConsoleOptions == ZoomConsoleOptions.OpenConsole)
        {
            LevelManager.instance.consoleExpanded = true;
            audioSource.PlayOneShot(instance.consoleActivateSFX);
            consoleImage.sprite = instance.consoleSpriteSelected;
            yield return new WaitForSeconds(0.1f);
            consoleImage.sprite = instance.consoleSprite;
            yield return new WaitForSeconds(0.2f);
        }
        else if (zoomConsoleOptions == ZoomConsoleOptions.LevelComplete)
        {
            LevelManager.instance.consoleExpanded = true;
            consoleImage.sprite = instance.consoleSpriteSelected;
            yield return new WaitForSeconds(0.1f);
            consoleImage.sprite = instance.consoleSprite;
            yield return new WaitForSeconds(0.2f);
        }
        else if (zoomConsoleOptions == ZoomConsoleOptions.CloseConsole)
        {
            LevelManager.instance.consoleExpanded = false;
            audioSource.PlayOneShot(instance.consoleDeactivateSFX);
        }

        if (zoomConsoleOptions == ZoomConsoleOptions.LevelComplete)
        {
            // LevelComplete first resets the console and hides its buttons before it slides in.
            StoryConsole.ResetConsole();
            StoryConsole.ShowHideButtons(false);
        }

        Vector2 startPosition = new Vector2(0f, 550f);
        Vector2 endPosition = Vector2.zero;

        Color color = everythingFade.color;
        for (float i = 0.2f; i >= 0; i -= Time.deltaTime)
        {
            if (zoomConsoleOptions == ZoomConsoleOptions.CloseConsole)
            {
                color.a = Mathf.Lerp(0f, backgroundCanvasFadeValue, i/0.2f);
                StoryConsole.consoleExpandedButton.GetComponent<RectTransform>().anchoredPosition = Vector2.Lerp(startPosition, endPosition, i/0.2f);
            }
            else
            {
                color.a = Mathf.Lerp(backgroundCanvasFadeValue, 0f, i/0.2f);
                StoryConsole.consoleExpandedButton.GetComponent<RectTransform>().anchoredPosition = Vector2.Lerp(endPosition, startPosition, i/0.2f);
            }
            everythingFade.color = color;
            yield return null;
        }
        // The exact end state is applied because the loop ends before t reaches 0.
        if (zoomConsoleOptions == ZoomConsoleOptions.CloseConsole)
        {
            color.a = 0f;
            StoryConsole.consoleExpandedButton.GetComponent<RectTransform>().anchoredPosition = startPosition;
            StoryConsole.consoleButton.enabled = true;
        }
        else
        {
            color.a = backgroundCanvasFadeValue;
            StoryConsole.consoleExpandedButton.GetComponent<RectTransform>().anchoredPosition = endPosition;
            // Any open path also shows the board, which may have been hidden by ResetLevelSelect.
            levelSelect.SetActive(true);
        }
        everythingFade.color = color;
        if (zoomConsoleOptions == ZoomConsoleOptions.LevelComplete)
        {
            LevelManager.storyConsole.AnimateJournalEntry(journalEntry);
        }
        if (zoomConsoleOptions == ZoomConsoleOptions.CloseConsole && LevelManager.playOrbitalCutsceneOnConsoleClose)
        {
            // The flag is cleared before the fade so the cutscene is started only once, from the
            // DoFade callback.
            LevelManager.playOrbitalCutsceneOnConsoleClose = false;
            instance.StartCoroutine(HexUtilities.DoFade(everythingFade, 1f, true, () => 
            {
                LevelManager.StartScene("OrbitalLaserCannon");
            }));
        }
    }

    public static IEnumerator FadeMusicFilter(bool shouldBecomeNoisy)
    {
        // true lowers the cutoff from 6000 toward 2000 Hz over 1 s; false raises it from 2000
        // toward 6000 Hz over 0.6 s.
        float transitionTime = shouldBecomeNoisy ? 1.0f : 0.6f;
        for (float i = transitionTime; i >= 0; i -= Time.deltaTime)
        {
            if (shouldBecomeNoisy)
            {
                musicFilter.cutoffFrequency = Mathf.Lerp(lowPassFilterFadeValue, lowPassFilterDefaultValue, i/transitionTime);
            }
            else
            {
                musicFilter.cutoffFrequency = Mathf.Lerp(lowPassFilterDefaultValue, lowPassFilterFadeValue, i/transitionTime);
            }
            yield return null;
        }
    }

    /// <summary>
    /// OpenConsole and LevelComplete share the expand animation; CloseConsole reverses it.
    /// </summary>
    public enum ZoomConsoleOptions { OpenConsole, CloseConsole, LevelComplete }
    public delegate void OnZoomComplete(JournalEntry journalEntry);
}
