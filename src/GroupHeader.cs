/*
 * Shows a group name centred on a stretched plane backplate, forming a 0.1-high row of the slider.
 * The constructor creates both parts first and then calls ResetSize, which is what places them, so
 * both must exist before that call.
 */
using UnityEngine;

public class GroupHeader : SliderItem
{
	const string BackplateTextureLocation = "Gui/Prorotype/Shop Gui/GroupHeaderBackplate";
	public GroupHeader(GameObject iRoot, float iWidth, string iGroupName)
		: base(iRoot)
	{
		mBackplate = CreateBackplate(mRoot);
		mGroupText = CreateTextMesh();
		mGroupText.text = iGroupName;
		// Replaces the scale that CreateTextMesh just set.
		mGroupText.transform.localScale = Vector3.one * 0.0193245f;
		ResetSize(iWidth);
	}

	public override float height
	{
		get
		{
			return 0.1f;
		}
	}

	public override void ResetSize (float iWidth)
	{
		// The backplate and the text share the same centre, half the width across and half the
		// height below the row's top-left origin. The text is set 0.1 nearer on z.
		mBackplate.transform.localScale = new Vector3(iWidth, 0, height);
		mBackplate.transform.localPosition = new Vector3(iWidth * 0.5f, - height * 0.5f, 0);
		mGroupText.transform.localPosition = new Vector3(iWidth * 0.5f, -height * 0.5f, -0.1f);
	}

	private GameObject CreateBackplate(GameObject iRoot)
	{
		GameObject lBackplate = ResourceUtils.AssemblePlaneGOFromTexture(BackplateTextureLocation, ResourceUtils.MaterialType.Gui, "Item Backplate");

		lBackplate.layer = Layer;
		lBackplate.transform.parent = iRoot.transform;
		lBackplate.transform.localPosition = Vector3.zero;
		
		return lBackplate;
	}

	private TextMesh mGroupText;
}
