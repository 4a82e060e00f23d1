/*
 * Runs the evacuation mode. One random civic station becomes an evacuation target, and so does one
 * random cargo station when there are at least two cargo stations and candidates are listed. Every
 * other station gets a fixed amount to send to its target. Each Generator drops a random share of
 * its total at Start and releases the rest at a constant rate over part of the time limit. Update
 * ticks the generators and the indicator, then declares victory when all passengers are delivered
 * or defeat when time runs out.
 */
using UnityEngine;
using System.Collections.Generic;

class GameModeEvacuation : GameMode
{
	internal class GameModeEvacuationParameters : GameMode.GameModeParameters
	{
		/// <summary>
		/// Indices into CivicStations and CargoStations from which one evacuation target of each
		/// kind is drawn at random.
		/// </summary>
		internal int[] PossibleCivicEvacuationStations;
		internal int[] PossibleCargoEvacuationStations;
		internal float MaxEvacuationTimeMinutes = 10;
		internal int PassengersToEvacuate = 1000;
		internal int CargoToEvacuate = 1000;
		
		internal GameModeEvacuationParameters(int initialMoneyCount, float cargoAppearIntervalMin, float cargoAppearIntervalMax, int[] possibleCivicEvacuationStations, int[] possibleCargoEvacuationStations, float maxEvacuationTimeMinutes, int passengersToEvacuate, int cargoToEvacuate) :
			base(initialMoneyCount, cargoAppearIntervalMin, cargoAppearIntervalMax)
		{
			PossibleCivicEvacuationStations = possibleCivicEvacuationStations;
			PossibleCargoEvacuationStations = possibleCargoEvacuationStations;
			MaxEvacuationTimeMinutes = maxEvacuationTimeMinutes;
			PassengersToEvacuate = passengersToEvacuate;
			CargoToEvacuate = cargoToEvacuate;
		}
	}

	/// <summary>
	/// Sends a fixed amount of one cargo type from a station to its evacuation station. Start must
	/// run before Update, because Start sets the rate.
	/// </summary>
	internal class Generator
	{
		GameModeEvacuation GM;
		Station Station;
		Station EvacuationStation;
		Cargo.Type CargoType;
		int CargoToGenerate;
		/// <summary>
		/// Counts down to zero, and Update stops once it gets there, so at most CargoToGenerate is
		/// added in all.
		/// </summary>
		int CargoLeftToGenerate;
		float GenerationSpeed;
		float GeneratedCargo;
		float TimeToGenerateAllSeconds;
		float CurrentTime;
		float UpdateStationIndicatorTime;


		internal Generator(GameModeEvacuation gm, Station station, Station evacuationStation, Cargo.Type cargoType, int cargoToGenerate, float timeToGenerateAllSeconds)
		{
			GM = gm;
			Station = station;
			EvacuationStation = evacuationStation;
			CargoType = cargoType;
			CargoToGenerate = cargoToGenerate;
			CargoLeftToGenerate = cargoToGenerate;
			TimeToGenerateAllSeconds = timeToGenerateAllSeconds;

			UpdateStationIndicatorTime = MathUtil.Rand.Next(GM.Parameters.CargoAppearIntervalMin, GM.Parameters.CargoAppearIntervalMax);
		}

		internal void Start()
		{
			//Fill at least 30% of station at the start.
			int cargoStart = (int)(CargoToGenerate * MathUtil.Rand.Next(0.3f, 0.6f));
			Station.AddCargo(CargoType, EvacuationStation, cargoStart, true);
			CargoLeftToGenerate -= cargoStart;

			// Example: 100 cargo with a start share of 0.4 leaves 60 to spread over 300 seconds, a
			// rate of 0.2 per second.
			GenerationSpeed = CargoLeftToGenerate / TimeToGenerateAllSeconds;
		}

		internal void Update(float deltaTime)
		{
			if (CargoLeftToGenerate <= 0)
			{
				return;
			}
			
			CurrentTime += deltaTime;
			GeneratedCargo += GenerationSpeed * deltaTime;
			
			if (CurrentTime >= UpdateStationIndicatorTime)
			{
				CurrentTime -= UpdateStationIndicatorTime;
				
				UpdateStationIndicatorTime = MathUtil.Rand.Next(GM.Parameters.CargoAppearIntervalMin, GM.Parameters.CargoAppearIntervalMax);
				
				// The cap keeps the last release from going past the total when the accumulated
				// amount runs ahead of it.
				int cargoToCreate = Mathf.Min((int)GeneratedCargo, CargoLeftToGenerate);
				if (cargoToCreate > 0)
				{
					GeneratedCargo -= cargoToCreate;
					CargoLeftToGenerate -= cargoToCreate;
					Station.AddCargo(CargoType, EvacuationStation, cargoToCreate, true);
				}
			}
		}
	}

	internal const string PassengersEvacuated = "PassengersEvacuated";

	List<Generator> Generators = new List<Generator>();
	GameUtil.TimerEventNoRepeat UpdateIndicatorEvent;

	Station EvacuationStationCivic;
	Station EvacuationStationCargo;
	bool GameOver = false;

	public GameModeEvacuation()
	{
	}

	internal GameModeEvacuationParameters Parameters { get; private set; }

	/// <summary>
	/// A null list logs an error and falls back to index 0. Out-of-range entries are only logged
	/// and may still be picked.
	/// </summary>
	int GetEvacuationStationIndex(int[] indices, List<Station> stations)
	{
		if (indices == null)
		{
			Debug.LogError("Empty possible evacuation stations list");
			return 0;
		}
		
		foreach (var i in indices)
		{
			if (i >= stations.Count)
			{
				Debug.LogError("Invalid evacuation station index: " + i + ", max value is:" + (stations.Count - 1));
			}
		}
		
		return indices[MathUtil.Random.Next(indices.Length)];
	}

	int GetCivicEvacuationStationIndex()
	{
		return GetEvacuationStationIndex(this.Parameters.PossibleCivicEvacuationStations, CivicStations);
	}

	int GetCargoEvacuationStationIndex()
	{
		return GetEvacuationStationIndex(this.Parameters.PossibleCargoEvacuationStations, CargoStations);
	}

	/// <summary>
	/// Splits PassengersToEvacuate over the non-evacuation civic stations in proportion to their
	/// generation factors, then corrects for truncation so the shares add up to the target.
	/// </summary>
	void InitCivicGenerators()
	{
		float totalCivicStationWeight = 0;

		for (int i = 0; i != CivicStations.Count; ++i)
		{
			var s = CivicStations[i];
			if (s == EvacuationStationCivic)
			{
				continue;
			}
			totalCivicStationWeight += this.StationParameters.GetCivicGenerationFactor(i);
		}

		int generated = 0;
		//This will be cargo count for each station (except EvacuationStationCivic)
		int[] indicators = new int[CivicStations.Count];

		for (int i = 0; i != CivicStations.Count; ++i)
		{
			var s = CivicStations[i];
			if (s == EvacuationStationCivic)
			{
				continue;
			}
			// Example: 100 passengers over three stations of factor 1 gives 33 each, 99 in all,
			// which leaves one for the correction loop.
			int passengersCount = (int)(this.Parameters.PassengersToEvacuate * this.StationParameters.GetCivicGenerationFactor(i) / totalCivicStationWeight);
			generated += passengersCount;
			indicators[i] = passengersCount;
		}

		// The correction starts at a random station and walks round, adding or removing one at a
		// time and skipping the evacuation station and, when removing, stations with a zero share.
		// With no other civic station nothing can be added, and the check below lowers the target.
		int n = MathUtil.Random.Next(indicators.Length);
		// The evacuation station's entry in indicators stays zero and is never adjusted.
		int evacuationStationIndex = CivicStations.IndexOf(EvacuationStationCivic);

		while (generated != this.Parameters.PassengersToEvacuate && CivicStations.Count > 1)
		{
			int stationIndex = n % indicators.Length;
			if (stationIndex == evacuationStationIndex || (indicators[stationIndex] == 0 && generated > this.Parameters.PassengersToEvacuate))
			{
				++n;
				continue;
			}

			if (generated > this.Parameters.PassengersToEvacuate)
			{
				--generated;
				--indicators[stationIndex];
				++n;
				continue;
			}
			if (generated < this.Parameters.PassengersToEvacuate)
			{
				++generated;
				++indicators[stationIndex];
				++n;
				continue;
			}
			break;
		}

		for (int i = 0; i != CivicStations.Count; ++i)
		{
			var station = CivicStations[i];
			
			if (station == EvacuationStationCivic)
			{
				continue;
			}

			// Passengers are spread over 40 to 60 percent of the time limit, so all of them appear
			// before time runs out.
			Generators.Add(new Generator(this, station, EvacuationStationCivic, Cargo.Type.Passanger, indicators[i], GameUtil.MinutesToSeconds(this.Parameters.MaxEvacuationTimeMinutes) * MathUtil.Rand.Next(0.4f, 0.6f)));
		}

		//Check
		int assignedPassengers = 0;
		foreach (int c in indicators)
		{
			assignedPassengers += c;
		}

		// If the shares still miss the target, the target is lowered to what was assigned, which
		// keeps the victory count reachable.
		if (assignedPassengers != this.Parameters.PassengersToEvacuate)
		{
			Debug.LogError("Wrong cargo count set to indicators. Algorithm error.");
			this.Parameters.PassengersToEvacuate = assignedPassengers;
		}
	}

	/// <summary>
	/// Each non-evacuation cargo station gets an equal slice of CargoToEvacuate scaled by its
	/// factor, split among coal, oil and container by random shares. Truncation can leave the
	/// totals slightly under the target, and victory does not depend on cargo.
	/// </summary>
	void InitCargoGenerators()
	{
		for (int i = 0; i != CargoStations.Count; ++i)
		{
			var station = CargoStations[i];
			
			if (station == EvacuationStationCargo)
			{
				continue;
			}
			
			var cargoShares = MathUtil.Collection.ScaleElementSumm(1, new float[] {MathUtil.Rand.Next(1f, 2f), MathUtil.Rand.Next(1f, 2f), MathUtil.Rand.Next(1f, 2f)});
			
			// Example: 1000 cargo and five cargo stations give 250 per station at factor 1.
			int stationGenerationCount = (int)(((float)this.Parameters.CargoToEvacuate / (CargoStations.Count - 1)) * this.StationParameters.GetCargoGenerationFactor(i)); 
			
			// Cargo is spread over 70 to 90 percent of the time limit, with each type drawing its
			// own fraction.
			Generators.Add(new Generator(this, station, EvacuationStationCargo, Cargo.Type.Coal, (int)(stationGenerationCount * cargoShares[0]), GameUtil.MinutesToSeconds(this.Parameters.MaxEvacuationTimeMinutes) * MathUtil.Rand.Next(0.7f, 0.9f)));
			Generators.Add(new Generator(this, station, EvacuationStationCargo, Cargo.Type.Oil, (int)(stationGenerationCount * cargoShares[1]), GameUtil.MinutesToSeconds(this.Parameters.MaxEvacuationTimeMinutes) * MathUtil.Rand.Next(0.7f, 0.9f)));
			Generators.Add(new Generator(this, station, EvacuationStationCargo, Cargo.Type.Container, (int)(stationGenerationCount * cargoShares[2]), GameUtil.MinutesToSeconds(this.Parameters.MaxEvacuationTimeMinutes) * MathUtil.Rand.Next(0.7f, 0.9f)));
		}
	}

	/// <summary>
	/// The civic target must be chosen before InitCivicGenerators, which excludes it. Generators
	/// are started only after all of them are built, and the indicator is drawn once before its
	/// timer takes over.
	/// </summary>
	internal override void Reset(GameModeParameters parameters, StationParameters stationParameters)
	{
		base.Reset(parameters, stationParameters);
		this.Parameters = parameters as GameModeEvacuationParameters;

		if (this.Parameters == null)
		{
			Debug.LogError("Wrong type of parameters " + parameters.GetType() + " in game mode " + GetType());
			return;
		}

		Debug.Log("Evacuation game mode");
		Generators.Clear();
		
		EvacuationStationCivic = CivicStations[GetCivicEvacuationStationIndex()];
		Game.mGameRoot.CivicEvacuationStationButtonController.Station = EvacuationStationCivic;
		Game.mGameRoot.CivicEvacuationStationButtonController.gameObject.SetActive(true);

		Game.mGameRoot.EvacuationIndicatorPanel.SetActive(true);
		UpdateIndicator();
		UpdateIndicatorEvent = new GameUtil.TimerEventNoRepeat(UpdateIndicator, 0.15f);

		InitCivicGenerators();

		// With fewer than two cargo stations or no candidates, every cargo station is disabled and
		// no cargo generators are created.
		if (CargoStations.Count > 1)
		{
			if (this.Parameters.PossibleCargoEvacuationStations != null && this.Parameters.PossibleCargoEvacuationStations.Length > 0)
			{
				EvacuationStationCargo = CargoStations[GetCargoEvacuationStationIndex()];
				Game.mGameRoot.CargoEvacuationStationButtonController.Station = EvacuationStationCargo;
				Game.mGameRoot.CargoEvacuationStationButtonController.gameObject.SetActive(true);

				InitCargoGenerators();
			}
			else
			{
				Debug.LogError("No cargo evacuation points are set. Hoewever cargo stations are present on level.");
				SetStationsEnable(CargoStations, false);
			}
		}
		else
		{
			//Only 1 cargo station.
			SetStationsEnable(CargoStations, false);
		}

		foreach (var g in Generators)
		{
			g.Start();
		}

		// Calls AddPercent with this mode and 100 on the delivered price of each cargo type.
		GameDesign.CoalDeliveredPrice.AddPercent(this, 100);
		GameDesign.OilDeliveredPrice.AddPercent(this, 100);
		GameDesign.ContainterDeliveredPrice.AddPercent(this, 100);
	}

	void Update()
	{
		// Generators and the indicator keep running after the game ends, and only the result
		// checks stop.
		foreach (var g in Generators)
		{
			g.Update(Time.deltaTime);
		}

		UpdateIndicatorEvent.Update(Time.deltaTime);

		if (GameOver)
		{
			return;
		}

		// Victory is checked before time, so delivering the last passenger on the final frame
		// still wins.
		if (GetPassengersLeft() <= 0)
		{
			ProcessVictory();
			return;
		}

		if (GetTimeLeft() <= 0)
		{
			ProcessDefeat();
			return;
		}
	}

	void ProcessVictory()
	{
		Game.mGameRoot.OpenGameVictroyWindow_Evacuation();
		GameOver = true;

		// A win records the full target as the evacuated count.
		PlayerData.SetValueForLevel(PassengersEvacuated, this.Parameters.PassengersToEvacuate, LevelLoader.LevelNumber, LevelLoader.GameModeType);
		
		PlayerData.UpdateBestTime(LevelLoader.LevelNumber, LevelLoader.GameModeType, Game.GameTime, false);

		PlayerData.Save();
	}

	void ProcessDefeat()
	{
		Game.mGameRoot.OpenGameDefeatWindow_Evacuation();
		GameOver = true;

		// A loss stores the delivered passenger count only if it beats any value already stored.
		if (PlayerData.HasValueForLevel(PassengersEvacuated, LevelLoader.LevelNumber, LevelLoader.GameModeType))
		{
			int highScore = PlayerData.GetIntValueForLevel(PassengersEvacuated, LevelLoader.LevelNumber, LevelLoader.GameModeType);
			int current = (int)(Game.Statistics.GetCargoDelivered(Cargo.Type.Passanger));
			if (current > highScore)
			{
				PlayerData.SetValueForLevel(PassengersEvacuated, current, LevelLoader.LevelNumber, LevelLoader.GameModeType);
			}
		}
		else
		{
			PlayerData.SetValueForLevel(PassengersEvacuated, (int)(Game.Statistics.GetCargoDelivered(Cargo.Type.Passanger)), LevelLoader.LevelNumber, LevelLoader.GameModeType);
		}

		PlayerData.Save();
	}

	float GetTimeLeft()
	{
		return GameUtil.MinutesToSeconds(Parameters.MaxEvacuationTimeMinutes) - Game.GameTime;
	}

	int GetPassengersLeft()
	{
		return Parameters.PassengersToEvacuate - (int)Game.Statistics.GetCargoDelivered(Cargo.Type.Passanger);
	}

	void UpdateIndicator()
	{
		// Time left is clamped at zero, while the passenger count can go negative if more than the
		// target were delivered.
		Game.mGameRoot.EvacuationIndicatorTimeLeftText.text = GameUtil.FormatTimeBlink(Mathf.Max(0, GetTimeLeft()), false);
		Game.mGameRoot.EvacuationIndicatorPassengersLeftText.text = GetPassengersLeft().ToString();
	}

	internal override void ContinueAfterGameOver()
	{
		// Hides the indicator when play continues past the result.
		Game.mGameRoot.EvacuationIndicatorPanel.SetActive(false);
	}
}
