/*
 * Draws one label as two TextMesh copies: a base copy and a black shadow at 0.4 opacity, placed at
 * a fixed offset. Every setter writes to both copies, while the getters read only the base copy.
 * Position setters apply the shadow offset each time. Both copies are separate objects, so Destroy
 * removes each one.
 */
using System;
using UnityEngine;

public class TextMeshShadow
{
    private TextMesh mBaseTextMesh;
    private TextMesh mShadowTextMesh;
    private MeshRenderer mBaseMeshRenderer;
    private MeshRenderer mShadowMeshRenderer;

    /// <summary>
    /// The offset is applied on every position set, in world units for position and in parent-local
    /// units for localPosition.
    /// </summary>
    private readonly Vector3 ShadowOffset = new Vector3(0.002f, -0.005f, 0.005f);
    /// <summary>
    /// Scales the label's alpha to give the shadow's alpha in the alpha setter. The constructor
    /// also uses it as the shadow's starting opacity.
    /// </summary>
    private readonly float ShadowAlpha = 0.4f;

    //visibility
    private bool mEnabled = true;

    public TextMeshShadow(string iFountLocation = null)
    {
        if (string.IsNullOrEmpty(iFountLocation))
        {
            mBaseTextMesh = ResourceUtils.CreateTextMesh("Gui/Font/GOTHICB");
            mShadowTextMesh = ResourceUtils.CreateTextMesh("Gui/Font/GOTHICB");
        }
        else
        {
            mBaseTextMesh = ResourceUtils.CreateTextMesh(iFountLocation);
            mShadowTextMesh = ResourceUtils.CreateTextMesh(iFountLocation);
        }

        // The shadow is coloured once here. The color setter changes only the base copy, so the
        // shadow stays black.
        mShadowTextMesh.color = new Color(0.0f, 0.0f, 0.0f, ShadowAlpha);

        mBaseMeshRenderer = mBaseTextMesh.GetComponent<MeshRenderer>();
        mShadowMeshRenderer = mShadowTextMesh.GetComponent<MeshRenderer>();
    }

    public string text
    {
        set
        {
            mBaseTextMesh.text = value;
            mShadowTextMesh.text = value;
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
            // Covers both copies, so the result includes the shadow's offset area.
            boundsAgregate.Encapsulate(mShadowMeshRenderer.bounds);
            return boundsAgregate;
        }
    }

    public int layer
    {
        set
        {
            mBaseTextMesh.gameObject.layer = value;
            mShadowTextMesh.gameObject.layer = value;
        }
    }
    public Transform parent
    {
        set
        {
            mBaseTextMesh.transform.parent = value;
            mShadowTextMesh.transform.parent = value;
        }
    }
    public Vector3 localScale
    {
        set
        {
            mBaseTextMesh.transform.localScale = value;
            mShadowTextMesh.transform.localScale = value;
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
            mBaseMeshRenderer.transform.localPosition = value;
            // The base renderer shares its object with the base TextMesh, so this moves the base
            // label. The shadow goes to the same point plus the offset.
            mShadowTextMesh.transform.localPosition = value + ShadowOffset;
        }

        get
        {
            return mBaseMeshRenderer.transform.localPosition;
        }
    }
    public Vector3 localEulerAngles
    {
        set
        {
            mBaseMeshRenderer.transform.localEulerAngles = value;
            // Both copies get the same rotation, but the shadow offset is not rotated with them.
            // At large angles the shadow still sits right and below in the parent's axes.
            mShadowTextMesh.transform.localEulerAngles = value;
        }
        get
        {
            return mBaseMeshRenderer.transform.localEulerAngles;
        }
    }

    public Vector3 position
    {
        set
        {
            mBaseMeshRenderer.transform.position = value;
            mShadowTextMesh.transform.position = value + ShadowOffset;
        }

        get
        {
            return mBaseMeshRenderer.transform.position;
        }
    }

    public TextAlignment alignment
    {
        set
        {
            mBaseTextMesh.alignment = value;
            mShadowTextMesh.alignment = value;
        }
    }

    public TextAnchor anchor
    {
        set
        {
            mBaseTextMesh.anchor = value;
            mShadowTextMesh.anchor = value;
        }
    }

    public float lineSpacing
    {
        set
        {
            mBaseTextMesh.lineSpacing = value;
            mShadowTextMesh.lineSpacing = value;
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
            // Both objects are switched on or off together; a repeated value does nothing.
            mBaseTextMesh.gameObject.SetActive(value);
            mShadowTextMesh.gameObject.SetActive(value);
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
            // The shadow fades in proportion to the label. For example, an alpha of 0.5 gives the
            // base 0.5 and the shadow 0.2.
            mShadowTextMesh.color = new Color(mShadowTextMesh.color.r, mShadowTextMesh.color.g, mShadowTextMesh.color.b, ShadowAlpha * value);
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
            // Keeps the current alpha, truncated to a byte. For example, an alpha of 0.5 stores
            // 127.
            mBaseTextMesh.color = new Color32(value.r, value.g, value.b, (byte)(alpha * 255));
        }
        get
        {
            return mBaseTextMesh.color;
        }
    }

    public void Destroy()
    {
        // Each copy is destroyed on its own, because this class has no root object that owns both.
        UnityEngine.Object.Destroy(mBaseTextMesh.gameObject);
        UnityEngine.Object.Destroy(mShadowTextMesh.gameObject);
    }
}
