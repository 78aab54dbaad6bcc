/*
 * Shows a ray overlay in the four screen corners that flashes whenever the monster component
 * raises OnMonsterTap. The constructor builds one overlay object from a sprite mesh and clones it
 * into the other corners with mirrored scales. It then lays them out, sets alpha to 0 and
 * subscribes to the tap event. Each tap raises the target alpha to 1, and Update eases alpha
 * toward the target while the target decays, so the flash fades out within a fraction of a second.
 */
using UnityEngine;
using System;

public class MonsterTapFxGui
{
	private const string SpriteLocation = "Gui/Prorotype/MonsterTapScreenOverlay/RaysOverlay";
	private const int Layer = 5;
	/// <summary>
	/// The shader's _Alpha receives alpha * MaxAlpha, so full alpha renders at 0.7.
	/// </summary>
	private const float MaxAlpha = 0.7f;

	private readonly float mScale = 1;
	private readonly Camera mGuiCamera;
	private float mAlpha = 1;
	private GameObject mRaysOverlayUL;
	private GameObject mRaysOverlayUR;
	private GameObject mRaysOverlayLL;
	private GameObject mRaysOverlayLR;
	private Material mOverlayMaterial;
	private GameObject mRoot;
	private float mTargetAlpha;
	private bool mEnabled = true;
	
	public MonsterTapFxGui(Camera iGuiCamera)
	{
		this.mGuiCamera = iGuiCamera;

		mRoot = CreateRoot(mGuiCamera);

		var overlayMesh = ResourceUtils.ExtractMeshFromSprite(SpriteLocation);
		var overlayMeshTexture = ResourceUtils.LoadTexture(SpriteLocation);
		AssambleOverlayGameObjects(overlayMesh, overlayMeshTexture, mRoot, out mOverlayMaterial);

		UpdateGuiPositions();
		// Setting 0 here switches the overlays off.
		this.alpha = 0;

		CommonObjects.runnerController.mMonsterComponent.OnMonsterTap += OnMonsterTap;

	}

	private float alpha
	{
		get
		{
			return mAlpha;
		}
		set
		{
			mAlpha = value;

			// Below 0.03 the four overlay objects are deactivated.
			enabled = value > 0.03f;

			// Changes below 0.01 from the value last sent to the material are not sent, so the
			// material is not updated every frame for tiny steps.
			if (Math.Abs(mOverlayMaterial.GetFloat("_Alpha") / MaxAlpha - value) < 0.01f)
				return;

			mOverlayMaterial.SetFloat("_Alpha", value * MaxAlpha);
		}
	}

	private bool enabled
	{
		get
		{
			return mEnabled;
		}
		set
		{
			if (mEnabled == value)
				return;

			mEnabled = value;
			mRaysOverlayUL.SetActive(value);
			mRaysOverlayUR.SetActive(value);
			mRaysOverlayLL.SetActive(value);
			mRaysOverlayLR.SetActive(value);
		}
	}

	public void Update(float iDeltaTime)
	{
		// Alpha rises 1.5 times faster than it falls.
		var fasterRatio = mTargetAlpha > alpha ? 1.5f : 1;
		alpha = Mathf.Lerp(alpha, mTargetAlpha, iDeltaTime * 20 * fasterRatio);
		// The target decays at 6 per second, so a tap's target drops from 1 to 0 in about 0.17 s.
		mTargetAlpha = Mathf.Clamp01(mTargetAlpha - iDeltaTime * 6);
	}

	private GameObject CreateRoot(Camera iGuiCamera)
	{
		GameObject res = new GameObject("SwiftFx Overlay");
		res.transform.parent = iGuiCamera.transform;
		return res;
	}

	private void AssambleOverlayGameObjects(Mesh iMesh, Texture2D iTexture, GameObject iRoot, out Material outMaterial)
	{
		var overlayUL = new GameObject("SwiftFxOverlay UL");
		overlayUL.transform.parent = iRoot.transform;
		overlayUL.layer = Layer;

		overlayUL.transform.localEulerAngles = new Vector3(270, 0, 0);

		var overlayMeshFilter = overlayUL.AddComponent<MeshFilter>();
		var overlayMeshRenderer = overlayUL.AddComponent<MeshRenderer>();
		overlayMeshFilter.mesh = iMesh;

		var material = ResourceUtils.LoadMaterial(ResourceUtils.MaterialType.GuiAlpha);
		material.SetTexture("_MainTex", iTexture);
		overlayMeshRenderer.material = material;
		outMaterial = material;

		var barScale = mScale * 0.09f;

		mRaysOverlayUL = overlayUL;
		// The negative x and z scale components mirror the single mesh so each corner gets its own
		// orientation; all corners share the 0.09 scale.
		mRaysOverlayUL.transform.localScale = new Vector3(-1, 1, 1) * barScale;

		mRaysOverlayUR = MonoBehaviour.Instantiate(overlayUL);
		mRaysOverlayUR.name = "SwiftFxOverlay UR";
		mRaysOverlayUR.transform.parent = iRoot.transform;
		mRaysOverlayUR.transform.localScale = new Vector3(1, 1, 1) * barScale;
		
		mRaysOverlayLL = MonoBehaviour.Instantiate(overlayUL);
		mRaysOverlayLL.name = "SwiftFxOverlay LL";
		mRaysOverlayLL.transform.parent = iRoot.transform;
		mRaysOverlayLL.transform.localScale = new Vector3(-1, 1, -1) * barScale;
		
		mRaysOverlayLR = MonoBehaviour.Instantiate(overlayUL);
		mRaysOverlayLR.name = "SwiftFxOverlay LR";
		mRaysOverlayLR.transform.parent = iRoot.transform;
		mRaysOverlayLR.transform.localScale = new Vector3(1, 1, -1) * barScale;
	}

	public void UpdateGuiPositions()
	{
		// Viewport (0,1) is the top-left corner. The other three positions negate its x and y,
		// making them symmetric about the world origin.
		var p = mGuiCamera.ViewportToWorldPoint(new Vector3(0, 1, 0.3f));
		mRaysOverlayUL.transform.position = new Vector3(p.x, p.y, p.z);
		mRaysOverlayUR.transform.position = new Vector3(-p.x, p.y, p.z);
		mRaysOverlayLL.transform.position = new Vector3(p.x, -p.y, p.z);
		mRaysOverlayLR.transform.position = new Vector3(-p.x, -p.y, p.z);
	}

	private void OnMonsterTap()
	{
		mTargetAlpha = 1;
	}
}
