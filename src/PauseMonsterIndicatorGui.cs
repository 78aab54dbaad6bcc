/*
 * Assembles the pause-screen monster charge panel from a MonsterCircleIndicator, a
 * MonsterLightningIndicator, a stretched backplate, a max-charges label and up to two purchase
 * buttons, all under one layer-5 root. Each Update reads the runner's MonsterComponent, pushes
 * charges and potion state into both indicators, then calls UpdateBuyButton, which rebuilds the
 * buttons only when the charge count differs from the one they were last built for.
 * UpdateGuiPosition places everything relative to Size and the circle indicator's bounds, and runs
 * again after buttons are rebuilt because their placement depends on which ones exist.
 */
using UnityEngine;

public class PauseMonsterIndicatorGui : IPositionable, IScalable
{
    // Members
    private readonly Vector2 Size = new Vector2(0.94f, 0.4f);

    // Instance
    private const int Layer = 5;

    // Members
    private GameObject mRoot;
    private GameObject mBackground;

    private GuiComplexButton mBuyMaxCharges;
    private GuiComplexButton mBuyOneCharge;

    // Components
    private MonsterCircleIndicator mCircleIndicator;
    private MonsterLightningIndicator mLightningIndicator;

    // Members
    private bool mFullyCharged = false;
    private TextMesh mChargedText;

    /// <summary>
    /// -1 makes the first UpdateBuyButton call build buttons for any charge count of zero or more.
    /// </summary>
    private int mDisplayedCharges = -1;

    public enum ButtonAction
    {
        None,
        BuyOneCharge,
        BuyMaxCharges,
    }

    // Properties
    public Vector3 localPosition { get { return mRoot.transform.localPosition; } set { mRoot.transform.localPosition = value; } }
    public Vector3 position { get { return mRoot.transform.position; } set { mRoot.transform.position = value; } }
    public Vector3 scale { get { return mRoot.transform.localScale; } set { mRoot.transform.localScale = value; } }

    private bool fullyCharged
    {
        get
        {
            return mFullyCharged;
        }

        set
        {
            if(mFullyCharged == value)
            {
                return;
            }
            mFullyCharged = value;
            mChargedText.gameObject.SetActive(value);
        }
    }


    public PauseMonsterIndicatorGui(GameObject iRoot)
    {
        mRoot = CreateRoot(iRoot);

        // Components
        mCircleIndicator = new MonsterCircleIndicator(mRoot);
        mCircleIndicator.potionChargeReady = true;
        // Must come before the backplate is built, since its width is derived from the circle's
        // bounds at this scale.
        mCircleIndicator.size = 0.85f;
        mLightningIndicator = new MonsterLightningIndicator(mRoot);

        // If the circle's x extent were 0.12, the backplate would be 0.82 wide and 0.4 high.
        mBackground = LoadBackground(mRoot, new Vector2(Size.x - mCircleIndicator.bounds.extents.x, Size.y));

        // Charged text
        mChargedText = CreateTextMesh("Gui/Font/GOTHICB HiRes");
        mChargedText.text = TextManager.GetText("Pause_ChargesMax");
        mChargedText.color = new Color(109 / 255f, 227 / 255f, 80 / 255f);
        mChargedText.alignment = TextAlignment.Center;
        mChargedText.anchor = TextAnchor.MiddleCenter;
        mChargedText.transform.localScale = Vector3.one * 0.01440445f;
        mChargedText.gameObject.SetActive(false);
        mChargedText.transform.parent = mRoot.transform;



        UpdateGuiPosition();
    }

    // Updates
    public void Update(float iDeltaTime)
    {
        MonsterComponent monsterComponent = CommonObjects.runnerController.mMonsterComponent;

        // Circle indicator
        mCircleIndicator.charges = monsterComponent.charges;

        // Lightning indicator
        mLightningIndicator.displayedCharges = monsterComponent.charges;

        mCircleIndicator.potionChargeReady = monsterComponent.potionChargeReady;

        // While the monster form came from the potion charge, the progression is forced to 1,
        // which sets the circle's mask to 0.
        if (monsterComponent.isInMonsterMode && monsterComponent.transformedFromPotionCharge)
        {
            mCircleIndicator.potionChargeProgression = 1f;

        }
        else
        {
            mCircleIndicator.potionChargeProgression = monsterComponent.potionChargeProgression;
        }

        // Buy button
        UpdateBuyButton();
    }

    /// Rebuilds the buy buttons whenever the charges change
    public void UpdateBuyButton()
    {
        int charges = CommonObjects.runnerController.mMonsterComponent.charges;

        if (mDisplayedCharges == charges)
        {
            return;
        }

        // Both old buttons are destroyed before new ones are built, so at most one of each exists
        // at a time.
        if (mBuyMaxCharges != null)
        {
            mBuyMaxCharges.Destroy();
            mBuyMaxCharges = null;
        }

        if (mBuyOneCharge != null)
        {
            mBuyOneCharge.Destroy();
            mBuyOneCharge = null;
        }

        // Recorded before the full-charge return, so a full panel is not torn down and rebuilt
        // every frame.
        mDisplayedCharges = charges;

        // The assignment sets fullyCharged, showing or hiding the label, and at
        // MonsterComponent.MaxCharges the method exits with no buttons.
        if (fullyCharged = (charges == MonsterComponent.MaxCharges))
        {
            return;
        }

        // Buy One Charge button
        bool iapAllowed = ShopManager.CanPurchaseMonsterCharge();
        // The purchase check only picks a green or gray texture; the button is built and can be
        // hit by a ray either way.
        ButtonTexture buttonTexture = iapAllowed ? ButtonTexture.GreenBig : ButtonTexture.GrayBig;
        mBuyOneCharge = new GuiComplexButton(mRoot, buttonTexture, 0.115f,
                                             new ButtonConstructionElement[3]
                {
                    new IconElement(IconElement.IconType.Mutation){ scale = 0.085f, allowRescale = false },
                    new IconElement(IconElement.IconType.Gem),
                    new TextElement(GameConfig.MonsterChargeGemPrice.ToString()){ scale = 0.013f },
                }
                                             , 0.012f);

        // With 0, 1 or 2 charges both buttons appear; from 3 up to below the maximum, or during
        // the MonsterRecharge tutorial state, only the one-charge button does.
        bool inTutorial = ProfileManager.tutorialState == TutorialController.TutorialState.MonsterRecharge;
        // Buy max charges button
        if (charges < 3 && !inTutorial)
        {
            bool iapAvaliable = ProfileManager.profile.gems >= ShopManager.GetMonsterFullRechargePrice();
            ButtonTexture buttonTextureMax = iapAvaliable ? ButtonTexture.GreenBig : ButtonTexture.GrayBig;
            mBuyMaxCharges = new GuiBestOfferButton(mRoot, buttonTextureMax, 0.115f,
                                                    new ButtonConstructionElement[3]
                    {
                        new IconElement(IconElement.IconType.MutationMax){ scale = 0.085f, allowRescale = false },
                        new IconElement(IconElement.IconType.Gem),
                        new TextElement(ShopManager.GetMonsterFullRechargePrice().ToString()){ scale = 0.013f },
                    }
                                                    , 0.75f);
        }

        // Relayout is needed because button and lightning positions depend on which buttons now
        // exist.
        UpdateGuiPosition();
    }

    public ButtonAction RaycastBuyCharges(Ray iRay)
    {
        if (fullyCharged)
        {
            return ButtonAction.None;
        }

        // The max button is tested first, so a ray hitting both reports BuyMaxCharges.
        if (mBuyMaxCharges != null && mBuyMaxCharges.Raycast(iRay))
        {
            return ButtonAction.BuyMaxCharges;
        }
        if (mBuyOneCharge != null && mBuyOneCharge.Raycast(iRay))
        {
            return ButtonAction.BuyOneCharge;
        }
        return ButtonAction.None;
    }

    private void UpdateGuiPosition()
    {

        // The width was cut by the full circle extent and the backplate is shifted right by half
        // of it, which puts its left edge at -Size.x/2 + extent (the circle's centre less 0.005)
        // and its right edge at Size.x/2.
        mBackground.transform.localPosition =  new Vector3(mCircleIndicator.bounds.extents.x * 0.5f, 0, -0.1f);
        mCircleIndicator.localPosition = new Vector3(-Size.x * 0.5f + mCircleIndicator.bounds.extents.x + 0.005f, 0, -0.1f);
        if (mBuyMaxCharges != null)
        {
            mLightningIndicator.localPosition = new Vector3(0.1177f, 0.1f, -0.1f);
        }
        else
        {
            mLightningIndicator.localPosition = new Vector3(0.1177f, 0.08f, -0.1f);
        }
        Vector2 margin = new Vector2(0.035f, 0.035f);
        if (mBuyOneCharge != null)
        {
            if (mBuyMaxCharges != null)
            {
                // Places the max button so its left edge is margin plus 0.25 in from the panel's
                // left side and its bottom is margin plus 0.0245 above the panel's bottom.
                mBuyMaxCharges.localPosition = new Vector3(-Size.x * 0.5f + mBuyMaxCharges.bounds.extents.x + margin.x + 0.25f,
                                                           -Size.y * 0.5f + mBuyMaxCharges.bounds.extents.y + margin.y + 0.0245f, -0.1f);
                // The one-charge button's centre is the max button's centre plus the one-charge
                // button's own full width and a margin.
                mBuyOneCharge.localPosition = new Vector3(mBuyMaxCharges.localPosition.x + mBuyOneCharge.bounds.size.x + margin.x,
                                                            -Size.y * 0.5f + mBuyOneCharge.bounds.extents.y + margin.y, -0.1f);
            }
            else
            {
                mBuyOneCharge.localPosition = new Vector3(0.07f, -Size.y * 0.5f + mBuyOneCharge.bounds.extents.y + margin.y, -0.1f);
            }
        }
        mChargedText.transform.localPosition = new Vector3(0.121f, -0.077f, -0.1f);
        Bounds bounds = mChargedText.GetComponent<MeshRenderer>().bounds;
        // Caps the label at 0.6 wide: a width of 0.75 gives a rescale of 0.8. The scale is
        // multiplied, so a label already at or below 0.6 is left alone on later calls.
        if (bounds.size.x > 0.6f)
        {
            float rescale = 0.6f / bounds.size.x;
            mChargedText.transform.localScale *= rescale;
        }

    }


    // Constructions
    private GameObject CreateRoot(GameObject iRoot)
    {
        return new GameObject("Monster Indicator Root")
        {
            transform =
            {
                parent = iRoot.transform
            },

            layer = PauseMonsterIndicatorGui.Layer,
        };
    }

    private GameObject LoadBackground(GameObject iRoot, Vector2 iSize)
    {
        GameObject backgroundGO = new GameObject("Pause Backpalte");
        backgroundGO.transform.parent = iRoot.transform;
        backgroundGO.layer = Layer;

        MeshFilter filter = backgroundGO.AddComponent<MeshFilter>();
        MeshRenderer renderer = backgroundGO.AddComponent<MeshRenderer>();

        Material material = ResourceUtils.LoadMaterial(ResourceUtils.GetMaterialLocation(ResourceUtils.MaterialType.Gui));
        if (material != null)
        {
            renderer.material = material;

            Texture2D texture = ResourceUtils.LoadTexture("Gui/Prorotype/Pause Gui/PauseMonsterChargerBackground");
            if (texture != null)
            {
                renderer.material.SetTexture("_MainTex", texture);
            }
        }

        filter.sharedMesh = GenerateBackplateMesh(iSize);

        return backgroundGO;
    }

    /// <summary>
    /// Stretches a template backplate mesh to iSize: vertices are scaled by 0.6 and centred, those
    /// whose vertex colour red exceeds 0.99 move left by the inner width and those with green above
    /// 0.99 move down by the inner height, then all shift by half of iSize. With a scaled template
    /// of 0.3 by 0.3 and iSize 0.82 by 0.4, the inner size is 0.52 by 0.1.
    /// </summary>
    protected Mesh GenerateBackplateMesh(Vector2 iSize)
    {
        Mesh mesh = ResourceUtils.LoadMesh("Gui/Prorotype/Popup Gui/Mesh/Popup Backplate Mesh");
        if (mesh == null)
        {
            Debug.LogError("Gui Popup Screen: Unable to load Mesh at Gui/Prorotype/Popup Gui/Mesh/Popup Backplate Mesh");
            // A null result leaves the backplate's mesh filter empty, so nothing is drawn for it.
            return null;
        }

        Vector3 meshSize = mesh.bounds.size * 0.6f;

        Vector2 innerSize = iSize - new Vector2(meshSize.x, meshSize.y);

        Vector3[] verts = mesh.vertices;
        // The template must carry one colour per vertex, since colors is indexed with each
        // vertex's index.
        Color[] colors = mesh.colors;
        for (int i = 0; i < verts.Length; i++)
        {
            verts[i] *= 0.6f;
            verts[i] -= new Vector3(meshSize.x, meshSize.y, 0) * 0.5f;

            if (colors[i].r > 0.99f)
            {
                verts[i] -= new Vector3(innerSize.x, 0, 0);
            }

            if (colors[i].g > 0.99f)
            {
                verts[i] -= new Vector3(0, innerSize.y, 0);
            }

            verts[i] += new Vector3(iSize.x, iSize.y, 0) * 0.5f;
        }
        // A new mesh is built so the loaded template keeps its vertices; only vertices, triangles
        // and uv are set.
        Mesh generatedMesh = new Mesh
        {
            name = "Generated Pause Backpalte Mesh",
            vertices = verts,
            triangles = mesh.triangles,
            uv = mesh.uv,
        };

        return generatedMesh;
    }



    // Constructions
    protected TextMesh CreateTextMesh(string iFontLocation = null)
    {
        TextMesh textMesh;
        if (string.IsNullOrEmpty(iFontLocation))
        {
            textMesh = ResourceUtils.CreateTextMesh("Gui/Font/GOTHICB");
        }
        else
        {
            textMesh = ResourceUtils.CreateTextMesh(iFontLocation);
        }

        textMesh.gameObject.layer = Layer;
        textMesh.transform.parent = mRoot.transform;
        textMesh.transform.localScale = Vector3.one * 0.0155f;

        return textMesh;
    }

}
