/*
 * Makes cargo appear at stations in a relaxed game mode. Reset builds one Generator for each civic
 * and cargo station. Each frame, Update turns on only the generators whose station is enabled and
 * has routes, then advances them. A generator builds up fractional amounts at a rate read from key
 * frames for the station's current count of that cargo, scaled by a random factor. At random
 * intervals it turns the whole units into cargo sent to a random reachable station. Reset must
 * receive GameModeRelaxParameters before any generator exists.
 */
using System.Collections.Generic;
using UnityEngine;

class GameModeRelax : GameMode
{
	internal class GameModeRelaxParameters : GameModeParameters
	{
		/// <summary>
		/// Key frames map a station's current count of a cargo type to its generation rate per
		/// minute; passengers use the first array, and coal, oil and containers share the second.
		/// </summary>
		internal Vector2 [] GeneratePassengersKeyFrames;
		internal Vector2 [] GenerateCargoKeyFrames;

		internal GameModeRelaxParameters (int initialMoneyCount,
			float cargoAppearIntervalMin, float cargoAppearIntervalMax,
			Vector2 [] generatePassengersKeyFrames, Vector2 [] generateCargoKeyFrames)
			: base (initialMoneyCount,
				cargoAppearIntervalMin, cargoAppearIntervalMax)
		{
			GeneratePassengersKeyFrames = generatePassengersKeyFrames;
			GenerateCargoKeyFrames = generateCargoKeyFrames;
		}
	}

	internal class Generator
	{
		GameModeRelax GM;
		Station Station;

		/// <summary>
		/// Time since the last payout; a payout happens once it passes UpdateStationIndicatorTime,
		/// which is redrawn from the parameter interval range after each payout.
		/// </summary>
		float CurrentTime;
		float UpdateStationIndicatorTime;

		/// <summary>
		/// Indexed by each cargo type's enum value; holds the fractional amount built up until the
		/// next payout.
		/// </summary>
		float [] CurrentAmount;
		/// <summary>
		/// Random multipliers between 0.5 and 1.5 for each type, redrawn by the timer so stations
		/// don't all generate at the same pace.
		/// </summary>
		float [] GenerationFactors;

		GameUtil.TimerEventNoRepeat UpdateGeneratorFactorsTimer;

		internal bool Enabled;

		internal Generator (Station station, GameModeRelax gm)
		{
			UpdateGeneratorFactorsTimer = new GameUtil.TimerEventNoRepeat (
				UpdateGenerationFactors, 60.0f);

			this.Station = station;
			GM = gm;
			UpdateStationIndicatorTime = MathUtil.Rand.Next (
				GM.Parameters.CargoAppearIntervalMin, GM.Parameters.CargoAppearIntervalMax);

			CurrentAmount = new float [Cargo.Type.Count];
			GenerationFactors = new float [Cargo.Type.Count];
			// Filled now so the first updates don't multiply by all-zero factors and produce
			// nothing.
			UpdateGenerationFactors ();
		}

		void UpdateGenerationFactors ()
		{
			for (int i = 0; i != GenerationFactors.Length; ++i)
			{
				GenerationFactors [i] = MathUtil.Rand.Next (0.5f, 1.5f);
			}
		}

		internal void Update (float deltaTime)
		{
			// A disabled generator is frozen: its timer, clock and amounts all stop advancing.
			if (!Enabled) return;

			UpdateGeneratorFactorsTimer.Update (deltaTime);

			CurrentTime += deltaTime;

			// Civic stations build only passengers and cargo stations only coal, oil and
			// containers; the other types stay at zero and yield nothing at payout.
			if (Station.TrainType == Train.Type.Civic)
			{
				UpdateGeneration (Cargo.Type.Passanger, deltaTime);
			}
			else if (Station.TrainType == Train.Type.Cargo)
			{
				UpdateGeneration (Cargo.Type.Coal, deltaTime);
				UpdateGeneration (Cargo.Type.Oil, deltaTime);
				UpdateGeneration (Cargo.Type.Container, deltaTime);
			}

			if (CurrentTime > UpdateStationIndicatorTime)
			{
				// Subtracting the interval instead of zeroing keeps the overshoot: with an
				// interval of 4 and CurrentTime 4.3, 0.3 carries into the next interval.
				CurrentTime -= UpdateStationIndicatorTime;
				UpdateStationIndicatorTime = MathUtil.Rand.Next (
					GM.Parameters.CargoAppearIntervalMin, GM.Parameters.CargoAppearIntervalMax);

				foreach (Cargo.Type type in Cargo.Type.Values)
				{
					AddCargoToStation (type);
				}
			}
		}
		
		void UpdateGeneration (Cargo.Type type, float deltaTime)
		{
			// The rate depends on how much of the type is already waiting, so the key frames can
			// slow down a filling station. Example: a key-frame value of 6 with factor 1.2 and
			// deltaTime 0.5 adds 0.5 × 0.1 × 1.2 = 0.06.
			float generationSpeed = GM.GetGenerationSpeed (type, Station.CargoContainer.GetCargoCount (type)) / 60.0f;
			CurrentAmount [(int)type.CargoTypeEnum] += deltaTime * generationSpeed
				* GenerationFactors [(int) type.CargoTypeEnum];
		}

		void AddCargoToStation (Cargo.Type type)
		{
			// The cast truncates, so 2.7 gives 2 units and 0.7 stays for a later payout.
			int cargoToRemove = (int)CurrentAmount [(int)type.CargoTypeEnum];

			if (cargoToRemove > 0)
			{
				Station dest = Game.mGameRoot.mRouteManager.GetRandomReachebleDestStation (Station);
				if (dest != null)
				{
					Station.AddCargo (type, dest, cargoToRemove, true);
					CurrentAmount [(int)type.CargoTypeEnum] -= cargoToRemove;
				}
				else
				{
					// With no reachable destination the whole units are still dropped, so amounts
					// can't pile up while the station has no route.
					CurrentAmount [(int)type.CargoTypeEnum] -= cargoToRemove;
				}
			}
		}
	}

	/// <summary>
	/// Emptied and refilled on each successful Reset, with one generator per station.
	/// </summary>
	Dictionary<Station, Generator> StationGeneratorDictionary
		= new Dictionary<Station, Generator> ();

	internal GameModeRelaxParameters Parameters
	{ get; private set; }

	public GameModeRelax ()
	{
	}

	internal override void Reset (GameModeParameters parameters, StationParameters stationParameters)
	{
		base.Reset (parameters, stationParameters);

		// A different parameter type leaves Parameters null and returns before the generators are
		// rebuilt.
		Parameters = parameters as GameModeRelaxParameters;
		if (Parameters == null)
		{
			Debug.LogError ("Wrong type of parameters " + parameters.GetType () 
				+ " in game mode " + this.GetType ());
			return;
		}

		Debug.Log ("Relax game mode");

		StationGeneratorDictionary.Clear ();
		foreach (Station station in CivicStations)
		{
			// Add throws if a station is already a key, so this relies on the station lists
			// holding no duplicates.
			StationGeneratorDictionary.Add (station, new Generator (station, this));
		}

		foreach (Station station in CargoStations)
		{
			StationGeneratorDictionary.Add (station, new Generator (station, this));
		}
	}

	void Update ()
	{
		foreach (Station station in StationGeneratorDictionary.Keys)
		{
			Generator generator = StationGeneratorDictionary [station];
			// Enabled is recomputed every frame, so opening or closing routes takes effect on the
			// next frame.
			generator.Enabled = station.Enabled && station.HasRoutes ();
			generator.Update (Time.deltaTime);
		}
	}

	internal float GetGenerationSpeed (Cargo.Type type, int currentCount)
	{
		// Without relax parameters every rate is zero.
		if (Parameters == null) return 0;

		switch (type.CargoTypeEnum)
		{
		case Cargo.Type.TypeEnum.Passanger:
			return MathUtil.GetKeyFrameValue (Parameters.GeneratePassengersKeyFrames, currentCount);
		case Cargo.Type.TypeEnum.Coal:
		case Cargo.Type.TypeEnum.Oil:
		case Cargo.Type.TypeEnum.Container:
			return MathUtil.GetKeyFrameValue (Parameters.GenerateCargoKeyFrames, currentCount);
		default:
			Debug.LogError ("Invalid cargo type " + type.CargoTypeEnum);
			return 0.0f;
		}
	}

	internal override void ContinueAfterGameOver ()
	{

	}
}
