// Part of the host, the stand-in for the Unity player and its scenes: the `routes` command, the routes RouteManager holds and what the map shows of them.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

internal static class RoutesPrint
{
    internal static string Print()
    {
        if (Game.mGameRoot == null) return "error: no level is running";
        var manager = Game.mGameRoot.mRouteManager;
        var lines = new List<string> { "routes: " + manager.RouteCount() };
        foreach (var r in manager.Routes)
            lines.Add("route " + r.Index + ": stations " + string.Join(" ", r.Stations.Select(s => s.TrainType + "" + s.Index)) + ", length " + (int)r.GetLength()
                + ", trains " + Game.mTrainManager.GetTrainCount(r) + ", " + (r.LineRendererObject.activeSelf ? "shown" : "hidden"));
        var panel = Object.FindObjectOfType<RouteSelectPanelController>();
        if (panel != null)
            lines.Add("route select panel: " + Enumerable.Range(0, panel.transform.childCount).Count(i => panel.transform.GetChild(i).gameObject.activeSelf)
                + " routes, picked route " + panel.GetSelectedRoute()?.Index);
        return string.Join(System.Environment.NewLine, lines);
    }
}
