/*
 * Runs the top-level game flow as a state machine in which each GameState value indexes one
 * BaseGameSuperState processor. Update runs the current processor while it is Initialized or
 * Running. When another state is requested, it calls Shutdown on the current processor, waits
 * until that reports ShutDown, then initializes the next processor and makes it current. Only the
 * Initialization processor exists after construction; Menu and RunSession are added by Initialize.
 */
using System;
using UnityEngine;
/// <summary>
/// Overall game state machine for the game is represented by GameManager class.
/// Each state of the general state machine is associated and controlled by
/// the corresponding super-state processor (child of BaseGameSuperState class).
/// </summary>
public class GameManager
{

    protected readonly BaseGameSuperState[] mGameStatesProcessors;

    protected GameState mCurrentGameState;

    protected GameState mNextGameState;

    private const GameState InitialGameState = GameState.Initialization;

    private bool mInitialized;


    public GameManager()
    {
        mCurrentGameState = GameState.None;
        mNextGameState = GameState.None;
        // The array is sized by GameStatesCount so that every GameState value is a valid index;
        // the None slot stays null.
        mGameStatesProcessors = new BaseGameSuperState[(int)GameState.GameStatesCount];
        mGameStatesProcessors[(int)GameState.None] = null;
        mGameStatesProcessors[(int)GameState.Initialization] = new InitializationSuperState(this);
    }

    public void Initialize()
    {
        mGameStatesProcessors[(int)GameState.Menu] = new MenuSuperState(this);
        mGameStatesProcessors[(int)GameState.RunSession] = new RunSuperState(this);
        mInitialized = true;
    }

    public BaseGameSuperState gameState { get { return mGameStatesProcessors[(int)mCurrentGameState]; } }

    public GameState currentGameState { get { return mCurrentGameState; } }

    public GameState nextGameState
    {
        set
        {
            // Values above 1 are Menu and RunSession, whose processors exist only after
            // Initialize. The value is still assigned after the error is logged.
            if (mInitialized == false && (int)value > 1/*not None or Intro*/)
            {
                Debug.LogError("GameManager: Next state > Intro while final initialization hasn't been completed!");
            }
            mNextGameState = value;
        }
    }

    public BaseGameSuperState[] GameStatesProcessors
    {
        get { return mGameStatesProcessors; }
    }

    public void Update(float iDeltaTime)
    {
        // On the first call nothing has been requested yet, and the current slot is the null None
        // entry. The switch below therefore initializes InitializationSuperState and runs its
        // first Update within this same call.
        if (mNextGameState == GameState.None)
        {
            mNextGameState = InitialGameState;
        }

        var currState = mGameStatesProcessors[(int)mCurrentGameState];

        if (mNextGameState == mCurrentGameState)
        {
            if (currState.state == BaseGameSuperState.State.Initialized || currState.state == BaseGameSuperState.State.Running)
            {
                currState.Update(iDeltaTime);
            }
        }

        // This is a separate check rather than an else, so a state change requested from inside
        // currState.Update takes effect in the same call.
        if (mNextGameState != mCurrentGameState)
        {
            if (currState != null && (currState.state == BaseGameSuperState.State.Initialized || currState.state == BaseGameSuperState.State.Running))
            {
                currState.Shutdown();
            }

            // If Shutdown leaves the processor in any state other than ShutDown, the switch does
            // not happen here and this check runs again on later calls.
            if (currState == null || currState.state == BaseGameSuperState.State.ShutDown)
            {
                var nextState = mNextGameState;
                var nextGamestate = mGameStatesProcessors[(int)mNextGameState];

                // A processor that is already Initialized or Running is not initialized again, but
                // the current state still switches to it.
                if (nextGamestate.state == BaseGameSuperState.State.None || nextGamestate.state == BaseGameSuperState.State.ShutDown)
                {
                    nextGamestate.Initialize();
                    if (nextGamestate.state == BaseGameSuperState.State.Initialized || nextGamestate.state == BaseGameSuperState.State.Running)
                    {
                        nextGamestate.Update(iDeltaTime);
                    }
                }

                mCurrentGameState = nextState;
            }
        }
    }

    public void SetGameStateParameters(GameState iGameState, System.Object iParameters)
    {
        var gameStateProcessor = mGameStatesProcessors[(int)iGameState];
        gameStateProcessor.SetParameters(iParameters);
    }

    public enum GameState
    {
        None = 0,
        Initialization,
        Menu,
        RunSession,
        GameStatesCount
    }
}
