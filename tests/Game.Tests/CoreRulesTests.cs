/*
 * Unit tests for two pieces of game state that need no running scene: the speed controller's
 * memory of the speed before a pause, and the input arbiter that lets one registered handler take
 * input at a time. The speed test also sets the static Game.Paused flag, and sets it back to false
 * before the later resumes.
 */
using Xunit;

public class CoreRulesTests
{
    [Fact]
    public void GameSpeedResumesTheSpeedStoredBeforePause()
    {
        var speed = new Game.GameSpeed();
        speed.IncreaseSpeed();
        speed.IncreaseSpeed();
        speed.Pause();
        Assert.True(speed.Paused);
        // With the global Game.Paused flag set, Resume is expected to leave the speed paused.
        Game.Paused = true;
        speed.Resume();
        Assert.True(speed.Paused);
        Game.Paused = false;
        speed.Resume();
        Assert.Equal("x2", speed.GetSpeedString());
        // After PauseNow, the resumed speed is expected to be x1 rather than the x2 stored
        // earlier.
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
        // Insertion order does not decide the winner: ColorSelectPanel was added second but is
        // expected to win over RouteSelectPanel, which was added after it.
        Assert.False(input.CanHandleInput(Game.GameInput.CameraController));
        Assert.False(input.CanHandleInput(Game.GameInput.RouteSelectPanel));
        Assert.True(input.CanHandleInput(Game.GameInput.ColorSelectPanel));
        input.RemoveHandlerPriority(Game.GameInput.ColorSelectPanel);
        Assert.True(input.CanHandleInput(Game.GameInput.RouteSelectPanel));
        input.ClearHandlerPrioryties();
        Assert.True(input.CanHandleInput(Game.GameInput.CameraController));
    }
}
