/*
 * Drives level one of the game in Relax mode through text commands sent to a test host, and checks
 * the camera controller. The tests cover keyboard panning, rotation, wheel and button zoom, the
 * camera-speed setting, jumping to a station, following a train, clamping of the target to the
 * level, and wheel input going to an open panel first. Each test starts its own host through
 * Level. Run sends lines one at a time in order, so each line sees the state left by the earlier
 * ones, including the time that wait lines let pass. Target and Distance read live state on every
 * access, so a test stores a value before a command when it needs to compare against it later.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class CameraTests
{
    /// Level 1 in Relax mode (no tutorial), the mode's panel closed.
    static HostSession Level()
    {
        var host = TestHost.Start();
        // Relax mode is toggled on before the level button is clicked, so the level starts in that
        // mode.
        Run(host, "call MainMenuController.CampaignButtonPressed", "toggle RelaxMode1 on", "click LevelButton1", "key press Escape");
        return host;
    }

    static void Run(HostSession host, params string[] lines)
    {
        foreach (var l in lines) host.Execute(l);
    }

    static CameraController Controller => Game.mGameRoot.CameraController;
    static Vector3 Target => Controller.transform.position;
    /// <summary>
    /// Negates the main camera's local z, so a camera placed at negative local z reads as a
    /// positive distance that shrinks as it zooms in.
    /// </summary>
    static float Distance => -Camera.main.transform.localPosition.z;

    /// A loop through Civic0, a route on it and a train of a locomotive and a wagon (as host/examples/camera.txt builds them).
    static Train PlaceTrain(HostSession host)
    {
        Run(host, "call GameRoot.OnRailwayButtonClick");
        // The first and last grid points are the same, so the track closes into a loop; the
        // route's points below also end where they start.
        foreach (var p in new[] { "13 20", "27 20", "29 18", "29 17", "27 15", "13 15", "11 17", "11 18", "13 20" }) Run(host, "mouse grid " + p, "mouse click 0");
        Run(host, "call GameRoot.OnRouteButtonClick");
        foreach (var p in new[] { "16 20", "29 17", "20 15", "11 18", "16 20" }) Run(host, "mouse grid " + p, "mouse click 0");
        // The locomotive and then the wagon are each placed at the same grid point, and the second
        // click on the editor button closes the train editor.
        Run(host, "call GameRoot.OnTrainEditorButtonClick", "call LocomotiveBasicButton:LocoWagonButtonController.OnButtonClick", "mouse grid 24 20", "mouse click 0",
            "call WagonPassengerButton:LocoWagonButtonController.OnButtonClick", "mouse grid 24 20", "mouse click 0", "call GameRoot.OnTrainEditorButtonClick");
        // Single throws unless exactly one train exists, so a failed placement fails here.
        return Game.mTrainManager.Trains.Single();
    }

    static void AssertOver(Vector3 point)
    {
        // Only x and z are compared, to one decimal place, so the target's height is not checked.
        Assert.Equal(point.x, Target.x, 1);
        Assert.Equal(point.z, Target.z, 1);
    }

    [Fact]
    public void KeysWheelButtonsSettingsStationListAndFollowMoveTheCamera()
    {
        var host = Level();
        Run(host, "key down W", "wait 0.5", "key up W");
        // The z reached after the move is taken as the length of one half-second step, which
        // counts the start as z 0.
        float step = Target.z;
        Assert.True(step > 50);
        Run(host, "key press Q", "wait 2");
        // After Q, the camera's world yaw must settle at 30 degrees within two seconds.
        Assert.Equal(30, Camera.main.transform.rotation.eulerAngles.y, 1);
        Run(host, "click ResetRotationButton", "wait 2");
        Assert.Equal(0, Camera.main.transform.rotation.eulerAngles.y % 360, 1);
        float distance = Distance;
        Run(host, "wheel 1", "wait 1");
        // One wheel notch must bring the camera more than 30 units closer.
        Assert.True(Distance < distance - 30);
        Run(host, "click ZoomOutButton", "wait 1");
        // One press of the zoom-out button must undo exactly one wheel notch.
        Assert.Equal(distance, Distance, 1);

        // At camera speed 2 from the settings, the same half second back goes twice as far.
        Run(host, "click MenuButton", "click SettingsButton", "slider CameraSpeedSlider 2", "click SettingsButton", "click ResumeButton");
        float z = Target.z;
        Run(host, "key down S", "wait 0.5", "key up S");
        Assert.Equal(z - 2 * step, Target.z, 1);

        Run(host, "call GameRoot.OnStationListButtonClick", "click CivicStationListElement(Clone)", "wait 2");
        AssertOver(Game.mGameRoot.mRailwayNetwork.mStationManager.CollectStations(Train.Type.Civic)[0].Position3D);

        var train = PlaceTrain(host);
        // After a click at a world point and a pointer move to the screen center, turning
        // FollowToggle on must make the controller follow the placed train and bring the target
        // over it.
        Run(host, "mouse world 53 2 0", "mouse click 0", "mouse screen 960 540", "toggle FollowToggle on", "wait 2");
        Assert.Same(train, Controller.FollowedTrain);
        AssertOver(train.GetCenterOfMass());
        Vector3 before = train.GetCenterOfMass();
        Run(host, "wait 2");
        // The train must move more than 20 units in two seconds, and the target must still be over
        // its center of mass.
        Assert.True((train.GetCenterOfMass() - before).magnitude > 20);
        AssertOver(train.GetCenterOfMass());
        // A move key ends the follow; the train goes on without the camera.
        Run(host, "key press W", "wait 1");
        Assert.Null(Controller.FollowedTrain);
        Vector3 left = Target;
        Run(host, "wait 1");
        // Once the follow has ended, the target must not move at all while the train goes on.
        Assert.Equal(left, Target);
    }

    [Fact]
    public void TheTargetStaysInsideTheLevelAndItsAreaShrinksHigherUp()
    {
        var host = Level();
        float half = Game.mGameRoot.mRailwayNetwork.GetLevelHalfSize().x;
        Run(host, "key down D", "wait 3", "key up D");
        // Holding D for three seconds pushes the target against the right edge, where it must stop
        // at exactly half the level width.
        Assert.Equal(half, Target.x, 2);
        Run(host, "key down A", "wait 5", "key up A");
        // Five seconds of A are enough to cross the whole width and stop at the left edge.
        Assert.Equal(-half, Target.x, 2);
        // One step out (height 0.6; full area up to 0.28): the bound is half x lerp(1, 0.5, 0.32 / 0.72); at the top, half x 0.5.
        Run(host, "wheel -1", "wait 1");
        // Worked number: 0.32 / 0.72 is about 0.444, and lerp(1, 0.5, 0.444) is about 0.778, so
        // the target must be pulled in to about 0.778 times the half size.
        Assert.Equal(-half * Mathf.Lerp(1, 0.5f, 0.32f / 0.72f), Target.x, 2);
        Run(host, "wheel -1", "wait 1");
        // The second notch out reaches the top, where the bound is exactly half of the half size.
        Assert.Equal(-half * 0.5f, Target.x, 2);
    }

    [Fact]
    public void TheWheelGoesToAnOpenPanelWithHigherInputPriority()
    {
        var host = Level();
        float distance = Distance;
        // While the route select panel is open, neither the wheel nor the zoom-in button may
        // change the camera distance.
        Run(host, "call GameRoot.ShowRouteSelectPanel true", "wheel 1", "wait 1", "click ZoomInButton", "wait 1");
        Assert.Equal(distance, Distance);
        Run(host, "call GameRoot.ShowRouteSelectPanel false", "wheel 1", "wait 1");
        // With the panel closed again, the same wheel notch zooms the camera as usual.
        Assert.True(Distance < distance - 30);
    }
}
