/*
 * Builds a button variant with a "best value" label above a GuiComplexButton and a corner
 * backplate that carries a discount badge. The constructors pass 0.012f to the base, then create
 * the label, the backplate and the badge text. The badge is parented to the backplate, so it
 * follows it. UpdateBestOfferAnimation must be called each frame with the elapsed time to swing
 * the badge, and CalculateElementPositions places the label and backplate relative to the button.
 */
using UnityEngine;


public class GuiBestValueButton : GuiComplexButton
{
    private const string BestOfferBackplateTextureLocation = "Gui/Prorotype/Buttons/Button_BestOffer_Backplate";

    private TextMesh mBestOfferTextMesh;
    private GameObject mBackplate;
    private Vector3 mOriginalBackplateScale;
    private TextMeshShadow mDiscountTextMesh;
    private float mAnimationTime;

    public GuiBestValueButton(GameObject iRoot, ButtonTexture iBackpalte, ButtonConstructionElement[] iConstructionElements)
        : base(iRoot, iBackpalte, iConstructionElements, 0.012f)
    {
        InitializeBestOfferObjects();
    }

    public GuiBestValueButton(GameObject iRoot, ButtonTexture iBackpalte, float iSize, ButtonConstructionElement[] iConstructionElements)
        : base(iRoot, iBackpalte, iSize, iConstructionElements, 0.012f)
    {
        InitializeBestOfferObjects();
    }

    public GuiBestValueButton(GameObject iRoot, ButtonTexture iBackpalte, float iSize, bool iUseAlphaShader, ButtonConstructionElement[] iConstructionElements)
        : base(iRoot, iBackpalte, iSize, iUseAlphaShader, iConstructionElements, 0.012f)
    {
        InitializeBestOfferObjects();
    }

    private void InitializeBestOfferObjects()
    {
        mBestOfferTextMesh = ResourceUtils.CreateTextMesh("Gui/Font/GOTHICB");
        mBestOfferTextMesh.gameObject.layer = 5;
        mBestOfferTextMesh.transform.parent = mRoot.transform;
        // The label and backplate scales here are fixed; the iSize given to the constructor only
        // reaches the base class.
        mBestOfferTextMesh.transform.localScale = Vector3.one * 0.01f;
        mBestOfferTextMesh.alignment = TextAlignment.Center;
        mBestOfferTextMesh.anchor = TextAnchor.MiddleCenter;
        mBestOfferTextMesh.color = new Color32(254, 213, 75, 255);
        mBestOfferTextMesh.text = TextManager.GetText("Button_BestValueText");

        mBackplate = ResourceUtils.AssemblePlaneGOFromTexture(BestOfferBackplateTextureLocation, ResourceUtils.MaterialType.Gui, "BestValue Backplate");

        mBackplate.transform.parent = mRoot.transform;
        mBackplate.gameObject.layer = 5;
        mBackplate.transform.localScale *= 0.135f;
        mOriginalBackplateScale = mBackplate.transform.localScale;

        mDiscountTextMesh = new TextMeshShadow();
        mDiscountTextMesh.layer = 5;
        mDiscountTextMesh.parent = mBackplate.transform;
        // The badge's local scale and position are in the backplate's space, so the backplate's
        // 0.135 scale multiplies them as well.
        mDiscountTextMesh.localScale = Vector3.one * 0.09f;
        mDiscountTextMesh.alignment = TextAlignment.Center;
        mDiscountTextMesh.anchor = TextAnchor.MiddleCenter;
        mDiscountTextMesh.color = new Color32(255, 255, 255, 255);
        // The badge text is set once here and nothing in this class changes it.
        mDiscountTextMesh.text = "-30%";

        CalculateElementPositions();
    }

    public void UpdateBestOfferAnimation(float iDeltaTime)
    {
        mAnimationTime += iDeltaTime;

        // Swings the yaw between 170 and 190 degrees around a base of 180. At the 1.5 rate, one
        // full swing takes 2π/1.5, about 4.2 seconds of accumulated time.
        var lAngle = 180f + Mathf.Sin(mAnimationTime * 1.5f) * 10;
        // Keeps the x and z angles and rewrites only y each frame.
        mDiscountTextMesh.localEulerAngles = new Vector3(mDiscountTextMesh.localEulerAngles.x, lAngle, mDiscountTextMesh.localEulerAngles.z);
    }

    protected override void CalculateElementPositions()
    {
        base.CalculateElementPositions();

        if (mBestOfferTextMesh != null)
        {
            mBestOfferTextMesh.transform.position = mButton.position + new Vector3(0, mButton.bounds.extents.y + 0.02f, 0);
        }

        if (mBackplate != null)
        {
            // Centers the backplate on the button's top-right corner, pulled 0.01 inward on both
            // axes, and re-seats the badge inside it at the same time.
            mBackplate.transform.position = mButton.position + new Vector3(mButton.bounds.extents.x - 0.01f, mButton.bounds.extents.y - 0.01f, -0.01f);
            mDiscountTextMesh.localPosition = new Vector3(0, 0.1f, 0);
        }
    }
}
