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

    public void Dispose()
    {
        EngineLoop.Reset();
        if (Directory.Exists(Application.persistentDataPath))
            Directory.Delete(Application.persistentDataPath, true);
    }
}
