// Stands in for Reporter, the in-game log viewer that ReporterGUI forwards OnGUI to. It collects
// log lines; each OnGUIDraw shows the lines written since the last draw by writing them to
// standard error, one a line prefixed "[Reporter] ".
using System;
using System.Collections.Generic;
using UnityEngine;

public class Reporter : MonoBehaviour
{
    readonly List<string> pending = new List<string>();
    List<string> shown = new List<string>();

    /// <summary>The lines shown by the last OnGUIDraw.</summary>
    public IReadOnlyList<string> Shown => shown;

    void Awake()
    {
        Application.logMessageReceived += OnLog;
    }

    void OnLog(string condition, string stackTrace, LogType type)
    {
        // A destroyed viewer (EngineHost.Reset destroys all) stops listening.
        if (this == null)
        {
            Application.logMessageReceived -= OnLog;
            return;
        }
        pending.Add(type == LogType.Log ? condition : type + ": " + condition);
    }

    public void OnGUIDraw()
    {
        shown = new List<string>(pending);
        pending.Clear();
        foreach (string line in shown)
            Console.Error.WriteLine("[Reporter] " + line);
    }
}
