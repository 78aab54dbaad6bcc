/*
 * Boots the game by stepping through a small internal sequence, one step per Update call, while a
 * splash camera is shown. It starts the exception reporter, loads the data systems, waits two
 * calls, creates the profile, shop, sound and shared scene objects, then waits five more calls.
 * After that it builds the remaining GameManager processors and requests the Menu state. Shutdown
 * hands the splash object to the Menu processor and records the total boot time.
 */
using System;
using System.Diagnostics;
using UnityEngine;
using Random = UnityEngine.Random;
using Debug = UnityEngine.Debug;

/// <summary>
/// Provides game initialization and boot logic.
/// </summary>
public class InitializationSuperState : BaseGameSuperState
{
    /// <summary>
    /// The steps run in declaration order. Each case in Update moves to the next step, and Cooldown
    /// ends the sequence by requesting the Menu state.
    /// </summary>
    private enum IniState
    {
        WarmUp,
        DataInitialization,
        DataCooldown,
        ClassInitialization,
        Cooldown
    }
    private Camera mSplashCamera;
    private float mIniStateTime;
    private IniState mIniState;
    private int mCooldownFrames;
    private Stopwatch mStopwatch;

    public InitializationSuperState(GameManager iGameManager)
        : base(iGameManager)
    { }

    /// <summary>
    /// GameManager calls Update right after this, so the WarmUp step runs in the same frame the
    /// state is entered. The stopwatch started here spans the whole boot and is read in Shutdown.
    /// </summary>
    public override void Initialize()
    {
        mSplashCamera = LoadSplashCamera();
        mIniState = IniState.WarmUp;
        mCooldownFrames = 0;
        mState = State.Initialized;

        mStopwatch = new Stopwatch();
        mStopwatch.Start();
    }

    public override void Update(float iDeltaTime)
    {
        mState = State.Running;
        switch (mIniState)
        {
            case IniState.WarmUp:
                if (true)
                {
                    mIniState = IniState.DataInitialization;
                    InitializeExceptionReporter();
                }
                break;

            case IniState.DataInitialization:
                if (true)
                {
                    // Database has to be ready before ClassInitialization, which passes
                    // Database.Tiles.catalog to CommonObjects.Initialize.
                    GameConfig.Initialize();

                    Stopwatch dbInitStopwatch = new Stopwatch();
                    Stopwatch tilePoolInitStopwatch = new Stopwatch();
                    Stopwatch textManagerInitStopwatch = new Stopwatch();

                    dbInitStopwatch.Start();
                    Database.Initialize();
                    dbInitStopwatch.Stop();

                    tilePoolInitStopwatch.Start();
                    TilePool.Initialize();
                    tilePoolInitStopwatch.Stop();

                    textManagerInitStopwatch.Start();
                    TextManager.Initialize();
                    textManagerInitStopwatch.Stop();

                    mIniState = IniState.DataCooldown;

                    if (Debug.isDebugBuild)
                    {
                        // Times are printed as hours:minutes:seconds using TotalHours, so the hour
                        // field can go past 24; 75 seconds prints as 00:01:15.
                        var totalMs = dbInitStopwatch.Elapsed + tilePoolInitStopwatch.Elapsed + textManagerInitStopwatch.Elapsed;
                        Debug.Log("Data Initialization Time" +
                                  "\nTotal : " +
                                  ((int)totalMs.TotalHours).ToString("00") + ":" + totalMs.Minutes.ToString("00") + ":" + totalMs.Seconds.ToString("00") +
                                  "\nDatabase : " +
                                  ((int)dbInitStopwatch.Elapsed.TotalHours).ToString("00") + ":" + dbInitStopwatch.Elapsed.Minutes.ToString("00") + ":" + dbInitStopwatch.Elapsed.Seconds.ToString("00") +
                                  "\nTilePool : " +
                                  ((int)tilePoolInitStopwatch.Elapsed.TotalHours).ToString("00") + ":" + tilePoolInitStopwatch.Elapsed.Minutes.ToString("00") + ":" + tilePoolInitStopwatch.Elapsed.Seconds.ToString("00") +
                                  "\nTextManager : " +
                                  ((int)textManagerInitStopwatch.Elapsed.TotalHours).ToString("00") + ":" + textManagerInitStopwatch.Elapsed.Minutes.ToString("00") + ":" + textManagerInitStopwatch.Elapsed.Seconds.ToString("00"));
                    }
                }
                break;

            case IniState.DataCooldown:
                if (true)
                {
                    // mCooldownFrames is reset on leaving this step, so the Cooldown step counts
                    // from 0 again.
                    mCooldownFrames++;
                    if (mCooldownFrames >= 2)
                    {
                        mIniState = IniState.ClassInitialization;
                        mCooldownFrames = 0;
                    }
                }
                break;

            case IniState.ClassInitialization:
                if (true)
                {
                    if (Debug.isDebugBuild)
                    {
                        DebugXmlPathValidator.ValidateGameObjects();
                    }

                    Stopwatch classInitStopwatch = new Stopwatch();
                    classInitStopwatch.Start();

                    ProfileManager.Initialize(mSplashCamera);
                    ShopManager.Initialize();

                    // SoundSystem and CommonObjects are initialized before mGameManager.Initialize
                    // runs in Cooldown. That call constructs MenuSuperState, whose constructor
                    // creates a sound loop and whose Initialize uses CommonObjects.
                    SoundSystem.Initialize(mGameManager);

                    CommonObjects.Initialize(Database.Tiles.catalog);

                    ProfileManager.ValidateProfile();
                    // Only analytics and notification setup are caught. A failure there is logged,
                    // and booting still moves on to Cooldown.
                    try
                    {
                        AnalyticsManager.Initialize();
                        NotificationsController.UpdateNotifications();
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("Initialization Error: " + e.Message + " " + e.StackTrace);
                    }

                    mIniState = IniState.Cooldown;

                    classInitStopwatch.Stop();
                    Debug.Log("Class Initialization Time : " +
                              ((int)classInitStopwatch.Elapsed.TotalHours).ToString("00") + ":" +
                              classInitStopwatch.Elapsed.Minutes.ToString("00") + ":" +
                              classInitStopwatch.Elapsed.Seconds.ToString("00"));
                }
                break;

            case IniState.Cooldown:
                if (true)
                {
                    mCooldownFrames++;
                    // On the fifth call in this step the remaining processors are built and Menu
                    // is requested. GameManager sees that request in the same Update call and runs
                    // Shutdown here before initializing the menu.
                    if (mCooldownFrames >= 5)
                    {
                        mGameManager.Initialize();
                        mGameManager.nextGameState = GameManager.GameState.Menu;

                        PlatformGameService.Initialize();
                    }
                }
                break;
        }
    }

    public override void ProcessInput(Touch iTouch, InputProcessor.InterpretedAction iInterpretedAction, float iGyro)
    {
    }

    /// <summary>
    /// This needs the Menu processor created in Cooldown and the splash camera from Initialize. The
    /// menu takes over the splash object and destroys it a few updates later.
    /// </summary>
    public override void Shutdown()
    {
        var menuStateInitParameters = new IntroTransitionParameters();
        menuStateInitParameters.splashScreenRoot = mSplashCamera.gameObject;
        mGameManager.GameStatesProcessors[(int)GameManager.GameState.Menu].SetParameters(menuStateInitParameters);

        if (mStopwatch != null)
        {
            mStopwatch.Stop();
            if (Debug.isDebugBuild)
            {
                Debug.Log("Total Initialization Time : " +
                          ((int)mStopwatch.Elapsed.TotalHours).ToString("00") + ":" +
                          mStopwatch.Elapsed.Minutes.ToString("00") + ":" +
                          mStopwatch.Elapsed.Seconds.ToString("00"));
            }
            else
            {
                // Debug builds log the total boot time; other builds send it to analytics in
                // seconds.
                AnalyticsManager.RecordInitializationTime((float)mStopwatch.Elapsed.TotalSeconds);
            }
        }

        mState = State.ShutDown;
    }

    /// <summary>
    /// The splash is parented to a camera placed at the origin, so its local position, scale and
    /// rotation are set relative to that camera.
    /// </summary>
    private Camera LoadSplashCamera()
    {
        Camera splashCamera = CreateCamera("Intro Window");
        splashCamera.transform.position = new Vector3(0f, 0, 0f);

        GameObject splashPrefab = Resources.Load("Gui/Prorotype/Splash/Splash_Prefab") as GameObject;
        GameObject splashGameObject = GameObject.Instantiate<GameObject>(splashPrefab);
        splashGameObject.transform.parent = splashCamera.transform;
        // Layer 5 matches the camera's culling mask of 1 << 5, so this camera renders the splash.
        splashGameObject.layer = 5;
        splashGameObject.transform.localScale = Vector3.one * 0.421049601f; // Some magical value
        splashGameObject.transform.localPosition = new Vector3(0, 0.04f, -0.13f);
        splashGameObject.transform.localEulerAngles = new Vector3(90, 180, 0);
        return splashCamera;
    }

    private Camera CreateCamera(string iName)
    {
        var sceneCameraGameObjest = new GameObject()
        {
            name = iName
        };
        var gameCamera = sceneCameraGameObjest.AddComponent<Camera>();
        // Clearing only depth keeps whatever cameras with lower depth have drawn underneath the
        // splash, and depth 10 makes this camera draw after them. The near and far planes of -1
        // and 1 cover the splash at local z -0.13.
        gameCamera.clearFlags = CameraClearFlags.Depth;
        gameCamera.backgroundColor = new Color(0f, 0f, 0f, 0f);
        gameCamera.orthographic = true;
        gameCamera.cullingMask = 1 << 5; // UI layer;
        gameCamera.eventMask = 0;
        gameCamera.orthographicSize = 1f;
        gameCamera.farClipPlane = 1f;
        gameCamera.nearClipPlane = -1f;
        gameCamera.depth = 10;

        return gameCamera;
    }

    /// <summary>
    /// The reporter is created in the first step, before any data or class initialization runs.
    /// </summary>
    private void InitializeExceptionReporter()
    {
        var exceptionReporter = new GameObject("Debug Exception Reporter");
        exceptionReporter.AddComponent<ExceptionTracker>();
    }

    private void InitializeGuiFPSCounter()
    {
        var exceptionReporter = new GameObject("Debug Gui FPS");
        exceptionReporter.AddComponent<GuiFpsCounter>();
    }

    /// <summary>
    /// MenuSuperState.SetParameters reads this type to take ownership of the splash object.
    /// </summary>
    public class IntroTransitionParameters
    {
        public GameObject splashScreenRoot;
    }
}
