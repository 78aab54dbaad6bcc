/*
 * Runs one gameplay session: it sets up the session, drives a small set of substates each frame,
 * and closes the session by saving results and handing control back to the game manager.
 * Initialize builds the session config and stats, starts the shared scene objects and subscribes
 * to runner and shop events, and Shutdown undoes those subscriptions. Update and ProcessInput
 * forward work to the substate in mGameStatesProcessors at the index of mCurrentSubState. Other
 * code asks for a switch by setting mNextSubState, and the switch happens on a later Update.
 * Reward events can double amounts based on session abilities, then record them in sessionStats
 * and raise RewardRecorded.
 */
using System;
using System.Linq;
using Assets.Scripts.Network;
using ServerModel.Profile;
using UnityEngine;

/// <summary>
/// Game controller for the "RUN"
/// </summary>
public class RunSuperState : BaseGameSuperState {

    /// <summary>
    /// The numeric values index mGameStatesProcessors, and GameStatesCount sizes that array, so a
    /// new substate must be added before GameStatesCount and given a processor in the constructor.
    /// </summary>
    public enum SubState {
        None = 0,           // no substate
        Run,
        Pause,              // pausing
        Resurrection,
        GameStatesCount     // The number of game states
    }

    public class RunInitializationParameters {
        public enum StartType {
            MainMenu = 0,
            EndGame,
            Pause
        }

        public StartType startType;
    }

    /// <summary>
    /// Indexed by (int)SubState, so there are four slots. The None slot stays null.
    /// </summary>
    public readonly RunSubstate[] mGameStatesProcessors; //  substates keep a reference to the main state

    public event Action<CastleManager.PriceConstructor[]> RewardRecorded;

    #region Members
    const SubState InitialGameState = SubState.Run;
    private SubState mCurrentSubState;
    private SubState mNextSubState;
    RunInitializationParameters mInitializationParameters;

    /// <summary>
    /// Write-only request. Nothing changes until the next Update notices that it differs from
    /// mCurrentSubState.
    /// </summary>
    public SubState nextSubstate {
        set { mNextSubState = value; }
    }

    public SessionStats sessionStats { get; private set; }
    public SessionConfig sessionConfig { get; private set; }
    #endregion

    #region Initialization
    public RunSuperState(GameManager iGameManager) : base(iGameManager) {
        mCurrentSubState = SubState.None;
        mNextSubState = SubState.None;

        //Initialize substates
        mGameStatesProcessors = new RunSubstate[(int)SubState.GameStatesCount];
        // Leaving the None slot null is what Update uses to detect that there is no current
        // substate yet, for example on the first frame after Initialize.
        mGameStatesProcessors[(int)SubState.None] = null;
        mGameStatesProcessors[(int)SubState.Run] = new RunSubstateRun(this);
        mGameStatesProcessors[(int)SubState.Pause] = new RunSubstatePause(this);
        mGameStatesProcessors[(int)SubState.Resurrection] = new RunSubstateResurrection(this);
        // Clean up and initialize all substates
        foreach (var substate in mGameStatesProcessors) {
            // Only substates still in State.None are initialized, so a substate already past that
            // state is not reset here.
            if (substate != null && substate.state == RunSubstate.State.None) {
                substate.Initialize();
            }
        }
    }

   
    public override void Initialize() {
        string characterAvatar = CommonObjects.runnerController.characterAvatar;
        string monsterAvatar = CommonObjects.runnerController.monsterAvatar;

        //Get session configs
        ICharacterProgression characterProgression = ProfileManager.GetCharacterProgression(characterAvatar);
        CharacterData charData = Database.Characters.GetCharacterData(characterAvatar);

        ICharacterProgression monsterProgression = ProfileManager.GetCharacterProgression(monsterAvatar);
        CharacterData monsterData = Database.Characters.GetCharacterData(monsterAvatar);

        //Set new session config
        sessionConfig = new SessionConfig(characterProgression, charData, monsterProgression, monsterData, ProfileManager.scoreMultiplier);
        sessionStats = new SessionStats(sessionConfig.scoreMultiplier, ProfileManager.profile.scoreRecord, sessionConfig);

        //call Scene Environment for run Scene
        CommonObjects.menuEnvironment.OnRunStart();

        CommonObjects.sceneCamera.state = SceneCamera.State.MenuRunBlending;
        CommonObjects.sceneCamera.enabled = true;

        //Initialize pickup
        CommonObjects.pickupManager.InitializeSession(sessionConfig, sessionStats);
        CommonObjects.tutorialController.InitializeSession();

        CommonObjects.pathDesigner.InitializeSession(sessionConfig, sessionStats);
        CommonObjects.pathController.InitializePath(CommonObjects.menuEnvironment.environmentTile);
        CommonObjects.runnerController.runnerDied += OnRunnerDied;
        CommonObjects.runnerController.obstacleDestroyed += ShopManager.RewardObstacleDestruction;
       
        // The session objects must already be initialized with sessionConfig and sessionStats
        // before the runner and its catcher start.
        CommonObjects.runnerController.StartRun(sessionStats, sessionConfig, true, true);
        CommonObjects.catchRunner.StartRun(sessionStats,true);

        ShopManager.IgorCaptureRewarded += OnIgorCaptureRewarded;
        ShopManager.MilestoneRewarded += OnMilestoneRewarded;
        ShopManager.ObstacleDestructionRewarded += OnObstacleDestructionRewarded;
        sessionStats.isTutorialRun = CommonObjects.tutorialController.enabled;
        // Parameters stored by SetParameters are handed to the Run substate once and then cleared,
        // so SetParameters has to be called before Initialize for them to take effect.
        if (mInitializationParameters != null) {
            (mGameStatesProcessors[(int)SubState.Run] as RunSubstateRun).initializationParameters = mInitializationParameters;
            mInitializationParameters = null;
        }

        AnalyticsManager.RecordSessionStart();

        // Requests Run while mCurrentSubState is still None. The first Update then wakes the Run
        // substate through the null-current path.
        mNextSubState = SubState.Run;
        mState = State.Initialized;

        LoadDebugOptions();
    }
    #endregion

    #region Flow
    /// <summary>
    /// Updates the state of the game.
    /// </summary>
    /// <param name="iDeltaTime">The time in seconds since the last update.</param>
    public override void Update(float iDeltaTime) {
        mState = State.Running;
        // A None request is turned into Run, so Update never stays on None once it is running.
        if (mNextSubState == SubState.None)
            mNextSubState = SubState.Run;

        // When mCurrentSubState is None this is the null slot. The update branch below is skipped
        // because a switch is pending.
        RunSubstate currentSubstate = mGameStatesProcessors[(int)mCurrentSubState];
        
        //Update current substate if there is no pending state change
        if (mNextSubState == mCurrentSubState) {
            if (currentSubstate.state == RunSubstate.State.Initialized || currentSubstate.state == RunSubstate.State.Running) { 
                currentSubstate.Update(iDeltaTime);
            }
        }

        //Change substate if it has been requested 
        if (mNextSubState != mCurrentSubState) {
            //Suspend current substate
            if (currentSubstate != null) {
                if (currentSubstate.state == RunSubstate.State.Initialized || currentSubstate.state == RunSubstate.State.Running) {
                    currentSubstate.Suspend();
                }
            }

            //Unsuspend new substate
            if (currentSubstate == null || currentSubstate.state == RunSubstate.State.Suspended || currentSubstate.state == RunSubstate.State.Initialized) {
                var newSubstate = mNextSubState;
                RunSubstate nSubState = mGameStatesProcessors[(int)mNextSubState];
                // A substate still None is not woken, yet mCurrentSubState still moves
                // to it, so later frames treat it as current.
                if (nSubState.state == RunSubstate.State.None) {
                    Debug.LogError("RunState: Substate in Update loop is not Initialized!");
                } else {
                    // The new substate is woken and, if it is ready, updated in the same frame, so
                    // a switch costs no frame of gameplay.
                    nSubState.AwakeAfterSuspension();

                    if (nSubState.state == RunSubstate.State.Initialized || nSubState.state == RunSubstate.State.Running) {
                        nSubState.Update(iDeltaTime);
                    }
                }
                mCurrentSubState = newSubstate;

            }
        }
    }

    public override void ProcessInput(Touch iTouch,InputProcessor.InterpretedAction iInterpretedAction, float iGyro) {
        // After Shutdown, or before the first Update, there is no substate to receive input.
        if (mCurrentSubState == SubState.None)
            return;
        RunSubstate currentSubstate = mGameStatesProcessors[(int)mCurrentSubState];
        // Input is dropped while a substate switch is pending, so a substate that is about to be
        // suspended never acts on it.
        if (mNextSubState == mCurrentSubState) {
            if (currentSubstate.state == RunSubstate.State.Initialized || currentSubstate.state == RunSubstate.State.Running) {
                currentSubstate.ProcessInput(iTouch, iInterpretedAction, iGyro);
            }
        }
    }

    /// <summary>
    /// Shuts down the gamestate.
    /// </summary>
    public override void Shutdown() {
        CommonObjects.pathDesigner.Shutdown();
        CommonObjects.pickupManager.Clean();
        CommonObjects.fxManager.Clean();
        // Each subscription made in Initialize is removed here, which keeps a later session from
        // getting duplicate callbacks.
        CommonObjects.runnerController.runnerDied -= OnRunnerDied;
        CommonObjects.runnerController.obstacleDestroyed -= ShopManager.RewardObstacleDestruction;
        CommonObjects.pathController.Shutdown();

        ShopManager.IgorCaptureRewarded -= OnIgorCaptureRewarded;
        ShopManager.MilestoneRewarded -= OnMilestoneRewarded;
        ShopManager.ObstacleDestructionRewarded -= OnObstacleDestructionRewarded;

        //Release all resources from substates
        foreach(RunSubstate state in mGameStatesProcessors) {
            // Every non-null substate is suspended whatever its state, not only the current one.
            if (state != null) 
                state.Suspend(); //State is suspended first so it can do gui clean up
        }
        sessionStats = null;
        // Resetting to None makes ProcessInput return early until a new session runs Update.
        mCurrentSubState = SubState.None;
        mState = State.ShutDown;
    }

    //Recieves parameters from game manager, this is how all states communicate
    public override void SetParameters(object iParameters) {
        // Any other parameter type, including null, is logged and ignored, and any earlier stored
        // parameters are kept.
        if (!(iParameters is RunInitializationParameters)) {
            Debug.LogError("RunSupperState: Unable to process received parameters.");
            return;
        }

        //Store parameters in a temp variable. This will be captured by state initializer
        mInitializationParameters = (RunInitializationParameters)iParameters;
    }
    #endregion


    #region Methods

    /// <summary>
    /// Initializes the forwarding of results to the profile manager.
    /// </summary>
    public void EndSession() {
        (mGameStatesProcessors[(int)SubState.Run] as RunSubstateRun).ResetGui(false);
        // Validation and the challenge completion check run on the final stats before anything is
        // copied or saved.
        sessionStats.ValidateStatsArePossible(CommonObjects.pathDesigner.activePathStats, CommonObjects.pickupManager.totalCoinsSpawned);
        CommonObjects.challengeController.CheckCompletionOnSessionEnd(sessionStats);

        //Create copy of challenges so that challenges array doesn't get overriden by script below
        Challenge[] activeChallenges = CommonObjects.challengeController.activeChallenges;
        // Each challenge is deep-copied through Copy before ProcessCompletedChallenges, so
        // sessionStats keeps their end-of-session form even though the controller's array changes.
        Challenge[] challengesCopy = new Challenge[activeChallenges.Length];
        for (int i = 0; i < activeChallenges.Length; i++) {
            challengesCopy[i] = activeChallenges[i].Copy();
        }
        sessionStats.sessionChallenges = challengesCopy;
        CommonObjects.challengeController.ProcessCompletedChallenges();
        CommonObjects.challengeController.SaveChallengesProgression();

        // Stats are applied to the profile and resources are saved before the external reporting
        // below, so a reporting failure cannot lose them.
        ProfileManager.profile.ApplySessionStats(sessionStats);
        ProfileManager.SaveResources(sessionStats.resources);

        CommonObjects.tutorialController.OnSessionEnd();


        // An exception from any call in this block is logged and skips the rest of the block. The
        // profile save and the menu transition below still run.
        try {
            PlatformGameService.ReportLeaderboard(sessionStats);
            AnalyticsManager.RecordSessionEnd(sessionStats);
            NotificationsController.UpdateNotifications();
            //Evaluate daily quests
            NetworkController.eventServerClient.UpdateEventState();
        } catch (Exception e) {
            Debug.LogError("Session Finalization Error: " + e.Message+" "+e.StackTrace);
        }
        // Written after the analytics, whose first-time milestone flags are kept in the profile.
        ProfileManager.SaveActiveProfile();

        // And start the menu
        mGameManager.GameStatesProcessors[2].SetParameters(sessionStats);
        mGameManager.nextGameState = GameManager.GameState.Menu;
        
    }

    public void ResurrectRunner(bool iRewardMonsterCharge, bool iRewardForVideo = false) {
        // Asks to return to Run, which moves the substate away from Resurrection on the forced
        // Update at the end.
        nextSubstate = SubState.Run;

        // Read before OnAfterResurrection, which may change the tutorial's enabled flag. This
        // value reflects the tutorial state at the moment of death.
        bool firsttimesessionprogression = !CommonObjects.tutorialController.enabled;

        CommonObjects.tutorialController.OnAfterResurrection();
        // Outside the tutorial, the Run substate restarts with the Pause start type.
        if (!CommonObjects.tutorialController.enabled) {
            (mGameStatesProcessors[(int)SubState.Run] as RunSubstateRun).initializationParameters = new RunInitializationParameters { 
                startType = RunInitializationParameters.StartType.Pause
            };
        }

        (mGameStatesProcessors[(int)SubState.Run] as RunSubstateRun).ResetGui(true);

        if (iRewardMonsterCharge) {
            CommonObjects.runnerController.mMonsterComponent.FullPotionRecharge();
        }

        CommonObjects.sceneCamera.state = SceneCamera.State.Run;
        CommonObjects.pathDesigner.ResurrectionReset(firsttimesessionprogression);
        // The path, runner, pickups and effects are reset here, and the catcher restarts with
        // false instead of the true passed at session start.
        CommonObjects.pathController.InitializePath(null);
        CommonObjects.runnerController.RessurectionReset();
        CommonObjects.pickupManager.Clean();
        CommonObjects.fxManager.Clean();
        CommonObjects.catchRunner.StartRun(sessionStats, false);

        // Resurrections paid by video are counted under ResurrectionRV and the others under
        // Resurrection, one each per call.
        if (!iRewardForVideo) {
            sessionStats.Record(SessionStats.RecordTarget.Resurrection, 1f);
        } else {
            sessionStats.Record(SessionStats.RecordTarget.ResurrectionRV, 1f);
        }

        SoundSystem.PlayAudioClipGroup("CharacterFX_Resurrection");

        // Force an update to prevent issues. This will prevent one frame being skipped if the ResurrectRunner is called in an Update loop
        Update(0);
    }

    #endregion

    #region Callbacks
    void OnRunnerDied() {
        // In the CharacterUpgrade tutorial step a death ends the session immediately, with no
        // resurrection offer.
        if (ProfileManager.tutorialState == TutorialController.TutorialState.CharacterUpgrade) {
            EndSession();
            return;
        }
        // Takes effect on the next Update, which suspends Run and wakes Resurrection.
        mNextSubState = SubState.Resurrection;
    }

    void LoadDebugOptions() {
        // GetInt returns 0 for a missing key, so each option is on only when its stored value is
        // exactly 1.
        bool debugAutoturn = PlayerPrefs.GetInt("Debug Gui Autoturn") == 1;
        bool debugMonsterAutoturn = PlayerPrefs.GetInt("Debug Gui MonsterAutoturn") == 1;
        bool debugUnkillable = PlayerPrefs.GetInt("Debug Gui UnKillable") == 1;
        bool debugMonsterFree = PlayerPrefs.GetInt("Debug Gui TempMonsterTransforFree") == 1;
        bool debugmonsteractivationMode = PlayerPrefs.GetInt("Debug Gui TempMonsterActivationMode") == 1;

        CommonObjects.runnerController.mDebugAutoTurn = debugAutoturn;
        CommonObjects.runnerController.mDebugUnkillable = debugUnkillable;
        CommonObjects.runnerController.mMonsterComponent.mDebugFreeTransform = debugMonsterFree;
        
    }
    #endregion

    #region  Rewards
    /// <summary>
    /// When the ability is present, every reward's value is doubled in place, so the caller's
    /// objects and RewardRecorded subscribers all see the doubled amounts.
    /// </summary>
    void OnIgorCaptureRewarded(CastleManager.PriceConstructor[] iRewards) {
        if (sessionConfig.GetHasAbility(DefaultStats.Ability.DoubleIgorReward)) {
            foreach (CastleManager.PriceConstructor reward in iRewards) {
                reward.value *= 2;
            }
        }
        RecordRewards(iRewards);
    }

    void OnMilestoneRewarded(CastleManager.PriceConstructor[] iRewards) {
        if (sessionConfig.GetHasAbility(DefaultStats.Ability.DoubleEyeResource)) {
            // Only Eye entries are doubled. For example, Eye 5 and Brain 3 become Eye 10 and Brain
            // 3.
            if (iRewards.Any(_reward => _reward.resourceType == Resource.Eye)) {
                foreach (CastleManager.PriceConstructor reward in iRewards.Where(_reward => _reward.resourceType == Resource.Eye)) {
                    reward.value *= 2;
                }
            }
        }
        RecordRewards(iRewards);
    }
   
    void OnObstacleDestructionRewarded( CastleManager.PriceConstructor[] iRewards) {
        if (sessionConfig.GetHasAbility(DefaultStats.Ability.DoubleBrainResource)) {
            // Same rule as milestones but for Brain: Brain 4 and Eye 2 become Brain 8 and Eye 2.
            if (iRewards.Any(_reward => _reward.resourceType == Resource.Brain)) {
                foreach (CastleManager.PriceConstructor reward in iRewards.Where(_reward => _reward.resourceType == Resource.Brain)) {
                    reward.value *= 2;
                }
            }
        }
        RecordRewards(iRewards);
    }

    /// <summary>
    /// The rewards are first added to sessionStats and only then announced, so listeners see totals
    /// that already include them.
    /// </summary>
    void RecordRewards(CastleManager.PriceConstructor[] iRewards) {
        //Save ingame resources
        sessionStats.SaveResources(iRewards);
        if (RewardRecorded != null) {
            RewardRecorded(iRewards);
        }
    }
    #endregion
}
