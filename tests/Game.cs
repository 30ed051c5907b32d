/*
 * Base class for game tests. Each instance points the PLAYERPREFS variable at its own temporary
 * file and shortens HexUtilities.FLIP_SPEED. Start may seed the solved list before launching the
 * host, and the other helpers look up objects and read the prefs file. Dispose fails the test if
 * Engine.Errors holds anything, then deletes the file. Parallel runs are turned off because these
 * tests share statics.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the example's host on a fresh prefs file, as a user starts the program.</summary>
public abstract class Game : IDisposable
{
    readonly string prefs = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid() + ".txt");

    protected Game()
    {
        Environment.SetEnvironmentVariable("PLAYERPREFS", prefs);
        AssemblyCSharp.HexUtilities.FLIP_SPEED = 0.25f;
    }

    protected void Start(string solvedPuzzles = null, bool autoSolve = false)
    {
        // With no list given, the file is left as it is, so a second Start reads whatever the
        // first session saved.
        if (solvedPuzzles != null) File.WriteAllText(prefs, "solvedPuzzles=" + solvedPuzzles + "\n");
        Host.Start(autoSolve);
        Host.Wait(1.5f);
    }

    protected static string Run(params string[] commands) => string.Concat(commands.Select(Host.Run));

    protected static GameObject Find(string name) => GameObject.Find(name);

    protected static AssemblyCSharp.LevelSelectHex.LevelStatus Status(string level) => Find(level).GetComponent<AssemblyCSharp.LevelSelectHex>().levelStatus;

    protected string Prefs => File.Exists(prefs) ? File.ReadAllText(prefs) : "";

    public void Dispose()
    {
        Assert.Empty(Engine.Errors);
        File.Delete(prefs);
    }
}
