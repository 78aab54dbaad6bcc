/*
 * Builds one boost indicator: an empty GameObject under the caller's parent, holding a textured
 * plane whose material gets both a full and an empty icon texture. The constructor picks the two
 * textures for the Boost value, creates the plane, then hides the display. Callers then drive it
 * through enable, mask, alpha and the transform properties. mask and alpha write straight into the
 * renderer's material, and when alpha animation is on, each mask change also sets alpha from a
 * curve shared by all instances.
 */
using UnityEngine;

public class BoostDisplay
{
  public enum Boost
  {
    Shield,
    Magnet,
    Enchanter,
    Multiplier,
    Mutation,
  }

  private readonly bool mAnimatedAlpha;

  private const float AnimateAlphaOffset = 0.05f;
  /// <summary>
  /// Loaded by the first constructor that finds it null and reused by every later instance; maps a
  /// mask value to an alpha.
  /// </summary>
  private static AnimationCurve mAlphaAnimation;

  private const float Scale = 0.15f;

  GameObject mRoot;
  GameObject mIconBackplate;

  MeshRenderer mIconRenderer;


  bool mEnable = true;
  public bool enable
  {
    get
    {
      return mEnable;
    }
    set
    {
      if (mEnable == value)
      {
        return;
      }
      mEnable = value;
      mRoot.SetActive(value);
      // Turning off also zeroes alpha, so after re-enabling the icon stays transparent until alpha
      // or mask is set again.
      if (!value)
      {
        alpha = 0f;
      }
    }
  }

  public Bounds bounds { get { return mIconRenderer.bounds; } }

  public Vector3 position { get { return mRoot.transform.position; } set { mRoot.transform.position = value; } }
  public Vector3 localPosition { get { return mRoot.transform.localPosition; } set { mRoot.transform.localPosition = value; } }
  public Vector3 scale { get { return mRoot.transform.localScale; } set { mRoot.transform.localScale = value; } }

  /// <summary>
  /// Starts at 0.01 rather than 0 so a first assignment of 0 still gets past the equality check
  /// below and reaches the material; mAlpha starts the same way.
  /// </summary>
  float mMask = 0.01f;
  public float mask
  {
    get { return mMask; }
    set
    {
      if (mMask == value)
      {
        return;
      }
      mMask = value;
      // The shader gets the inverse, so mask 0.25 stores _Mask 0.75. Reading .material gives this
      // renderer its own material instance, so other icons are not changed.
      mIconRenderer.material.SetFloat("_Mask", 1 - value);
      if (mAnimatedAlpha)
      {
        alpha = mAlphaAnimation.Evaluate(value);
      }
    }
  }

  float mAlpha = 0.01f;
  public float alpha { get { return mAlpha; } set { if (mAlpha == value) { return; } mAlpha = value; mIconRenderer.material.SetFloat("_Alpha", value); } }



  public BoostDisplay(GameObject iRoot, Boost iBoost, bool iAnimatedAlpha = true)
  {
    mAnimatedAlpha = iAnimatedAlpha;
    if (mAlphaAnimation == null)
    {
      mAlphaAnimation = CurveConfig.LoadCurveConfig("Gui/Prorotype/Run Gui/Animations/BoostIndicator_AlphaAnimation");
    }
    mRoot = CreateRoot(iRoot);
    mIconBackplate = LoadIcon(mRoot, iBoost, Scale, out mIconRenderer);
    // Order matters: enable and alpha use mRoot and mIconRenderer, so both must exist first.
    // Because mEnable starts true, setting false here really deactivates the root and writes alpha
    // 0.
    enable = false;
  }

  public void Destroy()
  {
    Object.Destroy(mRoot);
  }

  private GameObject CreateRoot(GameObject iRoot)
  {
    // Layer 5 is the same layer the other GUI objects here use.
    return new GameObject("Gui Boost Display") { layer = 5, transform = { parent = iRoot.transform } };
  }

  private GameObject LoadIcon(GameObject iRoot, Boost iBoost, float iScale, out MeshRenderer outMeshRenderer)
  {
    string empty;
    string full;
    GetIconTextures(iBoost, out empty, out full);

    Texture2D mask_texture = Resources.Load(empty) as Texture2D;
    Texture2D full_texture = Resources.Load(full) as Texture2D;
    // The full texture becomes the plane's main texture and the empty one is bound below as
    // _SubTex, so the GuiBoostBlend material has both for _Mask to work with.
    GameObject mask = ResourceUtils.AssemblePlaneGOFromTexture(full_texture, ResourceUtils.MaterialType.GuiBoostBlend, "Gui Boost Display Backpalte");
    mask.layer = 5;
    mask.transform.parent = iRoot.transform;
    mask.transform.localPosition = Vector3.zero;
    // Multiplies the plane's existing scale by 0.15 instead of setting it outright.
    mask.transform.localScale *= iScale;
    outMeshRenderer = mask.GetComponent<MeshRenderer>();
    outMeshRenderer.material.SetTexture("_SubTex", mask_texture);
    return mask;
  }

  private void GetIconTextures(Boost iBoost, out string outEmptyTexture, out string outFullTexture)
  {
    switch (iBoost)
    {
      case Boost.Shield:
        outEmptyTexture = "Gui/Prorotype/Run Gui/StatusIndicators/StatusIndicator_Shield_Empty";
        outFullTexture = "Gui/Prorotype/Run Gui/StatusIndicators/StatusIndicator_Shield_Full";
        break;
      case Boost.Magnet:
        outEmptyTexture = "Gui/Prorotype/Run Gui/StatusIndicators/StatusIndicator_Magnet_Empty";
        outFullTexture = "Gui/Prorotype/Run Gui/StatusIndicators/StatusIndicator_Magnet_Full";
        break;
      case Boost.Enchanter:
        outEmptyTexture = "Gui/Prorotype/Run Gui/StatusIndicators/StatusIndicator_Lightning_Empty";
        outFullTexture = "Gui/Prorotype/Run Gui/StatusIndicators/StatusIndicator_Lightning_Full";
        break;
      case Boost.Multiplier:
        outEmptyTexture = "Gui/Prorotype/Run Gui/StatusIndicators/StatusIndicator_Multiplier_Empty";
        outFullTexture = "Gui/Prorotype/Run Gui/StatusIndicators/StatusIndicator_Multiplier_Full";
        break;
      case Boost.Mutation:
        outEmptyTexture = "Gui/Prorotype/Run Gui/StatusIndicators/StatusIndicator_Mutation_Empty";
        outFullTexture = "Gui/Prorotype/Run Gui/StatusIndicators/StatusIndicator_Mutation_Full";
        break;
      default:
        // Reached only by values outside the five named members, such as a cast integer.
        throw new System.ArgumentOutOfRangeException("iBoost", iBoost, null);
    }
  }
}
