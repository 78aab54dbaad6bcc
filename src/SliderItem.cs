/*
 * Serves as the base for rows in a Slider. Each row owns a root object parented under the slider's
 * root on layer 5, and the slider moves it through localPosition. Subclasses report a fixed height
 * used for stacking and react to new widths in ResetSize. A subclass can also return itself from
 * RaycastButton so the slider reports it as clicked.
 */
using UnityEngine;

public abstract class SliderItem : IPositionable
{
    protected const int Layer = 5;

	public SliderItem(GameObject iRoot)
	{
		mRoot = CreateRoot(iRoot);
	}

	public Vector3 localPosition
	{
		set
		{
			mRoot.transform.localPosition = value;
		}
	}

	public abstract float height
	{
		get;
	}

	public Vector3 position
	{
		get
		{
			return mRoot.transform.position;
		}
		set
		{
			mRoot.transform.position = value;
		}
	}
	
	public abstract void ResetSize(float iWidth);

	public virtual void Destroy()
	{
		Object.Destroy(mBackplate);
		Object.Destroy(mRoot);
	}

	public virtual SliderItem RaycastButton(Ray iRay)
	{
		// With the default, the item has no clickable part and Slider.OnInputClick moves on to the
		// next item.
		return null;
	}

	protected TextMesh CreateTextMesh(string iFountLocation = null)
	{
		TextMesh lMesh;

		// A null or empty font path falls back to the default font.
		if (string.IsNullOrEmpty(iFountLocation))
		{
			lMesh = ResourceUtils.CreateTextMesh("Gui/Font/GOTHICB");
		}
		else
		{
			lMesh = ResourceUtils.CreateTextMesh(iFountLocation);
		}

        lMesh.gameObject.layer = Layer;
		lMesh.transform.parent = mRoot.transform;
		// Text scale follows mScale, so a subclass must change mScale before creating text for the
		// new scale to apply.
		lMesh.transform.localScale = Vector3.one * 0.0155f * mScale;
		lMesh.alignment = TextAlignment.Center;
		lMesh.anchor = TextAnchor.MiddleCenter;

		return lMesh;
	}

    private GameObject CreateRoot(GameObject iRoot)
	{
		return new GameObject("Shop Item")
		{
			transform = { parent = iRoot.transform },
			layer = Layer
		};
	}

	public virtual void Update(float iDeltaTime)
	{
		
	}

	protected GameObject mBackplate;
	protected float mScale = 1.0f;
    protected readonly GameObject mRoot;
}
