/*
 * Builds and animates one row of UI objects for a challenge: a round icon on the left, a backplate
 * with upper and lower borders, a centered description, and a progress text on the right that a
 * pick-up or skip button can take over. The constructor creates every child under a new root, lays
 * them out once through UpdateGuiPosition, and sets the fade values to 0 or 1. Update, called each
 * frame with the elapsed time, drives the appearance fade, the button fades and the progress fill.
 * The fill switches the row into completed mode when it reaches 1. AnimateKey only works if the
 * key was prepared in the constructor; it freezes the fill and plays the key glow instead.
 */
using System;
using UnityEngine;

public class GuiChallengeDisplay
{
    private const float Width = 0.73f;
    private const float Height = 0.145f;

    private const float AppearanceAnimationLength = 0.7f;
    private const float Scale = 1f;
    private const float IconScale = 0.21f;

    /// <summary>
    /// These are shared by all instances and loaded lazily, so later displays reuse the same curve
    /// and texture objects.
    /// </summary>
    private static AnimationCurve mIconScaleAnimation = null;
    private static AnimationCurve mKeyGlowAnimationCurve = null;
    private static Texture2D mKeyTexture = null;

    private readonly Challenge mChallenge;
    private GameObject mRoot;
    private GameObject mIconBackpalte;
    private MeshRenderer mIconRenderer;
    private GameObject mUpperBorder;
    private GameObject mLowerBorder;
    private MeshRenderer mUpperBorderRenderer;
    private MeshRenderer mLowerBorderRenderer;
    private TextMeshShadow mDescription;
    private TextMeshShadow mProgressionText;
    private GameObject mBackpalte;
    private MeshRenderer mBackpalteRenderer;

    /// <summary>
    /// The fade and progress fields start at 0.0001 rather than 0. That way the constructor's first
    /// assignment of 0 or 1 passes each setter's change check and actually pushes the value to the
    /// renderers. With a start of 0, assigning 0 would be skipped.
    /// </summary>
    private float mChallengeProgress = 0.0001f;
    private float mAnimateAppearanceTime;
    private float mIconAppearanceAnimation = 0.0001f;
    private float mIconTransparency = 0.0001f;
    private float mBackpalteGroupTransparency = 0.0001f;
    private float mTextTransparency = 0.0001f;
    private bool mChallengeCompleted;

    /// <summary>
    /// This is set from the constructor argument. AnimateKey refuses to run without it, because the
    /// glow object and the pick-up button exist only in that case.
    /// </summary>
    private bool mKeyOnCompletionPrepared;
    private float mIconScale;
    private GameObject mKeyGlowBackpalte;
    private MeshRenderer mKeyGlowRenderer;
    private float mKeyGlowAnimation;
    private bool mAnimateKeyGlow;
    /// <summary>
    /// This becomes true once AnimateKey has run. From then on Update stops advancing the progress
    /// fill and advances the glow instead.
    /// </summary>
    private bool mActiveKeyAnimation;

    private GuiComplexButton mPickUpButton;
    private bool mPickUpButtonEnabled;
    private GuiComplexButton mSkipButton;

    public GuiChallengeDisplay(GameObject iRoot, Challenge iChallenge, bool iAnimateAppearance = false, bool iPreparedKeyOnCompletion = false)
    {
        mChallenge = iChallenge;

        if (mIconScaleAnimation == null)
        {
            mIconScaleAnimation = CurveConfig.LoadCurveConfig("Gui/Prorotype/Challange Display/Challange Display IconAnimation");
        }
        if (mKeyGlowAnimationCurve == null)
        {
            mKeyGlowAnimationCurve = CurveConfig.LoadCurveConfig("Gui/Prorotype/Challange Display/Challange Display KeyGlowAnimation");
        }

        mRoot = CreateRoot(iRoot);
        mIconBackpalte = ResourceUtils.AssemblePlaneGOFromTexture("Gui/Prorotype/Challange Display/Challange Display IconBackpalte", ResourceUtils.MaterialType.GuiCircleAlpha, "Gui Challange Icon Backplate");
        mIconBackpalte.layer = 5;
        mIconBackpalte.transform.parent = mRoot.transform;
        mIconBackpalte.transform.localScale *= IconScale;
        mIconRenderer = mIconBackpalte.GetComponent<MeshRenderer>();

        mBackpalte = ResourceUtils.AssemblePlaneGOFromTexture("Gui/Prorotype/Challange Display/Challange Display BackplateMask", ResourceUtils.MaterialType.GuiAlpha, "Gui Challange Backplate");
        mBackpalte.layer = 5;
        mBackpalte.transform.parent = mRoot.transform;
        // UpdateGuiPosition later overwrites this scale with the row's width and height.
        mBackpalte.transform.localScale = Vector3.one * IconScale * Scale;
        mBackpalteRenderer = mBackpalte.GetComponent<MeshRenderer>();

        mUpperBorder = CreateBorderObject(mRoot, out mUpperBorderRenderer);
        mLowerBorder = CreateBorderObject(mRoot, out mLowerBorderRenderer);

        mDescription = new TextMeshShadow("Gui/Font/GOTHICB HiRes");
        mDescription.text = TextManager.GetText(iChallenge.descriptionKey);
        mDescription.alignment = TextAlignment.Center;
        mDescription.anchor = TextAnchor.MiddleCenter;
        mDescription.parent = mRoot.transform;
        mDescription.localScale *= 0.007f;
        mDescription.layer = 5;
        mDescription.lineSpacing = 0.75f;

        mProgressionText = new TextMeshShadow("Gui/Font/GOTHICB HiRes");
        mProgressionText.text = iChallenge.valueText;
        mProgressionText.alignment = TextAlignment.Center;
        mProgressionText.anchor = TextAnchor.MiddleCenter;
        mProgressionText.parent = mRoot.transform;
        mProgressionText.localScale *= 0.009f;
        mProgressionText.layer = 5;
        mProgressionText.lineSpacing = 0.75f;

        if (iPreparedKeyOnCompletion)
        {
            mKeyGlowBackpalte = ResourceUtils.AssemblePlaneGOFromTexture("Gui/Prorotype/Challange Display/Distance Display Key Glow", ResourceUtils.MaterialType.GuiAlpha, "Gui Challange Key Glow");
            mKeyGlowBackpalte.layer = 5;
            mKeyGlowBackpalte.transform.parent = mRoot.transform;
            mKeyGlowBackpalte.transform.localScale *= 0.14f;
            // The glow starts hidden. The keyGlowAnimation setter turns it on once the curve gives
            // an alpha above 0.01.
            mKeyGlowBackpalte.SetActive(false);
            mKeyGlowRenderer = mKeyGlowBackpalte.GetComponent<MeshRenderer>();

            mPickUpButton = new GuiComplexButton(mRoot, ButtonTexture.Green, 0.12f, true, new ButtonConstructionElement[]
            {
                new TextElement(TextManager.GetText("Button_PICKCHALLANGE"))
            }, 0.012f);
            // The field is set to true and then the property to false, so the setter passes its
            // change check. The button really gets disabled and the progress text is shown.
            mPickUpButtonEnabled = true;
            pickUpButtonEnabled = false;
        }

        // Layout must run before the fades below. It also shrinks the description to fit, using
        // the text bounds set above.
        UpdateGuiPosition();

        if (iAnimateAppearance)
        {
            iconAppearanceAnimation = 0;
            backpalteGroupTransparency = 0;
            textTransparency = 0;
        }
        else
        {
            iconAppearanceAnimation = 1;
            backpalteGroupTransparency = 1;
            textTransparency = 1;
        }

        mKeyOnCompletionPrepared = iPreparedKeyOnCompletion;
        // While this flag is set, Update raises all three fade values from 0 toward 1.
        animateAppearance = iAnimateAppearance;
    }

    public Vector3 localPosition
    {
        get { return mRoot.transform.localPosition; }
        set { mRoot.transform.localPosition = value; }
    }

    public Bounds bounds
    {
        // These are the world-space bounds of the backplate renderer, which spans the row.
        get { return mBackpalteRenderer.bounds; }
    }

    public bool fadeOutOverride { get; set; }
    public bool animateAppearance { get; private set; }

    public float iconTransparency
    {
        get { return mIconTransparency; }
        set
        {
            var lTransparency = Mathf.Clamp01(value);
            if (mIconTransparency == lTransparency)
            {
                return;
            }
            mIconTransparency = lTransparency;
            mIconRenderer.material.SetFloat("_Alpha", value);
        }
    }

    public float textTransparency
    {
        get { return mTextTransparency; }
        set
        {
            var lTransparency = Mathf.Clamp01(value);
            // Values closer than 0.0001 count as unchanged, so repeated equal assignments from
            // Update skip the alpha writes.
            if (Math.Abs(lTransparency - mTextTransparency) < 0.0001f)
            {
                return;
            }
            mTextTransparency = lTransparency;

            mDescription.alpha = lTransparency;
            mProgressionText.alpha = lTransparency;
        }
    }

    public float backpalteGroupTransparency
    {
        get { return mBackpalteGroupTransparency; }
        set
        {
            var lTransparency = Mathf.Clamp01(value);
            if (Math.Abs(mBackpalteGroupTransparency - lTransparency) < 0.0001f)
            {
                return;
            }
            mBackpalteGroupTransparency = lTransparency;

            // The backplate and both borders share one alpha, so they fade as a group. Update also
            // caps the skip button's opacity at this value.
            mBackpalteRenderer.material.SetFloat("_Alpha", lTransparency);
            mUpperBorderRenderer.material.SetFloat("_Alpha", lTransparency);
            mLowerBorderRenderer.material.SetFloat("_Alpha", lTransparency);
        }
    }

    public bool keyAnimated
    {
        get { return mActiveKeyAnimation; }
    }

    public void DisplaySkipButton()
    {
        // A completed challenge gets no skip button; the error is logged instead.
        if (mChallenge.completed)
        {
            Debug.LogError("Challenge Display: Unable to create skip button, challenge is completed");
            return;
        }
        mSkipButton = new GuiComplexButton(mRoot, ButtonTexture.Green, 0.12f, true, new ButtonConstructionElement[]
        {
            new IconElement(IconElement.IconType.Skip),
            new IconElement(IconElement.IconType.Movie)
        }, 0.012f);
        // The button starts invisible. Update fades it in at 1.5 per second and hides the progress
        // text once it passes 0.9.
        mSkipButton.transparency = 0;
        UpdateGuiPosition();
    }

    public void DisableSkipButton()
    {
        if (mSkipButton == null)
        {
            return;
        }
        mSkipButton.Destroy();
        mSkipButton = null;
        // The progress text shares the skip button's spot and is shown again unless the pick-up
        // button holds it.
        mProgressionText.enable = !mPickUpButtonEnabled;
        UpdateGuiPosition();
    }

    private static Texture2D keyIconTexture
    {
        get
        {
            if (mKeyTexture == null)
            {
                // The texture is loaded on first access and cached for all displays. AnimateKey
                // swaps it onto the icon material.
                mKeyTexture = Resources.Load("Gui/Prorotype/Challange Display/Challange Display Icon Key") as Texture2D;
            }
            return mKeyTexture;
        }
    }

    private float iconAppearanceAnimation
    {
        get { return mIconAppearanceAnimation; }
        set
        {
            var lTransparency = Mathf.Clamp01(value);
            if (Math.Abs(lTransparency - mIconAppearanceAnimation) < 0.0001f)
            {
                return;
            }
            mIconAppearanceAnimation = lTransparency;

            // One value drives both the scale, through the loaded curve, and the opacity, at 1.5
            // times the value. The icon is therefore fully opaque at 2/3 of the animation, about
            // 0.47 s into the 0.7 s fade, while its scale still follows the curve.
            iconScale = mIconScaleAnimation.Evaluate(lTransparency);
            iconTransparency = lTransparency * 1.5f;
        }
    }

    private float keyGlowAnimation
    {
        get { return mKeyGlowAnimation; }
        set
        {
            if (value == mKeyGlowAnimation)
            {
                return;
            }
            mKeyGlowAnimation = value;
            // Without a prepared key there is no glow object, so the value is stored but nothing
            // is drawn.
            if (mKeyGlowRenderer == null)
            {
                return;
            }

            var lGlowTransparency = mKeyGlowAnimationCurve.Evaluate(value);
            mKeyGlowBackpalte.SetActive(lGlowTransparency > 0.01f);

            mKeyGlowRenderer.material.SetFloat("_Alpha", lGlowTransparency);
            // The glow grows linearly with the animation value: at 0.5 the scale is 0.16 × 1.3 =
            // 0.208, and at 1 it is 0.256. The curve alone sets the alpha. The value keeps rising
            // for as long as Update runs in key mode.
            var lGlowScaleAnimation = 1f + value * 0.6f;
            mKeyGlowBackpalte.transform.localScale = Vector3.one * 0.16f * lGlowScaleAnimation;
        }
    }

    private float iconScale
    {
        get { return mIconScale; }
        set
        {
            if (mIconScale == value)
            {
                return;
            }
            mIconScale = value;
            // The curve value multiplies the base icon size, so a curve value of 1 gives the icon
            // scale of 0.21.
            mIconBackpalte.transform.localScale = Vector3.one * IconScale * Scale * value;
        }
    }

    private float challengeProgress
    {
        get { return mChallengeProgress; }
        set
        {
            if (mChallengeProgress == value)
            {
                return;
            }
            mChallengeProgress = value;
            // Reaching 1 switches completed mode on; falling back below 1 switches it off again.
            challengeCompletedMode = mChallengeProgress >= 1f;

            // The mask value on the icon material tracks the fill, so the icon shows how far the
            // challenge has progressed.
            mIconRenderer.material.SetFloat("_Mask", value);
        }
    }

    private bool challengeCompletedMode
    {
        get { return mChallengeCompleted; }
        set
        {
            // Because of the change check, colors and the button are touched only when the mode
            // flips, not on every progress step.
            if (value == mChallengeCompleted)
            {
                return;
            }
            mChallengeCompleted = value;

            Color lColor;
            if (value)
            {
                lColor = (Color)new Color32(135, 255, 0, 255);
            }
            else
            {
                lColor = Color.white;
            }

            mDescription.color = lColor;
            mProgressionText.color = lColor;

            mUpperBorderRenderer.material.SetColor("_Color", lColor);
            mLowerBorderRenderer.material.SetColor("_Color", lColor);

            // Completion shows the pick-up button in place of the progress text. Without a
            // prepared key the setter does nothing.
            pickUpButtonEnabled = value;
        }
    }

    public bool pickUpButtonEnabled
    {
        get { return mPickUpButtonEnabled; }
        set
        {
            // Without a pick-up button the flag stays as it is, so the progress text is never
            // hidden through this path.
            if (mPickUpButton == null)
            {
                return;
            }
            if (value == mPickUpButtonEnabled)
            {
                return;
            }
            mPickUpButtonEnabled = value;
            mPickUpButton.enabled = value;
            mProgressionText.enable = !value;

            if (value)
            {
                // A newly enabled button starts invisible. Update then raises its transparency by
                // the frame time, fading it in over about a second.
                mPickUpButton.transparency = 0;
            }
        }
    }

    public bool isComplete
    {
        get { return mChallenge.completed; }
    }

    public bool isCanBeSkipped
    {
        get { return mChallenge.isCanBeSkipped; }
    }

    public void Update(float iDeltaTime)
    {
        if (animateAppearance)
        {
            mAnimateAppearanceTime += iDeltaTime;
            // Example: after 0.35 s the ratio is 0.5. Beyond 0.7 s it exceeds 1, and each setter
            // clamps it to 1.
            var lAnimationTransparency = mAnimateAppearanceTime / AppearanceAnimationLength;

            iconAppearanceAnimation = lAnimationTransparency;
            backpalteGroupTransparency = lAnimationTransparency;
            textTransparency = lAnimationTransparency;

            // The flag stays on 0.21 s past the end. During that time the values are clamped at 1,
            // and the setters skip them as unchanged.
            if (mAnimateAppearanceTime > AppearanceAnimationLength + 0.21000001f)
            {
                animateAppearance = false;
            }
        }

        if ((pickUpButtonEnabled) && (mPickUpButton != null))
        {
            mPickUpButton.transparency += iDeltaTime;
        }
        if (mSkipButton != null)
        {
            mSkipButton.transparency += iDeltaTime * 1.5f;
            if ((mProgressionText.enable) && (mSkipButton.transparency > 0.9f))
            {
                mProgressionText.enable = false;
            }
            // The clamp keeps the skip button no more opaque than the backplate group, so it
            // cannot show before the row has faded in.
            mSkipButton.transparency = Mathf.Clamp(mSkipButton.transparency, 0, backpalteGroupTransparency);
        }

        if (mActiveKeyAnimation == false)
        {
            // The fill rises at 0.75 per second and never passes the challenge's completion; for
            // example, going from 0 to a completion of 0.6 takes 0.8 s. If completion is lower
            // than the current fill, the clamp drops the fill to it at once.
            challengeProgress = Mathf.Clamp(challengeProgress + iDeltaTime * 0.75f, 0, mChallenge.completion);
        }
        else if (mAnimateKeyGlow)
        {
            // In key mode the glow advances at 2 per second and reaches 1 after 0.5 s, while the
            // fill stays frozen.
            keyGlowAnimation += iDeltaTime * 2f;
        }
    }

    public void Destroy()
    {
        // Destroying the root also destroys every child GameObject parented to it.
        UnityEngine.Object.Destroy(mRoot);
    }

    public bool RaycastPickUpButton(Ray iRay)
    {
        // A hidden pick-up button never reports a hit.
        if ((mPickUpButton == null) || (pickUpButtonEnabled == false))
        {
            return false;
        }
        return mPickUpButton.Raycast(iRay);
    }

    public bool RaycastSkipButton(Ray iRay)
    {
        if (mSkipButton == null)
        {
            return false;
        }
        return mSkipButton.Raycast(iRay);
    }

    public void AnimateKey(out Vector3 outStartKeyPosition)
    {
        // The icon position is written before the check, so the caller receives a start point even
        // when the call fails.
        outStartKeyPosition = mIconBackpalte.transform.position;
        if (!mKeyOnCompletionPrepared)
        {
            Debug.LogError("Challenge Display: Unable to animate key, key wasn't prepared in constructor.");
            return;
        }

        mIconRenderer.material.SetTexture("_MainTex", keyIconTexture);
        mAnimateKeyGlow = true;

        // Hiding the button before key mode starts also brings the progress text back.
        pickUpButtonEnabled = false;

        // From here on Update stops filling the progress and runs the glow instead. keyAnimated
        // reports this flag.
        mActiveKeyAnimation = true;
    }

    private void UpdateGuiPosition()
    {
        // The icon sits at the row's left edge, x = -0.365. The progress text and the buttons sit
        // at the right edge, x = 0.365.
        mIconBackpalte.transform.localPosition = new Vector3(0f - Width / 2f, 0f, 0.01f);

        if (mKeyGlowBackpalte != null)
        {
            // The glow sits on the icon, with a z offset of -0.01 from it.
            mKeyGlowBackpalte.transform.localPosition = mIconBackpalte.transform.localPosition + new Vector3(0f, 0f, -0.01f);
        }

        mUpperBorder.transform.localPosition = new Vector3(0, Height / 2f, 0.01f);
        mLowerBorder.transform.localPosition = new Vector3(0, -Height / 2f, 0.01f);

        mUpperBorder.transform.localScale = new Vector3(0.88f, mUpperBorder.transform.localScale.y, mUpperBorder.transform.localScale.z);
        mLowerBorder.transform.localScale = new Vector3(0.88f, mUpperBorder.transform.localScale.y, mUpperBorder.transform.localScale.z);

        mBackpalte.transform.localPosition = new Vector3(0.013f, 0, 0.03f);
        mBackpalte.transform.localScale = new Vector3(Width, Scale, Height);

        mProgressionText.localPosition = new Vector3(Width / 2f, 0, 0);

        mDescription.localPosition = new Vector3(0.01f, 0, 0);

        // This is the space left for half the description: the gap between the description center
        // and the progress text center, minus half the progress text width and a 0.015 margin.
        // Example: with a progress extent of 0.05, the limit is 0.365 - 0.01 - 0.05 - 0.015 =
        // 0.29, and a description extent of 0.4 is scaled by 0.725.
        var lMaxWidth = mProgressionText.localPosition.x - mDescription.localPosition.x - mProgressionText.bounds.extents.x - 0.015f;
        var lBoundsX = mDescription.bounds.extents.x;
        if (lBoundsX > lMaxWidth)
        {
            // The description can only shrink. Once the text fits, later calls leave its scale
            // alone, and it is never enlarged again.
            var lScale = lMaxWidth / lBoundsX;
            mDescription.localScale *= lScale;
        }

        if (mPickUpButton != null)
        {
            mPickUpButton.localPosition = new Vector3(Width / 2f, 0f, 0f);
        }
        if (mSkipButton != null)
        {
            // The skip button shares the pick-up button's spot, offset by -0.01 in z.
            mSkipButton.localPosition = new Vector3(Width / 2f, 0f, -0.01f);
        }
    }

    /// <summary>
    /// Both borders are made here with the same texture and size; the caller positions them as
    /// upper or lower.
    /// </summary>
    private GameObject CreateBorderObject(GameObject iRoot, out MeshRenderer iUpperBorderRenderer)
    {
        var lBorder = ResourceUtils.AssemblePlaneGOFromTexture("Gui/Prorotype/Challange Display/Challange Display Border", ResourceUtils.MaterialType.GuiColorAlpha, "Gui Challange Border");
        lBorder.layer = 5;
        lBorder.transform.parent = iRoot.transform;
        lBorder.transform.localScale *= 0.01f;
        iUpperBorderRenderer = lBorder.GetComponent<MeshRenderer>();
        return lBorder;
    }

    /// <summary>
    /// This creates a new empty GameObject under the given parent, and every display part is then
    /// attached to it.
    /// </summary>
    private GameObject CreateRoot(GameObject iRoot)
    {
        return new GameObject("Gui Challange Display")
        {
            transform =
            {
                parent = iRoot.transform,
            }
        };
    }
}
