using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Xunit;

[assembly: TestHost.NoGameErrors]

/// Test helpers: a fresh data folder, a host session started as the program starts it, and no error logged by the end of a test.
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

    static readonly List<HostSession> Sessions = new List<HostSession>();

    internal static HostSession Start(string dataDir = null)
    {
        var host = new HostSession(dataDir ?? NewDataFolder(), TextWriter.Null);
        Sessions.Add(host);
        return host;
    }

    /// Fails a test whose game logged an error or whose command answered one (a test that expects one clears it).
    internal sealed class NoGameErrorsAttribute : Xunit.Sdk.BeforeAfterTestAttribute
    {
        public override void Before(MethodInfo test) => Sessions.Clear();

        public override void After(MethodInfo test)
        {
            foreach (var host in Sessions) Assert.Empty(host.Errors);
        }
    }
}
