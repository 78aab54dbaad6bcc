/*
 * Reads the first touch and the accelerometer each frame and passes them to the game state or the
 * popup manager. Steering comes from sideways tilt. A swipe is recognised once per touch and gives
 * a turn, jump or slide as soon as it first moves far enough.
 */
using Assets.Scripts.Network;
using UnityEngine;

public class InputProcessorTouch : InputProcessor
{
	/// <summary>
	/// Starts true so no swipe is read until a Began phase resets it. It is set again after the
	/// first swipe, so each touch yields at most one action.
	/// </summary>
	bool mTouchConsumed = true;
	Vector2 mTouchInitialPosition;
	readonly Touch mEmptyTouch = new Touch() { phase = TouchPhase.Canceled };
	const float ZTabletSensitivity = 5.0f;

	public override void Update(float iDeltaTime, BaseGameSuperState iGameState)
	{
		// Tilt maps to steering at five times its value, negated, and clamped. For example
		// acceleration.x of 0.1 gives -0.5, and any tilt of 0.2 or more gives the full -1.
		var zGyro = Mathf.Clamp(-(Input.acceleration.x * ZTabletSensitivity), -1, 1);

		Touch zInput;

		if (Input.touchCount > 0)
		{
			zInput = Input.GetTouch(0);
		}
		else
		{
			// With no finger down an empty touch in the Canceled phase is sent, so consumers
			// always get a touch value.
			zInput = mEmptyTouch;
		}

		var zAction = InterpAction(zInput);

		iGameState.ProcessInput(zInput, zAction, zGyro);
	}

	internal override void Update(float iDeltaTime, PopupManager mPopupManager)
	{
		var zGyro = Mathf.Clamp(-(Input.acceleration.x * ZTabletSensitivity), -1, 1);

		Touch zInput;

		if (Input.touchCount > 0)
		{
			zInput = Input.GetTouch(0);
		}
		else
		{
			zInput = mEmptyTouch;
		}

		var zAction = InterpAction(zInput);

		mPopupManager.ProcessInput(zInput, zAction, zGyro);
	}

	public override void Shutdown()
	{
		
	}

	InterpretedAction InterpAction(Touch iTouch)
	{
		if (iTouch.phase == TouchPhase.Began)
		{
			mTouchConsumed = false;
			mTouchInitialPosition = iTouch.position;
		}


		// The offset is start minus current, so a swipe to the left or downward gives positive
		// values. It is scaled to 100 units per inch of screen (pixels / dpi * 100).
		Vector2 zTouchPositionOffset = mTouchInitialPosition - iTouch.position;

		Vector2 zTouchPositionOffsetInCm = new Vector2(
			100 * (zTouchPositionOffset.x / Screen.dpi),
			100 * (zTouchPositionOffset.y / Screen.dpi)
		);

		if (iTouch.phase == TouchPhase.Moved && !mTouchConsumed)
		{
			const float zMinmalTouchOffsetX = 0.25f * 100;
			const float zMinmalTouchOffsetY = 0.16f * 100;

			// At 320 dpi a 100-pixel swipe to the left gives an x offset of 31.25 units, which
			// passes the 25 limit. It then passes the squared-pixel check (10000 > 120) and, since
			// 31.25 * 1.4 is larger than a zero y offset, it returns TurnLeft.
			if (Mathf.Abs(zTouchPositionOffsetInCm.x) > zMinmalTouchOffsetX ||
				Mathf.Abs(zTouchPositionOffsetInCm.y) > zMinmalTouchOffsetY)
			{
				var zMagnitude = (mTouchInitialPosition - iTouch.position).sqrMagnitude;

				if (zMagnitude > 120)
				{
				   mTouchConsumed = true;

					// Turns win unless the vertical offset is more than 1.4 times the horizontal
					// one. A negative y offset means the finger moved up, since screen y grows
					// upward, and gives Jump.
					if ((Mathf.Abs(zTouchPositionOffsetInCm.x) * 1.4) > Mathf.Abs(zTouchPositionOffsetInCm.y))
					{
						if (zTouchPositionOffsetInCm.x < 0)
						{
							return InterpretedAction.TurnRight;
						}
						else
						{
							return InterpretedAction.TurnLeft;
						}
					}
					else if (Mathf.Abs(zTouchPositionOffsetInCm.x) < (Mathf.Abs(zTouchPositionOffsetInCm.y) * 1.2))
					{
						if (zTouchPositionOffsetInCm.y < 0)
						{
							return InterpretedAction.Jump;
						}
						else
						{
							return InterpretedAction.Slide;
						}
					}
				}
			}
		}

		return InterpretedAction.None;
	}
}
