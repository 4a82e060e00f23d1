// Part of the host, the stand-in for the Unity player and its scenes: the program that starts the game and reads commands.
using System;
using System.IO;

internal static class Program
{
    static int Main(string[] args)
    {
        string dataDir = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
        string commandFile = null;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--data" && i + 1 < args.Length) dataDir = args[++i];
            else commandFile = args[i];
        }
        if (string.IsNullOrEmpty(dataDir))
        {
            dataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "railway-game");
        }
        var session = new HostSession(dataDir, Console.Out);
        using (var input = commandFile != null ? new StreamReader(commandFile) : Console.In)
        {
            string line;
            while (!session.Ended && !UnityEngine.Engine.QuitRequested && (line = input.ReadLine()) != null)
            {
                session.Execute(line);
            }
        }
        session.Quit();
        return 0;
    }
}
