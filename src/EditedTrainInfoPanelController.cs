/*
 * Compares a train's current configuration with an edited one, side by side, in a panel that
 * follows the mouse. The two Info objects are created in the constructor and never replaced, so
 * callers change their contents and then call UpdateView. UpdateView writes each value into a pair
 * of Text fields and shows the capacity icons for the train type. It also highlights rows whose
 * values differ and marks risky new values in a warning colour. Start caches this panel's
 * RectTransform and its parent's, and Update uses both to place the panel at the cursor position
 * each frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class EditedTrainInfoPanelController : MonoBehaviour {
    [SerializeField]
    GameObject PassengerCapacityImage;
    [SerializeField]
    GameObject CoalCapacityImage;
    [SerializeField]
    GameObject ContainerCapacityImage;
    [SerializeField]
    GameObject OilCapacityImage;
    [SerializeField]
    Text LocomotivesCountTextCur;
    [SerializeField]
    Text WagonsCountTextCur;
    [SerializeField]
    Text PoolWeightTextCur;
    [SerializeField]
    Text WeightTextCur;
    [SerializeField]
    Text MaxSpeedTextCur;
    [SerializeField]
    Text CapacityTextCur;
    [SerializeField]
    Text LocomotivesCountTextNew;
    [SerializeField]
    Text WagonsCountTextNew;
    [SerializeField]
    Text PoolWeightTextNew;
    [SerializeField]
    Text WeightTextNew;
    [SerializeField]
    Text MaxSpeedTextNew;
    [SerializeField]
    Text CapacityTextNew;

    RectTransform RectTransform;
    RectTransform ParentRectTransform;

    Color NormalColor = Color.white;
    Color HighlightColor = new Color(0.7f, 0.7f, 1f);
    Color WarningColor = new Color(1f, 0.6f, 0.6f);

    /// <summary>
    /// Creating both Info objects here means UpdateView never reads a null Info.
    /// </summary>
    internal EditedTrainInfoPanelController() {
        TrainInfoCurrent = new Train.EditableTrain.Info();
        TrainInfoNew = new Train.EditableTrain.Info();
    }

    internal Train.EditableTrain.Info TrainInfoCurrent { get; private set; }
    internal Train.EditableTrain.Info TrainInfoNew { get; private set; }

    internal void UpdateView() {
        LocomotivesCountTextCur.text = TrainInfoCurrent.LocomotivesCount.ToString();
        WagonsCountTextCur.text = TrainInfoCurrent.WagonsCount.ToString();
        PoolWeightTextCur.text = TrainInfoCurrent.PoolWeight.ToString();
        WeightTextCur.text = TrainInfoCurrent.Weight.ToString();
        // MaxSpeed is truncated to int for display. The comparison below truncates too, so 59.4
        // and 59.8 both show 59 and are not highlighted.
        MaxSpeedTextCur.text = ((int)TrainInfoCurrent.MaxSpeed).ToString();
        // Civic trains show passenger capacity only. Cargo trains show coal/container/oil, for
        // example "10/0/5". Any other type leaves the field empty.
        if (TrainInfoCurrent.TrainType == Train.Type.Civic) {
            CapacityTextCur.text = TrainInfoCurrent.Capacity.Get(Cargo.Type.Passanger).ToString();
        }
        else if (TrainInfoCurrent.TrainType == Train.Type.Cargo) {
            CapacityTextCur.text = TrainInfoCurrent.Capacity.Get(Cargo.Type.Coal).ToString()
                + "/" + TrainInfoCurrent.Capacity.Get(Cargo.Type.Container).ToString()
                + "/" + TrainInfoCurrent.Capacity.Get(Cargo.Type.Oil).ToString();
        }
        else {
            CapacityTextCur.text = string.Empty;
        }

        LocomotivesCountTextNew.text = TrainInfoNew.LocomotivesCount.ToString();
        WagonsCountTextNew.text = TrainInfoNew.WagonsCount.ToString();
        PoolWeightTextNew.text = TrainInfoNew.PoolWeight.ToString();
        WeightTextNew.text = TrainInfoNew.Weight.ToString();
        MaxSpeedTextNew.text = ((int)TrainInfoNew.MaxSpeed).ToString();
        if (TrainInfoNew.TrainType == Train.Type.Civic) {
            CapacityTextNew.text = TrainInfoNew.Capacity.Get(Cargo.Type.Passanger).ToString();
        }
        else if (TrainInfoNew.TrainType == Train.Type.Cargo) {
            CapacityTextNew.text = TrainInfoNew.Capacity.Get(Cargo.Type.Coal).ToString()
                + "/" + TrainInfoNew.Capacity.Get(Cargo.Type.Container).ToString()
                + "/" + TrainInfoNew.Capacity.Get(Cargo.Type.Oil).ToString();
        }
        else {
            CapacityTextNew.text = string.Empty;
        }

        // Both sides are checked so the row keeps its icons when only one side has a known type.
        // Civic is tested first, so comparing a civic train with a cargo train shows only the
        // passenger icon.
        if (TrainInfoCurrent.TrainType == Train.Type.Civic || TrainInfoNew.TrainType == Train.Type.Civic) {
            PassengerCapacityImage.SetActive(true);
            CoalCapacityImage.SetActive(false);
            ContainerCapacityImage.SetActive(false);
            OilCapacityImage.SetActive(false);
        }
        else if (TrainInfoCurrent.TrainType == Train.Type.Cargo || TrainInfoNew.TrainType == Train.Type.Cargo) {
            PassengerCapacityImage.SetActive(false);
            CoalCapacityImage.SetActive(true);
            ContainerCapacityImage.SetActive(true);
            OilCapacityImage.SetActive(true);
        }
        else {
            PassengerCapacityImage.SetActive(false);
            CoalCapacityImage.SetActive(false);
            ContainerCapacityImage.SetActive(false);
            OilCapacityImage.SetActive(false);
        }

        //highlight values
        if (TrainInfoCurrent.LocomotivesCount != TrainInfoNew.LocomotivesCount) {
            HighlightBold(LocomotivesCountTextCur, LocomotivesCountTextNew);
        }
        else {
            HighlightNormal(LocomotivesCountTextCur, LocomotivesCountTextNew);
        }
        if (TrainInfoCurrent.WagonsCount != TrainInfoNew.WagonsCount) {
            HighlightBold(WagonsCountTextCur, WagonsCountTextNew);
        }
        else {
            HighlightNormal(WagonsCountTextCur, WagonsCountTextNew);
        }
        if (TrainInfoCurrent.PoolWeight != TrainInfoNew.PoolWeight) {
            HighlightBold(PoolWeightTextCur, PoolWeightTextNew);
        }
        else {
            HighlightNormal(PoolWeightTextCur, PoolWeightTextNew);
        }
        if (TrainInfoCurrent.Weight != TrainInfoNew.Weight) {
            HighlightBold(WeightTextCur, WeightTextNew);
        }
        else {
            HighlightNormal(WeightTextCur, WeightTextNew);
        }
        if ((int)TrainInfoCurrent.MaxSpeed != (int)TrainInfoNew.MaxSpeed) {
            HighlightBold(MaxSpeedTextCur, MaxSpeedTextNew);
        }
        else {
            HighlightNormal(MaxSpeedTextCur, MaxSpeedTextNew);
        }
        // Capacity is compared with Equals, so whether this row highlights depends on how that
        // type defines equality.
        if (!TrainInfoCurrent.Capacity.Equals(TrainInfoNew.Capacity)) {
            HighlightBold(CapacityTextCur, CapacityTextNew);
        }
        else {
            HighlightNormal(CapacityTextCur, CapacityTextNew);
        }

        // These checks run after highlighting, so they override its colour on the new side only.
        // For example, a pool weight of 100 with a weight of 120 turns WeightTextNew to
        // WarningColor.
        if (TrainInfoNew.Weight > TrainInfoNew.PoolWeight) {
            WeightTextNew.color = WarningColor;
        }
        // Compares truncated speeds, matching the displayed values, so only a visible drop in max
        // speed is flagged.
        if ((int)TrainInfoNew.MaxSpeed < (int)TrainInfoCurrent.MaxSpeed) {
            MaxSpeedTextNew.color = WarningColor;
        }
    }

    void HighlightNormal(Text t1, Text t2) {
        t1.fontStyle = FontStyle.Normal;
        t2.fontStyle = FontStyle.Normal;
        t1.color = NormalColor;
        t2.color = NormalColor;
    }

    void HighlightBold(Text t1, Text t2) {
        t1.fontStyle = FontStyle.Bold;
        t2.fontStyle = FontStyle.Bold;
        t1.color = HighlightColor;
        t2.color = HighlightColor;
    }

    void Start() {
        RectTransform = gameObject.GetComponent<RectTransform>();
        // Requires the panel to have a parent with a RectTransform; Update uses it as the clamping
        // area.
        ParentRectTransform = gameObject.transform.parent.gameObject.GetComponent<RectTransform>();
    }

    void Update() {
        // Repositions the panel from the mouse position every frame, passing the parent rect as
        // the bounds.
        GameUtil.UI.SetElementPositionClamped(RectTransform, ParentRectTransform, Input.mousePosition);
    }
}
