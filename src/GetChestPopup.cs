/*
 * Shows a chest reward popup whose picture texture, message and glow colour come from the caller.
 * The constructor builds the background, chest, yellow header, glow plane and accept button, plays
 * a sound, lays them out and then calls Update(0) so the first frame already shows the animation's
 * starting state. Each Update scales the chest in over 0.8 seconds and makes the glow sway and
 * pulse. Pressing accept disables the popup and runs the close callback.
 */
using UnityEngine;

public class GetChestPopup : GuiPopup {
    private readonly System.Action mOnClose;

    /// <summary>
    /// Used twice: as the scale-in time in Update, and as the picture's size multiplier in the
    /// constructor.
    /// </summary>
    private const float ChestAnimationDuration = 0.8f;
    private readonly GuiComplexButton mAcceptButton;
    private readonly GameObject mChestPicture;
    private GameObject mGlowRaysGO;
    private readonly TextMeshShadow mHeaderTM;
    private Vector3 mChestPictureOriginalScale;
    private float mLifeTime;
    private MeshRenderer mGlowRaysRenderer;
    private Quaternion mGlowRaysOriginalRotation;
    
    public GetChestPopup(Camera iGuiCamera, System.Action iOnClose, string iTexture, string iMessage, Color iGlowColor) : base(iGuiCamera) {
        mOnClose = iOnClose;
        
        CreateBackground();

        mChestPicture = ResourceUtils.AssemblePlaneGOFromTexture(iTexture, ResourceUtils.MaterialType.Gui, "Chest Picture");
        mChestPicture.transform.parent = mRoot.transform;
        mChestPicture.layer = Layer;
        // With this multiplier the stored full scale is 0.8 times the assembled plane's size.
        mChestPicture.transform.localScale *= ChestAnimationDuration;
        mChestPictureOriginalScale = mChestPicture.transform.localScale;
        mChestPicture.transform.localEulerAngles = new Vector3(90.0f, 90.0f, 270.0f);

        mHeaderTM = new TextMeshShadow("Gui/Font/GOTHICB HiRes");
        mHeaderTM.layer = Layer;
        mHeaderTM.parent = mRoot.transform;
        mHeaderTM.localScale *= 0.009878927F;
        // The message is shown as given, with no localization or placeholder replacement.
        mHeaderTM.text = iMessage;
        mHeaderTM.color = new Color32(0xE8, 0xE5, 0x00, 0xFF);

        mGlowRaysGO = ResourceUtils.AssemblePlaneGOFromTexture(@"Gui/Prorotype/Popup Gui/ChestGlow_3", ResourceUtils.MaterialType.GuiColorAlpha, "Glow");
        mGlowRaysGO.SetChildOf(mRoot);
        mGlowRaysGO.transform.localScale = new Vector3(-1.6f, 1.6f, 1.6f);
        mGlowRaysGO.transform.localEulerAngles = new Vector3(90.0f, 0.0f, 0.0f);
        mGlowRaysGO.transform.localPosition = Vector3.zero;
        mGlowRaysOriginalRotation = mGlowRaysGO.transform.localRotation;
        mGlowRaysRenderer = mGlowRaysGO.GetComponent<MeshRenderer>();
        // The caller's colour tints the glow through the material's _Color property.
        mGlowRaysRenderer.material.SetColor("_Color", iGlowColor);
        
        mAcceptButton = new GuiComplexButton(mRoot, ButtonTexture.GreenWide, new ButtonConstructionElement[] { new TextElement(TextManager.GetText("Button_PICKCHALLANGE")) }, 0.012f);

        // Must come after CreateBackground, because the setter writes to the background's
        // material.
        backgroundAlpha = 1.35f;
        mLifeTime = 0.0f;
        
        SoundSystem.PlayAudioClipGroup("GUI_Castle_Build", 1.0f);
        
        UpdateGuiPositions();
        // Update(0) leaves mLifeTime at 0 and sets the chest to the eased scale at progress 0, and
        // sets the glow's rotation and alpha before the first frame.
        Update(0.0f);
    }
    
    protected override string popupName {
        get { return "Free Chest"; }
    }

    public override void UpdateGuiPositions()
    {
        base.UpdateGuiPositions();
        mChestPicture.transform.localPosition = new Vector3(-0.02f, 0.1f, -0.488f);
        // Keeps the glow centred on the chest with a small offset, slightly further along z.
        mGlowRaysGO.transform.localPosition = mChestPicture.transform.localPosition + new Vector3(-0.01f, -0.03f, 0.01f);
        mHeaderTM.localPosition = new Vector3(0.0f, -0.35f, -0.569f);
        mAcceptButton.localPosition = new Vector3(0.0f, -0.55f, -0.554f);
    }

    public override void Update(float iDeltaTime) {
        mLifeTime += iDeltaTime;
        // Progress reaches 1 at 0.8 s and stays there; for example, 0.2 s gives 0.25.
        float normalizedLifetime = Mathf.Clamp01(mLifeTime / ChestAnimationDuration);
        float adjustedScale = Easing.Ease(Easing.EaseType.BackOut, normalizedLifetime);
        mChestPicture.transform.localScale = mChestPictureOriginalScale * adjustedScale;
        
        // Sways up to ±5 degrees about local y on real time, independent of the scale-in.
        mGlowRaysGO.transform.localRotation = mGlowRaysOriginalRotation * Quaternion.Euler(new Vector3(0.0f, Mathf.Sin(Time.realtimeSinceStartup * 0.3f) * 5.0f));
        // Alpha oscillates between 0.55 and 0.85.
        mGlowRaysRenderer.material.SetFloat("_Alpha", 0.7f + Mathf.Sin(Time.realtimeSinceStartup * 0.7f) * 0.15f);
        
        base.Update(iDeltaTime);
    }
    
    protected override void OnInputClick(Ray iTouchRay)
    {
        // No close button exists, so accept is the only way to dismiss the popup.
        if(mAcceptButton.Raycast(iTouchRay)) {
            Disable();
            if(mOnClose != null) {
                mOnClose();
            }
        }
    }
}
