/*
 * Holds three string constants naming game object layers; it has no logic.
 */
using UnityEngine;

internal static class GameObjectLayers
{
  internal const string LocomotiveWagon = "LocomotiveWagon";
  internal const string RailwaySamples = "RWSample";
  internal const string RailwaySamplesBridge = "RWSampleBridge";
}
