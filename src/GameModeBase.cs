/*
 * Runs the shared station-opening and cargo-generation loop for the game modes built on it. When
 * initial indices are given, Reset builds a queue of closed stations for civic and cargo stations,
 * with the listed stations first. It then disables every station of that kind and opens the
 * initial count from the front of the queue. Each frame, UpdateBase advances the mode clock and
 * opens one more station of a kind whenever that kind's interval elapses. It then ticks every
 * CargoGenerator, each of which reads its rate from a key-frame curve at the mode's elapsed
 * minutes.
 */
using UnityEngine;
using System.Collections.Generic;

abstract class GameModeBase : GameMode
{
	/// <summary>
	/// Adds station-opening and generation-curve settings to the base parameters. Reset sorts and
	/// reverses the index arrays in place, so the caller's arrays are changed.
	/// </summary>
	internal class GameModeBaseParameters : GameModeParameters
	{
		internal int InitialCivicStationCount;
		internal int[] InitialCivicStationIndices;
		internal int InitialCargoStationCount;
		internal int[] InitialCargoStationIndices;
		/// <summary>
		/// Seconds between automatic openings, compared against timers that grow by Time.deltaTime
		/// each frame.
		/// </summary>
		internal int OpenNewCivicStationInterval;
		internal int OpenNewCargoStationInterval;
		/// <summary>
		/// Curves sampled by GetCargoGenerationSpeed with the elapsed minutes, and the value is
		/// read as cargo per minute. A null array means zero generation for that group.
		/// </summary>
		internal Vector2[] GeneratePassengersKeyFrames;
		internal Vector2[] GenerateCargoKeyFrames;
		internal GameModeBaseParameters(int initialMoneyCount, float cargoAppearIntervalMin, float cargoAppearIntervalMax, int initialCivicStationCount, int[] initialCivicStationIndices, int initialCargoStationCount, int[] initialCargoStationIndices, int openNewCivicStationInterval, int openNewCargoStationInterval, Vector2[] generatePassengersKeyFrames, Vector2[] generateCargoKeyFrames)
			: base(initialMoneyCount, cargoAppearIntervalMin, cargoAppearIntervalMax)
		{
			InitialCivicStationCount = initialCivicStationCount;
			InitialCivicStationIndices = initialCivicStationIndices;
			InitialCargoStationCount = initialCargoStationCount;
			InitialCargoStationIndices = initialCargoStationIndices;
			OpenNewCivicStationInterval = openNewCivicStationInterval;
			OpenNewCargoStationInterval = openNewCargoStationInterval;
			GeneratePassengersKeyFrames = generatePassengersKeyFrames;
			GenerateCargoKeyFrames = generateCargoKeyFrames;
		}
	}

	/// <summary>
	/// Feeds one cargo type into one station. It accrues a fractional amount every frame and, at
	/// random intervals, turns the whole part into cargo bound for a destination picked by the
	/// station manager.
	/// </summary>
	internal class CargoGenerator
	{
		GameModeBase GM;
		Station Station;
		Cargo.Type CargoType;
		/// <summary>
		/// Fractional backlog. Only its integer part is released, and the rest carries over to the
		/// next release.
		/// </summary>
		float CurrentCargoCount;
		float UpdateStationCargoTime;
		float CurrentTime;
		float GenerationFactor;

		internal CargoGenerator(GameModeBase gm, Station station, Cargo.Type cargoType, float generationFactor)
		{
			GM = gm;
			Station = station;
			CargoType = cargoType;
			GenerationFactor = generationFactor;

			// Each release waits a random time drawn from the configured range, starting with this
			// first one.
			UpdateStationCargoTime = MathUtil.Rand.Next(GM.Parameters.CargoAppearIntervalMin, GM.Parameters.CargoAppearIntervalMax);
		}

		internal void Update()
		{
			CurrentTime += Time.deltaTime;

			var cargoPerMinute = GM.GetCargoGenerationSpeed(CargoType);
			var cargoPerSecond = cargoPerMinute / 60;
			// Example: a curve value of 6 per minute gives 0.1 per second, so with factor 1.5 and
			// a 0.02 s frame this adds 0.003.
			CurrentCargoCount += cargoPerSecond * Time.deltaTime * GenerationFactor;

			if (CurrentTime > UpdateStationCargoTime)
			{
				// Subtracting rather than zeroing keeps the overshoot, so release times do not
				// drift with frame length.
				CurrentTime -= UpdateStationCargoTime;

				UpdateStationCargoTime = MathUtil.Rand.Next(GM.Parameters.CargoAppearIntervalMin, GM.Parameters.CargoAppearIntervalMax);

				// Example: a backlog of 2.7 releases 2 and leaves 0.7.
				int cargoToCreate = (int)CurrentCargoCount;
				if (cargoToCreate > 0)
				{
					var dest = Game.mGameRoot.mRailwayNetwork.mStationManager.GetRandomDestStation(this.Station, true);
					// With no destination, the backlog is kept and keeps growing until a later
					// release finds one.
					if (dest != null)
					{
						this.Station.AddCargo(CargoType, dest, cargoToCreate, true);
						CurrentCargoCount -= cargoToCreate;
					}
				}
			}
		}
	}

	/// <summary>
	/// Seconds since the last automatic opening of each kind. CurrentTime is the mode clock in
	/// seconds that drives the key-frame curves.
	/// </summary>
	float CivicStationOpenTimer = 0;
	float CargoStationOpenTimer = 0;
	float CurrentTime = 0;
	List<CargoGenerator> CargoGenerators = new List<CargoGenerator>();
	//Lists of stations on current level that are initially closed.
	List<Station> CivicStationsLeft = new List<Station>();
	List<Station> CargoStationsLeft = new List<Station>();

	protected GameModeBase()
	{
	}

	/// <summary>
	/// Stays null when Reset received parameters of another type, and GetCargoGenerationSpeed then
	/// returns zero.
	/// </summary>
	internal GameModeBaseParameters Parameters { get; private set; }

	/// <summary>
	/// Generators and timers are cleared before any station reopens. SetStationsEnable disables
	/// every station of a kind before OpenNext enables the chosen ones, so the order of these steps
	/// matters.
	/// </summary>
	internal override void Reset(GameModeParameters parameters, StationParameters stationParameters)
	{
		base.Reset(parameters, stationParameters);
		CargoGenerators.Clear();
		CivicStationOpenTimer = CargoStationOpenTimer = CurrentTime = 0;

		this.Parameters = parameters as GameModeBaseParameters;

		if (this.Parameters == null)
		{
			Debug.LogError("Wrong type of parameters " + parameters.GetType() + " in game mode " + GetType());
			return;
		}

		// Invalid curves are only logged and are still sampled later.
		if (this.Parameters.GeneratePassengersKeyFrames != null)
		{
			if (!MathUtil.CheckKeyFrames(this.Parameters.GeneratePassengersKeyFrames))
			{
				Debug.LogError("GeneratePassengersKeyFrames array is invalid");
			}
		}

		if (this.Parameters.GenerateCargoKeyFrames != null)
		{
			if (!MathUtil.CheckKeyFrames(this.Parameters.GenerateCargoKeyFrames))
			{
				Debug.LogError("GenerateCargoKeyFrames array is invalid");
			}
		}

		if (this.Parameters.InitialCivicStationIndices != null)
		{
			// Sorting descending lets BuildStationLeftList remove by index from the highest down,
			// so earlier removals do not shift indices still to be removed. Example: {1,3} becomes
			// {3,1}, and removing 3 then 1 hits both listed stations.
			System.Array.Sort(this.Parameters.InitialCivicStationIndices);
			System.Array.Reverse(this.Parameters.InitialCivicStationIndices);
			// Needs at least as many listed indices as stations to open. With more, a random
			// subset of the listed stations opens, because they are shuffled before opening.
			if (this.Parameters.InitialCivicStationIndices.Length >= this.Parameters.InitialCivicStationCount)
			{
				CivicStationsLeft = BuildStationLeftList(CivicStations, this.Parameters.InitialCivicStationIndices);
				SetStationsEnable(CivicStations, false);
				for (int i = 0; i < this.Parameters.InitialCivicStationCount; ++i)
				{
					// Initial openings show no pop-up.
					OpenNextCivicStation(false);
				}
			}
			else
			{
				Debug.LogError("Bad parameters in default game mode. InitialCivicStationCount : " + this.Parameters.InitialCivicStationCount + ", InitialCivicStationIndices.Length: " + this.Parameters.InitialCivicStationIndices.Length);
			}
		}
		if (this.Parameters.InitialCargoStationIndices != null)
		{
			System.Array.Sort(this.Parameters.InitialCargoStationIndices);
			System.Array.Reverse(this.Parameters.InitialCargoStationIndices);
			if (this.Parameters.InitialCargoStationIndices.Length >= this.Parameters.InitialCargoStationCount)
			{
				CargoStationsLeft = BuildStationLeftList(CargoStations, this.Parameters.InitialCargoStationIndices);
				SetStationsEnable(CargoStations, false);
				for (int i = 0; i < this.Parameters.InitialCargoStationCount; ++i)
				{
					OpenNextCargoStation(false);
				}
			}
			else
			{
				Debug.LogError("Bad parameters in default game mode. InitialCargoStationCount : " + this.Parameters.InitialCargoStationCount + ", InitialCargoStationIndices.Length: " + this.Parameters.InitialCargoStationIndices.Length);
			}
		}
	}

	/// <summary>
	/// Returns cargo per minute for the type from its curve at the elapsed minutes. Passengers use
	/// one curve, while coal, oil and container share the other.
	/// </summary>
	float GetCargoGenerationSpeed(Cargo.Type type)
	{
		if (this.Parameters == null)
		{
			return 0;
		}

		switch (type.CargoTypeEnum)
		{

		case Cargo.Type.TypeEnum.Passanger:
			if (this.Parameters.GeneratePassengersKeyFrames == null)
			{
				return 0;
			}
			return MathUtil.GetKeyFrameValue(this.Parameters.GeneratePassengersKeyFrames, GameUtil.SecondsToMinutes(CurrentTime));
		case Cargo.Type.TypeEnum.Coal:
		case Cargo.Type.TypeEnum.Oil:
		case Cargo.Type.TypeEnum.Container:
			if (this.Parameters.GenerateCargoKeyFrames == null)
			{
				return 0;
			}
			return MathUtil.GetKeyFrameValue(this.Parameters.GenerateCargoKeyFrames, GameUtil.SecondsToMinutes(CurrentTime));

		default:
			Debug.LogError("Invalid cargo type " + type.CargoTypeEnum);
			return 0;
		}
	}

	List<Station> BuildStationLeftList(List<Station> allStations, int[] initialStationIndices)
	{
		// Works on a copy so the mode's station list keeps its order. The result puts the listed
		// stations first in shuffled order, followed by every other station, also shuffled.
		var all = new List<Station>(allStations);
		var initial = new List<Station>();
		for (int i = 0; i != initialStationIndices.Length; ++i)
		{
			if (i < allStations.Count)
			{
				initial.Add(allStations[initialStationIndices[i]]);
				all.RemoveAt(initialStationIndices[i]);
			}
		}
		Algorithms.Shuffle(all);
		Algorithms.Shuffle(initial);
		initial.AddRange(all);
		return initial;
	}

	void OpenNextCivicStation(bool showPopUpMessage)
	{
		var openedStation = OpenNextStation(CivicStationsLeft);

		if (openedStation != null)
		{
			int index = CivicStations.FindIndex(delegate(Station s)
			{
				return s == openedStation;
			});

			// The factor is looked up by the station's position in CivicStations, not by its place
			// in the queue.
			CargoGenerators.Add(new CargoGenerator(this, openedStation, Cargo.Type.Passanger, this.StationParameters.GetCivicGenerationFactor(index)));
			if (showPopUpMessage)
			{
				Game.mGameRoot.PopUpMessageManager.ShowMessage(TextMessages.PopUp.NewCivicStationOpened + "\n" + TextMessages.PopUp.ClickOnMessageToView,
				                                               new PopUpMessageManager.ZoomStationClickHandler(openedStation));
			}
		}
	}

	void OpenNextCargoStation(bool showPopUpMessage)
	{
		var station = OpenNextStation(CargoStationsLeft);

		if (station != null)
		{
			int index = CargoStations.FindIndex(delegate(Station s)
			{
				return s == station;
			});

			// All three generators share the station's factor, so a cargo station produces three
			// separate streams.
			float factor = this.StationParameters.GetCargoGenerationFactor(index);

			CargoGenerators.Add(new CargoGenerator(this, station, Cargo.Type.Coal, factor));
			CargoGenerators.Add(new CargoGenerator(this, station, Cargo.Type.Oil, factor));
			CargoGenerators.Add(new CargoGenerator(this, station, Cargo.Type.Container, factor));

			if (showPopUpMessage)
			{
				Game.mGameRoot.PopUpMessageManager.ShowMessage(TextMessages.PopUp.NewCargoStationOpened + "\n" + TextMessages.PopUp.ClickOnMessageToView,
				                                               new PopUpMessageManager.ZoomStationClickHandler(station));
			}
		}
	}

	/// <summary>
	/// Pops the front of the queue and enables it. Once the queue is empty it returns null, so
	/// later interval ticks open nothing.
	/// </summary>
	Station OpenNextStation(List<Station> stationsLeft)
	{
		if (stationsLeft.Count == 0)
		{
			return null;
		}
		var station = stationsLeft[0];
		stationsLeft.RemoveAt(0);
		station.Enabled = true;

		return station;
	}

	/// <summary>
	/// The mode clock advances before the generators sample the curves, and stations open before
	/// that frame's generation.
	/// </summary>
	internal void UpdateBase()
	{
		CurrentTime += Time.deltaTime;
		UpdateOpeningStations();
		UpdateStationCargoGeneration();
	}

	void UpdateOpeningStations()
	{
		CivicStationOpenTimer += Time.deltaTime;
		CargoStationOpenTimer += Time.deltaTime;

		// At most one station of each kind opens per call, and the remainder stays in the timer.
		// Example: with interval 60, a timer at 60.5 opens one station and leaves 0.5.
		if (CivicStationOpenTimer > Parameters.OpenNewCivicStationInterval)
		{
			CivicStationOpenTimer -= Parameters.OpenNewCivicStationInterval;
			OpenNextCivicStation(true);
		}
		if (CargoStationOpenTimer > Parameters.OpenNewCargoStationInterval)
		{
			CargoStationOpenTimer -= Parameters.OpenNewCargoStationInterval;
			OpenNextCargoStation(true);
		}
	}

	void UpdateStationCargoGeneration()
	{
		foreach (var generator in CargoGenerators)
		{
			generator.Update();
		}
	}
}
