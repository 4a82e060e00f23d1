/*
 * Wagon settings set in the Inspector on a prefab. On Start it checks RequiredLevelEnabled with
 * LevelLoader.CheckLevelNumber and resets it to 1 if the check fails.
 */
using UnityEngine;

internal class WagonPrefabData : MonoBehaviour
{
  [SerializeField] internal Cargo.Type.TypeEnum CargoType;
  [SerializeField] internal int Capacity;
  [SerializeField] internal bool CanBeRotated = true;
  [SerializeField] internal bool CanLocoBeInterlocked = true;

  [SerializeField] internal int WagonWeight = 10;
  [SerializeField] internal int MaxLocoWeight = 50;
  [SerializeField] internal int MaxSpeed = 30;
  [SerializeField] internal int Price = 1000;
  [SerializeField] internal int RequiredLevelEnabled = 1;

  /// <summary>
  /// Runs once, when the component first becomes active, and changes only this instance's value.
  /// </summary>
  private void Start()
  {
    // check parameters
    if (!LevelLoader.CheckLevelNumber(RequiredLevelEnabled, true))
    {
      Debug.LogError("Invalid RequiredLevelEnabled value: " + RequiredLevelEnabled + ". Setting to default value: 1");
      RequiredLevelEnabled = 1;
    }
  }
}
