/*
 * Shows a reward popup for a given gem count. The constructor builds a background, a chest
 * picture, a yellow header, a tinted glow plane and an accept button, then plays a sound and lays
 * them out. The header text is a localized string with its {gemCount} placeholder replaced. Each
 * Update grows the chest toward its stored size over 0.8 seconds while the glow sways and pulses
 * on real time. Pressing accept disables the popup, plays a reward sound and runs the close
 * callback. No close button is created, so the base back-button handling never fires here.
 */
using UnityEngine;

public class GemRewardPopup : GuiPopup {
    private readonly System.Action mOnClose;

    private readonly GuiComplexButton mAcceptButton;
    private readonly GameObject mChestPicture;
    
    private readonly TextMeshShadow mHeaderTM;

    /// <summary>
    /// The time in seconds for the chest to scale in; mLifeTime divided by this gives the
    /// animation's 0..1 progress.
    /// </summary>
    private const float AnimationDuration = 0.8f;
    private GameObject mGlowRaysGO;
    private float mLifeTime;
    private Vector3 mChestPictureOriginalScale;
    private Quaternion mGlowRaysOriginalRotation;
    private MeshRenderer mGlowRaysRenderer;
    
    public GemRewardPopup(Camera iGuiCamera, int iGemCount, System.Action iOnClose) : base(iGuiCamera) {
        mOnClose = iOnClose;
        
        CreateBackground();

        mChestPicture = ResourceUtils.AssemblePlaneGOFromTexture(@"Gui/Prorotype/Shop Gui/InAppIcon/InAppIcon_1", ResourceUtils.MaterialType.Gui, "Gem Picture");
        mChestPicture.transform.parent = mRoot.transform;
        mChestPicture.layer = Layer;
        mChestPicture.transform.localScale *= 0.9715627017f;
        // Stored after the size multiplier so Update scales relative to this full size; until the
        // first Update the chest is shown at this size.
        mChestPictureOriginalScale = mChestPicture.transform.localScale;
        mChestPicture.transform.localEulerAngles = new Vector3(90.0f, 90.0f, 270.0f);

        mHeaderTM = new TextMeshShadow("Gui/Font/GOTHICB HiRes");
        mHeaderTM.layer = Layer;
        mHeaderTM.parent = mRoot.transform;
        mHeaderTM.localScale *= 0.01433660071f;
        mHeaderTM.color = new Color32(0xE8, 0xE5, 0x00, 0xFF);
        var gemCnt = TextManager.GetText("PopUp_GemTutorialReward");
        // With iGemCount 5, each "{gemCount}" in the localized text becomes "5"; text without the
        // placeholder is shown unchanged.
        gemCnt = gemCnt.Replace("{gemCount}",  iGemCount.ToString());
        mHeaderTM.text = gemCnt;
        
        mGlowRaysGO = ResourceUtils.AssemblePlaneGOFromTexture(@"Gui/Prorotype/Popup Gui/ChestGlow_3", ResourceUtils.MaterialType.GuiColorAlpha, "Glow");
        mGlowRaysGO.SetChildOf(mRoot);
        // The negative x scale mirrors the glow plane along its local x axis.
        mGlowRaysGO.transform.localScale = new Vector3(-1.5f, 1.5f, 1.5f);
        mGlowRaysGO.transform.localEulerAngles = new Vector3(90.0f, 0.0f, 0.0f);
        mGlowRaysGO.transform.localPosition = Vector3.zero;
        // The starting rotation is kept so Update applies the sway on top of it each frame instead
        // of adding to the previous frame.
        mGlowRaysOriginalRotation = mGlowRaysGO.transform.localRotation;
        mGlowRaysRenderer = mGlowRaysGO.GetComponent<MeshRenderer>();
        mGlowRaysRenderer.material.SetColor("_Color", new Color32(0xE1, 0x39, 0xEC, 0xFF));

        mAcceptButton = new GuiComplexButton(mRoot, ButtonTexture.GreenWide, new ButtonConstructionElement[] { new TextElement(TextManager.GetText("Button_PICKCHALLANGE")) }, 0.012f);

        // The backgroundAlpha setter pushes this value to the background material's _Alpha, so
        // CreateBackground must already have run.
        backgroundAlpha = 1.35f;
        mLifeTime = 0.0f;
        
        SoundSystem.PlayAudioClipGroup("GUI_Castle_Build", 1.0f);
        
        UpdateGuiPositions();
    }
    
    protected override string popupName {
        get { return "Tutorial Gem Reward"; }
    }

    public override void UpdateGuiPositions()
    {
        base.UpdateGuiPositions();
        mChestPicture.transform.localPosition = new Vector3(0.02f, 0.17f, -0.488f);
        // The glow follows the chest's position with a small offset and sits 0.01 further along z.
        mGlowRaysGO.transform.localPosition = mChestPicture.transform.localPosition + new Vector3(-0.03f, -0.05f, 0.01f);
        mHeaderTM.localPosition = new Vector3(0.0f, -0.28f, -0.569f);
        mAcceptButton.localPosition = new Vector3(0.0f, -0.5f, -0.554f);
    }

    public override void Update(float iDeltaTime) {
        mLifeTime += iDeltaTime;
        // Clamping holds progress at 1 after 0.8 s; for example, mLifeTime 0.4 gives 0.5.
        float normalizedLifetime = Mathf.Clamp01(mLifeTime / AnimationDuration);
        // The eased progress multiplies the stored full scale, so the chest's size follows the
        // BackOut curve from progress 0 to 1.
        float adjustedScale = Easing.Ease(Easing.EaseType.BackOut, normalizedLifetime);
        mChestPicture.transform.localScale = mChestPictureOriginalScale * adjustedScale;
        
        // Uses Time.realtimeSinceStartup rather than mLifeTime, so the sway continues
        // indefinitely: up to ±5 degrees about local y, with a period of 2π/0.3 ≈ 21 seconds.
        mGlowRaysGO.transform.localRotation = mGlowRaysOriginalRotation * Quaternion.Euler(new Vector3(0.0f, Mathf.Sin(Time.realtimeSinceStartup * 0.3f) * 5.0f));
        // Alpha oscillates between 0.55 and 0.85 with a period of about 9 seconds.
        mGlowRaysRenderer.material.SetFloat("_Alpha", 0.7f + Mathf.Sin(Time.realtimeSinceStartup * 0.7f) * 0.15f);
        
        // The base call handles the back button, which does nothing here because there is no close
        // button.
        base.Update(iDeltaTime);
    }
    
    protected override void OnInputClick(Ray iTouchRay)
    {
        // Only the accept button is checked, so the popup can only be dismissed through it.
        if(mAcceptButton.Raycast(iTouchRay)) {
            Disable();
            //Play reward sound.
            SoundSystem.PlayAudioClipGroup("GUI_Suggestion_Reward", 0.5f);
            if(mOnClose != null) {
                mOnClose();
            }
        }
    }
}
