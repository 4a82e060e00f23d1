/*
 * Drives a top-down camera rig made of three objects: a ground-level target, a rotation pivot that
 * sets yaw and pitch, and a camera pushed back along its local z by TargetDistance. One of three
 * nested behaviours owns target position and distance at a time: free user control, a timed zoom
 * flight, or following a train. SetBehaviour switches between them, and the zoom and follow
 * behaviours hand control back when they finish. Each unpaused frame, Update reads mouse state,
 * runs the active behaviour, then applies stepped yaw rotation from keys or GUI buttons. It then
 * clears the one-frame GUI flags. Reset must run before the first Update, because it creates the
 * behaviours and activates the first one.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using static MathUtil.Interpolation;

class CameraController : MonoBehaviour
{
	private UserControlledBehaviour ControlledBehaviour;
	private ZoomBehaviour ZoomingBehaviour;
	private FollowBehaviour FollowingBehaviour;
	private Behaviour CurrentBehaviour = null;

	[SerializeField]
	GameObject CameraTarget;
	[SerializeField]
	GameObject CameraRotation;
	[SerializeField]
	Camera Camera;
	[SerializeField]
	RailwayNetwork mRailwayNetwork;

	/// <summary>
	/// Zoom steps as factors between MinTargetDistance and MaxTargetDistance, nearest first. With
	/// the defaults, index 2 gives 0.28, so the distance is 100 + 0.28 * 200 = 156.
	/// </summary>
	private float[] CameraHeightControlPoints = new float[] {0f, 0.12f, 0.28f, 0.6f, 1f};
	private int InitialCameraHeightControlPoint = 2;
	private int ZoomStationHeightControlPoint = 2;
	private int FollowTrainHeightControlPoint = 1;
	private int FollowTrainMaxHeightControlPoint = 2;
	private int CurrentCameraHeightControlPoint;
	internal float CameraHeightMinInterpolationTime = 0.8f;
	float CameraZoomSpeedFactor = 0.5f;

	/// <summary>
	/// The camera's distance to the target ranges over these bounds. A factor of 0 maps to the
	/// minimum and 1 to the maximum.
	/// </summary>
	internal float MinTargetDistance = 100;
	internal float MaxTargetDistance = 300;
	/// <summary>
	/// Camera pitch in degrees, blended from the first value at the nearest distance to the second
	/// at the farthest.
	/// </summary>
	float GroundAngleMinHeight = 50;
	float GroundAngleMaxHeight = 60;

	/// <summary>
	/// Scale on the level half-size for the area the target may occupy at the highest zoom factor.
	/// See GetHeightConstraintPosition.
	/// </summary>
	float TargetMoveAreaFactorMaxDistance = 0.1f;
	float TargetDistance = 200;

	/// <summary>
	/// Yaw is snapped to RotationNumPartitions evenly spaced angles. CurrentCameraUpAngle is the
	/// live, unnormalised yaw, and DestinationCameraUpAnglePoint indexes RotationDestAngles.
	/// </summary>
	float CurrentCameraUpAngle = 0;
	int DestinationCameraUpAnglePoint = 0;
	float[] RotationDestAngles;
	/// <summary>
	/// Per-frame rotation request: +1, -1 or 0. It is cleared at the end of UpdateCameraRotation,
	/// so it reflects only the current frame's input.
	/// </summary>
	int NewCameraUpRotation;
	/// <summary>
	/// Direction of the rotation in progress, +1, -1 or 0 when still.
	/// </summary>
	int CurrentCameraUpRotation = 0;
	bool ResetCameraUpRotation;


	enum RotationState { Acceleration, Deceleration, Still };
	RotationState CameraRotationState = RotationState.Still;

	/// <summary>
	/// With 12 partitions the destination angles are 0, 30, 60 ... 330 degrees.
	/// </summary>
	int RotationNumPartitions = 12;
	float CurrentCameraRotationSpeed;
	float MaxCameraRotationSpeed = 55;
	float MinCameraRotationSpeed = 3;
	/// <summary>
	/// Rotation speed in degrees per second is clamped between the min and max speed. It changes at
	/// this rate in degrees per second squared.
	/// </summary>
	float CameraRotationAcceleration = 120;

	internal event CameraBehaviourChangeHandler ChangeBehaviourEvent;
	internal delegate void CameraBehaviourChangeHandler();

	/// <summary>
	/// Ground-plane hits of the four screen corners, refreshed every frame by UpdateCornerPoints.
	/// </summary>
	Vector3[] CornerCoords3 = new Vector3[4];
	Plane ZeroPlane = new Plane(Vector3.up, Vector3.zero);

	internal Train FollowedTrain { get; private set; }

	/// <summary>
	/// Zoom speed in distance units per second. With the defaults it is (300 - 100) * 0.5 = 100.
	/// </summary>
	internal float CameraMaxSpeed {  get { return (MaxTargetDistance - MinTargetDistance) * CameraZoomSpeedFactor; } }

	#region Camera rotation
	/// <summary>
	/// Maps an angle into 0..360. Negative values wrap, so -30 gives 330, while exactly 360 stays
	/// 360.
	/// </summary>
	float NormalizeRotationAngle(float angle)
	{
		if(angle > 360)
			return angle % 360;
		else if(angle < 0)
			return 360 + angle % 360;

		return angle;
	}

	/// <summary>
	/// Angle covered while accelerating from rest to the maximum speed, which is also the angle
	/// needed to stop from it. With the defaults: 55 / 120 ≈ 0.458 s, and 120 * 0.458² / 2 ≈ 12.6
	/// degrees.
	/// </summary>
	float AccelerationDistance()
	{
		float accelerationTime = MaxCameraRotationSpeed / CameraRotationAcceleration;
		return CameraRotationAcceleration * accelerationTime * accelerationTime / 2;
	}
	
	/// <summary>
	/// Shortest arc between two angles in 0..360. For 350 and 10, the direct gap is 340 and the
	/// wrapped gap is 20, so the result is 20.
	/// </summary>
	float AngleDistance(float angle1, float angle2)
	{
		float minAngle = Mathf.Min(angle1, angle2);
		float maxAngle = Mathf.Max(angle1, angle2);
		float distance1 = maxAngle - minAngle;
		float distance2 = 360 - maxAngle + minAngle;

		return Mathf.Min(distance1, distance2);
	}

	/// <summary>
	/// Returns +1 or -1 for the direction of the shorter arc from source to dest, and 0 when they
	/// are equal. For source 350 and dest 0, the wrapped path of 10 beats 350, so it returns +1 and
	/// crosses 360. When both paths are 180, the result is +1 if source &gt; dest and -1 otherwise.
	/// </summary>
	int AngleDirection(float source, float dest)
	{
		if(source == dest)
			return 0;
		else if(source > dest)
		{
			float distance1 = source - dest;
			float distance2 = dest + (360 - source);

			if(distance1 < distance2)
				return -1;	//dekreasing angle
			else
				return 1;	//increasing angle
		}
		else
		{
			float distance1 = dest - source;
			float distance2 = source + (360 - dest);

			if(distance1 < distance2)
				return 1;	//increasing angle
			else
				return -1;	//dekreasing angle
		}
	}

	/// <summary>
	/// Steps the destination index with wrap-around. Callers pass -1, 0 or +1: +1 from index 11
	/// gives 0, and -1 from 0 gives 11.
	/// </summary>
	void ChangeDestinationCameraUpAngle(int delta)
	{
		DestinationCameraUpAnglePoint += delta;
		
		if(DestinationCameraUpAnglePoint >= RotationNumPartitions)
			DestinationCameraUpAnglePoint = 0;
		if(DestinationCameraUpAnglePoint < 0)
			DestinationCameraUpAnglePoint = RotationNumPartitions - 1;
	}

	float DestinationCameraUpAngle
	{
		get
		{
			return RotationDestAngles[DestinationCameraUpAnglePoint];
		}
	}
	#endregion

	/// <summary>
	/// Stops the old behaviour before starting the new one. Re-selecting the active behaviour stops
	/// and restarts it. Listeners are notified after the switch.
	/// </summary>
	void SetBehaviour(Behaviour behaviour)
	{
		if (CurrentBehaviour != null)
			CurrentBehaviour.Stop();

		CurrentBehaviour = behaviour;	
		CurrentBehaviour.Start();

		if (ChangeBehaviourEvent != null)
			ChangeBehaviourEvent.Invoke();
	}	

	#region Public interface
	/// <summary>
	/// Clearing FollowedTrain here keeps it null whenever the user-controlled behaviour is active.
	/// </summary>
	internal void SetControlledBehaviour()
	{
		FollowedTrain = null;
		SetBehaviour(ControlledBehaviour);
	}

	internal void Zoom(Vector3 targetPosition)
	{
		Zoom(targetPosition, ZoomStationHeightControlPoint);
	}

	/// <summary>
	/// SetBehaviour must come before behaviour.Zoom. Stop clears the Zooming flag, so re-zooming
	/// while a zoom is active would otherwise cancel the new flight, and the next Update would drop
	/// back to user control.
	/// </summary>
	void Zoom(Vector3 targetPosition, int heightControlPoint)
	{
		FollowedTrain = null;

		ZoomBehaviour behaviour = ZoomingBehaviour;

		SetBehaviour(behaviour);
		behaviour.Zoom(new Position3ProviderVector3HeightConstraint(targetPosition, this, CameraHeightControlPoints[heightControlPoint]), heightControlPoint);
	}

	/// <summary>
	/// Zooms to a point ahead of the centre along the current yaw. With yaw 0 and a level half-size
	/// z of 300, the target is (0, 0, -99).
	/// </summary>
	void ZoomCenter()
	{
		Vector3 forward = new Vector3(0, 0, -1);
		Quaternion rotation = Quaternion.Euler(0, CurrentCameraUpAngle, 0);

		forward = rotation * forward;

		float forwardDistance = mRailwayNetwork.GetLevelHalfSize().z * 0.33f;
		Vector3 distance = forward * forwardDistance;

		// Never zooms closer than the station step, but keeps the current step if it is farther
		// out.
		Zoom(distance, Mathf.Max(ZoomStationHeightControlPoint, CurrentCameraHeightControlPoint));
	}

	/// <summary>
	/// As in Zoom, the behaviour is activated before Follow starts its zoom flight, so Stop cannot
	/// cancel it.
	/// </summary>
	internal void Follow(Train train)
	{
		FollowedTrain = train;

		FollowBehaviour behaviour = FollowingBehaviour;

		SetBehaviour(behaviour);
		behaviour.Follow(new Position3ProviderTrainHeightConstraint(train, this, CameraHeightControlPoints[FollowTrainHeightControlPoint]), FollowTrainHeightControlPoint);
	}

	/// <summary>
	/// Only releases the train. FollowBehaviour keeps control until its pending zoom and distance
	/// interpolation finish, and then hands back to user control.
	/// </summary>
	internal void StopFollow()
	{
		FollowedTrain = null;
		FollowingBehaviour.StopFollow();
	}

	/// <summary>
	/// Rebuilds rotation angles and behaviours, then applies level parameters if present.
	/// Behaviours are recreated, so any state from a previous level is discarded. It must run
	/// before Update, which assumes CurrentBehaviour is set.
	/// </summary>
	internal void Reset()
	{
		CameraControllerParameters paramComponent = Game.LevelSetup.GetComponent<CameraControllerParameters>();

		// Without the level's parameters the camera is still set up, with its own default values.
		if(paramComponent == null)
		{
			Debug.LogError("Failed to set level paremeters for camera. No component CameraControllerParameters. Setting default. Level number: " + LevelLoader.LevelNumber);
		}

		// 360 / RotationNumPartitions is integer division, so the angles are whole degrees.
		RotationDestAngles = new float[RotationNumPartitions];
		for(int i = 0; i != RotationNumPartitions; i++)
			RotationDestAngles[i] = i * (360/RotationNumPartitions);

		// These values must be copied after the behaviours are created, because
		// ControlledBehaviour receives its speed fields from the parameters.
		ControlledBehaviour = new UserControlledBehaviour(this);
		ZoomingBehaviour = new ZoomBehaviour(this);
		FollowingBehaviour = new FollowBehaviour(this);

		if(paramComponent != null)
		{
			ControlledBehaviour.CameraSpeedMinHeight = paramComponent.CameraSpeedMinHeight;
			ControlledBehaviour.CameraSpeedMaxHeight = paramComponent.CameraSpeedMaxHeight;
			CameraZoomSpeedFactor = paramComponent.CameraZoomSpeedFactor;
			MinTargetDistance = paramComponent.MinTargetDistance;
			MaxTargetDistance = paramComponent.MaxTargetDistance;
			TargetMoveAreaFactorMaxDistance = paramComponent.TargetMoveAreaFactorMaxDistance;
		}

		Game.Input.AddHandlerPriority(Game.GameInput.CameraController);
		CurrentCameraHeightControlPoint = InitialCameraHeightControlPoint;

		SetBehaviour(ControlledBehaviour);
	}

	/// <summary>
	/// A middle-button release that happens while the app is unfocused or paused would not be seen.
	/// Clearing the flag stops a drag from sticking on.
	/// </summary>
	void OnApplicationFocus(bool focus)
	{
		if(!focus)
			MiddleButtonPressed = false;

		ResetInput();
	}

	void OnApplicationPause(bool pause)
	{
		if(pause)
			MiddleButtonPressed = false;

		ResetInput();
	}

	void Start()
	{

	}

	/// <summary>
	/// Uses unscaled time, so the camera moves at the same rate regardless of the game's time
	/// scale.
	/// </summary>
	void Update()
	{
		// GUI clicks made while paused are discarded instead of being applied after unpausing.
		if (Game.Paused)
		{
			ResetInput();
			return;
		}

		// Runs before the behaviour update, so drag handling sees this frame's middle-button
		// state.
		ProcessMouseInput();

		CurrentBehaviour.Update(Time.unscaledDeltaTime);

		// Runs after the behaviour update. ZoomCenter may switch behaviour, and the new one is
		// first updated next frame.
		ProcessKeyInput();
		UpdateCameraRotation(Time.unscaledDeltaTime);
		UpdateCornerPoints();

		// Clears the GUI flags, so each button press acts for exactly one frame.
		ResetInput();
	}
	#endregion

	#region Input processing methods and variables
	/// <summary>
	/// A press only starts a drag when the pointer is not over UI. A release always ends it.
	/// </summary>
	void ProcessMouseInput()
	{	
		if (Input.GetMouseButtonDown(MIDDLE_MOUSE_BUTTON) && !EventSystem.current.IsPointerOverGameObject())
		{
			MiddleButtonPressed = true;
		}
		if (Input.GetMouseButtonUp(MIDDLE_MOUSE_BUTTON))
		{
			MiddleButtonPressed = false;
		}
	}

	/// <summary>
	/// Holding Q gives +1 and E gives -1; holding both gives 0. GUI rotate buttons override the
	/// keys, and Z or the GUI reset button requests a return to angle index 0.
	/// </summary>
	void ProcessKeyInput()
	{
		if(Input.GetKey(KeyCode.Q))
			NewCameraUpRotation++;

		if(Input.GetKey(KeyCode.E))
			NewCameraUpRotation--;

		if(Input.GetKey(KeyCode.Z))
			ResetCameraUpRotation = true;

		if(!Input.GetKey(KeyCode.Q) && !Input.GetKey(KeyCode.E))
			NewCameraUpRotation = 0;

		if(!Input.GetKey(KeyCode.Z))
			ResetCameraUpRotation = false;

		//GUI events
		if (RotateCameraDelta != 0)
			NewCameraUpRotation = RotateCameraDelta;
		
		// Only sets the reset request, never clears it, so a held Z still counts.
		if(ResetRotationFlag)
			ResetCameraUpRotation = ResetRotationFlag;

		// Only applies under user control. Once the zoom behaviour takes over, holding C does not
		// restart the flight each frame.
		if(Input.GetKey(KeyCode.C) && CurrentBehaviour == ControlledBehaviour)
			ZoomCenter();
	}

	/// <summary>
	/// State machine for yaw. From Still, a rotation request moves the destination one partition
	/// and accelerates. Within AccelerationDistance of the destination, it either extends the
	/// destination by one more partition while the same direction is still held, or starts
	/// decelerating. Overshooting the destination snaps to it and stops.
	/// </summary>
	void UpdateCameraRotation(float deltaTime)
	{
		if(CameraRotationState == RotationState.Still)
		{
			if(NewCameraUpRotation != 0)
			{
				CameraRotationState = RotationState.Acceleration;
				CurrentCameraUpRotation = NewCameraUpRotation;
				ChangeDestinationCameraUpAngle(NewCameraUpRotation);
			}
			else if(ResetCameraUpRotation && DestinationCameraUpAnglePoint != 0)
			{
				CameraRotationState = RotationState.Acceleration;
				DestinationCameraUpAnglePoint = 0;
				CurrentCameraUpRotation = AngleDirection(CurrentCameraUpAngle, DestinationCameraUpAngle);
			}
		}

		if(CameraRotationState == RotationState.Acceleration)
		{
			CurrentCameraRotationSpeed += CameraRotationAcceleration * deltaTime;
			CurrentCameraRotationSpeed = Mathf.Clamp(CurrentCameraRotationSpeed, MinCameraRotationSpeed, MaxCameraRotationSpeed);
			CurrentCameraUpAngle += CurrentCameraUpRotation * CurrentCameraRotationSpeed * deltaTime;

			// Once the remaining arc is no longer than the stopping distance, the camera must
			// begin slowing or it would overshoot past the snap.
			if(AngleDistance(NormalizeRotationAngle(CurrentCameraUpAngle), DestinationCameraUpAngle) <= AccelerationDistance())
			{
				if(NewCameraUpRotation != CurrentCameraUpRotation)
				{
					CameraRotationState = RotationState.Deceleration;
				}
				else
				{
					ChangeDestinationCameraUpAngle(CurrentCameraUpRotation);
				}
			}
			
			// The direction to the destination flips after crossing it, which signals arrival. The
			// angle is then snapped exactly to the partition angle.
			if(AngleDirection(NormalizeRotationAngle(CurrentCameraUpAngle), DestinationCameraUpAngle) != CurrentCameraUpRotation)
			{
				CameraRotationState = RotationState.Still;
				CurrentCameraUpAngle = DestinationCameraUpAngle;
				CurrentCameraUpRotation = 0;
			}
		}
		else if(CameraRotationState == RotationState.Deceleration)
		{
			CurrentCameraRotationSpeed -= CameraRotationAcceleration * deltaTime;
			CurrentCameraRotationSpeed = Mathf.Clamp(CurrentCameraRotationSpeed, MinCameraRotationSpeed, MaxCameraRotationSpeed);
			CurrentCameraUpAngle += CurrentCameraUpRotation * CurrentCameraRotationSpeed * deltaTime;

			// Arrival ends the rotation, while a fresh request in the same direction extends the
			// destination and accelerates again.
			if(AngleDirection(NormalizeRotationAngle(CurrentCameraUpAngle), DestinationCameraUpAngle) != CurrentCameraUpRotation)
			{
				CameraRotationState = RotationState.Still;
				CurrentCameraUpAngle = DestinationCameraUpAngle;
				CurrentCameraUpRotation = 0;
			}
			else if(NewCameraUpRotation == CurrentCameraUpRotation)
			{
				ChangeDestinationCameraUpAngle(CurrentCameraUpRotation);
				CameraRotationState = RotationState.Acceleration;
			}
		}

		// Pitch follows distance. At a TargetDistance of 200 with bounds 100..300, the factor is
		// 0.5, so the pitch is 55 degrees.
		float camUpAngle = Mathf.Lerp(GroundAngleMinHeight, GroundAngleMaxHeight, GetHeightFactor(TargetDistance));
		CameraRotation.transform.rotation = Quaternion.Euler(camUpAngle, CurrentCameraUpAngle, 0);

		NewCameraUpRotation = 0;
		ResetCameraUpRotation = false;
	}

	/// <summary>
	/// Projects the four screen corners onto the y = 0 ground plane. If a ray misses the plane,
	/// distance is 0 and the corner falls back to the ray origin.
	/// </summary>
	void UpdateCornerPoints()
	{
		Ray ray;
		float distance;

		// Corner order is bottom-left, bottom-right, top-left, top-right, since screen y grows
		// upward.
		ray = Camera.ScreenPointToRay(new Vector3(0, 0, 0));
		ZeroPlane.Raycast(ray, out distance);
		CornerCoords3[0] = ray.origin + ray.direction * distance;

		ray = Camera.ScreenPointToRay(new Vector3(Camera.pixelWidth, 0, 0));
		ZeroPlane.Raycast(ray, out distance);
		CornerCoords3[1] = ray.origin + ray.direction * distance;

		ray = Camera.ScreenPointToRay(new Vector3(0, Camera.pixelHeight, 0));
		ZeroPlane.Raycast(ray, out distance);
		CornerCoords3[2] = ray.origin + ray.direction * distance;

		ray = Camera.ScreenPointToRay(new Vector3(Camera.pixelWidth, Camera.pixelHeight, 0));
		ZeroPlane.Raycast(ray, out distance);
		CornerCoords3[3] = ray.origin + ray.direction * distance;
	}

	/// <summary>
	/// Inverse of the Lerp used for TargetDistance, and it is not clamped: with bounds 100..300,
	/// 200 gives 0.5 and 350 gives 1.25.
	/// </summary>
	float GetHeightFactor(float height)
	{
		return (height - MinTargetDistance) / (MaxTargetDistance - MinTargetDistance);
	}

	/// <summary>
	/// Takes a height factor from 0 to 1, not a distance. Up to the factor at
	/// FollowTrainMaxHeightControlPoint (0.28), the full level half-size is allowed. Above it, the
	/// bound shrinks toward TargetMoveAreaFactorMaxDistance, so a factor of 0.64 gives a blend of
	/// 0.5 and a scale of 0.55 with the defaults.
	/// </summary>
	internal Vector3 GetHeightConstraintPosition(Vector3 position, float height)
	{
		float threshold = CameraHeightControlPoints[FollowTrainMaxHeightControlPoint];
		float factor = Mathf.Clamp01((height - threshold) / (1 - threshold));

		var max = mRailwayNetwork.GetLevelHalfSize() * Mathf.Lerp(1, TargetMoveAreaFactorMaxDistance, factor);

		return MathUtil.Clamp(position, -max, max);
	}

	internal int ZoomViewDelta { get; private set; }

	const int MIDDLE_MOUSE_BUTTON = 2;

	bool MiddleButtonPressed = false;

	/// <summary>
	/// Clears only the GUI-driven one-frame inputs. Key and wheel state are read fresh from Input
	/// each frame.
	/// </summary>
	void ResetInput()
	{
		ZoomViewDelta = 0;
		RotateCameraDelta = 0;
		ResetRotationFlag = false;
	}
	#endregion

	#region GUI Events
	/// <summary>
	/// Set by the GUI methods below and consumed within the same frame by ProcessKeyInput or the
	/// behaviours' zoom handling.
	/// </summary>
	int RotateCameraDelta;
	bool ResetRotationFlag;
	
	/// <summary>
	/// ZoomIn lowers the height step index, bringing the camera closer, and ZoomOut raises it.
	/// </summary>
	internal void ZoomIn() { ZoomViewDelta = 1; }
	internal void ZoomOut() { ZoomViewDelta = -1; }
	
	internal void RotateLeft() { RotateCameraDelta = 1; }
	internal void RotateRight() { RotateCameraDelta = -1; }
	internal void ResetRotation() { ResetRotationFlag = true; }
	#endregion

	#region Behaviours

	/// <summary>
	/// Start runs on activation and Stop on deactivation, both via SetBehaviour. Update runs every
	/// unpaused frame.
	/// </summary>
	internal abstract class Behaviour
	{
		protected CameraController Controller;

		internal abstract void Update(float timeDelta);
		internal abstract void Start();
		internal abstract void Stop();

		protected Behaviour(CameraController controller)
		{
			Controller = controller;
		}
	}

	/// <summary>
	/// Free camera control: panning by keys, screen-edge scrolling or middle-button drag, and
	/// stepped zoom by wheel or GUI that eases toward the cursor when zooming in.
	/// </summary>
	internal class UserControlledBehaviour : Behaviour
	{
		/// <summary>
		/// Key-driven movement is -1, 0 or +1 per axis. Edge scrolling fills the Mouse fields and
		/// is used only on an axis with no key held.
		/// </summary>
		int MoveFront = 0;
		int MoveSide = 0;
		int MouseMoveFront = 0;
		int MouseMoveSide = 0;

		/// <summary>
		/// World-space offset from the latest middle-button drag. It is consumed and zeroed in
		/// UpdateCameraTargetPosition.
		/// </summary>
		Vector3 CameraMoveDrag;

		/// <summary>
		/// Start and end targets for zooming toward the cursor. They are blended by the distance
		/// interpolator's progress while NeedZoomTargetInterpolation is set.
		/// </summary>
		Vector3 NewCameraTargetPosition = Vector3.zero;
		Vector3 OldCameraTargetPosition = Vector3.zero;

		bool NeedZoomTargetInterpolation = false;

		int TargetDistanceDelta;
		float CameraSpeed;
		float TargetDistanceFactor;

		int ScreenBorderSize = 3;
		int BorderSizeAroundWindow = 12;
			
		internal float CameraSpeedMinHeight = 100;
		internal float CameraSpeedMaxHeight = 200;

		LinearInterpolator mTargetDistanceFactorInterpolator = new LinearInterpolator();

		Vector3 PreviousMousePosition;

		internal UserControlledBehaviour(CameraController controller)
			: base(controller)
		{ }

		internal override void Update(float timeDelta)
		{
			ProcessKeyInput();
			ProcessMouseInput();
			mTargetDistanceFactorInterpolator.Update(Time.unscaledDeltaTime);

			UpdateCameraTargetDistance();
			UpdateCameraLocalPositionAndSpeed();
			UpdateCameraTargetPosition(Time.unscaledDeltaTime);	
		}

		/// <summary>
		/// Resetting the interpolator to the current step's factor resumes that height without
		/// easing. Storing the mouse position stops the first drag frame from jumping by stale
		/// movement.
		/// </summary>
		internal override void Start()
		{
			mTargetDistanceFactorInterpolator.Reset(Controller.CameraHeightControlPoints[Controller.CurrentCameraHeightControlPoint]);
			PreviousMousePosition = Input.mousePosition;

			CameraMoveDrag = Vector3.zero;
		}
		internal override void Stop()
		{
			NeedZoomTargetInterpolation = false;
		}

		void UpdateCameraTargetDistance()
		{
			TargetDistanceFactor = mTargetDistanceFactorInterpolator.Value;
			Controller.TargetDistance = Mathf.Lerp(Controller.MinTargetDistance, Controller.MaxTargetDistance, TargetDistanceFactor);
		}

		void UpdateCameraLocalPositionAndSpeed()
		{
			Controller.Camera.transform.localPosition = new Vector3(0, 0, -Controller.TargetDistance);

			// Pan speed grows with distance. A factor of 0.28 gives 100 + 0.28 * 100 = 128 before
			// the global speed factor.
			CameraSpeed = Mathf.Lerp(CameraSpeedMinHeight, CameraSpeedMaxHeight, TargetDistanceFactor);
			CameraSpeed *= GameGlobals.CameraSpeedFactor;
		}

		void UpdateCameraTargetPosition(float deltaTime)
		{
			Vector3 positionDelta;

			// A drag takes precedence over keys and edge scrolling.
			if (Controller.MiddleButtonPressed)
			{
				positionDelta = CameraMoveDrag;
				CameraMoveDrag = Vector3.zero;
			}
			else
			{
				int moveFront = MoveFront == 0 && MouseMoveFront != 0 ? MouseMoveFront : MoveFront;
				int moveSide = MoveSide == 0 && MouseMoveSide != 0 ? MouseMoveSide : MoveSide;

				Vector3 position = new Vector3(moveSide * CameraSpeed * deltaTime, 0, moveFront * CameraSpeed * deltaTime);
				// Movement is rotated by the yaw, so forward stays forward on screen, and negated
				// because MoveFront is -1 for W.
				position = Quaternion.AngleAxis(Controller.CurrentCameraUpAngle, Vector3.up) * position;
				positionDelta = -position;
			}

			Vector3 target;
			if(NeedZoomTargetInterpolation)
			{
				// During a cursor zoom, both endpoints are shifted by the pan so panning keeps
				// working mid-zoom. They are bounded at factor 0, the widest area.
				OldCameraTargetPosition = Controller.GetHeightConstraintPosition(OldCameraTargetPosition + positionDelta, 0);
				NewCameraTargetPosition = Controller.GetHeightConstraintPosition(NewCameraTargetPosition + positionDelta, 0);

				target = MathUtil.Lerp(OldCameraTargetPosition, NewCameraTargetPosition, mTargetDistanceFactorInterpolator.InterpolationFactor);

				if (mTargetDistanceFactorInterpolator.IsOver)
					NeedZoomTargetInterpolation = false;
			}
			else
			{
				target = Controller.CameraTarget.transform.localPosition;
				target += positionDelta;
			}

			// The final target is bounded for the current height, so zooming out pulls the target
			// back into the smaller allowed area.
			Controller.CameraTarget.transform.localPosition = Controller.GetHeightConstraintPosition(target, TargetDistanceFactor);
		}

		/// <summary>
		/// Opposite keys on one axis cancel to 0.
		/// </summary>
		void ProcessKeyInput()
		{
			MoveFront = MoveSide = TargetDistanceDelta = 0;
	
			if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow))
				MoveFront--;
			if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow))
				MoveFront++;
			if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow))
				MoveSide++;
			if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow))
				MoveSide--;
			if (Input.GetKey(KeyCode.Z))
				TargetDistanceDelta++;
			if (Input.GetKey(KeyCode.X))
				TargetDistanceDelta--;

			if (!Input.GetKey(KeyCode.W) && !Input.GetKey(KeyCode.S)
				&& !Input.GetKey(KeyCode.UpArrow) && !Input.GetKey(KeyCode.DownArrow))
				MoveFront = 0;

			if (!Input.GetKey(KeyCode.A) && !Input.GetKey(KeyCode.D)
				&& !Input.GetKey(KeyCode.LeftArrow) && !Input.GetKey(KeyCode.RightArrow))
				MoveSide = 0;

			if (!Input.GetKey(KeyCode.Z) && !Input.GetKey(KeyCode.X))
				TargetDistanceDelta = 0;
		}
		void ProcessMouseInput()
		{
			ProcessMouseInputMove();
			ProcessMouseInputZoom();
		}
		void ProcessMouseInputMove()
		{
			Vector3 mousePosition = Input.mousePosition;

			MouseMoveFront = 0;
			MouseMoveSide = 0;

			if (Controller.MiddleButtonPressed)
			{
				Vector3 mouseWorldPos, prevMouseWorldPos;

				// Both screen points are projected onto the collision plane. If the mouse did not
				// move or either projection fails, no new drag offset is stored.
				if (mousePosition != PreviousMousePosition
					&& Game.mGameRoot.GetCollisionPlanePosition(mousePosition, out mouseWorldPos)
					&& Game.mGameRoot.GetCollisionPlanePosition(PreviousMousePosition, out prevMouseWorldPos))
				{
					// Moving the target by previous minus current keeps the grabbed ground point
					// under the cursor.
					CameraMoveDrag = prevMouseWorldPos - mouseWorldPos;
				}
			}
			else if (!EventSystem.current.IsPointerOverGameObject())
			{
				// Edge zones reach ScreenBorderSize pixels inside the window and
				// BorderSizeAroundWindow pixels outside it. The left zone is x from -12 to 3 with
				// the defaults.
				if (mousePosition.x >= -BorderSizeAroundWindow && mousePosition.x <= ScreenBorderSize)
					MouseMoveSide = 1;
				if (mousePosition.x <= Screen.width + BorderSizeAroundWindow && mousePosition.x >= Screen.width - ScreenBorderSize)
					MouseMoveSide = -1;
				if (mousePosition.y >= -BorderSizeAroundWindow && mousePosition.y <= ScreenBorderSize)
					MouseMoveFront = 1;
				if (mousePosition.y <= Screen.height + BorderSizeAroundWindow && mousePosition.y >= Screen.height - ScreenBorderSize)
					MouseMoveFront = -1;
			}

			PreviousMousePosition = mousePosition;
		}
		void ProcessMouseInputZoom()
		{
			// Skips zoom input while another handler with higher priority owns input.
			if (!Game.Input.CanHandleInput(Game.GameInput.CameraController))
				return;

			if (Controller.ZoomViewDelta != 0 || (!EventSystem.current.IsPointerOverGameObject() && Input.mouseScrollDelta != Vector2.zero))
			{
				// At the farthest step, a further zoom-out recentres the view through ZoomCenter
				// instead, but only after the current height interpolation has finished.
				if (Controller.CurrentCameraHeightControlPoint == Controller.CameraHeightControlPoints.Length - 1)
				{
					if (Mathf.RoundToInt(Input.mouseScrollDelta.y) < 0 || Controller.ZoomViewDelta < 0)
					{
						if (mTargetDistanceFactorInterpolator.IsOver)
						{
							Controller.ZoomCenter();
							return;
						}
					}
				}

				int newControlPoint;

				// Wheel up gives a positive delta, so the index drops and the camera moves closer.
				// From step 2, one notch up gives step 1.
				if (Controller.ZoomViewDelta == 0)
					newControlPoint = Controller.CurrentCameraHeightControlPoint - Mathf.RoundToInt(Input.mouseScrollDelta.y);
				else
					newControlPoint = Controller.CurrentCameraHeightControlPoint - Controller.ZoomViewDelta;

				newControlPoint = Mathf.Clamp(newControlPoint, 0, Controller.CameraHeightControlPoints.Length - 1);

				if (newControlPoint != Controller.CurrentCameraHeightControlPoint)
				{
					Controller.CurrentCameraHeightControlPoint = newControlPoint;
					// Duration scales with the factor gap. Going from 0.28 to 0.6 spans 0.32 * 200
					// = 64 units, or 0.64 s at the default speed, which is raised to the 0.8 s
					// minimum and then divided by the global zoom speed factor.
					float targetDistance = Mathf.Abs(mTargetDistanceFactorInterpolator.Value - 
						Controller.CameraHeightControlPoints[Controller.CurrentCameraHeightControlPoint]) * (Controller.MaxTargetDistance - Controller.MinTargetDistance);
					float interpolationTime = Mathf.Max(Controller.CameraHeightMinInterpolationTime, targetDistance / Controller.CameraMaxSpeed);
					// True when zooming in, where the new factor is below the current one.
					var needInterpolatePosition = Controller.CameraHeightControlPoints[Controller.CurrentCameraHeightControlPoint] < mTargetDistanceFactorInterpolator.Value;

					mTargetDistanceFactorInterpolator.Start(Controller.CameraHeightControlPoints[Controller.CurrentCameraHeightControlPoint],
						interpolationTime / GameGlobals.CameraZoomSpeedFactor);

					if (needInterpolatePosition)
					{
						// A wheel zoom-in eases toward the point under the cursor. A GUI zoom-in
						// keeps the target in place.
						if (Controller.ZoomViewDelta == 0)
						{
							if (GetNewTargetZoomPosition(out NewCameraTargetPosition, Mathf.Lerp(Controller.MinTargetDistance, Controller.MaxTargetDistance,
						    Controller.CameraHeightControlPoints[Controller.CurrentCameraHeightControlPoint])))
							{
							
								NeedZoomTargetInterpolation = true;
								OldCameraTargetPosition = Controller.CameraTarget.transform.position;
							}
							else
							{
								Debug.LogError("Failed to find new camera target position, while zooming in. " 
									+ "ControlPoint: " + Controller.CurrentCameraHeightControlPoint +
									", New Target distance: " +Mathf.Lerp(Controller.MinTargetDistance, Controller.MaxTargetDistance,
									Controller.CameraHeightControlPoints[Controller.CurrentCameraHeightControlPoint]));
							}
						}
						else
						{
							OldCameraTargetPosition = Controller.CameraTarget.transform.position;
							NewCameraTargetPosition = OldCameraTargetPosition;
						}
					}
					else
					{
						// Zooming out eases the target into the area allowed at the new height
						// instead of clamping it in one jump.
						OldCameraTargetPosition = Controller.CameraTarget.transform.position;
						NewCameraTargetPosition = Controller.GetHeightConstraintPosition(OldCameraTargetPosition, 
							Controller.CameraHeightControlPoints[Controller.CurrentCameraHeightControlPoint]);
						NeedZoomTargetInterpolation = true;
					}
				}
			}
		}

		/// <summary>
		/// Finds the ground point the camera would look at if moved, at the new distance, onto the
		/// cursor's line of sight. Zooming in therefore closes in on what lies under the cursor. It
		/// returns false and a zero vector if either raycast misses.
		/// </summary>
		bool GetNewTargetZoomPosition(out Vector3 newPosition, float destTargetDistance)
		{
			Vector3 cameraDirection = Controller.Camera.transform.TransformDirection(Vector3.back);
			// This plane faces the camera and passes where the camera would sit at the new
			// distance.
			Vector3 planePos = Controller.CameraTarget.transform.localPosition + cameraDirection * destTargetDistance;
			Plane plane = new Plane(cameraDirection, planePos);

			Ray inputRay = Controller.Camera.ScreenPointToRay(Input.mousePosition);
			// The ray origin is pulled back 1000 units so it starts behind the plane and the
			// raycast can hit it.
			inputRay.origin = inputRay.origin - inputRay.direction * 1000;
			
			float distance;
			if(plane.Raycast(inputRay, out distance))
			{
				// From the hit on that plane, a ray is cast along the camera's forward direction
				// to the y = 0 ground plane.
				Ray mouseRay = new Ray(inputRay.GetPoint(distance) + cameraDirection * 1000, Controller.Camera.transform.TransformDirection(Vector3.forward));
				
				if(new Plane(Vector3.up, Vector3.zero).Raycast(mouseRay, out distance))
				{
					newPosition = mouseRay.GetPoint(distance);
					return true;
				}
			}
			
			newPosition = Vector3.zero;
			return false;
		}
	}
	/// <summary>
	/// Flies the target and distance factor to a destination over a computed time, then hands back
	/// to user control.
	/// </summary>
	internal class ZoomBehaviour : Behaviour
	{
		protected bool Zooming;

		Interpolator3Provider ZoomPositionInterpolator = new Interpolator3Provider();
		InterpolatorFloat ZoomTargetDistanceInterpolator = new InterpolatorFloat();
		
		float MaxCameraSpeed = 400;
		float MinZoomTime = 1.3f;

		internal ZoomBehaviour(CameraController controller)
			: base(controller)
		{ }

		internal override void Update(float timeDelta)
		{
			if(Zooming)
				UpdateZoom(timeDelta);
			else
				Controller.SetControlledBehaviour();
		}
		internal override void Start()
		{
		}
		internal override void Stop()
		{
			Zooming = false;
		}

		/// <summary>
		/// Only horizontal distance sets the flight time: max(d / 400, 1.3) seconds. With d = 800
		/// it is 2 s, and with d = 200 it is 1.3 s, before the global zoom speed factor. Setting
		/// the height step up front makes later zoom steps count from the destination.
		/// </summary>
		internal void Zoom(Position3Provider targetPositionProvider, int heightControlPoint)
		{
			Vector3 delta = targetPositionProvider.GetPosition() - Controller.CameraTarget.transform.localPosition;
			delta.y = 0;

			float zoomTime = Mathf.Max(delta.magnitude / MaxCameraSpeed, MinZoomTime);
			zoomTime /= GameGlobals.CameraZoomSpeedFactor;

			Zooming = true;
			ZoomPositionInterpolator.Start(new Position3ProviderVector3(Controller.CameraTarget.transform.localPosition), 
				targetPositionProvider, zoomTime);
			ZoomTargetDistanceInterpolator.Start(Controller.GetHeightFactor(Controller.TargetDistance), 
				Controller.CameraHeightControlPoints[heightControlPoint], zoomTime);

			Controller.CurrentCameraHeightControlPoint = heightControlPoint;
		}

		protected void UpdateZoom(float timeDelta)
		{
			ZoomPositionInterpolator.Update(timeDelta);
			ZoomTargetDistanceInterpolator.Update(timeDelta);

			// The flight is marked finished but this frame's final values are still applied.
			// Update switches behaviour on the next frame.
			if (ZoomPositionInterpolator.IsOver && ZoomTargetDistanceInterpolator.IsOver)
				Zooming = false;

			//the smooth value gives smoother transition wiht situations when Zoom and Move(slope) stops at the same time
			Vector3 newPosition = ZoomPositionInterpolator.ValueSmooth;
			// Keeps the target on the ground plane.
			newPosition.y = 0;
			Controller.CameraTarget.transform.localPosition = Controller.GetHeightConstraintPosition(newPosition, ZoomTargetDistanceInterpolator.ValueSmooth);
			Controller.TargetDistance = Mathf.Lerp(Controller.MinTargetDistance, Controller.MaxTargetDistance, ZoomTargetDistanceInterpolator.ValueSmooth);

			Controller.Camera.transform.localPosition = new Vector3(0, 0, -Controller.TargetDistance);
			// Same pitch formula as UpdateCameraRotation.
			float camUpAngle = Mathf.Lerp(Controller.GroundAngleMinHeight, Controller.GroundAngleMaxHeight, Controller.GetHeightFactor(Controller.TargetDistance));
			Controller.CameraRotation.transform.rotation = Quaternion.Euler(camUpAngle, Controller.CurrentCameraUpAngle, 0);
		}

	}

	/// <summary>
	/// Zooms to a train, then tracks it with its own distance interpolator. Moving or dragging ends
	/// the follow.
	/// </summary>
	internal class FollowBehaviour : ZoomBehaviour
	{
		float TargetDistanceFactor;
		Position3Provider FollowPosition;

		LinearInterpolator mTargetDistanceFactorInterpolator = new LinearInterpolator();

		internal FollowBehaviour(CameraController controller)
			: base(controller)
		{ }

		internal override void Update(float timeDelta)
		{
			// Only hands back once the flight is over, the train has been released and any
			// distance easing is done.
			if(!Zooming && FollowPosition == null && mTargetDistanceFactorInterpolator.IsOver)
			{
				Controller.SetControlledBehaviour();
				return;
			}

			mTargetDistanceFactorInterpolator.Update(Time.unscaledDeltaTime);
			if (Zooming)
				UpdateZoom(timeDelta);
			else
				UpdateFollow(timeDelta);
		}
		internal override void Start()
		{
			base.Start();
		}
		internal override void Stop()
		{
			base.Stop();
		}

		internal void StopFollow()
		{
			if (FollowPosition != null)
				FollowPosition.Stop();

			FollowPosition = null;
		}

		internal void Follow(Position3Provider targetPositionProvider, int heightControlPoint)
		{
			FollowPosition = targetPositionProvider;

			Zoom(targetPositionProvider, heightControlPoint);
			// Resetting to the flight's final factor lets the follow phase start at the height
			// where the zoom ends.
			mTargetDistanceFactorInterpolator.Reset(Controller.CameraHeightControlPoints[heightControlPoint]);
		}
		/// <summary>
		/// While following, zoom and movement input are read. UpdateZoom(0) reapplies the zoom
		/// interpolators without advancing them. Then the distance from this behaviour's
		/// interpolator overrides TargetDistance and the camera offset.
		/// </summary>
		internal void UpdateFollow(float timeDelta)
		{
			if(FollowPosition != null)
			{
				ProcessKeyInput();
				ProcessMouseInputZoom();
			}

			UpdateZoom(0);
			UpdateCameraTargetDistance();

			Controller.Camera.transform.localPosition = new Vector3(0, 0, -Controller.TargetDistance);
		}

		void UpdateCameraTargetDistance()
		{
			TargetDistanceFactor = mTargetDistanceFactorInterpolator.Value;
			Controller.TargetDistance = Mathf.Lerp(Controller.MinTargetDistance, Controller.MaxTargetDistance, TargetDistanceFactor);
		}

		/// <summary>
		/// A movement key counts only on the frame it is pressed, while a held middle button ends
		/// the follow on any frame.
		/// </summary>
		void ProcessKeyInput()
		{
			if (Controller.MiddleButtonPressed
				|| Input.GetKeyDown(KeyCode.W)
				|| Input.GetKeyDown(KeyCode.S)
				|| Input.GetKeyDown(KeyCode.A)
				|| Input.GetKeyDown(KeyCode.D)
				|| Input.GetKeyDown(KeyCode.LeftArrow)
				|| Input.GetKeyDown(KeyCode.RightArrow)
				|| Input.GetKeyDown(KeyCode.UpArrow)
				|| Input.GetKeyDown(KeyCode.DownArrow))
				StopFollow();
		}
		void ProcessMouseInputZoom()
		{
			if (!Game.Input.CanHandleInput(Game.GameInput.CameraController))
				return;

			if (Controller.ZoomViewDelta != 0 || (!EventSystem.current.IsPointerOverGameObject() && Input.mouseScrollDelta != Vector2.zero))
			{
				int newControlPoint;

				if (Controller.ZoomViewDelta == 0)
					newControlPoint = Controller.CurrentCameraHeightControlPoint - Mathf.RoundToInt(Input.mouseScrollDelta.y);
				else
					newControlPoint = Controller.CurrentCameraHeightControlPoint - Controller.ZoomViewDelta;

				// Like user zoom, but limited to FollowTrainMaxHeightControlPoint, and it changes
				// only the distance, never the target. From step 2, zooming out stays at 2 and
				// starts nothing.
				newControlPoint = Mathf.Clamp(newControlPoint, 0, Controller.FollowTrainMaxHeightControlPoint);

				if (newControlPoint != Controller.CurrentCameraHeightControlPoint)
				{
					Controller.CurrentCameraHeightControlPoint = newControlPoint;
					float targetDistance = Mathf.Abs(mTargetDistanceFactorInterpolator.Value - Controller.CameraHeightControlPoints[Controller.CurrentCameraHeightControlPoint]) * (Controller.MaxTargetDistance - Controller.MinTargetDistance);
					float interpolationTime = Mathf.Max(Controller.CameraHeightMinInterpolationTime, targetDistance / Controller.CameraMaxSpeed);

					mTargetDistanceFactorInterpolator.Start(Controller.CameraHeightControlPoints[Controller.CurrentCameraHeightControlPoint],
						interpolationTime / GameGlobals.CameraZoomSpeedFactor);
				}
			}
		}
	}

	#endregion
}
