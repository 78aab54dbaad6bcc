/*
 * Builds a charge indicator under a given parent: a layer-5 root holding a textured plane whose
 * texture follows the charge count, plus a BoostDisplay whose scale and mask follow the potion
 * charge. The constructor creates the root first because every later object is parented to it,
 * then loads the textures, builds the plane and the BoostDisplay, and records the BoostDisplay's
 * starting scale. The charges and potionChargeReady setters do nothing when given their current
 * value, while size, potionChargeProgression and localPosition write through on every call.
 */
using UnityEngine;

public class MonsterCircleIndicator
{
    // Instance
    private const float StatusToChargesTextureProportion = 0.6f;
    private const int Layer = 5;

    // Members
    private readonly GameObject mRoot;
    private readonly Texture2D[] mChargesTextures;
    private readonly Texture2D[] mStateTextures;
    private readonly Material mMaterial;
    private readonly MeshRenderer mChargesRenderer;
    private readonly BoxCollider mCollider;
    private readonly GameObject mChargesGameObject;
    private readonly BoostDisplay mMutationPotionCharge;

    /// <summary>
    /// Scale read straight after the BoostDisplay is built; potionChargeReady multiplies this
    /// stored value rather than the current scale, so toggling back and forth never compounds.
    /// </summary>
    private readonly Vector3 mMutationChargeOrgScale;

    // Module Members
    private int mCharges;
    /// <summary>
    /// Starts false, so setting false first leaves the BoostDisplay at the scale it had when built.
    /// </summary>
    private bool mReady;

    // Properties
    public Bounds bounds { get { return mChargesRenderer.bounds; } }
    public float size
    {
        set
        {
            // The 0.3 factor matches the scale CreateChargesGO applies, so size 1 restores the
            // built scale and 0.85 gives 0.255.
            mChargesGameObject.transform.localScale = Vector3.one * value * 0.3f;
        }
    }

    public int charges
    {
        set
        {
            if (value == mCharges)
            {
                return;
            }

            mCharges = value;

            // Six textures give indices 0 to 5: a charge of 7 shows texture 5 and a charge of -1
            // shows texture 0.
            int chargesTextureIndex = Mathf.Clamp(value, 0, mChargesTextures.Length - 1);

            mChargesRenderer.material.SetTexture("_MainTex", mChargesTextures[chargesTextureIndex]);
        }
    }

    public bool potionChargeReady
    {
        set
        {
            if (value == mReady)
            {
                return;
            }

            mReady = value;

            // Ready shows the BoostDisplay at 1.55 times its original scale, and not ready at 1.3
            // times.
            mMutationPotionCharge.scale = mMutationChargeOrgScale * (value ? 1.55f : 1.3f);
        }
    }

    public float potionChargeProgression
    {
        set
        {
            // The mask runs opposite to progression: a progression of 0.25 sets mask 0.75, and 1
            // sets 0.
            mMutationPotionCharge.mask = 1 - value;
        }
    }

    public Vector3 localPosition { get { return mRoot.transform.localPosition; } set { mRoot.transform.localPosition = value; } }

    public MonsterCircleIndicator(GameObject iRoot)
    {
        mRoot = CreateRoot(iRoot);

        mChargesTextures = LoadTextures(out mStateTextures);

        mChargesGameObject = CreateChargesGO(mRoot, Layer, out mMaterial, out mChargesRenderer, out mCollider);

        mMutationPotionCharge = new BoostDisplay(mRoot, BoostDisplay.Boost.Mutation, false);
        mMutationChargeOrgScale = mMutationPotionCharge.scale;
        mMutationPotionCharge.enable = true;
        mMutationPotionCharge.alpha = 1f;
    }


    // Constructions
    private GameObject CreateRoot(GameObject iRoot)
    {
        return new GameObject("Monster Circle Indicator Root")
        {
            transform =
            {
                parent = iRoot.transform
            },

            layer = MonsterCircleIndicator.Layer,
        };
    }

    private Texture2D[] LoadTextures(out Texture2D[] iStateTextures)
    {
        iStateTextures = new Texture2D[]
        {
            Resources.Load("Gui/Prorotype/Run Gui/MonsterBtnState_0") as Texture2D,
            Resources.Load("Gui/Prorotype/Run Gui/MonsterBtnState_1") as Texture2D,
        };

        // Array position equals the charge count shown, so MonsterBtn_3 is used for three charges.
        return new Texture2D[]
        {
            Resources.Load("Gui/Prorotype/Run Gui/MonsterBtn_0") as Texture2D,
            Resources.Load("Gui/Prorotype/Run Gui/MonsterBtn_1") as Texture2D,
            Resources.Load("Gui/Prorotype/Run Gui/MonsterBtn_2") as Texture2D,
            Resources.Load("Gui/Prorotype/Run Gui/MonsterBtn_3") as Texture2D,
            Resources.Load("Gui/Prorotype/Run Gui/MonsterBtn_4") as Texture2D,
            Resources.Load("Gui/Prorotype/Run Gui/MonsterBtn_5") as Texture2D,
        };
    }

    private GameObject CreateChargesGO(GameObject iRoot, int iLayer, out Material outMaterial, out MeshRenderer outRenderer, out BoxCollider outCollider)
    {
        // Built from MonsterBtn_0, the same image as texture index 0, which matches the initial
        // mCharges of 0.
        GameObject gameObject = ResourceUtils.AssemblePlaneGOFromTexture("Gui/Prorotype/Run Gui/MonsterBtn_0", ResourceUtils.MaterialType.Gui, "Gui Monster Button Charges");
        gameObject.layer = iLayer;
        gameObject.transform.parent = iRoot.transform;
        gameObject.transform.localScale = Vector3.one * 0.3f;

        outRenderer = gameObject.GetComponent<MeshRenderer>();
        outMaterial = outRenderer.material;
        outCollider = gameObject.AddComponent<BoxCollider>();

        return gameObject;
    }

    private GameObject CreateStatusGO(GameObject iRoot, int iLayer, out Material outMaterial, out MeshRenderer outRenderer)
    {
        GameObject gameObject = ResourceUtils.AssemblePlaneGOFromTexture("Gui/Prorotype/Run Gui/MonsterBtnState_0", ResourceUtils.MaterialType.Gui, "Gui Monster Button Status");
        gameObject.layer = iLayer;
        gameObject.transform.parent = iRoot.transform;
        // The status plane is scaled by the proportion constant relative to the charges plane: 0.3
        // * 0.6 gives 0.18.
        gameObject.transform.localScale = Vector3.one * 0.3f * StatusToChargesTextureProportion;

        outRenderer = gameObject.GetComponent<MeshRenderer>();
        outMaterial = outRenderer.material;

        return gameObject;
    }
}
