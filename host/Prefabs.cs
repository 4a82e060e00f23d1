// Part of the host, the stand-in for the Unity player and its scenes: the prefab assets the level scenes use (built once, like a project's assets).
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using static Ui;
using SampleType = RailwaySamplePool.SampleType;
using CargoKind = Cargo.Type.TypeEnum;

internal static class Prefabs
{
    /// Locomotive and wagon kinds: WagonPrefabData values, the UpgradeManager field of the button an upgrade reveals
    /// (null: always offered), and the train editor list the button sits in (0 locomotives, 1 civic, 2 cargo).
    internal static readonly (string Name, CargoKind Cargo, int Capacity, bool Rotate, bool Interlock, int Weight, int Pool, int Speed, int Price, int Level, string Upgrade, int List)[] Kinds =
    {
        ("LocomotiveBasic",        CargoKind.None,      0, true, true,  20,  60, 30, 1000, 1, null, 0),
        ("LocomotiveMultipurpose", CargoKind.None,      0, true, true,  20,  90, 40, 1500, 4, "SimpleLocomotiveButton", 0),
        ("LocomotivePowerful",     CargoKind.None,      0, true, false, 30, 180, 50, 3000, 7, "PowerLocomotiveButton", 0),
        ("LocomotiveHighSpeed",    CargoKind.None,      0, true, true,  15,  70, 70, 2500, 7, "FastLocomotiveButton", 0),
        ("LocomotiveTwoLevel1",    CargoKind.None,      0, true, true,  25, 120, 40, 2000, 6, "LocomotiveTL_1_Button", 0),
        ("LocomotiveTwoLevel2",    CargoKind.None,      0, true, true,  25, 120, 55, 2500, 7, "LocomotiveTL_2_Button", 0),
        ("WagonPassenger",         CargoKind.Passanger, 4, true, true,  10,   0, 40,  500, 1, null, 1),
        ("WagonCoal",              CargoKind.Coal,      4, true, true,  15,   0, 35,  600, 1, null, 2),
        ("WagonOil",               CargoKind.Oil,       4, true, true,  15,   0, 35,  600, 1, null, 2),
        ("WagonContainer",         CargoKind.Container, 4, true, true,  15,   0, 35,  600, 1, null, 2),
        ("WagonHighSpeed",         CargoKind.Passanger, 4, true, true,   8,   0, 70,  900, 7, "FastWagonButton", 1),
        ("WagonTwoLevel1",         CargoKind.Passanger, 8, true, true,  16,   0, 40, 1000, 6, "WagonTL_1_Button", 1),
        ("WagonTwoLevel2",         CargoKind.Passanger, 8, true, true,  14,   0, 55, 1200, 7, "WagonTL_2_Button", 1),
        ("WagonCoalBig",           CargoKind.Coal,      8, true, true,  25,   0, 35, 1000, 6, "CoalWagonButton", 2),
        ("WagonOilBig",            CargoKind.Oil,       8, true, true,  25,   0, 35, 1000, 6, "OilWagonButton", 2),
        ("WagonContainerBig",      CargoKind.Container, 8, true, true,  25,   0, 35, 1000, 6, "ContainerWagonButton", 2),
    };

    /// Per kind (same order as Kinds): the prefab and the picture the depot list shows; then split as TrainManager
    /// holds them (locomotives first in Kinds, so a prefab's index in its list is the same in the picture list).
    internal static readonly GameObject[] KindPrefabs = new GameObject[Kinds.Length], KindImages = new GameObject[Kinds.Length];
    internal static readonly GameObject[] Locomotives, Wagons, LocomotiveImages, WagonImages;
    internal static GameObject Kind(string name) => KindPrefabs[Array.FindIndex(Kinds, k => k.Name == name)];

    internal static readonly GameObject[] Samples = new GameObject[Enum.GetValues(typeof(SampleType)).Length];
    internal static readonly GameObject[] CoalCargo = new GameObject[9], UniqueCoalCargo = new GameObject[3], ContainerCargo = new GameObject[4];
    internal static readonly GameObject PassengersLoaded, CoalLoaded, OilLoaded, ContainerLoaded, MoneyEarned;
    internal static readonly GameObject TrainIndicator, StationIndicator, StationPointIndicator, PriceIndicator, HighlightBigButton, RoutePreview;
    internal static readonly GameObject[] RouteViews = new GameObject[6];
    internal static readonly Sprite[] RoutePreviewImages = Sprites(6);
    internal static readonly GameObject TrainInDepoListElement, CivicTrainListElement, CargoTrainListElement, RouteListElement;
    internal static readonly GameObject CivicStationListElement, CargoStationListElement, StationRouteImage, TutorialPanel;
    internal static readonly LocalizedVideoClip BuildRailwayVideo, MakeRoutesVideo, TrainEditorVideo;

    static Prefabs()
    {
        for (int i = 0; i < Kinds.Length; i++)
        {
            var k = Kinds[i];
            bool loco = k.Cargo == CargoKind.None;
            var go = Box(k.Name, loco ? new Vector3(3f, 3.5f, 9f) : new Vector3(3f, 3f, 8f), null, "LocomotiveWagon", true);
            Set(go.AddComponent<WagonPrefabData>(), "CargoType", k.Cargo, "Capacity", k.Capacity, "CanBeRotated", k.Rotate, "CanLocoBeInterlocked", k.Interlock,
                "WagonWeight", k.Weight, "MaxLocoWeight", k.Pool, "MaxSpeed", k.Speed, "Price", k.Price, "RequiredLevelEnabled", k.Level);
            KindPrefabs[i] = Kit.Prefab(go);
            KindImages[i] = Kit.Prefab(Kit.Image(k.Name + "Image", null).gameObject);
        }
        int locomotives = Array.FindAll(Kinds, k => k.Cargo == CargoKind.None).Length;
        Locomotives = KindPrefabs[..locomotives];
        LocomotiveImages = KindImages[..locomotives];
        Wagons = KindPrefabs[locomotives..];
        WagonImages = KindImages[locomotives..];

        foreach (SampleType t in Enum.GetValues(typeof(SampleType)))
        {
            string n = t.ToString();
            bool bridge = n.StartsWith("Bridge");
            Vector3 size = n.StartsWith("Circle") ? new Vector3(8f, 1f, 8f)
                : t == SampleType.ConnectUD || t == SampleType.ConnectDU ? new Vector3(30f, 1f, 6f)
                : t == SampleType.ConnectLR || t == SampleType.ConnectRL ? new Vector3(6f, 1f, 30f)
                : n.Contains("V") ? new Vector3(3f, 1f, 10f) : new Vector3(10f, 1f, 3f);
            Samples[(int)t] = Kit.Prefab(Box("Sample" + n, size, null, bridge ? "RWSampleBridge" : "RWSample", true));
        }

        for (int i = 0; i < CoalCargo.Length; i++) CoalCargo[i] = Cargo("CoalCargo" + i, new Vector3(2.5f, 0.5f + 0.3f * (i % 3), 6f));
        for (int i = 0; i < UniqueCoalCargo.Length; i++) UniqueCoalCargo[i] = Cargo("UniqueCoalCargo" + i, new Vector3(2.5f, 0.6f + 0.4f * i, 7f));
        for (int i = 0; i < ContainerCargo.Length; i++) ContainerCargo[i] = Cargo("ContainerCargo" + (i + 1), new Vector3(2.5f, 2.5f, 1.5f * (i + 1)));

        PassengersLoaded = Floating("PassengersLoadedIndicator");
        CoalLoaded = Floating("CoalLoadedIndicator");
        OilLoaded = Floating("OilLoadedIndicator");
        ContainerLoaded = Floating("ContainerLoadedIndicator");
        MoneyEarned = Floating("MoneyEarnedIndicator");

        TrainIndicator = Jumping("TrainIndicator");
        StationIndicator = Jumping("StationIndicator");
        var point = Box("StationPointIndicator", new Vector3(2f, 2f, 2f));
        point.AddComponent<StationPointIndicatorController>();
        StationPointIndicator = Kit.Prefab(point);

        var price = Go<RailwayBuilderPriceIndicatorController>("PriceIndicator");
        Set(price, "PriceText", Mesh("PriceText", price.transform));
        PriceIndicator = Kit.Prefab(price.gameObject);

        var highlight = Go<UIHighlightAlphaBlinkController>("HighlightBigButton");
        Set(highlight, "Image", highlight.gameObject.AddComponent<Image>());
        HighlightBigButton = Kit.Prefab(highlight.gameObject);
        RoutePreview = Kit.Prefab(Kit.Image("RoutePreview", null).gameObject);
        for (int i = 0; i < RouteViews.Length; i++) RouteViews[i] = Kit.Prefab(Go<LineRenderer>("RouteView" + i).gameObject);

        BuildRailwayVideo = Video("BuildRailwayVideo", "VideoBuildRailway");
        MakeRoutesVideo = Video("MakeRoutesVideo", "VideoMakeRoutes");
        TrainEditorVideo = Video("TrainEditorVideo", "VideoTrainEditor");

        StationRouteImage = StationRouteImagePrefab("StationRouteImage", null).gameObject;
        Kit.Prefab(StationRouteImage);
        TrainInDepoListElement = DepoElement();
        CivicTrainListElement = TrainElement("CivicTrainListElement");
        CargoTrainListElement = TrainElement("CargoTrainListElement");
        RouteListElement = RouteElement();
        CivicStationListElement = StationElement("CivicStationListElement");
        CargoStationListElement = StationElement("CargoStationListElement");
        TutorialPanel = Tutorial();
    }

    static GameObject Cargo(string name, Vector3 size)
    {
        var go = Box(name, size);
        go.tag = "Cargo";
        return Kit.Prefab(go);
    }

    static GameObject Floating(string name)
    {
        var c = Go<CargoDeliveredIndicatorController>(name);
        Set(c, "Icon", Box("Icon", new Vector3(2f, 2f, 0.1f), c.transform), "Text", Mesh("Text", c.transform));
        return Kit.Prefab(c.gameObject);
    }

    static GameObject Jumping(string name)
    {
        var c = Go<JumpingIndicatorController>(name);
        Box("Arrow", new Vector3(2f, 4f, 2f), c.transform);
        return Kit.Prefab(c.gameObject);
    }

    static LocalizedVideoClip Video(string name, string nameKey)
    {
        var v = Go<LocalizedVideoClip>(name);
        Set(v, "LocalizedNameKey", nameKey, "LanguageArray", new[] { LanguageManager.LanguageType.English }, "VideoClipArray", new[] { new VideoClip() });
        Kit.Prefab(v.gameObject);
        return v;
    }

    static StationRouteImageController StationRouteImagePrefab(string name, Transform parent)
    {
        var c = Go<StationRouteImageController>(name, parent);
        c.gameObject.AddComponent<Image>();
        c.gameObject.AddComponent<Button>().onClick.AddPersistentListener(c.OnButtonClick);
        return c;
    }

    static GameObject DepoElement()
    {
        var c = Go<TrainInDepoListElementController>("TrainInDepoListElement");
        var t = c.transform;
        Btn("ViewTrain", t, c.OnTrainViewInDepoClicked);
        Objs(c, t, "TrainPreview");
        Btn("SplitTrain", t, c.OnSplitTrainToWagonsButtonClicked, "SplitTrainToWagons");
        var sell = Btn("SellTrain", t, c.OnSellTrainButtonClicked);
        Set(c, "TooltipControllerSellTrain", TipOf<TooltipControllerSellTrain>(sell.gameObject, "SellTrain"));
        return Kit.Prefab(c.gameObject);
    }

    static GameObject TrainElement(string name)
    {
        var c = Go<TrainListElementController>(name);
        var t = c.transform;
        Set(c, "RouteImage", StationRouteImagePrefab("RouteImage", t).GetComponent<Image>());
        Texts(c, t, "IncomeText", "TimeOnRouteText", "AvgSpeedText", "LocomotiveCountText", "WagonsCountText", "WeightText", "PoolWeightText",
            "CoalDeliveredText", "CoalOnBoardText", "CoalCapacityText", "ContainerDeliveredText", "ContainerOnBoardText", "ContainerCapacityText",
            "OilDeliveredText", "OilOnBoardText", "OilCapacityText", "PassengersDeliveredText", "PassengersOnBoardText", "PassengersCapacityText");
        Objs(c, t, "OverloadIndicator");
        Btn("MoveToDepo", t, c.OnMoveTrainToDepoClicked, "MoveTrainToDepo");
        var sell = Btn("SellTrain", t, c.OnSellTrainClicked);
        Set(c, "TooltipControllerSellTrain", TipOf<TooltipControllerSellTrain>(sell.gameObject, "SellTrain"));
        return Kit.Prefab(c.gameObject);
    }

    static GameObject RouteElement()
    {
        var c = Go<RouteListElementController>("RouteListElement");
        var t = c.transform;
        c.gameObject.AddComponent<Button>().onClick.AddPersistentListener(c.OnRouteListElementClick);
        Images(c, t, "RouteImage");
        Texts(c, t, "IncomeText", "PassengersDeliveredText", "CoalDeliveredText", "ContainerDeliveredText", "OilDeliveredText", "TrainCountText",
            "CargoStationsCountText", "CivicStationsCountText", "LengthText");
        Btn("DeleteRoute", t, c.OnDeleteRouteButtonClick, "DeleteRouteFromRouteList");
        return Kit.Prefab(c.gameObject);
    }

    static GameObject StationElement(string name)
    {
        var c = Go<StationListElementController>(name);
        var t = c.transform;
        c.gameObject.AddComponent<Button>().onClick.AddPersistentListener(c.OnStationListElementClick);
        Images(c, t, "StationEnabledImage", "StationDisabledImage");
        Texts(c, t, "PassengersCountText", "CoalCountText", "OilCountText", "ContainerCountText");
        Objs(c, t, "StationRouteListViewContent");
        Set(c, "StationRouteImageInstance", StationRouteImage, "NoRoutesLabel", Label("NoRoutesLabel", t, "NoRoutes").gameObject);
        return Kit.Prefab(c.gameObject);
    }

    /// The tutorial window (inactive until TutorialLauncher shows it): 17 slides with still pictures and no video.
    static GameObject Tutorial()
    {
        var c = Go<TutorialPanelController>("TutorialPanel", null, false);
        var t = c.transform;
        var number = Go<TutorialSlideNumberButtonController>("SlideNumberButton");
        number.gameObject.AddComponent<Button>().onClick.AddPersistentListener(number.OnButtonClicked);
        Texts(number, number.transform, "SlideNumberText");
        Objs(c, t, "SlideNumberPanel");
        Images(c, t, "SlideImage");
        var cont = Btn("ContinueButton", t, c.OnContinueButtonClicked);
        Set(c, "SlideNumberButtonPrefab", Kit.Prefab(number.gameObject), "SlideText", Label("SlideText", t, "Tutorial1Intro"),
            "SlideImageArray", Sprites(17), "VideoClipArray", new LocalizedVideoClip[0], "VideoPlayer", Go<VideoPlayer>("VideoPlayer", t),
            "VideoMaterial", Kit.Material(), "ContinueButton", cont, "ContinueButtonText", Label("ContinueButtonText", cont.transform, "Continue"),
            "SkipButton", Btn("SkipButton", t, c.OnSkipTutorialButtonClicked, captionKey: "Skip", tooltip: null));
        SpriteFields(c, "ButtonNormalSprite", "ButtonHighlightSprite");
        return Kit.Prefab(c.gameObject);
    }
}
