/*
 * Each frame, turns raw input into a touch, an interpreted action and a steering value in [-1, 1],
 * and hands them to either the game state or the popup manager. Create picks the keyboard and
 * mouse processor in the editor and the touch processor on mobile, and falls back to the keyboard
 * one elsewhere. The keyboard processor builds a touch from the left mouse button, steering from
 * the A and D keys, and actions from single keys.
 */
using System;
using UnityEngine;




public abstract class InputProcessor
{
	public enum InterpretedAction
	{
		None,
		Jump,
		Slide,
		TurnLeft,
		TurnRight,
		MutantTrtansform,
		Debug_Suicide,
	}

	public static InputProcessor Create()
	{
		// Checked before the mobile test, so the editor uses the keyboard even when it is set up
		// for a mobile build.
		if (Application.isEditor)
		{
			return new InputProcessorKeyboard();
		} 
		if (Application.isMobilePlatform)
		{
			return new InputProcessorTouch();
		}
		Debug.LogError("InputProcessor: Unable to decide InputProcessor type! Returning InputProcessorKeyboard as default.");
		return new InputProcessorKeyboard();
	}

	public abstract void Update(float iDeltaTime, BaseGameSuperState iGameState);
	internal abstract void Update( float _scaledDeltaTime, PopupManager mPopupManager );
	public abstract void Shutdown();
}

internal class InputProcessorKeyboard : InputProcessor
{
	bool mInputClickDown;
	System.Object mInputClickDownInitialPos;
	float mInputClickDownInitialRealTime;

	Vector2 mTouchInitialPosition;
	Vector2 mLastTouchPosition;

	public override void Update(float iDeltaTime, BaseGameSuperState iGameState)
	{
		var zGyro = SimulateGyro(iDeltaTime);
		var zAction = UpdateActionControls();
		var zTouch = ConvertMouseToTouch();

		iGameState.ProcessInput(zTouch, zAction, zGyro);
	}

	internal override void Update(float iDeltaTime, PopupManager mPopupManager)
	{
		var zGyro = SimulateGyro(iDeltaTime);
		var zAction = UpdateActionControls();
		var zTouch = ConvertMouseToTouch();

		mPopupManager.ProcessInput(zTouch, zAction, zGyro);
	}

	/// <summary>
	/// Builds a single touch from the left mouse button: Began on the press frame, Ended on
	/// release, Moved or Stationary while held, and Canceled when the button is up. The Canceled
	/// phase matches the empty touch the touch processor sends when no finger is down.
	/// </summary>
	Touch ConvertMouseToTouch()
	{
		Vector2 mousePos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);

		Touch zInput;

		if (Input.GetMouseButtonDown(0))
		{
			mInputClickDown = true;
			mTouchInitialPosition = mousePos;

			zInput = new Touch()
			{
				position = mousePos,
				phase = TouchPhase.Began
			};
		}
		else if (Input.GetMouseButtonUp(0))
		{
			mInputClickDown = false;

			zInput = new Touch()
			{
				position = mousePos,
				phase = TouchPhase.Ended
			};
		}
		else if (mInputClickDown)
		{
			// Compares with the position of the previous call, which is stored at the end of every
			// call, so a held but still mouse gives Stationary.
			if (mousePos != mLastTouchPosition)
			{

				zInput = new Touch()
				{
					position = mousePos,
					phase = TouchPhase.Moved
				};
			}
			else
			{
				zInput = new Touch()
				{
					position = mousePos,
					phase = TouchPhase.Stationary
				};
			}
		}
		else
		{
			zInput = new Touch()
			{
				position = mousePos,
				phase = TouchPhase.Canceled
			};
		}

		mLastTouchPosition = mousePos;

		return zInput;
	}

	public override void Shutdown()
	{

	}

	float SimulateGyro(float iDeltaTime)
	{
		float gyro;
		// A gives +1 and D gives -1, the same signs a leftward or rightward tilt gives on the
		// touch processor. If both keys are held, A wins.
		if (Input.GetKey(KeyCode.A))
		{
			gyro = +1;
		}
		else if (Input.GetKey(KeyCode.D))
		{
			gyro = -1;
		}
		else
		{
			gyro = 0;
		}
		return gyro;
	}

	/// <summary>
	/// The checks run in order and each match overwrites the one before, so when several keys fire
	/// in the same frame the later check wins and T comes out on top. R uses GetKey, so holding it
	/// reports the transform on every frame, while the other keys report only on the frame they go
	/// down.
	/// </summary>
	InterpretedAction UpdateActionControls()
	{
		//default action
		InterpretedAction zAction = InterpretedAction.None;

		//jump
		if (Input.GetKeyDown(KeyCode.W))
		{
			zAction = InterpretedAction.Jump;
		}

		//slide
		if (Input.GetKeyDown(KeyCode.S))
		{
			zAction = InterpretedAction.Slide;
		}

		//Turn Left
		if (Input.GetKeyDown(KeyCode.Q))
		{
			zAction = InterpretedAction.TurnLeft;
		}

		//Turn Right
		if (Input.GetKeyDown(KeyCode.E))
		{
			zAction = InterpretedAction.TurnRight;
		}

		//"mutant mode"
		if (Input.GetKey(KeyCode.R))
		{
			zAction = InterpretedAction.MutantTrtansform;
		}

		//suicide
		if (Input.GetKeyDown(KeyCode.T))
		{
			zAction = InterpretedAction.Debug_Suicide;
		}

		return zAction;
	}
}
