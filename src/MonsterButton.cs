/*
 * Builds a monster button from two parts under one parent. One is a plane whose texture shows the
 * current charge count, with an enlarged box collider for hit tests. The other is a Mutation
 * BoostDisplay whose mask shows potion-charge progress. Setters pass position, alpha and enable to
 * both parts, so they move, fade and hide together. charges swaps the plane's texture,
 * potionChargeReady and potionChargeProgression resize and fill the potion icon, and Raycast tests
 * a ray against the collider only while the button is enabled.
 */
using UnityEngine;

public class MonsterButton
{
  private const float StatusToChargesTextureProportion = 0.6f;
  private const float ColliderMultiplier = 1.3f;

  private readonly int layer;
  private readonly GameObject mChargesGameObject;

  private readonly Material mMaterial;
  private readonly Texture2D[] mChargesTextures;
  private readonly Texture2D[] mStateTextures;
  private readonly MeshRenderer mChargesRenderer;
  private readonly BoxCollider mCollider;

  private readonly BoostDisplay mMutationPotionCharge;
  private readonly Vector3 mMutationChargeOrgScale;
  private bool mReady;

  public Bounds bounds { get { return mChargesRenderer.bounds; } }

  private int mCharges = 0;
  private float mAlpha;

  private bool mPotionChargeActive = false;

  private bool mEnabled = true;



  public MonsterButton(GameObject iRoot, int iLayer, float iSize)
  {
    mChargesTextures = LoadTextures(out mStateTextures);
    mChargesGameObject = CreateChargesGO(iRoot, iLayer, out mMaterial, out mChargesRenderer, out mCollider);
    mMutationPotionCharge = new BoostDisplay(iRoot, BoostDisplay.Boost.Mutation, false);
    // Captured before any resizing, so the ready and not-ready scales are both taken from the
    // original rather than compounded.
    mMutationChargeOrgScale = mMutationPotionCharge.scale;
    // mReady starts false, so this really applies the 2x scale; the display is then enabled
    // because BoostDisplay starts itself hidden.
    potionChargeReady = true;
    mMutationPotionCharge.enable = true;
    size = iSize;

    // mAlpha starts at 0, so 1 is written to both materials here; the BoostDisplay's own alpha was
    // zeroed when it was created hidden.
    alpha = 1;
  }

  public float size
  {
    set
    {
      // Overrides the 0.3 set at creation: size 2 gives a scale of 0.6 on each axis.
      mChargesGameObject.transform.localScale = Vector3.one * value * 0.3f;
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
      mMutationPotionCharge.scale = mMutationChargeOrgScale * (value ? 2.0f : 1.5f);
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
      // Counts beyond the six textures are clamped: 9 shows texture 5 and -1 shows texture 0.
      int textureIndex = Mathf.Clamp(value, 0, mChargesTextures.Length - 1);
      mChargesRenderer.material.SetTexture("_MainTex", mChargesTextures[textureIndex]);
    }
  }

  public float alpha
  {
    get { return mAlpha; }
    set
    {
      // Both values are compared because the potion display's alpha can differ from mAlpha, as it
      // does right after construction.
      if (mAlpha == value && mMutationPotionCharge.alpha == value)
      {
        return;
      }
      mAlpha = value;
      mChargesRenderer.material.SetFloat("_Alpha", value);
      mMutationPotionCharge.alpha = value;
    }
  }

  public Vector3 position
  {
    get { return mChargesGameObject.transform.position; }
    set
    {
      mChargesGameObject.transform.position = value;
      mMutationPotionCharge.position = value;
    }
  }

  public bool enable
  {
    get { return mEnabled; }
    set
    {
      if (mEnabled == value)
      {
        return;
      }
      mEnabled = value;
      mChargesGameObject.SetActive(value);
      mMutationPotionCharge.enable = value;
    }
  }

  public float potionChargeProgression
  {
    set
    {
      // BoostDisplay writes 1 - mask to _Mask, so the two inversions cancel out: progression 0.3
      // gives mask 0.7 and _Mask 0.3. Alpha animation is off for this display, so the mask does
      // not change its alpha.
      mMutationPotionCharge.mask = 1 - value;
    }
  }

  private Texture2D[] LoadTextures(out Texture2D[] iStateTextures)
  {
    iStateTextures = new Texture2D[]
    {
      Resources.Load("Gui/Prorotype/Run Gui/MonsterBtnState_0") as Texture2D, 
      Resources.Load("Gui/Prorotype/Run Gui/MonsterBtnState_1") as Texture2D
    };

    return new Texture2D[]
    {
      Resources.Load("Gui/Prorotype/Run Gui/MonsterBtn_0") as Texture2D, 
      Resources.Load("Gui/Prorotype/Run Gui/MonsterBtn_1") as Texture2D, 
      Resources.Load("Gui/Prorotype/Run Gui/MonsterBtn_2") as Texture2D,
      Resources.Load("Gui/Prorotype/Run Gui/MonsterBtn_3") as Texture2D, 
      Resources.Load("Gui/Prorotype/Run Gui/MonsterBtn_4") as Texture2D, 
      Resources.Load("Gui/Prorotype/Run Gui/MonsterBtn_5") as Texture2D
    };
  }

  private GameObject CreateChargesGO(GameObject iRoot, int iLayer, out Material outMaterial, out MeshRenderer outRenderer, out BoxCollider outCollider)
  {
    GameObject plane = ResourceUtils.AssemblePlaneGOFromTexture("Gui/Prorotype/Run Gui/MonsterBtn_0", ResourceUtils.MaterialType.GuiAlpha, "Gui Monster Button Charges");
    plane.layer = iLayer;
    plane.transform.parent = iRoot.transform;
    plane.transform.localScale = Vector3.one * 0.3f;
    outRenderer = plane.GetComponent<MeshRenderer>();
    outMaterial = outRenderer.material;
    outCollider = plane.AddComponent<BoxCollider>();
    // Scales the collider 1.3 times on each axis, so hits register a little outside the visible
    // plane.
    outCollider.size *= ColliderMultiplier;
    return plane;
  }

  private GameObject CreateStatusGO(GameObject iRoot, int iLayer, out Material outMaterial, out MeshRenderer outRenderer)
  {
    GameObject plane = ResourceUtils.AssemblePlaneGOFromTexture("Gui/Prorotype/Run Gui/MonsterBtnState_0", ResourceUtils.MaterialType.GuiAlpha, "Gui Monster Button Status");
    plane.layer = iLayer;
    plane.transform.parent = iRoot.transform;
    // 0.3 times 0.6 gives the status plane a scale of 0.18.
    plane.transform.localScale = Vector3.one * 0.3f * StatusToChargesTextureProportion;
    outRenderer = plane.GetComponent<MeshRenderer>();
    outMaterial = outRenderer.material;
    return plane;
  }

  public bool Raycast(Ray iRay)
  {
    if (!mEnabled)
    {
      return false;
    }
    RaycastHit hit;
    // Collider.Raycast tests only this collider, so other colliders in the scene cannot block the
    // hit; hits farther than 100 units along the ray are ignored.
    return mCollider.Raycast(iRay, out hit, 100.0f);
  }
}
