/*
 * A numbered button for one tutorial slide. Setting SlideIndex also displays its one-based number,
 * so index 0 shows 1. A click asks the panel controller to show that slide.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialSlideNumberButtonController : MonoBehaviour {
    [SerializeField] private Text SlideNumberText;

    internal TutorialPanelController TutorialPanelController;

    private int _SlideIndex = -1;
    internal int SlideIndex {
        get {
            return _SlideIndex;
        }
        set {
            _SlideIndex = value;
            SlideNumberText.text = (_SlideIndex + 1).ToString();
        }
    }

    public void OnButtonClicked() {
        TutorialPanelController.ShowSlide(SlideIndex);
    }
}
