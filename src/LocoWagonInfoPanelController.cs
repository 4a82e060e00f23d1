/*
 * Fills a details panel for the locomotive or wagon prefab under the pointer: name, price, speed,
 * weight, cargo, and the rotation and interlock flags. It also hides the panel after a short grace
 * period. Item buttons call SetWagon and ResetWagon on hover, and the scroll view calls
 * SetScrollView and ResetScrollView. When no item is hovered, Update counts ShowTimeLeft down and
 * deactivates the panel at zero. If the pointer has also left the scroll view, the countdown is
 * zeroed so the panel hides at once; inside the scroll view, the 0.3 s delay lets the pointer move
 * between buttons without the panel flickering.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocoWagonInfoPanelController : MonoBehaviour
{
    /// <summary>
    /// Prefab currently shown; null once the pointer has left its button.
    /// </summary>
    private GameObject WagonInstance;
    /// <summary>
    /// Non-null while the pointer is over the list's scroll view.
    /// </summary>
    private GameObject LocoWagonScrollView;

    /// <summary>
    /// Seconds left before hiding; it counts down only while no prefab is set.
    /// </summary>
    private float ShowTimeLeft;

    [SerializeField]
    private MultiLanguageText LocoWagonNameText;
    [SerializeField]
    private Text PriceText;
    [SerializeField]
    private Image CargoImage;
    [SerializeField]
    private Text CargoCapacityText;
    [SerializeField]
    private Text MaxSpeedText;
    [SerializeField]
    private GameObject WeightLabel, PoolWeightLabel;
    [SerializeField]
    private Text WeightText;
    [SerializeField]
    private Sprite PassengersSprite;
    [SerializeField]
    private Sprite CoalSprite;
    [SerializeField]
    private Sprite OilSprite;
    [SerializeField]
    private Sprite ContainerSprite;
    [SerializeField]
    private MultiLanguageText CanBeInterlockedIndicator;
    [SerializeField]
    private MultiLanguageText CanBeRotatedIndicator;
    [SerializeField]
    private TrainManager TrainManager;

    private void UpdateWagonDisplay()
    {
        if (null == WagonInstance)
        {
            Debug.LogError("Failed to update LocoWagon info panel. WagonInstance is null.");
            return;
        }
        WagonPrefabData WPD = WagonInstance.GetComponent<WagonPrefabData>();
        if (null == WPD)
        {
            Debug.LogError("Failed to update LocoWagon info panel. No WagonPrefabData component at '" + WagonInstance.name + "'");
            return;
        }
        // Both flags are computed separately. If a prefab were both, the locomotive branch runs
        // second and its settings win.
        bool isWagon = TrainManager.IsPrefabInstanceWagon(WagonInstance);
        bool isLocomotive = TrainManager.IsPrefabInstanceLocomotive(WagonInstance);
        if (!isWagon && !isLocomotive)
        {
            Debug.LogError("GameObject '" + WagonInstance.name + "' is not a wagon prefab nor locomotive ");
            return;
        }
        
        // Wagons show their own weight under the weight label; locomotives show MaxLocoWeight
        // under the pool label and add the interlock indicator.
        if (isWagon) // Wagon
        {
            LocoWagonNameText.SetKey(TextMessages.Trains.Wagon.Key);
            WeightLabel.SetActive(true);
            PoolWeightLabel.SetActive(false);
            WeightText.text = WPD.WagonWeight.ToString();
            CanBeInterlockedIndicator.gameObject.SetActive(false);
        }
        if (isLocomotive) // Locomotive
        {
            LocoWagonNameText.SetKey(TextMessages.Trains.Locomotive.Key);
            WeightLabel.SetActive(false);
            PoolWeightLabel.SetActive(true);
            WeightText.text = WPD.MaxLocoWeight.ToString();
            CanBeInterlockedIndicator.gameObject.SetActive(true);
            CanBeInterlockedIndicator.SetKey(WPD.CanLocoBeInterlocked ? TextMessages.Trains.CanBeInterlocked.Key : TextMessages.Trains.CanNotBeInterlocked.Key);
        }
        CanBeRotatedIndicator.SetKey(WPD.CanBeRotated ? TextMessages.Trains.CanBeRotated.Key : TextMessages.Trains.CanNotBeRotated.Key);
        // The displayed price is the prefab price scaled by the manager's factor and rounded; for
        // example, factor 1.25 on a price of 100 shows 125.
        int price = Mathf.RoundToInt(TrainManager.GetPriceFactorForInstance(WagonInstance) * WPD.Price);
        PriceText.text = price.ToString();
        MaxSpeedText.text = WPD.MaxSpeed.ToString();
        // With no cargo the icon and capacity are hidden; each listed cargo type picks its own
        // sprite.
        if (WPD.CargoType == Cargo.Type.TypeEnum.None)
        {
            CargoImage.gameObject.SetActive(false);
            CargoCapacityText.gameObject.SetActive(false);
        }
        else
        {
            CargoImage.gameObject.SetActive(true);
            CargoCapacityText.gameObject.SetActive(true);
            CargoCapacityText.text = WPD.Capacity.ToString();
            switch(WPD.CargoType)
            {
            case Cargo.Type.TypeEnum.Passanger:
                CargoImage.sprite = PassengersSprite;
                break;
            case Cargo.Type.TypeEnum.Coal:
                CargoImage.sprite = CoalSprite;
                break;
            case Cargo.Type.TypeEnum.Oil:
                CargoImage.sprite = OilSprite;
                break;
            case Cargo.Type.TypeEnum.Container:
                CargoImage.sprite = ContainerSprite;
                break;
            }
        }
    }

    
    internal void SetWagon(GameObject wagon)
    {
        if (null == wagon)
        {
            Debug.LogError("Wagon can't be null");
            return;
        }
        // Hovering the same prefab again skips the refresh. A new prefab reactivates the panel,
        // which Update may already have hidden.
        if(WagonInstance != wagon)
        {
            WagonInstance = wagon;
            gameObject.SetActive(true);
            UpdateWagonDisplay();
        }
    }

    internal void ResetWagon(GameObject wagon)
    {
        // Clears only if this prefab is still the one shown, so an exit from an older button
        // cannot blank a newer hover. It then starts the 0.3 s grace countdown.
        if (WagonInstance == wagon)
        {
            WagonInstance = null;
            ShowTimeLeft = 0.3f;
        }
    }

    internal void SetScrollView(GameObject scrollView)
    {
        // Null is ignored, so this call cannot clear the scroll-view state.
        if(null != scrollView)
        {
            LocoWagonScrollView = scrollView;
        }
    }

    internal void ResetScrollView(GameObject scrollView)
    {
        if(LocoWagonScrollView == scrollView)
        {
            LocoWagonScrollView = null;
        }
    }
    void Start()
    {

    }

    void Update()
    {
        if(null == WagonInstance)
        {
            // Outside the scroll view the delay is skipped and the panel hides on this frame.
            if (null == LocoWagonScrollView)
            {
                ShowTimeLeft = 0;
            }
            ShowTimeLeft -= Time.unscaledDeltaTime;
            if (ShowTimeLeft <= 0)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
