using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Balance values of the game. Upgrades and game modes add percents on top of the base values;
/// Reset, run on every level load, takes them all off again.
/// </summary>
internal static class GameDesign
{
#region VARIABLES
    internal static VariableValue RailwaySamplePriceFactor = new VariableValue(1.0f);
    internal static VariableValue LocomotivePriceFactor = new VariableValue(1.0f);
    internal static VariableValue WagonPriceFactor = new VariableValue(1.0f);
    internal static VariableValue LocoWagonSellPriceFactor = new VariableValue(0.5f);
    // Seconds a train at a station spends on each wagon it unloads, transships or loads.
    internal static VariableValue CargoOperationTimeLength = new VariableValue(1.5f);
    internal static VariableValue PassengersOperationTimeLength = new VariableValue(1.0f);
    // Money for one delivered unit.
    internal static VariableValue PassengerDeliverPrice = new VariableValue(30);
    internal static VariableValue CoalDeliveredPrice = new VariableValue(40);
    internal static VariableValue OilDeliveredPrice = new VariableValue(50);
    internal static VariableValue ContainterDeliveredPrice = new VariableValue(60);
    #endregion

    internal static void Reset()
    {
        VariableValue.ResetAll();
    }

    internal static int GetDeliveredPrice(Cargo.Type cargoType)
    {
        switch (cargoType.CargoTypeEnum)
        {
            case Cargo.Type.TypeEnum.Passanger:
                return Mathf.RoundToInt(PassengerDeliverPrice.Value);
            case Cargo.Type.TypeEnum.Coal:
                return Mathf.RoundToInt(CoalDeliveredPrice.Value);
            case Cargo.Type.TypeEnum.Oil:
                return Mathf.RoundToInt(OilDeliveredPrice.Value);
            case Cargo.Type.TypeEnum.Container:
                return Mathf.RoundToInt(ContainterDeliveredPrice.Value);
            default:
                Debug.LogError("No delivered price for cargo type " + cargoType.CargoTypeEnum);
                return 0;
        }
    }

    /// <summary>
    /// A base value with percents of it added on top, e.g. base 40 with +100 and +10 gives 84.
    /// Each percent is kept under its key: adding again under the same key replaces it.
    /// </summary>
    internal class VariableValue
    {
        static List<VariableValue> AllValues = new List<VariableValue>();

        float BaseValue;
        Dictionary<object, int> Percents = new Dictionary<object, int>();

        internal VariableValue(float baseValue)
        {
            BaseValue = baseValue;
            AllValues.Add(this);
        }

        internal float Value
        {
            get
            {
                int percent = 0;
                foreach (int p in Percents.Values)
                {
                    percent += p;
                }
                return BaseValue * (100 + percent) / 100f;
            }
        }

        internal void AddPercent(object key, int percent)
        {
            Percents[key] = percent;
        }

        internal static void ResetAll()
        {
            foreach (var value in AllValues)
            {
                value.Percents.Clear();
            }
        }

        /// <summary>
        /// One upgrade step: adds its percent to each of its values, keyed by itself.
        /// </summary>
        internal class Percent
        {
            int Value;
            VariableValue[] Values;

            internal Percent(int value, params VariableValue[] values)
            {
                Value = value;
                Values = values;
            }

            internal void Add()
            {
                foreach (var v in Values)
                {
                    v.AddPercent(this, Value);
                }
            }

            /// <summary>
            /// One step per percent, in order; each step changes every value given.
            /// </summary>
            internal static Percent[] Array(VariableValue value, params int[] percents)
            {
                return Array(GameUtil.Array(value), percents);
            }

            internal static Percent[] Array(VariableValue[] values, int[] percents)
            {
                var result = new Percent[percents.Length];
                for (int i = 0; i != percents.Length; ++i)
                {
                    result[i] = new Percent(percents[i], values);
                }
                return result;
            }
        }
    }

#region GAME_MODES
    /// <summary>
    /// Per-level tables, index 0 is level 1. Each call builds new parameter objects, since the modes
    /// sort and change them. Level L has 3 + L civic and 2 + L / 2 cargo stations.
    /// </summary>
    internal static class GameModes
    {
        internal static GameMode.GameModeParameters GetGameModeParameters(int level, System.Type mode)
        {
            if (!LevelLoader.CheckLevelNumber(level, true))
            {
                return null;
            }

            if (mode == typeof(GameModeDefault))
            {
                return DefaultParameters()[level - 1];
            }
            if (mode == typeof(GameModeSurvival))
            {
                return SurvivalParameters()[level - 1];
            }
            if (mode == typeof(GameModeEvacuation))
            {
                return EvacuationParameters()[level - 1];
            }
            if (mode == typeof(GameModeRelax))
            {
                return RelaxParameters()[level - 1];
            }

            Debug.LogError("No parameters for game mode " + mode);
            return null;
        }

        internal static StationParameters GetStationParameters(int level)
        {
            if (!LevelLoader.CheckLevelNumber(level, true))
            {
                return null;
            }

            // Generation factor of each civic, then each cargo station, in the order of the grid data.
            return new StationParameters[]
            {
                new StationParameters(new float[] { 1, 1, 1.5f, 1 }, new float[] { 1, 1 }),
                new StationParameters(new float[] { 1, 1.5f, 1, 1, 0.8f }, new float[] { 1, 1, 1 }),
                new StationParameters(new float[] { 1, 1, 1.5f, 1, 0.8f, 1 }, new float[] { 1, 1.2f, 1 }),
                new StationParameters(new float[] { 1.5f, 1, 1, 0.8f, 1, 1, 1.2f }, new float[] { 1, 1, 1.2f, 1 }),
                new StationParameters(new float[] { 1, 1.2f, 1, 1.5f, 1, 0.8f, 1, 1 }, new float[] { 1.2f, 1, 1, 1 }),
                new StationParameters(new float[] { 1, 1, 1.5f, 1, 0.8f, 1, 1.2f, 1, 1 }, new float[] { 1, 1.2f, 1, 1, 0.8f }),
                new StationParameters(new float[] { 1.5f, 1, 1, 1.2f, 1, 0.8f, 1, 1, 1.2f, 1 }, new float[] { 1, 1, 1.2f, 1, 0.8f }),
            }[level - 1];
        }

        internal static int GetStationCount(int level, Train.Type trainType)
        {
            var stationParameters = GetStationParameters(level);
            return stationParameters == null ? 0 : stationParameters.GetStationCount(trainType);
        }

        // Minutes, passengers, cargo, money, cargo appear seconds min/max, initial civic stations and the
        // indices they are drawn from, the same for cargo, seconds between openings of a civic / cargo
        // station; key frames: per station and minute at a game time in minutes.
        static GameMode.GameModeParameters[] DefaultParameters()
        {
            var passengers = GameUtil.ArrayVec2(0, 3, 10, 6, 30, 10);
            var cargo = GameUtil.ArrayVec2(0, 2, 10, 4, 30, 6);
            return new GameMode.GameModeParameters[]
            {
                new GameModeDefault.GameModeDefaultParameters(15, 30, 20, 10000, 4, 10, 2, GameUtil.Array(0, 1, 2), 1, GameUtil.Array(0, 1), 150, 240, passengers, cargo),
                new GameModeDefault.GameModeDefaultParameters(15, 50, 30, 12000, 4, 10, 2, GameUtil.Array(0, 1, 2), 1, GameUtil.Array(0, 1), 150, 240, passengers, cargo),
                new GameModeDefault.GameModeDefaultParameters(20, 80, 50, 14000, 4, 10, 2, GameUtil.Array(0, 1, 2), 1, GameUtil.Array(0, 1), 150, 240, passengers, cargo),
                new GameModeDefault.GameModeDefaultParameters(20, 100, 80, 16000, 4, 10, 3, GameUtil.Array(0, 1, 2, 3), 1, GameUtil.Array(0, 1), 150, 240, passengers, cargo),
                new GameModeDefault.GameModeDefaultParameters(25, 150, 100, 18000, 4, 10, 3, GameUtil.Array(0, 1, 2, 3), 1, GameUtil.Array(0, 1), 150, 240, passengers, cargo),
                new GameModeDefault.GameModeDefaultParameters(25, 200, 150, 20000, 4, 10, 3, GameUtil.Array(0, 1, 2, 3), 2, GameUtil.Array(0, 1, 2), 150, 240, passengers, cargo),
                new GameModeDefault.GameModeDefaultParameters(30, 250, 200, 25000, 4, 10, 3, GameUtil.Array(0, 1, 2, 3), 2, GameUtil.Array(0, 1, 2), 150, 240, passengers, cargo),
            };
        }

        // Longest cargo queue at a station before it overflows, then as in Default from the money on.
        static GameMode.GameModeParameters[] SurvivalParameters()
        {
            var passengers = GameUtil.ArrayVec2(0, 4, 10, 10, 30, 20);
            var cargo = GameUtil.ArrayVec2(0, 3, 10, 6, 30, 12);
            return new GameMode.GameModeParameters[]
            {
                new GameModeSurvival.GameModeSurvivalParameters(50, 10000, 4, 10, 2, GameUtil.Array(0, 1, 2), 1, GameUtil.Array(0, 1), 120, 180, passengers, cargo),
                new GameModeSurvival.GameModeSurvivalParameters(50, 12000, 4, 10, 2, GameUtil.Array(0, 1, 2), 1, GameUtil.Array(0, 1), 120, 180, passengers, cargo),
                new GameModeSurvival.GameModeSurvivalParameters(50, 14000, 4, 10, 2, GameUtil.Array(0, 1, 2), 1, GameUtil.Array(0, 1), 120, 180, passengers, cargo),
                new GameModeSurvival.GameModeSurvivalParameters(50, 16000, 4, 10, 3, GameUtil.Array(0, 1, 2, 3), 1, GameUtil.Array(0, 1), 120, 180, passengers, cargo),
                new GameModeSurvival.GameModeSurvivalParameters(50, 18000, 4, 10, 3, GameUtil.Array(0, 1, 2, 3), 1, GameUtil.Array(0, 1), 120, 180, passengers, cargo),
                new GameModeSurvival.GameModeSurvivalParameters(50, 20000, 4, 10, 3, GameUtil.Array(0, 1, 2, 3), 2, GameUtil.Array(0, 1, 2), 120, 180, passengers, cargo),
                new GameModeSurvival.GameModeSurvivalParameters(50, 25000, 4, 10, 3, GameUtil.Array(0, 1, 2, 3), 2, GameUtil.Array(0, 1, 2), 120, 180, passengers, cargo),
            };
        }

        // Money, cargo appear seconds min/max, civic and cargo stations one of which becomes the
        // evacuation station, minutes, passengers and cargo to evacuate.
        static GameMode.GameModeParameters[] EvacuationParameters()
        {
            return new GameMode.GameModeParameters[]
            {
                new GameModeEvacuation.GameModeEvacuationParameters(10000, 4, 10, GameUtil.Array(0, 1), GameUtil.Array(0, 1), 10, 150, 100),
                new GameModeEvacuation.GameModeEvacuationParameters(12000, 4, 10, GameUtil.Array(0, 1), GameUtil.Array(0, 1), 12, 200, 150),
                new GameModeEvacuation.GameModeEvacuationParameters(14000, 4, 10, GameUtil.Array(0, 1), GameUtil.Array(0, 1), 12, 250, 200),
                new GameModeEvacuation.GameModeEvacuationParameters(16000, 4, 10, GameUtil.Array(0, 1), GameUtil.Array(0, 1), 15, 300, 250),
                new GameModeEvacuation.GameModeEvacuationParameters(18000, 4, 10, GameUtil.Array(0, 1), GameUtil.Array(0, 1), 15, 350, 300),
                new GameModeEvacuation.GameModeEvacuationParameters(20000, 4, 10, GameUtil.Array(0, 1), GameUtil.Array(0, 1), 18, 400, 350),
                new GameModeEvacuation.GameModeEvacuationParameters(25000, 4, 10, GameUtil.Array(0, 1), GameUtil.Array(0, 1), 20, 500, 400),
            };
        }

        // Money, cargo appear seconds min/max; key frames: per station and minute at a count of units
        // already waiting there.
        static GameMode.GameModeParameters[] RelaxParameters()
        {
            var passengers = GameUtil.ArrayVec2(0, 6, 30, 3, 60, 0);
            var cargo = GameUtil.ArrayVec2(0, 4, 30, 2, 60, 0);
            return new GameMode.GameModeParameters[]
            {
                new GameModeRelax.GameModeRelaxParameters(10000, 4, 10, passengers, cargo),
                new GameModeRelax.GameModeRelaxParameters(12000, 4, 10, passengers, cargo),
                new GameModeRelax.GameModeRelaxParameters(14000, 4, 10, passengers, cargo),
                new GameModeRelax.GameModeRelaxParameters(16000, 4, 10, passengers, cargo),
                new GameModeRelax.GameModeRelaxParameters(18000, 4, 10, passengers, cargo),
                new GameModeRelax.GameModeRelaxParameters(20000, 4, 10, passengers, cargo),
                new GameModeRelax.GameModeRelaxParameters(25000, 4, 10, passengers, cargo),
            };
        }
    }
    #endregion
}
