/*
 * Builds a bottom-of-screen bar in the GUI camera's space that shows the monster component's
 * charge or remaining effect, plus a button that triggers the transform. The constructor creates
 * the root, backplate, frontplate, separator and button, then applies tutorial gating through
 * OnEnable. UpdateGuiPositions lays everything out from the camera's bottom viewport corners and
 * fills mFrontplateMaxSize and mLeftAnchore, which Update reads to size the frontplate each frame.
 * Update also slides the panel between its shown and hidden offsets. OnInputBegan, OnInputHold and
 * OnInputTap share the hold flag, so hold charging only runs while a press that began on the
 * button stays on it.
 */
using System;
using UnityEngine;

public class MonsterModeIndicator
{
	public enum PanelState
	{
		Hidden,
		Displayed,
	}

	/// <summary>
	/// Same layer that NewRunGui's GUI camera renders through its culling mask.
	/// </summary>
	private const int Layer = 5;
	/// <summary>
	/// World-space vertical offset given to every part when hidden; Update eases mPanelShift toward
	/// 0 or toward this value.
	/// </summary>
	private const float HiddenPanelOffset = -0.4f;
	/// <summary>
	/// Seconds of effect time left below which the button starts flashing.
	/// </summary>
	private const float NotifyMonsterEffectEndingAfter = 7f;

	private readonly Action ActivateMonster;
	private readonly Camera mGuiCamera;
	private readonly MonsterComponent mMonsterComponent;
	private readonly GameObject mRoot;
	private readonly MeshFilter mBackplateMeshFilter;
	private readonly float mScale = 1;
	private AnimationCurve mEffectEndNotificationCurve;
	private GameObject mBackplate;
	private GameObject mFrontplate;
	private GameObject mFrontplateSeparator;
	private MonsterButton mMonsterBtn;
	/// <summary>
	/// Panel width in world units, set by UpdateGuiPositions; it is the frontplate's x scale at
	/// full charge, and stays 0 until the first layout.
	/// </summary>
	private float mFrontplateMaxSize;
	private Action transformInToMonster;
	/// <summary>
	/// Bottom-left viewport corner in world space, cached so Update can place the separator without
	/// recomputing it.
	/// </summary>
	private Vector3 mLeftAnchore;
	/// <summary>
	/// True only while a press that began on the button is still on it.
	/// </summary>
	private bool mMonsterBtnHoldBegun;
	private float mPanelShift;
	/// <summary>
	/// Starts true, so the first false assignment really deactivates the separator.
	/// </summary>
	private bool mSeparatorEnabled = true;

	private PanelState mPanelState = PanelState.Displayed;

	public MonsterModeIndicator(Camera iGuiCamera, MonsterComponent iMonsterComponent, Action iActivateMonster)
	{
		this.ActivateMonster = iActivateMonster;
		mGuiCamera = iGuiCamera;
		mMonsterComponent = iMonsterComponent;
		mRoot = CreateRoot(iGuiCamera);
		mBackplate = CreateBackplate(mRoot, out mBackplateMeshFilter);
		mFrontplate = CreateFrontplate(mRoot);
		mFrontplateSeparator = CreateFrontplateSeparator(mRoot);
		mMonsterBtn = new MonsterButton(mRoot, Layer, mScale);
		mEffectEndNotificationCurve = CurveConfig.LoadCurveConfig("Gui/Prorotype/Run Gui/Animations/MonsterIndicator_NotificationBlendAnimation");
		OnEnable();
	}

	public PanelState panelState
	{
		get { return mPanelState; }
		set
		{
			// Only stores the target; Update performs the slide toward it.
			if (mPanelState == value)
				return;

			mPanelState = value;
		}
	}

	private bool enableSeparator
	{
		set
		{
			// The guard avoids calling SetActive every frame, because Update assigns this property
			// each frame.
			if (mSeparatorEnabled == value)
				return;
			
			mSeparatorEnabled = value;
			mFrontplateSeparator.SetActive(value);
		}
	}

	public void UpdateGuiPositions()
	{
		// Viewport (0,0) and (1,0) are the bottom-left and bottom-right corners, so their x
		// distance is the full screen width at the bottom edge.
		Vector3 wLeftAnchore = mGuiCamera.ViewportToWorldPoint(new Vector3(0, 0, 0));
		Vector3 wRightAnchore = mGuiCamera.ViewportToWorldPoint(new Vector3(1, 0, 0));

		mLeftAnchore = wLeftAnchore;
		var panelLength = Mathf.Abs(wLeftAnchore.x - wRightAnchore.x);

		mBackplate.transform.position = wLeftAnchore + new Vector3(0, mPanelShift, 0);
		// The backplate mesh is rebuilt on every layout, including every frame the panel slides,
		// so the previous generated mesh is destroyed first.
		if (mBackplateMeshFilter.sharedMesh != null)
			UnityEngine.Object.Destroy(mBackplateMeshFilter.sharedMesh);
		mBackplateMeshFilter.mesh = GenerateBackplateMesh(panelLength);

		// The z offsets of -0.1 and -0.2 stack the frontplate and separator at different depths
		// from the backplate.
		mFrontplate.transform.position = wLeftAnchore + new Vector3(0, mPanelShift, -0.1f);
		mFrontplateMaxSize = panelLength;

		mFrontplateSeparator.transform.position = wLeftAnchore + new Vector3(0, mPanelShift, -0.2f);
		mFrontplateSeparator.transform.localScale = Vector3.one * mScale;
		// The separator's rendered height is used to lift the button above it.
		var frontplateSeparatorHeight = mFrontplateSeparator.GetComponent<MeshRenderer>().bounds.size.y;

		var monsterBtnP = new Vector2(0.010f, 0.005f) * mScale;
		var monsterBtnBounds = mMonsterBtn.bounds;

		// Puts the button at the bottom-right corner, inset by its half-width plus padding and
		// raised by its half-height, the separator height, padding and panel shift. Example:
		// extents (0.1, 0.05), separator height 0.02, padding (0.01, 0.005) and shift 0 give
		// right.x - 0.11 and bottom + 0.075.
		mMonsterBtn.position = wRightAnchore - new Vector3(monsterBtnBounds.extents.x + monsterBtnP.x, -monsterBtnBounds.extents.y - frontplateSeparatorHeight - monsterBtnP.y - mPanelShift, -0.1f);
	}

	public void Update(float iDeltaTime)
	{
		float frontplateSize;
		bool separatorState = false;

		// Ready grows the bar with charge progress, Active shrinks it as the effect runs out, and
		// any other state empties it.
		if (mMonsterComponent.state == MonsterComponent.State.Ready)
		{
			frontplateSize = mFrontplateMaxSize * mMonsterComponent.chargeProgress;
			// Hides the separator while the charge is close to zero.
			separatorState = mMonsterComponent.chargeProgress > 0.01f;

			// Eases alpha toward 1 by the fraction iDeltaTime * 8 each frame; Lerp clamps that
			// fraction at 1.
			mMonsterBtn.alpha = Mathf.Lerp(mMonsterBtn.alpha, 1, iDeltaTime * 8);
		}
		else if (mMonsterComponent.state == MonsterComponent.State.Active)
		{
			frontplateSize = mFrontplateMaxSize * (1 - mMonsterComponent.effectProgress);
			separatorState = true;

			if (mMonsterComponent.effectTimeLeft < NotifyMonsterEffectEndingAfter)
			{
				// Runs from 0 to 1 over the final 7 seconds. Example: 3.5 s left gives (7 - 3.5) /
				// 7 = 0.5.
				var animationTimeline = (NotifyMonsterEffectEndingAfter - mMonsterComponent.effectTimeLeft) / NotifyMonsterEffectEndingAfter;
				// The curve value times 70 sets the sine's frequency, so the flash rate follows
				// the curve while alpha swings between 0.45 and 1.25.
				var baseSyncCorrector = mEffectEndNotificationCurve.Evaluate(animationTimeline) * 70;
				var alpha = (0.85f + Mathf.Sin(animationTimeline * baseSyncCorrector) * 0.4f);
				mMonsterBtn.alpha = alpha;
			}
			else
			{
				mMonsterBtn.alpha = Mathf.Lerp(mMonsterBtn.alpha, 1, iDeltaTime * 8);
			}
		}
		else
		{
			mMonsterBtn.alpha = Mathf.Lerp(mMonsterBtn.alpha, 1, iDeltaTime * 8);
			frontplateSize = 0;			
		}

		mFrontplate.transform.localScale = new Vector3(frontplateSize, mScale, 1);
		enableSeparator = separatorState;
		// The separator follows the bar's moving edge at the left anchor plus frontplateSize.
		if (separatorState)
			mFrontplateSeparator.transform.position = mLeftAnchore + new Vector3(frontplateSize, mPanelShift, -0.2f);

		mMonsterBtn.potionChargeReady = mMonsterComponent.potionChargeReady;

		if (mMonsterComponent.isInMonsterMode && mMonsterComponent.transformedFromPotionCharge)
			mMonsterBtn.potionChargeProgression = 1;

		if (mMonsterComponent.potionChargeReady)
			mMonsterBtn.potionChargeProgression = 1;
		else
			mMonsterBtn.potionChargeProgression = mMonsterComponent.potionChargeProgression * 0.82f;

		mMonsterBtn.charges = mMonsterComponent.charges;

		// Eases toward the target offset by iDeltaTime * 4. A relayout, including a backplate mesh
		// rebuild, runs on each frame the value changes.
		var currentPanelPosition = panelState == PanelState.Displayed ? 0 : HiddenPanelOffset;
		var lerpedPanelPosition = Mathf.Lerp(mPanelShift, currentPanelPosition, iDeltaTime * 4);
		if (lerpedPanelPosition != mPanelShift)
		{
			mPanelShift = lerpedPanelPosition;
			UpdateGuiPositions();
		}
	}

	public void OnInputTap(Ray iRay)
	{
		// A tap on the button activates the monster and adds a Tap charge; the hold flag is
		// cleared whether the tap hit or not.
		bool hit = mMonsterBtn.Raycast(iRay);
		if (hit)
		{
			if (ActivateMonster != null)
				ActivateMonster();

			mMonsterComponent.IncrementCharge(MonsterComponent.ChargeIncrementType.Tap);
		}

		mMonsterBtnHoldBegun = false;
	}

	public void OnInputBegan(Ray iRay)
	{
		if (mMonsterBtn.Raycast(iRay))
			mMonsterBtnHoldBegun = true;
	}

	public void OnInputHold(Ray iRay)
	{
		// Each hold call on the button adds a Hold charge; sliding off clears the flag, so
		// returning onto the button does nothing until a new press begins.
		if (mMonsterBtnHoldBegun)
		{
			if (mMonsterBtn.Raycast(iRay))
				mMonsterComponent.IncrementCharge(MonsterComponent.ChargeIncrementType.Hold);
			else
				mMonsterBtnHoldBegun = false;
		}
	}

	public void ResetDisplay()
	{
		// Unlike setting panelState alone, this snaps to the hidden offset at once instead of
		// sliding.
		panelState = PanelState.Hidden;
		mPanelShift = HiddenPanelOffset;
		UpdateGuiPositions();
	}

	private GameObject CreateRoot(Camera iGuiCamera)
	{
		GameObject res = new GameObject("Gui Monster Indicator");
		res.transform.parent = iGuiCamera.transform;
		return res;
	}

	private GameObject CreateBackplate(GameObject iRoot, out MeshFilter outMeshFilter)
	{
		var backplate = new GameObject("Gui MonsterIndicator Backplate");
		backplate.transform.parent = iRoot.transform;
		backplate.layer = Layer;

		outMeshFilter = backplate.AddComponent<MeshFilter>();
		var backplateMeshRenderer = backplate.AddComponent<MeshRenderer>();

		var backplateMaterial = ResourceUtils.LoadMaterial(ResourceUtils.GetMaterialLocation(ResourceUtils.MaterialType.Gui));
		if (backplateMaterial != null)
		{
			backplateMeshRenderer.material = backplateMaterial;
			var backplateTexture = ResourceUtils.LoadTexture("Gui/Prorotype/Run Gui/RunScore_MonsterCooldownBackplate");
			if (backplateTexture != null)
				backplateMeshRenderer.material.SetTexture("_MainTex", backplateTexture);
		}
		
		return backplate;
	}

	private GameObject CreateFrontplate(GameObject iRoot)
	{
		var res = ResourceUtils.AssableGameObject(
			"Gui/Prorotype/Run Gui/RunScore_MonsterCooldownFrontplate",
			"Gui/Prorotype/Run Gui/Mesh/MonsterBarFrontplate",
			ResourceUtils.MaterialType.Gui,
			"Assambled GameObject");

		res.name = "Gui MonsterIndicator Frontplate";
		res.layer = Layer;

		res.transform.parent = iRoot.transform;

		return res;
	}

	private GameObject CreateFrontplateSeparator(GameObject iRoot)
	{
		var res = ResourceUtils.AssableGameObject(
			"Gui/Prorotype/Run Gui/RunScore_MonsterCooldownFrontplateSeparator",
			"Gui/Prorotype/Run Gui/Mesh/MonsterBarFrontplateSeparator",
			ResourceUtils.MaterialType.Gui,
			"Assambled GameObject");
		res.name = "Gui MonsterIndicator Frontplate Separator";
		res.layer = Layer;

		res.transform.parent = iRoot.transform;

		return res;
	}

	/// <summary>
	/// Returns a stretched copy of the backplate mesh: vertices whose colour red channel exceeds
	/// 0.99 move right by iLength, and all other vertices stay put. Example: with iLength 3, a
	/// marked vertex at (0.05, 0, 0) moves to (3.05, 0, 0). Only vertices, triangles and uv are
	/// copied. If the source mesh fails to load, the result is null.
	/// </summary>
	private Mesh GenerateBackplateMesh(float iLength)
	{
		var originalMesh = ResourceUtils.LoadMesh("Gui/Prorotype/Run Gui/Mesh/MonsterBarBackplate");
		if (originalMesh == null)
		{
			Debug.LogError("Gui Monster Indicator: Unable to load Mesh at Gui/Prorotype/Run Gui/Mesh/MonsterBarBackplate");
			return null;
		}

		var baseVertices = originalMesh.vertices;
		var baseColors = originalMesh.colors;

		for (int i = 0; i < baseVertices.Length; i++)
		{
			baseVertices[i] *= mScale;
			if (baseColors[i].r > .99f)
				baseVertices[i] += new Vector3(iLength, 0, 0);
		}

		var mesh = new Mesh();
		mesh.name = "Generated MonsterIndicator Backpalte Mesh";
		mesh.vertices = baseVertices;
		mesh.triangles = originalMesh.triangles;
		mesh.uv = originalMesh.uv;

		return mesh;
	}
	
	public void OnEnable()
	{
		// The button is enabled once the tutorial is completed or has reached MonsterTransform or
		// any later stage in enum order.
		if (ProfileManager.tutorialState == TutorialController.TutorialState.Completed ||
			ProfileManager.tutorialState >= TutorialController.TutorialState.MonsterTransform)
			mMonsterBtn.enable = true;
		else
			mMonsterBtn.enable = false;
	}
}
