/*
 * Keeps a row of color buttons paired by index with train materials, and enlarges the button of
 * the selected material. It supplies a new train's material either from the current selection or
 * from a shuffled order, depending on a toggle. Reset checks that at least one material exists and
 * that the counts of buttons and materials match, then selects index 0 and builds the first
 * shuffle. Until it succeeds, both material getters return null. The scroll wheel changes the
 * selection only when the shared game input allows this panel, and the panel requests input
 * priority while the pointer is over it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

class ColorSelectPanelController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
    [SerializeField]
    private Material[] TrainMaterials;

    [SerializeField]
    private GameObject[] ColorButtons;

    [SerializeField]
    private Toggle RandomColorToNewTrainToggle;

    /// <summary>
    /// -1 means nothing is selected yet: SetCurrentMaterialIndex then has no previous button to
    /// shrink, and GetCurrentMaterial returns null.
    /// </summary>
    private int CurrentMaterialIndex = -1;

    private Vector3 NormalScale = new Vector3(1f, 1f, 1f);
    private Vector3 SelectedScale = new Vector3(1.4f, 1.4f, 1.4f);

    /// <summary>
    /// Shuffled list of material indices read by GetRandomMaterial, with RandomMaterialIndex as the
    /// position of the next entry.
    /// </summary>
    private List<int> MaterialRandomIndexArray;
    private int RandomMaterialIndex;

    internal void Reset() {
        bool Error = false;
        if (0 == TrainMaterials.Length) {
            Debug.Log("No material added to color select panel.");
            Error = true;
        }
        if (ColorButtons.Length != TrainMaterials.Length) {
            Debug.Log("Num materials doesn't match with num color buttons. Materials: " + TrainMaterials.Length + ", Color buttons: " + ColorButtons.Length);
            Error = true;
        }

        if (!Error) {
            SetCurrentMaterialIndex(0);
            MaterialRandomIndexArray = MathUtil.Collection.GetShuffledIndexList(TrainMaterials.Length);
        }
    }

    // Update is called once per frame
    void Update() {
        if (!Game.Input.CanHandleInput(Game.GameInput.ColorSelectPanel)) {
            return;
        }

        if (Input.mouseScrollDelta != Vector2.zero) {
            // The scroll delta is rounded to whole steps, so one wheel notch moves the selection
            // by one. A delta whose y rounds to 0 reselects the same button.
            IncrementCurrentMaterialIndex(Mathf.RoundToInt(Input.mouseScrollDelta.y));
        }
    }

    /// <summary>
    /// Records whether priority is currently held, so add and remove calls to the game input stay
    /// paired.
    /// </summary>
    private bool HandleScrollEvents;

    /// <summary>
    /// Hiding the panel releases the priority, so it is not left registered after the panel is
    /// gone.
    /// </summary>
    private void OnDisable() {
        SetHandleScrollEvents(false);
    }

    public void OnPointerEnter(PointerEventData eventData) {
        SetHandleScrollEvents(true);
    }

    public void OnPointerExit(PointerEventData eventData) {
        SetHandleScrollEvents(false);
    }

    internal void SetHandleScrollEvents(bool handle) {
        // Repeated enters or exits are ignored, so priority is added or removed only once per
        // change.
        if (handle == HandleScrollEvents) {
            return;
        }

        HandleScrollEvents = handle;

        if (HandleScrollEvents) {
            Game.Input.AddHandlerPriority(Game.GameInput.ColorSelectPanel);
        } else {
            Game.Input.RemoveHandlerPriority(Game.GameInput.ColorSelectPanel);
        }
    }

    public void IncrementCurrentMaterialIndex(int delta) {
        if (TrainMaterials.Length > 0) {
            int index = CurrentMaterialIndex;
            index += delta;
            // Any negative result jumps to the last material, and the modulo wraps past the end.
            // With 5 materials, 4+1 gives 0 and 0-1 gives 4, but 1-3 also gives 4.
            if (index < 0) {
                index = TrainMaterials.Length - 1;
            }
            index %= TrainMaterials.Length;
            SetCurrentMaterialIndex(index);
        }
    }

    public void SetCurrentMaterialIndex(int index) {
        // An out-of-range index only logs, and the previous selection stays.
        if (index >= 0 && index < TrainMaterials.Length) {
            if (-1 != CurrentMaterialIndex) {
                ColorButtons[CurrentMaterialIndex].transform.localScale = NormalScale;
            }

            CurrentMaterialIndex = index;
            ColorButtons[CurrentMaterialIndex].transform.localScale = SelectedScale;
        } else {
            Debug.Log("Bad material index in color select panel: " + index + ". Num materials:" + TrainMaterials.Length);
        }
    }

    internal Material GetCurrentMaterial() {
        if (-1 != CurrentMaterialIndex) {
            return TrainMaterials[CurrentMaterialIndex];
        }
        return null;
    }

    internal Material GetRandomMaterial() {
        if (null == MaterialRandomIndexArray) {
            return null;
        }

        // Takes the next entry of the shuffled list. When the end of the list is passed, it
        // restarts at position 0 with a freshly shuffled list.
        Material Material = TrainMaterials[MaterialRandomIndexArray[RandomMaterialIndex]];

        RandomMaterialIndex++;
        if (RandomMaterialIndex >= MaterialRandomIndexArray.Count) {
            RandomMaterialIndex = 0;
            MaterialRandomIndexArray = MathUtil.Collection.GetShuffledIndexList(TrainMaterials.Length);
        }

        return Material;
    }

    internal Material GetNewTrainMaterial() {
        // The toggle chooses between a random material and the player's current selection.
        if (RandomColorToNewTrainToggle.isOn) {
            return GetRandomMaterial();
        } else {
            return GetCurrentMaterial();
        }
    }
}
