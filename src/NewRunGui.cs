/*
 * Coordinates the run HUD. It creates an orthographic GUI camera, builds each GUI piece on it,
 * subscribes to challenge, reward, monster-transform and, during an obstacle event,
 * obstacle-destroyed events, and then starts disabled. Update ticks each piece, queues distance
 * milestone notifications and advances the start-of-run panel animations, and it re-lays
 * everything out on the frame after a screen size change. ProcessInput turns touches into begin,
 * hold and tap calls on the pieces.
 */
using System;
using UnityEngine;
using Assets.Scripts.Network;

public class NewRunGui
{
	private const int Layer = 5;
	/// <summary>
	/// Largest viewport-unit movement between press and release that still counts as a click.
	/// </summary>
	private const float InputMapClickPositionTolerance = 0.175f;
	private const float TapMaxTime = 0.2f;

	private Camera mGuiCamera;
	private StatsIndicator mStatsIndicator;
	private MonsterModeIndicator mMonsterModeIndicator;
	private RunNotificationsGui mNotificationsGui;
	private MonsterTapFxGui mMonsterTapFx;
	private TutorialOverlayGui mTutorialOverlay;
	private DebugWarningGui mDebugWarningGui;
	private RoadRunner mRunner;
	private RunSuperState mRunSuperState;
	private Action SwitchStateToPause;

	private Vector2 mLastScreenSize;
	/// <summary>
	/// Set when a resize is detected, so layout runs at the start of the next Update.
	/// </summary>
	private bool mUpdateGuiElementsPositions;

	private bool mTouchBegan;
	private Vector2 mInitialTouchPosition;

	/// <summary>
	/// Number of distance milestones already notified; GetDistanceMilestone turns it into the next
	/// distance.
	/// </summary>
	private int mMilestonesNotificationCount;
	private int mNextDistanceMilestone;

	private MenuBottomControlPanel mMenuPanel;
	private bool mFakePanelAnimated;
	private float mFakePanelAnimationTime;
	private bool mScheduleMonsterPanelExtension;
	private float mScheduleMonsterPanelExtensionTime;
	private float mInitialTouchTime;
	private bool mEnable = true;

	public NewRunGui(RoadRunner iRunner, RunSuperState iRunSuperState, Action iSwitchStateToPause)
	{
		if (iRunSuperState == null)
			Debug.LogError("Unable to initialize RunGui: RunSuperState cannot be null");

		mRunner = iRunner;
		mRunSuperState = iRunSuperState;
		SwitchStateToPause = iSwitchStateToPause;

		mGuiCamera = SetupGuiCamera();
		mStatsIndicator = new StatsIndicator(mGuiCamera, SwitchStateToPause);
		mMonsterModeIndicator = new MonsterModeIndicator(mGuiCamera, mRunner.mMonsterComponent, mRunner.TransformInToMonster);
		mNotificationsGui = new RunNotificationsGui(mGuiCamera);
		mDebugWarningGui = new DebugWarningGui(mGuiCamera);
		mMonsterTapFx = new MonsterTapFxGui(mGuiCamera);
		// When the tutorial overlay invokes this callback, it reapplies the monster button's
		// tutorial gating.
		mTutorialOverlay = new TutorialOverlayGui(mGuiCamera, () => mMonsterModeIndicator.OnEnable());


		mMenuPanel = new MenuBottomControlPanel(mGuiCamera, MenuBottomControlPanel.PanelState.Displayed);
		// The menu panel is only shown during the run-start animation.
		mMenuPanel.enabled = false;

		UpdateGuiPositions();

		mLastScreenSize = new Vector2(Screen.width, Screen.height);
		mNextDistanceMilestone = GetDistanceMilestone(mMilestonesNotificationCount);

		CommonObjects.challengeController.ChallengeCompletedDuringSession += QueueChallengeComplition;
		CommonObjects.runnerController.mMonsterComponent.TransformAttemptResult += OnMonsterTransformAttempt;
		iRunSuperState.RewardRecorded += QueueRewardNotification;

		if (ProfileManager.profile.prodEventData != null && !ProfileManager.profile.prodEventData.isEventCompleted &&
			ProfileManager.profile.prodEventData.type == Network.Api.Data.EventData.EventType.ObstaclesDestroyed)
			iRunner.obstacleDestroyed += mNotificationsGui.QueueEventDestructionNotification;

		// mEnable starts true, so this assignment passes the setter's guard and deactivates the
		// camera.
		enable = false;
	}

	public bool enable
	{
		get
		{
			return mEnable;
		}
		set
		{
			if (mEnable == value)
				return;

			mEnable = value;

			mGuiCamera.enabled = value;
			mGuiCamera.gameObject.SetActive(value);

			// Re-enabling the HUD reapplies the monster button's tutorial gating.
			if (value)
				mMonsterModeIndicator.OnEnable();
		}
	}

	public void Update(float iDeltaTime)
	{
		if (mUpdateGuiElementsPositions)
		{
			mUpdateGuiElementsPositions = false;
			UpdateGuiPositions();
		}

		mStatsIndicator.Update(mRunSuperState.sessionStats, iDeltaTime);
		mStatsIndicator.pauseButtonEnabled = ProfileManager.tutorialState != TutorialController.TutorialState.MonsterRecharge;
		mMonsterModeIndicator.Update(iDeltaTime);
		mNotificationsGui.Update(iDeltaTime);
		mMonsterTapFx.Update(iDeltaTime);
		mTutorialOverlay.Update(Time.deltaTime);
		// The panel animation and scheduled extension use unscaled time, so they advance
		// regardless of the time scale.
		UpdateFakePanelAnimation(Time.unscaledDeltaTime);
		UpdateDistanceNotification(mRunSuperState.sessionStats);
		UpdateScheduledMonsterPanelExtension(Time.unscaledDeltaTime);

		if (CheckScreenResize())
			mUpdateGuiElementsPositions = true;
	}

	public void ProcessInput(Touch iTouch)
	{
		// Touch tracking is dropped while the runner is knocked out.
		if (mRunner.knockedOut)
		{
			mTouchBegan = false;
			return;
		}

		// Only the first Began starts tracking, so further Began touches do not reset the start
		// position or time.
		if (iTouch.phase == TouchPhase.Began && !mTouchBegan)
		{
			mInitialTouchPosition = mGuiCamera.ScreenToViewportPoint(iTouch.position);
			mTouchBegan = true;
			mInitialTouchTime = Time.realtimeSinceStartup;

			var ray = mGuiCamera.ScreenPointToRay(iTouch.position);
			mMonsterModeIndicator.OnInputBegan(ray);
		}
		else if (iTouch.phase == TouchPhase.Ended)
		{
			mTouchBegan = false;

			var lEndTouchPosition = mGuiCamera.ScreenToViewportPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0));
			var delta = mInitialTouchPosition - new Vector2(lEndTouchPosition.x, lEndTouchPosition.y);

			// Example: a press at (0.5, 0.5) and release at (0.6, 0.6) move about 0.141, within
			// 0.175, so it counts as a click.
			if (delta.magnitude > InputMapClickPositionTolerance)
				return;
			
			var ray = mGuiCamera.ScreenPointToRay(iTouch.position);
			mStatsIndicator.ProcessInput(ray);
			mTutorialOverlay.OnInputRelease(ray);

			// Stats and the tutorial get any short-distance release, but the monster button also
			// requires the press to last at most 0.2 s.
			if (Time.realtimeSinceStartup - mInitialTouchTime <= TapMaxTime)
				mMonsterModeIndicator.OnInputTap(ray);

		}
		else if (iTouch.phase == TouchPhase.Canceled)
		{
			mTouchBegan = false;
		}
		else if (iTouch.phase == TouchPhase.Stationary || iTouch.phase == TouchPhase.Moved)
		{
			var ray = mGuiCamera.ScreenPointToRay(iTouch.position);
			mMonsterModeIndicator.OnInputHold(ray);
		}
	}

	public void OnRunStart()
	{
		mMilestonesNotificationCount = 0;

		// Start-distance abilities skip milestones already passed: a count of 3 makes the next
		// milestone 3000, and a count of 1 makes it 1000.
		if (mRunSuperState.sessionConfig.GetHasAbility(DefaultStats.Ability.StartRunFrom3000))
			mMilestonesNotificationCount = 3;
		else if (mRunSuperState.sessionConfig.GetHasAbility(DefaultStats.Ability.StartRunFrom1500))
			mMilestonesNotificationCount = 1;

		mNextDistanceMilestone = GetDistanceMilestone(mMilestonesNotificationCount);
	}
	
	public void Reset(bool iResurrectionReset = false)
	{
		// A resurrection keeps milestone progress, so passed distances are not announced again.
		if (!iResurrectionReset)
		{
			mMilestonesNotificationCount = 0;
			mNextDistanceMilestone = GetDistanceMilestone(mMilestonesNotificationCount);
		}

		mNotificationsGui.Reset();
		mTutorialOverlay.Reset();
		mMonsterModeIndicator.OnEnable();
	}

	public void RunStartPanelAnimation()
	{
		mFakePanelAnimated = true;
		mFakePanelAnimationTime = 0;
		mMenuPanel.enabled = true;
		mMenuPanel.ForceExtendDisplay();
		mMenuPanel.UpdateIndicators(iPulseIndicatorsOnExtendedPanel: false);
		mMenuPanel.panelState = MenuBottomControlPanel.PanelState.Hidden;

		mMonsterModeIndicator.ResetDisplay();
		mScheduleMonsterPanelExtension = true;
		mScheduleMonsterPanelExtensionTime = 0;
	}

	private int GetDistanceMilestone(int iMilestonesNotificationCount)
	{
		// The milestones run 500, 1000, 2000, 3000 and so on; for example, a count of 2 gives 1000
		// + 1 * 1000 = 2000.
		if (iMilestonesNotificationCount == 0)
			return 500;

		if (iMilestonesNotificationCount == 1)
			return 1000;

		return 1000 + (iMilestonesNotificationCount - 1) * 1000;
	}

	private void UpdateScheduledMonsterPanelExtension(float iUnscaledDeltaTime)
	{
		if (!mScheduleMonsterPanelExtension)
			return;

		mScheduleMonsterPanelExtensionTime += iUnscaledDeltaTime;

		if (mScheduleMonsterPanelExtensionTime >= 3)
		{
			mScheduleMonsterPanelExtension = false;
			mMonsterModeIndicator.panelState = MonsterModeIndicator.PanelState.Displayed;
		}
	}

	private void UpdateFakePanelAnimation(float iUnscaledDeltaTime)
	{
		if (!mFakePanelAnimated)
			return;

		// Each step is capped at 0.013 s, so long frames slow the 1.5 s animation instead of
		// skipping it; it takes at least about 116 frames.
		var dT = Mathf.Clamp(iUnscaledDeltaTime, 0, 0.013f);
		mMenuPanel.Update(dT);

		mFakePanelAnimationTime += dT;

		if (mFakePanelAnimationTime >= 1.5f)
		{
			mFakePanelAnimated = false;
			mMenuPanel.enabled = false;
		}
	}

	private void UpdateDistanceNotification(SessionStats iSessionStats)
	{
		if (iSessionStats == null)
			return;

		// At most one milestone is queued per frame, so a large distance jump is announced over
		// several frames.
		if (iSessionStats.distance < mNextDistanceMilestone)
			return;

		mNotificationsGui.QueueDistanceNotification(mNextDistanceMilestone);
		mMilestonesNotificationCount++;
		mNextDistanceMilestone = GetDistanceMilestone(mMilestonesNotificationCount);
	}

	private void UpdateGuiPositions()
	{
		mDebugWarningGui.UpdateGuiPositions();
		mStatsIndicator.UpdateGuiPositions();
		mMonsterModeIndicator.UpdateGuiPositions();
		// The notifications are placed below the stats indicator's lowest y, so the stats
		// indicator must be laid out first.
		mNotificationsGui.UpdateGuiPositions(mStatsIndicator.GetMinYBound());
		mMonsterTapFx.UpdateGuiPositions();
		mTutorialOverlay.UpdateGuiPositions();
	}

	private void QueueChallengeComplition(Challenge iChallenge)
	{
		mNotificationsGui.QueueNotification(iChallenge);
	}

	private void QueueRewardNotification(CastleManager.PriceConstructor[] iRewards)
	{
		mNotificationsGui.QueueNotification(iRewards);
	}

	private bool CheckScreenResize()
	{
		if (mLastScreenSize != new Vector2(Screen.width, Screen.height))
		{
			mLastScreenSize = new Vector2(Screen.width, Screen.height);
			return true;
		}

		return false;
	}

	private Camera SetupGuiCamera()
	{
		GameObject go = new GameObject("Run Gui");

		Camera cam = go.AddComponent<Camera>();

		// The camera clears only depth, so it draws over earlier cameras. It renders only the GUI
		// layer, and eventMask 0 stops it from sending Unity mouse events. Orthographic size 1
		// makes the view 2 world units tall.
		cam.clearFlags = CameraClearFlags.Depth;
		cam.backgroundColor = new Color(0, 0, 0, 0);
		cam.orthographic = true;
		cam.cullingMask = 1 << Layer;
		cam.eventMask = 0;
		cam.orthographicSize = 1;
		cam.farClipPlane = 1;
		cam.nearClipPlane = -1f;
		cam.depth = 1;
		return cam;
	}

	private void OnMonsterTransformAttempt(bool iSuccess)
	{
		// During the MonsterTransform tutorial stage a failed attempt is ignored. During
		// MonsterRecharge it pauses the game, and it also pauses when a charge can be purchased or
		// the network is verified.
		if (!iSuccess && ProfileManager.tutorialState == TutorialController.TutorialState.MonsterTransform)
			return;

		if (!iSuccess && ProfileManager.tutorialState == TutorialController.TutorialState.MonsterRecharge)
		{
			SwitchStateToPause();
		}

		if (!iSuccess 
		    && (ShopManager.CanPurchaseMonsterCharge() || NetworkController.isNetworkVerified))
		{
			SwitchStateToPause();
		}
	}
}
