/*
 * Keeps the running game's shared state in static members: money and cargo counters, the smoothed
 * time scale and the input-priority arbitration. Reset creates fresh GameStatistics, GameSpeed and
 * GameInput objects and finds the "LevelSetup" scene object and its controllers. ResetGameMode
 * then turns on the single GameMode component chosen by LevelLoader. Update advances the
 * statistics clocks and then lets GameSpeed set Time.timeScale. Update and SavePlayerData read
 * Statistics without a null check, so Reset has to run before either of them.
 */
using UnityEngine;

using System;
using System.Collections.Generic;
using System.IO;

internal class Game
{  
#region STATIC_MEMBERS
    internal const string Name = "My Train Arrives";

    internal static GameRoot mGameRoot;
    internal static TrainManager mTrainManager;
    #endregion

#region STATIC_PROPERTIES
    /// <summary>
    /// Setting true forces Time.timeScale to 0 at once. Setting false does not restore it; the next
    /// GameSpeed.Update sets it again from the interpolator.
    /// </summary>
    internal static bool Paused
    { 
        get
        {
            return mPaused;
        }
        set
        {
            mPaused = value;

            if (mPaused)
            {
                UnityEngine.Time.timeScale = 0;
            }
        }
    }

    internal static GameStatistics Statistics { get; private set; }
    internal static GameSpeed Speed { get; private set; }
    internal static GameInput Input { get; private set; }

    internal static GameObject LevelSetup { get; private set; }
    internal static AvailableWagonsController AvailableWagonsController { get; private set; }
    internal static LevelObjectsController LevelObjectsController { get; private set; }
    internal static GameMode CurrentGameMode { get; private set; }

    /// <summary>
    /// Returns 0 until Reset has created Statistics.
    /// </summary>
    internal static float GameTime
    {
        get
        {
            return Statistics != null ? Statistics.GameTime : 0f;
        }
    }
    #endregion

    #region STATIC_METHODS
    /// <summary>
    /// Paused is cleared first so the new level starts unpaused. CurrentGameMode is nulled here,
    /// and ResetGameMode has to be called afterwards to choose a mode. If LevelSetup is missing,
    /// the early return leaves both controller properties holding their earlier values.
    /// </summary>
    internal static void Reset()
    {
        Paused            = false;
        Statistics        = new GameStatistics();
        Speed             = new GameSpeed();
        Input             = new GameInput();
        LevelSetup        = GameObject.Find("LevelSetup");
        CurrentGameMode   = null;

        if (null == LevelSetup)
        {
            Debug.LogError("Failed to find level setup object 'LevelSetup' at level: " + LevelLoader.LevelNumber);
            return;
        }

        AvailableWagonsController = LevelSetup.GetComponent<AvailableWagonsController>();

        if (null == AvailableWagonsController)
        {
            Debug.LogError("Failed to get component AvailableWagonsController of object 'LevelSetup' at level " + LevelLoader.LevelNumber);
        }

        LevelObjectsController = LevelSetup.GetComponent<LevelObjectsController>();

        if (null == LevelObjectsController)
        {
            Debug.LogError("Failed to get component LevelObjectsController of object 'LevelSetup' at level " + LevelLoader.LevelNumber);
        }
        else if (false == LevelObjectsController.HasWater)
        {
            Debug.LogError("Component LevelObjectsController of object 'LevelSetup' at level " + LevelLoader.LevelNumber
                + " doesn't have water object");
        }
    }

    /// <summary>
    /// Every GameMode component is disabled first, so only the selected one stays enabled. The
    /// selected one is found by the type name of LevelLoader.GameModeType. It is reset with the
    /// parameters GameDesign holds for the current level and mode.
    /// </summary>
    internal static void ResetGameMode()
    {
        CurrentGameMode = null;

        if (LevelSetup != null)
        {
            GameMode[] allGameModes = LevelSetup.GetComponents<GameMode>();
            foreach (GameMode gameMode in allGameModes)
            {
                gameMode.enabled = false;
            }

            var selectedGameMode = LevelSetup.GetComponent(LevelLoader.GameModeType.Name) as GameMode;

            if (selectedGameMode != null)
            {
                selectedGameMode.enabled = true;
                selectedGameMode.Reset(GameDesign.GameModes.GetGameModeParameters(LevelLoader.LevelNumber, LevelLoader.GameModeType),
                              GameDesign.GameModes.GetStationParameters(LevelLoader.LevelNumber));
                CurrentGameMode = selectedGameMode;
            }
            else
            {
                Debug.LogError("Failed to get component for game mode '" + LevelLoader.GameModeType.Name + "'");
            }
        }
        else
        {
            Debug.LogError("No level setup object 'LevelSetup' at level: " + LevelLoader.LevelNumber);
        }
    }

    /// <summary>
    /// Played time is stored before the level changes, while LevelLoader still describes the level
    /// being left.
    /// </summary>
    internal static void BeforeLoadingNewLevel()
    {
        SavePlayerData();
    }

    /// <summary>
    /// Clears every registered priority so that handlers from the level being left cannot keep
    /// blocking input through HighestPriority.
    /// </summary>
    internal static void BeforeLeavingLevel()
    {
        if (Input != null)
        {
            Input.ClearHandlerPrioryties();
        }

        CurrentGameMode = null;
    }

    /// <summary>
    /// Does nothing when LevelNumber is 0 or no mode type is set. The played time passed on is the
    /// unscaled total, so time at x0 or at fast speeds counts at real-time rate.
    /// </summary>
    internal static void SavePlayerData()
    {
        if (LevelLoader.LevelNumber != 0 && LevelLoader.GameModeType != null)
        {
            PlayerData.UpdatePlayedTime(LevelLoader.LevelNumber, LevelLoader.GameModeType,
                                        Statistics.GameTimeUnscaled);
            PlayerData.Save();
        }
    }

    /// <summary>
    /// Statistics advances first, using the delta of the time scale that was in force for this
    /// frame. Speed.Update then sets the time scale for the following frames.
    /// </summary>
    internal static void Update()
    {
        Statistics.UpdateTime();
        Speed.Update();
    }

    private static bool mPaused = false;
    #endregion

    #region STATISTIC
    /// <summary>
    /// Per-level counters, with one slot per cargo type in each array, indexed by CargoTypeEnum and
    /// sized Cargo.Type.Count. Calls that pass Cargo.Type.None leave every counter unchanged.
    /// </summary>
    internal class GameStatistics
    { 
        private long[] CargoDelivered;
        /// <summary>
        /// Raised by AddCargoAwait and AddCargoGenerated, lowered by RemoveCargoAwait, and never
        /// pushed below zero.
        /// </summary>
        private long[] CargoAwait;
        private long[] CargoGenerated;
        /// <summary>
        /// When set, UpdateTime advances it by the scaled frame delta.
        /// </summary>
        private GameUtil.TimerEvent WriteStatisticsEvent;

        internal GameStatistics()
        {
            CargoDelivered = new long[Cargo.Type.Count];
            CargoAwait     = new long[Cargo.Type.Count];
            CargoGenerated = new long[Cargo.Type.Count];
        } 

        /// <summary>
        /// TotalIncome only grows through deliveries. MoneyCount also moves with SpendMoney and
        /// AddMoney.
        /// </summary>
        internal long TotalIncome { get; private set; }
        internal long MoneyCount  { get; private set; }

        internal long GetCargoDelivered(Cargo.Type cargoType)
        {
            if (cargoType != Cargo.Type.None)
            {
                return CargoDelivered[(int)cargoType.CargoTypeEnum];
            }

            return 0;
        }

        /// <summary>
        /// Income is the amount times the delivery price, for example 5 units at a price of 20 give
        /// 100, added to both TotalIncome and MoneyCount. None or a non-positive amount returns 0
        /// and changes nothing.
        /// </summary>
        internal long AddCargoDelivered(Cargo.Type cargoType, long amount)
        {
            if (cargoType != Cargo.Type.None)
            {
                if (amount <= 0)
                {
#pragma warning disable 0162
                    Debug.LogError("Bad amount value at GameStatistics.AddCargoDelivered: " + amount + ". Must be > 0");
#pragma warning restore
                    return 0;
                }

                CargoDelivered[(int)cargoType.CargoTypeEnum] += amount;
                long income = amount * GameDesign.GetDeliveredPrice(cargoType);

                TotalIncome += income;
                MoneyCount += income;

                return income;
            }

            return 0;
        }

        /// <summary>
        /// All or nothing: with MoneyCount 50, a request for 80 returns false and leaves the
        /// balance at 50.
        /// </summary>
        internal bool SpendMoney(long amount)
        {
            if (MoneyCount >= amount)
            {
                MoneyCount -= amount;

                return true;
            }

            return false;
        }

        internal bool CanSpendMoney(long amount)
        {
            return MoneyCount >= amount;
        }

        /// <summary>
        /// No check on the amount, and TotalIncome is not touched.
        /// </summary>
        internal void AddMoney(long amount)
        {
            MoneyCount += amount;
        }

        internal long GetCargoAwait(Cargo.Type cargoType)
        {
            if (cargoType != Cargo.Type.None)
            {
                return CargoAwait[(int)cargoType.CargoTypeEnum];
            }

            return 0;
        }

        /// <summary>
        /// The amount is checked before the type, so a bad amount is logged even for None.
        /// </summary>
        internal void AddCargoAwait(Cargo.Type cargoType, long amount)
        {
            if (amount <= 0)
            {
#pragma warning disable 0162
                Debug.LogError("Bad amount value at GameStatistics.AddCargoAwait: " + amount + ". Must be > 0");
#pragma warning restore
                return;
            }

            if (cargoType != Cargo.Type.None)
            {
                CargoAwait[(int)cargoType.CargoTypeEnum] += amount;
            }
        }

        /// <summary>
        /// Never takes a counter below zero. With 3 waiting, removing 5 logs an error and the
        /// counter stays 3.
        /// </summary>
        internal void RemoveCargoAwait(Cargo.Type cargoType, long amount)
        {
            if (amount <= 0)
            {
#pragma warning disable 0162
                Debug.LogError("Bad amount value at GameStatistics.RemoveCargoAwait: " + amount + ". Must be > 0");
#pragma warning restore
                return;
            }

            if (cargoType != Cargo.Type.None)
            {
                if (CargoAwait[(int)cargoType.CargoTypeEnum] >= amount)
                {
                    CargoAwait[(int)cargoType.CargoTypeEnum] -= amount;
                }
                else
                {
                    Debug.LogError("Bad amount value at GameStatistics.PeekCargoAwait: "
                        + amount + ". Total cargo count: " + CargoAwait[(int)cargoType.CargoTypeEnum]); 
                }
            }
        }

        /// <summary>
        /// Each generated unit is also counted as waiting, so it shows in CargoAwait until
        /// RemoveCargoAwait takes it away. For None neither counter changes, because AddCargoAwait
        /// also ignores None.
        /// </summary>
        internal void AddCargoGenerated(Cargo.Type cargoType, long amount)
        {
            if (amount <= 0)
            {
#pragma warning disable 0162
                Debug.LogError("Bad amount value at GameStatistics.AddCargoGenerated: " + amount + ". Must be > 0");
#pragma warning restore
                return;
            }

            if (cargoType != Cargo.Type.None)
            {
                CargoGenerated[(int)cargoType.CargoTypeEnum] += amount;
            }

            AddCargoAwait(cargoType, amount);
        }

        /// <summary>
        /// GameTime follows the scaled clock and stops at x0. GameTimeUnscaled follows real frame
        /// time.
        /// </summary>
        internal float GameTime { get; private set; }
        internal float GameTimeUnscaled { get; private set; }

        internal void UpdateTime()
        {
            this.GameTime         += UnityEngine.Time.deltaTime;
            this.GameTimeUnscaled += UnityEngine.Time.unscaledDeltaTime;

            if (WriteStatisticsEvent != null)
            {
                WriteStatisticsEvent.Update(UnityEngine.Time.deltaTime);
            }
        }

        /// <summary>
        /// Appends one line to statistics.txt under the persistent data path. The line holds a
        /// timestamp, the scaled game time and each section string in a fixed order.
        /// </summary>
        private void WriteStatisticsToFile()
        {
            string filename = Application.persistentDataPath + @"/" + "statistics.txt";
            StreamWriter sw = File.AppendText(filename);

            sw.WriteLine(
                DateTime.Now
                + " / Game_Time: " + this.GameTime
                + GetMoneyStatString()
                + GetStationStatString()
                + GetCargoCapacityString()
                + GetCargoLoadPercentString()
                + GetCargoStatString()
                + GetTrainStatString()
                + GetLocoWagonStatString()
                + GetRouteStatString()
                + GetRailwayStatString()
                );

            sw.Close();
        }

        /// <summary>
        /// Sums only the four cargo types listed below from each wagon's container. With
        /// considerOnlyMoving set, trains that are not moving are skipped.
        /// </summary>
        private int[] GetCargoOnBoardStat(bool considerOnlyMoving)
        {
            int[] cargoOnBoard = new int[Cargo.Type.Count];

            foreach (Train train in Game.mTrainManager.Trains)
            {
                if (considerOnlyMoving)
                {
                    if (false == train.IsMoving())
                    {
                        continue;
                    }
                }

                foreach (Train.Wagon wagon in train.Wagons)
                {
                    cargoOnBoard[(int)Cargo.Type.Passanger.CargoTypeEnum] += wagon.CargoContainer.GetCargoCount(Cargo.Type.Passanger);
                    cargoOnBoard[(int)Cargo.Type.Coal.CargoTypeEnum]      += wagon.CargoContainer.GetCargoCount(Cargo.Type.Coal);
                    cargoOnBoard[(int)Cargo.Type.Oil.CargoTypeEnum]       += wagon.CargoContainer.GetCargoCount(Cargo.Type.Oil);
                    cargoOnBoard[(int)Cargo.Type.Container.CargoTypeEnum] += wagon.CargoContainer.GetCargoCount(Cargo.Type.Container);
                }
            }

            return cargoOnBoard;
        }

        /// <summary>
        /// Adds each wagon's capacity under the wagon's own cargo type. Wagons with type None are
        /// left out.
        /// </summary>
        private int[] GetCargoCapacityStat(bool considerOnlyMoving)
        {
            int[] cargoCapacity = new int[Cargo.Type.Count];

            foreach (Train train in Game.mTrainManager.Trains)
            {
                if (considerOnlyMoving)
                {
                    if (false == train.IsMoving())
                    {
                        continue;
                    }
                }

                foreach (Train.Wagon wagon in train.Wagons)
                {
                    if (wagon.CargoType != Cargo.Type.None)
                    {
                        cargoCapacity[(int)wagon.CargoType.CargoTypeEnum] += wagon.CargoCapacity;
                    }
                }
            }

            return cargoCapacity;
        }

        private string GetMoneyStatString()
        {
            return " Total_income: " + this.TotalIncome +
                   " Money_count: "  + this.MoneyCount;
        }
        
        /// <summary>
        /// Counts all trains, moving or not. The counters are read at the literal indices 0 to 3
        /// under the labels Passengers, Coal, Oil and Container, so the labels match only while
        /// those enum values keep that order. In the output, g is generated, d delivered, a
        /// awaiting and ob on board.
        /// </summary>
        private string GetCargoStatString()
        {
            int[] cargoOnBoard = GetCargoOnBoardStat(false);

            return " Passengers: g=" + this.CargoGenerated[0] +
                                ", d=" + this.CargoDelivered[0] +
                                ", a=" + this.CargoAwait[0] +
                                ", ob=" + cargoOnBoard[0] +
                   " Coal: g=" + this.CargoGenerated[1] +
                              ", d=" + this.CargoDelivered[1] +
                              ", a=" + this.CargoAwait[1] +
                              ", ob=" + cargoOnBoard[1] +
                   " Oil: g=" + this.CargoGenerated[2] +
                             ", d=" + this.CargoDelivered[2] +
                             ", a=" + this.CargoAwait[2] +
                             ", ob=" + cargoOnBoard[2] +
                   " Container: g=" + this.CargoGenerated[3] +
                                  ", d=" + this.CargoDelivered[3] +
                                  ", a=" + this.CargoAwait[3] +
                                  ", ob=" + cargoOnBoard[3];
        }

        private string GetCargoCapacityString()
        {
            int[] cargoCap = GetCargoCapacityStat(false);

            return " All_wagons_capacity. Passengers: " + cargoCap[(int)Cargo.Type.Passanger.CargoTypeEnum] +
                   " Coal: " + cargoCap[(int)Cargo.Type.Coal.CargoTypeEnum] +
                   " Oil: " + cargoCap[(int)Cargo.Type.Oil.CargoTypeEnum] +
                   " Container: " + cargoCap[(int)Cargo.Type.Container.CargoTypeEnum];
        }

        /// <summary>
        /// Both arrays cover moving trains only. Each figure is a fraction rather than a percent,
        /// for example 30 on board with capacity 40 prints 0.75. A type with zero capacity prints 0
        /// instead of dividing by zero.
        /// </summary>
        private string GetCargoLoadPercentString()
        {
            int[] cargoOnBoard = GetCargoOnBoardStat(true);
            int[] cargoCap = GetCargoCapacityStat(true);

            int passengerCap = cargoCap[(int)Cargo.Type.Passanger.CargoTypeEnum];
            int coalCap      = cargoCap[(int)Cargo.Type.Coal.CargoTypeEnum];
            int oilCap       = cargoCap[(int)Cargo.Type.Oil.CargoTypeEnum];
            int containerCap = cargoCap[(int)Cargo.Type.Container.CargoTypeEnum];

            return " Cargo_load_percent. Passenger: " +
                                 (passengerCap > 0 ? 
                                  (float)cargoOnBoard[(int)Cargo.Type.Passanger.CargoTypeEnum] / passengerCap :
                                  0) +
                   " Coal: " + (coalCap > 0 ?
                                 (float)cargoOnBoard[(int)Cargo.Type.Coal.CargoTypeEnum] / coalCap :
                                 0) +
                   " Oil: " + (oilCap > 0 ?
                                  (float)cargoOnBoard[(int)Cargo.Type.Oil.CargoTypeEnum] / oilCap :
                                  0) +
                   " Container: " + (containerCap > 0 ?
                                   (float)cargoOnBoard[(int)Cargo.Type.Container.CargoTypeEnum] / containerCap :
                                   0);
        }

        /// <summary>
        /// Prints StationCount with true, then " of ", then StationCount with false, for civic and
        /// for cargo stations.
        /// </summary>
        private string GetStationStatString()
        {
            StationManager manager = Game.mGameRoot.mRailwayNetwork.mStationManager;

            return " Stations_civic " + manager.StationCount(Train.Type.Civic, true) + 
                                " of " + manager.StationCount(Train.Type.Civic, false) +
                   " Stations_cargo " + manager.StationCount(Train.Type.Cargo, true) +
                                " of " + manager.StationCount(Train.Type.Cargo, false);
        }

        /// <summary>
        /// The counts include every train of each type. Only trains whose TimeOnRoute is above 120
        /// feed the average speed.
        /// </summary>
        private string GetTrainStatString()
        {
            List<Train> civicTrains = Game.mTrainManager.CollectTrains(Train.Type.Civic);
            MathUtil.AverageFloat avgCivicSpeed = new MathUtil.AverageFloat();

            foreach (Train civicTrain in civicTrains)
            {
                if (civicTrain.TrainStatistics.TimeOnRoute > 120f)
                {
                    avgCivicSpeed.Add(civicTrain.TrainStatistics.AverageSpeed);
                }
            }

            List<Train> cargoTrains = Game.mTrainManager.CollectTrains(Train.Type.Cargo);
            MathUtil.AverageFloat avgCargoSpeed = new MathUtil.AverageFloat();

            foreach (Train cargoTrain in cargoTrains)
            {
                if (cargoTrain.TrainStatistics.TimeOnRoute > 120f)
                {
                    avgCargoSpeed.Add(cargoTrain.TrainStatistics.AverageSpeed);
                }
            }

            return " Num_civic_trains: " + civicTrains.Count +
                   " Num_cargo_trains: " + cargoTrains.Count +
                   " Avg_civic_train_speed: " + avgCivicSpeed.Get() +
                   " Avg_cargo_train_speed: " + avgCargoSpeed.Get();
        }

        /// <summary>
        /// Locomotives are counted by the type of their train. Wagons are counted by their own
        /// cargo type, and wagons of type None are left out.
        /// </summary>
        private string GetLocoWagonStatString()
        {
            int numCivicLoco = 0;
            int numCargoLoco = 0;
            int[] numWagons = new int[Cargo.Type.Count];

            foreach (Train train in Game.mTrainManager.Trains)
            {
                if (train.TrainType == Train.Type.Civic)
                {
                    numCivicLoco += train.GetNumLocomotives();
                }

                if (train.TrainType == Train.Type.Cargo)
                {
                    numCargoLoco += train.GetNumLocomotives();
                }

                foreach (Train.Wagon wagon in train.Wagons)
                {
                    if (wagon.CargoType != Cargo.Type.None)
                    {
                        numWagons[(int)wagon.CargoType.CargoTypeEnum]++;
                    }
                }
            }

            return " Num_Civic_Loco: " + numCivicLoco +
                   " Num_Cargo_Loco: " + numCargoLoco +
                   " Num_Passenger_Wagon: " + numWagons[(int)Cargo.Type.Passanger.CargoTypeEnum] +
                   " Num_Coal_Wagon: " + numWagons[(int)Cargo.Type.Coal.CargoTypeEnum] +
                   " Num_Oil_Wagon: " + numWagons[(int)Cargo.Type.Oil.CargoTypeEnum] +
                   " Num_Container_Wagon: " + numWagons[(int)Cargo.Type.Container.CargoTypeEnum];
        }

        /// <summary>
        /// Totals come from walking Routes, while the divisor comes from RouteCount(). With no
        /// routes each average prints 0.
        /// </summary>
        private string GetRouteStatString()
        {
            float totalLength = 0f;
            int civicStationCount = 0;
            int cargoStationCount = 0;

            foreach (Route route in Game.mGameRoot.mRouteManager.Routes)
            {
                totalLength += route.GetLength();
                civicStationCount += route.GetNumStations(Train.Type.Civic);
                cargoStationCount += route.GetNumStations(Train.Type.Cargo);
            }

            int routeCount = Game.mGameRoot.mRouteManager.RouteCount();

            return " Route_count: " + routeCount +
                   " Total_length: " + totalLength +
                   " Avg_length: " + (routeCount > 0 ? totalLength / routeCount : 0f) +
                   " Avg_civic_stations: " + (routeCount > 0 ? (float)civicStationCount / routeCount : 0f) +
                   " Avg_cargo_stations: " + (routeCount > 0 ? (float)cargoStationCount / routeCount : 0f);
        }

        /// <summary>
        /// Returns an empty string, so this section adds nothing to the line.
        /// </summary>
        private string GetRailwayStatString()
        {
            return "";
        }
    }
    #endregion

    #region SPEED_CONTROL
    /// <summary>
    /// Picks a target speed from the SpeedFactors table and eases Time.timeScale toward it over
    /// InterpolationTime. Each frame it works out NumUpdates from the time scale reached.
    /// </summary>
    internal class GameSpeed
    {
        #region CONSTANTS
        /// <summary>
        /// In seconds of unscaled time, because Update feeds the interpolator unscaledDeltaTime.
        /// </summary>
        private const float InterpolationTime = 0.7f;
        /// <summary>
        /// Index 2 of SpeedFactors is 1, which is real time. Index 0 is 0, which stops the clock.
        /// </summary>
        private const int   NormalSpeedFactorIndex = 2;
        private const int   ZeroSpeedFactorIndex = 0;
        #endregion

        internal GameSpeed()
        {
            this.NumUpdates = 1;
        }
        internal int  NumUpdates { get; private set; }

        /// <summary>
        /// True as soon as the target is x0, even while the time scale is still easing down. The
        /// setter is empty.
        /// </summary>
        internal bool Paused
        { 
            get
            {
                return DestSpeedFactorIndex == ZeroSpeedFactorIndex;
            }
            private set
            {
            }
        }

        /// <summary>
        /// While Game.Paused is set, the time scale is held at 0 and the interpolator does not
        /// advance, so easing resumes from the same point afterwards. Unscaled delta is used
        /// because the scaled delta would be 0 at x0 and the interpolation would never move.
        /// </summary>
        internal void Update()
        {
            if (Game.Paused)
            {
                UnityEngine.Time.timeScale = 0f;
                NumUpdates = 1;
                return;
            }

            SpeedInterpolator.Update(UnityEngine.Time.unscaledDeltaTime);
            UnityEngine.Time.timeScale = SpeedInterpolator.ValueSmooth;
            CalculateNumUpdates();
        }

        /// <summary>
        /// SpeedFactorStrings is read at the same index as SpeedFactors, so the two arrays must
        /// keep the same length and order.
        /// </summary>
        internal string GetSpeedString()
        {
            return SpeedFactorStrings[DestSpeedFactorIndex];
        }

        internal void SetNormalSpeed()
        {
            SetDestSpeed(NormalSpeedFactorIndex);
        }

        /// <summary>
        /// The modulo wraps the top index to 0. At x8, index 8, the new index would be 0, which is
        /// not greater, so the call returns false and the speed stays at x8 instead of dropping to
        /// x0.
        /// </summary>
        internal bool IncreaseSpeed()
        {
            int newIndex = (DestSpeedFactorIndex + 1) % SpeedFactors.Length;

            if (newIndex > DestSpeedFactorIndex)
            {
                SetDestSpeed(newIndex);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Steps down one entry. Reaching x0 this way sets the resume index to 1, so a later Resume
        /// goes to x0.5, not back to the speed held before the step.
        /// </summary>
        internal bool DecreaseSpeed()
        {
            if (DestSpeedFactorIndex > ZeroSpeedFactorIndex)
            {
                SetDestSpeed(UnityEngine.Mathf.Max(ZeroSpeedFactorIndex, DestSpeedFactorIndex - 1) % SpeedFactors.Length);

                if (DestSpeedFactorIndex == ZeroSpeedFactorIndex)
                {
                    DestSpeedFactorIndexBeforePause = NormalSpeedFactorIndex - 1;
                }

                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Eases down to x0. Calling it again while already at x0 stores index 0, and Resume then
        /// falls back to normal speed.
        /// </summary>
        internal void Pause()
        {
            DestSpeedFactorIndexBeforePause = DestSpeedFactorIndex; // remember index for proper future speed resume
            SetDestSpeed(ZeroSpeedFactorIndex); // pause game
        }

        /// <summary>
        /// Unlike Pause, the interpolator is reset straight to 0, so the time scale drops at once
        /// without easing.
        /// </summary>
        internal void PauseNow()
        {
            DestSpeedFactorIndexBeforePause = DestSpeedFactorIndex; // remember index for proper future speed resume
            DestSpeedFactorIndex = ZeroSpeedFactorIndex;
            SpeedInterpolator.Reset(SpeedFactors[DestSpeedFactorIndex]);
        }

        /// <summary>
        /// Does nothing while Game.Paused is set. A saved index of 0 is replaced by normal speed,
        /// so a resume never targets x0.
        /// </summary>
        internal void Resume()
        {
            if (Game.Paused)
            {
                return;
            }

            if (DestSpeedFactorIndexBeforePause == ZeroSpeedFactorIndex)
            {
                SetDestSpeed(NormalSpeedFactorIndex);
            }
            else
            {
                SetDestSpeed(DestSpeedFactorIndexBeforePause);
            }
        }

        /// <summary>
        /// Easing starts from the current smoothed value, so changing speed in the middle of a
        /// transition carries on smoothly without a jump.
        /// </summary>
        private void SetDestSpeed(int speedFactorIndex)
        {
            DestSpeedFactorIndex = speedFactorIndex;
            SpeedInterpolator.Start(SpeedInterpolator.ValueSmooth,
                                    SpeedFactors[DestSpeedFactorIndex], InterpolationTime);
        }

        /// <summary>
        /// Rounds the time scale and adds one when the leftover is above 0.1. For example 2.3
        /// rounds to 2 with 0.3 left, giving 3, while 2.05 stays 2. The floor of 1 means that even
        /// at x0 one update runs.
        /// </summary>
        private void CalculateNumUpdates()
        {
            NumUpdates = UnityEngine.Mathf.RoundToInt(UnityEngine.Time.timeScale);

            // calc if update couldn't be shifted to next frame
            float unignored = UnityEngine.Time.timeScale - NumUpdates;

            if (unignored > 0.1f)
            {
                NumUpdates++;
            }

            NumUpdates = UnityEngine.Mathf.Max(NumUpdates, 1);
        }

        private MathUtil.Interpolation.InterpolatorFloat SpeedInterpolator =
            new MathUtil.Interpolation.InterpolatorFloat(1);
        private float[]  SpeedFactors       = { 0f, 0.5f, 1f, 1.5f, 2f, 3f,  4f,  6f,  8f, };
        private string[] SpeedFactorStrings = { "x0", "x0.5", "x1", "x1.5", "x2", "x3", "x4", "x6", "x8" };
        private int      DestSpeedFactorIndex = NormalSpeedFactorIndex;
        /// <summary>
        /// Index 1 is x0.5, the resume target when no Pause has stored another index.
        /// </summary>
        private int      DestSpeedFactorIndexBeforePause = 1;
    }// Speed
    #endregion

    #region INPUT
    /// <summary>
    /// Only handlers whose priority value equals the highest registered value may take input. With
    /// nothing registered, every handler may.
    /// </summary>
    internal class GameInput
    {
        public GameInput()
        {
        }

        internal class Priority
        {
            internal Priority(string name, int value)
            {
                Name  = name;
                Value = value;

                // UpdateHighestPriority starts from int.MinValue and uses a strict greater-than,
                // so a priority with this value could never become the highest.
                if (Value == InvalidPriority)
                {
#pragma warning disable 0162
                    UnityEngine.Debug.LogError("Priority '" + Name + "' has invalid value " + Value);
#pragma warning restore
                }
            }

            internal string Name;
            internal int    Value;
            internal const int InvalidPriority = int.MinValue;
        }

        /// <summary>
        /// Compares values, not references, so two registered priorities with the same top value
        /// both get input.
        /// </summary>
        internal bool CanHandleInput(Priority priority)
        {
            if (null == HighestPriority)
            {
                return true;
            }

            if (HighestPriority.Value == priority.Value)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Contains uses reference equality here, so the same Priority object is rejected. A
        /// different object with an equal value is logged but still added.
        /// </summary>
        internal void AddHandlerPriority(Priority priority)
        {
            if (HandlersPriority.Contains(priority))
            {
                UnityEngine.Debug.LogError("Prioriy '" + priority.Name + "', widht value " + priority.Value + "already added");
                return;
            }

            foreach (Priority p in HandlersPriority)
            {
                if (p.Value == priority.Value)
                {
                    UnityEngine.Debug.LogError("New priority '" + priority.Name + "' has equal value with priority '" + p.Name + "', value = " + p.Value);
                }
            }

            HandlersPriority.Add(priority);
            UpdateHighestPriority();
        }

        /// <summary>
        /// Removing a priority that was never added changes nothing, and the highest is still
        /// recomputed.
        /// </summary>
        internal void RemoveHandlerPriority(Priority priority)
        {
            HandlersPriority.Remove(priority);
            UpdateHighestPriority();
        }

        internal void ClearHandlerPrioryties()
        {
            HandlersPriority.Clear();
            HighestPriority = null;
        }

        /// <summary>
        /// Because of the strict greater-than, when values tie the one added earliest becomes
        /// HighestPriority. An empty list leaves it null.
        /// </summary>
        private void UpdateHighestPriority()
        {
            HighestPriority = null;
            int highestValue = int.MinValue;

            foreach (Priority p in HandlersPriority)
            {
                if (p.Value > highestValue)
                {
                    highestValue = p.Value;
                    HighestPriority = p;
                }
            }
        }

        private List<Priority> HandlersPriority = new List<Priority>();

        /// <summary>
        /// These static instances are shared by every GameInput. A higher value wins, so
        /// ColorSelectPanel (3) blocks RouteSelectPanel (2), which blocks CameraController (1).
        /// </summary>
        internal static Priority CameraController  = new Priority("CameraController", 1);
        internal static Priority RouteSelectPanel  = new Priority("RouteSelectPanel", 2);
        internal static Priority ColorSelectPanel  = new Priority("ColorSelectPanel", 3);

        /// <summary>
        /// Null means no priority is registered, and then CanHandleInput lets every caller through.
        /// </summary>
        internal Priority HighestPriority;
    }
    #endregion
}
