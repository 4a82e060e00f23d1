/*
 * Holds inspector-tunable camera values for speed at minimum and maximum height, zoom speed,
 * target distance limits and a move-area factor, with no behavior of its own.
 */
using UnityEngine;

public class CameraControllerParameters : MonoBehaviour
{    
    [SerializeField]
    internal float CameraSpeedMinHeight = 70.0f;
    [SerializeField]
    internal float CameraSpeedMaxHeight = 300.0f;
    [SerializeField]
    internal float CameraZoomSpeedFactor = 0.5f;
    [SerializeField]
    internal float MinTargetDistance = 50.0f;
    [SerializeField]
    internal float MaxTargetDistance = 300.0f;
    [SerializeField]
    internal float TargetMoveAreaFactorMaxDistance = 0.5f;
}
