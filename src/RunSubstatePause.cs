/*
 * Runs the paused part of a run: on wake it stops time, updates the runner once with zero delta,
 * hands the session stats to the pause GUI and shows it. The GUI's callbacks resume through the
 * Run substate, end the session, or swap the pause GUI for a debug runner-control object. Suspend
 * hides both.
 */
using UnityEngine;

public class RunSubstatePause : RunSubstate {
	private GameObject mDebugControlGuiGO = null;
	private PauseGui mPauseGui = null;
	
	public RunSubstatePause( RunSuperState iStateManager ) : base( iStateManager ) {
	}

	/// <summary>
	/// Write-only toggle: setting true creates a GameObject with debug controls wired to the runner
	/// and to resume into Run, and setting false destroys it. Setting the value it already has does
	/// nothing.
	/// </summary>
	private bool enableDebugControlGui {
		set {
			bool old = mDebugControlGuiGO != null;
			if( old == value ) return;
			if( !old ) {
				mDebugControlGuiGO = new GameObject( "Debug Runner control GUI" );
				mDebugControlGuiGO.AddComponent<DebugGui_RunnerControls>().mRoadRunner = CommonObjects.runnerController;
				mDebugControlGuiGO.GetComponent<DebugGui_RunnerControls>().ResumeGame = delegate() { mStateManager.nextSubstate = RunSuperState.SubState.Run; };
			}
			else {
				GameObject.Destroy( mDebugControlGuiGO );
				mDebugControlGuiGO = null;
			}
		}
	}
	
	public override void Initialize() {
		mPauseGui = new PauseGui( CommonObjects.runnerController, mStateManager, ContinueRun, delegate() { mStateManager.EndSession(); }
	                         	, delegate() {
	                         		mPauseGui.enable = false;
	                         		enableDebugControlGui = true;
	                         	} );
		enableDebugControlGui = false;
		mPauseGui.enable = false;
		mState = State.Initialized;
	}
	
	public override void AwakeAfterSuspension() {
		TimeScaleController.timeScale = TimeScaleController.TimeScaleType.Stopped;
		CommonObjects.runnerController.Update( 0f );
		mPauseGui.activeSessionStats = mStateManager.sessionStats;
		mPauseGui.enable = true;
		mState = State.Initialized;
	}
	
	public override void Update( float iDeltaTime ) {
		mState = State.Running;
		mPauseGui.Update( iDeltaTime );
	}
	
	private void ContinueRun() {
		RunSubstateRun runState = mStateManager.mGameStatesProcessors[(int)RunSuperState.SubState.Run] as RunSubstateRun;
		// Marks this resume as coming from pause, so the run substate starts a short time ramp
		// unless the tutorial overrides time.
		runState.initializationParameters = new RunSuperState.RunInitializationParameters(){ startType = RunSuperState.RunInitializationParameters.StartType.Pause };
		mStateManager.nextSubstate = RunSuperState.SubState.Run;
	}
	
	public override void ProcessInput( Touch iTouch, InputProcessor.InterpretedAction iInterpretedAction, float iGyro ) {
		mPauseGui.ProcessInput( iTouch );
	}
	
	public override void Suspend() {
		enableDebugControlGui = false;
		mPauseGui.enable = false;
		mState = State.Suspended;
	}
}
