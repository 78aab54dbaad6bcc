using UnityEngine;

/// <summary>
/// Base game super-state class.
/// Super-states are the building blocks of the main game state machine (provided by GameManager class).
/// The Main game state machine covers different parts of the game which are handled by different types
/// of gameplay. These gameplay parts are represented by different super-states.
///  The super-state represented by the child class defines preconditions of the state and logic.
/// </summary>
public abstract class BaseGameSuperState
{
    public readonly GameManager mGameManager;

    protected State mState;

    public abstract void Initialize();

    public abstract void Update(float iDeltaTime);

    public abstract void ProcessInput(Touch iTouch, InputProcessor.InterpretedAction iInterpretedAction, float iGyro);

    public abstract void Shutdown();



    /// <summary>
    /// The state starts at None, so the GameManager treats a new super-state as ready for its first
    /// Initialize call.
    /// </summary>
    protected BaseGameSuperState(GameManager iGameManager)
    {
        mGameManager = iGameManager;
        state = State.None;
    }



    public State state
    {
        get { return mState; }
        protected set { mState = value; }
    }

    public virtual void SetParameters(System.Object iParameters)
    {

    }



    /// <summary>
    /// Shutdown must leave ShutDown; GameManager waits for it before switching and calls Initialize
    /// again on the next entry.
    /// </summary>
    public enum State
    {
        None = 0,
        Initialized,
        Running,
        ShutDown,
        StatesCount
    }
}
