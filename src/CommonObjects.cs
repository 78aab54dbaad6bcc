using UnityEngine;

/// <summary>
/// CommonObjects class incorporates the most essential objects within the game;
/// it provides static references to objects, initialization and clean up methods. It is supposed
/// that the objects are initialized once per game run and can be cleaned up
/// when the game exists by the user.
/// </summary>
public static class CommonObjects
{

#region Members

    public static RoadRunner runnerController { get; private set; }
    public static CatchRunner catchRunner { get; private set; }
    public static RoadBuilder pathController { get; private set; }
    public static MenuEnvironment menuEnvironment { get; private set; }

    public static PickUpManager pickupManager { get; private set; }

    public static SceneCamera sceneCamera { get; private set; }
    public static PathDesigner pathDesigner { get; private set; }

    public static ChallengeController challengeController { get; private set; }
    public static TutorialController tutorialController { get; private set; }
    public static FxManager fxManager { get; private set; }
    public static AdController adController { get; private set; }

    public static bool isObjectsInitialized { get; private set; }

#endregion

#region Methods

    /// <summary>
    /// A second call only logs an error and keeps the existing objects, so this runs once per game
    /// run.
    /// </summary>
    public static void Initialize(TileCatalog iTileCatalog)
    {
        if (isObjectsInitialized == true)
        {
            Debug.LogError("CommonObjects Initialization: Attempt to initialize already initialized objects.");
            return;
        }

        challengeController = new ChallengeController();
        menuEnvironment = new MenuEnvironment();
        sceneCamera = new SceneCamera();
        // The runner is built before the road builder, so its path controller is set just after
        // construction to close the two-way link.
        runnerController = new RoadRunner(sceneCamera);
        pathDesigner = new PathDesigner(iTileCatalog);
        // The road builder gets the menu environment's release handler, so the menu environment
        // must already exist here.
        pathController = new RoadBuilder(runnerController, new RoadBuilder.ReleaseMenuEnviromentHandler(menuEnvironment.EnvironmentReleaseHandler), pathDesigner);
        runnerController.mPathController = pathController;

        pickupManager = new PickUpManager(runnerController);

        catchRunner = new CatchRunner(pathController, runnerController, pickupManager);
        tutorialController = new TutorialController(runnerController);
        fxManager = new FxManager(sceneCamera, runnerController, catchRunner);
        adController = AdController.CreateAdController();

        // Events are subscribed only once the runner and other objects that the camera uses have
        // been constructed.
        sceneCamera.SubscribeToEvents();

        menuEnvironment.Initialize();

        // The flag is set last, so a failing constructor above leaves it false.
        isObjectsInitialized = true;
    }

#endregion
}
