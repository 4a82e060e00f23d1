using System;
using UnityEngine;
using Xunit;

public class GameDesignTests
{
    [Fact]
    public void PercentsAddOnTopOfTheBaseValueUntilReset()
    {
        var value = new GameDesign.VariableValue(40);
        var other = new GameDesign.VariableValue(10);
        new GameDesign.VariableValue.Percent(10, value).Add();
        Assert.Equal(44f, value.Value, 3);
        // each upgrade step is its own percent, so the steps stack
        foreach (var step in GameDesign.VariableValue.Percent.Array(GameUtil.Array(value, other), GameUtil.Array(10, 20)))
        {
            step.Add();
        }
        Assert.Equal(56f, value.Value, 3);
        Assert.Equal(13f, other.Value, 3);
        GameDesign.Reset();
        Assert.Equal(40f, value.Value, 3);
        Assert.Equal(10f, other.Value, 3);
    }

    [Fact]
    public void ThePercentOfOneKeyDoesNotStack()
    {
        GameDesign.Reset();
        int price = GameDesign.GetDeliveredPrice(Cargo.Type.Coal);
        var mode = new object();
        GameDesign.CoalDeliveredPrice.AddPercent(mode, 100);
        GameDesign.CoalDeliveredPrice.AddPercent(mode, 100);
        Assert.Equal(2 * price, GameDesign.GetDeliveredPrice(Cargo.Type.Coal));
        GameDesign.CoalDeliveredPrice.AddPercent(new object(), 100);
        Assert.Equal(3 * price, GameDesign.GetDeliveredPrice(Cargo.Type.Coal));
        GameDesign.Reset();
        Assert.Equal(price, GameDesign.GetDeliveredPrice(Cargo.Type.Coal));
    }

    [Fact]
    public void DeliveredPriceIsAWholeNumberForEachCargoAndZeroForNone()
    {
        GameDesign.Reset();
        var prices = new[] { GameDesign.PassengerDeliverPrice, GameDesign.CoalDeliveredPrice, GameDesign.OilDeliveredPrice, GameDesign.ContainterDeliveredPrice };
        for (int i = 0; i != Cargo.Type.Values.Length; ++i)
        {
            Assert.True(GameDesign.GetDeliveredPrice(Cargo.Type.Values[i]) > 0);
            Assert.Equal(Mathf.RoundToInt(prices[i].Value), GameDesign.GetDeliveredPrice(Cargo.Type.Values[i]));
        }
        Assert.Equal(0, GameDesign.GetDeliveredPrice(Cargo.Type.None));
    }

    [Theory]
    [InlineData(1)]
    [InlineData(2)]
    [InlineData(3)]
    [InlineData(4)]
    [InlineData(5)]
    [InlineData(6)]
    [InlineData(7)]
    public void EachLevelHasParametersForEveryModeWithinItsStations(int level)
    {
        int civic = GameDesign.GameModes.GetStationCount(level, Train.Type.Civic);
        int cargo = GameDesign.GameModes.GetStationCount(level, Train.Type.Cargo);
        Assert.Equal(3 + level, civic);
        Assert.Equal(2 + level / 2, cargo);

        foreach (var mode in new[] { typeof(GameModeDefault), typeof(GameModeSurvival) })
        {
            var p = Assert.IsAssignableFrom<GameModeBase.GameModeBaseParameters>(GameDesign.GameModes.GetGameModeParameters(level, mode));
            Assert.Equal(mode == typeof(GameModeDefault) ? typeof(GameModeDefault.GameModeDefaultParameters) : typeof(GameModeSurvival.GameModeSurvivalParameters), p.GetType());
            Assert.True(p.InitialCivicStationIndices.Length >= p.InitialCivicStationCount);
            Assert.True(p.InitialCargoStationIndices.Length >= p.InitialCargoStationCount);
            Assert.All(p.InitialCivicStationIndices, i => Assert.InRange(i, 0, civic - 1));
            Assert.All(p.InitialCargoStationIndices, i => Assert.InRange(i, 0, cargo - 1));
            Assert.True(MathUtil.CheckKeyFrames(p.GeneratePassengersKeyFrames) && MathUtil.CheckKeyFrames(p.GenerateCargoKeyFrames));
        }

        var e = Assert.IsType<GameModeEvacuation.GameModeEvacuationParameters>(GameDesign.GameModes.GetGameModeParameters(level, typeof(GameModeEvacuation)));
        Assert.All(e.PossibleCivicEvacuationStations, i => Assert.InRange(i, 0, civic - 1));
        Assert.All(e.PossibleCargoEvacuationStations, i => Assert.InRange(i, 0, cargo - 1));

        var r = Assert.IsType<GameModeRelax.GameModeRelaxParameters>(GameDesign.GameModes.GetGameModeParameters(level, typeof(GameModeRelax)));
        Assert.True(MathUtil.CheckKeyFrames(r.GeneratePassengersKeyFrames) && MathUtil.CheckKeyFrames(r.GenerateCargoKeyFrames));
    }
}
