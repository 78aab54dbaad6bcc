/*
 * Shop placeholder popup with its own name that calls UpdateGuiPositions once the base constructor
 * has finished.
 */
using UnityEngine;

public class ResurrectionTutorialPopup : ShopPlaceholderPopup
{
	protected override string popupName
	{
		get
		{
			return "Resurrection Placeholder";
		}
	}

	public ResurrectionTutorialPopup(Camera iGuiCamera, string iText) : base(iGuiCamera, iText)
	{
		this.UpdateGuiPositions();
	}
}
