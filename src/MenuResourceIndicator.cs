/*
 * Builds a top-of-screen row under the GUI camera: a potion icon with the coin count, a gem icon
 * and count, a key icon and count, and a close button. It keeps the row in step with the profile.
 * Update, called per frame, handles the device back button and polls the profile. It then steps
 * each shown count toward the profile value, with a step that grows with the gap, and slides the
 * close button toward its extended or hidden offset. Each count setter rewrites its text and
 * reruns UpdateGuiPositions, which lays the row out left to right from each text's rendered width.
 * The obscured amounts are subtracted from the shown coin and key numbers.
 */
using UnityEngine;
using System;

public class MenuResourceIndicator
{
	public enum CloseButtonState
	{
		Extended,
		Hidden,
	}

	const int Layer = 5;
	
	readonly Camera mGuiCamera;
	readonly Action mOnCancelPress;	
	GameObject mPotionIcon;
	GameObject mGemIcon;
	GameObject mKeyIcon;
	readonly float mScale = 1;
	GameObject mRoot;
	TextMesh mCointCounterTM;
	TextMesh mGemsCounterTM;
	TextMesh mKeyCounterTM;
	MeshRenderer mCointCounterRenderer;
	MeshRenderer mGemsCounterRenderer;
	MeshRenderer mKeyCounterRenderer;
	int mLastDisplayedCoins;
	int mLastDisplayedGem;
	int mLastDisplayedKey;
	GuiButton mCloseButton;
	int mObscuredCoinsValue;
	int mObscuredKeysValue;
	/// <summary>
	/// Extended means no vertical offset; Hidden means the button is raised by
	/// CloseButtonHiddenOffset. Update animates between the two.
	/// </summary>
	CloseButtonState mCloseButtonState = CloseButtonState.Extended;
	/// <summary>
	/// Current animated offset added to mCloseButtonAnchorPosition; iconBoundY subtracts it, so
	/// callers get the bound of the unshifted button.
	/// </summary>
	float mCloseButtonStateYModification;
	Vector3 mCloseButtonAnchorPosition;
	readonly float CloseButtonHiddenOffset = .3f;

	bool mEnable = true;

	int mTargetCoinDisplay;
	int mTargetGemDisplay;
	int mTargetKeyDisplay;

	public MenuResourceIndicator(Camera iGuiCamera, Action OnCancelPres)
	{
		mGuiCamera = iGuiCamera;
		mOnCancelPress = OnCancelPres;

		mRoot = CreateRoot(iGuiCamera);
		mPotionIcon = CreatePotionIcon(mRoot);
		mGemIcon = CreateGemIcon(mRoot);
		mKeyIcon = CreateKeyIcon(mRoot);
		mCointCounterTM = CreateTextMesh(mRoot);
		mCointCounterTM.name = "Stats Indicator CoinCountTM";
		mCointCounterTM.anchor = TextAnchor.LowerLeft;
		mCointCounterRenderer = mCointCounterTM.GetComponent<MeshRenderer>();

		mGemsCounterTM = CreateTextMesh(mRoot);
		mGemsCounterTM.name = "Stats Indicator GemsCountTM";
		mGemsCounterTM.anchor = TextAnchor.LowerLeft;
		mGemsCounterRenderer = mGemsCounterTM.GetComponent<MeshRenderer>();

		mKeyCounterTM = CreateTextMesh(mRoot);
		mKeyCounterTM.name = "Stats Indicator KeysCountTM";
		mKeyCounterTM.anchor = TextAnchor.LowerLeft;
		mKeyCounterRenderer = mKeyCounterTM.GetComponent<MeshRenderer>();

		mCloseButton = LoadButton(mGuiCamera, .15f * mScale, "Gui/Prorotype/Buttons/Button_Close_Inactive");
		mCloseButton.colliderSizeMuliplyer = 1.3f;
		mCloseButton.soundClipOnRaycast = "GUI_Button_Close";

		// mEnable starts true, so this passes the guard and deactivates the root until a caller
		// enables it.
		enable = false;
	}

	public CloseButtonState closeButtonState
	{
		get{ return mCloseButtonState; }
		set
		{
			if (mCloseButtonState == value)
			{
				return;
			}
			// Only records the state; the movement happens gradually in Update.
			mCloseButtonState = value;
		}
	}

	public bool enable
	{
		get { return mEnable; }
		set
		{
			if (mEnable == value)
				return;
			
			mEnable = value;
			mRoot.SetActive(value);
			if (value)
			{
				// Update with its default delta of 0 handles the back button and steps the
				// counters once. The three assignments then snap every counter to the profile, so
				// re-enabling shows the current values without a count-up.
				Update();
				coinDisplay = ProfileManager.profile.coins;
				gemDisplay = ProfileManager.profile.gems;
				keyDisplay = ProfileManager.profile.keys;
			}
		}
	}

	public bool cancelButtonEnabled
	{
		get { return mCloseButton.enabled; }
		set { mCloseButton.enabled = value; }
	}

	public float iconBoundY
	{
		get { return mCloseButton.bounds.min.y - mCloseButtonStateYModification; }
	}

	public int obscuredCoins
	{
		get{ return mObscuredCoinsValue; }
		set
		{
			if (mObscuredCoinsValue == value)
				return;
			
			mObscuredCoinsValue = value;
			// Rebuilds the text from the last shown count, e.g. 500 shown with 120 obscured reads
			// "380". Layout is not rerun here.
			mCointCounterTM.text = (mLastDisplayedCoins - value).ToString();
		}
	}

	public int obscuredKeys
	{
		get{ return mObscuredKeysValue; }
		set
		{
			if (mObscuredKeysValue == value)
				return;
			mObscuredKeysValue = value;
			mKeyCounterTM.text = (mLastDisplayedKey - value).ToString();
		}
	}

	public Vector3 keyPosition
	{
		get{ return mKeyIcon.transform.position; }
	}

	int coinDisplay
	{
		get{ return mLastDisplayedCoins; }
		set
		{
			if (value == mLastDisplayedCoins)
				return;
			mLastDisplayedCoins = value;
			// Layout reruns because the new text width moves the gem and key groups to its right.
			mCointCounterTM.text = (value - mObscuredCoinsValue).ToString();
			UpdateGuiPositions();
		}
	}

	int gemDisplay
	{
		get{ return mLastDisplayedGem; }
		set
		{
			if (value == mLastDisplayedGem)
				return;
			mLastDisplayedGem = value;
			mGemsCounterTM.text = value.ToString();
			UpdateGuiPositions();
		}
	}

	int keyDisplay
	{
		get{ return mLastDisplayedKey; }
		set
		{
			if (value == mLastDisplayedKey)
				return;
			mLastDisplayedKey = value;
			mKeyCounterTM.text = (value - mObscuredKeysValue).ToString();
			UpdateGuiPositions();
		}
	}

	public void Update(float iDeltaTime = 0)
	{
		if (ProfileManager.profile == null)
		{
			return;
		}
		
		// The press is consumed even when the close button is disabled; OnCancelButtonPress then
		// ignores it.
		if (InputDeviceBackButton.isPressed)
		{
			InputDeviceBackButton.ConsumePress();
			OnCancelButtonPress();
		}

		mTargetCoinDisplay = ProfileManager.profile.coins;
		mTargetGemDisplay = ProfileManager.profile.gems;
		mTargetKeyDisplay = ProfileManager.profile.keys;

		// Steps are per call, not per second, and widen with the gap: at most 1000 away moves 21,
		// up to 5000 moves 52, up to 10000 moves 103, beyond that 304. Example: shown 0 with
		// target 3000 moves to 52. MoveTowards never passes the target.
		if (Mathf.Abs(mTargetCoinDisplay - coinDisplay) <= 1000)
		{
			coinDisplay = (int)Mathf.MoveTowards(coinDisplay, mTargetCoinDisplay, 21);
		}
		else if (Mathf.Abs(mTargetCoinDisplay - coinDisplay) <= 5000)
		{
			coinDisplay = (int)Mathf.MoveTowards(coinDisplay, mTargetCoinDisplay, 52);
		}
		else if (Mathf.Abs(mTargetCoinDisplay - coinDisplay) <= 10000)
		{
			coinDisplay = (int)Mathf.MoveTowards(coinDisplay, mTargetCoinDisplay, 103);
		}
		else
		{
			coinDisplay = (int)Mathf.MoveTowards(coinDisplay, mTargetCoinDisplay, 304);
		}

		// Gems use the same scheme with steps 1, 2, 4, 8 and 16 at gap limits of 30, 100, 500 and
		// 1000.
		if (Mathf.Abs(mTargetGemDisplay - gemDisplay) <= 30)
		{
			gemDisplay = (int) Mathf.MoveTowards(gemDisplay, mTargetGemDisplay, 1);
		}
		else if (Mathf.Abs(mTargetGemDisplay - gemDisplay) <= 100)
		{
			gemDisplay = (int)Mathf.MoveTowards(gemDisplay, mTargetGemDisplay, 2);
		}
		else if (Mathf.Abs(mTargetGemDisplay - gemDisplay) <= 500)
		{
			gemDisplay = (int)Mathf.MoveTowards(gemDisplay, mTargetGemDisplay, 4);
		}
		else if (Mathf.Abs(mTargetGemDisplay - gemDisplay) <= 1000)
		{
			gemDisplay = (int)Mathf.MoveTowards(gemDisplay, mTargetGemDisplay, 8);
		}
		else
		{
			gemDisplay = (int)Mathf.MoveTowards(gemDisplay, mTargetGemDisplay, 16);
		}

		// Keys always move by one per call.
		keyDisplay = (int)Mathf.MoveTowards(keyDisplay, mTargetKeyDisplay, 1);

		float lMaxTarget = closeButtonState == CloseButtonState.Extended ? 0f : CloseButtonHiddenOffset;
		if (lMaxTarget != mCloseButtonStateYModification)
		{
			// Closes a fraction delta*6 of the remaining gap each frame, so at 1/60 s it covers
			// 10% of the distance. A delta of 0 leaves the button where it is.
			mCloseButtonStateYModification = Mathf.Lerp(mCloseButtonStateYModification, lMaxTarget, iDeltaTime * 6);
			mCloseButton.position = mCloseButtonAnchorPosition + new Vector3(0, mCloseButtonStateYModification, 0);
		}
	}

	/// <summary>
	/// iDepthModification shifts the z of every element by the same amount.
	/// </summary>
	public void UpdateGuiPositions(float iDepthModification = 0)
	{
		float lSpace = 0.035f * mScale;
		float lCoinTMOffset = 0.01f;

		Vector2 lOffset = new Vector2(0.05f, 0.06f) * mScale;
		Vector3 lViewportTopLeft = mGuiCamera.ViewportToWorldPoint(new Vector3(0, 1, 0));
		Vector3 lViewPortTopRight = mGuiCamera.ViewportToWorldPoint(new Vector3(1, 1, 0));
		const float TMOffset = 0.038f;
		// Each group starts at lCurrentX. The icon centre sits 0.038 in and the text starts 0.086
		// in, and the next group begins after the text's width plus 0.035 spacing.
		float lCurrentX = lViewportTopLeft.x + lOffset.x;
		mPotionIcon.transform.position = new Vector3(lCurrentX + TMOffset, lViewportTopLeft.y - lOffset.y, -0.1f + iDepthModification);
		// Text sits 0.034 below the icon centre; all three counters use the potion icon's y so
		// they share one baseline.
		mCointCounterTM.transform.position = new Vector3(lCurrentX + TMOffset * 2 + lCoinTMOffset, mPotionIcon.transform.position.y-0.034f, -0.1f + iDepthModification);
		lCurrentX += (TMOffset * 2 + lCoinTMOffset + mCointCounterRenderer.bounds.size.x + lSpace);

		mGemIcon.transform.position = new Vector3(lCurrentX + TMOffset, lViewportTopLeft.y - lOffset.y, -0.1f + iDepthModification);
		mGemsCounterTM.transform.position = new Vector3(lCurrentX + TMOffset * 2 + lCoinTMOffset, mPotionIcon.transform.position.y - 0.034f, -0.1f + iDepthModification);
		lCurrentX += (TMOffset * 2 + lCoinTMOffset + mGemsCounterRenderer.bounds.size.x + lSpace);
		
		mKeyIcon.transform.position = new Vector3(lCurrentX + TMOffset, lViewportTopLeft.y - lOffset.y, -0.1f + iDepthModification);
		mKeyCounterTM.transform.position = new Vector3(lCurrentX + TMOffset * 2 + lCoinTMOffset, mPotionIcon.transform.position.y - 0.034f, -0.1f + iDepthModification);
		
		Bounds lBounds = mCloseButton.bounds;
		Vector3 lCloseButtonOffset = new Vector3(-0.015f, -0.015f, 0) * mScale;
		// Puts the button's corner 0.015 inside the viewport's top-right corner, using its half
		// extents so the whole button stays on screen.
		mCloseButton.position = lViewPortTopRight - new Vector3(lBounds.extents.x, lBounds.extents.y, 0.1f - iDepthModification) + lCloseButtonOffset;
		// The anchor is stored without the animated offset so Update can add the offset to it
		// again.
		mCloseButtonAnchorPosition = mCloseButton.position;
		mCloseButton.position = mCloseButtonAnchorPosition + new Vector3(0, mCloseButtonStateYModification, 0);
	}

	public void OnInputRelease(Ray iRay)
	{	
		// A disabled button ignores taps even when the ray hits it.
		if (cancelButtonEnabled && mCloseButton.Raycast(iRay))
		{
			OnCancelButtonPress();
		}
	}

	void OnCancelButtonPress()
	{
		if (!cancelButtonEnabled)
			return;
		
		if (mOnCancelPress != null)
		{
			mOnCancelPress();
		}
	}

	GameObject CreatePotionIcon(GameObject iRoot)
	{
		GameObject lRoot = ResourceUtils.AssemblePlaneGOFromTexture("Gui/Prorotype/Icons/Icon_Potion", ResourceUtils.MaterialType.Gui, "Stats Indicator PotionIcon");
		lRoot.layer = Layer;
		lRoot.transform.parent = iRoot.transform;
		lRoot.transform.localScale *= 0.075f * mScale;
		return lRoot;
	}

	GameObject CreateGemIcon(GameObject iRoot)
	{
		GameObject lRoot = ResourceUtils.AssemblePlaneGOFromTexture("Gui/Prorotype/Icons/Icon_Gem", ResourceUtils.MaterialType.Gui, "Stats Indicator GemIcon");
		lRoot.layer = Layer;
		lRoot.transform.parent = iRoot.transform;
		lRoot.transform.localScale *= 0.075f * mScale;
		return lRoot;
	}

	GameObject CreateKeyIcon(GameObject iRoot)
	{
		GameObject lRoot = ResourceUtils.AssemblePlaneGOFromTexture("Gui/Prorotype/Icons/Icon_Key", ResourceUtils.MaterialType.Gui, "Stats Indicator GemIcon");
		lRoot.layer = Layer;
		lRoot.transform.parent = iRoot.transform;
		lRoot.transform.localScale *= 0.075f * mScale;
		return lRoot;
	}

	GameObject CreateRoot(Camera iGuiCamera)
	{
		// The object initializer parents the new root's transform to the camera.
		GameObject lRoot = new GameObject("Gui Stats Indicator Root") {
			transform = {
				parent = iGuiCamera.transform
			}
		};
		return lRoot;
	}

	TextMesh CreateTextMesh(GameObject iRoot)
	{
		TextMesh lTM = ResourceUtils.CreateTextMesh("Gui/Font/GOTHICB");
		lTM.gameObject.layer = Layer;
		lTM.transform.parent = iRoot.transform;
		lTM.transform.localScale = Vector3.one * .0155f * mScale;
		lTM.text = "0";
		return lTM;
	}

	protected GuiButton LoadButton(Camera iCamera, float iSize, string iTextureLocation)
	{		
		Texture2D lTexture = Resources.Load(iTextureLocation, typeof(Texture2D)) as Texture2D;
		if (lTexture == null)
		{
			Debug.LogError(string.Format("RunGui: Unable to load Button texture at {0}", iTextureLocation));
		}
		// The button is created against the camera object rather than mRoot, and Destroy removes
		// it in a separate step.
		GuiButton lButton = new GuiButton(iCamera.gameObject)
		{
			texture = lTexture,
			size = iSize,
			layer = Layer
		};
		lButton.ApplyTextureProportionalSize();
		return lButton;
	}

	public void Destroy()
	{
		GameObject.Destroy(mRoot);
		mCloseButton.Destroy();
	}
}
