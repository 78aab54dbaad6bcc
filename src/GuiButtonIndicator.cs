/*
 * Shows a small badge, a backplate plus a text mesh, with a recurring pulse effect under a given
 * root. Update must be called each frame with the elapsed time. It starts a pulse every
 * PulseFrequency seconds and drives a normalized pulseAnimation value from 0 to 1 over
 * PulseAnimationDuration. That setter animates the pulse's alpha and scale, the backplate and text
 * scale, and a wobble of the text. The two loaded curves are static: the first instance loads them
 * and every later instance shares them.
 */
using UnityEngine;

/*
This class initializes the gui elements for the button sale indicator
*/
public class GuiButtonIndicator
{
    private const float DefaultScale = 1F;
    private const float PulseAnimationDuration = 0.9F;
    private const string BackplateTextureLocation = "Gui/Prorotype/Buttons/Button_Indicator_Backplate";
    // Manages when gui is ready to animate again
    private const float PulseFrequency = 2.5F;
    // Animations of the pulse transparency and of the backplate scale
    private static AnimationCurve mPulseTransparencyAnimation;
    private static AnimationCurve mBackplateScaleAnimation;
    private static readonly AnimationCurve mAngleAnimation = new AnimationCurve(new[]
    {
        new Keyframe(0, 0),
        new Keyframe(0.25F, 1),
        new Keyframe(0.5F, 0),
        new Keyframe(0.75F, -1),
        new Keyframe(1, 0)
    });


    private readonly float mScale;
    private GameObject mRoot;
    private GameObject mBackplate;
    private TextMeshShadow mText;
    private GameObject mPulse;
    private int mDisplayedInt;
    private float mPulseAnimation;
    private MeshRenderer mPulseRenderer;
    private bool mPulseAnimationActive;
    private float mPulseAnimationTime;
    private bool mEnabled = true;
    private bool mPulseEnabled = true;
    /// <summary>
    /// Starting at PulseFrequency makes the first Update call begin a pulse at once.
    /// </summary>
    private float mTimeSinceLastPulse = PulseFrequency;
    private Vector3 mBackplateOriginalScale;
    private Vector3 mTextOriginalScale;
    private Vector3 mTextOriginalEulerAngles;

    //*************************************************************************************************
    public GuiButtonIndicator(GameObject iRoot, float iScale = DefaultScale)
    {
        // Whichever instance is created first loads the curves; later instances skip this.
        if (mPulseTransparencyAnimation == null)
        {
            mPulseTransparencyAnimation = CurveConfig.LoadCurveConfig("Gui/Prorotype/Buttons/Animations/Indicator_PulseTransparency");
        }
        if (mBackplateScaleAnimation == null)
        {
            mBackplateScaleAnimation = CurveConfig.LoadCurveConfig("Gui/Prorotype/Buttons/Animations/Indicator_BackplateScale");
        }
        // Must be set before LoadBackplate and LoadTextMesh, which both read mScale.
        mScale = iScale;
        mRoot = CreateRoot(iRoot);
        mBackplate = LoadBackplate(mRoot);
        // The original scales and angles are captured here, before any pulse, as the bases that
        // pulseAnimation multiplies and offsets.
        mBackplateOriginalScale = mBackplate.transform.localScale;
        mText = LoadTextMesh(mRoot);
        mTextOriginalScale = mText.localScale;
        mTextOriginalEulerAngles = mText.localEulerAngles;
        // mDisplayedInt is still 0, so assigning displayedInt = 0 later returns early and "!"
        // stays on screen.
        mText.text = "!";

        //Pulse Effect
        mPulse = ResourceUtils.AssemblePlaneGOFromTexture("Gui/Prorotype/Buttons/Button_Indicator_Pulse",
                                                                  ResourceUtils.MaterialType.GuiAlpha, "Indicator Pulse FX");
        mPulse.transform.parent = mRoot.transform;
        mPulse.transform.localPosition = new Vector3(0, 0, 0.01F);
        mPulse.layer = 5;
        // The pulse setter's own scale formula overwrites this once a pulse runs.
        mPulse.transform.localScale = Vector3.one * 0.15F * iScale;
        mPulseRenderer = mPulse.GetComponent<MeshRenderer>();
        // mPulseEnabled starts true, so this assignment passes the equality check and deactivates
        // the pulse object.
        pulseEnabled = false;
    }

    //*************************************************************************************************
    public bool enabled
    {
        get { return mEnabled; }
        set
        {
            if (value == mEnabled)
            {
                return;
            }

            mEnabled = value;
            mBackplate.SetActive(value);
            mText.enable = value;
            // Deactivating the root also hides the pulse object and any other children.
            mRoot.SetActive(value);
        }
    }

    //*************************************************************************************************
    public int displayedInt
    {
        get { return mDisplayedInt; }
        set
        {
            if (value == mDisplayedInt)
            {
                return;
            }

            mDisplayedInt = value;
            mText.text = value.ToString();
        }
    }

    //*************************************************************************************************
    public Vector3 position
    {
        get { return mRoot.transform.position; }
        set { mRoot.transform.position = value; }
    }

    //*************************************************************************************************
    public Vector3 localPosition
    {
        get { return mRoot.transform.localPosition; }
        set { mRoot.transform.localPosition = value; }
    }

    //*************************************************************************************************
    private float pulseAnimation
    {
        get { return mPulseAnimation; }
        set
        {
            // An unchanged value skips the material write and all transform updates.
            if (mPulseAnimation == value)
            {
                return;
            }
            mPulseAnimation = value;
            mPulseRenderer.material.SetFloat("_Alpha", mPulseTransparencyAnimation.Evaluate(value));
            // Grows from 0.1 at value 0 to 0.1 + 0.05·mScale at value 1. With mScale 1 and value
            // 0.5, the pulse scale is 0.125.
            mPulse.transform.localScale = Vector3.one * (0.1F + (0.05F * mScale * value));
            // The pulse is hidden while the value is 0.02 or less, which includes the reset to 0
            // at the end of each pulse.
            pulseEnabled = value > 0.02F;
            mText.localScale = mTextOriginalScale * mBackplateScaleAnimation.Evaluate(value);
            mBackplate.transform.localScale = mBackplateOriginalScale * mBackplateScaleAnimation.Evaluate(value);
            // One full sine wave over the pulse: +10 degrees at 0.25, 0 at 0.5 and −10 at 0.75.
            // The angle is added to the text's original z angle.
            var lAngle = Mathf.Sin(value * Mathf.PI * 2) * 10;
            mText.localEulerAngles = new Vector3(mTextOriginalEulerAngles.x, mTextOriginalEulerAngles.y, mTextOriginalEulerAngles.z + lAngle);
        }
    }

    //*************************************************************************************************
    private bool pulseEnabled
    {
        get { return mPulseEnabled; }
        set
        {
            if (mPulseEnabled == value)
            {
                return;
            }

            mPulseEnabled = value;
            mPulse.SetActive(value);
        }
    }

    //*************************************************************************************************
    public void Update(float iDeltaTime)
    {
        if (mPulseAnimationActive)
        {
            mPulseAnimationTime += iDeltaTime;
            // Normalizes the elapsed time, so 0.45 s into a 0.9 s pulse gives 0.5. On the last
            // frame the value can pass 1 before the reset below.
            var lAnimationTime = mPulseAnimationTime / PulseAnimationDuration;
            pulseAnimation = lAnimationTime;
            if (mPulseAnimationTime >= PulseAnimationDuration)
            {
                // Applies every curve at its start value and hides the pulse.
                pulseAnimation = 0;
                mPulseAnimationActive = false;
            }
        }

        // Counts from the start of the last pulse, including its own 0.9 s. Pulses therefore start
        // 2.5 s apart, with a 1.6 s pause between them.
        mTimeSinceLastPulse += iDeltaTime;
        if (!mPulseAnimationActive && mTimeSinceLastPulse >= PulseFrequency)
        {
            AnimatePulse();
        }
    }

    //*************************************************************************************************
    public void AnimatePulse()
    {
        // Restarts from the beginning even in the middle of a pulse and restarts the interval
        // count; callers can use it to pulse on demand.
        mPulseAnimationActive = true;
        mPulseAnimationTime = 0;
        mTimeSinceLastPulse = 0;
    }

    //*************************************************************************************************
    private TextMeshShadow LoadTextMesh(GameObject iRoot)
    {
        var lTextMesh = new TextMeshShadow();
        lTextMesh.layer = 5;
        lTextMesh.parent = iRoot.transform;
        lTextMesh.anchor = TextAnchor.MiddleCenter;
        lTextMesh.alignment = TextAlignment.Center;
        lTextMesh.localScale = Vector3.one * 0.013F * mScale;
        // The text sits at z −0.01 and the pulse at +0.01, on opposite sides of the backplate in
        // depth.
        lTextMesh.localPosition = new Vector3(0, 0, -0.01F);
        lTextMesh.text = "0";
        lTextMesh.color = new Color32(255, 255, 255, 200);
        return lTextMesh;
    }

    //*************************************************************************************************
    private GameObject LoadBackplate(GameObject iRoot)
    {
        var lBackplate = ResourceUtils.AssemblePlaneGOFromTexture(BackplateTextureLocation, ResourceUtils.MaterialType.Gui, "Backplate");
        lBackplate.transform.parent = iRoot.transform;
        lBackplate.layer = 5;
        lBackplate.transform.localScale = Vector3.one * 0.0668566F * mScale;
        return lBackplate;
    }

    //*************************************************************************************************
    private GameObject CreateRoot(GameObject iRoot)
    {
        // A separate root lets enabled and position move the backplate, text and pulse together.
        GameObject lRoot = new GameObject("Gui Button Indicator");
        lRoot.layer = 5;
        lRoot.transform.parent = iRoot.transform;
        return lRoot;
    }
}
