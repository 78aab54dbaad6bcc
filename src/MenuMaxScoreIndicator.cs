/*
 * Builds and drives a score widget under the GUI camera: a backplate showing the profile's score
 * record, a multiplier label, a leaderboard button and a pulse sprite. UpdateScore reads the
 * record and multiplier from ProfileManager. Its first call shows the record at once; later calls
 * start a count-up that Update advances each frame. When the count-up ends, a pulse animation
 * scales the button and fades the pulse sprite. UpdateGuiPositions anchors the parts to the
 * camera's top edge and reruns whenever the shown number changes, because the text may need
 * shrinking to fit.
 */
using UnityEngine;
using System.Globalization;

public class MenuMaxScoreIndicator
{
	const float PulseAnimationDuration = 0.9f;
	const float ScoreAnimationDuration = 1.5f;

	/// <summary>
	/// Static, so only the first instance loads the curves and later instances reuse them.
	/// </summary>
	static AnimationCurve mPulseTransparencyAnimation;
	static AnimationCurve mBackplateScaleAnimation;

	readonly Camera mGuiCamera;

	GameObject mBackplate;
	GuiScoreMultiplier mMultiplier;
	TextMesh mScoreCounterTM;
	MeshRenderer mScoreCounterTMRenderer;
	GuiButton mLeaderboradButton;
	GameObject mRoot;
	bool mEnable;
	/// <summary>
	/// Makes the first UpdateScore snap to the record instead of counting up from zero.
	/// </summary>
	bool mFirstUpdate = true;

	int mDisplayedScore;
	int mTargetScore;

	GameObject mPulse;
	MeshRenderer mPulseRenderer;
	bool mPulseEnabled = true;
	bool mPulseAnimationActive;
	float mPulseAnimationTime;
	float mPulseAnimation;

	Vector3 mLeaderboradButtonOriginalScale;

	bool mAnimateScore;
	int mInitialScore;
	float mScoreAnimationTime;

	public MenuMaxScoreIndicator(Camera iGuiCamera)
	{
		if (mPulseTransparencyAnimation == null)
		{
			mPulseTransparencyAnimation = CurveConfig.LoadCurveConfig("Gui/Prorotype/Buttons/Animations/Indicator_PulseTransparency");
		}
		if (mBackplateScaleAnimation == null)
		{
			mBackplateScaleAnimation = CurveConfig.LoadCurveConfig("Gui/Prorotype/Buttons/Animations/Indicator_BackplateScale");
		}
		mGuiCamera = iGuiCamera;
		
		mRoot = new GameObject("Score Indicator Root");
		mRoot.transform.parent = mGuiCamera.transform;
		
		mBackplate = ResourceUtils.AssemblePlaneGOFromTexture("Gui/Prorotype/Menu Gui/MainMenu_MaxScoreBackplate", ResourceUtils.MaterialType.Gui, "Gui Score Backplate");
		mBackplate.transform.parent = mRoot.transform;
		mBackplate.layer = 5;
		mBackplate.transform.localScale *= 0.095f;
		
		mMultiplier = new GuiScoreMultiplier("Gui/Font/GOTHICB HiRes");
		mMultiplier.layer = 5;
		mMultiplier.parent = mRoot.transform;
		mMultiplier.localScale = Vector3.one * 0.012f;
		mMultiplier.backOffset *= 0.7f;
		mMultiplier.color = new Color32(172, 249, 21, 255);
		mMultiplier.colorBack = new Color32(80, 153, 34, 255);
		mMultiplier.anchor = TextAnchor.MiddleCenter;
		mMultiplier.angle = 15;

		mScoreCounterTM = CreateTextMesh(mRoot);
		mScoreCounterTM.name = "Stats Indicator ScoreCountTM";
		mScoreCounterTM.anchor = TextAnchor.MiddleCenter;
		mScoreCounterTM.text = "0";
		mScoreCounterTMRenderer = mScoreCounterTM.GetComponent<MeshRenderer>();
		
		
		mLeaderboradButton = LoadButton(mRoot, 0.115f, "Gui/Prorotype/Buttons/Leaderboard-crown-big");
		mLeaderboradButtonOriginalScale = mLeaderboradButton.localScale;

		mPulse = ResourceUtils.AssemblePlaneGOFromTexture("Gui/Prorotype/Buttons/Button_Indicator_Pulse", ResourceUtils.MaterialType.GuiAlpha, "Indicator Pulse FX");
		mPulse.transform.parent = mRoot.transform;
		mPulse.transform.localPosition = new Vector3(0, 0, 0.01f);
		mPulse.layer = 5;
		mPulse.transform.localScale = Vector3.one * 0.15f * 1f;
		mPulseRenderer = mPulse.GetComponent<MeshRenderer>();
		// mPulseEnabled starts true, so this assignment passes the setter's equality guard and
		// really deactivates the pulse object.
		pulseEnabled = false;

		mEnable = true;
	}

	public bool enable
	{
		get { return mEnable; }
		set
		{
			if (value == mEnable)
			{
				return;
			}
			mEnable = value;
			mRoot.SetActive(value);
		}
	}

	public void UpdateGuiPositions()
	{
		// Subtracting the backplate's half height puts its top edge 0.04 world units below the top
		// of the viewport.
		Vector3 lViewportTopLeft = mGuiCamera.ViewportToWorldPoint(new Vector3(0, 1, 0));
		Bounds lBounds = mBackplate.GetComponent<MeshRenderer>().bounds;
		mBackplate.transform.position = new Vector3(0, lViewportTopLeft.y - lBounds.extents.y - 0.04f, 0);
		mMultiplier.position = new Vector3(-0.24f, 0.9137f, -0.1f);
		mLeaderboradButton.position = new Vector3(0.185f, 0.9137f, -0.1f);
		mPulse.transform.position = new Vector3(0.185f, 0.9137f, -0.05f);

		mScoreCounterTM.transform.position = mBackplate.transform.position + new Vector3(-0.0225f, 0f, -0.01f);
		// Scale is reset before measuring, so the shrink below starts from 0.019 on each call
		// instead of compounding.
		mScoreCounterTM.transform.localScale = Vector3.one * 0.019f;
		// extents.x is half the text width, so this compares half widths; for example extents 0.2
		// gives a factor of 0.17 / 0.2 = 0.85.
		float lMaxWith = 0.17f;
		float lWidth = mScoreCounterTMRenderer.bounds.extents.x;
		if (lWidth > lMaxWith)
		{
			float lScale = lMaxWith / lWidth;
			mScoreCounterTM.transform.localScale *= lScale;
		}
	}

	int displayedScore
	{
		get{ return mDisplayedScore; }
		set
		{
			if (mDisplayedScore == value)
			{
				return;
			}
			mDisplayedScore = value;			
			// The invariant format is cloned because it is read-only; the clone forces comma
			// grouping whatever the device culture, so 1234567 shows as "1,234,567".
			var nfi = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
			nfi.NumberGroupSeparator = ",";			
			mScoreCounterTM.text = value.ToString("#,0", nfi);
			UpdateGuiPositions();
		}
	}

	float pulseAnimation
	{
		get{ return mPulseAnimation; }
		set
		{
			if (mPulseAnimation == value)
			{
				return;
			}
			mPulseAnimation = value;
			mPulseRenderer.material.SetFloat("_Alpha", mPulseTransparencyAnimation.Evaluate(value));
			mPulse.transform.localScale = Vector3.one * (.12f + .09f * value);
			// Values at or below 0.02 hide the pulse, so the reset to 0 at the end of the
			// animation hides it again.
			pulseEnabled = value > 0.02f;
			mLeaderboradButton.localScale = mLeaderboradButtonOriginalScale * mBackplateScaleAnimation.Evaluate(value);
		}
	}

	bool pulseEnabled
	{
		get{ return mPulseEnabled; }
		set
		{
			if (mPulseEnabled == value)
			{
				return;
			}
			mPulseEnabled = value;
			mPulse.SetActive(value);
		}
	}

	public void Update(float iDeltaTime)
	{
		if (mAnimateScore)
		{
			mScoreAnimationTime += iDeltaTime;
			// Mathf.Lerp clamps its t to [0,1], so the last frame lands on the target even if the
			// progress overshoots. Example: 100 to 400 after 0.75 s gives progress 0.5 and shows
			// 250, truncated by the int cast.
			float lAnimationProgress = mScoreAnimationTime / ScoreAnimationDuration;
			displayedScore = (int) Mathf.Lerp(mInitialScore, mTargetScore, lAnimationProgress);
			if (lAnimationProgress >= 1)
			{
				mAnimateScore = false;
				AnimatePulse();
			}
		}
		if (mPulseAnimationActive)
		{
			mPulseAnimationTime += iDeltaTime;
			float lAnimationProgress = mPulseAnimationTime / PulseAnimationDuration;
			pulseAnimation = lAnimationProgress;
			// Time can pass the duration on the last frame, so the curves may be sampled just
			// beyond 1 before the reset to 0.
			if (mPulseAnimationTime >= PulseAnimationDuration)
			{
				pulseAnimation = 0;
				mPulseAnimationActive = false;
			}
		}
	}

	void AnimatePulse()
	{
		mPulseAnimationActive = true;
		mPulseAnimationTime = 0;
	}
	
	public void UpdateScore()
	{
		// The multiplier label is refreshed on every call, animated or not.
		mMultiplier.text = "x" + ProfileManager.scoreMultiplier;
		if (mFirstUpdate)
		{
			displayedScore = ProfileManager.profile.scoreRecord;
			mFirstUpdate = false;
		}
		else
		{
			mAnimateScore = true;
			mScoreAnimationTime = 0;
			// The count-up starts from whatever is shown, so a new call during a running animation
			// continues from the current number.
			mInitialScore = displayedScore;
		}
		// Set after the branch, so on the first call the shown value and the target are equal and
		// Update has nothing to animate.
		mTargetScore = ProfileManager.profile.scoreRecord;
	}

	public bool RaycastButtons(Ray iRay)
	{
		if (mLeaderboradButton.Raycast(iRay))
		{
			if (PlatformGameService.isPlayerConnected)
			{				
				PlatformGameService.ShowLeaderboard();
			}
			else
			{
				if (ApplicationUtils.platform == RuntimePlatform.Android)
				{				
					new ConfirmationPopup(mGuiCamera, TextManager.GetText("Popup_ActionRequireGMSConnection"), PlatformGameService.Connect);
				}
			}
			// Reports a hit whenever the button is struck, even when nothing opens (not connected
			// and not on Android).
			return true;
		}
		return false;
	}

	TextMesh CreateTextMesh(GameObject iRoot)
	{
		TextMesh lTM = ResourceUtils.CreateTextMesh("Gui/Font/GOTHICB");
		lTM.gameObject.layer = 5;
		lTM.transform.parent = iRoot.transform;
		lTM.transform.localScale = Vector3.one * .0155f;
		lTM.text = "0";
		return lTM;
	}

	protected GuiButton LoadButton(GameObject iRoot, float iSize, string iTextureLocation)
	{		
		Texture2D lTexture = Resources.Load(iTextureLocation, typeof(Texture2D)) as Texture2D;
		// A missing texture is only logged; the button is still built with a null texture.
		if (lTexture == null)
		{
			Debug.LogError(string.Format("RunGui: Unable to load Button texture at {0}", iTextureLocation));
		}
		GuiButton lButton = new GuiButton(iRoot.gameObject)
		{
			texture = lTexture,
			size = iSize,
			layer = 5
		};
		lButton.ApplyTextureProportionalSize();
		return lButton;
	}
}
