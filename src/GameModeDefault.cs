/*
 * Adds the default win and loss rules on top of GameModeBase. The player must deliver at least
 * PassengerCount passengers and TotalCargoCount coal, oil and container combined before
 * MaxGameTime minutes of game time elapse. Reset checks the parameter type and passes the targets
 * to the statistics panel. Update runs the base loop and then checks progress until a result is
 * reached.
 */
using UnityEngine;

class GameModeDefault : GameModeBase
{
	internal class GameModeDefaultParameters : GameModeBaseParameters
	{
		internal float MaxGameTime = 10;
		internal int PassengerCount = 10;
		internal int TotalCargoCount = 10;

		internal GameModeDefaultParameters(float maxGameTime, int passengerCount, int totalCargoCount, int initialMoneyCount, float cargoAppearIntervalMin, float cargoAppearIntervalMax, int initialCivicStationCount, int[] initialCivicStationIndices, int initialCargoStationCount, int[] initialCargoStationIndices, int openNewCivicStationInterval, int openNewCargoStationInterval, Vector2[] generatePassengersKeyFrames, Vector2[] generateCargoKeyFrames)
			: base (initialMoneyCount, cargoAppearIntervalMin, cargoAppearIntervalMax, initialCivicStationCount, initialCivicStationIndices, initialCargoStationCount, initialCargoStationIndices, openNewCivicStationInterval, openNewCargoStationInterval, generatePassengersKeyFrames, generateCargoKeyFrames)
		{
			MaxGameTime = maxGameTime;
			PassengerCount = passengerCount;
			TotalCargoCount = totalCargoCount;
		}
	}

	bool GameOver = false;

	public GameModeDefault()
	{
	}

	/// <summary>
	/// Hides the base Parameters. After a successful Reset both refer to the same object, because
	/// base.Reset runs first with the same argument.
	/// </summary>
	internal GameModeDefaultParameters Parameters { get; private set; }

	internal override void Reset(GameModeParameters parameters, StationParameters stationParameters)
	{
		base.Reset(parameters, stationParameters);
		this.Parameters = parameters as GameModeDefaultParameters;

		if (this.Parameters == null)
		{
			Debug.LogError("Wrong type of parameters " + parameters.GetType() + " in game mode " + GetType());
			return;
		}
		Debug.Log("Default game mode");

		// The limit is stored in minutes and converted to seconds here and in each check.
		Game.mGameRoot.DetailedStatisticsPanelController.SetWinConditions(this.Parameters.PassengerCount, this.Parameters.TotalCargoCount, GameUtil.MinutesToSeconds(Parameters.MaxGameTime));
	}

	void Update()
	{
		UpdateBase();
		UpdateGameModeProgress();
	}

	void UpdateGameModeProgress()
	{
		// GameOver prevents repeated windows and saves once a result is shown, while the base loop
		// keeps running.
		if (GameOver)
		{
			return;
		}

		long curentPassengersDelivered = Game.Statistics.GetCargoDelivered(Cargo.Type.Passanger);
		long currentCargoDelivered =
			Game.Statistics.GetCargoDelivered(Cargo.Type.Coal) +
				Game.Statistics.GetCargoDelivered(Cargo.Type.Oil) +
				Game.Statistics.GetCargoDelivered(Cargo.Type.Container);

		// Victory is checked first and requires the clock to still be within the limit. Once the
		// limit has passed, only defeat can follow.
		if (curentPassengersDelivered >= Parameters.PassengerCount &&
			currentCargoDelivered >= Parameters.TotalCargoCount &&
			Game.GameTime <= GameUtil.MinutesToSeconds(Parameters.MaxGameTime))
		{
			ProcessVictory();
			return;
		}

		if (Game.GameTime > GameUtil.MinutesToSeconds(Parameters.MaxGameTime))
		{
			ProcessDefeat();
			return;
		}

	}

	void ProcessVictory()
	{
		Game.mGameRoot.OpenGameVictoryWindow_Default();
		GameOver = true;
		PlayerData.UpdateBestTime(LevelLoader.LevelNumber, LevelLoader.GameModeType, Game.GameTime, false);
		// Unlocks the next level number before saving.
		PlayerData.SetLevelEnabled(LevelLoader.LevelNumber + 1, true);
		PlayerData.Save();
	}

	void ProcessDefeat()
	{
		Game.mGameRoot.OpenGameDefeatWindow_Default();
		GameOver = true;
	}

	internal override void ContinueAfterGameOver()
	{

	}
}
