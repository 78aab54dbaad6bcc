/*
 * Draws one label as two TextMesh copies: a base copy and a back copy. The back copy is black and
 * shifted by backOffset, and both are built with the same font, which defaults to a fixed path
 * when none is given. Every setter writes to both copies so they stay in step, while the getters
 * read only the base copy. Position setters apply the offset to the back copy each time they are
 * called.
 */
using UnityEngine;

public class GuiScoreMultiplier
{
    private TextMesh mBaseTextMesh;
    private TextMesh mBackTextMesh;
    private MeshRenderer mBaseMeshRenderer;
    private MeshRenderer mShadowMeshRenderer;

    /// <summary>
    /// The field is public and can be changed. A new value only takes effect the next time
    /// localPosition or position is set.
    /// </summary>
    public Vector3 backOffset = new Vector3(-0.004f, -0.013f, 0.005f);
    /// <summary>
    /// The back copy's opacity as a fraction of the base alpha. At 1.0, the back copy's alpha
    /// follows the base alpha exactly.
    /// </summary>
    readonly float BackAlpha = 1.0f;

    //visibility
    private bool mEnabled = true;

    public GuiScoreMultiplier(string iFountLocation = null)
    {
        if (string.IsNullOrEmpty(iFountLocation))
        {
            mBaseTextMesh = ResourceUtils.CreateTextMesh("Gui/Font/GOTHICB");
            mBackTextMesh = ResourceUtils.CreateTextMesh("Gui/Font/GOTHICB");
        }
        else
        {
            mBaseTextMesh = ResourceUtils.CreateTextMesh(iFountLocation);
            mBackTextMesh = ResourceUtils.CreateTextMesh(iFountLocation);
        }

        mBackTextMesh.color = new Color(0.0f, 0.0f, 0.0f, BackAlpha);

        mBaseMeshRenderer = mBaseTextMesh.GetComponent<MeshRenderer>();
        mShadowMeshRenderer = mBackTextMesh.GetComponent<MeshRenderer>();
    }

    public string text
    {
        set
        {
            mBaseTextMesh.text = value;
            mBackTextMesh.text = value;
        }

        get
        {
            return mBaseTextMesh.text;
        }
    }

    public Bounds bounds
    {
        get
        {
            Bounds boundsAgregate = mBaseMeshRenderer.bounds;
            // Covers both copies, so the result includes the area taken by the offset back copy.
            boundsAgregate.Encapsulate(mShadowMeshRenderer.bounds);
            return boundsAgregate;
        }
    }

    public int layer
    {
        set
        {
            mBaseTextMesh.gameObject.layer = value;
            mBackTextMesh.gameObject.layer = value;
        }
    }
    public Transform parent
    {
        set
        {
            mBaseTextMesh.transform.parent = value;
            mBackTextMesh.transform.parent = value;
        }
    }

    public Vector3 localScale
    {
        set
        {
            mBaseTextMesh.transform.localScale = value;
            mBackTextMesh.transform.localScale = value;
        }

        get
        {
            return mBaseTextMesh.transform.localScale;
        }
    }

    public Vector3 localPosition
    {
        set
        {
            // The renderer lives on the same object as the base TextMesh, so this moves the base
            // label itself. The back copy goes to the same point plus backOffset.
            mBaseMeshRenderer.transform.localPosition = value;
            mBackTextMesh.transform.localPosition = value + backOffset;
        }

        get
        {
            return mBaseMeshRenderer.transform.localPosition;
        }
    }
    public Vector3 position
    {
        set
        {
            mBaseMeshRenderer.transform.position = value;
            // The offset is added in world space here, but in local space in localPosition. The
            // two agree only when the parent is unscaled and unrotated.
            mBackTextMesh.transform.position = value + backOffset;
        }

        get
        {
            return mBaseMeshRenderer.transform.position;
        }
    }

    public float angle
    {
        set
        {

            // Only the z rotation is kept; any x or y rotation is reset to 0.
            mBaseMeshRenderer.transform.localEulerAngles = new Vector3(0, 0, value);
            mBackTextMesh.transform.localEulerAngles = new Vector3(0, 0, value);
        }

        get
        {
            // Unity reports Euler angles in the range 0 to 360, so setting -30 reads back as 330.
            return mBaseMeshRenderer.transform.localEulerAngles.z;
        }
    }

    public TextAlignment alignment
    {
        set
        {
            mBaseTextMesh.alignment = value;
            mBackTextMesh.alignment = value;
        }
    }

    public TextAnchor anchor
    {
        set
        {
            mBaseTextMesh.anchor = value;
            mBackTextMesh.anchor = value;
        }
    }

    public float lineSpacing
    {
        set
        {
            mBaseTextMesh.lineSpacing = value;
            mBackTextMesh.lineSpacing = value;
        }
    }

    public bool enable
    {
        set
        {
            if (mEnabled == value)
            {
                return;
            }
            mEnabled = value;
            mBaseTextMesh.gameObject.SetActive(value);
            mBackTextMesh.gameObject.SetActive(value);
        }
        get
        {
            return mEnabled;
        }
    }

    public float alpha
    {
        set
        {
            mBaseTextMesh.color = new Color(mBaseTextMesh.color.r, mBaseTextMesh.color.g, mBaseTextMesh.color.b, value);
            // The back copy's alpha is BackAlpha times the new value. For example, setting 0.5
            // gives the base 0.5 and the back 0.5 × 1.0.
            mBackTextMesh.color = new Color(mBackTextMesh.color.r, mBackTextMesh.color.g, mBackTextMesh.color.b, BackAlpha * value);
        }
        get
        {
            return mBaseTextMesh.color.a;
        }
    }

    public Color32 color
    {
        set
        {
            // The new colour keeps the current alpha, converted to a byte by truncation. For
            // example, an alpha of 0.5 becomes 127.
            mBaseTextMesh.color = new Color32(value.r, value.g, value.b, (byte)(alpha * 255));
        }
        get
        {
            return mBaseTextMesh.color;
        }
    }

    public Color32 colorBack
    {
        set
        {
            // Alpha here comes from the base copy, not the back copy. The alpha in the passed
            // colour is ignored.
            mBackTextMesh.color = new Color32(value.r, value.g, value.b, (byte)(alpha * 255));
        }
        get
        {
            return mBackTextMesh.color;
        }
    }
}
