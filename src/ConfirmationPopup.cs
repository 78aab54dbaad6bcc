/*
 * Yes/no popup that shows a message from the caller above two green buttons. The constructor
 * builds the parts and lays them out, and UpdateGuiPositions sizes the backplate to the text.
 * Clicking Yes disables the popup and then calls the optional callback, while No only disables it.
 */
using System;
using UnityEngine;

public class ConfirmationPopup : GuiPopup 
{
	private readonly Action mOnPressedOk;
	
	private TextMesh mButtonText;
	private TextMesh mHeaderText;
	private TextMesh mMessageText;
	
	private GuiComplexButton mAcceptButton;
	private GuiComplexButton mDeclineButton;
	
	public ConfirmationPopup(Camera iGuiCamera, string iText, Action iOnPressedOk) : base(iGuiCamera)
	{
		mOnPressedOk = iOnPressedOk;

		CreateBackground(null);
		
		mMessageText = CreateTextMesh(null);
		mMessageText.anchor = TextAnchor.MiddleCenter;
		mMessageText.transform.localScale = Vector3.one * 0.024f;
		mMessageText.text = iText;

		mAcceptButton = new GuiComplexButton(mRoot, ButtonTexture.Green, new[] { new TextElement(TextManager.GetText("Button_YES")) }, 0.012f);
		mDeclineButton = new GuiComplexButton(mRoot, ButtonTexture.Green, new[] { new TextElement(TextManager.GetText("Button_NO")) }, 0.012f);
		
		UpdateGuiPositions();
	}
	
	protected override string popupName
	{
		get
		{
			return "Confirmation";
		}
	}
		
	public override void UpdateGuiPositions()
	{
		base.UpdateGuiPositions();
		
		// Viewport corners (0,0) and (1,1) are mapped to world space so the screen width can be
		// measured in GUI units.
		Vector3 leftScreenBorder = mGuiCamera.ViewportToWorldPoint(new Vector3(0.0f, 0.0f, 0));
		Vector3 rightScreenBorder = mGuiCamera.ViewportToWorldPoint(new Vector3(1.0f, 1.0f, 0));
		float horizontalSize = Mathf.Abs(leftScreenBorder.x - rightScreenBorder.x);

		mMessageText.transform.position = new Vector3(0, 0, -0.6f);
		Bounds textBounds = mMessageText.GetComponent<MeshRenderer>().bounds;
		
		// A zero-width text is left alone. Text wider than the screen width minus 0.1 is scaled
		// down by the ratio, for example width 2.0 and text 2.3 give 1.9 / 2.3 ≈ 0.83, so this
		// step only ever shrinks the text.
		if(Mathf.Abs(textBounds.size.x) > 0.0f)
		{
			if(textBounds.size.x > horizontalSize - 0.1f)
			{
				float ratio = (horizontalSize - 0.1f)/(textBounds.size.x);
				mMessageText.transform.localScale *= ratio;
			}
		}
		
		Bounds bounds = mMessageText.GetComponent<MeshRenderer>().bounds;
		// The backplate height covers the text after any shrinking, plus one button height and a
		// 0.05 margin.
		Vector2 size = new Vector2(horizontalSize, bounds.size.y + mAcceptButton.bounds.size.y + 0.05f);
		
		mBackplate.transform.position = size * 0.5f;
		mBackplate.transform.position += new Vector3(0.0f, 0.0f, -0.5f);
		mBackplateMeshFilter.mesh = GenerateBackplateMesh(size);

		// Both buttons sit on the lower edge, each 27% of the width in from its side.
		float inset = horizontalSize * 0.27f;
		
		mAcceptButton.position = new Vector3(-size.x * 0.5f + inset, -size.y * 0.5f, -0.6f);
		mDeclineButton.position = new Vector3(size.x * 0.5f - inset, -size.y * 0.5f, -0.6f);
	}
	
	protected override void OnInputClick(Ray iTouchRay)
	{
		if(mAcceptButton.Raycast(iTouchRay))
		{
			Disable();
			
			if (mOnPressedOk != null)
			{
				mOnPressedOk();
			}
		}
		
		if(mDeclineButton.Raycast(iTouchRay))
		{
			Disable();
		}
	}
}
