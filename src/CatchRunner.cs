/*
 * Moves a chasing character along the road that RoadBuilder builds, keeping it a path distance
 * away from the player's RoadRunner and changing that gap according to a Status state machine.
 * Each Update moves the character along the rail for the current status, then eases its lane
 * offset and jump height, writes the avatar transform, and refreshes its shadows and scale. When
 * the character enters a new tile, a lane is chosen and jump or slide actions are queued, to run
 * when it reaches the given rail length. Pickups on each tile are spawned as the character passes
 * them; while it is hidden, every pickup up to the current tile is spawned. RoadBuilder events
 * (path cut, tile built) and the runner's monster-mode change push it between states, and a
 * capture in monster mode raises OnCapturedByMonsterEvent.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class CatchRunner
{
	/// <summary>
	/// Scale the avatar grows toward in every status except MenuIdle; UpdateAvatarScale only ever
	/// raises the scale, at 0.1 per second.
	/// </summary>
	private const float RunAvatarScale = 0.93f;

	/// <summary>
	/// In Waiting, once the straight-line distance to the runner falls below this, the character
	/// resumes Running with this separation.
	/// </summary>
	private const float WaitingBreakDistance = 2f;
	private const float InitialDistanceFromRunner = 0.7f;
	/// <summary>
	/// Lower clamp on distanceFromRunner; in monster mode, being within 0.05 of it counts as a
	/// capture.
	/// </summary>
	private const float MinDistanceFromRunner = 0.4f;
	private const float MaxDistanceForMockingState = 9f;
	private const float SeparationSpeed = 0.75f;
	private const float TargetDistanceWhenInMonsterMode = 8f;
	/// <summary>
	/// Multiplied by the monster component's speedUpEffect and subtracted from the separation
	/// speed, which closes the gap faster.
	/// </summary>
	private const float MaxMonsterCatchUpSpeed = 2.5f;
	private const float SideStepSpeed = 1.3f;
	/// <summary>
	/// Once the separation reaches 17, the character switches to Hidden.
	/// </summary>
	private const float HideDistance = 17f;
	private const float SideStepAnglePower = 30f;
	private const float SpawnDistanceOffset = 0.55f;
	/// <summary>
	/// Equals 1.5 and is used for several separate things: the starting gap when there is no menu
	/// blend, the rate of jump time, the side-step speed factor on "ZR Road" sets, the milestone
	/// threshold (doubled to 3), and the squared-distance limit for pickups that fly to the avatar.
	/// </summary>
	private const float DistanceAtWitchSpawnAnimates = 3 * 0.5f;
	/// <summary>
	/// Queued obstacle actions fire 1 unit of rail length before the tile's obstacleStartPoint.
	/// </summary>
	private const float ObstacleDistanceJumpOffset = - 1f;

	private const string SideStepMovementConfigLocation = "Configs/CoinSpawnerSideStepCurve";
	private const string JumpConfigLocation = "Configs/CoinSpawnerJumpCurve";
	private const string PunchJumpConfigLocation = "Configs/CoinSpawnerPunchJumpCurve";

	/// <summary>
	/// Update sends each status to its own handler; the status setter runs onStatusChanged only
	/// when the value actually changes.
	/// </summary>
	public enum Status
	{
		Running,
		Hidden,

		Waiting,

		MenuIdle,
		PunchFlying,

		RunnerMocking
	}


	/// <summary>
	/// The values 0, 1 and 2 are cast to and from indices into Tile.obstacleConfiguration, so this
	/// order must match the lane order there. Left maps to a +0.43 lateral offset and Right to
	/// -0.43.
	/// </summary>
	private enum SideStepPosition
		{
			Left,
			Middle,
			Right
		}

	/// <summary>
	/// A jump or slide tied to a tile path index and a rail length on that tile; UpdateActionQueue
	/// runs it when the character reaches that point.
	/// </summary>
	private class QueuedAction
	{
		public enum MovementAction
		{
			Jump,
			Slide
		}

		public MovementAction action;
		public int tileIndex;
		public float railLength;

		public QueuedAction(MovementAction iAction, int iTileIndex, float iRailLength)
		{
			action = iAction;
			tileIndex = iTileIndex;
			railLength = iRailLength;
		}
	}

	/// <summary>
	/// Point at which Running stops and becomes Waiting, used when a milestone tile is entered
	/// during a run.
	/// </summary>
	private class PendingMilestoneStop
	{
		public readonly float railLength;
		public readonly Tile tile;

		public PendingMilestoneStop(float iRailLength, Tile iTile)
		{
			railLength = iRailLength;
			tile = iTile;
		}
	}

	public delegate void CapturedByMonsterHandler();
	public event CapturedByMonsterHandler OnCapturedByMonsterEvent;

	/// <summary>
	/// Path distance from the runner's rail position that RoadBuilder uses to find the character's
	/// tile.
	/// </summary>
	public float distanceFromRunner = InitialDistanceFromRunner;

	/// <summary>
	/// Starts as Hidden. Reset writes this field directly, so no onStatusChanged side effects run
	/// there.
	/// </summary>
	private Status mStatus = Status.Hidden;

	/// <summary>
	/// FIFO queue in the order obstacle tiles were entered; only the head is ever examined.
	/// </summary>
	private Queue<QueuedAction> mQueuedActions = new Queue<QueuedAction>(4);	

	private AnimationCurve MenuRunPositionBlendAnimation;

	private RoadBuilder mPathController;
	private RoadRunner mRunnerController;

	private PickUpManager mPickUpManager;

	/// <summary>
	/// Turn direction chosen once per pending turn; it is cleared when Running starts and on Reset.
	/// </summary>
	private RoadBuilder.RailTurn mTurnIntension;

	private CatchAvatar mAvatar;
	private AvatarShadow mShadow;

	/// <summary>
	/// Rail position and smoothed yaw before the jump height and lane offset are applied.
	/// </summary>
	private Vector3 mRailPosition;
	private float mRailAngle;

	private float mWaitingTileLength;

	/// <summary>
	/// Lateral offset, applied as a local-z Translate; the angle modifier adds a yaw tilt while the
	/// character is moving between lanes.
	/// </summary>
	private float mSideStepPosition;
	private float mSideStepAngleModifier;

	/// <summary>
	/// Snapshot of where the character stands while Waiting; UpdateWatingState keeps placing it
	/// there.
	/// </summary>
	private Tile mWaitingTile;
	private BezierCurve mWaitingRail;
	private int mWaitingIndex;

	/// <summary>
	/// Normally written through activeTile so that OnChangeTile fires; the direct writes in Reset
	/// and UpdateMenuIdleState skip that callback.
	/// </summary>
	private Tile mActiveTile;

	private SideStepPosition mTargetSideStepPosition;
	private AnimationCurve mSideStepMovementCurve;

	private AnimationCurve mJumpingAnimationCurve;
	private AnimationCurve mPunchJumpingAnimationCurve;

	/// <summary>
	/// mJumpValue is the height added to the rail position; in PunchFlying it comes from the punch
	/// curve instead.
	/// </summary>
	private bool mJumpingAnimationActive = false;
	private float mJumpingAnimationTime = 0f;
	private float mJumpValue = 0f;

	/// <summary>
	/// Target flag and eased 0..1 value of the darkening the avatar gets from tile shadows.
	/// </summary>
	private bool mInTileShadow;
	private float mInTileShadowValue;

	/// <summary>
	/// Tiles with an index below mLastSpawnProcessedTile have already had all their pickups
	/// spawned.
	/// </summary>
	private int mLastSpawnProcessedTile = -1;
	private int mLastSpawnRequestedTile = 0;

	/// <summary>
	/// Time and lane of the last car collision. The timestamp is considered recent for 2 seconds;
	/// the lane alone also steers middle-lane choices.
	/// </summary>
	private float mCarLaneBlockTimestamp = 0f;
	private CarObstacle.Lane mCarLaneBlock;

	private float mPunchJumpAnimation = 0;

	/// <summary>
	/// While set, the avatar blends from the menu location to its rail position over about one
	/// second.
	/// </summary>
	private bool mBlendRailPositionWithMenuPosition = false;
	private float mBlendRailPositionWithMenuPositionTime = 0f;

	private float mTargetAvatarScale;

	private SessionStats mSessionStats;

	private PendingMilestoneStop mPendingMilestone = null;

	/// <summary>
	/// Subscribes to RoadBuilder and monster-component events and loads the curve configs and the
	/// avatar. These subscriptions are made only here, so the instance stays attached to these
	/// controllers for its whole life.
	/// </summary>
	public CatchRunner(RoadBuilder iPathController, RoadRunner iRunnerController, PickUpManager iPickupManager)
	{
		mPathController = iPathController;
		mRunnerController = iRunnerController;

		mPickUpManager = iPickupManager;

		mPathController.PathHeadCuted += ProcessPathCut;
		mPathController.TileBuilded += OnTileBuilt;

		mRunnerController.mMonsterComponent.OnMonsterModeChange += OnRunnerMonsterModeChange;

		mSideStepMovementCurve = CurveConfig.LoadCurveConfig(SideStepMovementConfigLocation);

		mJumpingAnimationCurve = CurveConfig.LoadCurveConfig(JumpConfigLocation);
		mPunchJumpingAnimationCurve = CurveConfig.LoadCurveConfig(PunchJumpConfigLocation);

		string igorProfileType = "Igor_Base";
		mAvatar = Database.Characters.GetAvatar(igorProfileType) as CatchAvatar;

		mShadow = AvatarShadow.Create();

		MenuRunPositionBlendAnimation = CurveConfig.LoadCurveConfig("Configs/IgorMenuRunPositionBlend");
	}

	public Vector3 railPosition { get { return mRailPosition; } }
	public Vector3 avatarPosition { get { return mAvatar.transform.position; } }

	public CatchAvatar avatar { get { return mAvatar; } }

	/// <summary>
	/// Assigning the current value does nothing, so re-entering Running does not reset
	/// distanceFromRunner.
	/// </summary>
	public Status status
	{
		get
		{
			return mStatus;
		}
		set
		{
			if (mStatus == value)
			{
				return;
			}

			mStatus = value;

			onStatusChanged(value);
		}
	}

	/// <summary>
	/// Assigned from MoveRail; OnChangeTile runs once per change of tile.
	/// </summary>
	private Tile activeTile
	{
		get
		{
			return mActiveTile;
		}
		set
		{
			if (value == mActiveTile)
			{
				return;
			}

			mActiveTile = value;

			OnChangeTile(value);
		}
	}
	/// <summary>
	/// Reset forces mStatus to Hidden without a callback, so the Running assignment always fires
	/// onStatusChanged, which sets the gap to 0.7. The non-blend branch then overrides that gap
	/// with 1.5, so it must come after the status change.
	/// </summary>
	public void StartRun(SessionStats iSessionStats, bool iBlendMenuPositionStart = false)
	{
		Reset();

		mSessionStats = iSessionStats;

		status = Status.Running;

		if (iBlendMenuPositionStart)
		{
			mBlendRailPositionWithMenuPosition = true;
			mBlendRailPositionWithMenuPositionTime = 0f;
		}
		else
		{
			distanceFromRunner = DistanceAtWitchSpawnAnimates;
		}
	}

	public void AnimateMenuIdle()
	{
		status = Status.MenuIdle;
	}

	/// <summary>
	/// Returns per-run state to defaults without touching avatar visibility. The pickup catch-up
	/// cursor restarts at tile 1.
	/// </summary>
	public void Reset()
	{
		mQueuedActions.Clear();

		mStatus = Status.Hidden;

		mJumpValue = 0;
		mJumpingAnimationActive = false;

		mLastSpawnProcessedTile = 1;
		mLastSpawnRequestedTile = 0;

		mActiveTile = null;
		mWaitingTile = null;

		mPendingMilestone = null;

		mTurnIntension = RoadBuilder.RailTurn.None;

		mAvatar.ResetAnimationStates();
	}

	/// <summary>
	/// Order matters: the rail, lane and jump steps compute values that UpdateAvatarMovement
	/// combines, and both shadow steps read the avatar transform written just before them.
	/// </summary>
	public void Update(float iDeltaTime)
	{
		UpdateRailMovement(iDeltaTime);
		UpdateSideStepMovement(iDeltaTime);
		UpdateJumpingLogic(iDeltaTime);

		UpdateAvatarMovement(iDeltaTime);

		UpdateGroundShadow();
		UpdateTileShadow(iDeltaTime);

		UpdateAvatarScale(iDeltaTime);
	}

	/// <summary>
	/// For example, going from 0.83 to 0.93 takes one second, and the last step is clamped so it
	/// does not overshoot. In MenuIdle the menu data sets the scale instead.
	/// </summary>
	private void UpdateAvatarScale(float iDeltaTime)
	{
		if (status == Status.MenuIdle)
		{
			return;
		}

		if (mTargetAvatarScale > avatar.scale)
		{
			float value = avatar.scale + iDeltaTime * 0.1f;
			if (value > mTargetAvatarScale)
			{
				value = mTargetAvatarScale;
			}
			avatar.scale = value;
		}
	}

	/// <summary>
	/// Ignored while Hidden or PunchFlying. A Combine always sends the character to the middle lane
	/// and makes it slide.
	/// </summary>
	public void ProcessCarCollision(CarObstacle.CarType iCarType, CarObstacle.Lane iCarLane)
	{
		if (status == Status.Hidden || status == Status.PunchFlying)
		{
			return;
		}

		if (iCarType == CarObstacle.CarType.Combine)
		{
			mTargetSideStepPosition = SideStepPosition.Middle;

			Slide();
			return;
		}

		// The car is in the way if it covers both lanes, if the character is aiming for the
		// middle, or if the car's lane matches the target lane.
		bool onPath = iCarLane == CarObstacle.Lane.Both || mTargetSideStepPosition == SideStepPosition.Middle ||
			(iCarLane == CarObstacle.Lane.Left && mTargetSideStepPosition == SideStepPosition.Left) || (iCarLane == CarObstacle.Lane.Right && mTargetSideStepPosition == SideStepPosition.Right);

		bool jump = iCarType == CarObstacle.CarType.Small;

		// Recorded before the jump decision, so even jumped cars count as a recent lane block for
		// SetMovementForObstacleTile.
		mCarLaneBlockTimestamp = Time.timeSinceLevelLoad;
		mCarLaneBlock = iCarLane;

		if (jump && onPath)
		{
			Jump();
			return;
		}

		// Dodge to the opposite side: a Left car sends the character Right; Right or Both send it
		// Left.
		mTargetSideStepPosition = iCarLane == CarObstacle.Lane.Left ? SideStepPosition.Right : SideStepPosition.Left;
	}

	/// <summary>
	/// The auto-turn choice is made before the state handler, because moving along the rail can
	/// enter a turn tile that reads mTurnIntension.
	/// </summary>
	private void UpdateRailMovement(float iDeltaTime)
	{
		UpdateAutoTurn();

		if (status == Status.Running)
		{
			UpdateRunningState(iDeltaTime);
		}
		else if (status == Status.Hidden)
		{
			UpdateHidingState(iDeltaTime);
		}
		else if (status == Status.Waiting)
		{
			UpdateWatingState(iDeltaTime);
		}
		else if (status == Status.MenuIdle)
		{
			UpdateMenuIdleState(iDeltaTime);
		}
		else if (status == Status.PunchFlying)
		{
			UpdatePunchFlying(iDeltaTime);
		}
		else if (status == Status.RunnerMocking)
		{
			UpdateRunnerMockingState(iDeltaTime);
		}
	}

	/// <summary>
	/// A positive speed widens the gap. In monster mode the speed steers toward a gap of 8, and its
	/// size is capped at 1 times SeparationSpeed.
	/// </summary>
	private void UpdateRunningState(float iDeltaTime)
	{
		if (mRunnerController.activeRail == null)
		{
			return;
		}

		float speed = SeparationSpeed;

        if (mRunnerController.isInMonsterMode)
        {
			// Examples: at a gap of 7.6 the difference is 0.4, the cap is 0.4 and the speed is
			// 0.3; at a gap of 3 the cap stays 1 and the speed is 0.75. speedUpEffect is then
			// subtracted.
			float distanceDifference = TargetDistanceWhenInMonsterMode - distanceFromRunner;

			float differenceCap = 1f;

			if((distanceDifference != 0f) && (Mathf.Abs(distanceDifference) <= differenceCap))
	        {
	        	differenceCap = Mathf.Abs(distanceDifference);
	        }

            if (distanceDifference > 0f)
            {
				speed = SeparationSpeed * differenceCap;
            }
            else
            {
				speed = -SeparationSpeed * differenceCap;
            }

			speed -= mRunnerController.mMonsterComponent.speedUpEffect * MaxMonsterCatchUpSpeed;
        }

        // A knockout replaces every earlier speed with 2.75. Mocking starts only outside a jump
        // and with a gap in (0.4, 9]; the rest of this frame still runs.
        if(mRunnerController.knockedOut)
        {
			speed = 2.75f;

        	if((!mJumpingAnimationActive) && (distanceFromRunner <= MaxDistanceForMockingState && distanceFromRunner > MinDistanceFromRunner))
        	{
				status = Status.RunnerMocking;
        	}
        }

		distanceFromRunner += iDeltaTime * speed;

		mAvatar.SetRunSpeed(Mathf.Clamp(mRunnerController.speed * 0.8f, 4f, 6.0f));

		// The tutorial override is applied after integration but before the minimum clamp.
		if(CommonObjects.tutorialController.catchSeparationOverride)
		{
			distanceFromRunner = CommonObjects.tutorialController.catchSeparationOverrideDistance;
		}

		if (distanceFromRunner < MinDistanceFromRunner)
		{
			distanceFromRunner = MinDistanceFromRunner;
		}

		Tile tile;
		BezierCurve rail;
		float length;
		int index;
		bool scheduled;

		// Returns the tile, rail and tile-space length at the given distance from the runner, plus
		// its path index and whether it is only scheduled; scheduled tiles hide the avatar.
		mPathController.GetTileAtDistanceFrom(mRunnerController.tileIndex, mRunnerController.activeRail, mRunnerController.tileLength, distanceFromRunner, out tile, out rail, out length, out index, out scheduled);

		float angle;

		MoveRail(tile, rail, length, iDeltaTime, out angle);

		UpdateActionQueue(length, index);
		UpdatePickupSpawn(length, index);

		mAvatar.renderingEnable = !scheduled;

		// Once the stop point on the milestone tile is reached, the character freezes at its
		// current length. All pickups of that tile are flushed with an infinite distance.
		if (mPendingMilestone != null && mPendingMilestone.tile == tile && mPendingMilestone.railLength <= length)
		{
			status = Status.Waiting;

			// mActiveTile has just been set to tile by MoveRail.
			mWaitingTile = mActiveTile;
			mWaitingRail = mActiveTile.mainRail;
			mWaitingIndex = mActiveTile.pathIndex;
			mWaitingTileLength = length;

			UpdatePickupSpawn(float.PositiveInfinity, mWaitingIndex);

			mPendingMilestone = null;

			return;
		}

		if (distanceFromRunner >= HideDistance)
		{
			status = Status.Hidden;
			return;
		}

        // Capture needs the status to still be Running this frame, because Waiting or Mocking may
        // have been entered above, and a gap under 0.45.
        if ((mStatus == Status.Running) && (mRunnerController.isInMonsterMode))
        {
            if (distanceFromRunner < (MinDistanceFromRunner + 0.05f))
            {
                OnCapturedByMonster();
            }
        }
	}

	/// <summary>
	/// The gap grows at 0.75 × 10 = 7.5 per second. From 0.45 it reaches 17 in about 2.2 seconds,
	/// and the character then hides. No queued actions run in this state.
	/// </summary>
	private void UpdatePunchFlying(float iDeltaTime)
	{
		if (mRunnerController.activeRail == null)
		{
			return;
		}

		float speed = SeparationSpeed;

		var flySpeed = 10f;
		distanceFromRunner += iDeltaTime * speed * flySpeed;

		if (distanceFromRunner < MinDistanceFromRunner)
		{
			distanceFromRunner = MinDistanceFromRunner;
		}

		Tile tile;
		BezierCurve rail;
		float length;
		int index;
		bool scheduled;

		mPathController.GetTileAtDistanceFrom(mRunnerController.tileIndex, mRunnerController.activeRail, mRunnerController.tileLength, distanceFromRunner, out tile, out rail, out length, out index, out scheduled);

		float angle;

		MoveRail(tile, rail, length, iDeltaTime, out angle);
		UpdatePickupSpawn(length, index);

		mAvatar.renderingEnable = !scheduled;

		mPunchJumpAnimation += iDeltaTime;
		// UpdateJumpingAnimation skips PunchFlying, so this curve alone sets the height.
		mJumpValue = mPunchJumpingAnimationCurve.Evaluate(mPunchJumpAnimation);

		if (distanceFromRunner >= HideDistance)
		{
			status = Status.Hidden;
			return;
		}
	}


	/// <summary>
	/// Distance here is straight-line between rail positions, not path distance.
	/// </summary>
	private void UpdateWatingState(float iDeltaTime)
	{
		float angle;

		MoveRail(mWaitingTile, mWaitingRail, mWaitingTileLength, iDeltaTime, out angle);

		float distance = GetDistanceToRunner();

		if (distance < WaitingBreakDistance)
		{
			SoundSystem.PlayAudioClipGroup("CoinSpawnerShout_0", 0.2f);

			// The status change resets the gap to 0.7, so the gap of 2 must be assigned after it.
			status = Status.Running;
			distanceFromRunner = WaitingBreakDistance;
		}
	}

	/// <summary>
	/// Turns the avatar to face the runner. Position, lane offset and avatar movement are not
	/// updated in this state, so the avatar stays where it was. Atan2(dx, dz) measures the angle
	/// from +z; the -90 lines it up with the avatar's yaw convention.
	/// </summary>
	private void UpdateRunnerMockingState(float iDeltaTime)
	{
		float dx = mRunnerController.avatarPosition.x - mAvatar.transform.position.x;
		float dz = mRunnerController.avatarPosition.z - mAvatar.transform.position.z;

		float angle = Mathf.Atan2(dx, dz) * 180 / Mathf.PI - 90;

		float smothedAngle = SmoothRailAngle(mAvatar.transform.eulerAngles.y, angle, iDeltaTime * 0.3f);

		mAvatar.transform.eulerAngles = new Vector3(0f, smothedAngle, 0f);
	}

	/// <summary>
	/// Pins the character to the menu set location each frame. Clearing mActiveTile directly means
	/// the next tile seen through MoveRail fires OnChangeTile again.
	/// </summary>
	private void UpdateMenuIdleState(float iDeltaTime)
	{
		var menuSetData = CommonObjects.menuEnvironment.menuSetData;

		mActiveTile = null;

		if (menuSetData != null)
		{
			mSideStepPosition = 0;
			mRailPosition = menuSetData.CatchCharacterLocation;
			mRailAngle = menuSetData.CatchCharacterRotation;
		}
		else
		{
			Debug.LogError("CatchRunner: UpdateMenuIdleState unable to het MenuSetData to apply character position!");
		}

	}

	private float GetDistanceToRunner()
	{
		var catchPosition = mRailPosition;
		var runnerPosition = mRunnerController.railPosition;

		return (catchPosition - runnerPosition).magnitude;
	}

	private void UpdateHidingState(float iDeltaTime)
	{
	}

	/// <summary>
	/// Setting activeTile can fire OnChangeTile, so lane choice and action queueing happen inside
	/// this call. outAngle is the raw rail angle, not the smoothed one.
	/// </summary>
	private void MoveRail(Tile iTile, BezierCurve iRail, float iTileLength, float iDeltaTime, out float outAngle)
	{
		float angle;
		mRailPosition = iTile.TransformRail(iRail, iTileLength, out angle);

		mRailAngle = SmoothRailAngle(mRailAngle, angle, iDeltaTime);

		activeTile = iTile;

		outAngle = angle;
	}
	/// <summary>
	/// LerpAngle handles the wrap at 360°. The factor is 12 × delta, about 0.2 per frame at 60 fps.
	/// </summary>
	private float SmoothRailAngle(float iOriginalAngle, float iTargetAngle, float iDeltaTime)
	{
		float angle = Mathf.LerpAngle(iOriginalAngle, iTargetAngle, iDeltaTime * 12f);
		return angle;
	}

	/// <summary>
	/// Decides at most once per pending turn: a random pick when both sides are open, otherwise the
	/// only open side. If neither is open the intention stays None, and SetMovementForTurnTile then
	/// goes Right.
	/// </summary>
	private void UpdateAutoTurn()
	{
		if (!mPathController.turnPending)
		{
			return;
		}

		if (mTurnIntension != RoadBuilder.RailTurn.None)
		{
			return;
		}

		if (mPathController.leftTurnAvalible && mPathController.rightTurnAvalible)
		{
			int randomSign = UnityEngine.Random.Range(0, 2);

			mTurnIntension = randomSign == 0 ? RoadBuilder.RailTurn.Left : RoadBuilder.RailTurn.Right;
		}
		else if (mPathController.leftTurnAvalible)
		{
			mTurnIntension = RoadBuilder.RailTurn.Left;
		}
		else if (mPathController.rightTurnAvalible)
		{
			mTurnIntension = RoadBuilder.RailTurn.Right;
		}
		else
		{
			Debug.LogError("Road runner: Unable to decide autoturn");
		}
	}

	private void ProcessPathCut(RoadBuilder.RailTurn iTurn)
	{
		status = Status.Hidden;
	}

	/// <summary>
	/// Lane targets are Left +0.43, Middle 0 and Right -0.43. The step is delta × 1.3, times 1.5 on
	/// "ZR Road" sets, and is clamped to the remaining distance so it cannot overshoot. At 60 fps,
	/// 0 to 0.43 takes about 20 frames.
	/// </summary>
	private void UpdateSideStepMovement(float iDeltaTime)
	{
		if (status == Status.MenuIdle || status == Status.RunnerMocking)
		{
			return;
		}

		float railStep;

		switch (mTargetSideStepPosition)
		{
			case SideStepPosition.Left:
				railStep = 0.43f;
				break;

			case SideStepPosition.Middle:
				railStep = 0f;
				break;

			default:
				railStep = -0.43f;
				break;
		}

		float distanceFromTarget = Mathf.Abs(mSideStepPosition - railStep);

		float sideStepAnimationSpeedMultiplier = mSideStepMovementCurve.Evaluate(distanceFromTarget);

		float tileAny = mActiveTile != null && mActiveTile.Set.Contains("ZR Road") ? DistanceAtWitchSpawnAnimates : 1f;
		float sideStepMovementStep = 1f * iDeltaTime * SideStepSpeed * tileAny;
		sideStepMovementStep = Mathf.Clamp(sideStepMovementStep, 0, distanceFromTarget);

		// The 0.04 dead zone ends the move; while moving, the yaw tilt eases toward ±30 in the
		// direction of travel.
		if (distanceFromTarget > 0.04f)
		{
			if (mSideStepPosition - railStep < 0f)
			{
				mSideStepPosition += sideStepMovementStep;

				mSideStepAngleModifier = SmoothRailAngle(mSideStepAngleModifier, -SideStepAnglePower, iDeltaTime * 0.5f);
			}
			else
			{
				mSideStepPosition -= sideStepMovementStep;

				mSideStepAngleModifier = SmoothRailAngle(mSideStepAngleModifier, SideStepAnglePower, iDeltaTime * 0.5f);
			}

		}
		else
		{
			mSideStepAngleModifier = SmoothRailAngle(mSideStepAngleModifier, 0f, iDeltaTime);
		}
	}

	/// <summary>
	/// A milestone tile built outside monster mode places the character on it at half length + 0.6,
	/// which also makes it the active tile. Returning here skips the pickup flush. Otherwise, a
	/// hidden character flushes pickups up to the new tile.
	/// </summary>
	private void OnTileBuilt(Tile iTile, BezierCurve iRail, PickupSpawn[] iSpawns, int iIndex)
	{
		if (iTile.instructions != null)
		{
			Instruction instruction = iTile.instructions.FirstOrDefault(_instruction => _instruction.type == Instruction.Type.MileStonePickup);

			if (instruction != null && !mRunnerController.isInMonsterMode)
			{
				float rotation;
				MoveRail(iTile, iRail, iRail.mLength * 0.5f + 0.6f, 0f, out rotation);

				return;
			}
		}

		if (status == Status.Hidden)
		{
			UpdatePickupSpawn(float.PositiveInfinity, iIndex);
		}
	}

	/// <summary>
	/// Skipped while mocking. The Translate uses the rotation from the previous frame, because the
	/// rotation is written after it.
	/// </summary>
	private void UpdateAvatarMovement(float iDeltaTime)
	{
		if (status == Status.RunnerMocking)
		{
			return;
		}

		Vector3 avatarPosition;

		if (!mBlendRailPositionWithMenuPosition)
		{
			avatarPosition = mRailPosition + new Vector3(0, mJumpValue, 0);
		}
		else
		{
			mBlendRailPositionWithMenuPositionTime += iDeltaTime;

			var menuSetData = CommonObjects.menuEnvironment.menuSetData;

			Vector3 menuPosition = menuSetData.CatchCharacterLocation;
			Vector3 railPosition = mRailPosition + new Vector3(0, mJumpValue, 0);

			// The curve maps elapsed seconds to a 0..1 weight from the menu position to the rail
			// position. The blend flag clears once more than one second has passed.
			float pt = MenuRunPositionBlendAnimation.Evaluate(mBlendRailPositionWithMenuPositionTime);

			avatarPosition = Vector3.Lerp(menuPosition, railPosition, pt);

			if (mBlendRailPositionWithMenuPositionTime > 1f)
			{
				mBlendRailPositionWithMenuPosition = false;
			}
		}

		mAvatar.transform.position = avatarPosition;

		mAvatar.transform.Translate(0f, 0f, mSideStepPosition);

		mAvatar.transform.eulerAngles = new Vector3(0f, mRailAngle + mSideStepAngleModifier);
	}

	/// <summary>
	/// While hidden the alpha is fed a height of 20. Otherwise the shadow sits 0.02 above rail
	/// height under the avatar, and its alpha follows the jump height + 0.1.
	/// </summary>
	private void UpdateGroundShadow()
	{
		if (mAvatar == null)
		{
			return;
		}

		if (status == Status.Hidden)
		{
			mShadow.UpdateShadowAlpha(20);

			return;
		}

		Vector3 pos = mAvatar.transform.position;

		mShadow.position = new Vector3(pos.x, mRailPosition.y + 0.02f, pos.z);

		float heightDif = pos.y - mRailPosition.y;

		mShadow.UpdateShadowAlpha(heightDif + 0.1f);
	}

	/// <summary>
	/// Eases toward 0 or 1 at a rate of 10 × delta using last frame's flag, then updates the flag
	/// for the next frame. It is false when there is no tile.
	/// </summary>
	private void UpdateTileShadow(float iDeltaTime)
	{
		if (mInTileShadow)
		{
			mInTileShadowValue = Mathf.Lerp(mInTileShadowValue, 1f, iDeltaTime * 10f);
		}
		else
		{
			mInTileShadowValue = Mathf.Lerp(mInTileShadowValue, 0f, iDeltaTime * 10f);
		}

		if (mAvatar != null)
		{
			mAvatar.ApplyShadow(mInTileShadowValue);
		}

		if (mActiveTile == null)
		{
			mInTileShadow = false;

			return;
		}

		mInTileShadow = mActiveTile.PositionIsAffectedByShadow(mAvatar.transform.position);
	}

	/// <summary>
	/// Running resets the gap to 0.7 and clears the turn intention; callers that need another gap
	/// assign it afterwards. Hidden flushes pickups up to the path head. MenuIdle takes its scale
	/// from menu data; every other status targets RunAvatarScale.
	/// </summary>
	private void onStatusChanged(Status iValue)
	{
		if (iValue == Status.Running)
		{
			mTurnIntension = RoadBuilder.RailTurn.None;

			distanceFromRunner = InitialDistanceFromRunner;

			mAvatar.enable = true;

			mAvatar.AnimateRun();
		}

		if (iValue == Status.Hidden)
		{
			mAvatar.enable = false;

			mJumpValue = 0;

			UpdatePickupSpawn(float.PositiveInfinity, mPathController.pathHeadIndex);
		}

		if (iValue == Status.Waiting)
		{
			mAvatar.enable = true;

			mAvatar.AnimateRest();
		}

		if (iValue == Status.MenuIdle)
		{
			mAvatar.enable = true;

			mAvatar.ResetAnimationStates();


			var menuSetData = CommonObjects.menuEnvironment.menuSetData;

            mAvatar.scale = menuSetData.CatchCharacterScale;


			avatar.ResetAnimationStates();
			avatar.SetAwakePose();

			mSideStepPosition = 0;
			mSideStepAngleModifier = 0;
		}
		else
		{
			mTargetAvatarScale = RunAvatarScale;
		}

		if (iValue == Status.PunchFlying)
		{
			mAvatar.AnimatePunchFly();

			mPunchJumpAnimation = 0;
		}

		if (iValue == Status.RunnerMocking)
		{
			mAvatar.AnimateMocking();
		}
	}

	/// <summary>
	/// Checks in priority order: punch flight, menu tile, turn tile, milestone, then obstacle or
	/// free tile. It is reached from MoveRail's activeTile setter with mActiveTile already equal to
	/// iTile, so the nested MoveRail below does not fire this again.
	/// </summary>
	private void OnChangeTile(Tile iTile)
	{
		if (status == Status.PunchFlying)
		{
			mTargetSideStepPosition = SideStepPosition.Middle;

			return;
		}

		if (iTile.type == Tile.TileType.MenuEnviroment)
		{
			mTargetSideStepPosition = SideStepPosition.Middle;

			return;
		}

		bool isTurn = iTile.type == Tile.TileType.Turn;

		if (isTurn)
		{
			SetMovementForTurnTile(iTile);

			return;
		}

		if (iTile.instructions != null)
		{
			Instruction milestoneInstruction = iTile.instructions.FirstOrDefault(_instruction => _instruction.type == Instruction.Type.MileStonePickup);

			// Only when the gap exceeds 3 and the runner is not in monster mode. Running sets a
			// stop at half length + 0.6; Hidden jumps straight to Waiting at half length + 0.7 and
			// places the avatar at once.
			if (milestoneInstruction != null && distanceFromRunner > DistanceAtWitchSpawnAnimates * 2 && !mRunnerController.isInMonsterMode)
			{
				mTargetSideStepPosition = SideStepPosition.Middle;


				if (status == Status.Running)
				{
					mPendingMilestone = new PendingMilestoneStop(iTile.mainRail.mLength * 0.5f + 0.6f, iTile);
				}
				else if (status == Status.Hidden)
				{
					status = Status.Waiting;

					mWaitingTile = iTile;
					mWaitingRail = iTile.mainRail;
					mWaitingIndex = iTile.pathIndex;

					mWaitingTileLength = mWaitingRail.mLength * 0.5f + InitialDistanceFromRunner;

					float rotation;
					MoveRail(mWaitingTile, mWaitingRail, mWaitingTileLength, 0f, out rotation);

					UpdateAvatarMovement(0f);
					UpdatePickupSpawn(float.PositiveInfinity, mWaitingIndex);
				}
			}
		}

		// This runs even after the milestone branch, so the lane set above can be replaced.
		if (iTile.type == Tile.TileType.Obsticle)
		{
			SetMovementForObstacleTile(iTile);
		}
		else
		{
			SetMovementForFreeTile(iTile);
		}

	}

		/// <summary>
		/// Reacts only when monster mode turns on while the character is hidden. It appears at
		/// 16.5, just under the hide distance, and is placed immediately. The status is set before
		/// the gap because Running resets the gap.
		/// </summary>
		private void OnRunnerMonsterModeChange(bool iMonsterModeEnabled)
	{
		if (!iMonsterModeEnabled)
		{
			return;
		}

		if (status != Status.Hidden)
		{
			return;
		}

		float monsterSeparation = 16.5f;

		status = Status.Running;

		distanceFromRunner = monsterSeparation;

		UpdateRailMovement(0f);
		UpdateAvatarMovement(0f);
	}

	/// <summary>
	/// Switches to PunchFlying before anything else. The reward callback uses the set name and loop
	/// count read at capture time. mSessionStats must already be set by StartRun.
	/// </summary>
	private void OnCapturedByMonster()
	{
		status = Status.PunchFlying;

		SoundSystem.PlayAudioClipGroup("CatchCapturedByMonster", 1f);

		var locationName = mActiveTile.Set;
		var locationLoop = mPathController.GetSetLoopCount(locationName);

		CommonObjects.fxManager.Spawn(FxBase.FxType.IgorBag, ()=>ShopManager.RewardIgorCapture(locationName,locationLoop));
		mSessionStats.igorCatch++;

		if (OnCapturedByMonsterEvent != null)
		{
			OnCapturedByMonsterEvent();
		}
	}

	private void SetMovementForObstacleTile(Tile iTile)
	{
		{
			// hasUnblockedLane is true when at least one lane is not
			// JumpBlocked. The early return is taken only when all three lanes are JumpBlocked,
			// since no lane could then be picked and the do/while loop below would never end.
			bool hasUnblockedLane = !(
				iTile.obstacleConfiguration[0] == Tile.ObstacleConfiguration.JumpBlocked &&
					iTile.obstacleConfiguration[1] == Tile.ObstacleConfiguration.JumpBlocked &&
					iTile.obstacleConfiguration[2] == Tile.ObstacleConfiguration.JumpBlocked
				);

			if (!hasUnblockedLane)
			{
				Debug.LogError("Catch Runner: Unable to solve tile (" + iTile.name + " " + iTile.pathIndex + ") movement.");

				return;
			}
		}

		// Lane indices are 0 Left, 1 Middle, 2 Right. If every lane is Fall or JumpBlocked, Fall
		// lanes become acceptable and are jumped.
		bool banSlide = (iTile.obstacleConfiguration[0] == Tile.ObstacleConfiguration.Fall ||
		   iTile.obstacleConfiguration[0] == Tile.ObstacleConfiguration.JumpBlocked) &&
		   (iTile.obstacleConfiguration[1] == Tile.ObstacleConfiguration.Fall ||
		   iTile.obstacleConfiguration[1] == Tile.ObstacleConfiguration.JumpBlocked) &&
		   (iTile.obstacleConfiguration[2] == Tile.ObstacleConfiguration.Fall ||
		   iTile.obstacleConfiguration[2] == Tile.ObstacleConfiguration.JumpBlocked);

		// Picks random indices until one is acceptable. For example, [Fall, RunBlocked,
		// JumpBlocked] with Fall not allowed leaves only 1, which is a jump; [Fall, JumpBlocked,
		// Fall] allows 0 or 2.
		int randomIndex;
		do
		{
			randomIndex = UnityEngine.Random.Range(0, 3);
		}
		while (iTile.obstacleConfiguration[randomIndex] == Tile.ObstacleConfiguration.JumpBlocked || (!banSlide && iTile.obstacleConfiguration[randomIndex] == Tile.ObstacleConfiguration.Fall));

		bool tempPositionIsAllowed = !(
										   iTile.obstacleConfiguration[(int)mTargetSideStepPosition] == Tile.ObstacleConfiguration.JumpBlocked ||
											   (!banSlide && iTile.obstacleConfiguration[(int)mTargetSideStepPosition] == Tile.ObstacleConfiguration.Fall));

		// A car hit within the last 2 seconds counts as recent.
		bool carLaneBlocked = Time.timeSinceLevelLoad - mCarLaneBlockTimestamp < 2f;

		bool onMiddleLane = mTargetSideStepPosition == SideStepPosition.Middle;
		// From the middle, the character moves away from the last car's lane if the opposite side
		// is acceptable; this does not check the timestamp. Off the middle, a recent hit keeps the
		// current lane if that lane is acceptable.
		if (onMiddleLane)
		{
			//If blocked by car - get out of alignment
			if (mCarLaneBlock == CarObstacle.Lane.Left)
			{
				bool alignRight = !(iTile.obstacleConfiguration[2] == Tile.ObstacleConfiguration.JumpBlocked ||
									(!banSlide && iTile.obstacleConfiguration[2] == Tile.ObstacleConfiguration.Fall));

				if (alignRight)
				{
					randomIndex = 2;
				}
			}
			else if (mCarLaneBlock == CarObstacle.Lane.Right)
			{
				bool alignLeft = !(iTile.obstacleConfiguration[0] == Tile.ObstacleConfiguration.JumpBlocked ||
								   (!banSlide && iTile.obstacleConfiguration[0] == Tile.ObstacleConfiguration.Fall));

				if (alignLeft)
				{
					randomIndex = 0;
				}
			}
		}
		else if (carLaneBlocked && tempPositionIsAllowed)
		{
			randomIndex = (int)mTargetSideStepPosition;
		}

		float jumpAtDistance = iTile.obstacleStartPoint + ObstacleDistanceJumpOffset;

		// RunBlocked and Fall lanes queue a jump, Slide queues a slide, and any other
		// configuration queues nothing. The lane is committed last.
		if (iTile.obstacleConfiguration[randomIndex] == Tile.ObstacleConfiguration.RunBlocked ||
		    iTile.obstacleConfiguration[randomIndex] == Tile.ObstacleConfiguration.Fall)
		{
			QueueAction(QueuedAction.MovementAction.Jump, iTile.pathIndex, jumpAtDistance);
		}
		else if (iTile.obstacleConfiguration[randomIndex] == Tile.ObstacleConfiguration.Slide)
		{
			QueueAction(QueuedAction.MovementAction.Slide, iTile.pathIndex, jumpAtDistance);
		}

		mTargetSideStepPosition = (SideStepPosition)randomIndex;
	}

	/// <summary>
	/// Any intention other than Left, including None, goes Right.
	/// </summary>
	private void SetMovementForTurnTile(Tile iTile)
	{
		if (mTurnIntension == RoadBuilder.RailTurn.Left)
		{
			mTargetSideStepPosition = SideStepPosition.Left;
		}
		else
		{
			mTargetSideStepPosition = SideStepPosition.Right;
		}
	}

	/// <summary>
	/// 50% chance to recentre; otherwise the current lane is kept.
	/// </summary>
	private void SetMovementForFreeTile(Tile iTile)
	{
		int randomIndex = UnityEngine.Random.Range(0, 2);

		if (randomIndex == 0)
		{
			mTargetSideStepPosition = SideStepPosition.Middle;

			return;
		}

	}

	private void QueueAction(QueuedAction.MovementAction iAction, int iTileIdex, float iRailLength)
	{
		var action = new QueuedAction(iAction, iTileIdex, iRailLength);

		mQueuedActions.Enqueue(action);
	}

	/// <summary>
	/// Runs at most one action per frame. An action for an earlier tile is dropped, one per frame;
	/// actions for later tiles wait until their tile is reached.
	/// </summary>
	private void UpdateActionQueue(float iLengthInTileSpace, int iTileIndex)
	{
		if (mQueuedActions.Count == 0)
		{
			return;
		}

		QueuedAction nextAction = mQueuedActions.Peek();

		if (nextAction == null)
		{
			return;
		}

		if (nextAction.tileIndex < iTileIndex)
		{
			mQueuedActions.Dequeue();
			return;
		}

		if (nextAction.tileIndex == iTileIndex && nextAction.railLength <= iLengthInTileSpace)
		{
			ExecuteAction(mQueuedActions.Dequeue());
		}
	}

	private void ExecuteAction(QueuedAction iAction)
	{
		if (iAction.action == QueuedAction.MovementAction.Jump)
		{
			Jump();
		}

		if (iAction.action == QueuedAction.MovementAction.Slide)
		{
			Slide();
		}
	}

	private void UpdateJumpingLogic(float iDeltaTime)
	{
		UpdateJumpingAnimation(iDeltaTime);
	}

	/// <summary>
	/// A jump during a jump keeps the animation going. Past halfway, time is mirrored (0.7 becomes
	/// 0.3); before halfway it continues unchanged.
	/// </summary>
	private void Jump()
	{
		if (mJumpingAnimationActive)
		{
			if (mJumpingAnimationTime > 0.5f)
			{
				mJumpingAnimationTime = 1f - mJumpingAnimationTime;
			}
		}
		else
		{
			mJumpingAnimationTime = 0f;
		}

		mJumpingAnimationActive = true;

		mAvatar.AnimateJump();
	}

	private void UpdateJumpingAnimation(float iDeltaTime)
	{
		if (!mJumpingAnimationActive || status == Status.PunchFlying)
		{
			return;
		}

		// Time advances 1.5 per second, so a full jump lasts about 0.67 s. At 1 the height returns
		// to 0 and landing runs.
		mJumpingAnimationTime += iDeltaTime * DistanceAtWitchSpawnAnimates;
		mJumpValue = mJumpingAnimationCurve.Evaluate(mJumpingAnimationTime);

		if (mJumpingAnimationTime >= 1f)
		{
			mJumpValue = 0f;
			mJumpingAnimationActive = false;

			OnLanding();
		}
	}

	private void OnLanding()
	{
		if (status != Status.RunnerMocking)
		{
			mAvatar.AnimateRun();
		}
	}

	private void Slide()
	{
		mAvatar.AnimateSlide();
	}

	/// <summary>
	/// First flushes every pickup on each tile from the catch-up cursor up to iIndex - 1; the
	/// cursor advances even when no tile is returned. Then it spawns the current tile's pickups
	/// that lie before iDistance - 0.55; an infinite distance spawns all of them.
	/// </summary>
	private void UpdatePickupSpawn(float iDistance, int iIndex)
	{
		mLastSpawnRequestedTile = iIndex;

		while (mLastSpawnProcessedTile < iIndex)
		{
			QueueTilePath.TileRailPair tileRailPair;
			RoadBuilder.TileRequestResult tileRequestResult = mPathController.GetTilePair(mLastSpawnProcessedTile, out tileRailPair);

			if (tileRailPair != null)
			{
				SpawnAllPickups(tileRailPair);
			}

			mLastSpawnProcessedTile++;
		}

		QueueTilePath.TileRailPair requestedTile;
		RoadBuilder.TileRequestResult requestedTileResult = mPathController.GetTilePair(iIndex, out requestedTile);

		if (requestedTile != null)
		{
			SpawnPickups(iDistance - SpawnDistanceOffset, requestedTile);
		}
	}

	/// <summary>
	/// Walks the spawns in array order from nextSpawnIndex and stops at the first one at or beyond
	/// the limit. For example, a limit of 4.45 with lengths [1, 3, 4.6] spawns two and leaves the
	/// index at 2.
	/// </summary>
	private void SpawnPickups(float iDistance, QueueTilePath.TileRailPair iTileRailPair)
	{
		if (iTileRailPair.pickupSpawns == null ||
			iTileRailPair.nextSpawnIndex >= iTileRailPair.pickupSpawns.Length)
		{
			return;
		}

		var cursorLength = iTileRailPair.pickupSpawns[iTileRailPair.nextSpawnIndex].pathLength;

		while (cursorLength < iDistance)
		{
			SpawnPickup(iTileRailPair.pickupSpawns[iTileRailPair.nextSpawnIndex], iTileRailPair.tile, iTileRailPair.rail);

			iTileRailPair.nextSpawnIndex++;

			if (iTileRailPair.nextSpawnIndex < iTileRailPair.pickupSpawns.Length)
			{
				cursorLength = iTileRailPair.pickupSpawns[iTileRailPair.nextSpawnIndex].pathLength;
			}
			else
			{
				cursorLength = float.PositiveInfinity;
			}
		}
	}

	/// <summary>
	/// Spawns the rest of the array; nextSpawnIndex stored on the pair keeps each spawn from
	/// happening twice.
	/// </summary>
	private void SpawnAllPickups(QueueTilePath.TileRailPair iTileRailPair)
	{
		if (iTileRailPair.pickupSpawns == null)
		{
			return;
		}

		while (iTileRailPair.nextSpawnIndex <= iTileRailPair.pickupSpawns.Length - 1)
		{
			SpawnPickup(iTileRailPair.pickupSpawns[iTileRailPair.nextSpawnIndex], iTileRailPair.tile, iTileRailPair.rail);

			iTileRailPair.nextSpawnIndex++;
		}
	}

	/// <summary>
	/// Records the rail angle on the spawn. A negative pathLength extends the position backward
	/// along the starting direction.
	/// </summary>
	private void SpawnPickup(PickupSpawn iPickupSpawn, Tile iTile, BezierCurve iRail)
	{
		float angle;
		Vector3 position = iTile.TransformRail(iRail, iPickupSpawn.pathLength, out angle);

		iPickupSpawn.railAngle = angle;

		if (iPickupSpawn.pathLength < 0)
		{
			float prevAngle = Mathf.Deg2Rad * -angle;
			var backwardSpawnVector = new Vector3(Mathf.Cos(prevAngle), 0, Mathf.Sin(prevAngle)) * iPickupSpawn.pathLength;
			position += backwardSpawnVector;
		}

		// The lateral offset is perpendicular to the rail: ±0.43 by lane, the same values as the
		// side step, plus xOffset.
		float angleOffset = Mathf.Deg2Rad * (-angle + 90f);

		float posOffset = 0f;

		if (iPickupSpawn.lane == PickupSpawn.Lane.Left)
		{
			posOffset += 0.43f;
		}
		else if (iPickupSpawn.lane == PickupSpawn.Lane.Right)
		{
			posOffset += -0.43f;
		}

		var spawnPositionOffset = new Vector3(Mathf.Cos(angleOffset), 0, Mathf.Sin(angleOffset)) * (posOffset + iPickupSpawn.xOffset);

		position += spawnPositionOffset;

		Vector3 heightOffset = new Vector3(0, iPickupSpawn.yPosition, 0);

		// Pickups within a squared distance of 1.5 (about 1.22 units) of the rail position while
		// visible are spawned with animation. In punch flight the target is the spawn point
		// itself; otherwise it is 0.3 above the avatar.
		bool directFly = status != Status.Hidden && (position - mRailPosition).sqrMagnitude < DistanceAtWitchSpawnAnimates;
		bool punchFly = directFly && status == Status.PunchFlying;

		if (directFly)
		{
			Vector3 targetPosition = punchFly ? position + heightOffset : mAvatar.transform.position + new Vector3(0, 0.3f, 0);

			mPickUpManager.SpawnWithAnimation(iPickupSpawn, position + heightOffset, targetPosition, punchFly);
		}
		else
		{
			mPickUpManager.Spawn(iPickupSpawn, position + heightOffset);
		}
	}
}
