using Xunit;

public class GameDesignTests
{
    /// An upgrade step over several values (the cargo income upgrade, which no game test buys) raises each of them,
    /// and the steps stack.
    [Fact]
    public void AnUpgradeStepRaisesEachOfItsValuesAndTheStepsStack()
    {
        var value = new GameDesign.VariableValue(40);
        var other = new GameDesign.VariableValue(10);
        foreach (var step in GameDesign.VariableValue.Percent.Array(GameUtil.Array(value, other), GameUtil.Array(10, 20)))
        {
            step.Add();
        }
        Assert.Equal(52f, value.Value, 3);
        Assert.Equal(13f, other.Value, 3);
    }
}
