/*
 * Each test class's constructor resets the engine loop and the gateway, points persistentDataPath
 * at a new temporary folder and sets up Host; Dispose resets the engine again and deletes that
 * folder. Tests run one at a time because they share this static state.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A fresh engine, save folder and gateway for each test.</summary>
public abstract class Harness : IDisposable
{
    protected Harness()
    {
        EngineLoop.Reset();
        Gateway.Server.Reset();
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "tank-tests", Guid.NewGuid().ToString("N"));
        Host.Setup();
    }

    /// <summary>What run prints to the console.</summary>
    protected static string Output(Action run)
    {
        var console = Console.Out;
        var w = new StringWriter();
        Console.SetOut(w);
        // The finally block restores the real console even if run throws.
        try { run(); } finally { Console.SetOut(console); }
        return w.ToString();
    }

    public void Dispose()
    {
        EngineLoop.Reset();
        if (Directory.Exists(Application.persistentDataPath))
            Directory.Delete(Application.persistentDataPath, true);
    }
}
