/*
 * Sets the level-select scrollbar to the position MainMenuController last saved.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelSelectPanelController : MonoBehaviour {
    [SerializeField] private Scrollbar LevelSelectScrollBar;

    void Start() {
        LevelSelectScrollBar.value = MainMenuController.LevelSelectScrollPosition;
    }
}
