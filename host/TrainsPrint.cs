// Part of the host, the stand-in for the Unity player and its scenes: the `trains` command, what the map and the depot show of the trains.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

internal static class TrainsPrint
{
    internal static string Print()
    {
        var manager = Game.mTrainManager;
        if (Game.mGameRoot == null || manager == null) return "error: no level is running";
        var lines = manager.Trains.Select(t => string.Format(CultureInfo.InvariantCulture, "train {0} on route {1}: {2}, position {3:F0}, speed {4:F1}: {5}",
            t.Index, t.GetRoute().Index, t.IsActive() ? "active" : "frozen", t.GetEditableTrain().GetPosition(), t.TrainStatistics.CurrentSpeed, Wagons(t))).ToList();
        foreach (var element in Engine.AllGameObjects().Select(go => go.GetComponent<TrainInDepoListElementController>()))
            if (element != null && element.mTrain != null) lines.Add("depot train " + element.mTrain.Index + ": " + Wagons(element.mTrain));
        var stock = manager.GetLocomotiveInstances().Concat(manager.GetWagonInstances()).Where(w => manager.GetNumWagonsInDepo(w) > 0);
        lines.Add("depot stock:" + string.Concat(stock.Select(w => " " + w.name + " x" + manager.GetNumWagonsInDepo(w))));
        return string.Join(System.Environment.NewLine, lines);
    }

    /// Where wagon `wagon` (in the train's order; -1: the middle one) of running train `index` is.
    internal static Vector3 WagonPosition(int index, int wagon)
    {
        var train = Game.mTrainManager.Trains.First(t => t.Index == index);
        return train.GetWagonAt(wagon < 0 ? train.GetNumLocoWagons() / 2 : wagon).mObject.transform.position;
    }

    /// The train's locomotives and wagons in its order, each with its colour and whether it is turned round.
    static string Wagons(Train train)
    {
        var names = train.Wagons.Select(w => w.mObject.name.Replace("(Clone)", "") + (w.Rotated ? " (rotated)" : "")
            + (string.IsNullOrEmpty(w.mOriginalMaterial?.name) ? "" : "/" + w.mOriginalMaterial.name)).ToList();
        var runs = new List<string>();
        for (int i = 0, n; i < names.Count; i += n)
        {
            for (n = 1; i + n < names.Count && names[i + n] == names[i]; n++) { }
            runs.Add(names[i] + (n > 1 ? " x" + n : ""));
        }
        return string.Join(", ", runs);
    }
}
