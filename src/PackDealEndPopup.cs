/*
 * Presents a last-chance offer for the starter pack with these elements: a header, a red pack
 * backplate, a contents prefab, a chest picture with particles, a best-offer badge, a countdown
 * timer and a buy button. Constructing the popup clears the profile's packDealEndNotOffered flag.
 * GetShouldSpawn needs that flag set, the pack product unrecorded and no starter-pack time left.
 * So after construction it returns false until something sets the flag again. Update counts four
 * seconds of real time down from construction and pulses the timer once when under one second
 * remains. Accept and close each disable the popup and run their optional callback.
 */
using System;
using UnityEngine;

public class PackDealEndPopup : GuiPopup
{
	protected override string popupName
	{
		get
		{
			return "Pack Deal End ";
		}
	}

	/// <summary>
	/// The setter copies the value to the GuiTimer's scale, so the Lerp in Update animates the
	/// visible timer.
	/// </summary>
	private float timerScaleAnimation
	{
		get
		{
			return this.mTimerScaleAnimation;
		}
		set
		{
			this.mTimerScaleAnimation = value;
			this.mTimer.scale = value;
		}
	}

	public PackDealEndPopup(Camera iGuiCamera, Action iOnAccept, Action iOnCancel) : base(iGuiCamera)
	{
		this.OnCancel = iOnCancel;
		this.OnAccept = iOnAccept;
		// The flag is cleared on construction, not on a button press. Closing without choosing
		// still leaves GetShouldSpawn returning false.
		ProfileManager.profile.packDealEndNotOffered = false;
		base.CreateBackground(null);
		base.CreateCloseButton();
		this.mRedBackplate = this.CreateRedBackplate(this.mRoot);
		this.mHeaderTM = new TextMeshShadow("Gui/Font/GOTHICB HiRes");
		this.mHeaderTM.layer = Layer;
		this.mHeaderTM.parent = this.mRoot.transform;
		this.mHeaderTM.localScale *= 0.01344796f;
		this.mHeaderTM.text = TextManager.GetText("PopUp_PackDealEnd");
		this.mHeaderTM.color = new Color32(232, 224, 2, byte.MaxValue);
		this.mHeaderTM.position = new Vector3(0f, -0.28f, -0.6f);
		this.mAcceptButton = new GuiComplexButton(this.mRoot, ButtonTexture.GreenExtraWide, new ButtonConstructionElement[]
		{
			new TextElement(TextManager.GetText("Button_BUY"))
		}, 0.012f);
		// The contents prefab and the particles are optional. If loading fails, an error is logged
		// and the field stays null, and UpdateGuiPositions checks for that.
		GameObject gameObject = Resources.Load(ContextDisplay) as GameObject;
		if (gameObject != null)
		{
			this.mContentsDisplay = UnityEngine.Object.Instantiate<GameObject>(gameObject);
			this.mContentsDisplay.transform.parent = this.mRoot.transform;
			this.mContentsDisplay.transform.localScale *= 1.1f;
		}
		else
		{
			Debug.LogError("Pack Item: Unable to load Contents display prefab at Gui/Prorotype/Shop Gui/Starter Pack Prefab/Starter Pack Contents 2");
		}
		GameObject lParticlePrefab = Resources.Load(ParticlePrefab) as GameObject;
		if (lParticlePrefab != null)
		{
			this.mChestParticles = UnityEngine.Object.Instantiate<GameObject>(lParticlePrefab);
			this.mChestParticles.transform.parent = this.mRoot.transform;
		}
		else
		{
			Debug.LogError("Pack Item: Unable to load Chest Particles prefab at Gui/Prorotype/Shop Gui/Starter Pack Prefab/Chest Embers");
		}
		Texture2D iTexture = ResourceUtils.LoadTexture(PackPicture);
		this.mPackPicture = ResourceUtils.AssemblePlaneGOFromTexture(iTexture, ResourceUtils.MaterialType.Gui, "Pack Chest Picture");
		this.mPackPicture.transform.parent = this.mRoot.transform;
		this.mPackPicture.layer = Layer;
		this.mPackPicture.transform.localScale *= 0.65f;
		this.mTimer = new GuiTimer(this.mRoot);
		this.mBestOfferGO = this.CreateBestOfferElement(this.mRoot);
		this.mBestOfferGO.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
		this.mBestOfferGO.transform.localEulerAngles = new Vector3(0f, 0f, 2.895603f);
		// realtimeSinceStartup is unaffected by Time.timeScale, so the countdown advances even
		// while game time is scaled or paused.
		this.mStartTimeStamp = Time.realtimeSinceStartup;
		this.UpdateGuiPositions();
	}

	/// <summary>
	/// Builds a container under iRoot holding the badge backplate at its origin and a shadowed
	/// label offset within it. The caller sets the container's scale and slight tilt.
	/// </summary>
	private GameObject CreateBestOfferElement(GameObject iRoot)
	{
		GameObject gameObject = new GameObject("Best Offer Element");
		gameObject.transform.parent = iRoot.transform;
		GameObject lBestOfferBackplate = ResourceUtils.AssemblePlaneGOFromTexture("Gui/Prorotype/Buttons/Button_BestOffer_BackplateVariant2", ResourceUtils.MaterialType.Gui, "Best Offer Backplate");
		lBestOfferBackplate.layer = Layer;
		lBestOfferBackplate.transform.parent = gameObject.transform;
		lBestOfferBackplate.transform.localPosition = Vector3.zero;
		TextMeshShadow textMeshShadow = new TextMeshShadow(null);
		textMeshShadow.layer = Layer;
		textMeshShadow.parent = gameObject.transform;
		textMeshShadow.text = "SAVE 1.99$";
		textMeshShadow.color = new Color32(232, 224, 2, byte.MaxValue);
		textMeshShadow.localPosition = new Vector3(0.124f, -0.103f, -0.01f);
		textMeshShadow.localScale = Vector3.one * 0.1485986f;
		return gameObject;
	}

	public static bool GetShouldSpawn()
	{
		// The checks run in order: a recorded purchase, then remaining starter-pack time, then the
		// offer flag. The first two each return false without reading the flag.
		bool packProductRecorded = ProfileManager.profile.GetPackProductRecorded(PackDealEndPopup.PackProductName);
		if (packProductRecorded)
		{
			return false;
		}
		if (TimeManager.starterPackTimeLeft > TimeSpan.Zero)
		{
			return false;
		}
		bool packDealEndNotOffered = ProfileManager.profile.packDealEndNotOffered;
		return packDealEndNotOffered;
	}

	public override void Update(float iDeltaTime)
	{
		base.Update(iDeltaTime);
		// The scale eases toward 1 at a rate of 2 per second. At 60 fps, t is about 0.033, so a
		// 1.1 pulse becomes about 1.097 after one frame.
		this.timerScaleAnimation = Mathf.Lerp(this.timerScaleAnimation, 1f, iDeltaTime * 2f);
		float lElapsed = Time.realtimeSinceStartup - this.mStartTimeStamp;
		// Remaining time is 4 seconds minus the elapsed time. At 3.2 seconds elapsed this is 0.8
		// seconds.
		TimeSpan timeSpan = TimeSpan.FromSeconds(TimerDurationInSeconds) - TimeSpan.FromSeconds((double)lElapsed);
		// mTimeReachedZero latches, so the 1.1 pulse fires once, on the first frame with under a
		// second left.
		if (!this.mTimeReachedZero && timeSpan < TimeSpan.FromSeconds(1.0))
		{
			this.mTimeReachedZero = true;
			this.timerScaleAnimation = 1.1f;
		}
		// Negative remaining time is clamped to zero for display.
		TimeSpan displayedTimeSpan = (timeSpan <= TimeSpan.Zero) ? TimeSpan.Zero : timeSpan;
		this.mTimer.displayedTimeSpan = displayedTimeSpan;
	}

	public override void UpdateGuiPositions()
	{
		base.UpdateGuiPositions();
		Vector3 lLowerLeft = this.mGuiCamera.ViewportToWorldPoint(new Vector3(0f, 0f, 0f));
		Vector3 lUpperRight = this.mGuiCamera.ViewportToWorldPoint(new Vector3(1f, 1f, 0f));
		float lWidth = Mathf.Abs(lLowerLeft.x - lUpperRight.x);
		this.mHeaderTM.localPosition = new Vector3(0f, -0.163f, -0.6f);
		// The backplate height is a fixed 1 world unit, not a fraction of the viewport.
		Vector2 lBackplateSize = new Vector2(lWidth, 1f);
		if (this.mContentsDisplay != null)
		{
			this.mContentsDisplay.transform.localPosition = new Vector3(-0.436f, 0.198f, -0.65f);
		}
		this.mPackPicture.transform.localPosition = new Vector3(0.203f, 0.228f, -0.6f);
		if (this.mChestParticles != null)
		{
			this.mChestParticles.transform.localPosition = this.mPackPicture.transform.localPosition + new Vector3(0f, 0f, -0.1f);
		}
		this.mBackplate.transform.position = lBackplateSize * 0.5f;
		this.mBackplate.transform.position += new Vector3(0f, 0f, -0.5f);
		this.mBackplateMeshFilter.mesh = GenerateBackplateMesh(lBackplateSize);
		// The red plate is placed half the backplate size down-left of the backplate position. Its
		// scale uses x and z, each trimmed by 0.015, with y set to zero.
		this.mRedBackplate.transform.position = this.mBackplate.transform.position + new Vector3(-lBackplateSize.x * 0.5f, -lBackplateSize.y * 0.5f, -0.01f);
		this.mRedBackplate.transform.localScale = new Vector3(lBackplateSize.x - 0.015f, 0f, lBackplateSize.y - 0.015f);
		// Subtracting the button's half-height leaves the accept button hanging below the
		// backplate's bottom edge.
		this.mAcceptButton.position = new Vector3(0f, -lBackplateSize.y * 0.5f - this.mAcceptButton.bounds.extents.y, -0.6f);
		Vector3 lCloseInset = new Vector3(-0.02f, -0.03f, 0f) * this.mScale;
		// Unlike the other popups, y subtracts a fixed -0.03 instead of the button's y extent.
		// This places the button higher before the inset is added.
		this.mCloseButton.position = new Vector3(lBackplateSize.x * 0.5f, lBackplateSize.y * 0.5f, -0.6f) - new Vector3(this.mCloseButton.bounds.extents.x, -0.03f, 0f) + lCloseInset;
		this.mTimer.localPosition = new Vector3(0f, -0.372f, -0.6f);
		this.mBestOfferGO.transform.localPosition = new Vector3(0.3186f, -0.2708f, -0.718f);
	}

	protected override void OnInputClick(Ray iTouchRay)
	{
		if (this.mAcceptButton.Raycast(iTouchRay))
		{
			this.Disable();
			if (this.OnAccept != null)
			{
				this.OnAccept();
			}
		}
		// This test is independent of the accept test. A ray hitting both buttons runs both
		// callbacks.
		if (this.mCloseButton.Raycast(iTouchRay))
		{
			this.Disable();
			if (this.OnCancel != null)
			{
				this.OnCancel();
			}
		}
	}

	private GameObject CreateRedBackplate(GameObject iRoot)
	{
		GameObject gameObject = ResourceUtils.AssemblePlaneGOFromTexture("Gui/Prorotype/Shop Gui/ShopItem Pack Backplate", ResourceUtils.MaterialType.Gui, "Pack Backplate");
		gameObject.layer = Layer;
		gameObject.transform.parent = iRoot.transform;
		return gameObject;
	}

	/// <summary>
	/// GetShouldSpawn checks this product id against the profile's recorded purchases.
	/// </summary>
	public const string PackProductName = "pack.starter.1";

	private const string PackPicture = "Gui/Prorotype/Shop Gui/Starter Pack Chest Picture";

	private const string ContextDisplay = "Gui/Prorotype/Shop Gui/Starter Pack Prefab/Starter Pack Contents 2";

	private const string ParticlePrefab = "Gui/Prorotype/Shop Gui/Starter Pack Prefab/Chest Embers";

	/// <summary>
	/// Countdown length in real-time seconds, measured from mStartTimeStamp.
	/// </summary>
	private const int TimerDurationInSeconds = 4;

	private GuiComplexButton mAcceptButton;

	private TextMeshShadow mHeaderTM;

	private GameObject mRedBackplate;

	private GameObject mContentsDisplay;

	private GameObject mChestParticles;

	private GameObject mPackPicture;

	private GuiTimer mTimer;

	private float mStartTimeStamp;

	private bool mTimeReachedZero;

	private GameObject mBestOfferGO;

	private Action OnCancel;

	private Action OnAccept;

	private float mTimerScaleAnimation = 1f;
}
