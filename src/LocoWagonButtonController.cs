/*
 * Represents one locomotive or wagon prefab in the purchase list. Hovering shows its details in
 * the shared info panel, clicking asks the game root to add it as a wagon or a locomotive, and the
 * sell button takes one stored unit out of the depot for money. Start deactivates the button if
 * the prefab's required level is not enabled or if the available-wagons controller excludes it.
 * Otherwise Update polls the depot count and shows the count badge and sell button only while at
 * least one unit is stored.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LocoWagonButtonController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField]
    private LocoWagonInfoPanelController InfoPanelController;
    [SerializeField]
    private GameObject WagonInstance;
    [SerializeField]
    private TrainManager TrainManager;
    [SerializeField]
    private Image CountIndicatorImage;
    [SerializeField]
    private Text CountIndicatorText;
    [SerializeField]
    private Button SellButton;
    [SerializeField]
    private TooltipControllerSellWagon TooltipControllerSellWagon;

    private WagonPrefabData WagonPrefabData;

    private int StoredCountValue;

    public void OnPointerEnter(PointerEventData eventData)
    {
        InfoPanelController.SetWagon(WagonInstance);
    }

    /// <summary>
    /// Passes the same instance so the panel clears only if it is still showing this button's
    /// prefab.
    /// </summary>
    public void OnPointerExit(PointerEventData pointerEventData)
    {
        InfoPanelController.ResetWagon(WagonInstance);
    }

    public void OnButtonClick()
    {
        // The wagon check comes first; a prefab that is neither a wagon nor a locomotive does
        // nothing.
        if (TrainManager.IsPrefabInstanceWagon(WagonInstance))
        {
            Game.mGameRoot.HandleAddWagonButtonClick(WagonInstance);
        }
        else if (TrainManager.IsPrefabInstanceLocomotive(WagonInstance))
        {
            Game.mGameRoot.HandleAddLocomotiveButtonClick(WagonInstance);
        }
    }

    public void OnSellButtonClicked()
    {
        // Takes one stored unit out of the depot, then credits the prefab's sell price.
        TrainManager.PeekWagonFromDepo(WagonInstance);

        Game.Statistics.AddMoney(TrainManager.GetSellPrice(WagonInstance));
    }

    void Start()
    {
        WagonPrefabData = WagonInstance.GetComponent<WagonPrefabData>();
        if (null == WagonPrefabData)
        {
            Debug.LogError("Wagon instance has no WagonPrefabData component.");
            return;
        }
        if(!PlayerData.GetLevelEnabled(WagonPrefabData.RequiredLevelEnabled))
        {
            gameObject.SetActive(false);
            return;
        }
        // A null controller means every wagon is available.
        if (Game.AvailableWagonsController != null 
            && !Game.AvailableWagonsController.IsAvailable(WagonInstance))
        {
            gameObject.SetActive(false);
            return;
        }
        TooltipControllerSellWagon.WagonInstance = WagonInstance;
        // Badge and sell button start hidden. StoredCountValue starts at 0, so Update shows them
        // only when the depot count first becomes non-zero.
        CountIndicatorImage.gameObject.SetActive(false);
        CountIndicatorText.gameObject.SetActive(false);
        SellButton.gameObject.SetActive(false);
    }

    void Update()
    {
        int WagonCount = TrainManager.GetNumWagonsInDepo(WagonInstance);
        // UI objects are touched only when the count changes from the last value seen.
        if(WagonCount != StoredCountValue)
        {
            StoredCountValue = WagonCount;
            if(StoredCountValue == 0)
            {
                CountIndicatorImage.gameObject.SetActive(false);
                CountIndicatorText.gameObject.SetActive(false);
                SellButton.gameObject.SetActive(false);
            }
            else
            {
                CountIndicatorImage.gameObject.SetActive(true);
                CountIndicatorText.gameObject.SetActive(true);
                SellButton.gameObject.SetActive(true);
                CountIndicatorText.text = StoredCountValue.ToString();
            }
        }
    }
}
