/*
 * Runs the survival mode. Each frame does the shared base update, then checks whether any
 * station's queue has grown past MaxQueueLength. The first overflow shows the overflow button.
 * Once that button reports game over, the mode opens the survival game-over window and records the
 * play time as a best time. ContinueAfterGameOver lets play go on and the check run again.
 */
using UnityEngine;

class GameModeSurvival : GameModeBase
{
	internal class GameModeSurvivalParameters : GameModeBaseParameters
	{
		internal int MaxQueueLength;

		internal GameModeSurvivalParameters (int maxQueueLength, int initialMoneyCount,
				float cargoAppearIntervalMin, float cargoAppearIntervalMax,
				int initialCivicStationCount, int [] initialCivicStationIndices,
				int initialCargoStationCount, int [] initialCargoStationIndices,
				int openNewCivicStationInterval, int openNewCargoStationInterval,
				Vector2 [] generatePassengersKeyFrames, Vector2 [] generateCargoKeyFrames)
			: base (initialMoneyCount,
			  cargoAppearIntervalMin, cargoAppearIntervalMax,
			  initialCivicStationCount, initialCivicStationIndices,
			  initialCargoStationCount, initialCargoStationIndices,
			  openNewCivicStationInterval, openNewCargoStationInterval,
			  generatePassengersKeyFrames, generateCargoKeyFrames)
		{
			MaxQueueLength = maxQueueLength;
		}
	}

	/// <summary>
	/// Set by ProcessGameOver so the window opens and the time is recorded only once, until
	/// ContinueAfterGameOver clears it.
	/// </summary>
	bool GameOver = false;

	internal GameModeSurvivalParameters Parameters
	{ get; private set; }

	internal override void Reset (GameModeParameters parameters, StationParameters stationParameters)
	{
		base.Reset (parameters, stationParameters);

		Parameters = parameters as GameModeSurvivalParameters;
		if (Parameters == null)
		{
			Debug.LogError ("Wrong type of parameters " + parameters.GetType ()
				+ " in game mode " + this.GetType ());
			return;
		}

		// The overflow button is reset only when the parameters have the survival type.
		Game.mGameRoot.SurvivalOverflowStationButtonController.Reset (this);

		Debug.Log ("Survival game mode");
	}

	void Update ()
	{
		UpdateBase ();
		UpdateGameModeProgress ();
	}

	void UpdateGameModeProgress ()
	{
		if (GameOver) return;

		// Stations are counted only while the button is hidden; once it is shown, the button alone
		// decides when game over arrives.
		if (!Game.mGameRoot.SurvivalOverflowStationButtonController.gameObject.activeSelf)
		{
			int count = Game.mGameRoot.mRailwayNetwork.mStationManager.StationCountQueueOverflow (Parameters.MaxQueueLength);

			if (count > 0)
			{
				Game.mGameRoot.SurvivalOverflowStationButtonController.gameObject.SetActive (true);
			}
		}

		if (Game.mGameRoot.SurvivalOverflowStationButtonController.gameObject.activeSelf
			&& Game.mGameRoot.SurvivalOverflowStationButtonController.GameOver)
		{
			ProcessGameOver ();
		}
	}

	void ProcessGameOver ()
	{
		Game.mGameRoot.OpenGameOverWindow_Survival ();
		GameOver = true;

		// Saved at once so the best time is written as soon as the game ends.
		PlayerData.UpdateBestTime (LevelLoader.LevelNumber, LevelLoader.GameModeType,
			Game.GameTime, true);
		PlayerData.Save ();
	}

	internal override void ContinueAfterGameOver ()
	{
		// Hiding the button and clearing GameOver let the overflow check run again, and a new
		// overflow shows it once more.
		GameOver = false;
		Game.mGameRoot.SurvivalOverflowStationButtonController.gameObject.SetActive (false);
	}
}
