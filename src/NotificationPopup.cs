/*
 * Shows a message on a backplate with a single OK button. Pressing the button disables the popup
 * and then runs the optional callback. The layout gives the backplate the full viewport width and
 * 30% of its height. It centers the message and shrinks it when it is wider than the backplate.
 */
using System;
using UnityEngine;

public class NotificationPopup : GuiPopup
{
	protected override string popupName
	{
		get
		{
			return "Notification";
		}
	}

	/// <summary>
	/// iOnPressedOk may be null, because OnInputClick checks it before calling.
	/// </summary>
	public NotificationPopup(Camera iGuiCamera, string iText, Action iOnPressedOk) : base(iGuiCamera)
	{
		this.mOnPressedOk = iOnPressedOk;
		base.CreateBackground(null);
		this.mMessageText = base.CreateTextMesh(null);
		this.mMessageText.anchor = TextAnchor.MiddleCenter;
		this.mMessageText.transform.localScale = Vector3.one * 0.024f;
		this.mMessageText.text = iText;
		this.mAcceptButton = new GuiComplexButton(this.mRoot, ButtonTexture.Green, new ButtonConstructionElement[]
		{
			new TextElement(TextManager.GetText("Button_OK"))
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
		this.mMessageText.transform.position = new Vector3(0f, 0f, -0.6f);
		Bounds bounds = this.mMessageText.GetComponent<MeshRenderer>().bounds;
		// Empty text has zero width and skips the fit check.
		if (Mathf.Abs(bounds.size.x) > 0f)
		{
			if (bounds.size.x > lBackplateSize.x - 0.1f)
			{
				// This keeps a 0.05 margin on each side. Text 2.2 wide on a 2.0 backplate is
				// scaled by 1.9 / 2.2, about 0.864. Once the text fits, later layout passes leave
				// it unchanged.
				float lShrink = (lBackplateSize.x - 0.1f) / bounds.size.x;
				this.mMessageText.transform.localScale *= lShrink;
			}
		}
	}

	protected override void OnInputClick(Ray iTouchRay)
	{
		if (this.mAcceptButton.Raycast(iTouchRay))
		{
			// The popup is disabled before the callback runs.
			this.Disable();
			if (this.mOnPressedOk != null)
			{
				this.mOnPressedOk();
			}
		}
	}

	private readonly Action mOnPressedOk;

	private TextMesh mButtonText;

	private TextMesh mHeaderText;

	private TextMesh mMessageText;

	private GuiComplexButton mAcceptButton;
}
