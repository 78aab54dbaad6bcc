/*
 * Builds a shop button that adds a "best offer" caption and a textured backplate to a
 * GuiComplexButton. Both are parented to the base class's mRoot on layer 5. Each constructor
 * passes 0.012f to the base, then creates these extra objects scaled by iPlaqueSize. The
 * CalculateElementPositions override moves the button and its instance elements down to make room,
 * then stacks the caption and backplate above the button's top edge.
 */
using UnityEngine;


public class GuiBestOfferButton : GuiComplexButton
{
    private const string BestOfferBackplateTextureLocation = "Gui/Prorotype/Buttons/Button_BestOffer_BackplateVariant2";

    private TextMeshShadow mBestOfferTextMesh;
    private GameObject mBackplate;
    private Vector3 mOriginalBackplateScale;
    private MeshRenderer mBackplateRenderer;

    public GuiBestOfferButton(GameObject iRoot, ButtonTexture iBackpalte, ButtonConstructionElement[] iConstructionElements, float iPlaqueSize = 1f)
        : base(iRoot, iBackpalte, iConstructionElements, 0.012f)
    {
        InitializeBestOfferObjects(iPlaqueSize);
    }

    public GuiBestOfferButton(GameObject iRoot, ButtonTexture iBackpalte, float iSize, ButtonConstructionElement[] iConstructionElements, float iPlaqueSize = 1f)
        : base(iRoot, iBackpalte, iSize, iConstructionElements, 0.012f)
    {
        InitializeBestOfferObjects(iPlaqueSize);
    }

    public GuiBestOfferButton(GameObject iRoot, ButtonTexture iBackpalte, float iSize, bool iUseAlphaShader, ButtonConstructionElement[] iConstructionElements, float iPlaqueSize = 1f)
        : base(iRoot, iBackpalte, iSize, iUseAlphaShader, iConstructionElements, 0.012f)
    {
        InitializeBestOfferObjects(iPlaqueSize);
    }

    private void InitializeBestOfferObjects(float iSize)
    {
        mBestOfferTextMesh = new TextMeshShadow();
        mBestOfferTextMesh.layer = 5;
        mBestOfferTextMesh.parent = mRoot.transform;
        // The caption and backplate scales both multiply by iSize, so a plaque size of 2 doubles
        // each of them.
        mBestOfferTextMesh.localScale = Vector3.one * 0.0155f * iSize;
        mBestOfferTextMesh.alignment = TextAlignment.Center;
        mBestOfferTextMesh.anchor = TextAnchor.MiddleCenter;
        mBestOfferTextMesh.color = new Color32(254, 213, 75, 255);
        mBestOfferTextMesh.text = TextManager.GetText("Button_BestOfferText");

        mBackplate = ResourceUtils.AssemblePlaneGOFromTexture(BestOfferBackplateTextureLocation, ResourceUtils.MaterialType.Gui, "BestOffer Backplate");

        mBackplate.transform.parent = mRoot.transform;
        mBackplate.gameObject.layer = 5;
        mBackplate.transform.localScale *= 0.1104588f * iSize;
        mBackplateRenderer = mBackplate.GetComponent<MeshRenderer>();
        // Captured after the multiply above, so it holds the scale already adjusted by iSize.
        mOriginalBackplateScale = mBackplate.transform.localScale;

        // Recomputes the layout now that the caption and backplate exist; the null guards in the
        // override skip any of them that are not yet created.
        CalculateElementPositions();
    }

    public void UpdateBestOfferAnimation(float iDeltaTime)
    {
    }

    protected override void CalculateElementPositions()
    {
        base.CalculateElementPositions();

        if (mBackplateRenderer != null)
        {
            // Shifts down by the backplate's world half-height less 0.02. With extents.y of 0.05,
            // the button and every instance element move 0.03 down.
            var lAdjustBy = new Vector3(0, -mBackplateRenderer.bounds.extents.y + 0.02f, 0);

            mButton.localPosition += lAdjustBy;

            foreach (var instance in mInstanceElements)
            {
                instance.adjustedLocalPosition += lAdjustBy;
            }
        }

        if (mBestOfferTextMesh != null)
        {
            // Centers the caption above the button by adding the button's half-height, a 0.01 gap
            // and the caption's own half-height, so the caption's bottom sits 0.01 above the
            // button's top.
            mBestOfferTextMesh.position = mButton.position + new Vector3(0, mButton.bounds.extents.y + 0.01f + mBestOfferTextMesh.bounds.extents.y, -0.02f);
        }

        if (mBackplate != null)
        {
            // Rests the backplate's bottom edge on the button's top edge, nudged 0.0127 left. It
            // reads mBackplateRenderer, which is assigned together with mBackplate in
            // InitializeBestOfferObjects.
            mBackplate.transform.position = mButton.position + new Vector3(-0.0127f, mButton.bounds.extents.y + mBackplateRenderer.bounds.extents.y, -0.01f);
        }
    }
}
