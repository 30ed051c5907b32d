/*
 * Runs the hex puzzle level. Mouse drags, clicks or SolutionFinder moves tilt the players around a
 * hex edge, and once the tilt passes a threshold each player's flip coroutine finishes the move.
 * Start fades the screen in and only then enables movement. Static state (players, totalAngle,
 * mouseStartPosition, previousDirectionIndex) links Update, BeginPlayerMovements and
 * AfterFlipComplete across frames. A direction is used only when every player can take it;
 * otherwise an error effect shows. After each finished flip, tails grow and the win check compares
 * covered tiles with the level's hex count; clicking a tail rewinds the players, and ExitLevel
 * fades out and reports the result to LevelManager.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using AssemblyCSharp;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class Controller : MonoBehaviour {
    #region Variables
    /// <summary>
    /// Degrees of accumulated tilt past which the move is committed and FlipPlayer turns the
    /// remaining 180 minus totalAngle degrees.
    /// </summary>
    const float FLIPPING_POINT = 40f;
    /// <summary>
    /// Degrees of tilt per pixel that the drag length grows between frames.
    /// </summary>
    const float MOUSE_SENSITIVITY = 4f;
    /// <summary>
    /// Per-frame tilt is clamped to plus or minus this many degrees.
    /// </summary>
    const float MAXIMUM_ANGLE_CHANGE = 20f;
    /// <summary>
    /// A press and release within this many seconds counts as a click rather than a drag.
    /// </summary>
    const float MOUSE_CLICK_SPEED = 0.2f;
    /// <summary>
    /// Minimum seconds between two error effects while dragging.
    /// </summary>
    const float ERROR_EFFECT_SPEED = 0.15f;
    /// <summary>
    /// A drag has to travel this many pixels before a blocked direction shows the error effect.
    /// </summary>
    const float ERROR_TRIGGER_MOUSE_SENSITIVITY = 150f;
    const float FADE_SPEED = 1f;
    /// <summary>
    /// Clicks closer than this many pixels to the first player's screen position do not start a
    /// move.
    /// </summary>
    const float MINIMUM_PLAYER_MOVEMENT_CLICK_DISTANCE = 40f;

    /// <summary>
    /// Direction index used on the previous movement frame; starts at -1 so that the first chosen
    /// direction differs from it and resets movement.
    /// </summary>
    static int previousDirectionIndex = -1;
    /// <summary>
    /// Set in Start so that the static ExitLevel has a MonoBehaviour to run its fade coroutine on.
    /// </summary>
    private static Controller instance;

    public static List<Player> players;

    /// <summary>
    /// Screen position captured by InitiatePlayerMovements; a drag's direction and length are
    /// measured from here.
    /// </summary>
    private static Vector3 mouseStartPosition;
    /// <summary>
    /// Drag offset from the previous frame; tilt per frame comes from how much the drag length
    /// changed since then.
    /// </summary>
    private static Vector3 previousMouseDelta;
    /// <summary>
    /// Tilt in degrees accumulated for the current move, kept at or above zero.
    /// </summary>
    private static float totalAngle = 0f;
    /// <summary>
    /// Child count of the "hexes" object, used as the number of tiles that must be covered to win.
    /// </summary>
    public static int levelHexCount;

    private static float timeForErrorEffect;
    /// <summary>
    /// Holds the Time.time of the last press, not an elapsed time.
    /// </summary>
    private static float timeSinceMouseDown;
    /// <summary>
    /// True after the first back-button click; a second click then leaves the level.
    /// </summary>
    private static bool backButtonConfirm;
    /// <summary>
    /// True while fading in or out; blocks movement input and the back button.
    /// </summary>
    private static bool isLevelTransitioning;
    private static Animator backButtonAnimator;
    private static GameObject fadeCanvas;

    public static bool autoSolve = false;
    private static bool isFinalCutsceneLevel;
    #endregion

    #region Core Methods
    void Start() {
        // Stored before anything else so that ExitLevel can start coroutines through it.
        instance = this;

        for (int i = 0; i < GameObject.Find("globalEffects").transform.childCount; i++) {
            GameObject.Find("globalEffects").transform.GetChild(i).gameObject.SetActive(true);
        }

        // The back button is optional, so its animator is only looked up when the object exists.
        if (GameObject.Find("backButtonImage")) {
            backButtonAnimator = GameObject.Find("backButtonImage").GetComponent<Animator>();
        }
        levelHexCount = GameObject.Find("hexes").transform.childCount;

        // initialize player list
        players = new List<Player>();
        // The list is rebuilt with only the object named "player", but all later code loops over
        // every entry.
        players.Add(GameObject.Find("player").GetComponent<Player>());

        // reset multipliers array and UI text if any exist
        Multiplier.InitializeMultipliers();

        AudioListener.volume = LevelManager.volume;

        // Input stays blocked until the fade-in callback clears this flag; that callback then
        // starts the first move and, if enabled, the solver.
        isLevelTransitioning = true;
        fadeCanvas = GameObject.Find("fadeCanvas");
        StartCoroutine(HexUtilities.DoFade(fadeCanvas.GetComponent<Image>(), FADE_SPEED, false, new HexUtilities.OnFadeComplete(() => {
            isLevelTransitioning = false;
            InitiatePlayerMovements();

            if (autoSolve) {
                SolutionFinder.Begin();
            }
        })));

        // Only on this scene can CheckForWinCondition start the cutscene when one hex is still
        // uncovered.
        if (SceneManager.GetActiveScene().name == "OrbitalLaserCannon") {
            isFinalCutsceneLevel = true;
        } else {
            isFinalCutsceneLevel = false;
        }
    }
    #endregion

    #region Drag/Move Methods
    /// <summary>
    /// Clears the accumulated tilt and has each player reset its movement; called on release and
    /// when the direction changes mid-move.
    /// </summary>
    private static void ResetPlayerMovements() {
        totalAngle = 0f;
        foreach (Player p in players) {
            p.ResetPlayerMovement();
        }
    }

    /// <summary>
    /// Prepares a fresh move by recording the mouse start point and starting each player's move. It
    /// runs on mouse down, after every completed flip, after the fade-in and on every auto-solve
    /// frame.
    /// </summary>
    private void InitiatePlayerMovements() {
        totalAngle = 0f;
        mouseStartPosition = Input.mousePosition;
        foreach (Player p in players) {
            p.playerActiveEffect.Play();
            p.InitiatePlayerMove();
        }
    }

    /// <summary>
    /// A two-step confirmation: the first click only arms backButtonConfirm and plays "firstClick";
    /// the second click leaves the level as not completed.
    /// </summary>
    public void OnBackButtonClicked() {
        if (isLevelTransitioning) {
            return;
        }
        if (!backButtonConfirm) {
            backButtonConfirm = true;
            backButtonAnimator.SetTrigger("firstClick");
        } else {
            ExitLevel(false);
            backButtonAnimator.SetTrigger("secondClick");
        }
    }

    /// <summary>
    /// Disarms a pending back-button confirmation; does nothing if none is armed.
    /// </summary>
    public void OnCancelBackButtonClicked() {
        if (backButtonConfirm) {
            backButtonConfirm = false;
            backButtonAnimator.SetTrigger("deactivate");
        }
    }

    void Update() { // update is called once per frame
        // Input is ignored while the pointer is over UI and the back button is the selected
        // object, so that clicking it does not also move the players.
        if (EventSystem.current.IsPointerOverGameObject() && EventSystem.current.currentSelectedGameObject != null && EventSystem.current.currentSelectedGameObject.name == "backButton") {
            return;
        }

        // Movement is allowed only when no transition is running and no player is flipping,
        // rewinding or shooting.
        bool canMove = !isLevelTransitioning;
        foreach (Player p in players) {
            canMove &= !(p.isFlipping || p.isRewinding || p.isShooting);
        }
        if (canMove) {
            // In auto-solve mode, a fresh move is started every allowed frame and the solver
            // chooses between moving and rewinding.
            if (autoSolve) {
                InitiatePlayerMovements();

                SolutionFinder.InputStatus status = SolutionFinder.CreateMove();
                if (status == SolutionFinder.InputStatus.MOVE) {
                    BeginPlayerMovements(false);
                } else if (status == SolutionFinder.InputStatus.REWIND) {
                    AttemptRewindPlayers();
                }
            } else {
                if (Input.GetMouseButtonDown(0)) {
                    timeSinceMouseDown = Time.time;
                    InitiatePlayerMovements();
                } else if (Input.GetMouseButtonUp(0)) {
                    ResetPlayerMovements();

                    //Check for mouse click
                    if (timeSinceMouseDown + MOUSE_CLICK_SPEED > Time.time) {
                        RaycastHit hit;
                        Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, Mathf.Infinity, LayerMask.GetMask("tail"));
                        // A click on a tail segment rewinds; any other click moves toward the
                        // click, if it is far enough from the player.
                        if (hit.collider != null) {
                            AttemptRewindPlayers();
                        } else {
                            Vector3 clickDistance = Input.mousePosition - Camera.main.WorldToScreenPoint(players[0].transform.position);
                            if (clickDistance.magnitude > MINIMUM_PLAYER_MOVEMENT_CLICK_DISTANCE) {
                                BeginPlayerMovements(false);
                            }
                        }
                    }
                } else if (Input.GetMouseButton(0)) {
                    // While the button is held, each frame adds tilt from the drag.
                    BeginPlayerMovements(true);
                }
            }
        }
    }
    #endregion

    #region Player Methods
    /// <summary>
    /// Builds a six-entry direction mask for each player. The first pass keeps a direction only if
    /// the player's own check allows it and no player's tail occupies the target hex. The second
    /// pass looks at a target hex that holds a shooter: the direction is closed if, moving the same
    /// way, another player would reach that shooter's nearest catcher, or another shooter with the
    /// same nearest catcher. The second pass edits the arrays already stored in the dictionary and
    /// skips directions already closed.
    /// </summary>
    public static Dictionary<Player, bool[]> GetValidAdjacentHexes() {
        Dictionary<Player, bool[]> playerDirections = new Dictionary<Player, bool[]>();
        // get valid hexes by tail and walls first
        foreach (Player p in players) {
            bool[] playerMovementOptions = new bool[] { true, true, true, true, true, true };

            for (int i = 0; i < 6; i++) {
                playerMovementOptions[i] &= p.GetValidAdjacentHexes()[i];
                Vector3 newPos = p.resetTilePosition + HexUtilities.movementDeltas[i];
                foreach (Player p2 in players) {
                    playerMovementOptions[i] &= p2.tailSegments.IsHexAvailable(newPos);
                }
            }

            playerDirections.Add(p, playerMovementOptions);
        }

        // check for block collisions
        foreach (Player p in players) {
            for (int dirIndex = 0; dirIndex < 6; dirIndex++) {
                if (playerDirections[p][dirIndex]) {
                    Shooter shooter = Shooter.GetShooterAtLocation(p.resetTilePosition + HexUtilities.movementDeltas[dirIndex]);
                    if (shooter != null) {
                        GameObject catcher = shooter.GetNearestCatcher();
                        foreach (Player otherPlayer in players) {
                            if (otherPlayer != p) {
                                Vector3 targetHex = (otherPlayer.resetTilePosition + HexUtilities.movementDeltas[dirIndex]);
                                if (catcher == Shooter.GetCatcherAtLocation(targetHex)) {
                                    playerDirections[p][dirIndex] = false;
                                }
                                Shooter shooter2 = Shooter.GetShooterAtLocation(targetHex);
                                if (shooter2 != null) {
                                    GameObject catcher2 = shooter2.GetNearestCatcher();
                                    if (catcher == catcher2) {
                                        playerDirections[p][dirIndex] = false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        return playerDirections;
    }

    /// <summary>
    /// begin the process of turning the player according to the XY movement of the cursor
    /// turn all player objects
    /// </summary>
    /// <param name="isMouseDrag"></param>
    private void BeginPlayerMovements(bool isMouseDrag) {
        // The mask is indexed by the same direction numbers as HexUtilities.movementDeltas and
        // rotationAxes.
        Dictionary<Player, bool[]> playerDirections = GetValidAdjacentHexes();
        bool[] combinedPlayerMovementOptions = new bool[] { true, true, true, true, true, true };
        // combine the directions in order to guarantee that all players can move in the chosen direction
        foreach (KeyValuePair<Player, bool[]> playerKeyval in playerDirections) {
            for (int i = 0; i < 6; i++) {
                combinedPlayerMovementOptions[i] &= playerKeyval.Value[i];
            }
        }

        Vector3 mouseDelta = Input.mousePosition - mouseStartPosition;
        int direction;
        // Auto-solve takes the solver's direction; a drag uses the drag vector; a click uses the
        // vector from the first player's screen position to the mouse.
        if (autoSolve) {
            direction = SolutionFinder.GetDirectionIndex();
        } else if (isMouseDrag) {
            direction = HexUtilities.GetNearest60DegreeAngle(mouseDelta, true);
        } else {
            direction = HexUtilities.GetNearest60DegreeAngle(Input.mousePosition - Camera.main.WorldToScreenPoint(players[0].transform.position), true);
        }

        if (combinedPlayerMovementOptions[direction]) {
            // Turning a drag toward another direction restarts the tilt from zero for the new
            // edge.
            if (direction != previousDirectionIndex) {
                ResetPlayerMovements();
            }

            previousDirectionIndex = direction;

            float angleForFrame;
            // Clicks and solver moves use 90 degrees at once, which exceeds FLIPPING_POINT, so the
            // flip begins in the same call.
            if (autoSolve || !isMouseDrag) {
                angleForFrame = 90f;
            } else {
                // For example, if the drag grew 3 px since the last frame, the tilt is 12 degrees;
                // if it grew 10 px, the tilt is 40, clamped to 20; if the drag shrinks, the tilt
                // is negative.
                angleForFrame = Mathf.Clamp((mouseDelta.magnitude - previousMouseDelta.magnitude) * MOUSE_SENSITIVITY, -MAXIMUM_ANGLE_CHANGE, MAXIMUM_ANGLE_CHANGE);
            }

            previousMouseDelta = mouseDelta;
            totalAngle += angleForFrame;

            // This stops tilting back past the start pose. For example, a total of 5 plus a frame
            // of -12 gives -7, so the frame becomes -5 and the total 0.
            if (totalAngle < 0f) {
                angleForFrame -= totalAngle;
                totalAngle = 0f;
            }

            int allFinished = 0;
            foreach (Player p in players) {
                p.tailSegments.UpdateSegmentBeneathPlayer(direction);
                // Pivot point is the midpoint of the edge shared with the target hex, so the
                // player rolls over that edge.
                Vector3 offset = p.resetTilePosition + (HexUtilities.movementDeltas[direction] / 2f);
                p.transform.RotateAround(offset, HexUtilities.rotationAxes[direction], angleForFrame);

                //if player has rotated past players flipping point then finalize movement
                if (totalAngle > FLIPPING_POINT) {
                    // Every callback shares the captured allFinished counter, so AfterFlipComplete
                    // runs once, when the last player's flip reports back.
                    StartCoroutine(p.FlipPlayer(180f - totalAngle, direction, offset, new Player.DoAfterFlip(() => {
                        if (++allFinished == players.Count) {
                            AfterFlipComplete();
                        }
                    })));
                }
            }
        } else if (!isMouseDrag || !(Time.time < timeForErrorEffect + ERROR_EFFECT_SPEED || mouseDelta.magnitude <= ERROR_TRIGGER_MOUSE_SENSITIVITY)) {
            timeForErrorEffect = Time.time;
            // Particles play for every blocked player, but the error sound plays only once per
            // attempt.
            bool hasError = false;
            foreach (KeyValuePair<Player, bool[]> playerKeyval in playerDirections) {
                if (!playerKeyval.Value[direction]) {
                    Player p = playerKeyval.Key;
                    float angle;
                    // Picks a yaw about the world up axis for the error effect for each direction
                    // index; index 5 falls to the default.
                    switch (direction) {
                        case 0:
                            angle = -90f;
                            break;

                        case 1:
                            angle = -150f;
                            break;

                        case 2:
                            angle = 150f;
                            break;

                        case 3:
                            angle = 90f;
                            break;

                        case 4:
                            angle = 30f;
                            break;

                        default:
                            angle = -30f;
                            break;
                    }
                    // The effect sits on the edge between the player and the blocked hex.
                    p.errorEffect.transform.SetPositionAndRotation(p.transform.position + (HexUtilities.movementDeltas[direction] / 2f), Quaternion.AngleAxis(angle, Vector3.up));
                    p.errorParticle.Play();
                    if (!hasError) {
                        hasError = true;
                        p.errorAudio.Play();
                    }
                }
            }
        }
    }

    /// <summary>
    /// when all players have finished flipping, add their respective segments to their tails
    /// allow the cycle to repeat by calling InitiatePlayerMovements()
    /// Also, if all the level's tiles have been covered, load the next level
    /// </summary>
    private void AfterFlipComplete() {
        // Tails must grow before CheckForWinCondition, because the win check counts tail segments.
        foreach (Player p in players) {
            p.tailSegments.AddSegmentToTail(p.transform.position, p.resetTilePosition);
        }
        Multiplier.HandleMultiplier(players);
        foreach (Player p in players) {
            Sticker.HandleSticker(p.transform, false);
        }
        CheckForWinCondition();
        InitiatePlayerMovements();
    }
    #endregion

    #region tail methods
    /// <summary>
    /// when the player clicks on their tail, the player will rewind to the start of the path
    /// </summary>
    private void AttemptRewindPlayers() {
        // Auto-solve always rewinds the first player by one step; otherwise the clicked tail
        // segment decides the player and the count.
        int rewindCount;
        Player player;
        Vector3 mousePos = new Vector3(0f, 0f, 0f);
        // count is how many tiles the player needs to walk backwards past
        if (autoSolve) {
            rewindCount = 1;
            player = players[0];
        } else {
            RaycastHit rewindTarget;
            Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out rewindTarget, Mathf.Infinity, LayerMask.GetMask("tail"));
            if (rewindTarget.collider == null) {
                return;
            }
            
            mousePos = rewindTarget.collider.transform.position;

            rewindCount = -1;
            player = null;

            // Counting from the tail's end: with 5 segments and a click on index 2, the player
            // walks back 3.
            foreach (Player p in players) {
                int index = p.tailSegments.segments.IndexOf(rewindTarget.collider.gameObject);
                if (index != -1) {
                    rewindCount = p.tailSegments.segments.Count - index;
                    player = p;
                    break;
                }
            }
        }

        // Segments on shooter hexes among the last rewindCount - 1 are not counted as logical
        // steps. For example, a count of 3 with one shooter there gives a logicalCount of 2.
        int logicalCount = rewindCount;
        for (int i = 0; i < rewindCount - 1; i++) {
            if (Shooter.IsShooterAtLocation(player.tailSegments.segments[player.tailSegments.segments.Count - 1 - i].transform.position)) {
                logicalCount -= 1;
            }
        }
        // If the oldest segment being rewound sits on a shooter hex, the owner walks back one
        // more.
        if (Shooter.IsShooterAtLocation(player.tailSegments.segments[player.tailSegments.segments.Count - rewindCount].transform.position)) {
            rewindCount += 1;
        }

        Dictionary<Player, int> playerRewindCounts = new Dictionary<Player, int>();
        foreach (Player p in players) {
            if (p == player) {
                playerRewindCounts.Add(p, rewindCount);
            } else {
                // Other players rewind the logical count plus one for each shooter hex on their
                // tail. Because the loop bound grows when a shooter is found, the scan reaches
                // further back along the tail. Positions before the start of a short tail are
                // skipped.
                int playerRewindCount = logicalCount;
                for (int i = 0; i < playerRewindCount; i++) {
                    if (p.tailSegments.segments.Count - 1 - i < 0) {
                        continue;
                    }

                    if (Shooter.IsShooterAtLocation(p.tailSegments.segments[p.tailSegments.segments.Count - 1 - i].transform.position)) {
                        playerRewindCount += 1;
                    }
                }

                playerRewindCounts.Add(p, playerRewindCount);
            }
        }

        // All rewinds start together as separate coroutines.
        foreach (Player p in playerRewindCounts.Keys) {
            StartCoroutine(p.RewindPlayer(playerRewindCounts[p], mousePos));
        }
    }
    #endregion

    #region Check End Conditions
    /// <summary>
    /// Each player covers its tail segments plus the hex it stands on. For example, tails of 5 and
    /// 6 give 13, which must equal levelHexCount.
    /// </summary>
    public static void CheckForWinCondition() {
        int hexesBeenWalkedOn = 0;
        foreach (Player p in players) {
            hexesBeenWalkedOn += p.tailSegments.segments.Count + 1;
        }

        if (levelHexCount == hexesBeenWalkedOn) {
            if (autoSolve) {
                SolutionFinder.RecordSolution();
            }

            ExitLevel(true);
        } else if (isFinalCutsceneLevel && levelHexCount == hexesBeenWalkedOn + 1) {
            OrbitalLaserCannon orbitalLaserCannonLogic = GameObject.Find("OLC-Logic").GetComponent<OrbitalLaserCannon>();
            orbitalLaserCannonLogic.StartCoroutine(orbitalLaserCannonLogic.PlayCutscene());
        }
    }

    /// <summary>
    /// Proceed to the next level either by loading the glyph screen or retry screen
    /// </summary>
    /// <param name="didComplete"> whether the player completed the level or not </param>
    private static void ExitLevel(bool didComplete) {
        // Blocks movement and back-button input for the rest of the level.
        isLevelTransitioning = true;

        backButtonConfirm = false;

        // Copies are placed 4 units above the originals, with the receptacle at 3.2.
        float receptacleHeight = 4f;
        float fadeDelay = 0f;
        // On completion, each player's first child and each tail segment are copied into a hidden
        // receptacle under LevelManager.container. The copies keep their world positions and are
        // then raised, and each original gets a completion effect.
        if (didComplete) {
            GameObject.Find("LevelCompleteAudio").GetComponent<AudioSource>().Play();
            GameObject glyphHexReceptacle = Instantiate(Glyphinator.instance.glyphParentHexPrefab, new Vector3(0f, receptacleHeight - 0.8f, 0f), Quaternion.identity, LevelManager.container.transform);
            glyphHexReceptacle.SetActive(false);
            foreach (Player p in players) {
                Instantiate(p.transform.GetChild(0).gameObject, glyphHexReceptacle.transform, true).transform.position += (Vector3.up * receptacleHeight);
                Instantiate(p.levelCompleteEffect, p.transform);
                foreach (var tailSeg in p.tailSegments.segments) {
                    Instantiate(tailSeg.gameObject, glyphHexReceptacle.transform, true).transform.position += (Vector3.up * receptacleHeight);
                    Instantiate(p.levelCompleteEffect, tailSeg.transform);
                }
                // The fade-out waits one second whenever at least one player exists.
                fadeDelay = 1f;
            }

            // The shrunken receptacle is handed to Glyphinator, which spawns the glyph.
            glyphHexReceptacle.transform.localScale *= 0.1f;
            Glyphinator.instance.glyphToSpawn = glyphHexReceptacle;
        }

        instance.StartCoroutine(HexUtilities.DoFade(fadeCanvas.GetComponent<Image>(), FADE_SPEED, fadeDelay, true, new HexUtilities.OnFadeComplete(() => {
            Camera.main.GetComponent<AudioListener>().enabled = false;

            // The solved list is stored as a comma-separated string. An empty string leaves the
            // list empty; if the current scene is already in it, the level is reported as not
            // completed.
            string solvedPuzzlesStr = PlayerPrefs.GetString("solvedPuzzles");
            LevelManager.solvedPuzzles = new List<string>();
            if (solvedPuzzlesStr.Length > 0) {
                LevelManager.solvedPuzzles.AddRange(solvedPuzzlesStr.Split(','));
                foreach (string s in LevelManager.solvedPuzzles) {
                    if (s == LevelManager.currentScene) {
                        didComplete = false;
                    }
                }
            }

            LevelManager.OnLevelComplete(didComplete);
        })));
    }
    #endregion
}
