/*
 * With no saved progress, the game opens on Intro instead of the hub. Solving Intro with three
 * rolls saves it, marks it completed, unlocks Wall1 and Shooter1 but not Multiplier1, and opens
 * journal page 1.
 */
using AssemblyCSharp;
using Xunit;

public class StartTests : Game
{
    [Fact]
    public void FirstStartPlaysIntroAndSolvingItUnlocksItsLevels()
    {
        Start();
        Assert.NotNull(Find("hex_3_0"));
        Assert.Null(Find("container"));
        Run("click hex_1_0", "wait 0.5", "click hex_2_0", "wait 0.5", "click hex_3_0", "wait 12");

        Assert.Contains("solvedPuzzles=Intro\n", Prefs);
        Assert.Null(Find("hex_0_0"));
        Assert.Equal(LevelSelectHex.LevelStatus.COMPLETED, Status("Intro"));
        Assert.Equal(LevelSelectHex.LevelStatus.UNLOCKED, Status("Wall1"));
        Assert.Equal(LevelSelectHex.LevelStatus.UNLOCKED, Status("Shooter1"));
        Assert.Equal(LevelSelectHex.LevelStatus.LOCKED, Status("Multiplier1"));
        Assert.Equal("1: Beginnings\n\n", Find("journalEntryTitle").GetComponent<TMPro.TextMeshProUGUI>().text);
    }
}
