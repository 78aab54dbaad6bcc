using UnityEngine;

/// <summary>
/// detects back button for Android or ESC for PC 
/// </summary>
public static class InputDeviceBackButton 
{
	private static bool mButtonPressed = false;
	public static bool isPressed
	{
		get
		{
			return mButtonPressed;
		}
	}

	public static void ConsumePress()
	{
		mButtonPressed = false;
	}

	/// <summary>
	/// Must run once per frame. GetKeyUp is true only on the release frame, so the press lasts one
	/// frame unless consumed sooner. On Android the back button reports as Escape.
	/// </summary>
	public static void Update()
	{
		mButtonPressed = Input.GetKeyUp(KeyCode.Escape);
	}
}
