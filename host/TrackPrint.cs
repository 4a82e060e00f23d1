// Part of the host, the stand-in for the Unity player and its scenes: the `track` command, the built track PathGrid holds and the preview pieces on the map.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

internal static class TrackPrint
{
    internal static string Print()
    {
        if (Game.mGameRoot == null) return "error: no level is running";
        var grid = Game.mGameRoot.mRailwayNetwork.mPathGrid;
        var built = new Dictionary<GameObject, RailwaySamplePool.SampleType>();
        for (int x = 0; x < grid.Width; x++)
            for (int y = 0; y < grid.Height; y++)
                if (grid.GetPoint(x, y).HasNeighbours())
                    foreach (var n in grid.GetPoint(x, y).Neighbours) built[n.sample] = n.type;
        var types = built.Values.GroupBy(t => t).OrderBy(g => g.Key).Select(g => g.Key + " " + g.Count());
        // Preview pieces: green passes every check, red (invalid) does not.
        var preview = Engine.AllGameObjects().Where(g => g.activeInHierarchy && g.name.StartsWith("Sample") && !built.ContainsKey(g)).ToList();
        int red = preview.Count(g => g.GetComponent<Renderer>().material.color.r > g.GetComponent<Renderer>().material.color.g);
        return "track: " + built.Count + " pieces (" + string.Join(", ", types) + "); preview: " + preview.Count + " pieces, " + red + " red";
    }
}
