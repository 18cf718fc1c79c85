using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts a scene as the example does, with PlayerPrefs in a folder of the test's own; Restart keeps
/// that folder, as a restart of the program keeps the device's prefs.
/// </summary>
public sealed class Game : IDisposable
{
    public readonly string prefs = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
    public MainManager main;

    public Game(string scene = "Main") { Start(scene); }

    public void Start(string scene = "Main")
    {
        EngineHost.Reset();
        Application.persistentDataPath = prefs;
        main = SceneBuilder.Build(scene);
        EngineHost.Frame();
    }

    public string Do(params string[] commands) => string.Join("\n", commands.Select(Program.Run).Where(r => r != null));

    public string Look => Program.Look();

    public void Dispose()
    {
        EngineHost.Reset();
        if (Directory.Exists(prefs)) Directory.Delete(prefs, true);
    }
}
