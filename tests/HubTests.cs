/*
 * Tests the hub. This covers the level-select board built from saved progress, zooming and
 * entering levels, recording solves and unlocks, the console journal, the settings page, and the
 * story file's chapters. Play reaches a level through the zoomed board and then runs a
 * comma-separated solve route. It asserts that the joined Host.Run results are empty, so any
 * command that yields text fails the test. Two tests redirect Console or change
 * AudioListener.volume, and each restores that shared state before it ends.
 */
using System;
using System.IO;
using System.Linq;
using AssemblyCSharp;
using UnityEngine;
using Xunit;
using S = AssemblyCSharp.LevelSelectHex.LevelStatus;

public class HubTests : Game
{
    static string Text(string name) => Find(name).GetComponent<TMPro.TextMeshProUGUI>().text;
    static string Title => Text("journalEntryTitle");
    /// <summary>
    /// SolveWall rolls through hex_0_1, hex_1_1 and hex_1_0. SolveRow rolls straight from hex_1_0
    /// to hex_3_0. The twelve-second wait covers the end-of-level sequence.
    /// </summary>
    const string SolveWall = "click hex_0_1,wait 0.5,click hex_1_1,wait 0.5,click hex_1_0,wait 12";
    const string SolveRow = "click hex_1_0,wait 0.5,click hex_2_0,wait 0.5,click hex_3_0,wait 12";
    static void Play(string level, string solve) =>
        Assert.Equal("", Run(new[] { "click levelSelect", "wait 1", "click " + level, "wait 2.5" }.Concat(solve.Split(',')).ToArray()));

    [Fact]
    public void SavedProgressShowsHubBoardAndUnlockedJournal()
    {
        Start("Intro,Wall1");
        Assert.NotNull(Find("container"));
        // An alpha of 0 shows that the fade over the board has finished after loading.
        Assert.Equal(0f, Find("everythingFade").GetComponent<UnityEngine.UI.Image>().color.a);
        Assert.Equal(S.COMPLETED, Status("Intro"));
        Assert.Equal(S.COMPLETED, Status("Wall1"));
        // Solving Wall1 opens these three levels. Row1 stays locked even though Intro and Wall1
        // are solved.
        foreach (string level in new[] { "Shooter1", "Multiplier1", "Sticker1" }) Assert.Equal(S.UNLOCKED, Status(level));
        Assert.Equal(S.LOCKED, Status("Row1"));
        Run("click consoleImage", "wait 1");
        Assert.NotNull(Find("Beginnings"));
        Run("press Beginnings", "press journalEntryNextButton");
        Assert.Equal("2: Beginnings\n\n", Title);
        // Two solves unlock only two pages, so Next on page 2 leaves the title unchanged.
        Run("press journalEntryNextButton");
        Assert.Equal("2: Beginnings\n\n", Title);
    }

    [Fact]
    public void SavedNameMissingFromBoardErasesPrefsAndStartsIntro()
    {
        // A saved name the board doesn't contain makes the game erase its progress and start
        // Intro.
        Start("Intro,Nowhere");
        Run("wait 2");
        Assert.DoesNotContain("solvedPuzzles", Prefs);
        Assert.NotNull(Find("hex_0_0"));
        // LevelManager.Start still runs after Awake stopped early, and its fade may throw.
        Assert.All(Engine.Errors, e => Assert.IsType<NullReferenceException>(e));
        Engine.Errors.Clear();
    }

    [Fact]
    public void LevelSelectZoomsAndStartsOnlyOpenLevels()
    {
        Start("Intro");
        Run("click levelSelect", "wait 1");
        Assert.True(LevelManager.instance.levelSelectExpanded);
        Run("click 60 60", "wait 1");
        Assert.False(LevelManager.instance.levelSelectExpanded);
        // With only Intro solved, Multiplier1 is locked, so clicking it leaves the hub in place.
        // Clicking Wall1 then starts that level.
        Run("click levelSelect", "wait 1", "click Multiplier1", "wait 2.5");
        Assert.NotNull(Find("container"));
        Assert.Null(Find("hex_0_0"));
        Run("click Wall1", "wait 2.5");
        Assert.Null(Find("container"));
        Assert.NotNull(Find("hex_0_0"));
        // Leaving a level takes two back presses (see the back-button test in PuzzleTests), and it
        // must not add Wall1 to the saved list.
        Run("press backButton", "press backButton", "wait 3");
        Assert.NotNull(Find("container"));
        Assert.Equal("solvedPuzzles=Intro", Prefs.Trim());
        Run("click Intro", "wait 2.5");
        Assert.Null(Find("container"));
        // hex_3_0 exists in Intro and is absent from Wall1, which shows that Intro was loaded.
        Assert.NotNull(Find("hex_3_0"));
    }

    [Fact]
    public void SolvingWall1RecordsItUnlocksNextAndWritesJournal()
    {
        Start("Intro");
        Play("Wall1", SolveWall);
        Assert.Contains("solvedPuzzles=Intro,Wall1\n", Prefs);
        Assert.Equal(S.COMPLETED, Status("Wall1"));
        Assert.Equal(S.UNLOCKED, Status("Multiplier1"));
        Assert.Equal(S.UNLOCKED, Status("Sticker1"));
        // A glyph piece is created on the board when the level is solved.
        Assert.NotNull(Find("glyphHex(Clone)"));
        Assert.Equal("2: Beginnings\n\n", Title);
    }

    [Fact]
    public void ReplayingSolvedLevelRecordsNothing()
    {
        Start("Intro,Wall1");
        string before = Prefs;
        Play("Intro", SolveRow);
        Assert.Equal(before, Prefs);
        Assert.NotNull(Find("container"));
        // A replay ends back on the board with the console closed, and the saved text is unchanged
        // byte for byte.
        Assert.False(LevelManager.instance.consoleExpanded);
    }

    [Fact]
    public void FifteenthSolveSetsSlimeBabyAchievement()
    {
        // Index 14 is the fifteenth level. The test also checks that it uses the Sticker layout,
        // where SolveRow is known to work.
        string level = Scenes.Levels[14];
        Assert.Equal("Sticker", Scenes.Layout(level));
        Start(string.Join(",", Scenes.Levels.Take(14)));
        Assert.Equal(S.UNLOCKED, Status(level));
        var output = new StringWriter();
        var old = Console.Out;
        Console.SetOut(output);
        try { Play(level, SolveRow); }
        finally { Console.SetOut(old); }
        Assert.Contains("achievement set: SLIME_BABY", output.ToString());
        // The solved level must be appended at the end of the saved list.
        Assert.EndsWith("," + level, Prefs.Trim());
    }

    [Fact]
    public void JournalPagesThroughUnlockedEntriesAndCloses()
    {
        Start("Intro,Wall1,Shooter1");
        Run("click consoleImage", "wait 1", "press Beginnings");
        Assert.Equal("1: Beginnings\n\n", Title);
        // Page text comes from the story file, so this checks the exact text for page 1.
        Assert.Equal("Page 1 of the journal, in the chapter Beginnings.\n\nPlaceholder text stands here for the story of this page.", Text("journalEntryContent"));
        Run("press journalEntryNextButton");
        Assert.Equal("2: Beginnings\n\n", Title);
        // Only three pages are unlocked, so the second press has no effect. Likewise, three
        // Previous presses from page 3 stop at page 1.
        Run("press journalEntryNextButton", "press journalEntryNextButton");
        Assert.Equal("3: Beginnings\n\n", Title);
        Run("press journalEntryPreviousButton", "press journalEntryPreviousButton", "press journalEntryPreviousButton");
        Assert.Equal("1: Beginnings\n\n", Title);
        Run("press journalEntryBackButton");
        Assert.NotNull(Find("Beginnings"));
        Assert.Null(Find("journalEntryScroll"));
        Run("press journalEntryClose", "wait 1");
        Assert.False(LevelManager.instance.consoleExpanded);
        // Closing the journal puts the console button back at its collapsed position, (0, 550).
        Assert.Equal(new Vector2(0, 550), Find("consoleExpandedButton").GetComponent<RectTransform>().anchoredPosition);
    }

    [Fact]
    public void SettingsKeepFontAndVolumeEraseDataAndExit()
    {
        float Value(string slider) => Find(slider).GetComponent<UnityEngine.UI.Slider>().value;
        float FontSize() => Find("journalEntryContent").GetComponent<TMPro.TextMeshProUGUI>().fontSize;
        Start("Intro");
        // A font slider value of 5 is saved as fontSize=20. The volume goes straight to
        // AudioListener and into prefs.
        Run("click consoleImage", "wait 1", "press journalEntrySettingsButton", "slide fontSlider 5", "slide soundSlider 0.5");
        Assert.Equal(0.5f, AudioListener.volume);
        Assert.Contains("fontSize=20\n", Prefs);
        Assert.Contains("volume=0.5\n", Prefs);
        Run("press journalEntryBackButton", "press Beginnings");
        Assert.Equal(20f, FontSize());
        Run("press journalEntrySettingsButton", "press exitButton");
        Assert.True(Engine.QuitRequested);
        // The volume is reset before the second Start, so the 0.5 read afterwards must come from
        // the saved file.
        AudioListener.volume = 1f;
        // Start with no argument keeps the prefs file, which is the same as a restart after Exit.
        Start();
        Assert.Equal(0.5f, AudioListener.volume);
        Run("click consoleImage", "wait 1", "press Beginnings");
        Assert.Equal(20f, FontSize());
        Run("press journalEntrySettingsButton");
        Assert.Equal(5f, Value("fontSlider"));
        Assert.Equal(0.5f, Value("soundSlider"));
        Run("press eraseDataButton");
        Assert.NotNull(Find("confirmEraseDataButton"));
        Run("press confirmEraseDataButton", "wait 2");
        // Erasing empties the file, including the settings, and restarts at Intro.
        Assert.Equal("", Prefs);
        Assert.NotNull(Find("hex_0_0"));
        // AudioListener.volume is static, so it is reset here for the next test.
        AudioListener.volume = 1f;
    }

    [Fact]
    public void StoryFileGivesFiveChaptersAndThirtyEightPages()
    {
        Start("Intro");
        // The prefab child is the template for the chapter buttons, so it is filtered out of the
        // chapter list.
        var chapters = Find("chapterVerticalLayout").transform.Cast<Transform>().Select(t => t.name).Where(n => n != "chapterButtonPrefab");
        Assert.Equal(new[] { "Beginnings", "Currents", "Crossings", "Signals", "Orbit" }, chapters);
        // Entries are indexed from 0, so index 37 is page 38, and index 38 is out of range.
        Assert.Equal(38, StoryConsole.UnlockNewEntry(37).pageNumber);
        Assert.Throws<ArgumentOutOfRangeException>(() => StoryConsole.UnlockNewEntry(38));
    }

    [Fact]
    public void AllSolvedShowsEveryLevelUnlockedAndLastPage()
    {
        Start(string.Join(",", Scenes.Levels));
        // Even with every level solved, the board shows every level as UNLOCKED, not COMPLETED.
        Assert.All(Scenes.Levels, level => Assert.Equal(S.UNLOCKED, Status(level)));
        Run("click consoleImage", "wait 1", "press Orbit");
        Assert.Equal("32: Orbit\n\n", Title);
        // Page 38 is the last, so seven presses from page 32 stop there; the seventh press changes
        // nothing.
        for (int i = 0; i < 7; i++) Run("press journalEntryNextButton");
        Assert.Equal("38: Orbit\n\n", Title);
    }
}
