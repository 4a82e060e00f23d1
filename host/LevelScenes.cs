// Part of the host, the stand-in for the Unity player and its scenes: the scenes Level_1..Level_7 (the level's setup, station signs, water).
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using static Ui;

internal static class LevelScenes
{
    /// Grid size in cells per level (as LevelLoader loads them); the grid is centred on the world origin.
    internal static readonly Vector2Int[] Cells =
    {
        new Vector2Int(40, 40), new Vector2Int(60, 60), new Vector2Int(90, 70), new Vector2Int(110, 90),
        new Vector2Int(120, 120), new Vector2Int(150, 60), new Vector2Int(120, 120),
    };

    internal const float CellSize = 10f;

    /// World position of grid point (0, 0) of a level: RailwayNetwork.OffsetArray's entry.
    internal static Vector3 Offset(int level) => new Vector3(-Cells[level - 1].x * CellSize / 2, 0f, -Cells[level - 1].y * CellSize / 2);

    static readonly string[] GridTexts = new string[Cells.Length];

    /// The text of src/Data/Levels/Level_n.txt ("[Name]x,y;x,y...").
    internal static string GridText(int level)
    {
        if (GridTexts[level - 1] == null)
        {
            string path = Kit.DataPath("Levels/Level_" + level + ".txt");
            if (File.Exists(path)) GridTexts[level - 1] = File.ReadAllText(path);
            else Debug.LogError("Level grid file not found: " + path);
        }
        return GridTexts[level - 1] ?? string.Empty;
    }

    internal static void Register()
    {
        for (int level = 1; level <= Cells.Length; level++)
        {
            int n = level;
            Engine.RegisterScene("Level_" + n, () => Build(n));
        }
    }

    static void Build(int level)
    {
        var setup = Go("LevelSetup");
        var wagons = setup.AddComponent<AvailableWagonsController>();
        // Level 1 offers the first locomotive and the passenger and coal wagons, level 2 all but containers, later levels all.
        var available = level == 1 ? new[] { Prefabs.Kind("LocomotiveBasic"), Prefabs.Kind("WagonPassenger"), Prefabs.Kind("WagonCoal") } : new GameObject[0];
        var unavailable = level == 2 ? new[] { Prefabs.Kind("WagonContainer"), Prefabs.Kind("WagonContainerBig") } : new GameObject[0];
        Set(wagons, "AvailableWagons", available, "UnavailableWagons", unavailable);

        Vector2Int cells = Cells[level - 1];
        var water = Box("Water", new Vector3(cells.x * CellSize, 1f, cells.y * CellSize));
        water.transform.position = new Vector3(0f, -2f, 0f);
        water.GetComponent<Renderer>().material = new Material { name = "Water" };
        water.AddComponent<TextureDynamicOffset>();
        Set(setup.AddComponent<LevelObjectsController>(), "WaterObject", water);

        float halfSize = Mathf.Max(cells.x, cells.y) * CellSize / 2;
        Set(setup.AddComponent<CameraControllerParameters>(), "MaxTargetDistance", Mathf.Max(300f, halfSize), "CameraSpeedMaxHeight", Mathf.Max(300f, halfSize));

        // The mode components start disabled; Game.ResetGameMode enables the one LevelLoader asked for.
        setup.AddComponent<GameModeDefault>().enabled = false;
        setup.AddComponent<GameModeSurvival>().enabled = false;
        setup.AddComponent<GameModeEvacuation>().enabled = false;
        setup.AddComponent<GameModeRelax>().enabled = false;

        // A sign above each station, named as StationManager looks it up; no renderer, so it blocks no grid point.
        var stations = Stations(GridText(level));
        Vector3 offset = Offset(level);
        for (int i = 0; stations.ContainsKey("GridStationCivic" + i); i++)
        {
            var sign = Go<StationIndicatorCivic>("StationIndicatorCivic" + i);
            Set(sign, "PassengerCountMesh", Mesh("Civic" + i + "Passengers", sign.transform));
            Objs(sign, sign.transform, "PassengerImage");
            sign.transform.position = offset + stations["GridStationCivic" + i] + new Vector3(0f, 12f, 0f);
        }
        for (int i = 0; stations.ContainsKey("GridStationCargo" + i); i++)
        {
            var sign = Go<StationIndicatorCargo>("StationIndicatorCargo" + i);
            Set(sign, "CoalCountMesh", Mesh("Cargo" + i + "Coal", sign.transform), "ContainerCountMesh", Mesh("Cargo" + i + "Containers", sign.transform),
                "OilCountMesh", Mesh("Cargo" + i + "Oil", sign.transform));
            Objs(sign, sign.transform, "CoalImage", "ContainerImage", "OilImage");
            sign.transform.position = offset + stations["GridStationCargo" + i] + new Vector3(0f, 12f, 0f);
        }
    }

    /// Station name -> centre of its points (grid units times CellSize), for the names that list points.
    static Dictionary<string, Vector3> Stations(string grid)
    {
        var result = new Dictionary<string, Vector3>();
        foreach (Match m in Regex.Matches(grid, @"\[(GridStation\w+)\]([^\[]*)"))
        {
            var points = Regex.Matches(m.Groups[2].Value, @"(-?\d+)\s*,\s*(-?\d+)");
            if (points.Count == 0) continue;
            Vector3 sum = Vector3.zero;
            foreach (Match p in points) sum += new Vector3(int.Parse(p.Groups[1].Value), 0f, int.Parse(p.Groups[2].Value)) * CellSize;
            result[m.Groups[1].Value] = sum / points.Count;
        }
        return result;
    }
}
