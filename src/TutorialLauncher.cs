/*
 * Runs only for level 1 of the default game mode. It instantiates the tutorial panel, hidden,
 * under a named scene object. After 1.5 seconds of level time it hands the panel controller to the
 * game root, shows the open-tutorial button, and opens the panel on the first play of that level.
 * While the panel is closed, it holds the show condition of the next slide that the panel
 * controller leaves here and polls it on a 0.5-second timer. Once the condition holds, it waits
 * another 1.5 seconds of unscaled time and then shows that slide.
 */
using UnityEngine;
using static TutorialPanelController.Slide;

public class TutorialLauncher : MonoBehaviour {
    [SerializeField] private GameObject TutorialPanelPrefab;

    private GameObject TutorialPanel;

    private TutorialPanelController TutorialPanelController;

    internal bool NeedShowNewSlide { get; private set; }
    internal SlideShowCondition SlideShowCondition;

    internal static bool TutorialNeeded() {
        return LevelLoader.GameModeType == typeof(GameModeDefault)
            && LevelLoader.LevelNumber == 1;
    }

    private bool TutorialPanelStarted;
    private GameUtil.TimerEventNoRepeat CheckSlideShowEvent;

    /// <summary>
    /// This value is compared against Time.timeSinceLevelLoad, which follows the time scale. The
    /// slide countdown below counts unscaled time instead.
    /// </summary>
    private float TutorialPanelStartCountdown = 1.5f;
    private float SlideShowCountdownOriginal = 1.5f;
    private float SlideShowCountdown = 1.5f;

    // Start is called before the first frame update
    void Start() {
        if (!TutorialNeeded()) { return; }

        GameObject TutorialPanelRoot = GameObject.Find("TutorialPanelRoot");
        if (null == TutorialPanelRoot) {
            Debug.LogError("Failed to start tutorial. No 'TutorialPanelRoot' game object");
            return;
        }

        // Wraps CheckSlideShowCondition with a 0.5 interval; Update advances it with unscaled
        // time.
        CheckSlideShowEvent = new GameUtil.TimerEventNoRepeat(CheckSlideShowCondition, 0.5f);

        // Assigning this launcher lets the panel clear a pending slide whenever the panel is
        // enabled.
        TutorialPanel = Instantiate(TutorialPanelPrefab, TutorialPanelRoot.transform);
        TutorialPanelController = TutorialPanel.GetComponent<TutorialPanelController>();
        TutorialPanelController.TutorialLauncher = this;
        TutorialPanel.SetActive(false);
    }

    // Update is called once per frame
    void Update() {
        LaunchTutorialPanelIfNeeded();

        // Null when the tutorial is not needed or the root object was missing, which leaves the
        // launcher idle.
        if (null != CheckSlideShowEvent) {
            CheckSlideShowEvent.Update(Time.unscaledDeltaTime);
        }

        if (NeedShowNewSlide) {
            SlideShowCountdown -= Time.unscaledDeltaTime;
            if (SlideShowCountdown < 0f) {
                // Activating the panel runs its OnEnable, which pauses the game and calls
                // ReportTutorialPanelVisible. That call resets these same fields again.
                TutorialPanelController.ShowNewSlide();
                TutorialPanel.SetActive(true);

                SlideShowCondition = null;
                NeedShowNewSlide = false;
                SlideShowCountdown = SlideShowCountdownOriginal;
            }
        }
    }

    private void LaunchTutorialPanelIfNeeded() {
        // Runs once: TutorialPanelStarted latches on the first pass after the delay.
        if ((null != TutorialPanel)
            && !TutorialPanelStarted
            && TutorialPanelStartCountdown < Time.timeSinceLevelLoad
        ) {
            TutorialPanelStarted = true;
            Game.mGameRoot.TutorialPanelController = TutorialPanelController;
            Game.mGameRoot.OpenTutorialButton.SetActive(true);
            Game.mGameRoot.TutorialLauncher = this;


            // The panel opens by itself only on the first play of level 1 in the default mode.
            // Otherwise the player uses the open button.
            if (PlayerData.IsFirstTimePlayed(1, typeof(GameModeDefault))) {
                Game.mGameRoot.ShowTutorialPanel();
            }
        }
    }

    private void CheckSlideShowCondition() {
        // A condition is ignored while a slide is already counting down. Each time a condition is
        // met, the countdown restarts from the original 1.5 seconds.
        if (null != SlideShowCondition
            && !NeedShowNewSlide
            && SlideShowCondition.CanShow()
        ) {
            NeedShowNewSlide = true;
            SlideShowCountdown = SlideShowCountdownOriginal;
        }
    }

    internal void ReportTutorialPanelVisible() {
        // Called when the panel becomes visible: any pending slide is dropped and its countdown is
        // reset.
        SlideShowCondition = null;
        NeedShowNewSlide = false;
        SlideShowCountdown = SlideShowCountdownOriginal;
    }
}
