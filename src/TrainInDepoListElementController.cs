/*
 * A row for a train in the depot. Setting mTrain also hands the train to the sell tooltip so it
 * can show a price. The row's buttons run the train from the depot, split it into wagons, or sell
 * it, and AddWagonImageToPreview builds the preview strip.
 */
using UnityEngine;

public class TrainInDepoListElementController : MonoBehaviour
{
    Train _Train;
    [SerializeField] GameObject TrainPreview = default;
    [SerializeField] TooltipControllerSellTrain TooltipControllerSellTrain = default;

    internal Train mTrain
    {
        get
        {
            return _Train;
        }
        set
        {
            _Train = value;
            // TooltipControllerSellTrain must be assigned in the inspector, or this setter throws.
            TooltipControllerSellTrain.Train = value;
        }
    }

    public void OnTrainViewInDepoClicked()
    {
        Game.mGameRoot.HandleRunTrainFromDepoClick(mTrain);
    }

    public void OnSplitTrainToWagonsButtonClicked()
    {
        // Split train to wagons and locomotives
        Game.mTrainManager.DestroyTrain(mTrain);
    }

    public void OnSellTrainButtonClicked()
    {
        Game.mTrainManager.SellTrain(mTrain);
    }

    internal void AddWagonImageToPreview(GameObject wagonImagePrefab)
    {
        Instantiate(wagonImagePrefab, TrainPreview.transform);
    }
}
