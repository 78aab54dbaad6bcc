/*
 * Shows a popup with a monster picture, a header, the current monster charge count out of five, a
 * recharge status line and a gem-priced buy button. The constructor builds every element and then
 * calls UpdateGuiPositions, which lays them out around a backplate sized from the GUI camera's
 * viewport. Each Update reads the charge count from the runner's monster component and refreshes
 * the recharge text. A click on the close button disables the popup. A click on the buy button
 * invokes the constructor's callback and leaves the popup open.
 */
using System;
using UnityEngine;

public class MonsterChargesPopup : GuiPopup
{
	protected override string popupName
	{
		get
		{
			return "Monster Charges Popup";
		}
	}

	/// <summary>
	/// The setter rebuilds the text only when the value changes. Because mDisplayedCharges starts
	/// at -1, the first assignment of any other count writes the text, for example 3 becomes "3/5".
	/// </summary>
	private int chargesDisplay
	{
		get
		{
			return this.mDisplayedCharges;
		}
		set
		{
			if (value == this.mDisplayedCharges)
			{
				return;
			}
			this.mDisplayedCharges = value;
			this.mChargesText.text = value + "/" + 5;
		}
	}

	/// <summary>
	/// The callback is stored before any element is built. UpdateGuiPositions runs last because it
	/// reads the bounds of the close button and monster picture created here.
	/// </summary>
	public MonsterChargesPopup(Camera iGuiCamera, Action iOnBuyChargesPress) : base(iGuiCamera)
	{
		this.mOnBuyChargesPress = iOnBuyChargesPress;
		base.CreateBackground(null);
		base.CreateCloseButton();
		this.mMonsterPicture = base.AssamblePlaneGameObject(0.55f, "Gui/Prorotype/Popup Gui/Popup Monster", null);
		this.mBuyBtn = base.LoadButton(0.15f, "Gui/Prorotype/Buttons/Button_SmallGreen_Inactive");
		this.mGemIcon = this.CreateGemIcon();
		this.mGemPrice = base.CreateTextMesh("Gui/Font/GOTHICB HiRes");
		this.mGemPrice.text = GameConfig.MonsterChargeGemPrice.ToString();
		this.mGemPrice.anchor = TextAnchor.MiddleCenter;
		this.mGemPrice.transform.localScale = Vector3.one * 0.01487595f;
		this.mHeaderText = base.CreateTextMesh("Gui/Font/GOTHICB HiRes");
		this.mHeaderText.text = "Release Your Inner\nMonster";
		this.mHeaderText.anchor = TextAnchor.UpperCenter;
		this.mHeaderText.transform.localScale = Vector3.one * 0.01349906f;
		this.mChargesText = base.CreateTextMesh("Gui/Font/GOTHICB HiRes");
		this.mChargesText.anchor = TextAnchor.MiddleCenter;
		this.mChargesText.transform.localScale = Vector3.one * 0.02205726f;
		this.mChargesTimeText = base.CreateTextMesh("Gui/Font/GOTHICB HiRes");
		this.mChargesTimeText.anchor = TextAnchor.MiddleCenter;
		this.mChargesTimeText.transform.localScale = Vector3.one * 0.01079238f;
		this.UpdateGuiPositions();
	}

	public override void UpdateGuiPositions()
	{
		base.UpdateGuiPositions();
		Vector3 lLowerLeft = this.mGuiCamera.ViewportToWorldPoint(new Vector3(0f, 0f, 0f));
		Vector3 lUpperRight = this.mGuiCamera.ViewportToWorldPoint(new Vector3(1f, 1f, 0f));
		float lWidth = Mathf.Abs(lLowerLeft.x - lUpperRight.x);
		// The backplate spans the full viewport width and 45% of its height. A view 2 world units
		// wide and 1 high gives a 2 x 0.45 backplate.
		Vector2 lBackplateSize = new Vector2(lWidth, Mathf.Abs(lLowerLeft.y - lUpperRight.y) * 0.45f);
		this.mBackplate.transform.position = lBackplateSize * 0.5f;
		// The Vector2-to-Vector3 assignment above leaves z at 0, so this line only sets the depth
		// to -0.5.
		this.mBackplate.transform.position += new Vector3(0f, 0f, -0.5f);
		this.mBackplateMeshFilter.mesh = GenerateBackplateMesh(lBackplateSize);
		Vector3 lCloseInset = new Vector3(-0.02f, -0.03f, 0f) * this.mScale;
		// The close button's top-right corner is aligned with the backplate's top-right corner by
		// subtracting its own extents. It is then pulled inward by an inset scaled with mScale.
		this.mCloseButton.position = new Vector3(lBackplateSize.x * 0.5f, lBackplateSize.y * 0.5f, -0.6f) - new Vector3(this.mCloseButton.bounds.extents.x, this.mCloseButton.bounds.extents.y, 0f) + lCloseInset;
		Bounds bounds = this.mMonsterPicture.GetComponent<MeshRenderer>().bounds;
		// Adding the picture's extents aligns its lower-left corner with the backplate's
		// lower-left corner.
		this.mMonsterPicture.transform.position = new Vector3(-lBackplateSize.x * 0.5f, -lBackplateSize.y * 0.5f, -0.55f) + new Vector3(bounds.extents.x, bounds.extents.y, 0f);
		float lHeaderOffset = -0.05f * this.mScale;
		this.mHeaderText.transform.position = new Vector3(0f, lBackplateSize.y * 0.5f + lHeaderOffset, -0.6f);
		this.mBuyBtn.position = new Vector3(0f, -lBackplateSize.y * 0.5f, -0.6f);
		// The gem icon and the price sit left and right of the buy button's center. They are
		// offset -0.01 in z relative to the button.
		this.mGemIcon.transform.position = this.mBuyBtn.position + new Vector3(-0.0647f, 0f, -0.01f);
		this.mGemPrice.transform.position = this.mBuyBtn.position + new Vector3(0.051f, 0f, -0.01f);
		this.mChargesText.transform.position = new Vector3(0f, -0.143f, -0.6f);
		this.mChargesTimeText.transform.position = new Vector3(0f, 0.055f, -0.6f);
	}

	protected override void OnInputClick(Ray iTouchRay)
	{
		// The two hit tests are independent. A ray that hits both buttons both closes the popup
		// and fires the buy callback.
		if (this.mCloseButton.Raycast(iTouchRay))
		{
			this.Disable();
		}
		if (this.mBuyBtn.Raycast(iTouchRay))
		{
			this.mOnBuyChargesPress();
		}
	}

	private GameObject CreateGemIcon()
	{
		GameObject gameObject = ResourceUtils.AssemblePlaneGOFromTexture("Gui/Prorotype/Run Gui/Gui_Gem", ResourceUtils.MaterialType.Gui, "Stats Indicator GemIcon");
		gameObject.layer = Layer;
		gameObject.transform.parent = this.mRoot.transform;
		// The texture's own scale is multiplied by 0.1 and by the popup scale.
		gameObject.transform.localScale *= 0.1f * this.mScale;
		return gameObject;
	}

	public override void Update(float iDeltaTime)
	{
		this.UpdateChargesDisplay();
		this.UpdateChargesTimeDisplay();
	}

	private void UpdateChargesTimeDisplay()
	{
		// The text switches to a "Wait mm:ss" line while TimeManager reports a recharge in
		// progress, and to a fully recharged label otherwise.
		if (TimeManager.monsterRechargeInProcess)
		{
			TimeSpan timeSpan = new TimeSpan(1L);
			this.mChargesTimeText.text = "Wait " + timeSpan.Minutes.ToString("00") + ":" + timeSpan.Seconds.ToString("00");
		}
		else
		{
			this.mChargesTimeText.text = "Fully Recharged";
		}
	}

	private void UpdateChargesDisplay()
	{
		// This runs every frame. The chargesDisplay setter skips the text rebuild while the count
		// is unchanged.
		this.chargesDisplay = CommonObjects.runnerController.mMonsterComponent.charges;
	}

	private readonly Action mOnBuyChargesPress;

	private GameObject mMonsterPicture;

	private TextMesh mHeaderText;

	private GuiButton mBuyBtn;

	private GameObject mGemIcon;

	private TextMesh mGemPrice;

	private TextMesh mChargesText;

	private TextMesh mChargesTimeText;

	/// <summary>
	/// This is a sentinel value, so the first real count always writes the charges text.
	/// </summary>
	private int mDisplayedCharges = -1;
}
