/*
 * Shows the post-run resurrection popup, which offers to continue by paying a gem price, by using
 * a free token or by watching a rewarded video, or to return to the menu. Start stores the price
 * and flags and switches the popup on. OnEnable then rebuilds the buttons and the challenge
 * display, lays everything out and starts a 0.7 s appearance animation. Each frame, Update drives
 * that animation, then a countdown, and also the back button, staggered challenge updates,
 * rewarded-video availability and resize handling. ProcessInput turns a short tap into a raycast
 * against the buttons and raises the matching event. Every object sits on one layer that only this
 * class's own orthographic camera renders.
 */
using UnityEngine;
using System;
using System.Linq;

public class ResurrectionGui {

	/// <summary>
	/// Every created object is put on this layer, and the camera's culling mask 1&lt;&lt;Layer
	/// makes it render only them.
	/// </summary>
	private const int Layer = 5;
	/// <summary>
	/// Countdown length in seconds. UpdateTimer fires the timeout once the remaining time reaches
	/// 1, so the usable wait is 8.6 s after the animation ends.
	/// </summary>
	private const float Timeout = 9.6f;
	private const float AnimationAppearanceTime = 0.7f;
	/// <summary>
	/// Used twice: as the stagger step in Update, where challenge i starts updating after (i+2)*0.5
	/// s (the first after 1.0 s), and as the y of the first challenge row in UpdateGuiPositions.
	/// </summary>
	private const float DisplayChallengesAfterCompletion = 0.5f;
	private const float BackplateScale = 0.34f;
	/// <summary>
	/// Measured in viewport units (0..1), so a release within 0.175 of the press point still counts
	/// as a tap.
	/// </summary>
	private const float InputMapClickPositionTolerance = 0.175f;

	private readonly float mScale = 1.0f;
	private bool mEnabled = true;
	public readonly Camera mGuiCamera;
	private readonly GameObject mRoot;
	private readonly GameObject mBackplate;
	
	private readonly GuiButton mMenuButton;
	
	private readonly ResurrectionTimerGui mTimerGui;

	/// <summary>
	/// Loaded once from config and sampled in UpdateAnimation at normalized time t = elapsed /
	/// AnimationAppearanceTime.
	/// </summary>
	private AnimationCurve mAnimationBackgroundScaleX;
	private AnimationCurve mAnimationBackgroundScaleY;
	private AnimationCurve mAnimationObjectsAlpha;
	private AnimationCurve mAnimationButtonAlpha;

	/// <summary>
	/// Records the layout state and price of the resurrection button as currently built. The
	/// default None differs from any computed state, so the first UpdateResurrectionButton call
	/// always builds the button.
	/// </summary>
	private ResurrectButtonState mResurrectButtonState;
	private int mResurrectButtonDisplayedPrice;
	private GuiComplexButton mResurrectionButton;
	private GuiComplexButton mWatchButton;

	/// <summary>
	/// Set when a resize is seen at the end of Update; positions are recomputed at the start of the
	/// next Update.
	/// </summary>
	private bool mUpdateGuiElementsPositions;
	/// <summary>
	/// Starts at zero, so the first resize check always reports a change and forces one re-layout.
	/// </summary>
	private Vector2 mLastScreenSize;
	
	/// <summary>
	/// Tap tracking: only the first Began is recorded until an Ended or Canceled clears it.
	/// </summary>
	private bool mTouchBegan;
	private Vector2 mInitialTouchPosition;

	private TextMeshShadow mHeader;
	private TextMesh mSubHeader;

	private TextMesh mGetText;
	private GameObject mEnergyPlusPicture;

	/// <summary>
	/// Seconds counted toward Timeout; reset on every enable and when a rewarded video is
	/// requested.
	/// </summary>
	private float mTimer;

	// Challenges
	private GuiChallengeDisplay[] mDisplayedChallenges;
	private TextMeshShadow mChallengesHeader;
	/// <summary>
	/// Seconds since the last enable; drives the staggered start of challenge updates.
	/// </summary>
	private float mChallengesAnimation;

	private float mAnimationTimer;
	private bool mAnimationActive;

	/// <summary>
	/// Backplate scale right after creation. The animation multiplies curve values onto it, and
	/// UpdateGuiPositions restores it before measuring bounds.
	/// </summary>
	private Vector3 mOriginalBackplateScale;
	private GameObject mTextRoot;
	private float mResurrectionObjectsTransparency;
	private MeshRenderer mEnergyPlusPictureRenderer;
	private Vector3 mHeaderOriginalScale;
	private Vector3 mSubHeaderOriginalScale;
	private bool mWatchRVButtonEnabled;

	/// <summary>
	/// The camera comes first because the root is parented to it. The backplate must exist before
	/// any layout, because CreateResurrectionBackplate also captures mOriginalBackplateScale.
	/// </summary>
	public ResurrectionGui() {
		mGuiCamera = SetupGuiCamera();
		mRoot = CreateRoot(mGuiCamera);

		mAnimationBackgroundScaleX = CurveConfig.LoadCurveConfig("Gui/Prorotype/Resurrection Gui/Animation_BackplateScaleX");
		mAnimationBackgroundScaleY = CurveConfig.LoadCurveConfig("Gui/Prorotype/Resurrection Gui/Animation_BackplateScaleY");
		mAnimationObjectsAlpha = CurveConfig.LoadCurveConfig("Gui/Prorotype/Resurrection Gui/Animation_ObjectsAlpha");
		mAnimationButtonAlpha = CurveConfig.LoadCurveConfig("Gui/Prorotype/Resurrection Gui/Animation_ButtonAlpha");
		
		mBackplate = CreateResurrectionBackplate(mRoot);
		mTimerGui = new ResurrectionTimerGui(mRoot);

		mTextRoot = new GameObject("Text Root");
		mTextRoot.transform.parent = mRoot.transform;
		mTextRoot.transform.localPosition = Vector3.zero;

		//Create e+ picture
		mEnergyPlusPicture = CreateEnergyPlusPicture(mTextRoot, out mEnergyPlusPictureRenderer);

		mHeader = new TextMeshShadow("Gui/Font/GOTHICB HiRes");
		mHeader.text = TextManager.GetText("Resurrection_Resurrect");
		mHeader.alignment = TextAlignment.Center;
		mHeader.anchor = TextAnchor.UpperCenter;
		mHeader.parent = mTextRoot.transform;
		// The shrunk scale is stored so UpdateTextPosition can switch between it and 1.3 times it
		// without compounding.
		mHeader.localScale *= 0.014f;
		mHeader.layer = Layer;
		mHeaderOriginalScale = mHeader.localScale;

		mSubHeader = TextMeshCreator.Create("Gui/Font/GOTHICB HiRes");
		mSubHeader.text = TextManager.GetText("Resurrection_ContinueRun");
		mSubHeader.alignment = TextAlignment.Center;
		mSubHeader.anchor = TextAnchor.UpperCenter;
		mSubHeader.transform.parent = mTextRoot.transform;
		mSubHeader.transform.localScale *= 0.00775f;
		mSubHeader.gameObject.layer = Layer;
		mSubHeader.color = new Color32(254, 211, 80, 255);
		mSubHeaderOriginalScale = mSubHeader.transform.localScale;

		mGetText = TextMeshCreator.Create("Gui/Font/GOTHICB HiRes");
		mGetText.text = TextManager.GetText("Resurrection_Get");
		mGetText.alignment = TextAlignment.Center;
		mGetText.anchor = TextAnchor.LowerCenter;
		mGetText.transform.parent = mTextRoot.transform;
		mGetText.transform.localScale *= 0.013f;
		mGetText.gameObject.layer = Layer;
		mGetText.color = new Color32(107, 227, 76, 255);
		
		// Parented to mRoot rather than mTextRoot, so the animation's text scaling does not affect
		// it. It stays hidden until DisplayChallenges finds a challenge to show.
		mChallengesHeader = new TextMeshShadow(null);
		mChallengesHeader.text = TextManager.GetText("Resurrection_AlmoustThere");
		mChallengesHeader.alignment = TextAlignment.Center;
		mChallengesHeader.anchor = TextAnchor.MiddleCenter;
		mChallengesHeader.parent = mRoot.transform;
		mChallengesHeader.localScale *= 0.025f;
		mChallengesHeader.layer = Layer;
		mChallengesHeader.enable = false;

		// Create Buttons
		mMenuButton = new GuiButton(mRoot) {
			buttonName = "Gui Resurrection Menu Button",
			material = ResourceUtils.LoadMaterial(ResourceUtils.MaterialType.GuiAlpha),
			texture = Resources.Load("Gui/Prorotype/Buttons/Button_Close_Inactive") as Texture2D,
			localPosition = new Vector3(-0.21f, -0.506f, 0.0f) * mScale,
			size = 0.15f
		};

		mMenuButton.material.SetFloat("_Alpha", 1.0f);
		// mEnabled starts true, so this assignment gets past the equality check and deactivates
		// the camera and backplate without running OnEnable. The popup stays hidden until Start.
		enable = false;
		UpdateGuiPositions();
	}

	public event Action ReturnToMenu;
	public event Action ResurrectRunner;
	public event Action ResurrectWithRV;
	public event Action FreeResurrect;

	/// <summary>
	/// The root is a child of the camera's transform, so deactivating the camera object hides the
	/// whole popup. Each off-to-on switch reruns OnEnable, which restarts the animation, the
	/// countdown and the challenge display.
	/// </summary>
	public bool enable {
		get {
			return mEnabled;
		}

		set {
			if (mEnabled == value) {
				return;
			}

			mEnabled = value;

			mGuiCamera.enabled = value;
			mGuiCamera.gameObject.SetActive(value);
			mBackplate.SetActive(value);

			//Restart Animation// Sound
			if (value) {
				OnEnable();
			}
		}
	}

	private int resurrectionPrice { get; set; }

	private bool showChargeReward { get; set; }

	/// <summary>
	/// Clamped to [0,1] and skipped when unchanged; for example, a curve value of 1.3 is stored as
	/// 1. It applies alpha to the header, subheader, "get" text and energy-plus picture.
	/// </summary>
	private float resurrectionObjectsTransparency {
		get {
			return mResurrectionObjectsTransparency;
		}

		set {
			var modValue = Mathf.Clamp01(value);
			if (mResurrectionObjectsTransparency == modValue) {
				return;
			}

			mResurrectionObjectsTransparency = modValue;
			mHeader.alpha = modValue;
			mSubHeader.color = new Color(mSubHeader.color.r, mSubHeader.color.g, mSubHeader.color.b, modValue);
			mGetText.color = new Color(mGetText.color.r, mGetText.color.g, mGetText.color.b, modValue);
			mEnergyPlusPictureRenderer.material.SetFloat("_Alpha", modValue);
		}
	}

	/// <summary>
	/// Creates the watch button on the first true and destroys it on false. It then rebuilds the
	/// resurrection button, because that button's width depends on whether the watch button sits
	/// beside it, and re-lays out both.
	/// </summary>
	private bool watchRVButtonEnabled {
		get {
			return mWatchRVButtonEnabled;
		}

		set {
			if (mWatchRVButtonEnabled == value) {
				return;
			}

			mWatchRVButtonEnabled = value;
			if (value && mWatchButton == null) {
			    mWatchButton = new GuiComplexButton(mRoot, ButtonTexture.BlueExtraWide, 0.136f, true, 
                    new ButtonConstructionElement[] { new TextElement(TextManager.GetText("Button_WATCH")){ scale = 0.01f }, new IconElement(IconElement.IconType.Movie) }, 0.012f);
			} else if(mWatchButton != null) {
				mWatchButton.Destroy();
				mWatchButton = null;
			}

			UpdateResurrectionButton();
			UpdateGuiPositions();
		}
	}

	private bool hasFreeToken { get; set; }

	/// <summary>
	/// The values must be stored before enable is switched on, because OnEnable reads them to build
	/// the button and the reward row.
	/// </summary>
	public void Start(int iPrice, bool iRewardWithCharge, bool iHasFreeToken) {
		resurrectionPrice = iPrice;
		showChargeReward = iRewardWithCharge;
		hasFreeToken = iHasFreeToken;
		enable = true;
	}

	public void Update(float iDeltaTime) {
		if(mUpdateGuiElementsPositions) {
			mUpdateGuiElementsPositions = false;
			UpdateGuiPositions();
		}

		// The countdown runs only once the appearance animation has finished.
		if (mAnimationActive) {
			UpdateAnimation(iDeltaTime);
		} else {
			UpdateTimer(iDeltaTime);
		}

		if (mMenuButton?.enabled == true && InputDeviceBackButton.isPressed) {
			InputDeviceBackButton.ConsumePress();
			ReturnToMenu?.Invoke();
		}

		mTimerGui.Update(iDeltaTime);
		
		//Challenges
		if (mDisplayedChallenges != null) {
			mChallengesAnimation += iDeltaTime;
			float nextChallengeTime = DisplayChallengesAfterCompletion;
			for (int i = 0; i < mDisplayedChallenges.Length; ++i) {
				// With a 0.5 s step, challenge 0 begins updating 1.0 s after enable and challenge
				// 1 at 1.5 s.
				if ((i + 2) * nextChallengeTime < mChallengesAnimation) {
					mDisplayedChallenges[i].Update(iDeltaTime);
				}
			}
		}

		// Re-checked every frame so the watch button appears or disappears as ad availability
		// changes; the setter does nothing when the value is unchanged.
		watchRVButtonEnabled = CommonObjects.adController.isRewardedVideoAvailable && ResurrectWithRV != null;
		UpdateResurrectionButton();
		if (CheckScreenResize()) {
			mUpdateGuiElementsPositions = true;
		}
    }

	/// <summary>
	/// A tap is a Began followed by an Ended within the tolerance. On release, the ray is tested
	/// against the resurrect, menu and watch buttons in that order, and the first hit wins.
	/// </summary>
	public void ProcessInput(Touch iTouch) {
		if(iTouch.phase == TouchPhase.Began && !mTouchBegan) {
			mInitialTouchPosition = mGuiCamera.ScreenToViewportPoint(iTouch.position);
			mTouchBegan = true;
		} else if(iTouch.phase == TouchPhase.Ended) {
			mTouchBegan = false;
			Vector3 v = mGuiCamera.ScreenToViewportPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0.0f));
			if((mInitialTouchPosition - new Vector2(v.x, v.y)).magnitude <= InputMapClickPositionTolerance) {
				Ray ray = mGuiCamera.ScreenPointToRay (iTouch.position);
				// With a free token, the resurrect button raises FreeResurrect instead of
				// ResurrectRunner.
				if (mResurrectionButton.Raycast(ray)) {
					//Retry
					if (!hasFreeToken) {
						// pressed
						ResurrectRunner?.Invoke();
					} else {
						FreeResurrect?.Invoke();
					}
					
				} else if (mMenuButton.Raycast(ray)) {
					ReturnToMenu?.Invoke();

				} else if (mWatchButton != null && mWatchButton.Raycast(ray)) {
					//Watch and Resurrect
					if (ResurrectWithRV != null) {
						// pressed
						ResurrectWithRV.Invoke();
						// Restarts the countdown from full while the rewarded video is being
						// requested.
						mTimer = 0;
					}
				}
			}

		} else if (iTouch.phase == TouchPhase.Canceled) {
			mTouchBegan = false;
		}
    }

	private enum ResurrectButtonState {
		None,
		Compact,
		Extended
	}

	/// <summary>
	/// The state is Compact (GreenWide texture) when a watch button is shown, so the two fit side
	/// by side, and Extended (GreenExtraWide) otherwise. The button is destroyed and rebuilt only
	/// when the state or the displayed price changed.
	/// </summary>
	private void UpdateResurrectionButton() {
		var localState = watchRVButtonEnabled ? ResurrectButtonState.Compact : ResurrectButtonState.Extended;
		var updateState = mResurrectButtonDisplayedPrice != resurrectionPrice || localState != mResurrectButtonState;
		if (!updateState) {
			return;
		}
		if (mResurrectionButton != null) {
			mResurrectionButton.Destroy();
			mResurrectionButton = null;
		}
		if (localState == ResurrectButtonState.None) {
			return;
		}
		var texture = localState == ResurrectButtonState.Extended ? ButtonTexture.GreenExtraWide : ButtonTexture.GreenWide;
		mResurrectButtonDisplayedPrice = resurrectionPrice;
		mResurrectButtonState = localState;

		// The paid label is the SAVEME text, a gem icon and the price at a fixed scale; the free
		// version shows only the FREE text.
		if (!hasFreeToken) {
			mResurrectionButton = new GuiComplexButton(mRoot, texture, 0.136f, true, new ButtonConstructionElement[] { new TextElement(TextManager.GetText("Button_SAVEME")), 
		new IconElement(IconElement.IconType.Gem), new TextElement(resurrectionPrice.ToString()) { allowRescale = false, scale = 0.013f, positionAdjustment = new Vector3(-0.01f, 0f) } }, 0.012f);
		} else {
			mResurrectionButton = new GuiComplexButton(mRoot, texture, 0.136f, true, new ButtonConstructionElement[] { new TextElement(TextManager.GetText("Button_FREE")) }, 0.012f);
		}

		UpdateGuiPositions();
	}

	/// <summary>
	/// For example, 0.35 s in gives t = 0.5, and both curves are sampled there. One curve value
	/// drives the alpha of the timer, menu button, challenge header and both complex buttons.
	/// </summary>
	private void UpdateAnimation(float iDeltaTime) {
		mAnimationTimer += iDeltaTime;
		float t = mAnimationTimer / AnimationAppearanceTime;

		float scaleX = mAnimationBackgroundScaleX.Evaluate(t);
		float scaleY = mAnimationBackgroundScaleY.Evaluate(t);
		float backplateScaleX = mOriginalBackplateScale.x * scaleX;
		float backplateScaleY = mOriginalBackplateScale.y * scaleY;

		// The Y curve value goes into the local z scale while local y stays 1, matching the
		// plane's orientation.
		mBackplate.transform.localScale = new Vector3(backplateScaleX, 1.0f, backplateScaleY);

		mTextRoot.transform.localScale = new Vector3(1.0f * scaleX, 1.0f * scaleY, 1.0f);
		// The backplate bounds changed this frame, so the text row positions are recomputed from
		// them.
		UpdateTextPosition();

		resurrectionObjectsTransparency = mAnimationObjectsAlpha.Evaluate(t);
		mTimerGui.transparency = mAnimationButtonAlpha.Evaluate(t);
		mMenuButton.material.SetFloat("_Alpha", mAnimationButtonAlpha.Evaluate(t));
		mChallengesHeader.alpha = mAnimationButtonAlpha.Evaluate(t);

		if (mResurrectionButton != null) {
			mResurrectionButton.transparency = mAnimationButtonAlpha.Evaluate (t);
		}

		if (mWatchButton != null) {
			mWatchButton.transparency = mAnimationButtonAlpha.Evaluate(t);
		}

		// Ends on the first frame past 0.7 s, so the last sample may have t slightly above 1. The
		// tutorial check then runs once per appearance.
		if (mAnimationTimer > AnimationAppearanceTime) {
			mAnimationActive = false;
			OnAppearanceAnimationDone();
		}
	}

	/// <summary>
	/// The displayed time is 9.6 minus elapsed. Nothing here disables the popup, so ReturnToMenu
	/// keeps being raised on later frames for as long as the popup stays enabled past the
	/// threshold.
	/// </summary>
	private void UpdateTimer(float iDeltaTime) {
		if (!enable) {
			return;
		}

		mTimer += iDeltaTime;
		mTimerGui.displayedTime = Timeout - mTimer;
		if (Timeout - mTimer <= 1.0f) {
			OnTimeout();
		}
	}

	private void OnTimeout() {
		ReturnToMenu?.Invoke();
	}

	/// <summary>
	/// Restores the backplate's full scale before reading its renderer bounds, so the layout uses
	/// its final size. The camera's orthographic size of 1 makes the view span y from -1 to 1, and
	/// the backplate sits at y -0.54.
	/// </summary>
	private void UpdateGuiPositions() {
		float backplateOffset = 0.003f;
		//Backplate
		mBackplate.transform.position = new Vector3(backplateOffset, -0.54f, 0.1f);
		mBackplate.transform.localScale = mOriginalBackplateScale;
		Bounds backplateBounds = mBackplate.GetComponent<MeshRenderer>().bounds;

		var backplatePosition = mBackplate.transform.position;


		UpdateTextPosition();

		Vector2 closeButtonOffset = new Vector2(-0.02f, -0.01f);
		// The close button is pinned near the backplate's top-right corner.
		mMenuButton.localPosition = new Vector3(backplateBounds.max.x + closeButtonOffset.x, backplatePosition.y + backplateBounds.extents.y + closeButtonOffset.y, -0.1f);

		float buttonOffset = 0.006f;
		// With both buttons, they hang below the backplate on either side of x = 0, separated by a
		// 0.012 gap; the resurrection button alone is centered.
		if (mWatchButton != null && mResurrectionButton != null) {
			mWatchButton.localPosition = new Vector3(mWatchButton.bounds.extents.x + buttonOffset, 
			 backplatePosition.y - backplateBounds.extents.y - mResurrectionButton.bounds.extents.y, -0.12f);
		}
		if (mResurrectionButton != null) {
			if (mWatchButton != null) {
				mResurrectionButton.localPosition = new Vector3(-mResurrectionButton.bounds.extents.x - buttonOffset, backplatePosition.y - 
				backplateBounds.extents.y - mResurrectionButton.bounds.extents.y, -0.12f);
			} else {
				mResurrectionButton.localPosition = new Vector3(0.0f, backplatePosition.y - backplateBounds.extents.y - mResurrectionButton.bounds.extents.y, -0.12f);
			}
		}

		Vector2 timerOffset = new Vector2(-0.06f, 0.011f);
		// The timer is pinned near the backplate's top-left corner.
		mTimerGui.localPosition = new Vector3(-backplateBounds.extents.x - timerOffset.x, backplatePosition.y + backplateBounds.extents.y - timerOffset.y, -0.1f);
		if (mDisplayedChallenges != null) {
			// The challenge header sits at y 0.7, and challenge i at y 0.5 - 0.25i.
			mChallengesHeader.localPosition = new Vector3(0.0f, 0.7f, 0.0f);
			float nextChallengePosition = DisplayChallengesAfterCompletion;
			for (int i = 0; i < mDisplayedChallenges.Length; ++i) {
				mDisplayedChallenges[i].localPosition = new Vector3(0.0f, nextChallengePosition, 0.0f);
				nextChallengePosition -= 0.25f;
			}
		}
	}

	/// <summary>
	/// Without a charge reward, the header and subheader grow to 1.3 times their size and the
	/// header drops by 0.02. The subheader's top is placed 0.004 above the header's bottom edge.
	/// </summary>
	private void UpdateTextPosition() {
		Bounds backplateBounds = mBackplate.GetComponent<MeshRenderer>().bounds;
		
		mTextRoot.transform.position = new Vector3(0.0f, mBackplate.transform.position.y, -0.1f);
		var mBackplatePosition = mBackplate.transform.position;

		if (!showChargeReward) {
			mHeader.localScale = mHeaderOriginalScale * 1.3f;
			mSubHeader.transform.localScale = mSubHeaderOriginalScale * 1.3f;
		} else {
			mHeader.localScale = mHeaderOriginalScale;
			mSubHeader.transform.localScale = mSubHeaderOriginalScale;
		}

		float headerOffset = showChargeReward ? 0f : -0.02f;

		float headerAddidtionalOffset = 0.016f;
		mHeader.position = new Vector3(0.0f, mBackplatePosition.y + backplateBounds.extents.y - headerAddidtionalOffset + headerOffset, -0.1f);

		float subHeaderOffset = -0.004f;
		mSubHeader.transform.position = new Vector3(0.0f, mHeader.bounds.min.y - subHeaderOffset, -0.1f);

		Vector2 energyPlusOffset = new Vector2(0.105f, -0.074f);
		Vector2 getTextOffset = new Vector2(0.03f, -0.028f);
		float getTextWidth = mGetText.GetComponent<MeshRenderer>().bounds.size.x;
		float energyPlusWidth = mEnergyPlusPicture.GetComponent<MeshRenderer>().bounds.size.x;
		// The "get" text and picture form a row with a 0.02 gap. For example, widths 0.1 and 0.1
		// give a total of 0.22, which centers the text at -0.06.
		float totalWidth = getTextWidth + energyPlusWidth + 0.02f;
		//Text
		mGetText.transform.position = new Vector3(getTextWidth * 0.5f - totalWidth * 0.5f, mBackplatePosition.y - backplateBounds.extents.y - getTextOffset.y, -0.1f);
		//Ene+ amount
		mEnergyPlusPicture.transform.position = new Vector3(getTextWidth * 0.5f + totalWidth * 0.5f - totalWidth * 0.5f, mBackplatePosition.y - backplateBounds.extents.y - energyPlusOffset.y, -0.1f);
	}

	/// <summary>
	/// Parenting the root to the camera makes it move and deactivate together with the camera.
	/// </summary>
	private GameObject CreateRoot(Camera iGuiCamera) {
		return new GameObject("Gui Resurrection Root") {transform = {parent = iGuiCamera.transform}};
	}

	private GameObject CreateResurrectionBackplate(GameObject iRoot) {
		GameObject backplate = ResourceUtils.AssemblePlaneGOFromTexture(
			"Gui/Prorotype/Resurrection Gui/Gui Resurrection Backplate", ResourceUtils.MaterialType.Gui, "Gui Resurrection Backplate"
		);
		backplate.layer = Layer;
		backplate.transform.parent = iRoot.transform;
		backplate.transform.localScale *= BackplateScale * mScale;
		mOriginalBackplateScale = backplate.transform.localScale;
		return backplate;
	}
	
	private GameObject CreateEnergyPlusPicture(GameObject iRoot, out MeshRenderer outMeshRenderer) {
		GameObject pic = ResourceUtils.AssemblePlaneGOFromTexture(
			"Gui/Prorotype/Resurrection Gui/Gui EnergyPlus", ResourceUtils.MaterialType.GuiAlpha, "Gui Resurrection EnergyPlus Picture"
		);
		pic.layer = Layer;
		pic.transform.parent = iRoot.transform;
		pic.transform.localScale *= 0.11f * mScale;
		outMeshRenderer = pic.GetComponent<MeshRenderer>();
		return pic;
	}

	/// <summary>
	/// Clears only depth, so it draws over the cameras rendered before it. Depth 1 orders it after
	/// lower-depth cameras, and near -1 / far 1 around an orthographic size of 1 frame a
	/// 2-unit-tall view. eventMask 0 stops Unity sending its built-in mouse events through this
	/// camera; input arrives through ProcessInput instead.
	/// </summary>
	private Camera SetupGuiCamera() {
		GameObject cameraObj = new GameObject() { name = "Resurrection Gui" };
		Camera cameraComponent = cameraObj.AddComponent<Camera>();
		cameraComponent.clearFlags = CameraClearFlags.Depth;
		cameraComponent.backgroundColor = new Color(0, 0, 0, 0);
		cameraComponent.orthographic = true;
		cameraComponent.cullingMask = 1<<Layer;
		cameraComponent.eventMask = 0;
		cameraComponent.orthographicSize = 1.0f;
		cameraComponent.farClipPlane = 1.0f;
		cameraComponent.nearClipPlane = -1.0f;
		cameraComponent.depth = 1.0f;
        return cameraComponent;
	}
	
	private bool CheckScreenResize() {
		if(mLastScreenSize != new Vector2(Screen.width, Screen.height)) {
			mLastScreenSize = new Vector2(Screen.width, Screen.height);
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Buttons and challenges are built before UpdateGuiPositions so the layout sees them. Only
	/// then are the animation and countdown reset.
	/// </summary>
	private void OnEnable() {
		mChallengesAnimation = 0.0f;
		watchRVButtonEnabled = CommonObjects.adController.isRewardedVideoAvailable && ResurrectWithRV != null;
		UpdateResurrectionButton();
		mGetText.gameObject.SetActive(showChargeReward);
		mEnergyPlusPicture.gameObject.SetActive(showChargeReward);
		DisplayChallenges(CommonObjects.challengeController.activeChallenges);
		mTimerGui.displayedTime = Timeout;
		UpdateGuiPositions();

		mAnimationActive = true;
		mAnimationTimer = 0;
		mTimer = 0;
		SoundSystem.PlayAudioClipGroup("GUI_ResurrectionSpawn", 1.0f);
	}

	/// <summary>
	/// Builds a tutorial popup that animates toward the resurrection button and reacts to raycasts
	/// on it. Confirming raises ResurrectRunner, advances the tutorial state by one, then clears
	/// and reposts the overlay. The cancel lambda captures the variable, which is assigned before
	/// it can run.
	/// </summary>
	private void InitializeResurrectionTutorial() {
		TutorialInteractWithElementPopup _tutorialInteraction = null;
		Action _resurrectionInteraction = () => {
			ResurrectRunner.Invoke();
			ProfileManager.tutorialState = (TutorialController.TutorialState)((int)ProfileManager.tutorialState + 1);
			CommonObjects.tutorialController.RebroadcastOverlay(new TutorialOverlayGui.OverlayCleaner());
			CommonObjects.tutorialController.RebroadcastOverlay(new TutorialOverlayGui.OverlayMessage(TextManager.GetText("Tutorial_ResurrectionEnd")));
		};
		Action _interactionCanceled = () => {
			_tutorialInteraction.Shutdown();
		};

		Vector3 resurrectButtonOffset = new Vector3(-0.020f, -0.161f, -0.432f);

		_tutorialInteraction = new TutorialInteractWithElementPopup(mGuiCamera, 0f, TextManager.GetText("PopUp_TutorialResurrection"), 
			_resurrectionInteraction, 1f, 1.2f)
			.AnimatePosition(mResurrectionButton, resurrectButtonOffset)
			.AnimateScale(mResurrectionButton, 1.2f)
			.AnimateGlow(Vector3.zero, TutorialInteractWithElementPopup.GlowType.Cloud, 1)
			.ReactToRaycast(mResurrectionButton.Raycast, _interactionCanceled);
	}

	private void OnAppearanceAnimationDone() {
		if (ProfileManager.tutorialState == TutorialController.TutorialState.Resurrection) {
			InitializeResurrectionTutorial();
		}
	}

	//daily challenges
	private void DisplayChallenges(Challenge[] iChallenges) {
		// Previous displays are destroyed first. Candidates are sorted by completion descending,
		// then by smaller targetValue, and the first incomplete one above 0.01 is shown, so at
		// most one is shown. For example, completions 1.0 (completed), 0.6 and 0.3 select 0.6.
		if (mDisplayedChallenges != null) {
			foreach (var challenge in mDisplayedChallenges) {
				challenge.Destroy();
			}

			mDisplayedChallenges = null;
		}

		if (iChallenges != null && iChallenges.Length > 0) {
			var allCallenges = iChallenges.OrderByDescending(_item => _item.completion).ThenBy(_item => _item.targetValue).ToList();
			var challenge = allCallenges.FirstOrDefault(_item => !_item.completed && _item.completion > 0.01f);
			if (challenge != null) {
				mDisplayedChallenges = new GuiChallengeDisplay[] { new GuiChallengeDisplay(mRoot, challenge, true, false) };
				SoundSystem.PlayAudioClip("menu-progress-woosh1", 1.0f);
			}
		}

		mChallengesHeader.enable = mDisplayedChallenges != null && mDisplayedChallenges.Length > 0;
	}

	/// <summary>
	/// Loads a template mesh, centers it by subtracting half its size, and shifts vertices whose
	/// red channel exceeds 0.99 left by the width difference and those whose green channel exceeds
	/// 0.99 down by the height difference. For example, a 1×1 template with iSize (2,1) moves red
	/// vertices 1 unit in -x. It returns null if loading fails.
	/// </summary>
	private Mesh GenerateBackplateMesh(Vector2 iSize) {
		Mesh tempMesh = ResourceUtils.LoadMesh("Gui/Prorotype/Popup Gui/Mesh/Popup Backplate Mesh");
		if (tempMesh == null) {
			Debug.LogError("Gui Popup Screen: Unable to load Mesh at Gui/Prorotype/Popup Gui/Mesh/Popup Backplate Mesh");
			return null;
		}

		Bounds bounds = tempMesh.bounds;
		Vector2 diffSize = iSize - new Vector2(bounds.size.x, bounds.size.y);

		Vector3[] vertices = tempMesh.vertices;
		Color[] colors = tempMesh.colors;
		for (int i = 0; i < vertices.Length; ++i) {
			vertices[i] *= mScale;
			vertices[i] -= new Vector3(bounds.size.x, bounds.size.y, 0.0f) * 0.5f;
			if (colors[i].r > 0.99f) {
				vertices[i] -= new Vector3(diffSize.x, 0.0f, 0.0f);
			}
			if (colors[i].g > 0.99f) {
				vertices[i] -= new Vector3(0.0f, diffSize.y, 0.0f);
			}
		}

		Mesh mesh = new Mesh() {
			name = "Generated Popup () Backpalte Mesh",
			vertices = vertices,
			triangles = tempMesh.triangles,
			uv = tempMesh.uv
		};

		return mesh;
	}
}
