/*
 * Base for boost pick-ups that carry a glow plane parented to the pick-up. A subclass calls
 * InitializeGlowObject once after creation with its tint. After that its update moves rewardGlow
 * up or down, and the setter turns that single 0–1 value into the glow material's alpha and scale.
 * OnSpawn and OnRelease reset the glow to zero and show or hide its renderer, so a reused instance
 * starts dark.
 */
using UnityEngine;

public abstract class Boost : PickUp
{
    protected GameObject mRewardGlow;
    private MeshRenderer mRewardGlowRenderer;
    /// <summary>
    /// Starts at 0.01 rather than 0 so that the first assignment of 0, in InitializeGlowObject,
    /// passes the equality check and actually writes the material and scale.
    /// </summary>
    private float mRewardGlowTransparency = 0.01f;

    protected Boost() { }

    protected float rewardGlow
    {
        get
        {
            return this.mRewardGlowTransparency;
        }
        set
        {
            float f = Mathf.Clamp01(value);
            if (this.mRewardGlowTransparency == f)
                return;
            // Until the glow object exists, the value is dropped rather than stored.
            if (this.mRewardGlowRenderer == null)
                return;
            this.mRewardGlowTransparency = f;
            // Example: rewardGlow 0.5 with the default max alpha of 0.6 gives an _Alpha of 0.3 and
            // a scale of Lerp(0.3, 0.5, 0.5) = 0.4.
            this.mRewardGlowRenderer.material.SetFloat("_Alpha", f * this.glowMaxAlpha);
            this.mRewardGlow.transform.localScale = Vector3.one * Mathf.Lerp(0.3f, 0.5f, f);
        }
    }

    protected virtual float glowMaxAlpha
    {
        get
        {
            return 0.6f;
        }
    }

    public override void UpdatePickUp(float iDeltaTime)
    {
        base.UpdatePickUp(iDeltaTime);
    }

    protected void InitializeGlowObject(Color iColor)
    {
        this.mRewardGlow = ResourceUtils.AssemblePlaneGOFromTexture("Environment/FX/Textures/Twirl Texture", ResourceUtils.MaterialType.GuiColorAlpha, "Reward Glow");
        this.mRewardGlow.transform.parent = this.transform;
        this.mRewardGlow.transform.localPosition = new Vector3(0.03f, 0, 0);
        this.mRewardGlowRenderer = this.mRewardGlow.GetComponent<MeshRenderer>();
        mRewardGlowRenderer.material.SetColor("_Color", iColor);
        this.rewardGlow = 0f;
    }

    public override void OnSpawn(Vector3 iInitialPosition, Vector3 iSpawnPosition, float iSpinAngle, bool iAnimateToTargetPosition = false, bool iTryAnimateAsVapor = false)
    {
        base.OnSpawn(iInitialPosition, iSpawnPosition, iSpinAngle, iAnimateToTargetPosition, iTryAnimateAsVapor);
        this.rewardGlow = 0f;
        if (this.mRewardGlowRenderer != null)
            this.mRewardGlowRenderer.enabled = true;
    }

    public override void OnRelease()
    {
        base.OnRelease();
        this.rewardGlow = 0f;
        if (!(this.mRewardGlowRenderer != null))
            return;
        this.mRewardGlowRenderer.enabled = false;
    }
}
