/*
 * Drives the game's last stretch through text commands and checks it by finding scene objects by
 * name. It covers solving the 37th level, the cannon level and its cutscene, the journal route
 * back into that level, and the pixelation camera effect. Each test seeds the solved-puzzle list
 * through Start and then runs click, press, drag and wait commands. The first test captures
 * Console output and the last flips SystemInfo.supportsImageEffects, which are both process-wide.
 * Each of them puts its global back in a finally block so that later tests see the usual state.
 */
using System;
using System.IO;
using System.Linq;
using Assets.Pixelation.Scripts;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class FinaleTests : Game
{
    /// <summary>
    /// Joins the first count names of Scenes.Levels with commas, the form Start writes after
    /// "solvedPuzzles=". For example, Solved(2) yields the first two level names as "A,B".
    /// </summary>
    static string Solved(int count) => string.Join(",", Scenes.Levels.Take(count));
    /// <summary>
    /// Journal titles carry a trailing blank line, so the asserts compare against strings such as
    /// "37: Orbit\n\n".
    /// </summary>
    static string Title => Find("journalEntryTitle").GetComponent<TMPro.TextMeshProUGUI>().text;

    [Fact]
    public void The37thSolveThenClosingTheConsolePlaysTheCutsceneAndAClickReturnsWithTheLastPage()
    {
        var output = new StringWriter();
        TextWriter console = Console.Out;
        // The achievement line is searched for in this captured output, so the redirection must
        // happen before the solve that prints it.
        Console.SetOut(output);
        try
        {
            Start(Solved(36));
            // Wall8 is solved with the same three-hex route as the hub's wall levels, and the long
            // wait lets the end-of-level sequence reach the journal.
            Run("click levelSelect", "wait 1", "click Wall8", "wait 2.5", "click hex_0_1", "wait 0.5", "click hex_1_1", "wait 0.5", "click hex_1_0", "wait 14");
            Assert.Equal("37: Orbit\n\n", Title);
            Assert.NotNull(Find("cannonSurpriseButton"));
            // Closing the journal while page 37 is shown is what moves the game into the cannon
            // scene, as the next assert checks.
            Run("press journalEntryClose", "wait 3");
            Assert.Equal("OrbitalLaserCannon", SceneManager.GetActiveScene().name);
            // The camera's starting position is stored so the test can check two things: the
            // camera moves during the charge and is back in place after the cutscene.
            Vector3 cameraStart = Find("puzzleCamera").transform.position;

            // These two rolls finish the cannon level. The short wait catches the charge while it
            // is still running.
            Run("click hex_1_0", "wait 0.5", "click hex_2_0", "wait 1.5");
            Assert.NotEqual(cameraStart, Find("puzzleCamera").transform.position);
            Assert.NotNull(Find("LaserChargeParticles"));
            Run("wait 10");
            Assert.Null(Find("player"));
            Assert.Null(Find("levelPieces"));
            // The third argument is a precision, so the alpha must equal 1 to three decimal
            // places.
            Assert.Equal(1f, Find("picnicScene").GetComponent<Image>().color.a, 3);
            Assert.Equal(cameraStart, Find("puzzleCamera").transform.position);

            // The click at 640 360 is the centre of the 1280 by 720 screen that the pixelation
            // test's aspect uses.
            Run("click 640 360", "wait 8");
            Assert.NotNull(Find("container"));
            Assert.Equal("38: Orbit\n\n", Title);
            Assert.Contains("achievement set: A_GENUINE_ACT_OF_LOVE", output.ToString());
            // The first prefs line is "solvedPuzzles=..."; stripping the key leaves the list,
            // which must now hold the first 37 level names.
            Assert.Equal(Solved(37), Prefs.Split('\n')[0].Substring("solvedPuzzles=".Length));
        }
        finally
        {
            Console.SetOut(console);
        }
    }

    [Fact]
    public void TheCannonButtonOnPage37StartsTheFinalLevel()
    {
        Start(Solved(37));
        Run("click consoleImage", "wait 1", "press Orbit");
        // The Orbit chapter opens on its first page, 32, so five Next presses reach page 37 (32 +
        // 5).
        Assert.Equal("32: Orbit\n\n", Title);
        for (int i = 0; i < 5; i++) Run("press journalEntryNextButton");
        Assert.Equal("37: Orbit\n\n", Title);
        Run("press cannonSurpriseButton", "wait 3");
        Assert.NotNull(Find("OLC-Logic"));
    }

    [Fact]
    public void PixelationSetsBlockCountAndSizeEachFrameFromTheCameraAspect()
    {
        Start("Intro");
        var pixelation = Find("mainCamera").GetComponent<Pixelation>();
        // Zooming in thins the blocks from 512 down to 368 without a jump; zooming out thickens them back.
        Run("click levelSelect", "wait 0.1");
        // The block count is sampled 0.1 s into the zoom, so the next check can show it is still
        // falling.
        float early = pixelation.BlockCount;
        Run("wait 0.2");
        // The count must drop by at least one in the next 0.2 s but not go below 368, which rules
        // out a jump straight to the end value.
        Assert.InRange(pixelation.BlockCount, 368f, early - 1f);
        Run("wait 1");
        Vector4 count = Host.EffectMaterial(pixelation).GetVector("BlockCount"), size = Host.EffectMaterial(pixelation).GetVector("BlockSize");
        Assert.Equal(368f, count.x);
        // The vertical count is the horizontal count divided by the aspect: 368 / (1280 / 720) =
        // 207.
        Assert.Equal(368f / (1280f / 720f), count.y, 3);
        // The block sizes are the reciprocals of the counts, for example 1 / 368 ≈ 0.002717.
        Assert.Equal(1f / count.x, size.x, 5);
        Assert.Equal(1f / count.y, size.y, 5);
        // Clicking at 60 60, outside the board, collapses the level select (as HubTests also
        // shows), so the blocks grow back toward 512.
        Run("click 60 60", "wait 0.1");
        early = pixelation.BlockCount;
        Run("wait 0.1");
        Assert.InRange(pixelation.BlockCount, early + 1f, 512f);
        Run("wait 1");
        Assert.Equal(512f, pixelation.BlockCount);
    }

    [Fact]
    public void PixelationTurnsItselfOffWithoutImageEffects()
    {
        // This must be set before Start so that the component sees it when the scene loads. The
        // flag is static, so the finally block restores it for later tests.
        SystemInfo.supportsImageEffects = false;
        try
        {
            Start("Intro");
            var pixelation = Find("mainCamera").GetComponent<Pixelation>();
            Assert.False(pixelation.enabled);
            Assert.Null(Host.EffectMaterial(pixelation));
        }
        finally
        {
            SystemInfo.supportsImageEffects = true;
        }
    }
}
