/*
 * Runs the game loop from one Unity component. Awake sets up networking, the popup manager and the
 * game manager. Each frame, a private state picks whether the popup manager or the game manager
 * gets updated, and the popup manager's callbacks switch that state. LateUpdate then sends input
 * to whichever side is active.
 */
using UnityEngine;
using Assets.Scripts.Network;
using System.Diagnostics;

public class RootGameScript : MonoBehaviour
{
    public static float TimeScale = 1.0f;
    private enum State { GameManager, PopupManager }

    private GameManager mGameManager;
    private PopupManager mPopupManager;
    private InputProcessor mInputProcessor;
    private State mState;

    private State state { get { return mState; } set { mState = value; } }

    public void Awake()
    {
        Application.targetFrameRate = 60;

        var stopwatch = new Stopwatch();
        stopwatch.Start();
        NetworkController.Initialize();
        stopwatch.Stop();
        // Whole hours, minutes and seconds only, so 75.4 seconds logs as 00:01:15 and anything
        // under a second logs 00:00:00.
        UnityEngine.Debug.Log("NetworkController took: " + ((int)stopwatch.Elapsed.TotalHours).ToString("00") + ":" + stopwatch.Elapsed.Minutes.ToString("00") + ":" + stopwatch.Elapsed.Seconds.ToString("00"));

        mPopupManager = PopupManager.Instance;
        // The first callback sends updates and input to the popup manager, and the second hands
        // them back to the game manager. Until either runs, state keeps its default value,
        // GameManager.
        mPopupManager.Initialize(() => { state = State.PopupManager; }
                                , () => { state = State.GameManager; });

        mGameManager = new GameManager();
        mGameManager.nextGameState = GameManager.GameState.Initialization;
        mInputProcessor = InputProcessor.Create();
    }
    public void Update()
    {
        float lDeltaTime = Time.deltaTime * TimeScale;
        // Popups use the unscaled delta so they keep moving when Unity's time scale is lowered,
        // but the global TimeScale still applies.
        float lDeltaNonAffectedTime = Time.unscaledDeltaTime * TimeScale;

        InputDeviceBackButton.Update();

        if (state == State.PopupManager)
        {
            mPopupManager.Update(lDeltaNonAffectedTime);
        }
        // These are two separate ifs, not else-if. If the popup update switches state back, the
        // game manager also updates in the same frame.
        if (state == State.GameManager)
        {
            mGameManager.Update(lDeltaTime);
        }

        TimeScaleController.Update();
        NetworkController.Update();
        TimeManager.Update();
    }

    public void LateUpdate()
    {
        if (mInputProcessor == null) return;

        float lDeltaTime = Time.deltaTime * TimeScale;
        if (state == State.GameManager)
        {
            mInputProcessor.Update(lDeltaTime, mGameManager.gameState);
        }
        else if (state == State.PopupManager)
        {
            mInputProcessor.Update(lDeltaTime, mPopupManager);
        }
    }
}
