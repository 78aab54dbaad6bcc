/*
 * Overlay popup that stays up until EndPopup is called, and on the next Update it disables itself
 * and runs the optional completion callback.
 */
using System;
using UnityEngine;

public class AdvertisementControlBlockerPopup : GuiPopup 
{
	private const float MaxTime = 12;
	private readonly Action mOnCompletionCallback;
	private float mTimer = 0;
	private bool mReadyForDisable = false;
	
	public AdvertisementControlBlockerPopup(Camera iGuiCamera, Action iOnCompletionCallback) : base(iGuiCamera)
	{
		mOnCompletionCallback = iOnCompletionCallback;
		
		Debug.Log("Blocked created");
	}

	protected override string popupName
	{
		get
		{
			return "Advertisement Control Blocker";
		}
	}

	public override void Update(float iDeltaTime)
	{
		base.Update(iDeltaTime);
		
		// The flag is cleared after the callback runs, so one EndPopup request gives one disable
		// and one callback.
		if (mReadyForDisable)
		{
			Disable();
			if(mOnCompletionCallback != null) mOnCompletionCallback();
			mReadyForDisable = false;
			Debug.Log("Blocked disabled");
		}
	}

	public void EndPopup()
	{
		mReadyForDisable = true;
	}
}
