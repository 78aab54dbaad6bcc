/*
 * Uses the same layout as the plain notification, but with a blue button carrying a fixed price
 * label and an added close button in the top-right corner. Accept disables the popup and then runs
 * the optional callback. Close only disables it, without running the callback.
 */
using System;
using UnityEngine;

public class PackDealEndConfirmation : GuiPopup
{
	protected override string popupName
	{
		get
		{
			return "Notification";
		}
	}

	public PackDealEndConfirmation(Camera iGuiCamera, string iText, Action iOnPressedOk) : base(iGuiCamera)
	{
		this.mOnPressedOk = iOnPressedOk;
		base.CreateBackground(null);
		base.CreateCloseButton();
		this.mMessageText = base.CreateTextMesh(null);
		this.mMessageText.anchor = TextAnchor.MiddleCenter;
		this.mMessageText.transform.localScale = Vector3.one * 0.024f;
		this.mMessageText.text = iText;
		// The button label is a fixed literal and is not looked up through TextManager.
		this.mAcceptButton = new GuiComplexButton(this.mRoot, ButtonTexture.Blue, new ButtonConstructionElement[]
		{
			new TextElement("0.99$")
		}, 0.012f);
		this.UpdateGuiPositions();
	}

	public override void UpdateGuiPositions()
	{
		base.UpdateGuiPositions();
		Vector3 lLowerLeft = this.mGuiCamera.ViewportToWorldPoint(new Vector3(0f, 0f, 0f));
		Vector3 lUpperRight = this.mGuiCamera.ViewportToWorldPoint(new Vector3(1f, 1f, 0f));
		float lWidth = Mathf.Abs(lLowerLeft.x - lUpperRight.x);
		Vector2 lBackplateSize = new Vector2(lWidth, Mathf.Abs(lLowerLeft.y - lUpperRight.y) * 0.3f);
		this.mBackplate.transform.position = lBackplateSize * 0.5f;
		this.mBackplate.transform.position += new Vector3(0f, 0f, -0.5f);
		this.mBackplateMeshFilter.mesh = GenerateBackplateMesh(lBackplateSize);
		this.mAcceptButton.position = new Vector3(0f, -lBackplateSize.y * 0.5f, -0.6f);
		Vector3 lCloseInset = new Vector3(-0.02f, -0.03f, 0f) * this.mScale;
		// The close button's extents keep it inside the top-right corner, and the inset scaled by
		// mScale pulls it further in.
		this.mCloseButton.position = new Vector3(lBackplateSize.x * 0.5f, lBackplateSize.y * 0.5f, -0.6f) - new Vector3(this.mCloseButton.bounds.extents.x, this.mCloseButton.bounds.extents.y, 0f) + lCloseInset;
		this.mMessageText.transform.position = new Vector3(0f, 0f, -0.6f);
		Bounds bounds = this.mMessageText.GetComponent<MeshRenderer>().bounds;
		// The message is shrunk to the backplate width minus 0.1, as in the plain notification
		// popup.
		if (Mathf.Abs(bounds.size.x) > 0f)
		{
			if (bounds.size.x > lBackplateSize.x - 0.1f)
			{
				float lShrink = (lBackplateSize.x - 0.1f) / bounds.size.x;
				this.mMessageText.transform.localScale *= lShrink;
			}
		}
	}

	protected override void OnInputClick(Ray iTouchRay)
	{
		if (this.mAcceptButton.Raycast(iTouchRay))
		{
			this.Disable();
			if (this.mOnPressedOk != null)
			{
				this.mOnPressedOk();
			}
		}
		// This test is independent of the accept test. A ray hitting both buttons calls Disable
		// twice and still runs the accept callback.
		if (this.mCloseButton.Raycast(iTouchRay))
		{
			this.Disable();
		}
	}

	private readonly Action mOnPressedOk;

	private TextMesh mButtonText;

	private TextMesh mHeaderText;

	private TextMesh mMessageText;

	private GuiComplexButton mAcceptButton;
}
