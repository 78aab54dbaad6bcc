/*
 * Builds a GUI price element from a resource icon plane and a shadowed number, with both parented
 * under one root object on the GUI layer. The constructor creates the root, loads the icon texture
 * chosen by resource kind and creates the text. It then sets the starting value, optionally pushes
 * an initial alpha to the shader, and pins the text to the icon's lower-right corner. Callers must
 * call Update with the frame delta for AnimateValuePulsation to have any effect. Destroy removes
 * the root object.
 */
using System;
using UnityEngine;

public class GuiPriceIcon
{
    private readonly Resource mResource;

    private GameObject mRoot;
    private GameObject mIconBackplate;
    private TextMeshShadow mTextMesh;
    private MeshRenderer mIconRenderer;

    /// <summary>
    /// Starts above zero so that the constructor's assignment of 0 is not dropped by the equality
    /// check in the transparency setter and actually reaches the material.
    /// </summary>
    private float mTransparency = 0.01f;
    private bool mEnable = true;
    /// <summary>
    /// A value of -1 means nothing has been shown yet, so the first assignment writes the text. If
    /// -1 itself is passed first, the setter returns early and the text stays unset.
    /// </summary>
    private int mDisplayedValue = -1;
    /// <summary>
    /// The text scale recorded at creation; every pulsation frame scales from this value, so the
    /// text never drifts in size.
    /// </summary>
    private Vector3 mTextMeshOriginalScale = Vector3.one;

    public const float DefaultScale = 0.15f;

    /// <summary>
    /// The curve rises from 0 to a peak of 1 at its midpoint and falls back to 0 at the end. Update
    /// multiplies its result by 0.2, so the text peaks at 120% of its size.
    /// </summary>
    private static readonly AnimationCurve mPulsationAnimation = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1.0f), new Keyframe(1.0f, 0));

    private const float PulsationDuration = 0.30f;
    private bool mPulsationAnimationActive = false;
    private float mPulsationAnimationTime = 0.0f;

    public GuiPriceIcon(GameObject iRoot, Resource iResource, int iValue, float iScale = DefaultScale, bool iAlphaShader = false)
    {
        mResource = iResource;
        mRoot = CreateRoot(iRoot);

        // The icon must exist before UpdateGuiPositions runs, because that method reads
        // mIconRenderer through bounds.
        mIconBackplate = LoadIcon(mRoot, iResource, iScale, iAlphaShader, out mIconRenderer);
        mTextMesh = CreateTextMesh(mRoot, iScale, out mTextMeshOriginalScale);
        displayedValue = iValue;

        // We set the transparency to 0.0 to cause a shader variables update in the initial step.
        if (iAlphaShader)
        {
            transparency = 0.0f;
        }

        // The text position is computed only here, so later changes to the icon's scale do not
        // move the text.
        UpdateGuiPositions();
    }

    public bool enable
    {
        set
        {
            if (mEnable == value)
            {
                return;
            }
            mEnable = value;
            mRoot.SetActive(value);
        }

        get
        {
            return mEnable;
        }
    }

    public Bounds bounds
    {
        get
        {
            // These are the icon renderer's world-space bounds; the number's text is not included.
            return mIconRenderer.bounds;
        }
    }

    public Vector3 position
    {
        set
        {
            mRoot.transform.position = value;
        }

        get
        {
            return mRoot.transform.position;
        }
    }

    public Vector3 localPosition
    {
        set { mRoot.transform.localPosition = value; }
        get { return mRoot.transform.localPosition;  }
    }

    public int displayedValue
    {
        set
        {
            if (mDisplayedValue == value)
            {
                return;
            }
            mDisplayedValue = value;

            // Zero is shown as empty text. Use displayedUnformatedValue to show a literal "0".
            if (value != 0)
            {
                mTextMesh.text = value.ToString();
            }
            else
            {
                mTextMesh.text = string.Empty;
            }
        }

        get
        {
            return mDisplayedValue;
        }
    }

    /// <summary>
    /// Shares mDisplayedValue with displayedValue, so switching setters can be skipped. For
    /// example, after displayedValue = 0 leaves the text empty, displayedUnformatedValue = 0
    /// returns early and the text stays empty.
    /// </summary>
    public int displayedUnformatedValue
    {
        set
        {
            if (mDisplayedValue == value)
            {
                return;
            }
            mDisplayedValue = value;
            mTextMesh.text = value.ToString();
        }

        get
        {
            return mDisplayedValue;
        }
    }

    public bool displayedAsUnavailable {
        set {
            if (value)
            {
                // The colour goes through TextMeshShadow.color, which keeps the text's current
                // alpha, so transparency survives this change.
                mTextMesh.color = new Color(0.7f, 0.0f, 0.0f);
            }
            else
            {
                mTextMesh.color = Color.white;
            }
        }
    }


    public float transparency
    {
        set
        {
            // Input is clamped before the comparison, so 1.5 and 1.0 count as the same value and
            // the second call does nothing.
            float newTransparency = Mathf.Clamp01(value);

            if (mTransparency == newTransparency)
            {
                return;
            }

            mTransparency = newTransparency;
            mTextMesh.alpha = newTransparency;
            // Renderer.material gives this renderer its own material instance, so the alpha here
            // does not reach other icons that share the source material.
            mIconRenderer.material.SetFloat("_Alpha", newTransparency);
        }

        get
        {
            return mTransparency;
        }
    }

    public Vector3 scale
    {
        set
        {
            mRoot.transform.localScale = value;
        }

        get
        {
            return mRoot.transform.localScale;
        }
    }

    private bool pulsationAnimationActive
    {
        set
        {
            mPulsationAnimationActive = value;
            // Time resets on both start and stop, so each pulsation runs from the beginning of the
            // curve.
            mPulsationAnimationTime = 0.0f;
        }

        get
        {
            return mPulsationAnimationActive;
        }
    }

    public void Destroy()
    {
        UnityEngine.Object.Destroy(mRoot);
    }

    public Resource resource
    {
        get
        {
            return mResource;
        }
    }

    public void Update(float iDeltaTime)
    {
        if (pulsationAnimationActive)
        {
            mPulsationAnimationTime += iDeltaTime;
            // Progress through the curve is elapsed time divided by 0.3 s. For example, 0.15 s
            // elapsed gives 0.5, the curve gives 1, the factor is 0.2 and the scale becomes 1.2
            // times the original.
            float keyframeFactor = mPulsationAnimationTime / PulsationDuration;
            // Past the end, progress is clamped to 1, where the curve is 0. The last frame
            // therefore restores the original scale exactly before the animation switches off.
            if (keyframeFactor > 1.0f)
            {
                pulsationAnimationActive = false;
                keyframeFactor = 1.0f;
            }

            float factor = mPulsationAnimation.Evaluate(keyframeFactor) * 0.2f;
            mTextMesh.localScale = mTextMeshOriginalScale * (1 + factor);
        }
    }

    // only one animation runs at a time and the animation will finish beforme starting a new.
    public void AnimateValuePulsation()
    {
        if (pulsationAnimationActive)
        {
            return;
        }
        pulsationAnimationActive = true;
    }

    private GameObject LoadIcon(GameObject iRoot, Resource iResource, float iScale, bool iAlphaShader, out MeshRenderer outMeshRenderer)
    {
        // The GuiAlpha material is chosen only when alpha is requested. The transparency setter
        // writes _Alpha on whichever material the icon ends up with.
        GameObject iconBackpalte = ResourceUtils.AssemblePlaneGOFromTexture(GetIconTexture(iResource),
                                                                (iAlphaShader ? ResourceUtils.MaterialType.GuiAlpha :
                                                                                ResourceUtils.MaterialType.Gui),
                                                                "Gui Price Icon Backpalte");
        iconBackpalte.layer = GuiCamera.GuiLayerIdx;
        iconBackpalte.transform.parent = iRoot.transform;
        iconBackpalte.transform.localPosition = Vector3.zero;
        // Multiplies the plane's own scale rather than replacing it, so the texture's proportions
        // set by AssemblePlaneGOFromTexture are kept.
        iconBackpalte.transform.localScale *= iScale;

        outMeshRenderer = iconBackpalte.GetComponent<MeshRenderer>();

        return iconBackpalte;
    }

    private GameObject CreateRoot(GameObject iRoot)
    {
        // The nested initializer sets the parent on the new object's own transform.
        return new GameObject("Gui Price Icon") {
                   layer = GuiCamera.GuiLayerIdx,
                   transform = {
                       parent = iRoot.transform
                   }
               };
    }

    private Texture2D GetIconTexture(Resource iIcon)
    {
        string location = null;
        // Each listed resource kind maps to one texture path. Any other value throws before a
        // texture is loaded.
        switch (iIcon)
        {
            case Resource.Coins:
                location = "Gui/Prorotype/Icons/Icon_Potion_Whiteframe";
                break;
            case Resource.Gems:
                location = "Gui/Prorotype/Icons/Icon_Gem_Whiteframe";
                break;
            case Resource.Keys:
                location = "Gui/Prorotype/Icons/Icon_Key_Whiteframe";
                break;
            case Resource.Magnet:
                location = "Gui/Prorotype/Icons/Resources/ZR2-resource-manget";
                break;
            case Resource.PotionEnchanter:
                location = "Gui/Prorotype/Icons/Resources/ZR2-resource-coinEnchanter";
                break;
            case Resource.Shield:
                location = "Gui/Prorotype/Icons/Resources/ZR2-resource-shield";
                break;
            case Resource.ScoreBoost:
                location = "Gui/Prorotype/Icons/Resources/ZR2-resource-scoreBoost";
                break;
            case Resource.Eye:
                location = "Gui/Prorotype/Icons/Resources/ZR2-resource-eye-t";
                break;
            case Resource.Brain:
                location = "Gui/Prorotype/Icons/Resources/ZR2-resource-brain-t2";
                break;
            default:
                throw new ArgumentOutOfRangeException("iIcon", iIcon, null);
        }

        if (string.IsNullOrEmpty(location))
        {
            Debug.LogError("Price Element: Unable to get icon texture location for " + iIcon);
            return null;
        }

        Texture2D iconTexture = ResourceUtils.LoadTexture(location);
        return iconTexture;
    }

    private TextMeshShadow CreateTextMesh(GameObject iRoot, float iScale, out Vector3 outOriginalScale, string iFontLocation = null)
    {
        TextMeshShadow textMesh = new TextMeshShadow(iFontLocation) {
                                      layer = GuiCamera.GuiLayerIdx,
                                      parent = iRoot.transform,
                                      alignment = TextAlignment.Right,
                                      anchor = TextAnchor.LowerRight
                                  };

        // For example, the default scale of 0.15 gives a text scale of 0.015 on each axis. This is
        // the base that pulsation grows from.
        textMesh.localScale = Vector3.one * 0.1f * iScale;

        outOriginalScale = textMesh.localScale;
        return textMesh;
    }

    private void UpdateGuiPositions()
    {
        // Text.
        Vector2 textOffset = new Vector2(-0.015f, 0.013f);
        // With the text anchored at its lower right, this places the text inside the icon's
        // lower-right corner, nudged 0.015 left and 0.013 up, and set 0.05 apart in depth from the
        // icon.
        mTextMesh.localPosition = new Vector3(
            (bounds.extents.x) + (textOffset.x),
            (-bounds.extents.y) + (textOffset.y),
            -0.05f);
    }
}
