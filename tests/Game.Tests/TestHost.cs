using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

/// Test helpers: a fresh data folder, a host session started as the program starts it, and the errors logged.
internal static class TestHost
{
    /// The first call records the game's statics as a fresh process has them, before any test changes them.
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void RecordFreshState()
    {
        HostSession.ResetGameStatics();
    }

    internal static string NewDataFolder()
    {
        string dir = Path.Combine(Path.GetTempPath(), "railway-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    internal static HostSession Start(string dataDir = null)
    {
        return new HostSession(dataDir ?? NewDataFolder(), TextWriter.Null);
    }

    /// PlayerData loads once a process; a new process is what a second start is.
    internal static void ResetPlayerData()
    {
        typeof(PlayerData).GetField("Loaded", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
        typeof(PlayerData).GetField("Data", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, new Dictionary<string, string>());
    }

    internal static List<string> CollectErrors()
    {
        var errors = new List<string>();
        Engine.LogReceived += (type, message) =>
        {
            if (type == LogType.Error) errors.Add(message);
        };
        return errors;
    }
}
