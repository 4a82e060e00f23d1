/*
 * Holds the game's on-screen text as static LanguageManager.String objects, each built from a
 * fixed key string, grouped into nested classes by where the text is shown: editing tool hints,
 * info notices, pop-ups, game results, upgrades, tooltips, tutorial slides, game modes, tips,
 * train labels and list or settings text. Most groups are plain fields that callers read directly.
 * A few add lookups on top: Upgrades.UnlockCondition picks text from a level number, Tooltips and
 * LevelDescription fill dictionaries in static constructors and resolve a caller's key, and Tips
 * hands out raw key strings by index. On a missing key the lookups log through Debug.LogError and
 * return an empty string rather than throwing. None of the shown code changes the tables after the
 * static constructors fill them.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Container only: it has no fields or methods of its own, just the nested classes below, so every
/// text is reached as TextMessages.Group.Field.
/// </summary>
internal static class TextMessages
{
    /// <summary>
    /// Text for the map editing tools. Each tool has a title field and one or more hint arrays with
    /// _M1, _M2 or _M3 suffixes. The arrays are plain static fields, not readonly, and each keeps
    /// its entries in the order written here.
    /// </summary>
    internal static class EditMode
    {
        /// <summary>
        /// Title for the railway building tool; the hint arrays BuildRailway_M1 and BuildRailway_M2
        /// below each hold two lines.
        /// </summary>
        internal static LanguageManager.String BuildRailway = new LanguageManager.String("BuildingRailway");

        internal static LanguageManager.String[] BuildRailway_M1 = new LanguageManager.String[] 
        {
            new LanguageManager.String("ClickOnMapToStartBuildingRailway"),
            new LanguageManager.String("PressEscOrRMBToCancelBuildingRailway")
        };

        /// <summary>
        /// Same two-line shape as BuildRailway_M1, but both keys differ, including the cancel line,
        /// which uses a separate key from the one in M1.
        /// </summary>
        internal static LanguageManager.String[] BuildRailway_M2 = new LanguageManager.String[]
        {
            new LanguageManager.String("ClickOnMapToFinishRailwaySegment"),
            new LanguageManager.String("PressEscapeOrRMBToCancelBuildingSegment")
        };

        /// <summary>
        /// DeleteRailway, DeleteRailwayInArea and DeleteRailwaySingle are three separate objects
        /// all built from the key "DeletingRailway", so each tool variant can be passed around on
        /// its own while showing the same title key.
        /// </summary>
        internal static LanguageManager.String DeleteRailway = new LanguageManager.String("DeletingRailway");

        /// <summary>
        /// The second line's key refers to the Ctrl key, unlike the cancel line used by
        /// DeleteRailwayInArea_M1.
        /// </summary>
        internal static LanguageManager.String[] DeleteRailway_M1 = new LanguageManager.String[]
        {
            new LanguageManager.String("ClickOnTheMapAndSelectAreaToDeleteRailway"),
            new LanguageManager.String("PressCtrlKeyAndDeleteSpecificRailwayParts")
        };

        /// <summary>
        /// Shares its key with DeleteRailway and DeleteRailwaySingle; see the note on
        /// DeleteRailway.
        /// </summary>
        internal static LanguageManager.String DeleteRailwayInArea = new LanguageManager.String("DeletingRailway");

        internal static LanguageManager.String[] DeleteRailwayInArea_M1 = new LanguageManager.String[]
        {
            new LanguageManager.String("ClickOnTheMapAndSelectAreaToDeleteRailway"),
            new LanguageManager.String("PressEscOrRMBToCancelDeletingRailway")
        };

        /// <summary>
        /// The second array for the area delete tool; both entries refer to mouse actions rather
        /// than a cancel key.
        /// </summary>
        internal static LanguageManager.String[] DeleteRailwayInArea_M2 = new LanguageManager.String[]
        {
            new LanguageManager.String("MoveMouseToChangeArea"),
            new LanguageManager.String("MouseUpToDeleteSelectedRailway")
        };

        /// <summary>
        /// Third object built from "DeletingRailway"; its hint array below has only one entry.
        /// </summary>
        internal static LanguageManager.String DeleteRailwaySingle = new LanguageManager.String("DeletingRailway");

        /// <summary>
        /// One-element array, so a caller that loops over hint lines gets a single line here.
        /// </summary>
        internal static LanguageManager.String[] DeleteRailwaySingle_M1 = new LanguageManager.String[]
        {
            new LanguageManager.String("HoldCtrlKeyAndClickOnSpecificRailwaySegmentToDeleteIt")
        };

        /// <summary>
        /// Title for deleting train routes; unlike most tools it has only an _M1 array.
        /// </summary>
        internal static LanguageManager.String DeleteRoutes = new LanguageManager.String("DeletingTrainRoutes");

        /// <summary>
        /// Three entries, one more than most other two-line hint arrays in this class.
        /// </summary>
        internal static LanguageManager.String[] DeleteRoutes_M1 = new LanguageManager.String[] 
        {
            new LanguageManager.String("MoveMouseToSelectTrainRoute"),
            new LanguageManager.String("MouseClickToDeleteRoute"),
            new LanguageManager.String("PressEscapeOrRMBToCancelDeletingRoutes")
        };

        /// <summary>
        /// Title for the route making tool, which has three hint arrays, _M1 to _M3.
        /// </summary>
        internal static LanguageManager.String MakeRoutes = new LanguageManager.String("MakingTrainRoutes");
        
        /// <summary>
        /// The key "CickOnRailwayToStartMakingTrainRoutes" is passed exactly as written; its
        /// spelling is what the constructor receives.
        /// </summary>
        internal static LanguageManager.String[] MakeRoutes_M1 = new LanguageManager.String[]
        {
            new LanguageManager.String("CickOnRailwayToStartMakingTrainRoutes"),
            new LanguageManager.String("PressEscOrRMBToCancelMakingTrainRoutes")
        };

        /// <summary>
        /// The trailing comma after the last element is allowed in C# array initializers and adds
        /// no extra entry; the array still has two elements.
        /// </summary>
        internal static LanguageManager.String[] MakeRoutes_M2 = new LanguageManager.String[]
        {
            new LanguageManager.String("ClickOnRailwayFinishRoutePart"),
            new LanguageManager.String("PressEscOrRMBToCancelMakingTrainRoutes"),
        };

        /// <summary>
        /// All three MakeRoutes arrays end with the same key,
        /// "PressEscOrRMBToCancelMakingTrainRoutes", each as a separate object.
        /// </summary>
        internal static LanguageManager.String[] MakeRoutes_M3 = new LanguageManager.String[]
        {
            new LanguageManager.String("ClickOnRailwayFinishRoutePartOrFinishWholeRoute"),
            new LanguageManager.String("PressEscOrRMBToCancelMakingTrainRoutes")
        };

        /// <summary>
        /// Title for the train editor; the arrays named TrainEditor_&lt;action&gt;_M1 below hold
        /// the hint lines for its individual actions.
        /// </summary>
        internal static LanguageManager.String TrainEditor = new LanguageManager.String("EditingTrains");

        /// <summary>
        /// Five entries, the longest arrays in this class together with the two drag arrays below.
        /// </summary>
        internal static LanguageManager.String[] TrainEditor_M1 = new LanguageManager.String[]
        {
            new LanguageManager.String("PressEscToStopEditingTrain"),
            new LanguageManager.String("MouseClickOnWagonOrLocomotiveAndStartDragging"),
            new LanguageManager.String("CtrlMouseClickOnTrainToStartDraggin"),
            new LanguageManager.String("ClickOnLocomotiveOrWagonIconToPlaceItOnTheMap"),
            new LanguageManager.String("ClickOnTrainInDepoToPlaceItOnTheMap")
        };

        /// <summary>
        /// Four entries. Its first key, "PressEscOrRMBToMoveWagonToDepo", is also the first entry
        /// of TrainEditor_DragWagon_M1.
        /// </summary>
        internal static LanguageManager.String[] TrainEditor_PlaceWagon_M1 = new LanguageManager.String[]
        {
            new LanguageManager.String("PressEscOrRMBToMoveWagonToDepo"),
            new LanguageManager.String("MoveWagonToTrainRouteAndMouseClickToPlaceIt"),
            new LanguageManager.String("MoveWagonToAnotherTrainToInsertWagonIntoIt"),
            new LanguageManager.String("MoveWagonToSeparatePlaceOnTheRouteToCreateNewTrain")
        };

        /// <summary>
        /// Parallel to TrainEditor_PlaceWagon_M1 with four entries in the same order. Its first key
        /// is also the first entry of TrainEditor_DragLocomotive_M1.
        /// </summary>
        internal static LanguageManager.String[] TrainEditor_PlaceLocomotive_M1 = new LanguageManager.String[]
        {
            new LanguageManager.String("PressEscapeOrRMBToMoveLocomotiveToDepo"),
            new LanguageManager.String("MoveLocomotiveToTrainRouteAndMouseClickToPlaceIt"),
            new LanguageManager.String("MoveLocomotiveToAnotherTrainToInsertWagonIntoIt"),
            new LanguageManager.String("MoveLToSeparatePlaceOnTheRouteCcreateNewTrain")
        };

        /// <summary>
        /// Five entries: the four from the matching place list, reworded for dragging, plus a fifth
        /// line about dragging away from the route.
        /// </summary>
        internal static LanguageManager.String[] TrainEditor_DragWagon_M1 = new LanguageManager.String[]
        {
            new LanguageManager.String("PressEscOrRMBToMoveWagonToDepo"),
            new LanguageManager.String("DragWToTrainRouteAndMouseUpToPlace"),
            new LanguageManager.String("DragWagonToAnotherTrainToInsertWagonInto"),
            new LanguageManager.String("DragWagonToSeparatePlaceOnRouteToCreateNewTrain"),
            new LanguageManager.String("DragWagonAwayFromTrainRouteToMoveWagonToDepo"),
        };

        /// <summary>
        /// Same five-entry layout as TrainEditor_DragWagon_M1, for locomotives.
        /// </summary>
        internal static LanguageManager.String[] TrainEditor_DragLocomotive_M1 = new LanguageManager.String[]
        {
            new LanguageManager.String("PressEscapeOrRMBToMoveLocomotiveToDepo"),
            new LanguageManager.String("DragLocomotiveToTrainRouteAndMouseUpToPlaceIt"),
            new LanguageManager.String("DragLocomotiveToAnotherTrainToInsertWagonIntoIt"),
            new LanguageManager.String("DragLocomotiveToSeparatePlaceOnTheRouteToCreateANewTrain"),
            new LanguageManager.String("DragLocomotiveAwayFromTrainRouteToMoveLocomotiveToDepo")
        };

        /// <summary>
        /// Two entries. The first key, "PressEscapeOrRightMouseButtonToMoveTrainToDepo", is shared
        /// with TrainEditor_DragTrain_M1.
        /// </summary>
        internal static LanguageManager.String[] TrainEditor_PlaceTrain_M1 = new LanguageManager.String[]
        {
            new LanguageManager.String("PressEscapeOrRightMouseButtonToMoveTrainToDepo"),
            new LanguageManager.String("MoveTrainToTrainRouteAndMouseClickToPlaceIt")
        };

        /// <summary>
        /// Three entries: the shared cancel line, the drag-and-place line and the drag-away line.
        /// </summary>
        internal static LanguageManager.String[] TrainEditor_DragTrain_M1 = new LanguageManager.String[]
        {
            new LanguageManager.String("PressEscapeOrRightMouseButtonToMoveTrainToDepo"),
            new LanguageManager.String("DragTrainToTrainRouteAndMouseUpToPlaceIt"),
            new LanguageManager.String("DragTrainAwayFromTrainRouteToMoveTrainToDepo")
        };

        /// <summary>
        /// One-element array for the rotate action.
        /// </summary>
        internal static LanguageManager.String[] TrainEditor_RotateWagon_M1 = new LanguageManager.String[]
        {
            new LanguageManager.String("MouseClickOnLocomotiveOrWagonToRotateIt")
        };

        /// <summary>
        /// Three entries; the second key keeps its "Ctrl+" prefix and spelling exactly as written.
        /// </summary>
        internal static LanguageManager.String[] TrainEditor_SetTrainColor_M1 = new LanguageManager.String[]
        {
            new LanguageManager.String("SelectColorAndClickOnLocomotiveOrWagonToSetANewColorToIt"),
            new LanguageManager.String("Ctrl+mouseClickOnTrainToSetANewColorToWholeTrian"),
            new LanguageManager.String("UseMouseWheelToChangeColor")
        };
    }

    /// <summary>
    /// Single notices rather than hint arrays. Each field is one LanguageManager.String, and there
    /// are no lookups or methods.
    /// </summary>
    internal static class Info
    {
        /// <summary>
        /// Three separate rotation refusals follow: a locomotive, a wagon, and specifically the
        /// first locomotive.
        /// </summary>
        internal static LanguageManager.String CantRotateLocomotive = new LanguageManager.String("ThisLocomotiveCan'tBeRotated");
        
        internal static LanguageManager.String CantRotateWagon = new LanguageManager.String("ThisWagonCan'tBeRotated");
        
        internal static LanguageManager.String CantRotateFirstLocomotive = new LanguageManager.String("FirstLocomotiveCan'tBeRotated");

        /// <summary>
        /// The key itself contains a period; it is passed to the constructor unchanged.
        /// </summary>
        internal static LanguageManager.String CantCreateSingleWagonTrain = new LanguageManager.String("Can'tCreateANewTrain.AnotherTrainIsBlockingPosition");

        /// <summary>
        /// The three WrongWagonType fields cover civic wagon to cargo train, cargo wagon to civic
        /// train, and civic locomotive to cargo train. No field here covers a cargo locomotive to a
        /// civic train.
        /// </summary>
        internal static LanguageManager.String WrongWagonTypeCivicWagonToCargoTrain = new LanguageManager.String("Can'tInsertCivitWagonToCargoTrain");

        internal static LanguageManager.String WrongWagonTypeCargoWagonToCivicTrain = new LanguageManager.String("Can'tInsertCargoWagonToCivicTrain");

        internal static LanguageManager.String WrongWagonTypeCivicLocomotiveToCargoTrain = new LanguageManager.String("Can'tInsertCivicLocomotiveToCargoTrain");

        internal static LanguageManager.String CantInterlock = new LanguageManager.String("ThisLocomotiveCan'tBeInterlocked");

        /// <summary>
        /// This key and the next one contain a comma and are passed to the constructor unchanged.
        /// </summary>
        internal static LanguageManager.String CantInsertLocomotiveAnotherTrainBlocks = new LanguageManager.String("CantInsertLocomotive,AnotherTrainIsTooNear");
        
        internal static LanguageManager.String CantInsertWagonAnotherTrainBlocks = new LanguageManager.String("CantInsertWagon,AnotherTrainIsTooNear");

        /// <summary>
        /// This notice and WagonsCanBeInsertedBehind describe insertion positions: locomotives at
        /// the front, wagons behind locomotives.
        /// </summary>
        internal static LanguageManager.String LocomotiveCanBeInsertedInfront = new LanguageManager.String("LocomotiveCanBeInsertedIntoTheFrontOfTheTrain");

        internal static LanguageManager.String WagonsCanBeInsertedBehind = new LanguageManager.String("WagonCanBeInsertedBehindLocomotives");
    }

    /// <summary>
    /// Pop-up text. Four fields, with no arrays or methods.
    /// </summary>
    internal static class PopUp
    {
        internal static LanguageManager.String NewRouteCreated = new LanguageManager.String("NewRouteCreated");
        
        internal static LanguageManager.String NewCivicStationOpened = new LanguageManager.String("NewCivicStationOpened");

        internal static LanguageManager.String NewCargoStationOpened = new LanguageManager.String("NewCargoStationOpened");

        /// <summary>
        /// The key "ClickOnMassageToViewStation" is used exactly as written.
        /// </summary>
        internal static LanguageManager.String ClickOnMessageToView = new LanguageManager.String("ClickOnMassageToViewStation");
    }

    /// <summary>
    /// Result texts for the end of a game, per mode plus two fallback values.
    /// </summary>
    internal static class GameResult
    {
        internal static LanguageManager.String DefaultVictory = new LanguageManager.String("Victory");

        /// <summary>
        /// DefaultDefeat and SurvivalOver are separate objects built from the same key, "GameOver".
        /// </summary>
        internal static LanguageManager.String DefaultDefeat = new LanguageManager.String("GameOver");

        internal static LanguageManager.String EvacuationVictory = new LanguageManager.String("EvacuationCompleted");

        internal static LanguageManager.String EvacuationDefeat = new LanguageManager.String("EvacuationFailed");

        internal static LanguageManager.String SurvivalOver = new LanguageManager.String("GameOver");

        /// <summary>
        /// This value and ResultUnknown are placeholders for when no best time or no result is
        /// available, going by their keys.
        /// </summary>
        internal static LanguageManager.String BestTimeNotSet = new LanguageManager.String("NotSet");

        internal static LanguageManager.String ResultUnknown = new LanguageManager.String("Unknown");
    }

    /// <summary>
    /// Upgrade texts: unlock labels, three-step arrays for repeatable upgrades, and the lock texts
    /// used by UnlockCondition.
    /// </summary>
    internal static class Upgrades
    {
        /// <summary>
        /// The eight Buy_ fields are single unlock labels, one per locomotive or wagon unlock.
        /// </summary>
        internal static LanguageManager.String Buy_SimpleLoco = new LanguageManager.String("UnlockMultipurposeLocomotive");

        internal static LanguageManager.String Buy_PowerLoco = new LanguageManager.String("UnlockPowerfulAndFastLocomotive");

        internal static LanguageManager.String Buy_FastLocoWagon = new LanguageManager.String("UnlockHigh-speedLocomotiveAndWagon");

        internal static LanguageManager.String Buy_TwoLevelLocoWagon_1 = new LanguageManager.String("UnlockSpaciousTwoLevelWagonAndLocomotive");

        internal static LanguageManager.String Buy_TwoLevelLocoWagon_2 = new LanguageManager.String("UnlockFastTwoLevelWagonAndLocomotive");

        internal static LanguageManager.String Buy_CoalWagon = new LanguageManager.String("UnlockBigCoalWagon");

        internal static LanguageManager.String Buy_OilWagon = new LanguageManager.String("UnlockBigOilWagon");

        internal static LanguageManager.String Buy_ContainerWagon = new LanguageManager.String("UnlockBigContainerWagon");

        /// <summary>
        /// Three entries, where index 0 holds the key ending in 1. For example,
        /// CargoTrainLoadTime[2] is "CargoLoadTime3". An index of 3 or more throws
        /// IndexOutOfRangeException, because the array has no bounds check of its own.
        /// </summary>
        internal static LanguageManager.String[] CargoTrainLoadTime = new LanguageManager.String[]
        {
            new LanguageManager.String("CargoLoadTime1"),
            new LanguageManager.String("CargoLoadTime2"),
            new LanguageManager.String("CargoLoadTime3")
        };

        /// <summary>
        /// Same three-step layout as CargoTrainLoadTime, from the key ending in 1 at index 0 to the
        /// key ending in 3 at index 2.
        /// </summary>
        internal static LanguageManager.String[] CivicTrainLoadTime = new LanguageManager.String[]
        {
            new LanguageManager.String("PassengersLoadTime1"),
            new LanguageManager.String("PassengersLoadTime2"),
            new LanguageManager.String("PassengersLoadTime3")
        };

        /// <summary>
        /// Three steps, indexed 0 to 2, like the other upgrade arrays.
        /// </summary>
        internal static LanguageManager.String[] PassengersIncome = new LanguageManager.String[]
        {
            new LanguageManager.String("PassengersTransferIncome1"),
            new LanguageManager.String("PassengersTransferIncome2"),
            new LanguageManager.String("PassengersTransferIncome3")
        };

        /// <summary>
        /// Three steps, indexed 0 to 2.
        /// </summary>
        internal static LanguageManager.String[] CargoIncome = new LanguageManager.String[]
        {
            new LanguageManager.String("CargoDeliveryIncome1"),
            new LanguageManager.String("CargoDeliveryIncome2"),
            new LanguageManager.String("CargoDeliveryIncome3")
        };

        /// <summary>
        /// Three steps, indexed 0 to 2.
        /// </summary>
        internal static LanguageManager.String[] LocomotivePrice = new LanguageManager.String[]
        {
            new LanguageManager.String("LocomotivePrice1"),
            new LanguageManager.String("LocomotivePrice2"),
            new LanguageManager.String("LocomotivePrice3")
        };

        /// <summary>
        /// Three steps, indexed 0 to 2.
        /// </summary>
        internal static LanguageManager.String[] WagonPrice = new LanguageManager.String[]
        {
            new LanguageManager.String("WagonPrice1"),
            new LanguageManager.String("WagonPrice2"),
            new LanguageManager.String("WagonPrice3")
        };

        /// <summary>
        /// A single upgrade, not a three-step array.
        /// </summary>
        internal static LanguageManager.String FullPriceLocoWagonCell = new LanguageManager.String("SellLocomotivesAndWagonsForFullPrice");

        /// <summary>
        /// Three steps, indexed 0 to 2.
        /// </summary>
        internal static LanguageManager.String[] RailwayBuildPrice = new LanguageManager.String[]
        {
            new LanguageManager.String("RailwayBuildingPrice1"),
            new LanguageManager.String("RailwayBuildingPrice2"),
            new LanguageManager.String("RailwayBuildingPrice3")
        };

        /// <summary>
        /// CompleteLevel and ToUnlock are the two pieces UnlockCondition puts around the level
        /// number for levels it has no dedicated text for.
        /// </summary>
        internal static LanguageManager.String CompleteLevel = new LanguageManager.String("CompleteLevel");

        internal static LanguageManager.String ToUnlock = new LanguageManager.String("ToUnlock");

        /// <summary>
        /// UpgradeLocked1 to UpgradeLocked7 are returned by UnlockCondition for levels 1 to 7
        /// respectively.
        /// </summary>
        internal static LanguageManager.String UpgradeLocked1 = new LanguageManager.String("UpgradeLocked1");

        internal static LanguageManager.String UpgradeLocked2 = new LanguageManager.String("UpgradeLocked2");

        internal static LanguageManager.String UpgradeLocked3 = new LanguageManager.String("UpgradeLocked3");

        internal static LanguageManager.String UpgradeLocked4 = new LanguageManager.String("UpgradeLocked4");

        internal static LanguageManager.String UpgradeLocked5 = new LanguageManager.String("UpgradeLocked5");

        internal static LanguageManager.String UpgradeLocked6 = new LanguageManager.String("UpgradeLocked6");

        internal static LanguageManager.String UpgradeLocked7 = new LanguageManager.String("UpgradeLocked7");

        /// <summary>
        /// Returns the text shown for an upgrade that is locked until the given level is completed.
        /// </summary>
        internal static string UnlockCondition(int level)
        {
            // Levels 1 to 7 each return the Get() result of their own UpgradeLocked field. For
            // example, level 3 returns UpgradeLocked3.Get(). Every other value, including 0,
            // negatives and 8 or more, falls to the final else branch. That branch uses string
            // concatenation of CompleteLevel, the number's ToString() and ToUnlock, without
            // calling Get() on the two objects. For example, level 9 gives CompleteLevel followed
            // by "9" and then ToUnlock.
            if (level == 1)
                return UpgradeLocked1.Get();
            else if (level == 2)
                return UpgradeLocked2.Get();
            else if (level == 3)
                return UpgradeLocked3.Get();
            else if (level == 4)
                return UpgradeLocked4.Get();
            else if (level == 5)
                return UpgradeLocked5.Get();
            else if (level == 6)
                return UpgradeLocked6.Get();
            else if (level == 7)
                return UpgradeLocked7.Get();
            else
                return CompleteLevel + level.ToString() + ToUnlock;
        }
    }

    /// <summary>
    /// Tooltip lookup by string key. The caller's key is mapped to a LanguageManager.String, and
    /// that object's Get() result is returned.
    /// </summary>
    internal static class Tooltips
    {
        /// <summary>
        /// Maps the caller-facing key to the object holding the language key. The default string
        /// comparer is used, so lookups are case-sensitive and must match the Add calls below
        /// exactly.
        /// </summary>
        private static Dictionary<string, LanguageManager.String> Messages;

        /// <summary>
        /// Runs once, before Tooltips is first used. Dictionary.Add throws on a repeated key, so
        /// adding a key that already exists would fail type initialization, and every later use of
        /// Tooltips would then throw.
        /// </summary>
        static Tooltips()
        {
            Messages = new Dictionary<string, LanguageManager.String>();

            // The first argument is the key callers pass to GetMessage. The second is the key
            // given to LanguageManager.String. They are often the same but not always.
            Messages.Add("PassengersLeftToEvacuate", new LanguageManager.String("PassengersLeftToEvacuate"));
            Messages.Add("EvacuationTimeLeft", new LanguageManager.String("EvacuationTimeLeft"));
            Messages.Add("PassengersTransferLeftToWin", new LanguageManager.String("PassengersTransferLeftToWin"));
            Messages.Add("CargoTransferLeftToWin", new LanguageManager.String("CargoTransferLeftToWin"));
            Messages.Add("PassengersAwaitsOnStations", new LanguageManager.String("PassengersAwaitsOnStations"));
            Messages.Add("CoalAwaitsOnStations", new LanguageManager.String("CoalAwaitsOnStations"));
            Messages.Add("ContaintersAwaitsOnStations", new LanguageManager.String("ContaintersAwaitsOnStations"));
            Messages.Add("OilAwaitsOnStations", new LanguageManager.String("OilAwaitsOnStations"));
            Messages.Add("TotalIncome", new LanguageManager.String("TotalIncome"));
            Messages.Add("PassengersDelivered", new LanguageManager.String("PassengersDelivered"));
            Messages.Add("CoalDelivered", new LanguageManager.String("CoalDelivered"));
            Messages.Add("ContainerDelivered", new LanguageManager.String("ContainerDelivered"));
            Messages.Add("OilDelivered", new LanguageManager.String("OilDelivered"));
            Messages.Add("CurrentMoney", new LanguageManager.String("CurrentMoney"));
            // The two keys differ here: callers ask for "GameTime", but the object is built from
            // "TimeSinceLevelStart".
            Messages.Add("GameTime", new LanguageManager.String("TimeSinceLevelStart"));
            Messages.Add("TimeLeft", new LanguageManager.String("TimeLeft"));
            // Route list filter and sort tooltips. These keys match their language keys one to
            // one.
            Messages.Add("RouteFilterCivic", new LanguageManager.String("RouteFilterCivic"));
            Messages.Add("RouteFilterCargo", new LanguageManager.String("RouteFilterCargo"));
            Messages.Add("RouteFilterEmpty", new LanguageManager.String("RouteFilterEmpty"));
            Messages.Add("RouteOrderByNumber", new LanguageManager.String("RouteOrderByNumber"));
            Messages.Add("RouteOrderByIncome", new LanguageManager.String("RouteOrderByIncome"));
            Messages.Add("RouteOrderByTrainsCount", new LanguageManager.String("RouteOrderByTrainsCount"));
            Messages.Add("RouteOrderByLength", new LanguageManager.String("RouteOrderByLength"));
            // Train list filter and sort tooltips. There is no empty-train filter, unlike the
            // route filters above.
            Messages.Add("TrainFilterCivic", new LanguageManager.String("TrainFilterCivic"));
            Messages.Add("TrainFilterCargo", new LanguageManager.String("TrainFilterCargo"));
            Messages.Add("TrainOrderByNumber", new LanguageManager.String("TrainOrderByNumber"));
            Messages.Add("TrainOrderByIncome", new LanguageManager.String("TrainOrderByIncome"));
            Messages.Add("TrainOrderByTime", new LanguageManager.String("TrainOrderByTime"));
            Messages.Add("TrainOrderBySpeed", new LanguageManager.String("TrainOrderBySpeed"));
            // Station entries differ from their language keys. For example, "StationFilterCivic"
            // maps to "CivicStationFilter", and "StationOrderByNumber" maps to "OrderByNumber".
            Messages.Add("StationFilterCivic", new LanguageManager.String("CivicStationFilter"));
            Messages.Add("StationFilterCargo", new LanguageManager.String("CargoStationFilter"));
            Messages.Add("StationFilterOpened", new LanguageManager.String("OpenedStationFilter"));
            Messages.Add("StationOrderByNumber", new LanguageManager.String("OrderByNumber"));
            Messages.Add("StationOrderByPassengers", new LanguageManager.String("OrderByPassengers"));
            Messages.Add("StationOrderByCargo", new LanguageManager.String("OrderByCargo"));
            // Game speed buttons. Each language key adds a "Popup" suffix to the lookup key.
            Messages.Add("PauseGameSpeed", new LanguageManager.String("PauseGameSpeedPopup"));
            Messages.Add("ResumeGameSpeed", new LanguageManager.String("ResumeGameSpeedPopup"));
            Messages.Add("IncreaseGameSpeed", new LanguageManager.String("IncreaseGameSpeedPopup"));
            Messages.Add("DecreaseGameSpeed", new LanguageManager.String("DecreaseGameSpeedPopup"));
            Messages.Add("ZoomIn", new LanguageManager.String("ZoomIn"));
            Messages.Add("ZoomOut", new LanguageManager.String("ZoomOut"));
            // Camera rotation entries. "TurnLeft", "TurnRight" and "ResetRotation" map to
            // differently worded language keys.
            Messages.Add("TurnLeft", new LanguageManager.String("RotateCameraLeftPopup"));
            Messages.Add("TurnRight", new LanguageManager.String("RotateCameraRightPopup"));
            Messages.Add("ResetRotation", new LanguageManager.String("RestoreCameraRotationPopup"));
            // Keys for the station indicator buttons. The lookup names are short, and the language
            // keys are full sentences.
            Messages.Add("StationOverflowIndicator", new LanguageManager.String("OneOrMoreStationsAreOverfloaded"));
            Messages.Add("CivicStationEvacuation", new LanguageManager.String("EvacuationPointForPassengersClickOnButtonToView"));
            Messages.Add("CargoStationEvacuation", new LanguageManager.String("EvacuationPointForCargoClickOnButtonToView"));
            Messages.Add("CivicStationNoRoutes", new LanguageManager.String("CivicStationsWhichHasNoRoutesClickOnButtonToView"));
            Messages.Add("CargoStationNoRoutes", new LanguageManager.String("CargoStationsWhichHasNoRoutesClickOnButtonToView"));
            // Buttons that open the train, route and station lists and the tutorial.
            Messages.Add("TrainList", new LanguageManager.String("OpenTrainList"));
            Messages.Add("RouteList", new LanguageManager.String("OpenRouteList"));
            Messages.Add("StationList", new LanguageManager.String("OpenStationList"));
            Messages.Add("OpenTutorial", new LanguageManager.String("OpenTutorialWindow"));
            Messages.Add("Upgrades", new LanguageManager.String("OpenPanelWithUpgradesPopup"));
            // Tooltips for the editing tools. The lookup keys match the EditMode title field
            // names, but these are separate objects with different language keys.
            Messages.Add("BuildRailway", new LanguageManager.String("StartBuildingRailwayPopup"));
            Messages.Add("DeleteRailway", new LanguageManager.String("StartDeletingRailway"));
            Messages.Add("MakeRoutes", new LanguageManager.String("StartMakingRoutes"));
            Messages.Add("DeleteRoutes", new LanguageManager.String("StartDeletingRoutes"));
            Messages.Add("TrainEditor", new LanguageManager.String("OpenTrainEditor"));
            Messages.Add("TrainColor", new LanguageManager.String("OpenTrainColorPanel"));
            Messages.Add("WagonRotation", new LanguageManager.String("StartRotatingLocomotivesAndWagons"));
            // Train actions: split, move to depot, highlight the route, delete a route, and sell a
            // train, locomotive or wagon.
            Messages.Add("SplitTrainToWagons", new LanguageManager.String("SplitTrainToWagonsAndMoveThemToDepo"));
            Messages.Add("MoveTrainToDepo", new LanguageManager.String("MoveTrainToDepo"));
            Messages.Add("TrainRouteHighlight", new LanguageManager.String("HighlightTrainRoute"));
            Messages.Add("DeleteRouteFromRouteList", new LanguageManager.String("DeleteRoute"));
            Messages.Add("SellTrain", new LanguageManager.String("SellTrainPrice"));
            Messages.Add("SellLocomotive", new LanguageManager.String("SellLocomotivePrice"));
            Messages.Add("SellWagon", new LanguageManager.String("SellWagonPrice"));
            Messages.Add("FollowTrain", new LanguageManager.String("CameraWillFollowTrain"));
            Messages.Add("GameModeInfo", new LanguageManager.String("GameInformationLevelObjectivesControlsTips"));
            // A separate entry for each state of the UI visibility toggle.
            Messages.Add("HideUI", new LanguageManager.String("HideUI"));
            Messages.Add("ShowUI", new LanguageManager.String("ShowUI"));
        }

        /// <summary>
        /// Resolves a caller's key to tooltip text. GetMessage calls Get() on each request rather
        /// than caching a string.
        /// </summary>
        internal static string GetMessage(string key)
        {
            // Checks the key before indexing, so an unknown key logs an error and returns an empty
            // string instead of throwing KeyNotFoundException. A null key still throws
            // ArgumentNullException from ContainsKey.
            if (!Messages.ContainsKey(key))
            {
                Debug.LogError("Failed to get tooltip message for enum value " + key);
                return string.Empty;
            }
            return Messages[key].Get();
        }


        /// <summary>
        /// Validates a key without producing text, so a caller can check keys ahead of time. It
        /// logs the same message as GetMessage on a miss and does nothing on a hit.
        /// </summary>
        internal static void CheckKey(string key)
        {
            if (!Messages.ContainsKey(key))
            {
                Debug.LogError("Failed to get tooltip message for enum value " + key);
            }
        }
    }

    /// <summary>
    /// Tutorial slide texts. The number inside each key, from Tutorial1 to Tutorial17, follows the
    /// order the fields are declared in.
    /// </summary>
    internal static class Tutorial
    {
        /// <summary>
        /// The class has no array or index lookup, so slides are reached by field name only.
        /// </summary>
        internal static LanguageManager.String Introduction = new LanguageManager.String("Tutorial1Intro"); 
 
        internal static LanguageManager.String MainControlButton = new LanguageManager.String("Tutorial2BasicControls");

        internal static LanguageManager.String NoRouteStationButton = new LanguageManager.String("Tutorial3NoRoutesStationButtons");

        internal static LanguageManager.String CameraControls = new LanguageManager.String("Tutorial4CameraControls");

        internal static LanguageManager.String BuildRailwayCenterToSide = new LanguageManager.String("Tutorial5BuildRailwayCentralSide");

        internal static LanguageManager.String MakeRouteCenterToSide = new LanguageManager.String("Tutorial6MakeRouteCenterSide");

        internal static LanguageManager.String TrainEditorDescription = new LanguageManager.String("Tutorial7TrainEditor");

        internal static LanguageManager.String StartTrainCenterToSide = new LanguageManager.String("Tutorial8StartTrainCenterSide");

        internal static LanguageManager.String BuildMakeStartOtherSide = new LanguageManager.String("Tutorial9BuildMakeStartAnotherSideStation");

        internal static LanguageManager.String Transshipping = new LanguageManager.String("Tutorial10Transshipping");

        /// <summary>
        /// The key "Tutorial11GameSspeedControls" is used exactly as written.
        /// </summary>
        internal static LanguageManager.String GameSpeedControls = new LanguageManager.String("Tutorial11GameSspeedControls");

        internal static LanguageManager.String WaitLastStationOpened = new LanguageManager.String("Tutorial12WaitUntilNextStationOpened");

        internal static LanguageManager.String BuildMakeStartLastStation = new LanguageManager.String("Tutorial13BuildMakeStartLastStation");

        internal static LanguageManager.String ListButtons = new LanguageManager.String("Tutorial14ListButtons");

        internal static LanguageManager.String UniqueAndUpgrades = new LanguageManager.String("Tutorial15UniqueLocomotiveWagonsImprovements");

        /// <summary>
        /// The longest key in the group. It names several topics in one slide: weight, speed, pull
        /// weight and interlocking.
        /// </summary>
        internal static LanguageManager.String TrainParametersDescription = new LanguageManager.String("Tutorial16TrainWeightSpeedPoolWeightInterlockLoco");

        internal static LanguageManager.String FinalSlide = new LanguageManager.String("Tutorial17FinalSlide");

        /// <summary>
        /// Start, Continue and Finish are short labels without the numbered Tutorial prefix.
        /// </summary>
        internal static LanguageManager.String Start = new LanguageManager.String("Start");

        internal static LanguageManager.String Continue = new LanguageManager.String("Continue");

        internal static LanguageManager.String Finish = new LanguageManager.String("Finish");
    }

    /// <summary>
    /// Names, short descriptions and objective texts for the four game modes: Campaign, Survival,
    /// Evacuation and Relaxation.
    /// </summary>
    internal static class GameModes
    {
        internal static LanguageManager.String CampaignName = new LanguageManager.String("Campaign");

        internal static LanguageManager.String SurvivalName = new LanguageManager.String("Survival");

        internal static LanguageManager.String EvacuationName = new LanguageManager.String("Evacuation");

        internal static LanguageManager.String RelaxName = new LanguageManager.String("Relaxation");

        /// <summary>
        /// The four description fields pair with the four name fields above in the same mode order.
        /// </summary>
        internal static LanguageManager.String CampaignDescription = new LanguageManager.String("CampaignShortDescription");

        internal static LanguageManager.String SurvivalDescription = new LanguageManager.String("SurvivalShortDescription");

        internal static LanguageManager.String EvacuationDescription = new LanguageManager.String("EvacuationShortDescription");

        internal static LanguageManager.String RelaxDescription = new LanguageManager.String("RelaxationShortDescription");

        /// <summary>
        /// Campaign objectives are split into a main line plus separate passenger, cargo and time
        /// texts.
        /// </summary>
        internal static LanguageManager.String CampaignObjectivesMain = new LanguageManager.String("DeliverPassengersAndCargoInTime");

        internal static LanguageManager.String CampaignObjectivesPassengers = new LanguageManager.String("PassengersToDeliver");
        
        internal static LanguageManager.String CampaignObjectivesCargo = new LanguageManager.String("CargoToDeliver");
        
        /// <summary>
        /// CampaignObjectivesTime and EvacuationObjectivesTime are separate objects built from the
        /// same key, "TimeValue".
        /// </summary>
        internal static LanguageManager.String CampaignObjectivesTime = new LanguageManager.String("TimeValue");
        
        /// <summary>
        /// Survival has a general objective and a maximum-queue line, but no time or delivery
        /// texts.
        /// </summary>
        internal static LanguageManager.String SurvivalObjectives = new LanguageManager.String("SurvivalObjectives");

        internal static LanguageManager.String SurvivalObjectivesMaxQueue = new LanguageManager.String("PassengersAndCargoQueueMustNotBeGreaterThan");

        /// <summary>
        /// Evacuation has a main line, a passenger count text and the shared "TimeValue" time text.
        /// </summary>
        internal static LanguageManager.String EvacuationObjectivesMain = new LanguageManager.String("EvacuatePassengersInTime");

        internal static LanguageManager.String EvacuationObjectivesPassengers = new LanguageManager.String("PassengersToEvacuate");

        internal static LanguageManager.String EvacuationObjectivesTime = new LanguageManager.String("TimeValue");
        
        /// <summary>
        /// The key "RalaxHaveFun" is used exactly as written; it is the only Relaxation objective.
        /// </summary>
        internal static LanguageManager.String RelaxObjectives = new LanguageManager.String("RalaxHaveFun");
    }

    /// <summary>
    /// Loading or help tips, reached by index. GetTipKey returns a raw key string rather than a
    /// LanguageManager.String.
    /// </summary>
    internal static class Tips
    {
        /// <summary>
        /// Tip and Of are declared without initializers and are assigned in the static constructor,
        /// which runs before either field can be read from outside.
        /// </summary>
        internal static LanguageManager.String Tip;

        internal static LanguageManager.String Of;
        
        /// <summary>
        /// Raw key strings in display order. The list position is the tip index used by GetTipKey.
        /// </summary>
        private static List<string> Values;

        /// <summary>
        /// Fills Tip, Of and the 14 tip keys once, before Tips is first used.
        /// </summary>
        static Tips()
        {
           Tip = new LanguageManager.String("Tip");

           Of = new LanguageManager.String("Of");

           Values = new List<string>();

            // Index 0 is this first key and index 13 is the last one added. Inserting a line
            // shifts the index of every tip after it.
            Values.Add("MaximumSpeedOfTrainDependsOnMaximumSpeedOfLocomotiveAndWagons");
            Values.Add("SomeTrainsCanBeInterlockedToIncreasePoolWeight");
            Values.Add("UseMouseWheelZoomSpecificPartLevel");
            Values.Add("IfTrainOverloadedWillMoveSlower");
            Values.Add("UseKeysToRotateCamera");
            // The key "WhileDeletingDailwayYouCanPressCtrl" is stored exactly as written.
            Values.Add("WhileDeletingDailwayYouCanPressCtrl");
            Values.Add("WhileInTrainEditorYouCanPressCtrl");
            Values.Add("IfYouAreBuildingRailwayOrMakingRouteOrEditingtTrain");
            Values.Add("ClickStationTrainRouteListButton");
            Values.Add("ClickLMBOnTrainToView");
            Values.Add("UseWASDArrowsToMoveCamera");
            Values.Add("YouCanSetColorToLocomotives");
            Values.Add("CargoTrainsAreSlower");
            Values.Add("WhenBuildRailwayMakeRoutesOrEditTrains");
        }

        /// <summary>
        /// Returns the tip key at position i, or an empty string when i is too large.
        /// </summary>
        internal static string GetTipKey(int i)
        {
            // Only the upper bound is checked. For example, i = 14 logs "Invalid tip index: 14.
            // Number of tips: 14" and returns an empty string. A negative i passes this check and
            // reaches the List indexer, which throws ArgumentOutOfRangeException.
            if (i >= Values.Count)
            {
                Debug.LogError("Invalid tip index: " + i + ". Number of tips: " + Values.Count);
                return string.Empty;
            }
            return Values[i];
        }

        /// <summary>
        /// Returns 14 with the list shown. Valid indexes for GetTipKey are 0 through Count() - 1.
        /// </summary>
        internal static int Count()
        {
            return Values.Count;
        }
    }

    /// <summary>
    /// Labels for train properties and types. The Can and CanNot fields come in yes and no pairs.
    /// </summary>
    internal static class Trains
    {
        /// <summary>
        /// The "Can not" keys are shortened to "Cant", for example "CantBeInterlocked", while the
        /// field names spell out CanNot.
        /// </summary>
        internal static LanguageManager.String CanBeInterlocked = new LanguageManager.String("CanBeInterlocked");

        internal static LanguageManager.String CanNotBeInterlocked = new LanguageManager.String("CantBeInterlocked");

        internal static LanguageManager.String CanBeRotated = new LanguageManager.String("CanBeRotated");

        internal static LanguageManager.String CanNotBeRotated = new LanguageManager.String("CantBeRotated");

        /// <summary>
        /// Wagon and Locomotive are single-word labels; CargoTrain and CivicTrain label the two
        /// train types.
        /// </summary>
        internal static LanguageManager.String Wagon = new LanguageManager.String("Wagon");

        internal static LanguageManager.String Locomotive = new LanguageManager.String("Locomotive");

        internal static LanguageManager.String CargoTrain = new LanguageManager.String("CargoTrain");

        internal static LanguageManager.String CivicTrain = new LanguageManager.String("CivicTrain");
    }

    /// <summary>
    /// Texts for empty or filtered lists, settings, and saved pictures. The class has only static
    /// fields, although it is not declared static.
    /// </summary>
    internal class Other
    {
        /// <summary>
        /// Each list has two separate texts: one for an empty list and one for when no entry
        /// matches the filter. There is no plain empty-list text for stations.
        /// </summary>
        internal static LanguageManager.String NoTrains = new LanguageManager.String("TrainListIsEmpty");

        internal static LanguageManager.String NoTrainsMatchFilter = new LanguageManager.String("NoTrainsMatchingFilter");

        internal static LanguageManager.String NoRoutes = new LanguageManager.String("RouteListIsEmpty");

        internal static LanguageManager.String NoRoutesMatchFilter = new LanguageManager.String("NoRoutesMatchingFilter");

        internal static LanguageManager.String NoStationsMatchFilter = new LanguageManager.String("NoStationsMatchingFilter");

        /// <summary>
        /// Settings and CloseSettings are separate keys for the two states of the settings control.
        /// </summary>
        internal static LanguageManager.String Settings = new LanguageManager.String("Settings");

        internal static LanguageManager.String CloseSettings = new LanguageManager.String("CloseSettings");

        /// <summary>
        /// PictureSaved and ClickToViewFolder are two separate texts for the saved-picture message.
        /// </summary>
        internal static LanguageManager.String PictureSaved = new LanguageManager.String("PictureSaved");

        internal static LanguageManager.String ClickToViewFolder = new LanguageManager.String("ClickToViewFolder");
    }

    /// <summary>
    /// Maps a level number and a game mode type to a description key string. Both levels of lookup
    /// are filled in the static constructor.
    /// </summary>
    internal class LevelDescription
    {
        /// <summary>
        /// The outer key is the level number and the inner key is the exact System.Type of the game
        /// mode. The value is a raw key string, not a LanguageManager.String.
        /// </summary>
        private static Dictionary<int, Dictionary<System.Type, string>> Descriptions;

        /// <summary>
        /// Registers 4 modes for each of levels 1 to 7, making 28 entries in total. Each call goes
        /// through Add, so a repeated level and mode pair is logged rather than thrown.
        /// </summary>
        static LevelDescription()
        {
            Descriptions = new Dictionary<int, Dictionary<System.Type, string>>();

            Add(1, typeof(GameModeDefault), "CampaignDescriptionLevel1");
            Add(1, typeof(GameModeSurvival), "SurvivalDescriptionLevel1");
            Add(1, typeof(GameModeEvacuation), "EvacuationDescriptionLevel1");
            // Relaxation reuses keys across levels. Levels 1 and 2 both map to
            // "RelaxDescriptionLevelCivic", while the other modes get a separate key per level.
            Add(1, typeof(GameModeRelax), "RelaxDescriptionLevelCivic");
         
            Add(2, typeof(GameModeDefault), "CampaignDescriptionLevel2");
            Add(2, typeof(GameModeSurvival), "SurvivalDescriptionLevel2");
            Add(2, typeof(GameModeEvacuation), "EvacuationDescriptionLevel2");
            Add(2, typeof(GameModeRelax), "RelaxDescriptionLevelCivic");
         
            Add(3, typeof(GameModeDefault), "CampaignDescriptionLevel3");
            Add(3, typeof(GameModeSurvival), "SurvivalDescriptionLevel3");
            Add(3, typeof(GameModeEvacuation), "EvacuationDescriptionLevel3");
            // From level 3 to level 7, Relaxation maps to "RelaxDescriptoinLevelCivicCargo"
            // exactly as written.
            Add(3, typeof(GameModeRelax), "RelaxDescriptoinLevelCivicCargo");
         
            Add(4, typeof(GameModeDefault), "CampaignDescriptionLevel4");
            Add(4, typeof(GameModeSurvival), "SurvivalDescriptionLevel4");
            Add(4, typeof(GameModeEvacuation), "EvacuationDescriptionLevel4");
            Add(4, typeof(GameModeRelax), "RelaxDescriptoinLevelCivicCargo");
         
            Add(5, typeof(GameModeDefault), "CampaignDescriptionLevel5");
            Add(5, typeof(GameModeSurvival), "SurvivalDescriptionLevel5");
            Add(5, typeof(GameModeEvacuation), "EvacuationDescriptionLevel5");
            Add(5, typeof(GameModeRelax), "RelaxDescriptoinLevelCivicCargo");
        
            Add(6, typeof(GameModeDefault), "CampaignDescriptionLevel6");
            Add(6, typeof(GameModeSurvival), "SurvivalDescriptionLevel6");
            Add(6, typeof(GameModeEvacuation), "EvacuationDescriptionLevel6");
            Add(6, typeof(GameModeRelax), "RelaxDescriptoinLevelCivicCargo");

            Add(7, typeof(GameModeDefault), "CampaignDescriptionLevel7");
            Add(7, typeof(GameModeSurvival), "SurvivalDescriptionLevel7");
            Add(7, typeof(GameModeEvacuation), "EvacuationDescriptionLevel7");
            Add(7, typeof(GameModeRelax), "RelaxDescriptoinLevelCivicCargo");
        }

        /// <summary>
        /// Adds one level and mode pair, creating the inner dictionary the first time a level
        /// appears.
        /// </summary>
        private static void Add(int level, System.Type gameModeType, string text)
        {
            // The inner dictionary is created lazily, so the first Add for a level, such as level
            // 1 with GameModeDefault, creates it and later modes for that level reuse it.
            if (!Descriptions.ContainsKey(level))
                Descriptions.Add(level, new Dictionary<System.Type, string>());
            Dictionary<System.Type, string> d = Descriptions[level];
            // A second description for the same pair is logged and dropped, so the first text
            // registered stays. Tooltips behaves differently: its Dictionary.Add would throw
            // instead.
            if (d.ContainsKey(gameModeType))
            {
                Debug.LogError("Description already exist for level: " + level + ", mode: " + gameModeType);
                return;
            }
            d.Add(gameModeType, text);
        }

        /// <summary>
        /// Two-stage lookup: the level first, then the mode type within it. For example, GetKey(3,
        /// typeof(GameModeRelax)) returns "RelaxDescriptoinLevelCivicCargo".
        /// </summary>
        internal static string GetKey(int level, System.Type gameModeType)
        {
            // An unknown level, such as 8 or 0, logs "No description for level: 8" and returns an
            // empty string.
            if (!Descriptions.ContainsKey(level))
            {
                Debug.LogError("No description for level: " + level);
                return string.Empty;
            }
            Dictionary<System.Type, string> d = Descriptions[level];
            // Type keys match only the exact type registered, so a subclass of a registered mode
            // type would miss here, log an error and get an empty string. A null gameModeType
            // throws ArgumentNullException from ContainsKey.
            if (!d.ContainsKey(gameModeType))
            {
                Debug.LogError("No description for game mode: " + gameModeType + " in level: " + level);
                return string.Empty;
            }
            return d[gameModeType];
        }
    }
}
