/*
 * Places a monster button in the bottom-right corner of a given GUI camera's view, with a
 * buy-charges placeholder plane centred horizontally just above it. Update copies a
 * MonsterComponent's readiness and charge count onto the button. GetMaxYBound returns the
 * placeholder's top edge as recorded by the last UpdateGuiPositions call; before the first call it
 * returns 0.
 */
using UnityEngine;

public class PauseMonsterIndicator
{
	private const int Layer = 5;

	public PauseMonsterIndicator(Camera iGuiCamera)
	{
		this.mGuiCamera = iGuiCamera;
		this.mRoot = this.CreateRoot(iGuiCamera);
		// The placeholder is parented to the camera object itself, not to the indicator root.
		this.mBuyChargesPlaceholder = this.LoadChargesPlaceholder(this.mGuiCamera.gameObject);
		this.mMonsterBtn = new MonsterButton(this.mRoot, Layer, this.mScale);
	}

	public void UpdateGuiPositions()
	{
		// Viewport (1, 0) is the bottom-right corner; the button is offset up
		// and left from it by its extents plus the pad.
		Vector3 vBottomRightPos = this.mGuiCamera.ViewportToWorldPoint(new Vector3(1, 0, 0));
		Vector2 vPad = new Vector2(0.01f, 0.028f) * this.mScale;
		Bounds vMonsterButtonBounds = this.mMonsterBtn.bounds;
		// Subtracting this vector moves the button left by its half-width plus pad, up by its
		// half-height plus pad, and 0.1 further along z from the corner.
		this.mMonsterBtn.position = vBottomRightPos - new Vector3(vMonsterButtonBounds.extents.x + vPad.x,
			-vMonsterButtonBounds.extents.y - vPad.y, -0.1f);
		Bounds vPlaceholderBounds = this.mBuyChargesPlaceholder.GetComponent<MeshRenderer>().bounds;
		this.mBuyChargesPlaceholder.transform.position = new Vector3(0,
			mMonsterBtn.position.y + mMonsterBtn.bounds.extents.y + vPlaceholderBounds.extents.y, -0.1f);
		// Callers read this top edge through GetMaxYBound.
		mUpperY = mBuyChargesPlaceholder.GetComponent<MeshRenderer>().bounds.max.y;
	}

	public void Update(MonsterComponent iMonsterComponent)
	{
		bool vReady = iMonsterComponent.state == MonsterComponent.State.Ready;
		this.mMonsterBtn.potionChargeReady = vReady;
		this.mMonsterBtn.charges = iMonsterComponent.charges;
	}

	public void ProcessInput(Ray iRay)
	{
	}

	private GameObject CreateRoot(Camera iGuiCamera)
	{
		return new GameObject("Gui Monster Indicator")
		{
			transform = 
			{
				parent = iGuiCamera.transform
			}
		};
	}

	private GameObject LoadChargesPlaceholder(GameObject iRoot)
	{
		GameObject vGO = ResourceUtils.AssemblePlaneGOFromTexture("Gui/Prorotype/Pause Gui/BuyGemsPlaceholder",
			ResourceUtils.MaterialType.Gui,
			"Pause BuyGemsPlaceholder");
		vGO.layer = Layer;
		vGO.transform.parent = iRoot.transform;
		vGO.transform.localScale = new Vector3(1.245529f, 0.2333089f, 0.2333089f) * 0.8f;
		return vGO;
	}

	public float GetMaxYBound()
	{
		return mUpperY;
	}

	private readonly Camera mGuiCamera;

	private readonly GameObject mRoot;

	private readonly MeshFilter mBackplateMeshFilter;

	private GameObject mBuyChargesPlaceholder;

	private MonsterButton mMonsterBtn;

	private float mUpperY = 0;
	private readonly float mScale = 1f;
}
