/*
 * Builds a popup showing a header, a caller-supplied message and an OK button on a backplate, plus
 * a close button. The constructor creates the pieces through base-class helpers, then places them
 * with UpdateGuiPositions, which derives every position from the GUI camera's viewport. A click on
 * either button disables the popup.
 */
using UnityEngine;

public class ShopPlaceholderPopup : GuiPopup
{
	private GuiButton mOkBtn;
	private TextMesh mButtonText;
	private TextMesh mHeaderText;
	private TextMesh mMessageText;
	
	public ShopPlaceholderPopup(Camera iGuiCamera, string iText) : base(iGuiCamera)
	{		
		CreateBackground();
		CreateCloseButton();
		
		mOkBtn = LoadButton(0.15f, "Gui/Prorotype/Buttons/Button_SmallGreen_Inactive");
		
		mHeaderText = CreateTextMesh("Gui/Font/GOTHICB HiRes");
		// The header shows the popupName override, "Shop Placeholder".
		mHeaderText.text = popupName;
		mHeaderText.anchor = TextAnchor.UpperCenter;
		mHeaderText.transform.localScale = Vector3.one * 0.01349906f;
		
		mMessageText = CreateTextMesh();
		mMessageText.anchor = TextAnchor.MiddleCenter;
		mMessageText.transform.localScale = Vector3.one * 0.02205726f;
		mMessageText.text = iText;
		
		mButtonText = CreateTextMesh("Gui/Font/GOTHICB HiRes");
		mButtonText.anchor = TextAnchor.MiddleCenter;
		mButtonText.transform.localScale = Vector3.one * 0.01370632f;
		mButtonText.text = "OK";
		mButtonText.color = new Color32(83,137,1,255);
		
		// Layout runs only after every mesh exists, because UpdateGuiPositions positions each one.
		UpdateGuiPositions();
	}

	protected override string popupName
	{
		get {return "Shop Placeholder";}
	}
	
	public override void UpdateGuiPositions ()
	{
		base.UpdateGuiPositions();
		
		Vector3 bottomLeft = mGuiCamera.ViewportToWorldPoint(new Vector3(0, 0, 0));
		Vector3 topRight = mGuiCamera.ViewportToWorldPoint(new Vector3(1, 1, 0));
		float width = Mathf.Abs(bottomLeft.x - topRight.x);
		// The backplate spans the full viewport width and 45% of its height in world units; a view
		// 4 units tall gives a backplate 1.8 tall.
		Vector2 backplateDims = new Vector2(width, Mathf.Abs(bottomLeft.y - topRight.y) * 0.45f);
		
		mBackplate.transform.position = backplateDims * 0.5f;
		mBackplate.transform.position += new Vector3(0, 0, -0.5f);
		
		mBackplateMeshFilter.mesh = GenerateBackplateMesh(backplateDims);
		
		Vector3 closeOffset = new Vector3(-0.02f,-0.03f,0) * mScale;
		// The close button sits at the backplate's top-right corner, pulled inward by its own
		// extents plus an offset scaled by mScale.
		mCloseButton.position = new Vector3(backplateDims.x * 0.5f, backplateDims.y * 0.5f, -0.6f) - new Vector3(mCloseButton.bounds.extents.x, mCloseButton.bounds.extents.y,0) + closeOffset;
	
		float textOffsetY = -0.05f * mScale ;
		mHeaderText.transform.position = new Vector3(0, backplateDims.y * 0.5f + textOffsetY, -0.6f);
		
		// The OK button is centred on the backplate's bottom edge, and its label is offset 0.01
		// further along negative z.
		mOkBtn.position = new Vector3(0, -backplateDims.y * 0.5f, -0.6f);
		mButtonText.transform.position = mOkBtn.position + new Vector3(0, 0.005f, -0.01f);
		
		mMessageText.transform.position = new Vector3(0, 0.055f, -0.6f);
	}
	
	protected override void OnInputClick (Ray iTouchRay)
	{
		// Both checks always run, so a ray hitting both buttons calls Disable twice.
		if (mCloseButton.Raycast(iTouchRay)) 
		{
			Disable();
		}
		
		if (mOkBtn.Raycast(iTouchRay)) 
		{
			Disable();
		}
	}
}
