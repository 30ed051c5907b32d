/*
 * Sets up the hub and tracks puzzle progress. Awake builds the unlock graph by raycasting down
 * from both ends of each board connector to find the level hexes it joins. It then restores solved
 * puzzles from a comma-joined PlayerPrefs string, colours the hexes and initializes
 * HubScreenEffects. Puzzle scenes load additively. OnLevelComplete unloads them, saves progress,
 * queues unlocks in unlockedPuzzles and hands off to a HubScreenEffects coroutine. The static
 * inputEnabled flag gates the button callbacks and is toggled by those coroutines.
 */
using System.Collections.Generic;
using UnityEngine;
using AssemblyCSharp;
using UnityEngine.SceneManagement;
using Steamworks;

public class LevelManager : MonoBehaviour
{
    /// <summary>
    /// Filled by OnLevelComplete, then shown and cleared by UnlockNewLevelsEffect.
    /// </summary>
    public static List<string> unlockedPuzzles = new List<string>();

    /// <summary>
    /// Set by OnLevelComplete before the console zoom that animates it.
    /// </summary>
    public static JournalEntry newJournalEntry = null;

    public static LevelManager instance;
    public static StoryConsole storyConsole;
    public static bool inputEnabled;

    // Maps each puzzle level to the levels it unlocks
    private static Dictionary<string, List<string>> puzzlePrerequisites = new Dictionary<string, List<string>>();
 
    /// <summary>
    /// Kept in solve order. Position i matches journal entry i, since UnlockNewEntry is called with
    /// the count before each add.
    /// </summary>
    public static List<string> solvedPuzzles;
    
    /// <summary>
    /// Name of the additively loaded scene, also used to find that level's hex.
    /// </summary>
    public static string currentScene;

    public static bool playOrbitalCutsceneOnConsoleClose;

    public static float volume;
    public const int NUM_PUZZLES = 37;

    public static GameObject container;
    public static GameObject levelSelectExpandedButton;
    public static GameObject deselectButton;

    // Tweakable unity properties
    public Material levelCompleted;
    public Material levelUnlocked;
    public Material levelLocked;
    public Material levelSelected;

    public bool levelSelectExpanded;
    public bool consoleExpanded;

    /// <summary>
    /// The order matters: the story console is set up before its content loads, and
    /// HubScreenEffects is initialized last, after the hexes have their status.
    /// </summary>
    void Awake()
    {
        instance = this;
        container = GameObject.Find("container");
        StoryConsole.InitializeFields();
        storyConsole = instance.GetComponent<StoryConsole>();
        storyConsole.LoadStoryContent();

        GameObject levelConnectors = GameObject.Find("levelConnectors");

        // Loops through the connection names on the puzzle selection board and records their names
        foreach (Transform levelConnector in levelConnectors.transform)
        {
            // Child 0 and child 1 are a connector's ends. The hex hit below child 0 unlocks the
            // hex hit below child 1.
            Transform prev = levelConnector.GetChild(0);
            Transform next = levelConnector.GetChild(1);

            RaycastHit hit;
            Physics.Raycast(prev.position, Vector3.down, out hit);
            string prevLevelName = hit.collider.name;
            Physics.Raycast(next.position, Vector3.down, out hit);
            string nextLevelName = hit.collider.name;

            if (!puzzlePrerequisites.ContainsKey(prevLevelName))
            {
                puzzlePrerequisites.Add(prevLevelName, new List<string>());
            }
            puzzlePrerequisites[prevLevelName].Add(nextLevelName);
        }
        
        levelConnectors.SetActive(false);
        foreach (Transform level in GameObject.Find("levels").transform){
            level.GetComponent<LevelSelectHex>().InitializeMaterial();
        }

        playOrbitalCutsceneOnConsoleClose = false;

        
        string solvedPuzzlesStr = PlayerPrefs.GetString("solvedPuzzles");
        solvedPuzzles = new List<string>();
         // On start, fetch the previous state from PlayerPrefs
        if (solvedPuzzlesStr.Length > 0)
        {
            solvedPuzzles.AddRange(solvedPuzzlesStr.Split(','));

            // For a save "A,B", A gets entry 0, turns COMPLETED and unlocks its successors, then B
            // gets entry 1. A successor solved later in the list is overwritten to COMPLETED on
            // its turn; the status check keeps one solved earlier from dropping back to UNLOCKED.
            for (int i = 0; i < solvedPuzzles.Count; i++)
            {
                string levelName = solvedPuzzles[i];
                StoryConsole.UnlockNewEntry(i);
                GameObject levelHex = GameObject.Find(levelName);

                if (levelHex == null)
                {
                    // A saved name with no matching hex makes Awake call the erase handler and
                    // return before the rest of Awake runs.
                    storyConsole.OnConfirmEraseDataClicked();
                    return;
                }

                // On a finished save every hex shows UNLOCKED rather than COMPLETED.
                if (solvedPuzzles.Count == NUM_PUZZLES)
                {
                    levelHex.GetComponent<LevelSelectHex>().UpdateLevelHex(LevelSelectHex.LevelStatus.UNLOCKED);
                }
                else
                {
                    levelHex.GetComponent<LevelSelectHex>().UpdateLevelHex(LevelSelectHex.LevelStatus.COMPLETED);
                    
                    // Display any newly Obtained puzzles
                    if (puzzlePrerequisites.ContainsKey(levelName))
                    {
                        foreach (var nextLevelName in puzzlePrerequisites[levelName])
                        {   
                            var nextLevelHex = GameObject.Find(nextLevelName).GetComponent<LevelSelectHex>();

                            if (nextLevelHex.levelStatus != LevelSelectHex.LevelStatus.COMPLETED)
                            {
                                nextLevelHex.UpdateLevelHex(LevelSelectHex.LevelStatus.UNLOCKED); 
                            }                                                         
                        }  
                    }                 
                }
            }
        }

        if (solvedPuzzles.Count == NUM_PUZZLES)
        {
            // A finished save also unlocks the extra entry at index 37.
            StoryConsole.UnlockNewEntry(NUM_PUZZLES);
        }

        HubScreenEffects.InitializeFields(instance.GetComponent<HubScreenEffects>());
    }

    // OnStart, Configure game scene depending on state of previous play sessions
    void Start()
    {
        // A save with progress goes straight to the hub. A new player gets the Intro scene loaded
        // on top with the music filter lowered.
        if (solvedPuzzles.Count > 0)
        {
            HubScreenEffects.FadeInHubScreen();
            instance.StartCoroutine(HubScreenEffects.FadeMusicFilter(false));
        }
        else
        {
            currentScene = "Intro";
            SceneManager.LoadSceneAsync(currentScene, LoadSceneMode.Additive);
            SceneManager.sceneLoaded += OnSceneLoaded;

            instance.StartCoroutine(HubScreenEffects.FadeMusicFilter(true));
        }
    }
    #region Button Callbacks
    /// <summary>
    /// The expanded board is closed before the console when both flags are set.
    /// </summary>
    public void OnDeselectButtonClicked()
    {
        if (inputEnabled)
        {
            if (levelSelectExpanded)
            {
                instance.StartCoroutine(HubScreenEffects.ZoomLevelSelect(false));
            }
            else if (consoleExpanded)
            {
                instance.StartCoroutine(HubScreenEffects.ZoomConsoleSelect(HubScreenEffects.ZoomConsoleOptions.CloseConsole));
            }
        }
    }

    public void OnConsoleClicked()
    {
        if (inputEnabled)
        {
            instance.StartCoroutine(HubScreenEffects.ZoomConsoleSelect(HubScreenEffects.ZoomConsoleOptions.OpenConsole));
        }
    }

    public void OnLevelSelectButtonClicked()
    {
        if (inputEnabled)
        {
            instance.StartCoroutine(HubScreenEffects.ZoomLevelSelect(true));
        }
    }
    #endregion

    public static void StartScene(string sceneName)
    {
        SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
        currentScene = sceneName;
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    /// <summary>
    /// Hides the hub and makes the loaded scene active so objects created afterwards belong to it.
    /// </summary>
    static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        container.SetActive(false);
        SceneManager.SetActiveScene(scene);
    }

    public static void OnLevelComplete(bool didComplete)
    {
        // Unloads the puzzle and brings the hub back with input off until an effect coroutine
        // re-enables it.
        SceneManager.UnloadSceneAsync(currentScene);
        inputEnabled = false;
        container.SetActive(true);
        if (currentScene == "OrbitalLaserCannon")
        {
            newJournalEntry = StoryConsole.UnlockNewEntry(solvedPuzzles.Count);
            instance.StartCoroutine(HubScreenEffects.AfterOrbitalCutsceneCompleteEffect());
            return;
        }
        else if (!didComplete || solvedPuzzles.Count == NUM_PUZZLES)
        { 
            instance.StartCoroutine(HubScreenEffects.PuzzleExitedEffect());
            return;
        }

        // Checked before this solve is added, so the achievement comes with the 15th solved
        // puzzle.
        if (solvedPuzzles.Count == 14)
        {
            if (SteamManager.Initialized) {
                bool acquired = false;
                SteamUserStats.GetAchievement("SLIME_BABY", out acquired);
                if (!acquired) {
                    SteamUserStats.SetAchievement("SLIME_BABY");
                }
            }
        }

        newJournalEntry = StoryConsole.UnlockNewEntry(solvedPuzzles.Count);
        // A replayed puzzle never gets here: Controller.ExitLevel reports one already in
        // solvedPuzzles as not completed.
        solvedPuzzles.Add(currentScene);
        // Progress is saved right away as the comma-joined list that Awake splits.
        PlayerPrefs.SetString("solvedPuzzles", string.Join(",", solvedPuzzles.ToArray()));

        if (puzzlePrerequisites.ContainsKey(currentScene))
        {
            foreach (string unlockedPuzzle in puzzlePrerequisites[currentScene])
            {
                unlockedPuzzles.Add(unlockedPuzzle);
            }
        }

        // Reaching 37 with this solve makes the next console close start the cutscene.
        if (solvedPuzzles.Count == NUM_PUZZLES)
        {
            playOrbitalCutsceneOnConsoleClose = true;
        }
        instance.StartCoroutine(HubScreenEffects.UnlockNewLevelsEffect());
    }
}
