/*
 * Reads the engine's quality level once into a cached static level and uses it to decide whether
 * post-processing and the full water material stay on. Reset combines that level with the player's
 * saved post-effects preference. It switches off the post-process volume and layer, or puts the
 * low-quality material on the level's water object.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public class GraphicsQualityController : MonoBehaviour
{
    [SerializeField]
    PostProcessVolume PostProcessVolume;
    [SerializeField]
    PostProcessLayer PostProcessLayer;
    [SerializeField]
    Material LowQualityWater;

    enum QualityLevel
    {
        Unknown = -1,
        VeryLow = 0,
        Low = 1,
        Medium = 2,
        High = 3,
        VeryHigh = 4,
        Ultra = 5,
        Debug = 6
    }
    /// <summary>
    /// Shared by all instances. It stays Unknown until the first InitQualityLevel call, after which
    /// the quality setting is not read again.
    /// </summary>
    static QualityLevel Level = QualityLevel.Unknown;

    /// <summary>
    /// Quality index 6 and any index outside 0 to 6 both fall back to Ultra, with an error logged.
    /// </summary>
    static void InitQualityLevel()
    {
        if (Level != QualityLevel.Unknown)
        {
            return;
        }
        switch (QualitySettings.GetQualityLevel())
        {
            case 0:
                Level = QualityLevel.VeryLow;
                break;
            case 1:
                Level = QualityLevel.Low;
                break;
            case 2:
                Level = QualityLevel.Medium;
                break;
            case 3:
                Level = QualityLevel.High;
                break;
            case 4:
                Level = QualityLevel.VeryHigh;
                break;
            case 5:
                Level = QualityLevel.Ultra;
                break;
            case 6:
                Level = QualityLevel.Ultra;
                Debug.LogError("Don't use Debug level graphics in release version. Setting Ultra");
                break;
            default:
                Level = QualityLevel.Ultra;
                Debug.LogError("Unknown graphics level: " + QualitySettings.GetQualityLevel() + ". Setting Ultra");
                break;
        }
    }   

    /// <summary>
    /// False only for VeryLow and Low. For example, quality index 2 maps to Medium and returns
    /// true.
    /// </summary>
    internal static bool PostEffectsEnabled
    {
        get
        {
            InitQualityLevel();
            return Level != QualityLevel.VeryLow && Level != QualityLevel.Low;
        }
    }
    internal static bool GoodWaterEnabled
    {
        get
        {
            InitQualityLevel();
            return Level != QualityLevel.VeryLow && Level != QualityLevel.Low;
        }
    }

    /// <summary>
    /// Only turns things off: it never re-enables the volume or layer, and never restores the water
    /// material.
    /// </summary>
    internal void Reset()
    {
        InitQualityLevel();

        // Post effects go off when either the quality level or the player's saved preference rules
        // them out.
        if (!PostEffectsEnabled || !PlayerData.GetPostEffectsEnabled())
        {
            PostProcessVolume.enabled = false;
            PostProcessLayer.enabled = false;
        }

        // The water swap needs an assigned water object, which HasWater checks.
        if (!GoodWaterEnabled && Game.LevelObjectsController.HasWater)
        {
            Game.LevelObjectsController.WaterObject.GetComponent<Renderer>().material = LowQualityWater;
        }
    }
}
