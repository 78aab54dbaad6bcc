/*
 * Base class for the sub-states run by a RunSuperState. It keeps a read-only back-reference to
 * that manager and a lifecycle state that starts at None. Subclasses implement setup, per-frame
 * update, touch input, suspend and resume, and change the state through the protected setter.
 */
using UnityEngine;
using System.Collections;using System;

public abstract class RunSubstate
{
    public enum State
    {
        None,
        Initialized,
        Running,
        Suspended,

        /// <summary>
        /// StatesCount comes after the real states, so its value equals their number, 4.
        /// </summary>
        StatesCount
    }

    public readonly RunSuperState mStateManager;

    protected State mState;
    public State state
    {
        get
        {
            return this.mState;
        }
        protected set
        {
            this.mState = value;
        }
    }

    protected RunSubstate(RunSuperState iStateManager)
    {
        mStateManager = iStateManager;
        state = State.None;
    }

    public abstract void Initialize();
    public abstract void Update(float iDeltaTime);
    public abstract void ProcessInput(Touch iTouch, InputProcessor.InterpretedAction iInterpretedAction, float iGyro);

    public abstract void AwakeAfterSuspension();
    public abstract void Suspend();
}
