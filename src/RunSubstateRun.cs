/*
 * Runs the active part of a session. Each frame it updates the runner, catchRunner, path, pickups,
 * camera, tutorial and effects, checks challenge progress, refreshes the run GUI and sets the time
 * scale. On wake it reads one-shot start parameters to choose a start animation and whether to
 * ramp time up along a loaded curve. Outside the editor, a frame whose unscaled delta reaches
 * three seconds switches to Pause.
 */
using UnityEngine;

public class RunSubstateRun : RunSubstate
{
    private const float TimeDilatationDuration = 1f;
    private const float UnexpectedPauseResumeLimit = 3f;
    /// <summary>
    /// Loaded once and shared by every instance; maps ramp progress to the manual time scale.
    /// </summary>
    private static AnimationCurve mTimeDilationOut = null;
	private NewRunGui mRunGui = null;
	private float mTimeDilatationAnimationTime = 0f;
	private bool mTimeDilatationActive = false;
	private bool mIgnoreTimeDeltaSuspend = false;
	private SoundLooperSource mRunMusic = null;

	public RunSubstateRun( RunSuperState iStateManager ) : base( iStateManager ) {
	}
	
	/// <summary>
	/// Set before this substate wakes and cleared after use, so each start type applies to one wake
	/// only.
	/// </summary>
	public RunSuperState.RunInitializationParameters initializationParameters {
		get;
		set;
	}
	
	public override void Initialize()
	{
		if( mTimeDilationOut==null )
			mTimeDilationOut = CurveConfig.LoadCurveConfig( "Various/Menu Props/Animations/TimeDilationOut" );

		mRunGui = new NewRunGui( CommonObjects.runnerController, mStateManager, delegate() { mStateManager.nextSubstate = RunSuperState.SubState.Pause; } );
		mRunGui.enable = false;
		mRunGui.Update( 0f );
		mRunMusic = SoundSystem.CreateSoundLoop( "Music", SoundLooperSource.Type.Music );
		mRunMusic.volume = 0.3f;
		
		mState = State.Initialized;
	}
	
	public override void AwakeAfterSuspension()
	{
		mRunGui.enable = true;
		mRunMusic.enabled = true;
		
		if( initializationParameters!=null ) {
			if( initializationParameters.startType==RunSuperState.RunInitializationParameters.StartType.MainMenu ) {
				mTimeDilatationAnimationTime = 0f;
				mTimeDilatationActive = true;
                mRunGui.OnRunStart();
				mRunGui.RunStartPanelAnimation();
			}
			else if( initializationParameters.startType==RunSuperState.RunInitializationParameters.StartType.EndGame ) {
				mTimeDilatationActive = false;
				mRunGui.RunStartPanelAnimation();
			}
			else if( initializationParameters.startType==RunSuperState.RunInitializationParameters.StartType.Pause && !CommonObjects.tutorialController.isTimeOverrideEnabled ) {
				// Starting at -0.5 makes the ramp last 1.5 seconds, reading the curve from
				// progress -0.5 up to 1.
				mTimeDilatationAnimationTime = -0.5f;
				mTimeDilatationActive = true;
			}
			
			initializationParameters = null;
		}
		
		UpdateTimeScale();
		// The first Update after waking skips the suspension check, since that frame's unscaled
		// delta can include time spent suspended.
		mIgnoreTimeDeltaSuspend = true;
		mState = State.Initialized;
	}
	
	public override void Update( float iDeltaTime )
	{
		mState = State.Running;
		
		CommonObjects.runnerController.Update( iDeltaTime );
		CommonObjects.catchRunner.Update( iDeltaTime );
		CommonObjects.pathController.Update( iDeltaTime );
		CommonObjects.pickupManager.Update( iDeltaTime );
		CommonObjects.sceneCamera.Update( iDeltaTime );
		CommonObjects.tutorialController.Update( iDeltaTime );
		CommonObjects.fxManager.Update( iDeltaTime );

        CommonObjects.challengeController.CheckCompletionDurringSession( mStateManager.sessionStats );

		mRunGui.Update( iDeltaTime );
		
		UpdateTimeScale();
		
		if( mIgnoreTimeDeltaSuspend )
			mIgnoreTimeDeltaSuspend = false;
		else
			CheckGameWasSuspended( Time.unscaledDeltaTime );
	}

	private void UpdateTimeScale()
	{
		if( !mTimeDilatationActive ) {
			if( !CommonObjects.tutorialController.isTimeOverrideEnabled )
				TimeScaleController.timeScale = TimeScaleController.TimeScaleType.Running;
			return;
		}
		
		mTimeDilatationAnimationTime += Time.unscaledDeltaTime;
		// Progress is unscaled seconds over the 1-second duration, so the ramp runs in real time
		// whatever scale it sets. For example, after 0.25 s the curve is read at 0.25.
		var animProgress = mTimeDilatationAnimationTime / TimeDilatationDuration;
		
		TimeScaleController.timeScale = TimeScaleController.TimeScaleType.ManualControl;
		TimeScaleController.manualControlTimeScale = mTimeDilationOut.Evaluate( animProgress );
		
		// Once a full second has elapsed the flag clears, and the next call returns to the normal
		// running scale unless the tutorial overrides time.
		if( mTimeDilatationAnimationTime>=TimeDilatationDuration )
			mTimeDilatationActive = false;
	}
	
	public override void ProcessInput( Touch iTouch, InputProcessor.InterpretedAction iInterpretedAction, float iGyro )
	{
		mRunGui.ProcessInput( iTouch );
		CommonObjects.runnerController.ProcessTouchInput( iTouch );
		CommonObjects.runnerController.ProcessMovementActionInput( iInterpretedAction );
		CommonObjects.runnerController.ProcessSideStepMovementInput( iGyro );
		CommonObjects.tutorialController.ProcessMovementActionInput( iInterpretedAction );
	}
	
	public override void Suspend()
	{
		mRunGui.enable = false;
		mRunMusic.enabled = false;
		mState = State.Suspended;
	}
	
	public void ResetGui( bool iResurrectionReset=false )
	{
		mRunGui.Reset( iResurrectionReset );
	}
	
	private void CheckGameWasSuspended( float iUnscaledDeltaTime )
    {
        if( Application.isEditor ) return;
        
        // A frame gap of 3 seconds or more is treated as an unexpected pause and switches to the
        // Pause substate.
        if( iUnscaledDeltaTime>=UnexpectedPauseResumeLimit )
			mStateManager.nextSubstate = RunSuperState.SubState.Pause;
    }
}
