/*
 * Runs the main menu. It puts the shared runner, chaser, camera and environment into their menu
 * modes and drives them each frame alongside the menu GUI and music. SetParameters can queue
 * session stats, which Initialize shows on the end-game screen, or the boot splash object, which
 * Update destroys after a few calls. When the GUI calls back to start a run, this state passes the
 * start type to the RunSession processor and requests that state.
 */
using UnityEngine;
using System;
using Network.Api.Data;
using Object = UnityEngine.Object;

public class MenuSuperState : BaseGameSuperState
{
    private const int IntroSplashMaxFrameCount = 4;

    private readonly MainMenuGui mMainMenuGui;
    private readonly SoundLooperSource mMenuMusic;

    private SessionStats mSessionStats;

    private bool mFirstTimeInitialization = true;
    private GameObject mIntroSplashRoot;
    private int mIntroSplashFrameCount;

    public MenuSuperState(GameManager iGameManager)
        : base(iGameManager)
    {
        // The GUI is given InitiateShutdown as the callback it uses to start a run.
        mMainMenuGui = new MainMenuGui(InitiateShutdown);
        mMenuMusic = SoundSystem.CreateSoundLoop("MainMenuMusic", SoundLooperSource.Type.Music);
    }

    public override void Initialize()
    {
        CommonObjects.sceneCamera.state = SceneCamera.State.Menu;
        CommonObjects.runnerController.behaviourState = RoadRunner.BehaviourState.MenuIdle;
        CommonObjects.catchRunner.status = CatchRunner.Status.MenuIdle;
        CommonObjects.sceneCamera.SwitchFog("Menu Enviroment", false);
        CommonObjects.runnerController.Update(1f);

        mMainMenuGui.StateChange += (iState) => { CommonObjects.sceneCamera.enabled = mMainMenuGui.state == MainMenuGui.State.Main; };
        mMainMenuGui.enable = true;
        // Stats passed in through SetParameters are shown once and then cleared, so a later
        // Initialize without new stats opens the main menu.
        if (mSessionStats != null)
        {
            mMainMenuGui.DisplayEndGameMenu(mSessionStats);
            mSessionStats = null;

            if (ProfileManager.tutorialState >= TutorialController.TutorialState.Skipped)
            {
                CommonObjects.adController.OnRunningSessionEnd();
            }
        }
        else
        {
            mMainMenuGui.state = MainMenuGui.State.Main;
        }

        mState = State.Initialized;

        // This applies the per-frame settings immediately and sets the state to Running.
        Update(0f);
    }

    public override void Update(float iDeltaTime)
    {
        if (mMainMenuGui.state == MainMenuGui.State.Main)
        {
            TimeScaleController.timeScale = TimeScaleController.TimeScaleType.ManualControl;
        }
        else
        {
            TimeScaleController.timeScale = TimeScaleController.TimeScaleType.Running;
        }
        mMenuMusic.enabled = mMainMenuGui.state != MainMenuGui.State.EndGameMenu;
        // The runner and chaser use the scaled delta passed in. The camera, environment and GUI
        // use unscaled time, so they keep moving when the time scale changes.
        float deltaTime = Time.unscaledDeltaTime;

        CommonObjects.runnerController.Update(iDeltaTime);
        CommonObjects.sceneCamera.Update(deltaTime);
        CommonObjects.catchRunner.Update(iDeltaTime);
        CommonObjects.menuEnvironment.Update(deltaTime);
        mState = State.Running;

        mMainMenuGui.Update(deltaTime);

        UpdateEnvironmentState();

        // The count is reset in SetParameters before Initialize runs. Initialize's own Update call
        // counts 1 and GameManager's follow-up call counts 2, so the splash is destroyed on the
        // fifth call, which is the third frame after that.
        if (mIntroSplashRoot != null)
        {
            mIntroSplashFrameCount++;
            if (mIntroSplashFrameCount > IntroSplashMaxFrameCount)
            {
                GameObject.Destroy(mIntroSplashRoot);
                mIntroSplashRoot = null;

                mMainMenuGui.splashScreenActive = false;
            }
        }

        // Profile conflict resolution only starts once the splash has been removed.
        var okoToProceed = mIntroSplashRoot == null;
        if (okoToProceed)
        {
            ProfileManager.UpdateResolveProfileConflict(mMainMenuGui.activeWindow.mGuiCamera, OnProfileReload);
        }
    }

    public override void ProcessInput(Touch iTouch, InputProcessor.InterpretedAction iInterpretedAction, float iGyro)
    {
        mMainMenuGui.ProcessInput(iTouch, iInterpretedAction);
        // This runs after the GUI has handled the input, so a GUI state change caused by that
        // input switches the environment at once.
        UpdateEnvironmentState();
    }

    public override void Shutdown()
    {
        mMainMenuGui.enable = false;
        mMenuMusic.enabled = false;
        mState = State.ShutDown;
    }

    /// <summary>
    /// Only SessionStats and IntroTransitionParameters are used; null or any other type changes
    /// nothing.
    /// </summary>
    public override void SetParameters(System.Object iParameters)
    {
        base.SetParameters(iParameters);

        var sessionStats = iParameters as SessionStats;
        if (sessionStats != null)
        {
            mSessionStats = sessionStats;
        }

        var initParameters = iParameters as InitializationSuperState.IntroTransitionParameters;
        if (initParameters != null)
        {
            mIntroSplashRoot = initParameters.splashScreenRoot;
            mIntroSplashFrameCount = 0;

            mMainMenuGui.splashScreenActive = true;
        }
    }

    /// <summary>
    /// This is the callback given to ProfileManager.UpdateResolveProfileConflict. It resets the GUI
    /// to Main and copies the reloaded profile's active avatars onto the runner.
    /// </summary>
    private void OnProfileReload()
    {
        mMainMenuGui.enable = false;
        mMainMenuGui.enable = true;
        mMainMenuGui.state = MainMenuGui.State.Main;

        CommonObjects.runnerController.characterAvatar = ProfileManager.profile.activeCharacterAvatar;
        CommonObjects.runnerController.monsterAvatar = ProfileManager.profile.activeMonsterAvatar;
        ShopManager.OnProfileReload();
    }

    /// <summary>
    /// The environment is shown in the Main and EndGameMenu states and hidden otherwise. Enable and
    /// Disable are called only when the state actually changes, and only the first Enable gets true
    /// as its first argument.
    /// </summary>
    private void UpdateEnvironmentState()
    {
        if (mMainMenuGui.state == MainMenuGui.State.Main ||
            mMainMenuGui.state == MainMenuGui.State.EndGameMenu)
        {
            if (CommonObjects.menuEnvironment.enabled == false)
            {
                var isMenu = mMainMenuGui.state == MainMenuGui.State.Main;
                CommonObjects.menuEnvironment.Enable(mFirstTimeInitialization, isMenu);
                mFirstTimeInitialization = false;
            }
        }
        else
        {
            if (CommonObjects.menuEnvironment.enabled == true)
            {
                CommonObjects.menuEnvironment.Disable(iCharactersPropAwakePose: true);
            }
        }
    }

    /// <summary>
    /// The start type is set on the RunSession processor before that state is requested, so it is
    /// already in place when GameManager initializes the run.
    /// </summary>
    private void InitiateShutdown()
    {
        var runInitParameters = new RunSuperState.RunInitializationParameters()
        {
            startType = mMainMenuGui.state == MainMenuGui.State.Main
                ? RunSuperState.RunInitializationParameters.StartType.MainMenu
                : RunSuperState.RunInitializationParameters.StartType.EndGame
        };

        mGameManager.GameStatesProcessors[(int)GameManager.GameState.RunSession].SetParameters(runInitParameters);
        mGameManager.nextGameState = GameManager.GameState.RunSession;
    }
}
