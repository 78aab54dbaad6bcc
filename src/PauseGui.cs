/*
 * Builds and runs a pause screen drawn by its own orthographic camera, which renders only layer 5.
 * The screen holds a stretched backplate, score and distance readouts, coin and gem counters,
 * sound, menu, continue and optional debug buttons, and a monster-charge indicator. The
 * constructor creates every object under one root and lays them out. Setting enable shows or hides
 * them, and turning it on refreshes the readouts and picks the tutorial or normal view. Update,
 * called each frame, refreshes the counters, ticks the indicator and redoes the layout after a
 * screen resize. ProcessInput turns a short tap into button actions by raycasting from the pause
 * camera.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class PauseGui
{
	/// <summary>
	/// Every created object gets this layer, and the camera's culling mask holds only this layer,
	/// so anything left on another layer is not drawn by the pause camera.
	/// </summary>
	private const int Layer = 5;

	public bool enable
	{
		get
		{
			return this.mEnable;
		}
		set
		{
			// Assigning the current value again does nothing, so OnEnable does not rerun and the
			// objects are not toggled twice.
			if (this.mEnable == value)
			{
				return;
			}
			this.mEnable = value;
			// OnEnable runs before the camera and backplate are switched on, so readouts and
			// layout are fresh for the first visible frame.
			if (value)
			{
				this.OnEnable();
			}
			// The root hangs under the camera object, so this also hides or shows every text mesh
			// and icon; the backplate, sound and debug buttons are switched separately as well.
			this.mGuiCamera.gameObject.SetActive(value);
			this.mGuiCamera.enabled = value;
			this.mBackgroundGO.SetActive(value);
			this.mSoundButtons.enabled = value;
			if (this.mDebugModeButton != null)
			{
				this.mDebugModeButton.enabled = value;
			}
		}
	}

	/// <summary>
	/// OnEnable skips score and distance when this is null, but Update reads its coins without a
	/// check, so it must be set before Update or enabling.
	/// </summary>
	public SessionStats activeSessionStats
	{
		get;
		set;
	}

	/// <summary>
	/// Order matters here: the camera must exist before the root, the root before anything
	/// CreateTextMesh or the loaders attach to it, and every element before UpdateGuiPositions
	/// measures bounds. The three callbacks may be null, because ProcessInput checks each one
	/// before calling it.
	/// </summary>
	public PauseGui(RoadRunner iRunner, RunSuperState iRunSuperState, Action iSwitchStateToRun, Action iSwitchStateToMainMenu, Action iSwitchToDebugMode)
	{
		this.mRunner = iRunner;
		this.mRunSuperState = iRunSuperState;
		this.SwitchStateToRun = iSwitchStateToRun;
		this.mSwitchStateToMainMenu = iSwitchStateToMainMenu;
		this.mSwitchToDebugMode = iSwitchToDebugMode;
		this.mGuiCamera = this.SetupGuiCamera();
		this.mRoot = this.CreateRoot(mGuiCamera.gameObject);
		this.mMaskedBackgroundGO = this.CreateMaskedBackground(this.mRoot);
		this.mBackgroundGO = this.LoadBackground(this.mRoot);
		this.mPausedText = this.CreateTextMesh("Gui/Font/GOTHICB HiRes");
		this.mPausedText.text = TextManager.GetText("Pause_Header");
		this.mPausedText.color = new Color32(251, 212, 78, 255);
		this.mPausedText.alignment = TextAlignment.Center;
		this.mPausedText.anchor = TextAnchor.UpperCenter;
		// These scale assignments replace the default 0.0155 that CreateTextMesh sets.
		this.mPausedText.transform.localScale = Vector3.one * 0.022f;
		this.mScoreText = this.CreateTextMesh("Gui/Font/GOTHICB HiRes");
		this.mScoreText.color = Color.white;
		this.mScoreText.alignment = TextAlignment.Center;
		this.mScoreText.anchor = TextAnchor.MiddleCenter;
		this.mScoreText.transform.localScale = Vector3.one * 0.023f;
		mTutorialText = CreateTextMesh("Gui/Font/GOTHICB HiRes");
		mTutorialText.color = Color.white;
		mTutorialText.alignment = TextAlignment.Center;
		mTutorialText.anchor = TextAnchor.MiddleCenter;
		mTutorialText.transform.localScale = new Vector3(0.01361737f, 0.01361737f, 0.01361737f);
		mTutorialText.transform.localPosition = new Vector3(0, 0.209f, -0.214f);
		mTutorialText.text = TextManager.GetText("Pause_InTutorial");

		this.mScoreHeaderText = this.CreateTextMesh(null);
		this.mScoreHeaderText.color = new Color32(166, 255, 71, 255);
		this.mScoreHeaderText.alignment = TextAlignment.Right;
		this.mScoreHeaderText.anchor = TextAnchor.MiddleRight;
		this.mScoreHeaderText.text = TextManager.GetText("Pause_NewScore");
		this.mScoreHeaderText.transform.localScale = Vector3.one * 0.014f;
		this.mDistanceText = this.CreateTextMesh(null);
		this.mDistanceText.color = new Color32(134, 64, 186, 255);
		this.mDistanceText.alignment = TextAlignment.Center;
		this.mDistanceText.anchor = TextAnchor.MiddleCenter;
		this.mDistanceText.transform.localScale = Vector3.one * 0.0238f;
		this.mDistanceIcon = this.CreateDistanceIcon(this.mRoot);
		// The coin counter's icon; UpdateGuiPositions pins it to the view's upper-left corner and
		// the gem icon to the upper-right.
		this.mCoinIconGO = ResourceUtils.AssemblePlaneGOFromTexture("Gui/Prorotype/Icons/Icon_Potion", ResourceUtils.MaterialType.Gui, "Stats Indicator PotionIcon");
		this.mCoinIconGO.layer = Layer;
		this.mCoinIconGO.transform.parent = this.mRoot.transform;
		this.mCoinIconGO.transform.localScale *= 0.07f;
		this.mCoinCounterTM = this.CreateTextMesh(null);
		this.mCoinCounterTM.name = "Stats Indicator CoinCountTM";
		// The lower-left anchor makes the count grow rightward from the left-corner icon; the gem
		// count uses lower-right so it grows leftward.
		this.mCoinCounterTM.anchor = TextAnchor.LowerLeft;
		this.mGemIconGO = ResourceUtils.AssemblePlaneGOFromTexture("Gui/Prorotype/Icons/Icon_Gem", ResourceUtils.MaterialType.Gui, "Stats Indicator PotionIcon");
		this.mGemIconGO.layer = Layer;
		this.mGemIconGO.transform.parent = this.mRoot.transform;
		this.mGemIconGO.transform.localScale *= 0.07f;
		this.mGemCounterTM = this.CreateTextMesh(null);
		this.mGemCounterTM.name = "Stats Indicator CoinCountTM";
		this.mGemCounterTM.anchor = TextAnchor.LowerRight;
		// The glow rays sit on the continue button. OnEnable hides them, and the monster-charge
		// tutorial shows them once charges are full.
		GameObject aMonsterPrefab = Resources.Load("Gui/Prorotype/Menu Gui/ButtonGlowRays/Button GlwoRays Prefab") as GameObject;
		mContinueGlowRaysGO = UnityEngine.Object.Instantiate(aMonsterPrefab);
		mContinueGlowRaysGO.SetChildOf(mRoot);
		mContinueGlowRaysGO.GetComponent<MeshRenderer>().material.SetFloat("_Alpha", 1f);
		mContinueGlowRaysGO.layer = Layer;
		mContinueGlowRaysGO.transform.localScale = new Vector3(2.142154f, 0.5619634f, 1.311072f);
		// The debug button exists only in development builds, so every later use checks it for
		// null.
		if (Debug.isDebugBuild)
		{
			this.mDebugModeButton = this.LoadButton(this.mRoot, 0.125f * Scale, "Gui/Prorotype/Buttons/Button_Debug_Inactive");
		}
		this.mSoundButtons = new GuiSoundButtons(this.mRoot);
		this.mExitToMenuButton = new GuiComplexButton(this.mRoot, ButtonTexture.Pink, 0.137f, new ButtonConstructionElement[]
		{
			new TextElement(TextManager.GetText("Button_MENU"))
			{
				scale = 0.0115f
			}
		}, 0.012f);
		this.mContinueButton = new GuiComplexButton(this.mRoot, ButtonTexture.OrangeSuperWide, 0.137f, new ButtonConstructionElement[]
		{
			new TextElement(TextManager.GetText("Button_CONTINUE"))
			{
				scale = 0.0115f
			}
		}, 0.012f);
		this.mMonsterIndicator = new PauseMonsterIndicatorGui(this.mRoot);
		this.mMonsterIndicator.localPosition = new Vector3(-0.015f, -0.2323f, -0.1f);
		this.UpdateGuiPositions();
	}

	private GameObject CreateDistanceIcon(GameObject iRoot)
	{
		GameObject vGO = ResourceUtils.AssemblePlaneGOFromTexture("Gui/Prorotype/Icons/Icon_Distance", ResourceUtils.MaterialType.Gui, "Pause Distance Icon");
		vGO.layer = Layer;
		vGO.transform.parent = iRoot.transform;
		// This width feeds the centred icon-plus-text layout in UpdateGuiPositions.
		vGO.transform.localScale *= 0.11f;
		return vGO;
	}

	private int displayedScore
	{
		get
		{
			return this.mDisplayedScore;
		}
		set
		{
			// An unchanged value skips rebuilding the text.
			if (value == this.mDisplayedScore)
			{
				return;
			}
			this.mDisplayedScore = value;
			// The invariant culture's format is read-only, so it is cloned before the separator is
			// changed; 1234567 is shown as "1 234 567".
			NumberFormatInfo format = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
			format.NumberGroupSeparator = " ";
			this.mScoreText.text = value.ToString("#,0", format);
		}
	}

	private int displayedDistance
	{
		get
		{
			return this.mDisplayedDistance;
		}
		set
		{
			if (this.mDisplayedDistance == value)
			{
				return;
			}
			this.mDisplayedDistance = value;
			// Rich-text size tag shrinks the unit, e.g. 250 becomes "250 <size=22>M</size> ".
			this.mDistanceText.text = value + " <size=22>M</size> ";
		}
	}

	private int coinDisplay
	{
		get
		{
			return this.mLastDisplayedCoins;
		}
		set
		{
			// The backing fields start at -1, so the first count of zero or more always writes the
			// text.
			if (value == this.mLastDisplayedCoins)
			{
				return;
			}
			this.mLastDisplayedCoins = value;
			this.mCoinCounterTM.text = value.ToString();
		}
	}

	private int gemDisplay
	{
		get
		{
			return this.mLastDisplayedGem;
		}
		set
		{
			if (value == this.mLastDisplayedGem)
			{
				return;
			}
			this.mLastDisplayedGem = value;
			this.mGemCounterTM.text = value.ToString();
		}
	}

	private GameObject CreateRoot(GameObject iRoot)
	{
		// The root is parented to the camera object, so it moves and toggles with the camera and
		// sits in its view space.
		return new GameObject("Pause Root")
		{
			transform = 
			{
				parent = iRoot.transform
			},
			layer = Layer
		};
	}

	public void Update(float iDeltaTime)
	{
		// The flag is set at the end of one call and used at the start of the next, so the layout
		// follows a resize by one frame.
		if (this.mUpdateGuiElementsPositions)
		{
			this.mUpdateGuiElementsPositions = false;
			this.UpdateGuiPositions();
		}
        // Coins come from the current session, gems from the saved profile.
        coinDisplay = activeSessionStats.coins;
        gemDisplay = ProfileManager.profile.gems;
        mMonsterIndicator.Update(iDeltaTime);
		// mLastScreenSize starts at zero, so the first call reports a change and the next call
		// lays out again.
		if (this.CheckScreenResize())
		{
			this.mUpdateGuiElementsPositions = true;
		}
	}

	/// <summary>
	/// The tolerance is in viewport units, i.e. a fraction of screen width and height.
	/// </summary>
	private const float InputMapClickPositionTolerance = 0.075f;
	/// <summary>
	/// A touch counts as a tap only if it ends within 0.075 viewport units of where it began. Start
	/// (0.50, 0.50) and end (0.55, 0.55) are about 0.071 apart and pass; (0.56, 0.56) is about
	/// 0.085 away and is ignored.
	/// </summary>
	public void ProcessInput(Touch iTouch)
	{
		// A further Began while a touch is tracked keeps the first start point.
		if (iTouch.phase == TouchPhase.Began && !this.mTouchBegan)
		{
			this.mInitialTouchPosition = this.mGuiCamera.ScreenToViewportPoint(iTouch.position);
			this.mTouchBegan = true;
		}
		else if (iTouch.phase == TouchPhase.Ended)
		{
			// The end point is read from Input.mousePosition, while the ray below uses
			// iTouch.position.
			Vector3 vScreenToViewPos = this.mGuiCamera.ScreenToViewportPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0f));
			this.mTouchBegan = false;
			if ((this.mInitialTouchPosition - new Vector2(vScreenToViewPos.x, vScreenToViewPos.y)).magnitude <= InputMapClickPositionTolerance)
			{
				// Each button is tested in turn, so a tap over overlapping buttons can fire more
				// than one action.
				Ray vRay = this.GetGuiRay(iTouch.position);
				if (this.mContinueButton.Raycast(vRay) && this.SwitchStateToRun != null)
				{
					this.SwitchStateToRun();
				}
				if (this.mExitToMenuButton.Raycast(vRay) && this.mSwitchStateToMainMenu != null)
				{
					// The exit button does not switch at once; it opens a confirmation popup that
					// receives the main-menu callback.
					new ConfirmationPopup(mGuiCamera, TextManager.GetText("Popup_Pause_ExitToMenu"), this.mSwitchStateToMainMenu);
				}
				if (this.mDebugModeButton != null && this.mDebugModeButton.Raycast(vRay) && this.mSwitchToDebugMode != null)
				{
					this.mSwitchToDebugMode();
				}
				// A hit on the sound buttons ends handling, so the monster indicator's purchase
				// buttons are not tested.
				if (this.mSoundButtons.Raycast(vRay))
				{
					return;
				}
				PauseMonsterIndicatorGui.ButtonAction iButtonAction = this.mMonsterIndicator.RaycastBuyCharges(vRay);
				if (iButtonAction == PauseMonsterIndicatorGui.ButtonAction.BuyMaxCharges) {
					ShopManager.TryPurchaseMaxMonsterCharges(mGuiCamera);
				}
                else if (iButtonAction == PauseMonsterIndicatorGui.ButtonAction.BuyOneCharge) {
                    ShopManager.TryPurchaseMonsterCharge(mGuiCamera);
                }
			}
		}
		else if (iTouch.phase == TouchPhase.Canceled)
		{
			// Clearing the flag lets the next Began record a new start point.
			this.mTouchBegan = false;
		}
	}

	protected GameObject CreateMaskedBackground(GameObject iGuiCameraGameObject)
	{
		string vTextureLocation = "Gui/Prorotype/Menu Gui/AvatarSelectionTransparentBackground";
		GameObject vGO = ResourceUtils.AssemblePlaneGOFromTexture(vTextureLocation, ResourceUtils.MaterialType.Gui, "Masked Background");
		// This uses mRoot, so the root must already exist when this runs.
		vGO.transform.parent = this.mRoot.transform;
		vGO.layer = Layer;
		// The z of 0.1 places it behind the other elements, which sit at -0.05 or -0.1;
		// UpdateGuiPositions sizes it to cover the view.
		vGO.transform.position = new Vector3(0, 0, 0.1f);
		return vGO;
	}

	private void UpdateGuiPositions()
	{
		// The scale is reset first so bounds are measured at full size and the shrink factor below
		// does not build up over calls.
		this.mRoot.transform.localScale = Vector3.one;
		Vector3 vUpperLeft = this.mGuiCamera.ViewportToWorldPoint(new Vector3(0, 1, 0));
		Vector3 vUpperRight = this.mGuiCamera.ViewportToWorldPoint(new Vector3(1, 1, 0));
		// Upper-left corner of the backplate: centre plus (-width, +height)/2, e.g. (-0.515, 0.56)
		// for a 1.03 by 1.12 plate at the origin.
		Vector3 vUpperBackplateCenter = this.mBackgroundGO.transform.position + new Vector3(-BackplateSize.x, BackplateSize.y, 0) * 0.5f;
		Vector3 v = this.mGuiCamera.ViewportToWorldPoint(new Vector3(1, 1, 0));
		// v is the view's upper-right world corner, so 2·v spans the full view; 1.01 adds a 1%
		// margin, and the view height goes into the plane's z scale.
		this.mMaskedBackgroundGO.transform.localScale = new Vector3(v.x, 1, v.y) * 2f * 1.01f;
		float vYOffSet = 0.045f;
		this.mBackgroundGO.transform.position = new Vector3(0, vYOffSet, 0);
		// Lower-left corner: with the plate at (0, 0.045) this is (-0.515, -0.515).
		Vector3 vLowerBackplateCenter = this.mBackgroundGO.transform.position + new Vector3(-BackplateSize.x, -BackplateSize.y, 0) * 0.5f;
		float vSmallOffset = 0.01f;
		// The menu button sits flush with the plate's left edge and 0.01 below its bottom;
		// continue mirrors it on the right edge. Both buttons use the menu button's height so they
		// share one row.
		this.mExitToMenuButton.localPosition = new Vector3(vLowerBackplateCenter.x + this.mExitToMenuButton.bounds.extents.x, vLowerBackplateCenter.y - this.mExitToMenuButton.bounds.extents.y - vSmallOffset, -0.05f);
		this.mContinueButton.localPosition = new Vector3(-vLowerBackplateCenter.x - this.mContinueButton.bounds.extents.x, vLowerBackplateCenter.y - this.mExitToMenuButton.bounds.extents.y - vSmallOffset, -0.05f);
		mContinueGlowRaysGO.transform.localPosition = mContinueButton.localPosition;
		float vGapFromTop = 0.03f;
		this.mPausedText.transform.localPosition = new Vector3(0, vUpperBackplateCenter.y - vGapFromTop, -0.05f);
		float num = 0.36f;
		this.mScoreText.transform.localPosition = new Vector3(0, vUpperBackplateCenter.y - num, -0.05f);
		float ofset = num - 0.09f;
		this.mScoreHeaderText.transform.localPosition = new Vector3(0.35f, vUpperBackplateCenter.y - ofset, -0.05f);
		float vDistanceTextVerticalPos = 0.53f;
		float vDistanceIconPad = (vSmallOffset = 0.01f);
		float vDistanceIconWidth = this.mDistanceIcon.GetComponent<MeshRenderer>().bounds.size.x;
		float vDistanceTextWidth = this.mDistanceText.GetComponent<MeshRenderer>().bounds.size.x;
		// Icon and text are centred as a group. With icon 0.1, pad 0.01 and text 0.3, the group is
		// 0.41 wide and starts at -0.205, which puts the icon centre at -0.155 and the text centre
		// at 0.055.
		float vFullWidth = vDistanceIconPad + vDistanceIconWidth + vDistanceTextWidth;
		float vHalfXOffset = -vFullWidth * 0.5f;
		this.mDistanceIcon.transform.localPosition = new Vector3(vHalfXOffset + vDistanceIconWidth * 0.5f, vUpperBackplateCenter.y - vDistanceTextVerticalPos + 0.01f, -0.05f);
		this.mDistanceText.transform.localPosition = new Vector3(vHalfXOffset + vDistanceIconWidth + vDistanceIconPad + vDistanceTextWidth * 0.5f, vUpperBackplateCenter.y - vDistanceTextVerticalPos, -0.05f);
		float vSoundButtonVerticalDistance = 0.14f;
		Vector3 vCorrectionPos = new Vector3(0.03f, -0.12f, 0f);
		// The music, sound and debug buttons stack down from the plate's upper-left corner in
		// steps of 0.14, each shifted by the same correction.
		this.mSoundButtons.musicButtonPosition = new Vector3(vUpperBackplateCenter.x, vUpperBackplateCenter.y, -0.05f) + vCorrectionPos;
		this.mSoundButtons.soundButtonPosition = new Vector3(vUpperBackplateCenter.x, vUpperBackplateCenter.y - vSoundButtonVerticalDistance, -0.05f) + vCorrectionPos;
		if (this.mDebugModeButton != null)
		{
			this.mDebugModeButton.localPosition = new Vector3(vUpperBackplateCenter.x, vUpperBackplateCenter.y - vSoundButtonVerticalDistance * 2f, -0.05f) + vCorrectionPos;
		}
		Vector3 vVerticalCorrectionPosition = this.mGuiCamera.ViewportToWorldPoint(new Vector3(1, 1, 0));
		// If half the plate plus a 0.03 margin is wider than half the view, the root shrinks to
		// fit. For a half-view width of 0.45 the factor is 0.45 / 0.545 ≈ 0.826. The masked
		// background is a child of the root, so it is enlarged threefold to keep covering the
		// view.
		if (this.BackplateSize.x * 0.5f + 0.03f > vVerticalCorrectionPosition.x)
		{
			float correctionfactor = vVerticalCorrectionPosition.x / (this.BackplateSize.x * 0.5f + 0.03f);
			this.mRoot.transform.localScale *= correctionfactor;
			this.mMaskedBackgroundGO.transform.localScale *= 3f;
		}
		// The counters are placed after any shrink, in world space at the view's top corners. Each
		// icon is 0.02 in from the side and 0.077 down from the top, and its count sits 0.015
		// beyond the icon and 0.004 below its bottom.
		var coinIconBounds = this.mCoinIconGO.GetComponent<MeshRenderer>().bounds;
		this.mCoinIconGO.transform.position = new Vector3(vUpperLeft.x + coinIconBounds.extents.x + 0.02f, vUpperLeft.y - (0.077f), -0.1f);
		this.mCoinCounterTM.transform.position = new Vector3(vUpperLeft.x + coinIconBounds.size.x + 0.02f + 0.015f, this.mCoinIconGO.transform.position.y - coinIconBounds.extents.y - 0.004f, -0.1f);
		var gemIconBounds = this.mGemIconGO.GetComponent<MeshRenderer>().bounds;
		this.mGemIconGO.transform.position = new Vector3(vUpperRight.x - gemIconBounds.extents.x - 0.02f, vUpperRight.y - (0.077f), -0.1f);
		this.mGemCounterTM.transform.position = new Vector3(vUpperRight.x - gemIconBounds.size.x - 0.02f - 0.015f, this.mGemIconGO.transform.position.y - gemIconBounds.extents.y - 0.004f, -0.1f);
	}

	/// <summary>
	/// In the tutorial only the tutorial message shows; otherwise the score, score header, distance
	/// text and distance icon show instead.
	/// </summary>
	private void OnEnable() {
		if (activeSessionStats != null) {
			this.displayedScore = this.activeSessionStats.totalScore;
			this.displayedDistance = (int)this.activeSessionStats.distance;
		}
		if (CommonObjects.tutorialController.enabled) {
			mTutorialText.gameObject.SetActive(true);
			mDistanceIcon.gameObject.SetActive(false);
			this.mScoreHeaderText.gameObject.SetActive(false);
			this.mScoreText.gameObject.SetActive(false);
			this.mDistanceText.gameObject.SetActive(false);
		} else {
			mTutorialText.gameObject.SetActive(false);
			mDistanceIcon.gameObject.SetActive(true);
			this.mScoreHeaderText.gameObject.SetActive(true);
			this.mScoreText.gameObject.SetActive(true);
			this.mDistanceText.gameObject.SetActive(true);
		}
		mContinueGlowRaysGO.SetActive(false);
		this.mSoundButtons.UpdateState();
		// Update(0) pulls the current coin and gem counts before the layout measures text widths;
		// it reads activeSessionStats without a null check.
		this.Update(0f);
		UpdateGuiPositions();
		if (ProfileManager.tutorialState == TutorialController.TutorialState.MonsterRecharge) {
			InitializeMonsterRechargeTutorial();
		}
		// The menu button is disabled during the monster-recharge tutorial.
		mExitToMenuButton.enabled = ProfileManager.tutorialState != TutorialController.TutorialState.MonsterRecharge;
	}

	private void InitializeMonsterRechargeTutorial() {
		// The check asks for five charges' worth of gems. If the profile cannot afford it, the
		// resources the check reports are saved and the counters redrawn.
		CastleManager.PriceConstructor monsterCharge = new CastleManager.PriceConstructor(Resource.Gems, 5 * GameConfig.MonsterChargeGemPrice);
		List<CastleManager.PriceConstructor> ignoredResources;
		if (!ShopManager.CheckCanAffordPrice(new CastleManager.Price(new CastleManager.PriceConstructor[] { monsterCharge }), out ignoredResources, ShopManager.PriceCheck.AllValues)) {
			ProfileManager.SaveResources(ignoredResources);
			Update(0f);
		}
		// At the charge cap there are no charges left to buy, so the tutorial does not
		// start.
		if (CommonObjects.runnerController.mMonsterComponent.charges == MonsterComponent.MaxCharges) {
			Debug.LogError("Pause Gui: Max Monster charges while trying to start monster charge tutorial in pause. This should not happen.");
			return;
		}
		const float EdgeCompensation = 0.02f;
		Vector3 arrowOffset = new Vector3(-EdgeCompensation, -(0.041f + 0.12f), -0.4f - 0.032f);
		// The popup variable is declared before the lambdas so they can capture it; it is assigned
		// once the popup is built.
		TutorialInteractWithElementPopup _tutorialInteraction = null;
		// Each tap that counts buys one charge. A failed purchase shuts the popup down, and once
		// charges reach MaxCharges the popup closes and the continue glow appears.
		Action reactToRaycast = () => {
			bool purchaseResult = ShopManager.TryPurchaseMonsterCharge(mGuiCamera);
			if (!purchaseResult) {
				Debug.LogError("Pause Gui: Unable to purchase monster charge during tutorial. This should not happen.");
				_tutorialInteraction.Shutdown();
			}
			Update(0f);
			if (CommonObjects.runnerController.mMonsterComponent.charges == MonsterComponent.MaxCharges) {
				_tutorialInteraction.Shutdown();
				mContinueGlowRaysGO.SetActive(true);
			}
		};
		// When the popup hides, the tutorial overlay is cleared, then shown a follow-up message
		// and a monster-button tap gesture.
		Action onHideCallBack = () => {
			CommonObjects.tutorialController.RebroadcastOverlay(new TutorialOverlayGui.OverlayCleaner());
			CommonObjects.tutorialController.RebroadcastOverlay(new TutorialOverlayGui.OverlayMessage(TextManager.GetText("Tutorial_MutantRechargeAfterPause")));
			CommonObjects.tutorialController.RebroadcastOverlay(new TutorialOverlayGui.OverlayGesture(TutorialOverlayGui.OverlayGesture.GestureType.MonsterBtnTap));
		};
		// Only the single-charge button completes the tutorial step; the buy-max button does not
		// count.
		Func<Ray, bool> raycast = (Ray iRay) => {
			return mMonsterIndicator.RaycastBuyCharges(iRay) == PauseMonsterIndicatorGui.ButtonAction.BuyOneCharge ? true : false;
		};
		_tutorialInteraction = new TutorialInteractWithElementPopup(mGuiCamera, 0.8f, TextManager.GetText("PopUp_TutorialPauseMonsterCharge"), onHideCallBack, 1f)
			.AnimatePosition(mMonsterIndicator, arrowOffset)
			.ReactToRaycast(raycast, reactToRaycast);
	}

	/// <summary>
	/// An orthographic size of 1 makes the view 2 world units tall, with width set by aspect.
	/// Clearing depth only keeps the scene beneath visible, and depth 1 draws this camera after
	/// lower-depth cameras. The clip range -1 to 1.1 takes in the elements at z between -0.1 and
	/// 0.1. An eventMask of 0 stops Unity sending mouse events through this camera.
	/// </summary>
	private Camera SetupGuiCamera()
	{
		GameObject littleCamera = new GameObject()
		{
			name = "Pause Gui"
		};
		Camera cameraComponent = littleCamera.AddComponent<Camera>();
		cameraComponent.clearFlags = CameraClearFlags.Depth;
		cameraComponent.backgroundColor = new Color(0f, 0f, 0f, 0f);
		cameraComponent.orthographic = true;
		cameraComponent.cullingMask = 1 << Layer;
		cameraComponent.eventMask = 0;
		cameraComponent.orthographicSize = 1f;
		cameraComponent.farClipPlane = 1.1f;
		cameraComponent.nearClipPlane = -1f;
		cameraComponent.depth = 1f;
		return cameraComponent;
	}

	private Ray GetGuiRay(Vector2 iClickPos)
	{
		return mGuiCamera.ScreenPointToRay(iClickPos);
	}

	private GuiButton LoadButton(GameObject iRoot, float iSize, string iTextureLocation)
	{
		// A missing texture is logged, but the button is still built, with a null texture.
		Texture2D t = Resources.Load(iTextureLocation, typeof(Texture2D)) as Texture2D;
		if (t == null)
		{
			Debug.LogError("RunGui: Unable to load Button texture at " + iTextureLocation);
		}
		GuiButton guiButton = new GuiButton(iRoot.gameObject)
		{
			texture = t,
			size = iSize,
			layer = Layer
		};
		// Sizes the button from the texture's aspect ratio.
		guiButton.ApplyTextureProportionalSize();
		return guiButton;
	}

	private GameObject LoadBackground(GameObject iRoot)
	{
		GameObject vGO = new GameObject("Pause Backpalte");
		vGO.transform.parent = iRoot.transform;
		vGO.layer = Layer;
		MeshFilter vFilter = vGO.AddComponent<MeshFilter>();
		MeshRenderer vRenderer = vGO.AddComponent<MeshRenderer>();
		// Material and texture are optional; the mesh is assigned either way.
		Material vMaterial = ResourceUtils.LoadMaterial(ResourceUtils.GetMaterialLocation(ResourceUtils.MaterialType.Gui));
		if (vMaterial != null)
		{
			vRenderer.material = vMaterial;
			Texture2D vTexture = ResourceUtils.LoadTexture("Gui/Prorotype/Popup Gui/Popup Backpate");
			if (vTexture != null)
			{
				vRenderer.material.SetTexture("_MainTex", vTexture);
			}
		}
		vFilter.sharedMesh = this.GenerateBackplateMesh(this.BackplateSize);
		return vGO;
	}

	/// <summary>
	/// Stretches a template mesh to iSize, nine-slice style. The template is scaled by 0.6 and
	/// offset by half its scaled size. Vertices whose red colour exceeds 0.99 shift left by the
	/// extra width, and green ones shift down by the extra height. Everything is then offset by
	/// half the target size. A 1.0-wide template becomes 0.6 wide, so a 1.03 target adds 0.43 to
	/// the red vertices. The colour array is read at every vertex index.
	/// </summary>
	protected Mesh GenerateBackplateMesh(Vector2 iSize)
	{
		Mesh iGenericMesh = ResourceUtils.LoadMesh("Gui/Prorotype/Popup Gui/Mesh/Popup Backplate Mesh");
		if (iGenericMesh == null)
		{
			Debug.LogError("Gui Popup Screen: Unable to load Mesh at Gui/Prorotype/Popup Gui/Mesh/Popup Backplate Mesh");
			return null;
		}
		Vector3 vPrefabSize = iGenericMesh.bounds.size * 0.6f;
		Vector2 vResultStretchOverhead = iSize - new Vector2(vPrefabSize.x, vPrefabSize.y);
		Vector3[] vResultVertices = iGenericMesh.vertices;
		Color[] vMeshColors = iGenericMesh.colors;
		for (int i = 0; i < vResultVertices.Length; i++)
		{
			vResultVertices[i] *= 0.6f;
			vResultVertices[i] -= new Vector3(vPrefabSize.x, vPrefabSize.y, 0f) * 0.5f;
			if (vMeshColors[i].r > 0.99f)
			{
				vResultVertices[i] = vResultVertices[i] - new Vector3(vResultStretchOverhead.x, 0f, 0f);
			}
			if (vMeshColors[i].g > 0.99f)
			{
				vResultVertices[i] = vResultVertices[i] - new Vector3(0, vResultStretchOverhead.y, 0f);
			}
			vResultVertices[i] += new Vector3(iSize.x, iSize.y, 0f) * 0.5f;
		}
		Mesh vResultMesh = new Mesh()
		{
			name = "Generated Pause Backpalte Mesh",
			vertices = vResultVertices,
			triangles = iGenericMesh.triangles,
			uv = iGenericMesh.uv
		};
		return vResultMesh;
	}

	private bool CheckScreenResize()
	{
		// Compares the current screen size with the stored one and stores it, so each change is
		// reported only once.
		if (mLastScreenSize != new Vector2(Screen.width, Screen.height))
		{
			mLastScreenSize = new Vector2(Screen.width, Screen.height);
			return true;
		}
		return false;
	}

	protected TextMesh CreateTextMesh(string iFontLocation = null)
	{
		TextMesh vTextMesh;
		// A null or empty path falls back to the default font.
		if (string.IsNullOrEmpty(iFontLocation))
		{
			vTextMesh = ResourceUtils.CreateTextMesh("Gui/Font/GOTHICB");
		}
		else
		{
			vTextMesh = ResourceUtils.CreateTextMesh(iFontLocation);
		}
		vTextMesh.gameObject.layer = Layer;
		// The text is parented to mRoot, so the root must exist before this is called.
		vTextMesh.transform.parent = this.mRoot.transform;
		vTextMesh.transform.localScale = Vector3.one * 0.0155f;
		return vTextMesh;
	}

	/// <summary>
	/// Multiplies the debug button's size.
	/// </summary>
	private readonly float Scale = 1f;

	/// <summary>
	/// Backplate size in world units at root scale 1; it drives both the generated mesh and the
	/// layout offsets.
	/// </summary>
	private readonly Vector2 BackplateSize = new Vector2(1.03f, 1.12f);

	private readonly RoadRunner mRunner;

	private readonly RunSuperState mRunSuperState;

	private readonly Action SwitchStateToRun;

	private readonly Action mSwitchStateToMainMenu;

	private readonly Action mSwitchToDebugMode;

	private Camera mGuiCamera;

	/// <summary>
	/// Viewport-space start of the touch being tracked; ProcessInput compares the end point against
	/// it.
	/// </summary>
	private Vector2 mInitialTouchPosition;

	private bool mTouchBegan;

	private Vector2 mLastScreenSize;

	private bool mUpdateGuiElementsPositions;

	private GameObject mRoot;

	private GameObject mBackgroundGO;

	private GameObject mMaskedBackgroundGO;

	private GuiSoundButtons mSoundButtons;

	private GuiButton mDebugModeButton;

	private GuiComplexButton mExitToMenuButton;

	private GuiComplexButton mContinueButton;

	private TextMesh mPausedText;

	private TextMesh mScoreText;

	private int mDisplayedScore;

	private TextMesh mScoreHeaderText;

	private TextMesh mDistanceText;

	private int mDisplayedDistance;

	private GameObject mDistanceIcon;

	private PauseMonsterIndicatorGui mMonsterIndicator;

	private TextMesh mTutorialText;

	private bool mEnable = true;

	private GameObject mCoinIconGO;

	private TextMesh mCoinCounterTM;

	private int mLastDisplayedCoins = -1;

	private GameObject mGemIconGO;

	private TextMesh mGemCounterTM;

	private int mLastDisplayedGem = -1;

	private static Action sCachedCallback;

	private GameObject mContinueGlowRaysGO;
}
