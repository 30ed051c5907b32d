/*
 * Tests the rolling-puzzle rules. It covers moving by click or drag, what blocks a move and where
 * the error shows, rewinding through the tail, the shooter, multiplier and sticker pieces, tail
 * models, the back button, auto-solve and level completion. P looks the player up by name on each
 * use, so it follows a level reload. On compares x and z only, because pieces and tiles sit at
 * different heights. Enter seeds the solved list and reaches a level through the level select.
 */
using System;
using System.IO;
using System.Linq;
using AssemblyCSharp;
using UnityEngine;
using Xunit;

public class PuzzleTests : Game
{
    static Player P => Find("player").GetComponent<Player>();
    static bool On(GameObject go, string hex)
    {
        Vector3 d = go.transform.position - Find(hex).transform.position;
        // The 0.01 tolerance allows for small float error after the roll animations.
        return Mathf.Abs(d.x) < 0.01f && Mathf.Abs(d.z) < 0.01f;
    }
    void Enter(string solved, string level)
    {
        Start(solved);
        Run("click levelSelect", "wait 1", "click " + level, "wait 2.5");
    }

    [Fact]
    public void ClickingANeighbourOrDraggingRollsOneHexAndGrowsTheTail()
    {
        // Without saved progress the game starts in Intro, so this needs no trip through the level
        // select.
        Start();
        Run("click hex_1_0", "wait 0.5");
        Assert.True(On(Find("player"), "hex_1_0"));
        Assert.True(On(Assert.Single(P.tailSegments.segments), "hex_0_0"));

        Vector3 p = Host.ScreenPoint("player").Value;
        // The drag goes 150 pixels to the right of the player's screen point, which is enough to
        // pick direction 0.
        Run($"drag {p.x} {p.y} {p.x + 150} {p.y}", "wait 0.5");
        Assert.True(On(Find("player"), "hex_2_0"));
        Assert.Equal(2, P.tailSegments.segments.Count);
        // Tail segments are kept oldest first: [0] is on hex_0_0 and [1] on hex_1_0.
        Assert.True(On(P.tailSegments.segments[1], "hex_1_0"));
    }

    [Fact]
    public void AWallAMissingTileOrTheTailBlocksAndShowsTheErrorOnThatEdge()
    {
        Enter("Intro", "Wall1");
        void Blocked(string click, string stay, int dir)
        {
            Run(click, "wait 0.5");
            Assert.True(On(Find("player"), stay));
            // The error effect sits on the edge toward the blocked direction, half a movement
            // delta from the player.
            Vector3 expected = P.transform.position + HexUtilities.movementDeltas[dir] / 2;
            Assert.True((P.errorEffect.transform.position - expected).magnitude < 0.01f);
        }
        // In Wall1 a wall blocks direction 0 from the start hex. A click 150 pixels to the left
        // asks for direction 3, where there is no tile.
        Blocked("click hex_1_0", "hex_0_0", 0);
        Assert.Empty(P.tailSegments.segments);
        Vector3 p = Host.ScreenPoint("player").Value;
        Blocked($"click {p.x - 150} {p.y}", "hex_0_0", 3);
        Assert.Empty(P.tailSegments.segments);

        Run("click hex_0_1", "wait 0.5");
        Vector3 from = Host.ScreenPoint("player").Value, tail = Host.ScreenPoint("hex_0_0").Value;
        // The click point is taken twice as far as the tail hex on screen, so it asks for
        // direction 4 without landing on the tail itself, since clicking the tail would rewind.
        Vector3 beyond = from + (tail - from) * 2;
        Blocked($"click {beyond.x} {beyond.y}", "hex_0_1", 4);
        Assert.Single(P.tailSegments.segments);
    }

    [Fact]
    public void ClickingATailSegmentRewindsOverItAndEveryNewerOne()
    {
        Start();
        // Rolling back onto the newest segment's hex rewinds one step instead of moving, which
        // leaves a single segment.
        Run("click hex_1_0", "wait 0.5", "click hex_2_0", "wait 0.5", "click hex_1_0", "wait 1");
        Assert.True(On(Find("player"), "hex_1_0"));
        Assert.True(On(Assert.Single(P.tailSegments.segments), "hex_0_0"));

        Run("click hex_2_0", "wait 0.5");
        var old = P.tailSegments.segments.ToList();
        Run("click hex_0_0", "wait 1.5");
        Assert.True(On(Find("player"), "hex_0_0"));
        Assert.Empty(P.tailSegments.segments);
        // The check uses == rather than Assert.Null so that UnityEngine.Object equality decides,
        // under which a destroyed object equals null.
        Assert.All(old, s => Assert.True(s == null));
    }

    [Fact]
    public void TheShooterLaunchesToTheCatcherAndJoinsTheTail()
    {
        Enter("Intro", "Shooter1");
        // One roll onto the shooter launches the player on to the catcher on hex_3_0. Both passed
        // hexes join the tail.
        Run("click hex_1_0", "wait 1");
        Assert.True(On(Find("player"), "hex_3_0"));
        Assert.Equal(2, P.tailSegments.segments.Count);
        Assert.True(On(P.tailSegments.segments[0], "hex_0_0"));
        Assert.True(On(P.tailSegments.segments[1], "hex_1_0"));
    }

    [Fact]
    public void TheMultiplierWakesACopyThatMovesAlongAndGoesOnRewind()
    {
        Enter("Intro,Wall1", "Multiplier1");
        Run("click hex_1_0", "wait 0.5");
        GameObject copy = Find("playerCopy");
        // The copy starts two rows over and repeats each of the player's moves. Controller.players
        // then counts both players.
        Assert.True(On(copy, "hex_1_2"));
        Assert.Equal(2, Controller.players.Count);

        Run("click hex_2_0", "wait 0.5");
        Assert.True(On(Find("player"), "hex_2_0"));
        Assert.True(On(copy, "hex_2_2"));

        Run("click hex_1_0", "wait 1");
        Assert.True(On(Find("player"), "hex_1_0"));
        Assert.True(On(copy, "hex_1_2"));
        Assert.Empty(copy.GetComponent<Player>().tailSegments.segments);
        // Rewinding one step keeps the copy active, with its own tail emptied.
        Assert.True(copy.activeSelf);

        Run("click hex_0_0", "wait 1");
        Assert.True(On(Find("player"), "hex_0_0"));
        // Rewinding past the move that woke the copy deactivates it and removes it from
        // Controller.players.
        Assert.False(copy.activeSelf);
        Assert.Equal(new[] { P }, Controller.players);
    }

    [Fact]
    public void TheStickerCarriesItsWallUntilRewoundOffIt()
    {
        Enter("Intro,Wall1", "Sticker1");
        GameObject wall = Find("stickyWall"), sticker = Find("sticker");
        Vector3 start = wall.transform.position;
        Run("click hex_1_0", "wait 0.5");
        Assert.Equal(P.transform, wall.transform.parent);
        // The wall's distance from the player is measured once, so the next roll can check that
        // the wall moved rigidly with it.
        float reach = (wall.transform.position - P.transform.position).magnitude;

        Run("click hex_2_0", "wait 0.5");
        Assert.True(On(Find("player"), "hex_2_0"));
        Assert.Equal(P.transform, wall.transform.parent);
        Assert.True((wall.transform.position - start).magnitude > 0.5f);
        Assert.Equal(reach, (wall.transform.position - P.transform.position).magnitude, 3);

        Run("click hex_0_0", "wait 1.5");
        Assert.True(On(Find("player"), "hex_0_0"));
        Assert.Equal(sticker.transform, wall.transform.parent);
        // After the rewind the wall is parented to the sticker again, back within 0.01 of where it
        // started.
        Assert.True((wall.transform.position - start).magnitude < 0.01f);
    }

    [Fact]
    public void TheBackButtonLeavesOnlyOnASecondPressAndSolvesNothing()
    {
        Enter("Intro", "Wall1");
        string Trigger() => Find("backButtonImage").GetComponent<Animator>().lastTrigger;
        Run("press backButton", "wait 3");
        // The first press only fires the firstClick trigger and stays in the level.
        Assert.Equal("firstClick", Trigger());
        Assert.NotNull(Find("hex_0_0"));
        // After a cancel, the next press counts as a first press again, so the level stays loaded.
        Run("press cancelBackButton", "wait 0.5", "press backButton", "wait 3");
        Assert.NotNull(Find("hex_0_0"));
        Assert.Null(Find("container"));

        // Two presses half a second apart leave the level, and Wall1 is not recorded.
        Run("press backButton", "wait 0.5", "press backButton", "wait 4");
        Assert.NotNull(Find("container"));
        Assert.Null(Find("hex_0_0"));
        Assert.DoesNotContain("Wall1", Prefs);
        Assert.Contains("solvedPuzzles=Intro\n", Prefs);
    }

    [Fact]
    public void AutoSolveSolvesIntroAndPrintsTheRoute()
    {
        var output = new StringWriter();
        System.IO.TextWriter console = Console.Out;
        Console.SetOut(output);
        try
        {
            // Start with autoSolve set lets the game find and play Intro's route without any click
            // commands.
            Start(null, autoSolve: true);
            Run("wait 15");
            Assert.Contains("solution found: 000", output.ToString());
            Assert.Contains("solvedPuzzles=Intro\n", Prefs);
            Assert.NotNull(Find("container"));
        }
        finally
        {
            Console.SetOut(console);
            // autoSolve is a static on Controller that stays set after the test, so it is cleared
            // here.
            Controller.autoSolve = false;
        }
    }

    [Fact]
    public void AShooterWhoseCatcherIsTakenByATailOrAPlayerIsBlocked()
    {
        Enter("Intro", "Shooter1");
        // Index 0 is direction 0 from the start hex, toward the shooter, and it begins as a valid
        // move.
        Assert.True(Controller.GetValidAdjacentHexes()[P][0]);
        // A tail segment placed on the catcher's position makes that move invalid, and a click
        // then leaves the player where it is.
        P.tailSegments.AddSegmentToTail(Vector3.zero, Find("catcher").transform.position);
        Assert.False(Controller.GetValidAdjacentHexes()[P][0]);
        Run("click hex_1_0", "wait 1");
        Assert.True(On(Find("player"), "hex_0_0"));

        P.tailSegments.DeleteSegment();
        // The short wait lets the deleted segment be removed before validity is checked again.
        Run("wait 0.1");
        Assert.True(Controller.GetValidAdjacentHexes()[P][0]);
        var blocker = new GameObject("blocker");
        blocker.layer = LayerMask.NameToLayer("player");
        blocker.AddComponent<BoxCollider>().size = Vector3.one;
        // An object on the player layer with a collider, raised 0.4 like pieces in the hex tests,
        // also blocks the catcher.
        blocker.transform.position = Find("catcher").transform.position + Vector3.up * 0.4f;
        Assert.False(Controller.GetValidAdjacentHexes()[P][0]);
    }

    [Fact]
    public void RewindingTheShooterSegmentGoesBackPastTheShooter()
    {
        Enter("Intro", "Shooter1");
        // The second click targets the segment on hex_1_0 that the shot created, and the rewind
        // goes past the shooter to the start.
        Run("click hex_1_0", "wait 1", "click hex_1_0", "wait 1.5");
        Assert.True(On(Find("player"), "hex_0_0"));
        Assert.Empty(P.tailSegments.segments);
    }

    [Fact]
    public void TailSegmentsPickTheirModelAndRotationFromTheTurn()
    {
        void Model(int index, string model, int rotation)
        {
            Transform s = P.tailSegments.segments[index].transform;
            // Exactly one child of the segment may have an enabled renderer, and its name gives
            // the model.
            Assert.Equal(model, Assert.Single(s.Cast<Transform>(), c => c.GetComponent<Renderer>()?.enabled == true).name);
            // The yaw must equal 180 - 60 × rotation, modulo 360; the double modulo keeps
            // negatives in range. For example, rotation 4 gives -60, which is 300.
            float d = ((s.eulerAngles.y - (180 - 60 * rotation)) % 360 + 360) % 360;
            Assert.True(d < 0.1f || d > 359.9f, $"{model} yaw {s.eulerAngles.y}");
        }
        Start();
        Run("click hex_1_0", "wait 0.5", "click hex_2_0", "wait 0.5");
        Model(0, "startTail", 0);
        Model(1, "straightTail", 0);

        Enter("Intro", "Wall1");
        Run("click hex_0_1", "wait 0.5", "click hex_1_1", "wait 0.5", "click hex_1_0", "wait 0.3");
        // On the Wall1 route the start segment is turned one step (yaw 120). The turns then give a
        // right model at rotation 0 and a sharp right at rotation 4.
        Model(0, "startTail", 1);
        Model(1, "rightTail", 0);
        Model(2, "sharpRightTail", 4);
    }

    [Fact]
    public void TheLevelEndsOnlyWhenEveryTileIsCovered()
    {
        Start();
        // Covering two of Intro's tiles leaves the level loaded and records nothing, even after a
        // long wait.
        Run("click hex_1_0", "wait 0.5", "click hex_2_0", "wait 4");
        Assert.NotNull(Find("hex_0_0"));
        Assert.DoesNotContain("Intro", Prefs);
        Run("click hex_3_0", "wait 4");
        Assert.Null(Find("hex_0_0"));
        Assert.Contains("solvedPuzzles=Intro\n", Prefs);
    }
}
