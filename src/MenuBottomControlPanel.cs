/*
 * Builds and lays out the menu's bottom panel: a large start button at the bottom-right, character
 * and monster buttons to its left, green indicators on those two, and glow rays behind start and
 * character. The panel slides between shown (shift 0) and hidden (shift -0.5). Each Update eases
 * mPanelShift towards the target and lays out again whenever it moves. The profile's tutorial
 * state, applied in OnEnable, decides which buttons and glows show, and shop affordability in
 * UpdateIndicators decides the indicators. Raycast reports which enabled button a click ray hits.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class MenuBottomControlPanel {
    /// <summary>
    /// World-space y added to every button's position; when hidden it moves each button 0.5 down
    /// from its shown place.
    /// </summary>
    public const float HiddenPanelOffset = -0.50f;

    public enum PanelState {
        Hidden,
        Displayed
    }

    public enum ActionFeedback {
        None,
        StartSession,
        Avatars,
        Monster,
        Cancel,
        Event,
    }

    private const int Layer = 5;
    private const float mScale = 1.0f;

    private readonly Camera mCamera;

    private readonly GuiButton mStartSessionButton;
    private readonly GuiButton mAvatarButton;
    private readonly GuiButton mMonsterButton;

    private readonly GameObject mStartGlowRaysGO;
    private readonly GameObject mCharacterGlowRaysGO;

    private PanelState mPanelState;
    private float mPanelShift = 0.0f;
    /// <summary>
    /// Armed by UpdateIndicators(true). Update fires one pulse on the enabled indicators when the
    /// shift gets within 0.01 of zero, then clears it.
    /// </summary>
    private bool mPulseIndicatorsOnExtendedPanel;
    private bool mPanelEnabled;

    public MenuBottomControlPanel(Camera iCamera, PanelState iPanelState = PanelState.Displayed) {
        mCamera = iCamera;
        mPanelState = iPanelState;

        float tButtonsScale = 0.32f;
        mStartSessionButton = LoadButton(iCamera, tButtonsScale*1.2f, "Gui/Prorotype/Buttons/Button_StartRun_Inactive");
        mAvatarButton = LoadButton(iCamera, tButtonsScale*0.86f, "Gui/Prorotype/Buttons/Button_CharacterSelector_Inactive");
        mMonsterButton = LoadButton(iCamera, tButtonsScale * 0.86f, "Gui/Prorotype/Buttons/Button_MonsterSelector_Inactive");

        // The indicators are attached to their buttons' objects and placed left of and above each
        // button's center in local space.
        mMonsterIndicator = new GuiButtonIndicator(mMonsterButton.gameObject, 1.5f);
        mMonsterIndicator.localPosition = new Vector3(-0.36f, +0.125f, -0.441f);
        mAvatarIndicator = new GuiButtonIndicator(mAvatarButton.gameObject, 1.5f);
        mAvatarIndicator.localPosition = new Vector3(-0.36f, +0.125f, -0.441f);

        GameObject tStartGlowRaysPrefab = Resources.Load("Gui/Prorotype/Menu Gui/StartGlowRays/StartGlwoRays Prefab") as GameObject;
        mStartGlowRaysGO = Object.Instantiate<GameObject>(tStartGlowRaysPrefab);
        mStartGlowRaysGO.layer = Layer;
        mStartGlowRaysGO.transform.parent = iCamera.transform;
        mStartGlowRaysGO.GetComponent<MeshRenderer>().material.SetFloat("_Alpha", 1.6f);

        GameObject tCharacterGlowRaysPrefab = Resources.Load("Gui/Prorotype/Menu Gui/ButtonGlowRays/Button GlwoRays Prefab") as GameObject;
        mCharacterGlowRaysGO = Object.Instantiate<GameObject>(tCharacterGlowRaysPrefab);
        mCharacterGlowRaysGO.layer = Layer;
        mCharacterGlowRaysGO.transform.parent = iCamera.transform;
        mCharacterGlowRaysGO.GetComponent<MeshRenderer>().material.SetFloat("_Alpha", 2.1f);
    }

    private GuiButtonIndicator mMonsterIndicator;
    private GuiButtonIndicator mAvatarIndicator;


    public PanelState panelState {
        get { return mPanelState; }
        set {
            if (mPanelState == value)
                return;
            mPanelState = value;
        }
    }

    public bool enabled {
        get { return mPanelEnabled; }
        set {
            if (mPanelEnabled == value)
                return;
            mPanelEnabled = value;
            OnEnable();
        }
    }

    public GuiButton monstersButton { get { return mMonsterButton; } }

    public void Update(float iDeltaTime) {
        float tPanelShift;
        if (panelState == PanelState.Displayed) {
            tPanelShift = 0f;
        }
        else {
            tPanelShift = HiddenPanelOffset;
        }
        // Eases towards the target. With delta 0.02 the factor is 0.12, so from -0.5 the shift
        // goes to -0.44, then -0.387, and so on; any delta of 1/6 or more snaps it.
        float tShiftDelta = Mathf.Lerp(mPanelShift, tPanelShift, iDeltaTime * 6);

        if(mMonsterIndicator.enabled)mMonsterIndicator.Update(iDeltaTime);
        if(mAvatarIndicator.enabled)mAvatarIndicator.Update(iDeltaTime);

        // Layout runs only while the shift still changes, so a settled panel is not repositioned
        // every frame.
        if (tShiftDelta != mPanelShift) {
            mPanelShift = tShiftDelta;
            UpdateGuiPositions();

            // Only a shift approaching zero passes this test, so the pulse plays on extending, not
            // on hiding.
            if (mPulseIndicatorsOnExtendedPanel && Math.Abs(tShiftDelta) < 0.01f) {
                mPulseIndicatorsOnExtendedPanel = false;
                if (mAvatarIndicator.enabled)
                    mAvatarIndicator.AnimatePulse();
                if (mMonsterIndicator.enabled)
                    mMonsterIndicator.AnimatePulse();
            }
        }
    }

    public void UpdateGuiPositions() {
        // Start session button
        Vector2 tStartButtonOffset = new Vector2(-0.03f, 0.01f)*mScale;
        // Viewport (1, 0) is the bottom-right corner. The button's corner is placed there, inset
        // 0.03 left and raised 0.01, plus the slide shift.
        Vector3 tMatchBarTopLeftCornerPoint = mCamera.ViewportToWorldPoint(new Vector3(1, 0, 0));
        mStartSessionButton.position = tMatchBarTopLeftCornerPoint +
                                       new Vector3(-mStartSessionButton.bounds.extents.x + tStartButtonOffset.x,
                                                   mStartSessionButton.bounds.extents.y + tStartButtonOffset.y + mPanelShift, 0);

        mStartGlowRaysGO.transform.position = mStartSessionButton.position;

        // Avatar 
        Vector3 tMatchBarBottomLeftCornerPoint = mCamera.ViewportToWorldPoint(new Vector3(0, 0, 0));
        // The available width runs from the left screen edge to the start button's left edge (when
        // the left corner's x is negative), and a third of what the two buttons leave is the base
        // margin. Example: width 2.0 and buttons 0.5 wide each give a margin of 0.333, a left
        // inset of 0.383 (×1.15) and a gap between them of 0.233 (×0.7).
        float tLeftMargin = mStartSessionButton.position.x - mStartSessionButton.bounds.extents.x;
        float tHalfScreenSide = Mathf.Abs(tMatchBarBottomLeftCornerPoint.x) + tLeftMargin;
        float tMarginBetweenCharacterAndMonsterButtons = (tHalfScreenSide - (mAvatarButton.bounds.size.x + mMonsterButton.bounds.size.x))*0.33333f;
        float tOffsetMarginBetweenCharacterAndMonsterButtons = tMarginBetweenCharacterAndMonsterButtons + tMarginBetweenCharacterAndMonsterButtons*0.15f;
        float tMarginBetweenCharacterContainerAndMonsterContainer = tMarginBetweenCharacterAndMonsterButtons - tMarginBetweenCharacterAndMonsterButtons*0.3f;

        // Adding the half-height difference centers the character and monster buttons on the start
        // button's center height, apart from its 0.01 raise.
        float tOffsetButtonsBetweenBottomHorizontal = (mStartSessionButton.bounds.extents.y - mAvatarButton.bounds.extents.y);
        float tMatchBarBottomEndWithOffset = tMatchBarBottomLeftCornerPoint.y + mAvatarButton.bounds.extents.y + mPanelShift + tOffsetButtonsBetweenBottomHorizontal;

        mAvatarButton.position = new Vector3(tMatchBarBottomLeftCornerPoint.x + tOffsetMarginBetweenCharacterAndMonsterButtons + mAvatarButton.bounds.extents.x, tMatchBarBottomEndWithOffset, 0);

        mCharacterGlowRaysGO.transform.position = mAvatarButton.position;

        // Monster
        mMonsterButton.position = new Vector3(tMatchBarBottomLeftCornerPoint.x + tOffsetMarginBetweenCharacterAndMonsterButtons + mAvatarButton.bounds.size.x + tMarginBetweenCharacterContainerAndMonsterContainer + mMonsterButton.bounds.extents.x, tMatchBarBottomEndWithOffset, 0);
    }

    /// <summary>
    /// Starts a slide-in: the shift jumps to the hidden offset and later Update calls ease it
    /// towards whatever state the caller sets next. OnEnable reapplies the tutorial-driven
    /// enabling.
    /// </summary>
    public void ResetDisplay() {
        panelState = PanelState.Hidden;
        mPanelShift = HiddenPanelOffset;
        mPulseIndicatorsOnExtendedPanel = false;
        OnEnable();
    }

    /// <summary>
    /// Sets the shown state at once. Update then sees no change in shift, so buttons move only when
    /// UpdateGuiPositions is called.
    /// </summary>
    public void ForceExtendDisplay() {
        panelState = PanelState.Displayed;
        mPanelShift = 0;
        mPulseIndicatorsOnExtendedPanel = false;
    }

    public void UpdateIndicators(bool iPulseIndicatorsOnExtendedPanel = false) {

        // Indicators need their button enabled, so this should follow OnEnable (ResetDisplay calls
        // it). They also need the player to afford an avatar of that type and the tutorial to be
        // past TutorialInvitationViewed.
        bool avatarTutorialComplete = ProfileManager.tutorialState >= TutorialController.TutorialState.TutorialInvitationViewed;

        bool tCanBuySomething = ShopManager.GetCanAffordAnyAvatars(CharacterData.CharacterType.Player);
        mAvatarIndicator.enabled = mAvatarButton.enabled && tCanBuySomething && avatarTutorialComplete;

        bool tCanBuySomethingMonster = ShopManager.GetCanAffordAnyAvatars(CharacterData.CharacterType.Mutant);
        mMonsterIndicator.enabled = mMonsterButton.enabled && tCanBuySomethingMonster && avatarTutorialComplete;

        if (iPulseIndicatorsOnExtendedPanel) {
            mPulseIndicatorsOnExtendedPanel = true;
        }
    }

    public ActionFeedback Raycast(Ray iRay) {
        // Tested in the order start, character, monster. The first enabled button hit wins, and
        // disabled buttons never match.
        if (mStartSessionButton.enabled && mStartSessionButton.Raycast(iRay)) {
            return ActionFeedback.StartSession;
        }

        if (mAvatarButton.enabled && mAvatarButton.Raycast(iRay)) {
            return ActionFeedback.Avatars;
        }

        if (mMonsterButton.enabled && mMonsterButton.Raycast(iRay)) {
            return ActionFeedback.Monster;
        }

        return ActionFeedback.None;
    }

    GuiButton LoadButton(Camera iCamera, float iSize, string iTextureLocation) {
        Texture2D tTexture = (Texture2D) Resources.Load(iTextureLocation, typeof (Texture2D));
        // A missing texture is logged, but the button is still built with a null texture.
        if (tTexture == null) {
            Debug.LogError("RunGui: Unable to load Button texture at " + iTextureLocation);
        }
        GuiButton tButton = new GuiButton(iCamera.gameObject) {
            texture = tTexture,
            size = iSize,
            layer = Layer
        };
        tButton.ApplyTextureProportionalSize();
        return tButton;
    }

    private void OnEnable() {
        // Start glow shows during the introduction, monster transform and monster recharge
        // tutorials, and character glow during the character upgrade one. Start is disabled only
        // during character upgrade.
        mStartGlowRaysGO.SetActive(ProfileManager.tutorialState == TutorialController.TutorialState.IntroductionTutorial || ProfileManager.tutorialState == TutorialController.TutorialState.MonsterTransform || ProfileManager.tutorialState == TutorialController.TutorialState.MonsterRecharge);
        mCharacterGlowRaysGO.SetActive(ProfileManager.tutorialState == TutorialController.TutorialState.CharacterUpgrade);

        mStartSessionButton.enabled = !(ProfileManager.tutorialState == TutorialController.TutorialState.CharacterUpgrade);
        // Relies on TutorialState order: the character button is enabled from CharacterUpgrade on
        // and the monster button from MonsterUpgrade on.
        mAvatarButton.enabled = ProfileManager.tutorialState >= TutorialController.TutorialState.CharacterUpgrade;
        mMonsterButton.enabled = ProfileManager.tutorialState >= TutorialController.TutorialState.MonsterUpgrade;
    }
}
