/*
 * Drives the tutorial panel as a list of slides built in Start. Each slide has a sprite, an
 * optional localized video, a text key, a condition for when it may appear, and optional actions
 * run when the game resumes. The player moves forward with the continue button and back through
 * numbered buttons added as slides are first reached. MaxSlideIndex marks the furthest slide seen.
 * When the next unseen slide's condition fails, the panel closes and hands that condition to
 * TutorialLauncher, which later calls ShowNewSlide. While enabled, the panel pauses the game.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using static TutorialPanelController.Slide;

public class TutorialPanelController : MonoBehaviour {
    [SerializeField] private GameObject SlideNumberPanel;
    [SerializeField] private GameObject SlideNumberButtonPrefab;

    [SerializeField] private MultiLanguageText SlideText;
    [SerializeField] private Image SlideImage;
    [SerializeField] private Sprite[] SlideImageArray;
    /// <summary>
    /// Indexed like SlideImageArray and the slide order in Start.
    /// </summary>
    [SerializeField] private LocalizedVideoClip[] VideoClipArray;
    [SerializeField] private VideoPlayer VideoPlayer;
    [SerializeField] private Material VideoMaterial;

    [SerializeField] private Button ContinueButton;
    [SerializeField] private MultiLanguageText ContinueButtonText;

    [SerializeField] private Button SkipButton;

    [SerializeField] private Sprite ButtonNormalSprite;
    [SerializeField] private Sprite ButtonHighlightSprite;

    private int CurrentSlideIndex;

    /// <summary>
    /// Set only when OnEnable did the pausing, so closing the panel does not resume a game that was
    /// already paused.
    /// </summary>
    private bool ResumeWhenDisabled;

    private Vector3 NormalButtonScale = Vector3.one;
    private Vector3 HighlightButtonScale = new Vector3(1.2f, 1.2f, 1.2f);

    /// <summary>
    /// Returns an Instantiate clone of the asset. It returns null when the array is missing, the
    /// index is past its end, or the entry is null, and the slide then falls back to its sprite.
    /// </summary>
    private LocalizedVideoClip GetLocalizedVideoClip(int clipIndex) {
        if (null == VideoClipArray) {
            return null;
        }

        if (clipIndex < VideoClipArray.Length
            && null != VideoClipArray[clipIndex]
        ) {
            return Instantiate(VideoClipArray[clipIndex]);
        }

        return null;
    }

    public void OnSkipTutorialButtonClicked() {
        Game.mGameRoot.HideTutorialPanel();
    }

    public void OnContinueButtonClicked() {
        int NewIndex = CurrentSlideIndex + 1;
        // An index up to MaxSlideIndex has been seen before. The next unseen slide is gated by its
        // own condition. Going past the last slide closes the panel.
        if (NewIndex <= MaxSlideIndex) {
            ShowSlide(NewIndex); // Don't apply show conditions when showing previously seen slide
        } else if (NewIndex < Slides.Count) {
            Slide NextSlide = Slides[NewIndex];
            // ShowCondition is never null, because Slide substitutes an always-true condition when
            // none is given.
            if (NextSlide.ShowCondition.CanShow()) {
                ShowSlide(NewIndex);
            } else {
                // Example: continuing from slide 4 with no railway built. Slide 5's railway
                // condition goes to the launcher, and slide 4's resume action highlights the
                // railway button.
                ClosePanelAndContinuePlaying(NewIndex);
                Slides[MaxSlideIndex].ApplyGameResumeActions();
            }
        } else {
            Game.mGameRoot.HideTutorialPanel();
        }

    }

    private void ClosePanelAndContinuePlaying(int slideIndex) {
        Game.mGameRoot.HideTutorialPanel();

        // TutorialLauncher must already be assigned; the launcher does that in its Start, right
        // after instantiating the panel.
        TutorialLauncher.SlideShowCondition = Slides[slideIndex].ShowCondition;
    }

    internal void ShowSlide(int index) {
        if (index < Slides.Count) {
            // A number button is created only for an index beyond the furthest seen. Because
            // callers here reach new slides one past MaxSlideIndex, buttons appear one per slide,
            // in order.
            if (index > MaxSlideIndex) {
                AddSlideNumberButton(index);
            }
            // Highlighting runs after a new button is added, so the new button is enlarged as
            // well.
            HighlightSlideNumber(index);

            CurrentSlideIndex = index;
            MaxSlideIndex = Mathf.Max(CurrentSlideIndex, MaxSlideIndex);

            Slide Slide = Slides[index];
            SlideText.SetKey(Slide.Text);

            // Video is used only while the player has reported no error and the slide has a clip.
            // The image then switches to VideoMaterial with no sprite. Otherwise the sprite shows
            // and the player is disabled and its clip cleared.
            if (VideoPlayerWorking
                && null != Slide.LocalizedVideoClip
                && null != Slide.LocalizedVideoClip.GetVideoClip()
            ) {
                VideoPlayer.clip = Slide.LocalizedVideoClip.GetVideoClip();
                SlideImage.material = VideoMaterial;
                SlideImage.sprite = null;
                VideoPlayer.enabled = true;
            } else {
                SlideImage.material = null;
                SlideImage.sprite = Slide.Image;
                VideoPlayer.enabled = false;
                VideoPlayer.clip = null;
            }

            // The last slide shows Finish and hides Skip. On the furthest seen slide, when the
            // next slide is conditional, the highlighted label is Start, because continuing closes
            // the panel unless that condition already holds. All other slides show Continue.
            if (index == Slides.Count - 1) {
                SkipButton.gameObject.SetActive(false);
                ContinueButtonText.SetKey(TextMessages.Tutorial.Finish.Key);
                ContinueButton.image.sprite = ButtonHighlightSprite;
            } else {
                SkipButton.gameObject.SetActive(true);
                // Slides[index + 1] exists here, because the last index is handled above.
                if (index == MaxSlideIndex && Slides[index + 1].HasShowCondition) {
                    ContinueButtonText.SetKey(TextMessages.Tutorial.Start.Key);
                    ContinueButton.image.sprite = ButtonHighlightSprite;
                } else {
                    ContinueButtonText.SetKey(TextMessages.Tutorial.Continue.Key);
                    ContinueButton.image.sprite = ButtonNormalSprite;
                }
            }
        } else {
            Debug.LogError("Invalid slide number: " + index);
        }
    }

    /// <summary>
    /// Filled once in Start; its order defines the slide indices used by the buttons, the launcher
    /// and the conditions.
    /// </summary>
    private List<Slide> Slides = new List<Slide>();

    private List<TutorialSlideNumberButtonController> SlideNumberButtons
        = new List<TutorialSlideNumberButtonController>();

    /// <summary>
    /// -1 before the first ShowSlide. ShowSlide(0) therefore adds the first number button and
    /// raises this to 0.
    /// </summary>
    private int MaxSlideIndex = -1;

    private void AddSlideNumberButton(int index) {
        GameObject ButtonGameObj = Instantiate(SlideNumberButtonPrefab, SlideNumberPanel.transform);
        TutorialSlideNumberButtonController Button = ButtonGameObj.GetComponent<TutorialSlideNumberButtonController>();
        Button.SlideIndex = index;
        Button.TutorialPanelController = this;
        SlideNumberButtons.Add(Button);
    }

    private void HighlightSlideNumber(int index) {
        foreach (TutorialSlideNumberButtonController Button in SlideNumberButtons) {
            if (Button.SlideIndex == index) {
                Button.gameObject.transform.localScale = HighlightButtonScale;
            } else {
                Button.gameObject.transform.localScale = NormalButtonScale;
            }
        }
    }

    internal void ShowNewSlide() {
        // Shows the slide just past the furthest one seen. The launcher calls it once the
        // condition handed over by ClosePanelAndContinuePlaying holds.
        ShowSlide(MaxSlideIndex + 1);
    }

    // Start is called before the first frame update
    void Start() {
        // Start runs when the panel first becomes active, so the slide list is empty until then.
        // The conditions below index civic stations 0 to 3, so at least four are needed: 0 is
        // paired with 1 and 2, and 3 is gated by ShowConditionStationActive.
        List<Station> Stations
            = Game.mGameRoot.mRailwayNetwork.mStationManager
                .CollectStations(Train.Type.Civic);

        VideoPlayer.enabled = false;
        // After a player error, the handler switches every later slide to its sprite for the
        // lifetime of this component.
        VideoPlayer.errorReceived += VideoErrorEventHandler;

        // Slides 0 to 3 have no condition and no resume actions, so Continue simply steps through
        // them.
        Slides.Add(new Slide(SlideImageArray[0], // Intro
            GetLocalizedVideoClip(0), // Intro,
            TextMessages.Tutorial.Introduction.Key,
            null,
            null));

        Slides.Add(new Slide(SlideImageArray[1], // Main control
            GetLocalizedVideoClip(1), // Main control
            TextMessages.Tutorial.MainControlButton.Key,
            null,
            null));

        Slides.Add(new Slide(SlideImageArray[2], // No route station
            GetLocalizedVideoClip(2),
            TextMessages.Tutorial.NoRouteStationButton.Key,
            null,
            null));

        Slides.Add(new Slide(SlideImageArray[3], // Camera controls
            GetLocalizedVideoClip(3),
            TextMessages.Tutorial.CameraControls.Key,
            null,
            null));

        // The resume action runs if the player leaves from this slide because slide 5's condition
        // is not met yet.
        Slides.Add(new Slide(SlideImageArray[4], // Build Railway
            GetLocalizedVideoClip(4), // Build railway
            TextMessages.Tutorial.BuildRailwayCenterToSide.Key,
            null,
            GameUtil.Array(
                new HighlightUIElementAction(Game.mGameRoot.BuildRailwayButton)
            )));

        // Slide 5 appears only after a loop route joins station 0 with station 1 or 2.
        Slides.Add(new Slide(SlideImageArray[5], // Build route
            GetLocalizedVideoClip(5), // Build route
            TextMessages.Tutorial.MakeRouteCenterToSide.Key,
            new ShowConditionOr(// show next when at least one railway is built
                new ShowConditionHasRailway(Stations[0], Stations[1]),
                new ShowConditionHasRailway(Stations[0], Stations[2])
            ),
            GameUtil.Array(
                new HighlightUIElementAction(Game.mGameRoot.MakeRouteButton)
            )));

        // Slide 6 needs a route between station 0 and station 1 or 2.
        Slides.Add(new Slide(SlideImageArray[6],
            GetLocalizedVideoClip(6),
            TextMessages.Tutorial.TrainEditorDescription.Key,
            new ShowConditionOr(// show next when at least one route is built
                new ShowConditionHasRoute(Stations[0], Stations[1]),
                new ShowConditionHasRoute(Stations[0], Stations[2])
            ),
            null));

        Slides.Add(new Slide(SlideImageArray[7],
            GetLocalizedVideoClip(7),
            TextMessages.Tutorial.StartTrainCenterToSide.Key,
            null,
            GameUtil.Array(
                new HighlightUIElementAction(Game.mGameRoot.TrainEditorButton)
            )));

        // Slide 8 needs the InGame edit mode and a train on at least one of the two routes from
        // station 0. Slide 9 needs trains on both routes.
        Slides.Add(new Slide(SlideImageArray[8],
            GetLocalizedVideoClip(8),
            TextMessages.Tutorial.BuildMakeStartOtherSide.Key,
            new ShowConditionAnd(
                new ShowConditionEditModeInGame(),
                new ShowConditionOr(// show next when at least one train runs
                    new ShowConditionHasTrain(Stations[0], Stations[1]),
                    new ShowConditionHasTrain(Stations[0], Stations[2])
                )
            ),
            null));

        Slides.Add(new Slide(SlideImageArray[9],
            GetLocalizedVideoClip(9), // "Transhipping"
            TextMessages.Tutorial.Transshipping.Key,
            new ShowConditionAnd(
                new ShowConditionEditModeInGame(),
                new ShowConditionAnd(
                    new ShowConditionHasTrain(Stations[0], Stations[1]),
                    new ShowConditionHasTrain(Stations[0], Stations[2])
                )
            ),
            null));

        // Slides 10 and 11 have no condition and follow directly.
        Slides.Add(new Slide(SlideImageArray[10],
            GetLocalizedVideoClip(10), // "Game speed controls"
            TextMessages.Tutorial.GameSpeedControls.Key,
            null,
            null));

        Slides.Add(new Slide(SlideImageArray[11],
            GetLocalizedVideoClip(11),
            TextMessages.Tutorial.WaitLastStationOpened.Key,
            null,
            null));

        // Slide 12 waits until station 3 is enabled.
        Slides.Add(new Slide(SlideImageArray[12],
            GetLocalizedVideoClip(12),
            TextMessages.Tutorial.BuildMakeStartLastStation.Key,
            new ShowConditionStationActive(Stations[3]),
            null));

        // Slide 13 needs the InGame edit mode and a train between station 3 and any of stations 0,
        // 1 or 2.
        Slides.Add(new Slide(SlideImageArray[13],
            GetLocalizedVideoClip(13),
            TextMessages.Tutorial.ListButtons.Key,
            new ShowConditionAnd(
                new ShowConditionEditModeInGame(),
                new ShowConditionOr(
                    new ShowConditionHasTrain(Stations[0], Stations[3]),
                    new ShowConditionHasTrain(Stations[1], Stations[3]),
                    new ShowConditionHasTrain(Stations[2], Stations[3])
                )
            ),
            null));

        // The closing slides 14 to 16 have no condition. The last one gets the Finish label in
        // ShowSlide.
        Slides.Add(new Slide(SlideImageArray[14],
            GetLocalizedVideoClip(14),
            TextMessages.Tutorial.UniqueAndUpgrades.Key,
            null,
            null));

        Slides.Add(new Slide(SlideImageArray[15],
            GetLocalizedVideoClip(15),
            TextMessages.Tutorial.TrainParametersDescription.Key,
            null,
            null));

        Slides.Add(new Slide(SlideImageArray[16],
            GetLocalizedVideoClip(16),
            TextMessages.Tutorial.FinalSlide.Key,
            null,
            null));

        // Shows the first slide, which creates its number button and sets MaxSlideIndex to 0.
        ShowSlide(0);
    }

    // Update is called once per frame
    void Update() {

    }

    private void OnEnable() {
        // If the prefab is instantiated active, this runs inside Instantiate before the launcher
        // assigns itself, which the null check below covers. The launcher's SetActive(false) then
        // undoes the pause through OnDisable.
        if (!Game.Paused) {
            ResumeWhenDisabled = true;
            Game.Paused = true;
        }

        if (null != TutorialLauncher) {
            TutorialLauncher.ReportTutorialPanelVisible();
        }
    }

    private void OnDisable() {
        // Resumes only a pause this panel started, and clears the flag so a repeated disable does
        // nothing.
        if (ResumeWhenDisabled) {
            ResumeWhenDisabled = false;
            Game.Paused = false;
        }
    }

    internal TutorialLauncher TutorialLauncher;

    private bool VideoPlayerWorking = true;

    private void VideoErrorEventHandler(VideoPlayer source, string message) {
        // Ignores errors from other players. The first matching error turns video off for good,
        // and the current slide is redrawn with its sprite if the panel is showing.
        if (VideoPlayer != source) {
            return;
        }

        Debug.LogError("Video player '" + source.name + "' reported error: " + message);

        VideoPlayer.enabled = false;

        VideoPlayerWorking = false;

        if (gameObject.activeSelf) {
            ShowSlide(CurrentSlideIndex);
        }
    }

    /// <summary>
    /// One slide's content. A missing condition is replaced by ShowConditionNo so callers can call
    /// CanShow without null checks. HasShowCondition records whether a real condition was given,
    /// which drives the Start label.
    /// </summary>
    internal class Slide {

        internal Slide(Sprite image, LocalizedVideoClip localizedVideoClip,
            string text, SlideShowCondition showNextCondition,
            ShowAction[] gameResumeActions
        ) {
            Image = image;
            LocalizedVideoClip = localizedVideoClip;
            Text = text;
            ShowCondition = showNextCondition;
            GameResumeActions = gameResumeActions;

            HasShowCondition = null != ShowCondition;

            if (null == ShowCondition) {
                ShowCondition = new ShowConditionNo();
            }
        }

        internal Sprite Image { get; private set; }
        internal LocalizedVideoClip LocalizedVideoClip { get; private set; }
        internal string Text { get; private set; }
        internal SlideShowCondition ShowCondition { get; private set; }
        internal bool HasShowCondition { get; private set; }

        /// <summary>
        /// Makes the slide always showable; HasShowCondition keeps its original value.
        /// </summary>
        internal void ResetCondition() {
            ShowCondition = new ShowConditionNo();
        }

        /// <summary>
        /// Null for slides without actions, in which case ApplyGameResumeActions does nothing.
        /// </summary>
        private ShowAction[] GameResumeActions;

        internal void ApplyGameResumeActions() {
            if (null == GameResumeActions) {
                return;
            }
            foreach (ShowAction Action in GameResumeActions) {
                Action.Apply();
            }
        }

        internal abstract class ShowAction {
            internal abstract void Apply();
        }

        internal class HighlightUIElementAction : ShowAction {
            private GameObject Element;
            internal HighlightUIElementAction(GameObject element) {
                Element = element;
            }
            override internal void Apply() {
                // Asks the game root to highlight the stored element when the game resumes after
                // the panel closes.
                Game.mGameRoot.HighlightUIElement(Element);
            }
        }

        internal abstract class SlideShowCondition {
            internal abstract bool CanShow();
        }

        internal class ShowConditionNo : SlideShowCondition {
            internal override bool CanShow() { return true; }
        }

        internal class ShowConditionOr : SlideShowCondition {
            private SlideShowCondition[] Conditions;

            internal ShowConditionOr(params SlideShowCondition[] conditions) {
                Conditions = conditions;
            }

            internal override bool CanShow() {
                // Stops at the first true condition; with no conditions it returns false.
                foreach (SlideShowCondition Condition in Conditions) {
                    if (Condition.CanShow()) {
                        return true;
                    }
                }
                return false;
            }
        }

        internal class ShowConditionAnd : SlideShowCondition {
            private SlideShowCondition[] Conditions;

            internal ShowConditionAnd(params SlideShowCondition[] conditions) {
                Conditions = conditions;
            }

            internal override bool CanShow() {
                // Stops at the first false condition; with no conditions it returns true.
                foreach (SlideShowCondition Condition in Conditions) {
                    if (!Condition.CanShow()) {
                        return false;
                    }
                }
                return true;
            }
        }

        internal class ShowConditionHasRoute : SlideShowCondition {
            private Station FirstStation;
            private Station SecondStation;

            internal ShowConditionHasRoute(Station first, Station second) {
                FirstStation = first;
                SecondStation = second;
            }

            internal override bool CanShow() {
                return Game.mGameRoot.mRailwayNetwork.mStationManager
                    .HasRoute(FirstStation, SecondStation);
            }
        }

        internal class ShowConditionHasRailway : SlideShowCondition {
            private Station FirstStation;
            private Station SecondStation;

            internal ShowConditionHasRailway(Station first, Station second) {
                FirstStation = first;
                SecondStation = second;
            }

            internal override bool CanShow() {
                // True if any point of the first station and any point of the second are joined by
                // a loop route. Every pair is tried, so cost grows with the product of the two
                // point counts.
                foreach (PathGrid.Point P1 in FirstStation.Points) {
                    foreach (PathGrid.Point P2 in SecondStation.Points) {
                        if (Game.mGameRoot.mRailwayNetwork.GetRouteBuilder()
                            .HasLoopRoute(P1.GetArrayCoord(), P2.GetArrayCoord())
                        ) {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        internal class ShowConditionHasTrain : SlideShowCondition {
            private Station FirstStation;
            private Station SecondStation;

            internal ShowConditionHasTrain(Station first, Station second) {
                FirstStation = first;
                SecondStation = second;
            }

            internal override bool CanShow() {
                HashSet<Route> Routes = Game.mGameRoot.mRailwayNetwork.mStationManager
                    .GetRoutes(FirstStation, SecondStation);

                // True as soon as any route between the two stations has at least one train. An
                // empty route set gives false.
                foreach (Route Route in Routes) {
                    if (Game.mTrainManager.GetTrainCount(Route) > 0) {
                        return true;
                    }
                }
                return false;
            }
        }

        internal class ShowConditionEditModeInGame : SlideShowCondition {
            internal override bool CanShow() { return Game.mGameRoot.GetEditMode() == GameRoot.EditMode.InGame; }
        }

        internal class ShowConditionStationActive : SlideShowCondition {
            private Station Station;

            internal ShowConditionStationActive(Station station) {
                Station = station;
            }
            /// <summary>
            /// Tracks the station's Enabled flag on each poll, so the condition turns true when the
            /// station is enabled.
            /// </summary>
            internal override bool CanShow() { return Station.Enabled; }
        }
    }
}
