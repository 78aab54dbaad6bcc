/*
 * Runs the reward reveal after a chest purchase as a frame-driven state machine. Update advances
 * the popup through ChestClosed, ChestOpen, SingleReward, RewardSummery and CollectingExiting, and
 * each state fades, moves and scales the scene objects built in the constructor. OnInputClick
 * counts taps that hit the chest's box collider in mClosedChestTap: three such taps open the
 * chest, and later taps advance from one revealed reward to the next. Rewards are revealed one at
 * a time in list order, then laid out together until the collect button starts the exit fade,
 * which calls Disable. Animation curves sit in static fields loaded on first use, and most visual
 * values go through properties that clamp, cache and skip unchanged material writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

/// <summary>
/// Displays the reward gui after a chest was bought successfully.
/// </summary>
public class ShopChestOpenPopup : GuiPopup
{
    #region Static Fields
    /// <summary>
    /// Playback speed that PlayAnimation applies to every chest clip it starts, so Open, Close and
    /// SpawnReward all run at 16 times their authored rate.
    /// </summary>
    private const float ChestAnimationSpeed = 16;
    /// <summary>
    /// Scale passed to each GuiPriceIcon when it is created in the constructor.
    /// </summary>
    private const float RewardSingeIconScale = 0.28f;
    /// <summary>
    /// Icon scale in the summary layout; UpdateSingleRewardState also reuses this 0.8 as the
    /// lerp-factor point at which mGlowWaveSpawned is set during AnimateIn.
    /// </summary>
    private const float RewardSummeryIconScaleMultiplier = 0.8f;

    /// <summary>
    /// The curves are static, so they are loaded once and shared by every popup instance; the
    /// constructor loads only those that are still null.
    /// </summary>
    private static AnimationCurve mSingleRewardScaleAnimation;
    private static AnimationCurve mSingleRewardPositionAnimation;
    private static AnimationCurve mSingleRewardTransparencyAnimation;
    private static AnimationCurve mSingleRewardScaleYAnimation;
    private static AnimationCurve mGlowWaveTransparency;
    private static AnimationCurve mTextAppearenceAnimation;
    private static AnimationCurve mChestImpactPositionAnimation;
    private static AnimationCurve mRewardSummeryScaleInAnimation;
    private static AnimationCurve mRewardSummeryScaleOutAnimation;

    /// <summary>
    /// World-space rest point of the single revealed reward icon; the glow wave, reward particles
    /// and reward glow are placed 0.01 behind it on z.
    /// </summary>
    private readonly Vector3 RewardIconPositionPoint = new Vector3(0, 0.62f, -0.61f);
    #endregion

    #region Instance Members - Initialization
    /// <summary>
    /// Instantiates new chest popup.
    /// </summary>
    /// <param name="iGuiCamera"> The gui camera from which the popup is drawn. </param>
    /// <param name="iChestType"> Type of the chest. </param>
    /// <param name="iRewardsList"> List of opened rewards. </param>
    /// <param name="iEndingCallback"> The method which is called when this popup is closed. </param>
    public ShopChestOpenPopup(Camera iGuiCamera, ChestType iChestType, CastleManager.PriceConstructor[] iRewardsList, Action iEndingCallback = null)
        : base(iGuiCamera)
    {
        mChestType = iChestType;
        mRewardsList = iRewardsList;
        mEndingCallback = iEndingCallback;

        // Each load is guarded by a null check, so later popups reuse the curves that the first
        // popup loaded.
        if (mSingleRewardScaleAnimation == null)
        {
            mSingleRewardScaleAnimation = CurveConfig.LoadCurveConfig("Gui/Prorotype/Popup Gui/ChestRewardsAnimation/ChestRewardAnimation_SingeScale");
        }
        if (mSingleRewardScaleYAnimation == null)
        {
            mSingleRewardScaleYAnimation = CurveConfig.LoadCurveConfig("Gui/Prorotype/Popup Gui/ChestRewardsAnimation/ChestRewardAnimation_SingeScaleY");
        }
        if (mSingleRewardPositionAnimation == null)
        {
            mSingleRewardPositionAnimation = CurveConfig.LoadCurveConfig("Gui/Prorotype/Popup Gui/ChestRewardsAnimation/ChestRewardAnimation_SingePosition");
        }
        if (mSingleRewardTransparencyAnimation == null)
        {
            mSingleRewardTransparencyAnimation = CurveConfig.LoadCurveConfig("Gui/Prorotype/Popup Gui/ChestRewardsAnimation/ChestRewardAnimation_SingeTransparency");
        }
        if (mGlowWaveTransparency == null)
        {
            mGlowWaveTransparency = CurveConfig.LoadCurveConfig("Gui/Prorotype/Popup Gui/ChestRewardsAnimation/ChestRewardAnimation_GlowWaveTransparency");
        }
        if (mTextAppearenceAnimation == null)
        {
            mTextAppearenceAnimation = CurveConfig.LoadCurveConfig("Gui/Prorotype/Popup Gui/ChestRewardsAnimation/ChestRewardAnimation_TextAppearence");
        }
        if (mChestImpactPositionAnimation == null)
        {
            mChestImpactPositionAnimation = CurveConfig.LoadCurveConfig("Gui/Prorotype/Popup Gui/ChestRewardsAnimation/ChestRewardAnimation_ChestImpactPositionAnimation");
        }
        if (mRewardSummeryScaleInAnimation == null)
        {
            mRewardSummeryScaleInAnimation = CurveConfig.LoadCurveConfig("Gui/Prorotype/Popup Gui/ChestRewardsAnimation/ChestRewardAnimation_RewardSummery_ScaleIn");
        }
        if (mRewardSummeryScaleOutAnimation == null)
        {
            mRewardSummeryScaleOutAnimation = CurveConfig.LoadCurveConfig("Gui/Prorotype/Popup Gui/ChestRewardsAnimation/ChestRewardAnimation_RewardSummery_ScaleOut");
        }

        // The backdrop is placed and scaled later by UpdateGuiPositions.
        mChestBackplate = CreateChestBackground(mRoot);

        mRedBackplate = AssamblePlaneGameObject(
            mRoot,
            mScale,
            "Gui/Prorotype/EndGame Gui/Red Backplate",
            "Red Backplate",
            ResourceUtils.MaterialType.GuiAlpha);
        mRedBackplateRenderer = mRedBackplate.GetComponent<MeshRenderer>();
        // The backing field starts at 0.01, so this assignment of 0 differs from it and the setter
        // really writes _Alpha 0 instead of returning early.
        redBackplateTransparency = 0;

        mBlackBackground = AssamblePlaneGameObject(
            mRoot,
            mScale,
            "Gui/Prorotype/Menu Gui/AvatarSelectionTransparentBackground",
            "Black Background",
            ResourceUtils.MaterialType.GuiAlpha);
        mBlackBackgroundRenderer = mBlackBackground.GetComponent<MeshRenderer>();
        // The backing field starts at 0.01, so this write goes through: alpha becomes 0 and the
        // plane is deactivated, because 0 is not above 0.02.
        blackPlateTransparency = 0;

        mIconGlowWave = AssamblePlaneGameObject(
            mRoot,
            mScale,
            "Gui/Prorotype/Shop Gui/IconGlowWave",
            "Icon Glow Wave",
            ResourceUtils.MaterialType.GuiAlpha);
        mIconGlowWaveRenderer = mIconGlowWave.GetComponent<MeshRenderer>();
        iconGlowWaveTransparency = 0;

        mChestGlowFront = AssamblePlaneGameObject(mRoot,
            mScale,
            "Gui/Prorotype/Popup Gui/ChestGlow_1",
            "Chest Glow",
            ResourceUtils.MaterialType.GuiAlpha);
        // Assigning localScale here replaces the mScale-multiplied scale that
        // AssamblePlaneGameObject set, while the back glow below keeps it and only shrinks it by
        // 0.75.
        mChestGlowFront.transform.localScale = new Vector3(0.65f, 0.6000003f, 0.6000003f);
        mChestGlowFrontRenderer = mChestGlowFront.GetComponent<MeshRenderer>();

        mChestGlowBack = AssamblePlaneGameObject(
            mRoot,
            mScale,
            "Gui/Prorotype/Popup Gui/ChestGlow_2",
            "Chest Glow",
            ResourceUtils.MaterialType.GuiAlpha);
        mChestGlowBack.transform.localScale *= 0.75f;
        mChestGlowBackRenderer = mChestGlowBack.GetComponent<MeshRenderer>();

        mRewardGlow = AssamblePlaneGameObject(
            mRoot,
            mScale,
            "Gui/Prorotype/Popup Gui/RewardGlow_1",
            "Reward Glow",
            ResourceUtils.MaterialType.GuiColorAlpha);
        mRewardGlowRenderer = mRewardGlow.GetComponent<MeshRenderer>();
        // Besides alpha 0, this sets the glow's scale to Lerp(0.3, 0.7, 0) = 0.3, because the
        // setter ties scale to transparency.
        rewardGlow = 0;

        mChestImpactWave = AssamblePlaneGameObject(
            mRoot,
            mScale,
            "Gui/Prorotype/Popup Gui/ChestImpactWave",
            "Chest Glow",
            ResourceUtils.MaterialType.GuiAlpha);
        mChestImpactWave.transform.localScale = new Vector3(0.5273138f, 0.2669942f, 0.1835582f);
        // chestImpactWaveScale multiplies this stored base scale, so the wave always grows with
        // the same proportions.
        mOriginalChestImpactWaveScale = mChestImpactWave.transform.localScale;
        mChestImpactWaveRenderer = mChestImpactWave.GetComponent<MeshRenderer>();
        chestImpactWaveTransparency = 0;

        // The chest particle spawner hangs under the popup root, is scaled to 5%, and stays
        // inactive until particlesEnabled turns true; mParticlesEnabled starts false, so the
        // setter's cached state matches the inactive object.
        var chestParticles = Resources.Load("Gui/Prorotype/Popup Gui/ChestParticles/ChestParticleSpawner") as GameObject;
        mChestParticles = Object.Instantiate(chestParticles);
        mChestParticles.transform.parent = mRoot.transform;
        mChestParticles.transform.localScale = Vector3.one * 0.05f;
        mChestParticles.SetActive(false);

        var rewardParticles = Resources.Load("Gui/Prorotype/Popup Gui/ChestParticles/RewardParticleSpawner") as GameObject;
        // The reward particle system is stopped here and played only when a reward finishes
        // animating in; Update never repositions it after UpdateGuiPositions.
        mRewardParticles = Object.Instantiate(rewardParticles).GetComponent<ParticleSystem>();
        mRewardParticles.transform.parent = mRoot.transform;
        mRewardParticles.transform.localScale = Vector3.one * 0.05f;
        mRewardParticles.Stop();

        chestGlowTransparency = 0;

        // The caption starts empty and invisible; UpdateTextAnimation fades it out, swaps it and
        // fades it in whenever the target text changes.
        mRewardText = new TextMeshShadow("Gui/Font/GOTHICB HiRes");
        mRewardText.layer = Layer;
        mRewardText.parent = mRoot.transform;
        mRewardText.localScale = Vector3.one * 0.0165f;
        mRewardText.anchor = TextAnchor.MiddleCenter;
        mRewardText.text = string.Empty;
        rewardTextTransparency = 0;

        // The collect button starts disabled and fully transparent; only the summary and exit
        // states enable it and change its transparency.
        mActionBtn = new GuiComplexButton(
            mRoot,
            ButtonTexture.OrangeSuperWide,
            0.16f,
            true,
            new ButtonConstructionElement[] { new TextElement(TextManager.GetText("Button_COLLECTREWARDS")) },
            0.012f)
        { enabled = false, soundClipOnRaycast = "GUI_CollectReward" };

        mActionBtn.transparency = 0;

        // The shadow object sits under the root, and the chestShadow property drives the
        // AvatarShadow's alpha and scale each frame.
        var shadowGameObject = new GameObject("Chest Shadow");
        shadowGameObject.gameObject.transform.parent = mRoot.transform;
        shadowGameObject.gameObject.layer = Layer;
        mChestShadow = shadowGameObject.AddComponent<AvatarShadow>();

        // LoadChest gives back the chest model, its Animation and the wrapping root that Update
        // moves; the collider goes on the model so OnInputClick can hit-test taps against it.
        mChest = LoadChest(iChestType, out mChestAnimation, out mChestRoot);
        mChestCollider = mChest.AddComponent<BoxCollider>();
        mChestCollider.size = new Vector3(2f, 0.8f, 0.8f);
        mChestCollider.center = new Vector3(0.58f, 0.35f, 0f);

        // Poses the chest at the first frame of its Open clip so it is shown closed before any
        // tap.
        SetDefaultAnimationState();

        var transformChildren = mChest.transform.GetComponentsInChildren<Transform>();
        // A lookup by name; when the bone is missing, Update positions the glows and particles
        // from the chest root instead and uses a fixed shadow value.
        mGlowRoot = transformChildren.FirstOrDefault(_child => _child.name.Equals("chest_open_hlp")); // The Gameobject that has the same position as the lid ornaments. 
        if (mGlowRoot == null)
        {
            Debug.LogError("Chest Popup: Unable to get Glow root (aka chest_open_hlp bone) to attach glow.");
        }

        // Tries the silver key first, then the golden one; when neither exists the key visibility
        // check in Update is skipped.
        mChestKey = transformChildren.FirstOrDefault(_child => _child.name.Equals("Silver_Key_close"));
        if (mChestKey == null)
        {
            mChestKey = transformChildren.FirstOrDefault(_child => _child.name.Equals("Golden_Key_close"));
        }
        if (mChestKey != null)
        {
            mChestKeyRenderer = mChestKey.GetComponent<MeshRenderer>();
        }

        // One icon is created per reward, in list order, which is also the reveal order; all start
        // hidden until activeReward or the summary layout enables them.
        if (iRewardsList != null && iRewardsList.Length > 0)
        {
            mRewardIcons = iRewardsList
                .Select(
                    _resource => new GuiPriceIcon(
                        mRoot,
                        _resource.resourceType,
                        _resource.value,
                        RewardSingeIconScale,
                        true))
                .ToArray();

            foreach (var rewardIcon in mRewardIcons)
            {
                rewardIcon.enable = false;
            }
        }

        // Lays out the popup once at construction; the base class may call it again later.
        UpdateGuiPositions();
    }
    #endregion

    #region Instance Members - Scene
    /// <summary>
    /// Swapping the active reward hides the previous icon, shows the new one at transparency 0 and
    /// sets a new target caption built from "Resource_" plus the resource, which starts the caption
    /// fade in UpdateTextAnimation; it also tints the reward glow for that resource.
    /// </summary>
    private GuiPriceIcon activeReward
    {
        get
        {
            return mActiveReward;
        }
        set
        {
            if (mActiveReward != null)
            {
                mActiveReward.enable = false;
            }

            mActiveReward = value;
            mActiveReward.enable = true;
            // Fade in the reward icon.
            activeRewardTransparency = 0;

            targetRewardText = TextManager.GetText("Resource_" + mActiveReward.resource);
            mRewardGlowRenderer.material.SetColor("_Color", GetResourceFxColor(mActiveReward.resource));
        }
    }

    /// <summary>
    /// Proxy for the active icon's transparency that tolerates no active reward: the getter then
    /// returns 0 and the setter does nothing.
    /// </summary>
    private float activeRewardTransparency
    {
        get
        {
            if (mActiveReward == null)
            {
                return 0f;
            }

            return mActiveReward.transparency;
        }
        set
        {
            if (mActiveReward == null)
            {
                return;
            }

            mActiveReward.transparency = value;
        }
    }

    /// <summary>
    /// Caption the text should show next; while it differs from activeRewardText,
    /// UpdateTextAnimation fades the visible caption out before swapping.
    /// </summary>
    private string targetRewardText
    {
        get { return mTargetRewardText; }
        set { mTargetRewardText = value; }
    }

    private string activeRewardText
    {
        get { return mActiveRewardText; }
        // Writes the mesh text and the cached string together, so the comparison in
        // UpdateTextAnimation matches what is on screen.
        set { mRewardText.text = value; mActiveRewardText = value; }
    }

    /// <summary>
    /// Direct proxy for the text mesh alpha with no clamping; UpdateTextAnimation pulls it toward
    /// -0.1 on purpose.
    /// </summary>
    private float rewardTextTransparency
    {
        get { return mRewardText.alpha; }
        set { mRewardText.alpha = value; }
    }

    /// <summary>
    /// This method sets the transparency of the black background plate.
    /// </summary>
    private float blackPlateTransparency
    {
        get
        {
            return mBlackPlateTransparency;
        }
        set
        {
            // Clamps to 0..1 and returns early on no change, so repeated assignments of the same
            // value cost no material write.
            float transparency = Mathf.Clamp01(value);
            if (mBlackPlateTransparency == transparency)
            {
                return;
            }

            mBlackPlateTransparency = transparency;
            mBlackBackgroundRenderer.material.SetFloat("_Alpha", transparency);
            // The plane is turned off at 0.02 and below, so a nearly transparent plate is not
            // rendered at all.
            mBlackBackground.SetActive(transparency > 0.02f);
        }
    }
    /// <summary>
    /// This methods enables the chests shaking effect.
    /// </summary>
    public float shakePower
    {
        get
        {
            return mShakePower;
        }
        set
        {
            // Clamped to 0..0.03: each chest hit adds 0.01, so three quick hits reach the cap, and
            // Update decays the value toward 0.
            mShakePower = Mathf.Clamp(value, 0f, 0.03f);
        }
    }

    private float redBackplateTransparency
    {
        get
        {
            return mRedBackplateTransparency;
        }
        set
        {
            // Same clamp-and-skip pattern as the black plate, but the red plate stays active at
            // any alpha.
            float transparency = Mathf.Clamp01(value);
            if (mRedBackplateTransparency == transparency)
            {
                return;
            }

            mRedBackplateTransparency = transparency;
            mRedBackplateRenderer.material.SetFloat("_Alpha", transparency);
        }
    }

    private bool chestInFloatingPosition
    {
        get
        {
            return mChestInFloatingPoint;
        }
        set
        {
            // Every assignment of false resets the descent timer, not only the first. ChestOpen
            // assigns false on each frame after 0.5 s, so the timer is reset on each of those
            // frames and only accumulates once the state machine has left ChestOpen.
            mChestInFloatingPoint = value;
            if (!value)
            {
                mChestDescendingFromFloatingPointTime = 0f;
            }
        }
    }

    private bool particlesEnabled
    {
        get
        {
            return mParticlesEnabled;
        }
        set
        {
            // Toggles the spawner only on a real change, so assigning the same value every frame
            // is cheap.
            if (value == mParticlesEnabled)
            {
                return;
            }

            mParticlesEnabled = value;
            mChestParticles.SetActive(value);
        }
    }

    private float iconGlowWaveTransparency
    {
        get
        {
            return mIconGlowWaveTransparency;
        }
        set
        {
            float transparency = Mathf.Clamp01(value);
            if (mIconGlowWaveTransparency == transparency)
            {
                return;
            }

            mIconGlowWaveTransparency = transparency;
            mIconGlowWaveRenderer.material.SetFloat("_Alpha", transparency);
        }
    }

    private float chestShadow
    {
        get
        {
            return mChestShadowValue;
        }
        set
        {
            // No clamp: a value v gives shadow alpha 1 - v and scale 1 + v, for example 0.5 gives
            // alpha 0.5 and scale 1.5.
            if (mChestShadowValue == value)
            {
                return;
            }

            mChestShadowValue = value;
            mChestShadow.UpdateShadowAlpha((1f - value));
            mChestShadow.gameObject.transform.localScale = Vector3.one * (1f + value);
        }
    }

    private float rewardGlow
    {
        get
        {
            return mRewardGlowTransparency;
        }
        set
        {
            // Alpha and scale move together: 0 gives scale 0.3, 0.6 gives 0.3 + 0.4 × 0.6 = 0.54,
            // and 1 gives 0.7.
            float transparency = Mathf.Clamp01(value);
            if (mRewardGlowTransparency == transparency)
            {
                return;
            }

            mRewardGlowTransparency = transparency;
            mRewardGlowRenderer.material.SetFloat("_Alpha", transparency);
            mRewardGlow.transform.localScale = Vector3.one * Mathf.Lerp(0.3f, 0.7f, transparency);
        }
    }

    private float chestImpactWaveTransparency
    {
        get
        {
            return mChestImpactWaveTransparency;
        }
        set
        {
            float transparency = Mathf.Clamp01(value);
            if (mChestImpactWaveTransparency == transparency)
            {
                return;
            }

            mChestImpactWaveTransparency = transparency;
            mChestImpactWaveRenderer.material.SetFloat("_Alpha", transparency);
        }
    }

    /// <summary>
    /// Unclamped multiplier on the wave's base scale; Update raises it by 3.5 per second while the
    /// impact wave runs.
    /// </summary>
    private float chestImpactWaveScale
    {
        get
        {
            return mChestImpacrWaveScale;
        }
        set
        {
            if (mChestImpacrWaveScale == value)
            {
                return;
            }

            mChestImpacrWaveScale = value;
            mChestImpactWave.transform.localScale = mOriginalChestImpactWaveScale * value;
        }
    }

    /// <summary>
    /// Uniform scale; the getter reads only the x component.
    /// </summary>
    private float iconGlowWaveScale
    {
        get
        {
            return mIconGlowWave.transform.localScale.x;
        }
        set
        {
            mIconGlowWave.transform.localScale = Vector3.one * value;
        }
    }

    /// <summary>
    /// One value drives both glow planes at different strengths: at 1 the front gets alpha 0.4 and
    /// the back gets 0.9.
    /// </summary>
    private float chestGlowTransparency
    {
        get
        {
            return mChestGlowTransparency;
        }
        set
        {
            float transparency = Mathf.Clamp01(value);
            if (mChestGlowTransparency == transparency)
            {
                return;
            }

            mChestGlowTransparency = transparency;
            mChestGlowFrontRenderer.material.SetFloat("_Alpha", (transparency * 0.4f));
            mChestGlowBackRenderer.material.SetFloat("_Alpha", (transparency * 0.9f));
        }
    }

    /// <summary>
    /// Assigning a different sub-state resets mRewardStateTime to 0, so each sub-state's lerpFactor
    /// starts from 0; assigning the current sub-state leaves the timer running.
    /// </summary>
    private SingleRewardState singeSingleRewardState
    {
        get
        {
            return mSingleRewardState;
        }
        set
        {
            if (mSingleRewardState == value)
            {
                return;
            }

            mSingleRewardState = value;
            mRewardStateTime = 0f;
        }
    }
    #endregion

    #region GuiPopup

    protected override string popupName
    {
        get
        {
            return "Shop Chest";
        }
    }

    /// <summary>
    /// Derives the visible world rectangle from the viewport corners at depth 0 and places the
    /// elements relative to it and to fixed points.
    /// </summary>
    public override void UpdateGuiPositions()
    {
        base.UpdateGuiPositions();

        Vector3 leftBottom = mGuiCamera.ViewportToWorldPoint(new Vector3(0.0f, 0.0f, 0f));
        Vector3 rightTop = mGuiCamera.ViewportToWorldPoint(new Vector3(1f, 1f, 0f));
        float cameraViewWidth = Mathf.Abs(leftBottom.x - rightTop.x);
        var cameraSize = new Vector2(cameraViewWidth, Mathf.Abs(leftBottom.y - rightTop.y));

        mChestBackplate.transform.localPosition = new Vector3(0, 0, -0.12f);
        mChestBackplate.transform.localScale = new Vector3(1, 1, 1);

        Vector2 guiWindowOffset = new Vector2(0, 0.1f);

        // The button sits on the bottom edge lifted by its half height plus 0.1: with a view
        // height of 2 and a half height of 0.05, y = -1 + 0.05 + 0.1 = -0.85.
        mActionBtn.position = new Vector3(0, -cameraSize.y * 0.5f + mActionBtn.bounds.extents.y + guiWindowOffset.y, -0.6f);
        mRedBackplate.transform.position = new Vector3(0, 0.28f, -0.21f);
        // The red band's width is the left edge x times 2.001, and its y scale is 0 because the
        // plane lies flat in its local x-z.
        mRedBackplate.transform.localScale = new Vector3(leftBottom.x * 2.001f, 0, 0.16f);
        mBlackBackground.transform.position = new Vector3(0, 0, -0.24f);
        // Both extents are 2.01 times the top-right corner's coordinates, slightly more than twice
        // the distance from the origin to that corner.
        mBlackBackground.transform.localScale = new Vector3(rightTop.x, 0, rightTop.y) * 2.01f;
        // The caption sits 0.003 above the red band's centre and 0.01 in front of it.
        mRewardText.position = mRedBackplate.transform.position + new Vector3(0, 0.03f * 0.1f, -0.01f);
        mIconGlowWave.transform.position = RewardIconPositionPoint + new Vector3(0, 0, 0.01f);
        mRewardParticles.transform.position = RewardIconPositionPoint + new Vector3(0, 0, 0.01f);
        mRewardGlow.transform.position = RewardIconPositionPoint + new Vector3(0, 0, 0.01f);

        mChestShadow.gameObject.transform.localPosition = new Vector3(0f, -0.56f, -0.4f);
        mChestShadow.gameObject.transform.eulerAngles = new Vector3(333.5571f, 0, 0);
    }
    #endregion

    /// <summary>
    /// Each frame runs the caption fade, the front-glow wobble, the key visibility, the impact
    /// wave, the chest float and shake, glow following and shadow, and only then the state-specific
    /// step.
    /// </summary>
    public override void Update(float iDeltaTime)
    {
        base.Update(iDeltaTime);

        mActivityTime += iDeltaTime;

        UpdateTextAnimation(iDeltaTime);

        var chestGlowFrontStart = new Vector3(270, 0, 0);
        var chestGlowFrontEnd = new Vector3(285, 90, 270);
        // PingPong of real time at 0.1 sweeps 0 to 1 in 10 s and back; the Lerp by delta time then
        // smooths it, so the wobble does not snap.
        float lerpFactor = Mathf.PingPong(Time.realtimeSinceStartup * 0.1f, 1f);
        mChestGlowSmoothedPingPong = Mathf.Lerp(mChestGlowSmoothedPingPong, lerpFactor, iDeltaTime);
        float chestGlowFrontEulerAngleX = Mathf.LerpAngle(chestGlowFrontStart.x, chestGlowFrontEnd.x, mChestGlowSmoothedPingPong);
        float chestGlowFrontEulerAngleY = Mathf.LerpAngle(chestGlowFrontStart.y, chestGlowFrontEnd.y, mChestGlowSmoothedPingPong);
        float chestGlowFrontEulerAngleZ = Mathf.LerpAngle(chestGlowFrontStart.z, chestGlowFrontEnd.z, mChestGlowSmoothedPingPong);
        mChestGlowFront.transform.localEulerAngles = new Vector3(chestGlowFrontEulerAngleX, chestGlowFrontEulerAngleY, chestGlowFrontEulerAngleZ);

        if (mChestKey != null)
        {
            // Check if the lid is lower then the Key position, if so hide the key.
            float realLidZPosition = mChestType == ChestType.Gold ? 0.45f : 0.59f;
            // The key renders only while its world x is below 0.45 for gold chests or 0.59 for the
            // others.
            mChestKeyRenderer.enabled = mChestKey.position.x < realLidZPosition;
        }

        if (mAnimateChestImpactWave)
        {
            // The timer runs at 1.5 times speed, so the wave lasts about 0.67 s and its scale
            // grows by about 3.5 × 0.67 = 2.33 over that time.
            mChestImpactWaveTime += iDeltaTime * 1.5f;
            chestImpactWaveScale += (iDeltaTime * 3.5f);
            chestImpactWaveTransparency = mGlowWaveTransparency.Evaluate(mChestImpactWaveTime);
            if (mChestImpactWaveTime > 1f)
            {
                mAnimateChestImpactWave = false;
            }
        }

        Vector3 chestBasePosition = new Vector3(0, -0.65f, -0.5f);
        if (chestInFloatingPosition)
        {
            // Target hover height is 0.30 plus a bob of 0 to 0.03 that takes 1.5 s each way; the
            // Lerp by delta time × 3 eases toward it.
            float floating = Mathf.PingPong(mActivityTime * 0.02f, 0.03f);
            mChestFloatingPoint = Mathf.Lerp(mChestFloatingPoint, 0.30f + floating, (iDeltaTime * 3));
        }
        else
        {
            mChestDescendingFromFloatingPointTime += iDeltaTime;
            // When not floating, the height is read from the impact curve over the descent time,
            // from 0.30 down to 0.
            mChestFloatingPoint = Mathf.Lerp(
                0.30f,
                0f,
                mChestImpactPositionAnimation.Evaluate(mChestDescendingFromFloatingPointTime));
        }
        // Shake decays toward 0, and the random x/y offset below is drawn again every frame and
        // scaled by the current power.
        shakePower = Mathf.Lerp(shakePower, 0f, (iDeltaTime * 4));

        Vector3 shakeOffset = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), 0f) * shakePower;
        mChestRoot.transform.localPosition = chestBasePosition + new Vector3(0, mChestFloatingPoint, 0) + shakeOffset;

        if (mGlowRoot != null)
        {
            // The glows and chest particles follow the lid bone in world space with fixed offsets.
            mChestGlowFront.transform.position = mGlowRoot.position + new Vector3(0.12f, 0.04f, -0.05f);
            mChestGlowBack.transform.position = mGlowRoot.position + new Vector3(0.08f, 0.04f, -0.06f);
            mChestParticles.transform.position = mGlowRoot.position + new Vector3(0.08f, 0.01f, -0.15f);
            float yPosition = mGlowRoot.position.y;
            float startYPosition = 0.17f;
            float distance = 6.3f;
            // Mathf.Lerp clamps its factor, so the value is clamp01(-(y + 0.17) × 6.3): y = -0.25
            // gives 0.504 and a shadow of 0.752, y at or above -0.17 gives 0.5, and y at or below
            // about -0.33 gives 1.
            float lerpFactorChestShadow = Mathf.Lerp(0, 1, (yPosition + startYPosition) * -distance);
            chestShadow = 0.5f + (lerpFactorChestShadow * 0.5f);
        }
        else
        {
            // Fallback without the lid bone: positions come from the chest root's local position
            // plus offsets, and the shadow value stays at 0.5.
            mChestGlowFront.transform.localPosition = mChestRoot.transform.localPosition + new Vector3(0f, 0.4f, -0.05f);
            mChestGlowBack.transform.position = mChestRoot.transform.localPosition + new Vector3(0, 0.4f, -0.06f);
            mChestParticles.transform.position = mChestRoot.transform.localPosition + new Vector3(0, 0.4f, -0.15f);
            chestShadow = 0.5f;
        }

        // The impact wave stays fixed just above the chest's base position regardless of float or
        // shake.
        mChestImpactWave.transform.localPosition = chestBasePosition + new Vector3(0, 0.07f, 0.15f);
        switch (mActiveDisplayState)
        {
            case DisplayState.ChestClosed:
            {
                particlesEnabled = false;
                redBackplateTransparency = 0;
                chestGlowTransparency = 0;

                // While closed, the dark backdrop eases toward 0.6 alpha and the chest hovers.
                blackPlateTransparency = Mathf.Lerp(blackPlateTransparency, 0.6f, (iDeltaTime * 3));

                chestInFloatingPosition = true;
                // The popup opens on the third chest hit, because mClosedChestTap must exceed 2.
                if (mClosedChestTap > 2)
                {
                    mActiveDisplayState = DisplayState.ChestOpen;

                    PlayAnimation(ChestAnimation.Open);
                }
                break;
            }
            case DisplayState.ChestOpen:
            {
                mOpenChestAnimationTime += iDeltaTime;

                float durationToEnd = 1.0f;
                float openLerpFactor = mOpenChestAnimationTime / durationToEnd;
                // The factor grows with elapsed time, so the fade speeds up and reaches exactly 0
                // once one second has passed.
                blackPlateTransparency = Mathf.Lerp(blackPlateTransparency, 0f, openLerpFactor);

                // The chest hovers for the first 0.5 s of opening and then starts its descent.
                chestInFloatingPosition = mOpenChestAnimationTime < 0.5f;

                if (mOpenChestAnimationTime > 1f)
                {
                    AnimateChestImpactWave();

                    particlesEnabled = true;

                    // Resetting the timer and the tap counter keeps the hits used to open the
                    // chest from also advancing past the first reward.
                    mOpenChestAnimationTime = 0;
                    mActiveRewardIndex = 0;
                    // Starts the reveal at the first icon, which also sets its caption and glow
                    // tint.
                    this.activeReward = mRewardIcons[mActiveRewardIndex];
                    mClosedChestTap = 0;
                    mActiveDisplayState = DisplayState.SingleReward;
                    SoundSystem.PlayAudioClipGroup("GUI_Chest_SpawnReward");
                }
                break;
            }
            case DisplayState.SingleReward:
            {
                UpdateSingleRewardState(iDeltaTime);
                break;
            }
            case DisplayState.RewardSummery:
            {
                UpdateRewardSummeryState(iDeltaTime);
                break;
            }
            case DisplayState.CollectingExiting:
            {
                UpdateCollectingExitingState(iDeltaTime);
                break;
            }
        }
    }

    /// <summary>
    /// The summary layout is recomputed every frame, so the upward offset added below is relative
    /// to the layout, not cumulative; mRewardStateSummeryTime is not advanced here, so the icons'
    /// floating sway stays frozen.
    /// </summary>
    private void UpdateCollectingExitingState(float iDeltaTime)
    {
        mCollectingExitingTime += iDeltaTime;

        particlesEnabled = false;

        // Fade out Chest Glow.
        chestGlowTransparency = Mathf.Lerp(chestGlowTransparency, 0f, (iDeltaTime * 8));

        mActionBtn.enabled = true;

        // Fade out action button. 
        mActionBtn.transparency = Mathf.Lerp(mActionBtn.transparency, 0, (iDeltaTime * 4));
        redBackplateTransparency = Mathf.Lerp(redBackplateTransparency, 0, (iDeltaTime * 4));
        blackPlateTransparency = Mathf.Lerp(blackPlateTransparency, 1, (iDeltaTime * 4));
        SetProceduralRewardSummeryPosition();

        for (int i = 0; i < mRewardIcons.Length; i++)
        {
            // Icons leave 0.1 s apart: at 0.5 s icon 2 has timeStep 0.3, so it rises 0.03 and has
            // transparency 1 - 0.3 × 1.7 = 0.49.
            float timeStep = mCollectingExitingTime - (0.1f * i);
            var scaleStep = mRewardSummeryScaleOutAnimation.Evaluate(timeStep);
            mRewardIcons[i].position += new Vector3(0, Mathf.Lerp(0, 0.1f, (timeStep * 1f)), 0);
            mRewardIcons[i].scale = Vector3.one * Mathf.Lerp(0.3f, RewardSummeryIconScaleMultiplier, scaleStep);
            mRewardIcons[i].transparency = Mathf.Lerp(1, 0, (timeStep * 1.7f));
        }

        // The exit lasts 0.9 s before the popup disables itself.
        if (mCollectingExitingTime > 0.9f)
        {
            Disable();
        }
    }

    /// <summary>
    /// The summary fades the collect button in and staggers the icons in; it changes state only
    /// when OnInputClick sees a click on the button.
    /// </summary>
    private void UpdateRewardSummeryState(float iDeltaTime)
    {
        mRewardStateSummeryTime += iDeltaTime;

        particlesEnabled = false;

        // Fade out Chest Glow.
        chestGlowTransparency = Mathf.Lerp(chestGlowTransparency, 0, (iDeltaTime * 8));

        mActionBtn.enabled = true;

        // Fade in action button.
        mActionBtn.transparency = Mathf.Lerp(mActionBtn.transparency, 1, (iDeltaTime * 4));
        redBackplateTransparency = Mathf.Lerp(redBackplateTransparency, 0, (iDeltaTime * 4));
        SetProceduralRewardSummeryPosition();

        for (int i = 0; i < mRewardIcons.Length; i++)
        {
            // Icon i starts 0.7 + 0.1 × i seconds into the summary, so with four rewards the last
            // one begins at 1.0 s; transparency follows the same curve value as scale.
            float timeStep = mRewardStateSummeryTime - (0.1f * i) - 0.7f;
            var scaleStep = mRewardSummeryScaleInAnimation.Evaluate(timeStep);
            mRewardIcons[i].scale = Vector3.one * Mathf.Lerp(0.3f, RewardSummeryIconScaleMultiplier, scaleStep);
            mRewardIcons[i].transparency = Mathf.Lerp(0, 1, scaleStep);
        }
    }

    /// <summary>
    /// Splits the icons into two centred rows, the top one taking the extra icon: five rewards give
    /// a top row of 3 and a bottom row of 2, and one reward gives a single row at the centre.
    /// </summary>
    private void SetProceduralRewardSummeryPosition()
    {
        var iconCenterPosition = new Vector3(0f, 0.4f);

        int topCount = (mRewardIcons.Length / 2) + (mRewardIcons.Length % 2);
        int bottomCount = mRewardIcons.Length / 2;
        foreach (var rewardIcon in mRewardIcons)
        {
            rewardIcon.enable = true;
            // Each icon is reset to the summary scale before the bounds are read, so the layout
            // does not depend on the animated scales that callers set afterwards.
            rewardIcon.scale = Vector3.one * RewardSummeryIconScaleMultiplier;
        }

        // Every slot is sized from the first icon's bounds.
        var iconBounds = mRewardIcons[0].bounds;

        float topRowSize = topCount == 1
            ? iconBounds.size.x
            : (iconBounds.size.x * topCount) + ((0.04f * (topCount - 1)));

        float bottomRowSize = bottomCount == 1
            ? iconBounds.size.x
            : (iconBounds.size.x * bottomCount) + ((0.04f * (bottomCount - 1)));
        float yPadding = bottomCount == 0 ? 0f : iconBounds.extents.y + 0.02f;
        for (int i = 0; i < mRewardIcons.Length; i++)
        {
            bool isTopRow = i < topCount;
            int rowIndex = isTopRow ? i : i - topCount;
            float rowSize = isTopRow ? topRowSize : bottomRowSize;
            // Centres each row: with width 0.2, a top row of 3 is 0.68 wide, giving x = -0.24, 0
            // and 0.24.
            float positionX = -rowSize * 0.5f + iconBounds.extents.x + ((iconBounds.size.x + 0.04f) * rowIndex);
            // Despite its name this value becomes the y component; rows sit at 0.4 plus or minus
            // the half icon height plus 0.02, and no offset applies when there is no bottom row.
            float positionZ = iconCenterPosition.y + (isTopRow ? yPadding : -yPadding);

            // Each icon sways on a sine whose phase trails by 0.4 per index, 0.008 in x and 0.005
            // in y.
            float floatAnimationIndex = mRewardStateSummeryTime - (0.4f) * i;
            float floatingOffsetX = Mathf.Sin(floatAnimationIndex) * 0.008f;
            float floatingOffsetZ = Mathf.Sin(floatAnimationIndex + 0.4f) * 0.005f;

            mRewardIcons[i].position = new Vector3(positionX + floatingOffsetX, positionZ + floatingOffsetZ, -0.35f);
        }
    }

    private void UpdateTextAnimation(float iDeltaTime)
    {
        if (targetRewardText != activeRewardText)
        {
            // The target is -0.1, below zero, so the alpha crosses 0.05 in finite time: at 60 fps
            // from alpha 1 the gap to -0.1 shrinks by 0.85 per frame and the swap comes after
            // about 13 frames.
            rewardTextTransparency = Mathf.Lerp(rewardTextTransparency, -0.1f, iDeltaTime * 9f);
            if (rewardTextTransparency < 0.05f)
            {
                activeRewardText = targetRewardText;
            }
            // The appearance curve restarts from 0 after each swap because this timer is held at 0
            // while fading out.
            mTextAppearenceTime = 0;
        }
        else
        {
            mTextAppearenceTime += iDeltaTime;

            rewardTextTransparency = mTextAppearenceAnimation.Evaluate(mTextAppearenceTime);
        }
    }

    private void UpdateSingleRewardState(float iDeltaTime)
    {
        // Computed before any transition, so it reflects the reward shown when the frame began.
        bool hasNextElement = mActiveRewardIndex + 1 < mRewardIcons.Length;
        float lerpTime;
        mRewardStateTime += iDeltaTime;
        switch (singeSingleRewardState)
        {
            case SingleRewardState.AnimateIn:
                lerpTime = 0.5f;
                break;
            case SingleRewardState.WaitingForTap:
                lerpTime = 1f;
                break;
            case SingleRewardState.AnimateOut:
                lerpTime = 0.3f;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
        // Sub-state durations are 0.5 s in, 1 s waiting and 0.3 s out, and lerpFactor is the
        // elapsed fraction of the current one.
        float lerpFactor = mRewardStateTime / lerpTime;

        redBackplateTransparency = Mathf.Lerp(redBackplateTransparency, 1f, iDeltaTime * 4);

        if (singeSingleRewardState == SingleRewardState.AnimateIn)
        {
            chestGlowTransparency = Mathf.Lerp(chestGlowTransparency, 1, iDeltaTime * 8);
        }
        else
        {
            // After the in-animation the chest glow eases toward a pulse between 0.1 and 0.5 that
            // takes about 1.33 s each way.
            chestGlowTransparency = Mathf.Lerp(chestGlowTransparency, Mathf.PingPong(Time.realtimeSinceStartup * 0.3f, 0.4f) + 0.1f, iDeltaTime * 1.5f);
        }

        if (mAnimateGlowWave)
        {
            // While active, the glow wave grows from scale 0.25 to 0.45 over about 0.67 s and its
            // alpha comes from the wave curve.
            mGlowWaveAnimationTime += iDeltaTime * 1.5f;
            iconGlowWaveScale = Mathf.Lerp(0.25f, 0.45f, mGlowWaveAnimationTime);
            iconGlowWaveTransparency = mGlowWaveTransparency.Evaluate(mGlowWaveAnimationTime);
            if (mGlowWaveAnimationTime > 1f)
            {
                mAnimateGlowWave = false;
            }
        }

        float singleRewardTransparency;
        switch (singeSingleRewardState)
        {
            case SingleRewardState.AnimateIn:
                singleRewardTransparency = mSingleRewardTransparencyAnimation.Evaluate(lerpFactor);
                break;
            case SingleRewardState.WaitingForTap:
                singleRewardTransparency = 1;
                break;
            case SingleRewardState.AnimateOut:
                // Lerps from the current transparency toward 0 with a growing factor, reaching 0
                // once the 0.3 s out phase is complete.
                singleRewardTransparency = Mathf.Lerp(activeRewardTransparency, 0f, lerpFactor);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
        
        activeRewardTransparency = singleRewardTransparency;

        Vector3 startPosition = new Vector3(0, -0.1f, -0.608f);
        Vector3 endPosition = RewardIconPositionPoint;
        Vector3 positionChangeOverTime;
        if (singeSingleRewardState == SingleRewardState.AnimateIn)
        {
            float positionLerpValue = mSingleRewardPositionAnimation.Evaluate(lerpFactor);
            // LerpUnclamped lets curve values above 1 overshoot the rest point, so the icon rises
            // from below and can pass its target before settling.
            positionChangeOverTime = Vector3.LerpUnclamped(startPosition, endPosition, positionLerpValue);
        }
        else
        {
            positionChangeOverTime = endPosition;
        }
        this.activeReward.position = positionChangeOverTime;
        const float rewardIconEndScale = RewardSummeryIconScaleMultiplier;
        if (singeSingleRewardState == SingleRewardState.AnimateIn && !mGlowWaveSpawned && rewardIconEndScale <= lerpFactor)
        {
            mGlowWaveSpawned = true;
        }

        Vector3 scaleChangeOverTime;
        if (singeSingleRewardState == SingleRewardState.AnimateIn)
        {
            // The Y curve multiplies only the height, giving a squash on top of the uniform scale
            // curve.
            float scaleYValue = mSingleRewardScaleYAnimation.Evaluate(lerpFactor);
            float scaleValue = mSingleRewardScaleAnimation.Evaluate(lerpFactor);
            scaleChangeOverTime = new Vector3(1f, scaleYValue, 1f) * scaleValue;
        }
        else
        {
            scaleChangeOverTime = Vector3.one;
        }
        this.activeReward.scale = scaleChangeOverTime;

        if (singeSingleRewardState == SingleRewardState.WaitingForTap)
        {
            // The target of -0.05 lies below the setter's clamp, so the glow actually reaches 0
            // instead of only approaching it.
            rewardGlow = Mathf.Lerp(rewardGlow, 0.6f, iDeltaTime * 10);
        }
        else
        {
            rewardGlow = Mathf.Lerp(rewardGlow, -0.05f, iDeltaTime * 8);
        }

        // Transitions are checked after this frame's visuals, so a new sub-state's visuals begin
        // on the next frame with its timer at 0.
        if (singeSingleRewardState == SingleRewardState.AnimateIn)
        {
            if (lerpFactor >= 1f)
            {
                mRewardParticles.Play();
                singeSingleRewardState = SingleRewardState.WaitingForTap;
            }
        }
        else if (singeSingleRewardState == SingleRewardState.WaitingForTap)
        {
            // Any chest hit while waiting moves on, since each hit increments mClosedChestTap.
            if (mClosedChestTap > 0)
            {
                mRewardParticles.Stop();
                singeSingleRewardState = SingleRewardState.AnimateOut;
            }
        }
        else if (singeSingleRewardState == SingleRewardState.AnimateOut)
        {
            if (lerpFactor >= 1f)
            {
                if (hasNextElement)
                {
                    // The tap counter is cleared so the hit that ended this reward cannot also end
                    // the next one.
                    mClosedChestTap = 0;
                    PlayAnimation(ChestAnimation.SpawnReward);
                    mGlowWaveSpawned = false;
                    mActiveRewardIndex++;
                    activeReward = mRewardIcons[mActiveRewardIndex];
                    SoundSystem.PlayAudioClipGroup("GUI_Chest_SpawnReward");
                    singeSingleRewardState = SingleRewardState.AnimateIn;
                }
                else
                {
                    // Last reward done: the reveal effects and caption are cleared, the chest
                    // closes and the summary starts with its timer at 0.
                    mClosedChestTap = 0;
                    iconGlowWaveTransparency = 0;
                    mGlowWaveSpawned = false;
                    rewardGlow = 0;
                    targetRewardText = string.Empty;
                    singeSingleRewardState = SingleRewardState.AnimateIn;
                    mRewardStateSummeryTime = 0;
                    PlayAnimation(ChestAnimation.Close);
                    mActiveDisplayState = DisplayState.RewardSummery;
                }
            }
        }
    }

    /// <summary>
    /// Restarts the impact wave from zero scale; Update's wave block then runs until its timer
    /// passes 1.
    /// </summary>
    private void AnimateChestImpactWave()
    {
        chestImpactWaveScale = 0f;
        mAnimateChestImpactWave = true;
        mChestImpactWaveTime = 0f;
    }

    /// <summary>
    /// Starts a glow wave run that UpdateSingleRewardState steps while the reveal is active.
    /// </summary>
    private void AnimateGlowWave()
    {
        mAnimateGlowWave = true;
        mGlowWaveAnimationTime = 0;
    }

    public override void Destroy()
    {
        base.Destroy();

        // The callback runs at most once because it is cleared after the call, even if Destroy is
        // invoked again.
        if (mEndingCallback != null)
        {
            mEndingCallback();
            mEndingCallback = null;
        }
    }

    #region Input
    protected override void OnInputClick(Ray iTouchRay)
    {
        RaycastHit hit;
        // Hits are counted in every state: the counter opens the chest, advances revealed rewards,
        // and adds 0.01 shake per hit, with the ray limited to 100 units.
        if (mChestCollider.Raycast(iTouchRay, out hit, 100f))
        {
            shakePower += 0.01f;
            mClosedChestTap += 1;
            SoundSystem.PlayAudioClipGroup("GUI_Chest_Hit");
        }

        // A button press is honoured only in the summary state; clicks at other times are ignored.
        if (mActionBtn.Raycast(iTouchRay) && mActiveDisplayState == DisplayState.RewardSummery)
        {
            mActiveDisplayState = DisplayState.CollectingExiting;
        }
    }
    #endregion

    #region Helper Methods - Gui
    /// <summary>
    /// Animations the specified animation and the requested time and speed.
    /// </summary>
    /// <param name="iAnimation"> The animation. </param>
    private void PlayAnimation(ChestAnimation iAnimation)
    {
        // Clip lookup uses the enum member's name, so the chest's clips must carry exactly those
        // names.
        string animationName = iAnimation.ToString();

        this.mChestAnimation[animationName].speed = ChestAnimationSpeed;
        // ClampForever holds the last frame when the clip ends, so an opened or closed chest keeps
        // its pose.
        this.mChestAnimation[animationName].wrapMode = WrapMode.ClampForever;
        this.mChestAnimation[animationName].time = 0;

        this.mChestAnimation.Play(animationName);
    }

    /// <summary>
    /// Sets the default animation state where the chest is closed.
    /// </summary>
    private void SetDefaultAnimationState()
    {
        // Plays Open, rewinds it to time 0, applies that pose immediately with Sample and stops,
        // leaving the chest closed and motionless.
        string animationState = ChestAnimation.Open.ToString();

        this.mChestAnimation.Play(animationState);
        this.mChestAnimation[animationState].time = 0;
        this.mChestAnimation.Sample();
        this.mChestAnimation.Stop();
    }

    /// <summary>
    /// Loads the chest of the correct type.
    /// </summary>
    /// <param name="iType"> Type of the chest. </param>
    /// <param name="outAnimation"> The animation of the chest. </param>
    /// <param name="outChestRoot"> The chest root gameobject. </param>
    /// <returns> The chest gameobject. </returns>
    private GameObject LoadChest(ChestType iType, out Animation outAnimation, out GameObject outChestRoot)
    {
        string filePath;

        switch (iType)
        {
            case ChestType.Wood:
            {
                filePath = "Gui/Prorotype/Shop Gui/ChestAnimation/chest_wood";
                break;
            }
            case ChestType.Silver:
            {
                filePath = "Gui/Prorotype/Shop Gui/ChestAnimation/chest_silver";
                break;
            }
            case ChestType.Gold:
            {
                filePath = "Gui/Prorotype/Shop Gui/ChestAnimation/chest_gold";
                break;
            }
            default:
                // Chest types other than wood, silver and gold throw instead of loading a prefab.
                throw new ArgumentOutOfRangeException("iType", iType, null);
        }

        GameObject chestPrefab = Resources.Load(filePath) as GameObject;
        GameObject instantiatedChest = Object.Instantiate(chestPrefab);
        outAnimation = instantiatedChest.GetComponent<Animation>();

        // The wrapper root carries the 90° turn and the (0.1, 1, 1) scale, and Update moves this
        // root, so the model itself stays at the root's origin.
        GameObject chestRoot = new GameObject("Chest Root");
        chestRoot.transform.parent = mRoot.transform;
        chestRoot.transform.localEulerAngles = new Vector3(0, 90, 0);
        chestRoot.layer = Layer;

        instantiatedChest.transform.parent = chestRoot.transform;
        instantiatedChest.transform.localPosition = Vector3.zero;
        instantiatedChest.transform.localEulerAngles = Vector3.zero;
        instantiatedChest.layer = Layer;

        chestRoot.transform.localScale = new Vector3(0.1f, 1f, 1);

        outChestRoot = chestRoot;
        return instantiatedChest;
    }

    private GameObject CreateChestBackground(GameObject iRoot)
    {
		// Loads and instantiates the backdrop under iRoot on the popup's layer; its position and
		// scale come later from UpdateGuiPositions.
		GameObject background = Resources.Load("Gui/Prorotype/Shop Gui/MenuChest_Background") as GameObject;
		background = Object.Instantiate(background);
        background.layer = Layer;
        background.transform.parent = iRoot.transform;
        return background;
    }

    protected GameObject AssamblePlaneGameObject(
        GameObject iRoot,
        float iSize,
        string iTextureLocation,
        string iName,
        ResourceUtils.MaterialType iMaterialType = ResourceUtils.MaterialType.Gui)
    {
        // Builds a textured plane, parents it under iRoot, puts it on the popup's layer and
        // multiplies its existing scale by iSize.
        GameObject planeObject = ResourceUtils.AssemblePlaneGOFromTexture(iTextureLocation, iMaterialType, iName);
        planeObject.transform.parent = iRoot.transform;
        planeObject.layer = Layer;
        planeObject.transform.localScale *= iSize;
        return planeObject;
    }

    private Color GetResourceFxColor(Resource iActiveRewardResource)
    {
        // Gems, Keys and any resource not listed fall through to white.
        switch (iActiveRewardResource)
        {
            case Resource.Coins:
                return new Color32(27, 169, 44, 255); // Adjusted color that looks like shop green.
            case Resource.Gems:
            case Resource.Keys:
                break;
            case Resource.Magnet:
            case Resource.ScoreBoost:
            case Resource.Shield:
            case Resource.PotionEnchanter:
                return new Color32(81, 148, 184, 255);
            case Resource.Eye:
            case Resource.Brain:
                return new Color32(240, 198, 66, 255);
        }

        return Color.white;
    }
    #endregion

    #region Helper Classes
    /// <summary>
    /// Member names double as the chest's clip names through ToString in PlayAnimation.
    /// </summary>
    private enum ChestAnimation
    {
        Open,
        Close,
        SpawnReward
    }
    #endregion

    /// <summary>
    /// Sub-states of one reward's reveal, which UpdateSingleRewardState advances in this order.
    /// </summary>
    private enum SingleRewardState
    {
        AnimateIn,
        WaitingForTap,
        AnimateOut
    }

    /// <summary>
    /// Top-level states in the order Update moves through them; the default value, ChestClosed, is
    /// where every popup starts.
    /// </summary>
    private enum DisplayState
    {
        ChestClosed,
        ChestOpen,
        SingleReward,
        RewardSummery,
        CollectingExiting,
    }

    #region Member Variables
    private readonly ChestType mChestType;
    private readonly CastleManager.PriceConstructor[] mRewardsList;

    private Action mEndingCallback;

    private GuiComplexButton mActionBtn;
    private GameObject mChest;
    private GameObject mBlackBackground;

    private GameObject mIconGlowWave;
    private Animation mChestAnimation;
    private GameObject mChestBackplate;

    private TextMeshShadow mRewardText;
    private float mActivityTime;
    private bool mButtonSpawned;

    private GameObject mRedBackplate;
    private GuiPriceIcon[] mRewardIcons;

    private int mActiveRewardIndex;
    private float mRewardStateTime;
    private GuiPriceIcon mActiveReward;

    private DisplayState mActiveDisplayState;

    private bool mChestJumpAnimationScheduled;

    private string mTargetRewardText;
    private string mActiveRewardText;

    private MeshRenderer mBlackBackgroundRenderer;
    private GameObject mChestRoot;
    /// <summary>
    /// The backing fields that start at 0.01 make the constructor's first assignment of 0 differ
    /// from them, so the setters push it to the material.
    /// </summary>
    private float mBlackPlateTransparency = 0.01f;
    private float mChestFloatingPoint;
    private MeshRenderer mRedBackplateRenderer;
    private float mRedBackplateTransparency = 0.01f;
    private BoxCollider mChestCollider;
    private float mShakePower;
    /// <summary>
    /// Counts chest hits; it is reset when the first reward appears and after each reward leaves.
    /// </summary>
    private int mClosedChestTap;
    private float mOpenChestAnimationTime;
    private MeshRenderer mIconGlowWaveRenderer;
    private float mIconGlowWaveTransparency = 0.01f;
    private bool mAnimateGlowWave;
    private float mGlowWaveAnimationTime;
    private float mTextAppearenceTime;
    private bool mSingleRewardStoppingPointTapped;
    /// <summary>
    /// The default is AnimateIn, the first enum member, so the first reward starts animating in.
    /// </summary>
    private SingleRewardState mSingleRewardState;
    private bool mGlowWaveSpawned;
    private GameObject mChestGlowFront;
    private MeshRenderer mChestGlowFrontRenderer;
    private float mChestGlowTransparency;
    private float mChestGlowSmoothedPingPong;
    private Transform mGlowRoot;
    private GameObject mChestGlowBack;
    private MeshRenderer mChestGlowBackRenderer;
    private GameObject mChestParticles;
    private bool mParticlesEnabled;
    private GameObject mChestImpactWave;
    private MeshRenderer mChestImpactWaveRenderer;
    private float mChestImpactWaveTransparency;
    private float mChestImpactWaveTime;
    private bool mAnimateChestImpactWave;
    private Vector3 mOriginalChestImpactWaveScale;
    private float mChestImpacrWaveScale;
    private float mChestDescendingFromFloatingPointTime;
    private bool mChestInFloatingPoint;
    private ParticleSystem mRewardParticles;
    private GameObject mRewardGlow;
    private MeshRenderer mRewardGlowRenderer;
    private float mRewardGlowTransparency = 0.01f;
    private AvatarShadow mChestShadow;
    private float mChestShadowValue;
    private Transform mChestKey;
    private MeshRenderer mChestKeyRenderer;
    private float mRewardStateSummeryTime;
    private float mCollectingExitingTime;
    #endregion
}
