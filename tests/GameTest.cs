using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the example's MainMenu scene in a fresh data folder, with frames run as fast as they
/// can, and plays it through the example's commands.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly List<string> Log = new List<string>();

    protected GameTest()
    {
        Application.persistentDataPath = Directory.CreateTempSubdirectory("game").FullName;
        Application.logMessageReceived = (message, _, type) => Log.Add(message);
        Program.RealTime = false;
        GameMode.IsMultiplayer = false;
        Time.timeScale = 1f;
        Program.Start();
    }

    /// <summary>Each command, then one frame, as the example runs them.</summary>
    protected void Do(params string[] commands)
    {
        foreach (var command in commands)
        {
            Program.Execute(command);
            Program.Run(1f / 60f);
        }
    }

    protected static GameObject Find(string name) => GameObject.Find(name);
    protected static T Find<T>(string name) => GameObject.Find(name).GetComponent<T>();
    protected static string Text(string name) => Find<TMPro.TMP_Text>(name).text;
    protected static bool Shown(string name) => GameObject.Find(name) != null;
    protected bool Logged(string text) => Log.Any(l => l.Contains(text));

    public void Dispose() => Engine.Reset();
}
