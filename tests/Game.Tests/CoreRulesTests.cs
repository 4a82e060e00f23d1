using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

public class CoreRulesTests
{
    [Fact]
    public void GameSpeedStepsBetweenX0AndX8()
    {
        Game.Paused = false;
        var speed = new Game.GameSpeed();
        Assert.Equal("x1", speed.GetSpeedString());
        while (speed.IncreaseSpeed()) { }
        Assert.Equal("x8", speed.GetSpeedString());
        Assert.False(speed.Paused);
        while (speed.DecreaseSpeed()) { }
        Assert.Equal("x0", speed.GetSpeedString());
        Assert.True(speed.Paused);
        // stepping down to zero leaves x0.5 as the speed to resume to
        speed.Resume();
        Assert.Equal("x0.5", speed.GetSpeedString());
    }

    [Fact]
    public void GameSpeedResumesTheSpeedStoredBeforePause()
    {
        var speed = new Game.GameSpeed();
        speed.IncreaseSpeed();
        speed.IncreaseSpeed();
        speed.Pause();
        Assert.True(speed.Paused);
        Game.Paused = true;
        speed.Resume();
        Assert.True(speed.Paused);
        Game.Paused = false;
        speed.Resume();
        Assert.Equal("x2", speed.GetSpeedString());
        speed.PauseNow();
        speed.Pause();
        speed.Resume();
        Assert.Equal("x1", speed.GetSpeedString());
    }

    [Fact]
    public void GameInputGivesInputToTheHighestPriority()
    {
        var input = new Game.GameInput();
        Assert.True(input.CanHandleInput(Game.GameInput.CameraController));
        input.AddHandlerPriority(Game.GameInput.CameraController);
        input.AddHandlerPriority(Game.GameInput.ColorSelectPanel);
        input.AddHandlerPriority(Game.GameInput.RouteSelectPanel);
        Assert.False(input.CanHandleInput(Game.GameInput.CameraController));
        Assert.False(input.CanHandleInput(Game.GameInput.RouteSelectPanel));
        Assert.True(input.CanHandleInput(Game.GameInput.ColorSelectPanel));
        input.RemoveHandlerPriority(Game.GameInput.ColorSelectPanel);
        Assert.True(input.CanHandleInput(Game.GameInput.RouteSelectPanel));
        input.ClearHandlerPrioryties();
        Assert.True(input.CanHandleInput(Game.GameInput.CameraController));
    }

    [Fact]
    public void PlayerDataWritesDefaultsAndReadsThemBack()
    {
        string dir = TestHost.NewDataFolder();
        Application.persistentDataPath = dir;
        TestHost.ResetPlayerData();
        PlayerData.Load();
        string file = Path.Combine(dir, "PlayerData.txt");
        Assert.Contains("Levels.3.Enabled=True", File.ReadAllLines(file));
        Assert.False(PlayerData.GetLevelEnabled(4));

        PlayerData.SetMusicVolume(0.25f);
        PlayerData.SetLevelEnabled(2, false);
        PlayerData.Save();
        File.AppendAllText(file, "not a key value line\n");
        TestHost.ResetPlayerData();
        var errors = TestHost.CollectErrors();
        PlayerData.Load();
        Assert.Equal(0.25f, PlayerData.GetMusicVolume());
        Assert.True(PlayerData.GetLevelEnabled(2));
        Assert.Contains(errors, e => e.Contains("Bad line 'not a key value line'"));
    }
}
