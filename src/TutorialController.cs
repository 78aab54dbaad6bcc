/*
 * Drives the scripted tutorial runs. For the profile's current tutorial step it loads a fixed list
 * of override instructions and steps through them, one instruction per generated path block. A
 * path designer calls GenerateTutorialPathBlock, which lays down hand-picked tiles for the active
 * instruction and then advances the list. Update advances time-ended steps, eases the catch
 * separation and pushes time freezes to TimeScaleController. Runner events feed back in: a tile
 * trigger id matched to an instruction starts its freeze and overlays, player input clears the
 * freeze, and death rewinds to the last restore point.
 */
using System;
using UnityEngine;
using System.Linq;

/// <summary>
/// State is kept across sessions. The instruction array, the index, the restore index and the
/// blended separation stay set between InitializeSession calls until they are replaced.
/// </summary>
public class TutorialController
{
    /// <summary>
    /// The runner whose death and tile-trigger events are hooked in the constructor. It is also
    /// queried for jumping, sliding and monster mode, and Kill is called on it to end a run.
    /// </summary>
    private RoadRunner mRunnerController;
    /// <summary>
    /// Raised with the new state after a finished sequence adds 1 to ProfileManager.tutorialState.
    /// It fires before the follow-on MonsterTransform sequence is loaded.
    /// </summary>
    public event Action<TutorialState> TutorialStateChanged;    

    /// <summary>
    /// The instruction whose overrides the public properties report. It is usually
    /// mInstructions[mInstructionIndex], but OnRunnerDied and OnControlsTutorialSkip swap in
    /// instructions built on the spot that are not in the array. OnSessionEnd sets it to null.
    /// </summary>
    private OverrideInstruction mActiveOverrideInstruction;
    /// <summary>
    /// The steps of the current sequence, filled by GetTutorialInstructions and null until a
    /// session with a known sequence starts. OnRunnerTrigger searches this array for tile trigger
    /// ids.
    /// </summary>
    private OverrideInstruction[] mInstructions;
    /// <summary>
    /// Position in mInstructions. It is set to -1 before the first CompleteActiveInstruction so the
    /// increment lands on 0. Once it is at Length - 1 or beyond, the next completion ends the
    /// sequence.
    /// </summary>
    private int mInstructionIndex;
    /// <summary>
    /// Index of the most recent instruction flagged isRestorePoint; OnRunnerDied rewinds to it. It
    /// defaults to 0, is not reset by InitializeSession, and keeps its last value for a sequence
    /// that has no restore point.
    /// </summary>
    private int mRestoreInstructionIndex;
    /// <summary>
    /// Seconds since the active instruction began. It is reset in CompleteActiveInstruction and
    /// compared with endTime only for Time end triggers.
    /// </summary>
    private float mActiveInstructionTime;
    /// <summary>
    /// Receives each overlay of an instruction when its tile trigger fires or when the runner dies.
    /// It may have no handlers, so the broadcasting methods check for null first.
    /// </summary>
    public event OverlayBroadcastHandler OverlayBroadcast;

    /// <summary>
    /// Tutorial steps stored in the profile. Values 0 to 8 are ordered, and OnTutorialSequenceEnded
    /// moves to the next step by adding 1, so inserting or reordering members changes which step
    /// follows which.
    /// </summary>
    public enum TutorialState
    {
        Controls = 0,
        MonsterTransform = 1,
        CharacterUpgrade = 2,
        MonsterRecharge = 3,
        Resurrection = 4,
        Shop = 5,
        MonsterUpgrade = 6,
        CharacterPurchase = 7,
        Completed = 8,
        // Names the menus compare with: each stands for the step it equals, so that ++ still walks
        // the steps above in order.
        IntroductionTutorial = Controls,
        UpgradedCharacterReady = MonsterRecharge,
        RarityTutorial = Shop,
        GoRun = MonsterUpgrade,
        PlayerCanSwitchCharacter = CharacterPurchase,
        TutorialInvitationViewed = Completed,
        /// <summary>
        /// Skipped equals Completed, so InitializeSession treats a skipped tutorial exactly like a
        /// finished one.
        /// </summary>
        Skipped = Completed
    }

    /// <summary>
    /// Chooses which generator GenerateTutorialPathBlock runs. None has no case there, so it
    /// reaches the default branch, which throws.
    /// </summary>
    public enum PathDesignerOverride
    {
        None = 0,
        CastleFiller = 1,
        JumpSequenceOne = 2,
        JumpSequenceTwo = 3,
        SlideSequence = 4,
        ForestTransition = 5,
        Resurrection = 6,
        GyroSequence = 7,
        TurnRightSequence = 8,
        TurnLeftSequence = 9,
        MonsterTransitionOne = 10,
        MonsterTransitionTwo = 11,
        ForestFiller = 12,
        RoadObstacleRange = 13,
        RoadFiller = 14,
        CastleObstacleRange = 15,
        CastleTransition = 16

    }

    /// <summary>
    /// Reported through the resurrectionOverride property, which gives None whenever the controller
    /// is disabled.
    /// </summary>
    public enum ResurrectionOverride
    {
        None = 0,
        InstantBlink = 1
    }

    /// <summary>
    /// The kind of pause a tile trigger starts. Each value except None is cleared by a matching
    /// check in ProcessMovementActionInput. IgorCatch is also cleared in Update, and it slows time
    /// instead of stopping it.
    /// </summary>
    private enum TimeFreezeType
    {
        None = 0,
        Jump = 1,
        Slide = 2,
        TurnL = 3,
        TurnR = 4,
        MonsterMode = 5,
        IgorCatch = 6            
    }


    /// <summary>
    /// Signature for OverlayBroadcast; each call carries one overlay.
    /// </summary>
    public delegate void OverlayBroadcastHandler(TutorialOverlayGui.Overlay iOverlay);


    /// <summary>
    /// One step of a tutorial sequence: the path block to build, the overrides reported while the
    /// step is active, and the overlays or time freeze its first tile fires. Fields are filled
    /// through object initializers in the builder methods.
    /// </summary>
    private class OverrideInstruction
    {
        /// <summary>
        /// How a step ends. PathSequenceGenerated ends it once GenerateTutorialPathBlock has
        /// enqueued its block; Time ends it once mActiveInstructionTime reaches endTime in Update.
        /// Every instruction built in this class uses PathSequenceGenerated.
        /// </summary>
        public enum EndTriggerType
        {
            PathSequenceGenerated = 0,
            Time = 1
        }

        /// <summary>
        /// Readonly and set only in the constructor, so an object initializer cannot change the end
        /// trigger.
        /// </summary>
        public readonly EndTriggerType mEndTriggerType;
        public PathDesignerOverride pathDesignerOverride;
        public ResurrectionOverride resurrectionOverride;
        /// <summary>
        /// When true, Update eases mBlendedCatchSeparation toward catchSeparationOverrideDistance.
        /// When false, the blended value stays where it was.
        /// </summary>
        public bool catchSeparationOverride;
        public float catchSeparationOverrideDistance;
        /// <summary>
        /// Marks the step that OnRunnerDied rewinds to. CompleteActiveInstruction records its index
        /// when the step is reached.
        /// </summary>
        public bool isRestorePoint;
        /// <summary>
        /// Seconds the step lasts; it is read only for the Time end trigger.
        /// </summary>
        public float endTime;
        /// <summary>
        /// Overlays broadcast when this step's tile trigger fires. Null means no overlays, and this
        /// field then gives the step no trigger.
        /// </summary>
        private TutorialOverlayGui.Overlay[] mOverlays;
        private TimeFreezeType mTimeFreeze;
        /// <summary>
        /// The controller's properties of the same names pass these flags through while the
        /// controller is enabled.
        /// </summary>
        public bool unendingMonsterTimeOverride;
        public bool forceEndMonsterOverride;

        /// <summary>
        /// Takes only the end trigger. Everything else comes from the initializer, whose
        /// assignments run in the order written.
        /// </summary>
        public OverrideInstruction(EndTriggerType iEndTriggerType)
        {
            mEndTriggerType = iEndTriggerType;
        }

        /// <summary>
        /// Setting any value other than None also gives the step a tile trigger id, so
        /// OnRunnerTrigger can find the step and apply the freeze.
        /// </summary>
        public TimeFreezeType timeFreeze
        {
            get { return mTimeFreeze; }
            set
            {
                mTimeFreeze = value;

                //a time freeze needs a tile trigger to start it
                if (mTimeFreeze != TimeFreezeType.None && !imbedTileTrigger)
                {
                    imbedTileTrigger = true;
                    // The id is drawn once per instruction. When both timeFreeze and overlays are
                    // set, whichever setter runs first draws it, and the second keeps it because
                    // imbedTileTrigger is already true. The integer overload of Random.Range
                    // excludes its upper bound, so ids run from int.MinValue to int.MaxValue - 1.
                    tileTriggerId = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
                }
            }
        }

        /// <summary>
        /// Any non-null array, even an empty one, turns on the tile trigger.
        /// </summary>
        public TutorialOverlayGui.Overlay[] overlays
        {
            get { return mOverlays; }
            set
            {
                mOverlays = value;

                //overlays need a tile trigger to be broadcast
                if (mOverlays != null && !imbedTileTrigger)
                {
                    imbedTileTrigger = true;
                    // Follows the same id rule as the timeFreeze setter, so a later timeFreeze
                    // assignment keeps this id.
                    tileTriggerId = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
                }
            }
        }

        /// <summary>
        /// Becomes true once timeFreeze or overlays gives the step a trigger, and is never set back
        /// to false.
        /// </summary>
        public bool imbedTileTrigger { get; private set; }

        /// <summary>
        /// Stays 0 until a trigger is created. After that it is a random id that OnRunnerTrigger
        /// matches against the ids the runner broadcasts.
        /// </summary>
        public int tileTriggerId { get; private set; }
    }


    /// <summary>
    /// The catch separation, eased toward the active instruction's target on each Update. It starts
    /// at 1 and is not reset between sessions, so a new sequence blends from the last value.
    /// </summary>
    float mBlendedCatchSeparation = 1;

    /// <summary>
    /// The pause currently applied. It is copied from the instruction whose tile trigger fired and
    /// cleared by input or by Update. It is read even while the controller is disabled, so Update
    /// can release a freeze left over after a sequence ends.
    /// </summary>
    TimeFreezeType timeFreeze { get; set; }


    /// <summary>
    /// True while a sequence is running. The override properties below return neutral defaults when
    /// it is false.
    /// </summary>
    public bool enabled { get; private set; }

    /// <summary>
    /// True while any freeze is pending, including IgorCatch, which slows time rather than stopping
    /// it.
    /// </summary>
    public bool isTimeOverrideEnabled
    {
        get { return (timeFreeze != TimeFreezeType.None); }            
    }

    /// <summary>
    /// Read by GenerateTutorialPathBlock to pick the block. Returns None when disabled. While
    /// enabled with no active instruction, it logs an error naming the current tutorial state.
    /// </summary>
    public PathDesignerOverride pathDesignerOverride
    {
        get
        {
            if (!enabled)
                return PathDesignerOverride.None;

            if (mActiveOverrideInstruction == null)
                Debug.LogError("TutorialController: Request for PathDesignerOverride while mActiveOverrideInstruction is null. Occurred during " + ProfileManager.tutorialState);

            return mActiveOverrideInstruction.pathDesignerOverride;
        }
    }

    /// <summary>
    /// While enabled, returns the active instruction's value. During a death rewind that is the
    /// resurrection instruction's InstantBlink.
    /// </summary>
    public ResurrectionOverride resurrectionOverride
    {
        get
        {
            if (!enabled)
                return ResurrectionOverride.None;

            return mActiveOverrideInstruction.resurrectionOverride; 
        }
    }

    /// <summary>
    /// Tells the catch logic whether to use catchSeparationOverrideDistance; false when disabled.
    /// </summary>
    public bool catchSeparationOverride
    {
        get
        {
            if (!enabled)
                return false;

            return mActiveOverrideInstruction.catchSeparationOverride;
        }
    }

    /// <summary>
    /// Returns the eased value, not the instruction's raw target, so consumers see a gradual
    /// change, and 0 when disabled. It does not check catchSeparationOverride, so for steps that
    /// turn the override off it keeps returning the last blended value.
    /// </summary>
    public float catchSeparationOverrideDistance
    {
        get
        {
            if (!enabled)
                return 0;

            return mBlendedCatchSeparation;
        }
    }


    /// <summary>
    /// Tells GenerateTutorialPathBlock whether to put an InstructionBroadcastTrigger on the first
    /// tile of the block.
    /// </summary>
    public bool imbedTileTrigger
    {
        get
        {
            if (!enabled)
                return false;

            return mActiveOverrideInstruction.imbedTileTrigger;
        }
    }

    /// <summary>
    /// Returns 0 when disabled. imbedTileTrigger is false in that case, so the 0 is never put on a
    /// tile.
    /// </summary>
    public int tileTriggerId
    {
        get
        {
            if (!enabled)
                return 0;

            return mActiveOverrideInstruction.tileTriggerId;
        }
    }

    public bool unendingMonsterTimeOverride
    {
        get
        {
            if (!enabled)
                return false;

            return mActiveOverrideInstruction.unendingMonsterTimeOverride;
        }
    }

    /// <summary>
    /// None of the instructions built in this class set forceEndMonsterOverride, so this returns
    /// false.
    /// </summary>
    public bool forceEndMonsterOverride
    {
        get
        {
            if (!enabled)
                return false;

            return mActiveOverrideInstruction.forceEndMonsterOverride;
        }
    }


    /// <summary>
    /// Hooks the death and tile-trigger events. OnRunnerDied ignores deaths while the controller is
    /// disabled, while OnRunnerTrigger only needs a loaded instruction array.
    /// </summary>
    public TutorialController(RoadRunner iRunnerController)
    {
        mRunnerController = iRunnerController;
        mRunnerController.runnerDied += OnRunnerDied;
        mRunnerController.broadcastTrigger += OnRunnerTrigger;
    }

    /// <summary>
    /// Starts the sequence for ProfileManager.tutorialState at the beginning of a run. Controls,
    /// MonsterTransform and MonsterRecharge load their arrays. CharacterUpgrade, Shop and
    /// MonsterUpgrade get null from GetTutorialInstructions and log an error. On success it enables
    /// the controller and advances from index -1, so instruction 0 becomes active.
    /// </summary>
    public void InitializeSession()
    {
        // Completed and its aliases TutorialInvitationViewed and Skipped have no scripted run.
        if (ProfileManager.tutorialState == TutorialState.Completed)
            return;

        // Resurrection and CharacterPurchase also leave the controller disabled, before any
        // profile change or analytics event.
        if (ProfileManager.tutorialState == TutorialState.Resurrection || ProfileManager.tutorialState == TutorialState.CharacterPurchase)
            return;

        if (ProfileManager.tutorialState == TutorialState.MonsterTransform)
        {
            // to ensure monster enable chains start from lane 0
            ProfileManager.profile.monsterCharges = 0;
        }

        //if mutation charge tutorial, reset potions
        if (ProfileManager.tutorialState == TutorialState.MonsterRecharge)
            ProfileManager.profile.monsterCharges = 0;


        //analytics
        if (ProfileManager.tutorialState == TutorialState.Controls)
            AnalyticsManager.RecordProgression("ControlsTutorialStarted");
        else if (ProfileManager.tutorialState == TutorialState.MonsterTransform)
            AnalyticsManager.RecordProgression("MutationTutorialStarted");

        // Loaded on every call. The mode check comes after the charge resets and analytics above,
        // so those still run when the tutorial stays disabled.
        PathDesignerOptions lOptions = PathDesignerOptions.Load();
        // Only Release path designer mode runs the tutorial; any other mode leaves it disabled.
        if (lOptions.mMode != PathDesignerOptions.Mode.Release)
            return;

        // The array is rebuilt for each session, so trigger ids are drawn afresh and ids from an
        // earlier array no longer match.
        mInstructions = GetTutorialInstructions(ProfileManager.tutorialState);            

        if (mInstructions == null)
        {
            // The state name comes from Enum.ToString. Where an alias shares the value, either
            // name may appear.
            Debug.LogError("Tutorial Controller: Unable to load Instructions for " + ProfileManager.tutorialState.ToString() + " sequence.");
            return;
        }

        enabled = true;
        // -1 so that CompleteActiveInstruction's increment lands on index 0. With 13 steps, its
        // end check -1 >= 12 is false, so the step is not skipped.
        mInstructionIndex = -1;
        CompleteActiveInstruction();
    }


    /// <summary>
    /// Called each frame with the elapsed seconds. First a leftover freeze is released even when
    /// disabled. Then the catch separation is eased, and a Time-ended step may advance. Last,
    /// timeFreeze is written to TimeScaleController, so the time scale reflects the freeze as it
    /// stands after any step change.
    /// </summary>
    public void Update(float iDeltaTime)
    {
        
            // Only a disabled controller with a freeze still set gets here, as when a sequence
            // ended during a pause. Time is released only if it is currently stopped.
            if (!enabled && timeFreeze != TimeFreezeType.None)
            {
                //removing it from outside our control
                if (TimeScaleController.timeScale == TimeScaleController.TimeScaleType.Stopped || TimeScaleController.timeScale == TimeScaleController.TimeScaleType.AnimatingStopped)
                {
                    timeFreeze = TimeFreezeType.None;
                    TimeScaleController.timeScale = TimeScaleController.TimeScaleType.Running;
                }
            }

            if (!enabled)
                return;

            // Mathf.Lerp clamps its factor to 0..1, so each call moves 3 times the frame time of
            // the remaining gap. From 1 toward 3 with 0.1 s frames this gives 1.6, then 2.02. A
            // frame of a third of a second or longer snaps straight to the target.
            if (catchSeparationOverride)
                mBlendedCatchSeparation = Mathf.Lerp(mBlendedCatchSeparation, mActiveOverrideInstruction.catchSeparationOverrideDistance, iDeltaTime * 3);


            //iterate active instruction
            mActiveInstructionTime += iDeltaTime;

            // The null check covers OnSessionEnd having cleared the instruction.
            // PathSequenceGenerated steps are left to OnPathGenerated.
            if (mActiveOverrideInstruction != null && mActiveOverrideInstruction.mEndTriggerType == OverrideInstruction.EndTriggerType.Time && mActiveInstructionTime >= mActiveOverrideInstruction.endTime)
                CompleteActiveInstruction();


            //time freeze            
                if (timeFreeze != TimeFreezeType.None && timeFreeze != TimeFreezeType.IgorCatch && TimeScaleController.timeScale == TimeScaleController.TimeScaleType.Running)
                {
                    // Every freeze except IgorCatch stops the game, but only from Running, so a
                    // time scale set elsewhere is not overridden.
                    TimeScaleController.timeScale = TimeScaleController.TimeScaleType.AnimatingStopped;
                }
                else if (timeFreeze == TimeFreezeType.IgorCatch)
                {
                    // IgorCatch slows time rather than stopping it. The manual scale is 0.1 +
                    // speedUpEffect * 0.9, so a speedUpEffect of 0 gives 0.1, 0.5 gives 0.55 and 1
                    // gives full speed.
                    TimeScaleController.timeScale = TimeScaleController.TimeScaleType.ManualControl;
                    TimeScaleController.manualControlTimeScale = 0.1f + CommonObjects.runnerController.mMonsterComponent.speedUpEffect * 0.9f;

                    // The slow-down ends once speedUpEffect passes 0.9, a scale above 0.91, or
                    // once monster mode is over. The time scale itself is left at ManualControl
                    // here.
                    if (CommonObjects.runnerController.mMonsterComponent.speedUpEffect > 0.9f || !CommonObjects.runnerController.mMonsterComponent.isInMonsterMode)
                        timeFreeze = TimeFreezeType.None;

                }
                else if (timeFreeze == TimeFreezeType.None)
                {
                    // With no freeze, only the stopped states this controller sets are undone.
                    // Other time scales are left alone.
                    if (TimeScaleController.timeScale == TimeScaleController.TimeScaleType.Stopped || TimeScaleController.timeScale == TimeScaleController.TimeScaleType.AnimatingStopped)
                        TimeScaleController.timeScale = TimeScaleController.TimeScaleType.Running;
                }


        
    }



    /// <summary>
    /// Sends one overlay straight to the current OverlayBroadcast handlers, without a tile trigger.
    /// </summary>
    public void RebroadcastOverlay(TutorialOverlayGui.Overlay iOverlay)
    {
        OverlayBroadcast(iOverlay);
    }

    /// <summary>
    /// Called with each interpreted movement input. It clears the pending freeze when the input or
    /// runner state meets it, so the next Update resumes time. Jump and Slide also accept a runner
    /// already mid-action, and turns need the swipe itself. MonsterMode and IgorCatch ignore the
    /// action and read runner state.
    /// </summary>
    public void ProcessMovementActionInput(InputProcessor.InterpretedAction iInterpretedAction)
    {
        if (timeFreeze == TimeFreezeType.None)
            return;

        if (timeFreeze == TimeFreezeType.Jump && (iInterpretedAction == InputProcessor.InterpretedAction.Jump ||mRunnerController.isJumping))
            timeFreeze = TimeFreezeType.None;
        else if (timeFreeze == TimeFreezeType.Slide && (iInterpretedAction == InputProcessor.InterpretedAction.Slide || mRunnerController.isSliding))
            timeFreeze = TimeFreezeType.None;
        else if (timeFreeze == TimeFreezeType.TurnL && (iInterpretedAction == InputProcessor.InterpretedAction.TurnLeft))
            timeFreeze = TimeFreezeType.None;
        else if (timeFreeze == TimeFreezeType.TurnR && (iInterpretedAction == InputProcessor.InterpretedAction.TurnRight))
            timeFreeze = TimeFreezeType.None;
        else if (timeFreeze == TimeFreezeType.MonsterMode && mRunnerController.isInMonsterMode)
            timeFreeze = TimeFreezeType.None;
         else if (timeFreeze == TimeFreezeType.IgorCatch && CommonObjects.runnerController.mMonsterComponent.speedUpEffect > 0.9f)
            timeFreeze = TimeFreezeType.None;
    }

    /// <summary>
    /// Moves to the next instruction, or ends the sequence when the index is already at or past the
    /// last one. With 13 steps, index 11 advances to 12, and at 12 the next call ends the sequence.
    /// The step timer restarts on each advance.
    /// </summary>
    private void CompleteActiveInstruction()
    {
        if (mInstructionIndex >= mInstructions.Length - 1)
        {
            OnTutorialSequenceEnded();
            return;
        }

        mInstructionIndex++;
        mActiveOverrideInstruction = mInstructions[mInstructionIndex];
        mActiveInstructionTime = 0;

        // Only the array's own restore points are recorded, and reaching a later one replaces the
        // earlier.
        if (mActiveOverrideInstruction.isRestorePoint)
            mRestoreInstructionIndex = mInstructionIndex;

    }

    /// <summary>
    /// Finishes the current sequence: disables the controller, records analytics, adds 1 to the
    /// profile's step and notifies listeners. Controls (0) becomes MonsterTransform (1), which
    /// restarts at once with the monster sequence. MonsterTransform becomes CharacterUpgrade (2),
    /// which kills the runner. MonsterRecharge (3) becomes Resurrection (4) with nothing further.
    /// </summary>
    private void OnTutorialSequenceEnded()
    {
        enabled = false;

        //analytics
        if (ProfileManager.tutorialState == TutorialState.Controls)
            AnalyticsManager.RecordProgression("ControlsTutorialCompleted");
        else if (ProfileManager.tutorialState == TutorialState.MonsterTransform)
            AnalyticsManager.RecordProgression("MutationTutorialCompleted");

        //move to next tutorial state
        ProfileManager.tutorialState = ProfileManager.tutorialState + 1;

        // Listeners are notified before the MonsterTransform reload below, so they see enabled
        // still false at that point.
        if (TutorialStateChanged != null)
            TutorialStateChanged.Invoke(ProfileManager.tutorialState);


        //not a full stop, directly loads monster transform segment
        if (ProfileManager.tutorialState == TutorialState.MonsterTransform)
        {
            // Reloads in place rather than through InitializeSession. The Release-mode check, the
            // state guards and the MutationTutorialStarted event are not repeated here.
            enabled = true;
            mInstructions = GetTutorialInstructions(ProfileManager.tutorialState);
            mInstructionIndex = -1;
            CompleteActiveInstruction();

            // to ensure monster enable chains start from lane 0
            ProfileManager.profile.monsterCharges = 0;
            CommonObjects.runnerController.mMonsterComponent.Reset(false);
        }

        //force a reset after finishing character upgrade tutorial
        if (ProfileManager.tutorialState == TutorialState.CharacterUpgrade)
            mRunnerController.Kill();

    }

    /// <summary>
    /// Called at the end of GenerateTutorialPathBlock. It advances only when a
    /// PathSequenceGenerated step is active, so each generated block consumes exactly one
    /// instruction.
    /// </summary>
    private void OnPathGenerated()
    {
        if (!enabled)
            return;

        if (mActiveOverrideInstruction == null || mActiveOverrideInstruction.mEndTriggerType != OverrideInstruction.EndTriggerType.PathSequenceGenerated)
            return;

        CompleteActiveInstruction();
    }

    /// <summary>
    /// Called after a resurrection. If the sequence has ended while the profile is still at
    /// MonsterTransform, InitializeSession restarts that sequence from its first step. It does
    /// nothing while the controller is enabled.
    /// </summary>
    public void OnAfterResurrection()
    {

        if (!enabled)
        {
            //force continuation of mutation tutorial after resurrection
            if (ProfileManager.tutorialState == TutorialState.MonsterTransform)
                InitializeSession();
        }

    }

    /// <summary>
    /// On a death while enabled, rewinds to the restore point and makes a resurrection instruction
    /// active. The index is set one below the restore index, so once the resurrection block is
    /// generated, CompleteActiveInstruction lands back on the restore step. With restore index 0,
    /// the index becomes -1 and then 0.
    /// </summary>
    private void OnRunnerDied()
    {
        if (!enabled)
            return;

        mInstructionIndex = mRestoreInstructionIndex - 1;

        mActiveOverrideInstruction = GetResurrectionInstruction();

        if (mActiveOverrideInstruction.overlays == null)
            return;

        if (OverlayBroadcast == null)
            return;

        // Broadcast straight away because OnRunnerTrigger searches only mInstructions, which does
        // not hold this instruction.
        foreach (TutorialOverlayGui.Overlay lOverlay in mActiveOverrideInstruction.overlays)
            OverlayBroadcast.Invoke(lOverlay);

    }

    /// <summary>
    /// Handles a tile trigger id raised by the runner. The first instruction in the current array
    /// with that id supplies the freeze and overlays, and ids with no match are ignored. It runs
    /// even when the controller is disabled, as long as an array is loaded.
    /// </summary>
    private void OnRunnerTrigger(int iId)
    {
        if (mInstructions == null)
            return;

        // Steps without a trigger are skipped by the imbedTileTrigger test, and FirstOrDefault
        // gives null when nothing matches.
        OverrideInstruction lOverride = mInstructions.FirstOrDefault(_instruction => _instruction.imbedTileTrigger && _instruction.tileTriggerId == iId);

        if (lOverride == null)
            return;

        // Copied even when it is None, so reaching an overlay-only tile clears any freeze still
        // pending.
        timeFreeze = lOverride.timeFreeze;

        if (lOverride.overlays == null)
            return;

        if (OverlayBroadcast == null)
            return;

        foreach (TutorialOverlayGui.Overlay lOverlay in lOverride.overlays)
            OverlayBroadcast.Invoke(lOverlay);

    }

    /// <summary>
    /// Handler given to the skip overlay of the first Controls step. It kills the run and parks the
    /// index at Length, so the next CompleteActiveInstruction ends the sequence. These assignments
    /// follow Kill, so if OnRunnerDied runs during Kill, its rewind is overwritten.
    /// </summary>
    private void OnControlsTutorialSkip()
    {
        mRunnerController.Kill();        
        mInstructionIndex = mInstructions.Length;
        mActiveOverrideInstruction = GetControlsSkipTileBlock();
        AnalyticsManager.RecordProgression("ControlsTutorialSkipped");
    }



    /// <summary>
    /// Called when a run ends. It drops the active instruction and clears overlays with an
    /// OverlayCleaner, but leaves enabled, the array and the indices as they are.
    /// </summary>
    public void OnSessionEnd()
    {
        mActiveOverrideInstruction = null;

        if (OverlayBroadcast != null)
            OverlayBroadcast.Invoke(new TutorialOverlayGui.OverlayCleaner(0.0f));
    }

    #region Override Instruction sequences
    /// <summary>
    /// Built anew on each death. Its single castle clean tile, InstantBlink resurrection and catch
    /// separation of 3 apply until that block is generated, and its overlay clears the screen.
    /// </summary>
    OverrideInstruction GetResurrectionInstruction()
    {
        OverrideInstruction lInstruction = new OverrideInstruction(OverrideInstruction.EndTriggerType.PathSequenceGenerated)
        {
            pathDesignerOverride = PathDesignerOverride.Resurrection,
            catchSeparationOverride = true,
            catchSeparationOverrideDistance = 3f,
            resurrectionOverride = ResurrectionOverride.InstantBlink,
            overlays = new TutorialOverlayGui.Overlay[]{new TutorialOverlayGui.OverlayCleaner(0.0f)}
        };
        

        return lInstruction;
    }

    /// <summary>
    /// The step made active by OnControlsTutorialSkip. When its block is generated, the sequence
    /// ends because the index was parked at Length.
    /// </summary>
    OverrideInstruction GetControlsSkipTileBlock()
    {

        OverrideInstruction lInstruction = new OverrideInstruction(OverrideInstruction.EndTriggerType.PathSequenceGenerated)
        {
            pathDesignerOverride = PathDesignerOverride.CastleFiller,
            catchSeparationOverride = true,
            catchSeparationOverrideDistance = 7f,
            resurrectionOverride = ResurrectionOverride.InstantBlink,
            overlays = new TutorialOverlayGui.Overlay[]{new TutorialOverlayGui.OverlayMessage("Controls Tutorial\nCompleted", 0)}
        };

        return lInstruction;

    }

    /// <summary>
    /// Maps a tutorial state to its sequence. Only Controls, MonsterTransform and MonsterRecharge
    /// have one; any other state yields null. Each call builds fresh instruction objects.
    /// </summary>
    OverrideInstruction[] GetTutorialInstructions(TutorialState iState)
    {
        if (iState == TutorialState.Controls)
            return GetInstructionsControls();
        else if (iState == TutorialState.MonsterTransform)
            return GetInstructionsMonster();
        else if (iState == TutorialState.MonsterRecharge)
            return GetInstructionsMonsterCharge();
        else
            return null;
    }

    //mutation charge tutorial
   
    OverrideInstruction[] GetInstructionsMonsterCharge()
    {
        OverrideInstruction[] lInstructions = new OverrideInstruction[]
        {
            new OverrideInstruction(OverrideInstruction.EndTriggerType.PathSequenceGenerated)
            {
                // The restore point for this sequence, so a death rewinds to index 0.
                pathDesignerOverride = PathDesignerOverride.CastleFiller,
                catchSeparationOverride = true,
                catchSeparationOverrideDistance = 4f,
                resurrectionOverride = ResurrectionOverride.InstantBlink,
                isRestorePoint = true,
                unendingMonsterTimeOverride = true,
                overlays = new TutorialOverlayGui.Overlay[]{
                    new TutorialOverlayGui.OverlayCleaner(0.0f),
                    new TutorialOverlayGui.OverlayMessage(TextManager.GetText("Tutorial_MutantRechargeStart"), 0)
                }
            },

             new OverrideInstruction(OverrideInstruction.EndTriggerType.PathSequenceGenerated)
            {
                pathDesignerOverride = PathDesignerOverride.CastleObstacleRange,
                catchSeparationOverride = true,
                catchSeparationOverrideDistance = 4f,
                resurrectionOverride = ResurrectionOverride.InstantBlink,
                timeFreeze = TimeFreezeType.MonsterMode,
                unendingMonsterTimeOverride = true,
                overlays = new TutorialOverlayGui.Overlay[]{
                    new TutorialOverlayGui.OverlayCleaner(0.0f),
                    new TutorialOverlayGui.OverlayMessage(TextManager.GetText("Tutorial_MutationButton"), 0),
                    new TutorialOverlayGui.OverlayGesture(TutorialOverlayGui.OverlayGesture.GestureType.MonsterBtnTap, 0)
                } 
            },


           new OverrideInstruction(OverrideInstruction.EndTriggerType.PathSequenceGenerated)
            {
                pathDesignerOverride = PathDesignerOverride.CastleFiller,
                resurrectionOverride = ResurrectionOverride.InstantBlink,   
                unendingMonsterTimeOverride = true,
            }, 

             new OverrideInstruction(OverrideInstruction.EndTriggerType.PathSequenceGenerated)
            {
                pathDesignerOverride = PathDesignerOverride.CastleTransition,                
                unendingMonsterTimeOverride = true,
                overlays = new TutorialOverlayGui.Overlay[]{
                    new TutorialOverlayGui.OverlayCleaner(0.0f),
                    new TutorialOverlayGui.OverlayMessage(TextManager.GetText("Tutorial_MutantRechargeEnd"), 0)
                }
            },
            

            new OverrideInstruction(OverrideInstruction.EndTriggerType.PathSequenceGenerated)
           {
               pathDesignerOverride = PathDesignerOverride.ForestFiller
           },
           new OverrideInstruction(OverrideInstruction.EndTriggerType.PathSequenceGenerated)
           {
               pathDesignerOverride = PathDesignerOverride.ForestFiller
           }
        };

        return lInstructions;
    }

    // monster tutorial
    OverrideInstruction[] GetInstructionsMonster()
    {
        OverrideInstruction[] lInstructions = new OverrideInstruction[]
        {
            new OverrideInstruction(OverrideInstruction.EndTriggerType.PathSequenceGenerated)
            {
                // Catch separation starts at 8 and holds through step 2. The easing in Update
                // smooths each later drop.
                pathDesignerOverride = PathDesignerOverride.CastleFiller,
                catchSeparationOverride = true,
                catchSeparationOverrideDistance = 8f,
                resurrectionOverride = ResurrectionOverride.InstantBlink,
                isRestorePoint = true,
                unendingMonsterTimeOverride = true,
                overlays = new TutorialOverlayGui.Overlay[]{
                    new TutorialOverlayGui.OverlayCleaner(0.0f),
                    new TutorialOverlayGui.OverlayMessage(TextManager.GetText("Tutorial_MutationIntro"), 0)
                }
            },

            new OverrideInstruction(OverrideInstruction.EndTriggerType.PathSequenceGenerated)
            {
                pathDesignerOverride = PathDesignerOverride.GyroSequence,
                catchSeparationOverride = true,
                catchSeparationOverrideDistance = 8f,
                resurrectionOverride = ResurrectionOverride.InstantBlink,   
                overlays = new TutorialOverlayGui.Overlay[]{
                    new TutorialOverlayGui.OverlayMessage(TextManager.GetText("Tutorial_MutationPotions"), 0),
                    new TutorialOverlayGui.OverlayForceEnableMonsterIndicator(0)
                }
            },

             new OverrideInstruction(OverrideInstruction.EndTriggerType.PathSequenceGenerated)
            {
                pathDesignerOverride = PathDesignerOverride.CastleFiller,
                catchSeparationOverride = true,
                catchSeparationOverrideDistance = 7f,
                resurrectionOverride = ResurrectionOverride.InstantBlink,
                timeFreeze = TimeFreezeType.MonsterMode,
                unendingMonsterTimeOverride = true,
                overlays = new TutorialOverlayGui.Overlay[]{
                    new TutorialOverlayGui.OverlayCleaner(0.0f),
                    new TutorialOverlayGui.OverlayForceEnableMonsterIndicator(0),
                    new TutorialOverlayGui.OverlayMessage(TextManager.GetText("Tutorial_MutationButton"), 0),
                    new TutorialOverlayGui.OverlayGesture(TutorialOverlayGui.OverlayGesture.GestureType.MonsterBtnTap, 0)
                }
            },

            new OverrideInstruction(OverrideInstruction.EndTriggerType.PathSequenceGenerated)
            {
                pathDesignerOverride = PathDesignerOverride.MonsterTransitionOne,
                catchSeparationOverride = true,
                catchSeparationOverrideDistance = 5.5f,
                resurrectionOverride = ResurrectionOverride.InstantBlink,
                unendingMonsterTimeOverride = true,
                overlays = new TutorialOverlayGui.Overlay[]
                {
                    new TutorialOverlayGui.OverlayCleaner(0.0f),
                    new TutorialOverlayGui.OverlayMessage(TextManager.GetText("Tutorial_MutationSmash"), 0)
                }
            },

            new OverrideInstruction(OverrideInstruction.EndTriggerType.PathSequenceGenerated)
            {
                pathDesignerOverride = PathDesignerOverride.MonsterTransitionTwo,
                catchSeparationOverride = true,
                catchSeparationOverrideDistance = 4f,
                resurrectionOverride = ResurrectionOverride.InstantBlink,
                unendingMonsterTimeOverride = true
            },

             new OverrideInstruction(OverrideInstruction.EndTriggerType.PathSequenceGenerated)
            {
                pathDesignerOverride = PathDesignerOverride.ForestFiller,
                unendingMonsterTimeOverride = true,
                timeFreeze = TimeFreezeType.IgorCatch,
                catchSeparationOverride = true,
                catchSeparationOverrideDistance = 4f,
                overlays = new TutorialOverlayGui.Overlay[]
                {
                    new TutorialOverlayGui.OverlayCleaner(0.0f),                    
                    new TutorialOverlayGui.OverlayMessage(TextManager.GetText("Tutorial_MutationSpeedUp"), 0,8),
                    new TutorialOverlayGui.OverlayGesture(TutorialOverlayGui.OverlayGesture.GestureType.MonsterScreenTap, 0,8)
                }
            },
        
             new OverrideInstruction(OverrideInstruction.EndTriggerType.PathSequenceGenerated)
            {
                pathDesignerOverride = PathDesignerOverride.ForestFiller,
                unendingMonsterTimeOverride = true,
                catchSeparationOverride = true,
                catchSeparationOverrideDistance = 3.5f
            },
             new OverrideInstruction(OverrideInstruction.EndTriggerType.PathSequenceGenerated)
            {
                pathDesignerOverride = PathDesignerOverride.ForestFiller,
                unendingMonsterTimeOverride = true,
                catchSeparationOverride = true,
                catchSeparationOverrideDistance = 3.5f
            },
             new OverrideInstruction(OverrideInstruction.EndTriggerType.PathSequenceGenerated)
            {
                pathDesignerOverride = PathDesignerOverride.ForestFiller,
                unendingMonsterTimeOverride = true,
                catchSeparationOverride = true,
                catchSeparationOverrideDistance = 2
            },
             new OverrideInstruction(OverrideInstruction.EndTriggerType.PathSequenceGenerated)
            {
                pathDesignerOverride = PathDesignerOverride.ForestFiller,
                unendingMonsterTimeOverride = true,
                catchSeparationOverride = true,
                catchSeparationOverrideDistance = 1
            },
             new OverrideInstruction(OverrideInstruction.EndTriggerType.PathSequenceGenerated)
            {
                pathDesignerOverride = PathDesignerOverride.ForestFiller,
                unendingMonsterTimeOverride = true,
                catchSeparationOverride = true,
                catchSeparationOverrideDistance = 0.5f
            },

            new OverrideInstruction(OverrideInstruction.EndTriggerType.PathSequenceGenerated)
            {
                pathDesignerOverride = PathDesignerOverride.ForestFiller,
                unendingMonsterTimeOverride = true,
                overlays = new TutorialOverlayGui.Overlay[]
                {
                    new TutorialOverlayGui.OverlayCleaner(0.0f),
                     new TutorialOverlayGui.OverlayMessage(TextManager.GetText("Tutorial_End"), 0),
                }
            },

            
             new OverrideInstruction(OverrideInstruction.EndTriggerType.PathSequenceGenerated)
            {
                pathDesignerOverride = PathDesignerOverride.ForestFiller,
                unendingMonsterTimeOverride = true,
                catchSeparationOverride = true,
                catchSeparationOverrideDistance = 1f
            },
            
            new OverrideInstruction(OverrideInstruction.EndTriggerType.PathSequenceGenerated)
           {
               pathDesignerOverride = PathDesignerOverride.ForestFiller,
               unendingMonsterTimeOverride = true,
               catchSeparationOverride = true,
               catchSeparationOverrideDistance = 0.5f
           },

           new OverrideInstruction(OverrideInstruction.EndTriggerType.PathSequenceGenerated)
            {
                pathDesignerOverride = PathDesignerOverride.ForestFiller,
                unendingMonsterTimeOverride = true,
                catchSeparationOverride = true,
                catchSeparationOverrideDistance = 0.5f
            },

           new OverrideInstruction(OverrideInstruction.EndTriggerType.PathSequenceGenerated)
           {
               pathDesignerOverride = PathDesignerOverride.ForestFiller,
               unendingMonsterTimeOverride = true,
               catchSeparationOverride = true,
               catchSeparationOverrideDistance = 0.5f
           },

            new OverrideInstruction(OverrideInstruction.EndTriggerType.PathSequenceGenerated)
            {
                pathDesignerOverride = PathDesignerOverride.ForestFiller,
                unendingMonsterTimeOverride = true,
                catchSeparationOverride = true,
                catchSeparationOverrideDistance = 0.5f
            }
        };



        return lInstructions;
    }

    // control tutorial
    OverrideInstruction[] GetInstructionsControls()
    {
        OverrideInstruction[] lInstructions = new OverrideInstruction[]
        {
            new OverrideInstruction(OverrideInstruction.EndTriggerType.PathSequenceGenerated)
            {
                // Its first overlay offers the skip option, wired to OnControlsTutorialSkip.
                pathDesignerOverride = PathDesignerOverride.CastleFiller,
                catchSeparationOverride = true,
                catchSeparationOverrideDistance = 3f,
                resurrectionOverride = ResurrectionOverride.InstantBlink,
                overlays = new TutorialOverlayGui.Overlay[]{
                    new TutorialOverlayGui.OverlayTutorialSkip(OnControlsTutorialSkip),
                    new TutorialOverlayGui.OverlayMessage(TextManager.GetText("Tutorial_ControlsIntro"), 0,6)
                }
            },
            new OverrideInstruction(OverrideInstruction.EndTriggerType.PathSequenceGenerated)
            {
                pathDesignerOverride = PathDesignerOverride.CastleFiller,
                catchSeparationOverride = true,
                catchSeparationOverrideDistance = 3f,
                resurrectionOverride = ResurrectionOverride.InstantBlink
            },
            new OverrideInstruction(OverrideInstruction.EndTriggerType.PathSequenceGenerated)
            {
                pathDesignerOverride = PathDesignerOverride.JumpSequenceTwo,
                catchSeparationOverride = true,
                catchSeparationOverrideDistance = 3f,
                resurrectionOverride = ResurrectionOverride.InstantBlink,
                timeFreeze = TimeFreezeType.Jump,
                overlays = new TutorialOverlayGui.Overlay[]{
                    new TutorialOverlayGui.OverlayGesture(TutorialOverlayGui.OverlayGesture.GestureType.SwipeUp, 0),
                    new TutorialOverlayGui.OverlayMessage(TextManager.GetText("Tutorial_Jump1"), 0)
                }
            },
            new OverrideInstruction(OverrideInstruction.EndTriggerType.PathSequenceGenerated)
            {
                pathDesignerOverride = PathDesignerOverride.JumpSequenceTwo,
                catchSeparationOverride = true,
                catchSeparationOverrideDistance = 3f,
                resurrectionOverride = ResurrectionOverride.InstantBlink,
                timeFreeze = TimeFreezeType.Jump,
                overlays = new TutorialOverlayGui.Overlay[]{
                    new TutorialOverlayGui.OverlayGesture(TutorialOverlayGui.OverlayGesture.GestureType.SwipeUp, 0),
                    new TutorialOverlayGui.OverlayMessage(TextManager.GetText("Tutorial_Jump2"), 0)
                }
            },
            new OverrideInstruction(OverrideInstruction.EndTriggerType.PathSequenceGenerated)
            {
                pathDesignerOverride = PathDesignerOverride.CastleFiller,
                catchSeparationOverride = true,
                catchSeparationOverrideDistance = 3f,
                resurrectionOverride = ResurrectionOverride.InstantBlink, 
                overlays = new TutorialOverlayGui.Overlay[]{
                    new TutorialOverlayGui.OverlayCleaner(0.0f),
                    new TutorialOverlayGui.OverlayMessage(TextManager.GetText("Tutorial_JumpEnd"), 0)                    
                }
            },
            new OverrideInstruction(OverrideInstruction.EndTriggerType.PathSequenceGenerated)
            {
                pathDesignerOverride = PathDesignerOverride.SlideSequence,
                catchSeparationOverride = true,
                catchSeparationOverrideDistance = 3f,
                resurrectionOverride = ResurrectionOverride.InstantBlink,
                timeFreeze = TimeFreezeType.Slide,
                overlays = new TutorialOverlayGui.Overlay[]{
                    new TutorialOverlayGui.OverlayGesture(TutorialOverlayGui.OverlayGesture.GestureType.SwipeDown, 0),
                    new TutorialOverlayGui.OverlayMessage(TextManager.GetText("Tutorial_Slide1"), 0)
                }
            }, new OverrideInstruction(OverrideInstruction.EndTriggerType.PathSequenceGenerated)
            {
                pathDesignerOverride = PathDesignerOverride.SlideSequence,
                catchSeparationOverride = true,
                catchSeparationOverrideDistance = 3f,
                resurrectionOverride = ResurrectionOverride.InstantBlink,
                timeFreeze = TimeFreezeType.Slide,
                overlays = new TutorialOverlayGui.Overlay[]{
                    new TutorialOverlayGui.OverlayGesture(TutorialOverlayGui.OverlayGesture.GestureType.SwipeDown, 0),
                    new TutorialOverlayGui.OverlayMessage(TextManager.GetText("Tutorial_Slide2"), 0)
                }
            },
            new OverrideInstruction(OverrideInstruction.EndTriggerType.PathSequenceGenerated)
            {
                pathDesignerOverride = PathDesignerOverride.CastleFiller,
                catchSeparationOverride = true,
                catchSeparationOverrideDistance = 7f,
                resurrectionOverride = ResurrectionOverride.InstantBlink,
                overlays = new TutorialOverlayGui.Overlay[]{
                    new TutorialOverlayGui.OverlayMessage(TextManager.GetText("Tutorial_DeviceTilt"),0, 6),
                    new TutorialOverlayGui.OverlayGesture(TutorialOverlayGui.OverlayGesture.GestureType.DeviceShake,0, 6)
                }
            },
            new OverrideInstruction(OverrideInstruction.EndTriggerType.PathSequenceGenerated)
            {
                pathDesignerOverride = PathDesignerOverride.GyroSequence,
                catchSeparationOverride = true,
                catchSeparationOverrideDistance = 7f,
                resurrectionOverride = ResurrectionOverride.InstantBlink
            },
            new OverrideInstruction(OverrideInstruction.EndTriggerType.PathSequenceGenerated)
            {
                pathDesignerOverride = PathDesignerOverride.CastleFiller,
                catchSeparationOverride = true,
                catchSeparationOverrideDistance = 7f,
                resurrectionOverride = ResurrectionOverride.InstantBlink
            },
            new OverrideInstruction(OverrideInstruction.EndTriggerType.PathSequenceGenerated)
            {
                pathDesignerOverride = PathDesignerOverride.TurnLeftSequence,
                catchSeparationOverride = true,
                catchSeparationOverrideDistance = 7f,
                resurrectionOverride = ResurrectionOverride.InstantBlink,
                timeFreeze = TimeFreezeType.TurnL,
                overlays = new TutorialOverlayGui.Overlay[]{
                    new TutorialOverlayGui.OverlayMessage(TextManager.GetText("Tutorial_TurnLeft"), 0),
                    new TutorialOverlayGui.OverlayGesture(TutorialOverlayGui.OverlayGesture.GestureType.SwipeLeft, 0)
                }
            },          
                        
            new OverrideInstruction(OverrideInstruction.EndTriggerType.PathSequenceGenerated)
            {
                pathDesignerOverride = PathDesignerOverride.TurnRightSequence,
                catchSeparationOverride = true,
                catchSeparationOverrideDistance = 7f,
                resurrectionOverride = ResurrectionOverride.InstantBlink,
                timeFreeze = TimeFreezeType.TurnR,
                overlays = new TutorialOverlayGui.Overlay[]{
                    new TutorialOverlayGui.OverlayMessage(TextManager.GetText("Tutorial_TurnRight"), 0),
                    new TutorialOverlayGui.OverlayGesture(TutorialOverlayGui.OverlayGesture.GestureType.SwipeRight, 0)
                }
            },

            new OverrideInstruction(OverrideInstruction.EndTriggerType.PathSequenceGenerated)
            {
                pathDesignerOverride = PathDesignerOverride.CastleFiller,
                catchSeparationOverride = true,
                catchSeparationOverrideDistance = 7f,
                resurrectionOverride = ResurrectionOverride.InstantBlink
            },
        };



        return lInstructions;
    }
    #endregion
     
    #region Tile Block Handlers
    /// <summary>
    /// Called by the path designer to fill the next block. It builds one broadcast trigger if the
    /// active step has one, and the chosen generator puts it on the first tile only. Then it
    /// advances through OnPathGenerated. When the controller is disabled the override reads as
    /// None, which throws ArgumentOutOfRangeException.
    /// </summary>
    public void GenerateTutorialPathBlock(TileCatalog iTileCatalog, Action<Tile, Instruction[]> iEnqueueTile)
    {
        

        InstructionBroadcastTrigger lBroadcastTrigger = null;
        if (imbedTileTrigger)
            lBroadcastTrigger = new InstructionBroadcastTrigger(tileTriggerId);

        switch (pathDesignerOverride)
        {
            case PathDesignerOverride.CastleFiller:
                GenerateFillerPathBlock(iTileCatalog, iEnqueueTile, lBroadcastTrigger);
                break;
            case PathDesignerOverride.JumpSequenceOne:
                GenerateJumpPathBlockPart1(iTileCatalog, iEnqueueTile, lBroadcastTrigger);
                break;
            case PathDesignerOverride.JumpSequenceTwo:
                GenerateJumpPathBlockPart2(iTileCatalog, iEnqueueTile, lBroadcastTrigger);
                break;
            case PathDesignerOverride.SlideSequence:
                GenerateSlidePathBlock(iTileCatalog, iEnqueueTile, lBroadcastTrigger);
                break;
            case PathDesignerOverride.ForestTransition:
                GenerateForestTransitionPathBlock(iTileCatalog, iEnqueueTile, lBroadcastTrigger);
                break;
            case PathDesignerOverride.CastleTransition:
                GenerateCastleTransitionPathBlock(iTileCatalog, iEnqueueTile, lBroadcastTrigger);
                break;
            case PathDesignerOverride.Resurrection:
                GenerateResurrectionPathBlock(iTileCatalog, iEnqueueTile, lBroadcastTrigger);
                break;
            case PathDesignerOverride.GyroSequence:
                GenerateGyroPathBlock(iTileCatalog, iEnqueueTile, lBroadcastTrigger);
                break;
            case PathDesignerOverride.TurnLeftSequence:
                GenerateTurnLeftPathBlock(iTileCatalog, iEnqueueTile, lBroadcastTrigger);
                break;
            case PathDesignerOverride.TurnRightSequence:
                GenerateTurnRightPathBlock(iTileCatalog, iEnqueueTile, lBroadcastTrigger);
                break;
            case PathDesignerOverride.MonsterTransitionOne:
                GenerateMonsterTransitionOnePathBlock(iTileCatalog, iEnqueueTile, lBroadcastTrigger);
                break;
            case PathDesignerOverride.MonsterTransitionTwo:
                GenerateMonsterTransitionTwoPathBlock(iTileCatalog, iEnqueueTile, lBroadcastTrigger);
                break;
            case PathDesignerOverride.ForestFiller:
                GenerateForestFillerPathBlock(iTileCatalog, iEnqueueTile, lBroadcastTrigger);
                break;
            case PathDesignerOverride.RoadFiller:
                GenerateRoadFillerPathBlock(iTileCatalog, iEnqueueTile, lBroadcastTrigger);
                break;
            case PathDesignerOverride.RoadObstacleRange:
                GenerateRoadObstacleRangePathBlock(iTileCatalog, iEnqueueTile, lBroadcastTrigger);
                break;
            case PathDesignerOverride.CastleObstacleRange:
                GenerateCastleObstacleRangePathBlock(iTileCatalog, iEnqueueTile, lBroadcastTrigger);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        // Runs after the tiles are enqueued, so the next call builds the block for the following
        // step.
        OnPathGenerated();
            
    }


    /// <summary>
    /// Three ZR Road obstacle tiles: a car obstacle between two curve tiles. The trigger, if any,
    /// rides on the first curve together with NoPickups.
    /// </summary>
    void GenerateRoadObstacleRangePathBlock(TileCatalog iTileCatalog, Action<Tile, Instruction[]> EnqueueTile, InstructionBroadcastTrigger iBroadcastTrigger)
    {
        
        Instruction[] standard = new Instruction[] { new NoPickups() };

        // A tile name missing from the catalog makes FirstOrDefault return null, which is passed
        // to EnqueueTile as it is. This holds for every name lookup in the generators below.
        Tile lTileOne = iTileCatalog.sets["ZR Road"][Tile.TileType.Obsticle].FirstOrDefault(_t => _t.name.Equals("road_set_curve_tile_01"));
        EnqueueTile(lTileOne, iBroadcastTrigger != null ? new Instruction[] { new NoPickups(), iBroadcastTrigger } : new Instruction[] { new NoPickups() });

        Tile lTileTwo = iTileCatalog.sets["ZR Road"][Tile.TileType.Obsticle].FirstOrDefault(_t => _t.name.Equals("road_set_carObstacle_4"));
        EnqueueTile(lTileTwo, standard);

        Tile lTileThree = iTileCatalog.sets["ZR Road"][Tile.TileType.Obsticle].FirstOrDefault(_t => _t.name.Equals("road_set_curve_tile_02"));
        EnqueueTile(lTileThree, standard);
        
    }

    /// <summary>
    /// Ten ZR Castle tiles: two slide obstacles, then clean tiles around a left axe, a right
    /// barrier and a right axe obstacle. Only the first tile carries the trigger, and the rest
    /// share one NoPickups array instance.
    /// </summary>
    void GenerateCastleObstacleRangePathBlock(TileCatalog iTileCatalog, Action<Tile, Instruction[]> EnqueueTile, InstructionBroadcastTrigger iBroadcastTrigger)
    {

        Instruction[] standard = new Instruction[] { new NoPickups() };


        Tile lTileOne = iTileCatalog.sets["ZR Castle"][Tile.TileType.Obsticle].FirstOrDefault(_t => _t.name.Equals("castle_set_slide_tile_02"));
        EnqueueTile(lTileOne, iBroadcastTrigger != null ? new Instruction[] { new NoPickups(), iBroadcastTrigger } : new Instruction[] { new NoPickups() });

        Tile lTileTwo = iTileCatalog.sets["ZR Castle"][Tile.TileType.Obsticle].FirstOrDefault(_t => _t.name.Equals("castle_set_slide_tile_03"));
        EnqueueTile(lTileTwo, standard);
             

        Tile lTileThree = iTileCatalog.sets["ZR Castle"][Tile.TileType.Clean].FirstOrDefault(_t => _t.name.Equals("castle_set_clean_tile_02"));
        EnqueueTile(lTileThree, standard);

        Tile lTileFour = iTileCatalog.sets["ZR Castle"][Tile.TileType.Clean].FirstOrDefault(_t => _t.name.Equals("castle_set_clean_tile_01"));
        EnqueueTile(lTileFour, standard);
        


        Tile lTileFive = iTileCatalog.sets["ZR Castle"][Tile.TileType.Obsticle].FirstOrDefault(_t => _t.name.Equals("castle_set_axes_L_tile_05"));
        EnqueueTile(lTileFive, standard);


        Tile lTileSix = iTileCatalog.sets["ZR Castle"][Tile.TileType.Clean].FirstOrDefault(_t => _t.name.Equals("castle_set_clean_tile_01"));
        EnqueueTile(lTileSix, standard);

        Tile lTileSeven = iTileCatalog.sets["ZR Castle"][Tile.TileType.Clean].FirstOrDefault(_t => _t.name.Equals("castle_set_clean_tile_02"));
        EnqueueTile(lTileSeven, standard);


        Tile lTileEight = iTileCatalog.sets["ZR Castle"][Tile.TileType.Obsticle].FirstOrDefault(_t => _t.name.Equals("castle_set_barrier_R_tile_01"));
        EnqueueTile(lTileEight, standard);
        

        Tile lTileNine = iTileCatalog.sets["ZR Castle"][Tile.TileType.Clean].FirstOrDefault(_t => _t.name.Equals("castle_set_clean_tile_01"));
        EnqueueTile(lTileNine, standard);



        Tile lTileTen = iTileCatalog.sets["ZR Castle"][Tile.TileType.Obsticle].FirstOrDefault(_t => _t.name.Equals("castle_set_axes_R_tile_05"));
        EnqueueTile(lTileTen, standard);


    }

    // road filler
    void GenerateRoadFillerPathBlock(TileCatalog iTileCatalog, Action<Tile, Instruction[]> EnqueueTile, InstructionBroadcastTrigger iBroadcastTrigger)
    {
        
        // Seven ZR Road clean tiles alternating by parity: i = 0, 2, 4 and 6 use tile 01, and i =
        // 1, 3 and 5 use tile 02.
        int lRepeatCount = 7;
        for (int i = 0; i < lRepeatCount; i++)
        {
            string lCleanTileName = (i % 2 == 0) ? "road_set_clean_tile_01" : "road_set_clean_tile_02";

            Tile lCleanTileOne = iTileCatalog.sets["ZR Road"][Tile.TileType.Clean].FirstOrDefault(_t => _t.name.Equals(lCleanTileName));
            // The trigger goes only on i == 0, and each tile gets its own new instruction array.
            EnqueueTile(lCleanTileOne, (i == 0 && iBroadcastTrigger != null) ? new Instruction[] { new NoPickups(), iBroadcastTrigger } : new Instruction[] { new NoPickups() });
        }
        
    }

    // castle filler
    void GenerateFillerPathBlock(TileCatalog iTileCatalog, Action<Tile, Instruction[]> EnqueueTile, InstructionBroadcastTrigger iBroadcastTrigger)
    {

        // Four ZR Castle clean tiles, each picked at random from these three names.
        string[] randomCleanTiles = { "castle_set_clean_tile_01", "castle_set_clean_tile_02", "castle_set_clean_tile_05" };
        

        int lRepeatCount = 4;
        for (int i = 0; i < lRepeatCount; i++)
        {
            // The integer overload of Random.Range excludes the maximum, so the index is 0, 1 or
            // 2.
            string lCleanTileName = randomCleanTiles[UnityEngine.Random.Range(0, randomCleanTiles.Length)];
            
            Tile lCleanTileOne = iTileCatalog.sets["ZR Castle"][Tile.TileType.Clean].FirstOrDefault(_t => _t.name.Equals(lCleanTileName));
            EnqueueTile(lCleanTileOne, (i == 0 && iBroadcastTrigger != null) ? new Instruction[] { new NoPickups(), iBroadcastTrigger } : new Instruction[] { new NoPickups() });
        }
        
    }

    //forest filler
    void GenerateForestFillerPathBlock(TileCatalog iTileCatalog, Action<Tile, Instruction[]> EnqueueTile, InstructionBroadcastTrigger iBroadcastTrigger)
    {

        // Two ZR Forest clean tiles. Here the trigger comes before NoPickups in the first tile's
        // array, the reverse of the other generators.
        Instruction[] standard = new Instruction[]{new NoPickups()};

        Tile lCleanTileOne = iTileCatalog.sets["ZR Forest"][Tile.TileType.Clean].FirstOrDefault(_t => _t.name.Equals("forest_set_clean_tile_02"));
        EnqueueTile(lCleanTileOne, iBroadcastTrigger != null ? new Instruction[] { iBroadcastTrigger, new NoPickups() } : standard);

        Tile lCleanTileTwo = iTileCatalog.sets["ZR Forest"][Tile.TileType.Clean].FirstOrDefault(_t => _t.name.Equals("forest_set_clean_tile_03"));
        EnqueueTile(lCleanTileTwo, standard);
        
    }

    // jump tutorial first sequence
    void GenerateJumpPathBlockPart1(TileCatalog iTileCatalog, Action<Tile, Instruction[]> EnqueueTile, InstructionBroadcastTrigger iBroadcastTrigger)
    {
        
        // Five ZR Castle clean tiles with no obstacle; the trigger rides on the first.
        Instruction[] standardInstructionSet = new Instruction[]{new NoPickups()};

        Tile lTileOne = iTileCatalog.sets["ZR Castle"][Tile.TileType.Clean].FirstOrDefault(_t => _t.name.Equals("castle_set_clean_tile_04"));
        EnqueueTile(lTileOne, iBroadcastTrigger != null ? new Instruction[] { new NoPickups(), iBroadcastTrigger } : new Instruction[] { new NoPickups() });

        Tile lTileTwo = iTileCatalog.sets["ZR Castle"][Tile.TileType.Clean].FirstOrDefault(_t => _t.name.Equals("castle_set_clean_tile_02"));
        EnqueueTile(lTileTwo, standardInstructionSet);

        Tile lTileThree = iTileCatalog.sets["ZR Castle"][Tile.TileType.Clean].FirstOrDefault(_t => _t.name.Equals("castle_set_clean_tile_04"));
        EnqueueTile(lTileThree, standardInstructionSet);

        Tile lTileFour = iTileCatalog.sets["ZR Castle"][Tile.TileType.Clean].FirstOrDefault(_t => _t.name.Equals("castle_set_clean_tile_02"));
        EnqueueTile(lTileFour, standardInstructionSet);

        Tile lTileFive = iTileCatalog.sets["ZR Castle"][Tile.TileType.Clean].FirstOrDefault(_t => _t.name.Equals("castle_set_clean_tile_03"));
        EnqueueTile(lTileFive, standardInstructionSet);


    }

    // jump tutorial second segment
    void GenerateJumpPathBlockPart2(TileCatalog iTileCatalog, Action<Tile, Instruction[]> EnqueueTile, InstructionBroadcastTrigger iBroadcastTrigger)
    {

        // A castle jump obstacle followed by three clean tiles. The trigger sits on the obstacle
        // tile, so the Jump freeze and swipe-up overlays of the two jump steps are tied to it.
        Instruction[] standardInstructionSet = new Instruction[] { new NoPickups() };

        Tile lTileOne = iTileCatalog.sets["ZR Castle"][Tile.TileType.Obsticle].FirstOrDefault(_t => _t.name.Equals("castle_set_jump_tile_03"));
        EnqueueTile(lTileOne, iBroadcastTrigger != null ? new Instruction[] { new NoPickups(), iBroadcastTrigger } : new Instruction[] { new NoPickups() });

        Tile lTileTwo = iTileCatalog.sets["ZR Castle"][Tile.TileType.Clean].FirstOrDefault(_t => _t.name.Equals("castle_set_clean_tile_02"));
        EnqueueTile(lTileTwo, standardInstructionSet);

        Tile lTileThree = iTileCatalog.sets["ZR Castle"][Tile.TileType.Clean].FirstOrDefault(_t => _t.name.Equals("castle_set_clean_tile_04"));
        EnqueueTile(lTileThree, standardInstructionSet);

        Tile lTileFour = iTileCatalog.sets["ZR Castle"][Tile.TileType.Clean].FirstOrDefault(_t => _t.name.Equals("castle_set_clean_tile_04"));
        EnqueueTile(lTileFour, standardInstructionSet);
        

    }

    #region Slide Tutorial
    /// <summary>
    /// A slide obstacle, then three clean tiles. The Slide freeze and swipe-down overlays of the
    /// slide steps are tied to the obstacle tile.
    /// </summary>
    void GenerateSlidePathBlock(TileCatalog iTileCatalog, Action<Tile, Instruction[]> EnqueueTile, InstructionBroadcastTrigger iBroadcastTrigger)
    {

         Instruction[] standardInstructionSet = new Instruction[]{ new NoPickups() };

        Tile lTileTutorialOne = iTileCatalog.sets["ZR Castle"][Tile.TileType.Obsticle].FirstOrDefault(_t => _t.name.Equals("castle_set_slide_tile_02"));
        EnqueueTile(lTileTutorialOne, iBroadcastTrigger != null ? new Instruction[] { new NoPickups(), iBroadcastTrigger } : new Instruction[] { new NoPickups() });

        Tile lCleanTileOne = iTileCatalog.sets["ZR Castle"][Tile.TileType.Clean].FirstOrDefault(_t => _t.name.Equals("castle_set_clean_tile_02"));
        EnqueueTile(lCleanTileOne, standardInstructionSet);

        Tile lCleanTileTwo = iTileCatalog.sets["ZR Castle"][Tile.TileType.Clean].FirstOrDefault(_t => _t.name.Equals("castle_set_clean_tile_04"));
        EnqueueTile(lCleanTileTwo, standardInstructionSet);

        Tile lCleanTileThree = iTileCatalog.sets["ZR Castle"][Tile.TileType.Clean].FirstOrDefault(_t => _t.name.Equals("castle_set_clean_tile_02"));
        EnqueueTile(lCleanTileThree, standardInstructionSet);


    }
    #endregion

    #region Transitions

    /// <summary>
    /// A castle clean tile with the trigger, then a random castle transition tile that switches the
    /// tile set to ZR Forest. Three forest clean tiles and a forest jump obstacle follow. The
    /// forest tiles get a null instruction array rather than NoPickups.
    /// </summary>
    void GenerateForestTransitionPathBlock(TileCatalog iTileCatalog, Action<Tile, Instruction[]> EnqueueTile, InstructionBroadcastTrigger iBroadcastTrigger)
    {

        Instruction[] standard = new Instruction[] { new NoPickups() };
        //clean tile
        Tile lCleanTile = iTileCatalog.sets["ZR Castle"][Tile.TileType.Clean].FirstOrDefault(_t => _t.name.Equals("castle_set_clean_tile_02"));
        EnqueueTile(lCleanTile, iBroadcastTrigger != null ? new Instruction[] { new NoPickups(), iBroadcastTrigger } : new Instruction[] { new NoPickups() });


        // transition tile
        Tile lTransitionTile = iTileCatalog.sets["ZR Castle"].Random(Tile.TileType.Transition);
        // The tile set change rides on the transition tile itself, without NoPickups.
        EnqueueTile(lTransitionTile, new Instruction[] { new ChangeTilesetInstruction("ZR Forest") });


        //clean tiles
        Tile lCleanTileOne = iTileCatalog.sets["ZR Forest"][Tile.TileType.Clean].FirstOrDefault(_t => _t.name.Equals("forest_set_clean_tile_01"));
        EnqueueTile(lCleanTileOne, null);

        Tile lCleanTileTwo = iTileCatalog.sets["ZR Forest"][Tile.TileType.Clean].FirstOrDefault(_t => _t.name.Equals("forest_set_clean_tile_03"));        
        EnqueueTile(lCleanTileTwo, null);

        Tile lCleanTileThree = iTileCatalog.sets["ZR Forest"][Tile.TileType.Clean].FirstOrDefault(_t => _t.name.Equals("forest_set_clean_tile_02"));
        EnqueueTile(lCleanTileThree, null);

        //obsticle tile 
        Tile lTileTutorialOne = iTileCatalog.sets["ZR Forest"][Tile.TileType.Obsticle].FirstOrDefault(_t => _t.name.Equals("forest_set_jump_tile_01"));
        EnqueueTile(lTileTutorialOne, null);

    }

    /// <summary>
    /// A single random ZR Forest transition tile carrying NoPickups, the trigger when present, and
    /// a change to ZR Forest.
    /// </summary>
    void GenerateCastleTransitionPathBlock(TileCatalog iTileCatalog, Action<Tile, Instruction[]> EnqueueTile, InstructionBroadcastTrigger iBroadcastTrigger)
    {


        Instruction[] standard = new Instruction[] { new NoPickups() };
        //transition tile
        Tile lTransitionTile = iTileCatalog.sets["ZR Forest"].Random(Tile.TileType.Transition);
        EnqueueTile(lTransitionTile, iBroadcastTrigger != null ? new Instruction[] { new NoPickups(), iBroadcastTrigger, new ChangeTilesetInstruction("ZR Forest") } : new Instruction[] { new NoPickups(), new ChangeTilesetInstruction("ZR Forest") });

    }

    /// <summary>
    /// One castle clean tile with NoPickups, plus the trigger when the active step has one.
    /// </summary>
    void GenerateResurrectionPathBlock(TileCatalog iTileCatalog, Action<Tile, Instruction[]> EnqueueTile, InstructionBroadcastTrigger iBroadcastTrigger)
    {
        Tile lToorialTileOne = iTileCatalog.sets["ZR Castle"][Tile.TileType.Clean].FirstOrDefault(_t => _t.name.Equals("castle_set_clean_tile_03"));
        EnqueueTile(lToorialTileOne, iBroadcastTrigger != null ? new Instruction[] { new NoPickups(), iBroadcastTrigger } : new Instruction[] { new NoPickups() });
    }
    #endregion
    #region Gyro Tutorial
    /// <summary>
    /// Seven castle tiles. The first carries the trigger, tiles 3 and 4 force pickups into the left
    /// lane, and tiles 6 and 7 into the right lane, with NoPickups tiles between.
    /// </summary>
    void GenerateGyroPathBlock(TileCatalog iTileCatalog, Action<Tile, Instruction[]> EnqueueTile, InstructionBroadcastTrigger iBroadcastTrigger)
    {                

        Instruction[] standardInstructionSet = new Instruction[]{new NoPickups()};

        Tile lTileTutorialOne = iTileCatalog.sets["ZR Castle"][Tile.TileType.Clean].FirstOrDefault(_t => _t.name.Equals("castle_set_clean_tile_03"));
        EnqueueTile(lTileTutorialOne, iBroadcastTrigger != null ? new Instruction[] { new NoPickups(), iBroadcastTrigger } : new Instruction[] { new NoPickups() });

        Tile lCleanTileOne = iTileCatalog.sets["ZR Castle"][Tile.TileType.Clean].FirstOrDefault(_t => _t.name.Equals("castle_set_clean_tile_02"));
        EnqueueTile(lCleanTileOne, standardInstructionSet);

        Tile lCleanTileTwo = iTileCatalog.sets["ZR Castle"][Tile.TileType.Clean].FirstOrDefault(_t => _t.name.Equals("castle_set_clean_tile_02"));
        EnqueueTile(lCleanTileTwo, new Instruction[]{new ForcePickups(ForcePickups.Lane.Left)});

        Tile lCleanTileThree = iTileCatalog.sets["ZR Castle"][Tile.TileType.Clean].FirstOrDefault(_t => _t.name.Equals("castle_set_clean_tile_04"));
        EnqueueTile(lCleanTileThree, new Instruction[] { new ForcePickups(ForcePickups.Lane.Left) });
        
        Tile lCleanTileFour = iTileCatalog.sets["ZR Castle"][Tile.TileType.Clean].FirstOrDefault(_t => _t.name.Equals("castle_set_clean_tile_02"));
        EnqueueTile(lCleanTileFour, standardInstructionSet);

        Tile lCleanTileFive = iTileCatalog.sets["ZR Castle"][Tile.TileType.Clean].FirstOrDefault(_t => _t.name.Equals("castle_set_clean_tile_04"));
        EnqueueTile(lCleanTileFive, new Instruction[] { new ForcePickups(ForcePickups.Lane.Right) });

        Tile lCleanTileSix = iTileCatalog.sets["ZR Castle"][Tile.TileType.Clean].FirstOrDefault(_t => _t.name.Equals("castle_set_clean_tile_04"));
        EnqueueTile(lCleanTileSix, new Instruction[] { new ForcePickups(ForcePickups.Lane.Right) });
    }
    #endregion


    #region Turning Tutorial
    /// <summary>
    /// A left turn tile carrying the trigger, so the TurnL freeze starts at the turn, then three
    /// castle clean tiles.
    /// </summary>
    void GenerateTurnLeftPathBlock(TileCatalog iTileCatalog, Action<Tile, Instruction[]> EnqueueTile, InstructionBroadcastTrigger iBroadcastTrigger)
    {

        Instruction[] standard = new Instruction[] { new NoPickups() };

        Tile lTileTurn = iTileCatalog.sets["ZR Castle"][Tile.TileType.Turn].FirstOrDefault(_t => _t.name.Equals("castle_set_turn_L_01"));
        EnqueueTile(lTileTurn, iBroadcastTrigger != null ? new Instruction[] { new NoPickups(), iBroadcastTrigger } : new Instruction[] { new NoPickups() });

        Tile lTileClean = iTileCatalog.sets["ZR Castle"][Tile.TileType.Clean].FirstOrDefault(_t => _t.name.Equals("castle_set_clean_tile_02"));
        EnqueueTile(lTileClean, standard);

        Tile lTileClean2 = iTileCatalog.sets["ZR Castle"][Tile.TileType.Clean].FirstOrDefault(_t => _t.name.Equals("castle_set_clean_tile_03"));
        EnqueueTile(lTileClean2, standard);

        Tile lTileClean3 = iTileCatalog.sets["ZR Castle"][Tile.TileType.Clean].FirstOrDefault(_t => _t.name.Equals("castle_set_clean_tile_02"));
        EnqueueTile(lTileClean3, standard);


    }

     /// <summary>
     /// Mirror of the left-turn block, using the right turn tile for the TurnR freeze.
     /// </summary>
     void GenerateTurnRightPathBlock(TileCatalog iTileCatalog, Action<Tile, Instruction[]> EnqueueTile, InstructionBroadcastTrigger iBroadcastTrigger)
    {
        Instruction[] standard = new Instruction[] { new NoPickups() };

        Tile lTileTurn = iTileCatalog.sets["ZR Castle"][Tile.TileType.Turn].FirstOrDefault(_t => _t.name.Equals("castle_set_turn_R_01"));
        EnqueueTile(lTileTurn, iBroadcastTrigger != null ? new Instruction[] { new NoPickups(), iBroadcastTrigger } : new Instruction[] { new NoPickups() });

        Tile lTileClean = iTileCatalog.sets["ZR Castle"][Tile.TileType.Clean].FirstOrDefault(_t => _t.name.Equals("castle_set_clean_tile_02"));
        EnqueueTile(lTileClean, standard);

        Tile lTileClean2 = iTileCatalog.sets["ZR Castle"][Tile.TileType.Clean].FirstOrDefault(_t => _t.name.Equals("castle_set_clean_tile_03"));
        EnqueueTile(lTileClean2, standard);

        Tile lTileClean3 = iTileCatalog.sets["ZR Castle"][Tile.TileType.Clean].FirstOrDefault(_t => _t.name.Equals("castle_set_clean_tile_02"));
        EnqueueTile(lTileClean3, standard);
    }
    #endregion

    #region Monster Transition Tutorial
    /// <summary>
    /// A random castle transition tile that switches to ZR Road, listing the change before
    /// NoPickups and the trigger, then a road curve tile.
    /// </summary>
    void GenerateMonsterTransitionOnePathBlock(TileCatalog iTileCatalog, Action<Tile, Instruction[]> EnqueueTile, InstructionBroadcastTrigger iBroadcastTrigger)
    {
        Instruction[] standardInstructionSet = new Instruction[]{new NoPickups()};


        Tile lTileTransitionOne = iTileCatalog.sets["ZR Castle"].Random(Tile.TileType.Transition);
        EnqueueTile(lTileTransitionOne, iBroadcastTrigger != null ? new Instruction[] {new ChangeTilesetInstruction("ZR Road"), new NoPickups(), iBroadcastTrigger } : new Instruction[] {new ChangeTilesetInstruction("ZR Road"), new NoPickups() });


        Tile lTileCurve = iTileCatalog.sets["ZR Road"][Tile.TileType.Obsticle].FirstOrDefault(_t => _t.name.Equals("road_set_curve_tile_01"));
        EnqueueTile(lTileCurve, new Instruction[]{new NoPickups()});
    }


    /// <summary>
    /// A road curve tile with the trigger, then a random ZR Road transition tile that switches to
    /// ZR Forest.
    /// </summary>
    void GenerateMonsterTransitionTwoPathBlock(TileCatalog iTileCatalog, Action<Tile, Instruction[]> EnqueueTile, InstructionBroadcastTrigger iBroadcastTrigger)
    {
        Instruction[] standardInstructionSet = new Instruction[] { new NoPickups() };


        Tile lCurveTile = iTileCatalog.sets["ZR Road"][Tile.TileType.Obsticle].FirstOrDefault(_t => _t.name.Equals("road_set_curve_tile_02"));
        EnqueueTile(lCurveTile, iBroadcastTrigger != null ? new Instruction[] { new NoPickups(), iBroadcastTrigger } : new Instruction[] { new NoPickups() });


        Tile lTransitionTile = iTileCatalog.sets["ZR Road"].Random(Tile.TileType.Transition);
        EnqueueTile(lTransitionTile, new Instruction[] { new ChangeTilesetInstruction("ZR Forest"), new NoPickups() });

    }

    #endregion
    #endregion
}
