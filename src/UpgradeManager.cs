/*
 * Builds the catalogue of purchasable upgrades and returns them by type. Reset adds one entry for
 * each UpgradeType. Each Upgrade tracks its bought level, checks money through Game.Statistics and
 * unlocking through PlayerData, and Buy spends the price and then runs Apply. Loco and wagon
 * purchases activate shop buttons, while value upgrades apply one GameDesign percent step per
 * bought level. The file also holds Algorithms, with shuffle and enumerator comparison helpers and
 * a string splitter.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UpgradeManager : MonoBehaviour
{

    [SerializeField] private GameObject SimpleLocomotiveButton;
    [SerializeField] private GameObject PowerLocomotiveButton;
    [SerializeField] private GameObject FastLocomotiveButton;
    [SerializeField] private GameObject FastWagonButton;
    [SerializeField] private GameObject LocomotiveTL_1_Button;
    [SerializeField] private GameObject WagonTL_1_Button;
    [SerializeField] private GameObject LocomotiveTL_2_Button;
    [SerializeField] private GameObject WagonTL_2_Button;
    [SerializeField] private GameObject CoalWagonButton;
    [SerializeField] private GameObject OilWagonButton;
    [SerializeField] private GameObject ContainerWagonButton;

    private Dictionary<UpgradeType, Upgrade> UpgradeDictionary = new Dictionary<UpgradeType, Upgrade>();


    /// <summary>
    /// Dictionary.Add throws on a duplicate key, so Reset succeeds only on an empty dictionary.
    /// </summary>
    internal void Reset()
    {
        Debug.Log("Reset upgrade manager");

        // The arguments are the required level, the price, the description, and the buttons
        // activated on purchase.
        UpgradeDictionary.Add(UpgradeType.Buy_SimpleLoco, new BuyLocoWagonUpgrade(4, 20000, TextMessages.Upgrades.Buy_SimpleLoco, SimpleLocomotiveButton));
        UpgradeDictionary.Add(UpgradeType.Buy_PowerLoco, new BuyLocoWagonUpgrade(7, 60000, TextMessages.Upgrades.Buy_PowerLoco, PowerLocomotiveButton));
        UpgradeDictionary.Add(UpgradeType.Buy_FastLocoWagon, new BuyLocoWagonUpgrade(7, 50000, TextMessages.Upgrades.Buy_FastLocoWagon, FastLocomotiveButton, FastWagonButton));
        UpgradeDictionary.Add(UpgradeType.Buy_TwoLevelLocoWagon_1, new BuyLocoWagonUpgrade(6, 45000, TextMessages.Upgrades.Buy_TwoLevelLocoWagon_1, LocomotiveTL_1_Button, WagonTL_1_Button));
        UpgradeDictionary.Add(UpgradeType.Buy_TwoLevelLocoWagon_2, new BuyLocoWagonUpgrade(7, 40000, TextMessages.Upgrades.Buy_TwoLevelLocoWagon_2, LocomotiveTL_2_Button, WagonTL_2_Button));
        UpgradeDictionary.Add(UpgradeType.Buy_CoalWagon, new BuyLocoWagonUpgrade(6, 15000, TextMessages.Upgrades.Buy_CoalWagon, CoalWagonButton));
        UpgradeDictionary.Add(UpgradeType.Buy_OilWagon, new BuyLocoWagonUpgrade(6, 15000, TextMessages.Upgrades.Buy_OilWagon, OilWagonButton));
        UpgradeDictionary.Add(UpgradeType.Buy_ContainerWagon, new BuyLocoWagonUpgrade(6, 15000, TextMessages.Upgrades.Buy_ContainerWagon, ContainerWagonButton));

        // The length of the Percent array becomes the maximum level. It must match the price
        // array, and the base class also expects one description per level.
        UpgradeDictionary.Add(UpgradeType.CargoTrainLoadTime, new IncreaseVariableValueUpgrade(6, TextMessages.Upgrades.CargoTrainLoadTime, GameDesign.VariableValue.Percent.Array(GameDesign.CargoOperationTimeLength, -10, -10, -15), GameUtil.Array(35000, 35000, 40000)));
        UpgradeDictionary.Add(UpgradeType.CivicTrainLoadTime, new IncreaseVariableValueUpgrade(6, TextMessages.Upgrades.CivicTrainLoadTime, GameDesign.VariableValue.Percent.Array(GameDesign.PassengersOperationTimeLength, -10, -10, -15), GameUtil.Array(35000, 35000, 40000)));

        UpgradeDictionary.Add(UpgradeType.PassengersIncome, new IncreaseVariableValueUpgrade(5, TextMessages.Upgrades.PassengersIncome, GameDesign.VariableValue.Percent.Array(GameDesign.PassengerDeliverPrice, 10, 10, 10), GameUtil.Array(25000, 25000, 25000)));
        UpgradeDictionary.Add(UpgradeType.CargoIncome, new IncreaseVariableValueUpgrade(5, TextMessages.Upgrades.CargoIncome, GameDesign.VariableValue.Percent.Array(GameUtil.Array(GameDesign.CoalDeliveredPrice, GameDesign.OilDeliveredPrice, GameDesign.ContainterDeliveredPrice), GameUtil.Array(10, 10, 10)), GameUtil.Array(25000, 25000, 25000)));

        UpgradeDictionary.Add(UpgradeType.LocomotivePrice, new IncreaseVariableValueUpgrade(4, TextMessages.Upgrades.LocomotivePrice, GameDesign.VariableValue.Percent.Array(GameDesign.LocomotivePriceFactor, -10, -10, -10), GameUtil.Array(15000, 15000, 15000)));
        UpgradeDictionary.Add(UpgradeType.WagonPrice, new IncreaseVariableValueUpgrade(4, TextMessages.Upgrades.WagonPrice, GameDesign.VariableValue.Percent.Array(GameDesign.WagonPriceFactor, -10, -10, -10), GameUtil.Array(15000, 15000, 15000)));

        // Single-level upgrade made with the one-Percent constructor.
        UpgradeDictionary.Add(UpgradeType.FullPriceLocoWagonCell, new IncreaseVariableValueUpgrade(1, TextMessages.Upgrades.FullPriceLocoWagonCell, new GameDesign.VariableValue.Percent(100, GameDesign.LocoWagonSellPriceFactor), 20000));
        UpgradeDictionary.Add(UpgradeType.RailwayBuildPrice, new IncreaseVariableValueUpgrade(1, TextMessages.Upgrades.RailwayBuildPrice, GameDesign.VariableValue.Percent.Array(GameDesign.RailwaySamplePriceFactor, -15, -15, -15), GameUtil.Array(10000, 10000, 10000)));
    }

    /// <summary>
    /// An unknown type, for example before Reset, logs an error and returns null, so callers must
    /// handle null.
    /// </summary>
    internal Upgrade GetUpgrade(UpgradeType type)
    {
        if (UpgradeDictionary.ContainsKey(type))
        {
            return UpgradeDictionary[type];
        }
        else
        {
            Debug.LogError("No upgade object for upgrade type " + type);
            return null;
        }
    }

    internal enum UpgradeType
    {
        Buy_SimpleLoco,
        Buy_PowerLoco,
        Buy_FastLocoWagon,
        Buy_TwoLevelLocoWagon_1,
        Buy_TwoLevelLocoWagon_2,
        Buy_CoalWagon,
        Buy_OilWagon,
        Buy_ContainerWagon,

        CargoTrainLoadTime,
        CivicTrainLoadTime,
        PassengersIncome,
        CargoIncome,

        LocomotivePrice,
        WagonPrice,

        FullPriceLocoWagonCell,
        RailwayBuildPrice
    }

    internal abstract class Upgrade
    {
        /// <summary>
        /// One description per level. GetDescription shows the entry for the next level to buy.
        /// </summary>
        private LanguageManager.String[] Descriptions;

        internal Upgrade(int requiredLevelEnabled, int maxUpgradeLevel, LanguageManager.String[] descriptions)
        {
            RequiredLevelEnabled = requiredLevelEnabled;
            MaxUpgradeLevel = maxUpgradeLevel;
            CurrentUpgradeLevel = 0;
            Descriptions = descriptions;

            LevelLoader.CheckLevelNumber(RequiredLevelEnabled, true);

            // These checks only log errors; construction continues.
            if (MaxUpgradeLevel <= 0)
            {
                Debug.LogError("Invalid upgrade max level value " + MaxUpgradeLevel + " must be at least 1.");
            }

            if (MaxUpgradeLevel != descriptions.Length)
            {
                Debug.LogError("Number of description strings must be equalt to number of upgrade levels. Strings: " + descriptions.Length + "Levels: " + MaxUpgradeLevel);
            }
        }

        internal int RequiredLevelEnabled { get; private set; }
        protected int MaxUpgradeLevel { get; private set; }
        internal int CurrentUpgradeLevel { get; private set; }

        internal abstract int GetPrice();
        protected abstract void Apply();

        internal string GetDescription()
        {
            // Example: with 3 levels and 1 bought, index 1 is used; with all 3 bought, index 3 is
            // clamped to 2.
            int descriptionIndex = CurrentUpgradeLevel;
            if (descriptionIndex >= Descriptions.Length)
            {
                descriptionIndex = Descriptions.Length - 1;
            }

            return Descriptions[descriptionIndex].Get();
        }

        internal bool CanBuy()
        {
            // CompletelyBought is checked first, so GetPrice is never asked for a level past the
            // end.
            if (CompletelyBought()) return false;

            if (!IsEnoughMoney()) return false;

            if (!IsAvailable()) return false;

            return true;
        }

        internal bool Buy()
        {
            if (!CanBuy()) return false;


            // The level is raised only if SpendMoney succeeds. It is raised before Apply, because
            // Apply reads the level just bought.
            if (Game.Statistics.SpendMoney(GetPrice()))
            {
                CurrentUpgradeLevel++;
                Apply();
                return true;
            }
            return false;
        }

        internal bool CompletelyBought()
        {
            // A test for equality is enough, because each Buy adds one level and CanBuy stops at
            // the maximum.
            return CurrentUpgradeLevel == MaxUpgradeLevel;
        }

        internal bool IsAvailable()
        {
            return PlayerData.GetLevelEnabled(RequiredLevelEnabled);
        }

        internal bool IsEnoughMoney()
        {
            return Game.Statistics.CanSpendMoney(GetPrice());
        }
    }

    internal class BuyLocoWagonUpgrade : Upgrade
    {
        private int Price;
        private GameObject[] LocoWagonButtons;

        /// <summary>
        /// Always one level; every button passed in is activated on purchase.
        /// </summary>
        internal BuyLocoWagonUpgrade(int requiredLevelEnabled, int price, LanguageManager.String description, params GameObject[] locoWagonButtons) : base(requiredLevelEnabled, 1, GameUtil.Array(description))
        {
            Price = price;
            LocoWagonButtons = locoWagonButtons;
        }

        protected override void Apply()
        {
            foreach (GameObject instance in LocoWagonButtons)
            {
                instance.SetActive(true);
            }
        }

        internal override int GetPrice()
        {
            return Price;
        }
    }

    internal class IncreaseVariableValueUpgrade : Upgrade
    {
        private GameDesign.VariableValue.Percent[] Percents;
        private int[] Prices;

        internal IncreaseVariableValueUpgrade(int requiredLevelEnabled, LanguageManager.String[] descriptions, GameDesign.VariableValue.Percent[] percents, int[] prices) : base(requiredLevelEnabled, percents.Length, descriptions)
        {
            // On a length mismatch both fields stay null, so Apply does nothing and GetPrice
            // returns 0.
            if (percents.Length == prices.Length)
            {
                Percents = percents;
                Prices = prices;
            }
            else
            {
                Debug.LogError("Length of percents array and prices array must be equal");
            }
        }

        internal IncreaseVariableValueUpgrade(int requiredLevelEnabled, LanguageManager.String description, GameDesign.VariableValue.Percent percent, int price) : base(requiredLevelEnabled, 1, GameUtil.Array(description))
        {
            Percents = GameUtil.Array(percent);
            Prices = GameUtil.Array(price);
        }

        protected override void Apply()
        {
            if (Percents != null)
            {
                // Example: after the first purchase the level is 1, so Percents[0] is applied.
                Percents[CurrentUpgradeLevel - 1].Add();
            }
        }

        internal override int GetPrice()
        {
            if (CompletelyBought())
            {
                Debug.LogError("Can't get price. Upgrade is completely bought.");
                return 0;
            }

            if (Prices != null)
            {
                // Price of the next level: at level 0 this is Prices[0].
                return Prices[CurrentUpgradeLevel];
            }
            else
            {
                return 0;
            }
        }
    }
}

internal static class Algorithms
{
    /// <summary>
    /// In-place Fisher-Yates shuffle: each position n, from the end down, swaps with a random index
    /// in 0..n.
    /// </summary>
    internal static void Shuffle<T>(IList<T> list)
    {

        var n = list.Count;
        while (n > 1)
        {
            n--;
            var k = MathUtil.Random.Next(n + 1);
            var value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }

    /// <summary>
    /// True when every element of e1 occurs somewhere in e2 and both have the same count. Order and
    /// multiplicity are not compared, so [1,1,2] and [1,2,2] give true. Both enumerators must
    /// support Reset.
    /// </summary>
    internal static bool EqualSequence<T>(IEnumerator<T> e1, IEnumerator<T> e2)
    {
        int elementCount = 0;
        while (e1.MoveNext())
        {
            elementCount++;
            // Contains rewinds e2 after each lookup, so the cost is count(e1) times count(e2).
            if (!Contains(e2, e1.Current))
            {
                e1.Reset();
                return false;
            }
        }

        while (e2.MoveNext())
        {
            // Counts e2 down from e1's count; going below zero means e2 is longer.
            elementCount--;
            if (elementCount < 0)
            {
                e1.Reset();
                e2.Reset();
                return false;
            }
        }

        e1.Reset();
        e2.Reset();

        return elementCount == 0;
    }

    internal static bool Contains<T>(IEnumerator<T> enumerator, T element)
    {
        while (enumerator.MoveNext())
        {
            // Calls Equals on the enumerated item, so a null item throws.
            if (enumerator.Current.Equals(element))
            {
                enumerator.Reset();
                return true;
            }
        }
        enumerator.Reset();
        return false;
    }

    /// <summary>
    /// Splits on the two characters backslash and n, not on a newline character, and joins the
    /// parts with CR LF. Example: a\nb written literally becomes "a", a line break, then "b".
    /// </summary>
    internal static string MakeStringMultiLine(string inputString)
    {
        string[] stringParts = inputString.Split(new string[] { "\\n" }, System.StringSplitOptions.None);
        string resultString = string.Empty;
        int index = 0;
        foreach (string s in stringParts)
        {
            if (index == 0)
            {
                resultString += s;
            }
            else
            {
                resultString += '\r';
                resultString += '\n';
                resultString += s;
            }
            index++;
        }
        
        return resultString;
    }
}
