/*
 * Sets up a level for a game mode and lets the mode switch stations on and off. Reset adds the
 * starting money to the game statistics and keeps the station parameters. It then gathers the
 * civic and cargo stations from the railway network's station manager, so the network's stations
 * must already exist when it runs. Each subclass picks which stations SetStationsEnable opens and
 * defines ContinueAfterGameOver.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Base of the game modes: gives the level its starting money and collects its stations; each mode
/// decides which stations it opens.
/// </summary>
abstract class GameMode : MonoBehaviour
{
	internal class GameModeParameters
	{
		internal int InitialMoneyCount;
		internal float CargoAppearIntervalMin;
		internal float CargoAppearIntervalMax;

		internal GameModeParameters(int initialMoneyCount, float cargoAppearIntervalMin, float cargoAppearIntervalMax)
		{
			InitialMoneyCount = initialMoneyCount;
			CargoAppearIntervalMin = cargoAppearIntervalMin;
			CargoAppearIntervalMax = cargoAppearIntervalMax;
		}
	}

	internal StationParameters StationParameters { get; private set; }
	internal List<Station> CivicStations { get; private set; }
	internal List<Station> CargoStations { get; private set; }

	internal virtual void Reset(GameModeParameters parameters, StationParameters stationParameters)
	{
		Game.Statistics.AddMoney(parameters.InitialMoneyCount);
		StationParameters = stationParameters;
		CivicStations = Game.mGameRoot.mRailwayNetwork.mStationManager.CollectStations(Train.Type.Civic);
		CargoStations = Game.mGameRoot.mRailwayNetwork.mStationManager.CollectStations(Train.Type.Cargo);
		// Check runs only after both lists are filled, because it is given their two counts.
		stationParameters.Check(CivicStations.Count, CargoStations.Count);
	}

	internal void SetStationsEnable(List<Station> stations, bool enable)
	{
		foreach (var station in stations)
		{
			station.Enabled = enable;
		}
	}

	internal abstract void ContinueAfterGameOver();
}
