using Xunit;

public class StartTests
{
    [Fact]
    public void PlaysLevelOneInDefaultModeFromTheMainMenu()
    {
        var host = TestHost.Start();
        host.Execute("call MainMenuController.CampaignButtonPressed");
        host.Execute("toggle DefaultMode1 on");
        host.Execute("click LevelButton1");
        host.Execute("key press Escape");
        host.Execute("wait 2");
        string texts = host.Execute("texts");
        Assert.NotNull(Game.mGameRoot);
        Assert.IsType<GameModeDefault>(Game.CurrentGameMode);
        Assert.Contains("CurrentMoneyText: 10000", texts);
        Assert.Contains("GameSpeedText: x1", texts);
        Assert.Empty(host.Errors);
    }
}
