/*
 * Builds and drives the menu's home screen: a bottom panel with start, character and monster
 * buttons, a max-score indicator, and corner buttons for options, stats, shop and event, plus
 * three extra buttons in debug builds. Every button hands off to another screen through the
 * state-switch callback, except start, which calls the session action. On enable the bottom panel
 * is reset so it slides in, and buttons are enabled by comparing the profile's tutorial state with
 * thresholds. Shop and monster tutorial popups start on enable, or when the splash screen closes
 * if one is up.
 */
using UnityEngine;
using System;

public class MainWindow : MenuWindow {
    private const float mScale = 1.0f;

    private readonly Action StartSession;

    private readonly GuiButton mOptionsButton;
    private readonly GuiButton mShopButton;
    private readonly GuiButton mStatsButton;
    private readonly GuiButton mEventButton;
    private readonly GameObject mEventButtonGlow;
    private readonly MenuBottomControlPanel mBottomControlPanel;
    private readonly MenuMaxScoreIndicator mMaxScoreIndicator;
    private readonly GameObject mShopIndicator;

    private readonly GuiButton mDebugChallengesButton;
    private readonly GuiButton mDebugNetworkButton;
    private readonly GuiButton mDebugProfileButton;

    #region public

    public MainWindow(GameObject iRoot, Action<MainMenuGui.State> iStateSwitch, Action iStartSession, MainMenuGui iMainMenuGui) : base(iStateSwitch, iMainMenuGui) {
        StartSession = iStartSession;
        // The buttons and panels below are built against this camera, and layout uses its viewport
        // corners.
        mGuiCamera = CreateCamera(iRoot, "Main Window");
        mMaxScoreIndicator = new MenuMaxScoreIndicator(mGuiCamera);
        mBottomControlPanel = new MenuBottomControlPanel(mGuiCamera);

       
        float tButtonsScale = 0.34f;
        mOptionsButton = LoadButton(mGuiCamera, tButtonsScale * 0.45f, "Gui/Prorotype/Buttons/Button_Options_Inactive");
        mStatsButton = LoadButton(mGuiCamera, tButtonsScale * 0.45f, "Gui/Prorotype/Buttons/Button_Stats_Inactive");
        mShopButton = LoadButton(mGuiCamera, tButtonsScale * 0.7f, "Gui/Prorotype/Buttons/Button_Crate_Inactive");
        mShopIndicator = AssamblePlaneGameObject(mShopButton.gameObject, 0.12f, "Gui/Prorotype/Buttons/Button_IndicatorGreen_Backplate");
        mEventButton = LoadButton(mGuiCamera, tButtonsScale * 0.75f, "Gui/Prorotype/Event Gui/Winter/EventMenuButton");
        GameObject eventButtonPrefab = Resources.Load("Gui/Prorotype/Event Gui/EventButtonGlow") as GameObject;
        // The glow is optional here: without the prefab the field stays null and layout skips it.
        if (eventButtonPrefab != null)
        {
            mEventButtonGlow = UnityEngine.Object.Instantiate<GameObject>(eventButtonPrefab);
            mEventButtonGlow.transform.parent = mGuiCamera.transform;
            mEventButtonGlow.layer = Layer;
            mEventButtonGlow.GetComponent<MeshRenderer>().material.SetFloat("_Alpha", 0.4f);
        }


        // Outside debug builds these three stay null, which layout and input check before use.
        if (Debug.isDebugBuild) {
            mDebugChallengesButton = LoadButton(mGuiCamera, tButtonsScale * 0.3f, "Gui/Prorotype/Buttons/Button_DebugChallanges_Inactive");
            mDebugNetworkButton = LoadButton(mGuiCamera, tButtonsScale * 0.3f, "Gui/Prorotype/Buttons/Button_DebugNetwork_Inactive");
            mDebugProfileButton = LoadButton(mGuiCamera, tButtonsScale * 0.3f, "Gui/Prorotype/Buttons/Button_DebugNetwork_Inactive");
        }

        // Tutorials wait for the splash screen: they start when it reports closed, or from
        // OnEnable if none is up.
        iMainMenuGui.SplashScreenChangedState += iState => {
            if (iState == false) {
                TryInitializeShopTutorial();
                TryInitializeMonsterUpdateTutorial();
            }
        };
    }

    public override void Update(float iDeltaTime) {
        UpdateIndicators(iDeltaTime);
        mMaxScoreIndicator.Update(iDeltaTime);
        
        // Re-read every frame, so the event button and its glow follow EventWindow.availble as it
        // changes.
        mEventButton.enabled = EventWindow.availble;
        mEventButtonGlow.SetActive(mEventButton.enabled);

        // The popup shows once per profile. eventNewNotified is set before the popup is built, so
        // later frames skip this block. It also needs the tutorial finished, event data present
        // and no profile conflict.
        if (ProfileManager.tutorialState == TutorialController.TutorialState.Completed &&
            ProfileManager.profile.prodEventData != null &&
            !ProfileManager.hasProfileConflict &&
            !ProfileManager.profile.eventNewNotified) {
            ProfileManager.profile.eventNewNotified = true;
            new EventStartPopup(mGuiCamera, () => {
                                        mStateSwitch(MainMenuGui.State.Event);
                                    });
        }
    }

    private void UpdateIndicators(float iDeltaTime) {
        int tShopIndication = ShopManager.GetShopWindowIndication();
        // The green shop marker shows only when the shop reports a nonzero indication and the shop
        // button is enabled.
        if (tShopIndication == 0 || !mShopButton.enabled) {
            mShopIndicator.SetActive(false);
        }
        else {
            mShopIndicator.SetActive(true);
        }

        // Capped at 1/50 s so the panel's Lerp factor (delta times 6) is at most 0.12; a long
        // frame still moves the panel only 12% of the way to its target.
        float tDeltaTime = Mathf.Clamp(iDeltaTime, 0, 1.0f/50.0f);
        mBottomControlPanel.Update(tDeltaTime);
    }

    public override void UpdateGuiPositions() {
        mBottomControlPanel.UpdateGuiPositions();
        mMaxScoreIndicator.UpdateGuiPositions();

        // Options button
        Vector2 tOptionsButtonOffset = new Vector2(0.04f, -0.04f)*mScale;
        // Viewport (0, 1) is the top-left corner. Adding the button's half width and subtracting
        // its half height puts the button's corner there, and the 0.04 offset then insets it right
        // and down.
        Vector3 tMatchBarTopLeftCornerPoint = mGuiCamera.ViewportToWorldPoint(new Vector3(0, 1, 0));
        mOptionsButton.position = tMatchBarTopLeftCornerPoint +
                                  new Vector3(mOptionsButton.bounds.extents.x + tOptionsButtonOffset.x,
                                              -mOptionsButton.bounds.extents.y + tOptionsButtonOffset.y, 0);

        // Stats button
        Vector2 tStatsButtonOffset = new Vector2(0.00f, -0.04f)*mScale;
        // The center drops by half the options height, plus half the stats height, plus 0.04,
        // leaving a 0.04 gap under the options button.
        mStatsButton.position = mOptionsButton.position + new Vector3(0.0f, -mOptionsButton.bounds.extents.y - mStatsButton.bounds.extents.y + tStatsButtonOffset.y, 0f);

        // Shop button
        Vector2 tShopButtonOffset = new Vector2(-0.04f, -0.04f)*mScale;
        // Offset from the shop button's center to the indicator's spot, right of and above that
        // center.
        Vector3 tIndicatorOffset = new Vector3(0.10f, 0.085f, -0.02f)*mScale;
        Vector3 tMatchBarTopRightCornerPoint = mGuiCamera.ViewportToWorldPoint(new Vector3(1, 1, 0));
        // Mirrors the options placement at viewport (1, 1), the top-right corner, inset 0.04 left
        // and down.
        mShopButton.position = tMatchBarTopRightCornerPoint +
                                  new Vector3(-mShopButton.bounds.extents.x + tShopButtonOffset.x,
                                              -mShopButton.bounds.extents.y + tShopButtonOffset.y, 0);
        mShopIndicator.transform.position = mShopButton.position + tIndicatorOffset;

        // Event button
        Vector2 tEventButtonOffset = new Vector2(0f, -0.04f) * mScale;
        // Stacked under the shop button with a 0.04 gap, by the same rule as stats under options.
        mEventButton.position = mShopButton.position + new Vector3(0.0f, -mShopButton.bounds.extents.y - mEventButton.bounds.extents.y + tEventButtonOffset.y, 0f);
        if (mEventButtonGlow != null)
        {
            mEventButtonGlow.transform.position = mEventButton.position + new Vector3(0f, 0f, 0.1f);
        }

        // Debug Buttons
        if (mDebugChallengesButton != null) {
            Vector3 matchBarLeftTopCornerPoint = mGuiCamera.ViewportToWorldPoint(new Vector3(0, 1, 0));
            // The left edge sits 0.04 from the screen side and the top edge 0.03 below the stats
            // button's bottom. The next two buttons stack downward by their full height plus 0.03.
            mDebugChallengesButton.position = new Vector3(matchBarLeftTopCornerPoint.x + mDebugChallengesButton.bounds.extents.x + 0.04f,
                                                          mStatsButton.bounds.min.y - mDebugChallengesButton.bounds.extents.y - 0.03f, 0);
            mDebugNetworkButton.position = mDebugChallengesButton.position +
                                           new Vector3(0, -mDebugNetworkButton.bounds.size.y - 0.03f, 0);

            mDebugProfileButton.position = mDebugNetworkButton.position + new Vector3(0, -mDebugProfileButton.bounds.size.y - 0.03f, 0);
        }
    }

    #endregion

    #region private

    /// <summary>
    /// Bottom panel hits win and return at once; after that the corner buttons are all tested, and
    /// any that is hit calls mStateSwitch.
    /// </summary>
    protected override void OnInputClick(Ray iRay) {
        MenuBottomControlPanel.ActionFeedback tFeedback = mBottomControlPanel.Raycast(iRay);
        if (tFeedback == MenuBottomControlPanel.ActionFeedback.Avatars) {
            if (this.mStateSwitch != null)
                this.mStateSwitch(MainMenuGui.State.Avatars);
            return;
        }

        if (tFeedback == MenuBottomControlPanel.ActionFeedback.Monster) {
            if (this.mStateSwitch != null)
                this.mStateSwitch(MainMenuGui.State.Monsters);
            return;
        }

        if (tFeedback == MenuBottomControlPanel.ActionFeedback.StartSession) {
            if (StartSession != null)
                StartSession();
            return;
        }

        // A hit on the score indicator's buttons ends handling, so no corner button also reacts.
        if (mMaxScoreIndicator.RaycastButtons(iRay))
            return;

        if (mShopButton.Raycast(iRay) && this.mStateSwitch != null) {
            this.mStateSwitch(MainMenuGui.State.Shop);
        }

        if (mOptionsButton.Raycast(iRay) && this.mStateSwitch != null) {
            this.mStateSwitch(MainMenuGui.State.Options);
        }

        if (mStatsButton.Raycast(iRay) && this.mStateSwitch != null) {
            this.mStateSwitch(MainMenuGui.State.Stats);
        }

        if (mEventButton.enabled && mEventButton.Raycast(iRay) && EventWindow.availble && this.mStateSwitch != null)
        {
            this.mStateSwitch(MainMenuGui.State.Event);
        }

        // Unlike the corner buttons, the debug buttons form an else-if chain, so at most one of
        // them switches state per click.
        if (mDebugChallengesButton != null && mDebugChallengesButton.Raycast(iRay)) {
            if (this.mStateSwitch != null)
                this.mStateSwitch(MainMenuGui.State.Challenges);
        }
        else if (mDebugNetworkButton != null && mDebugNetworkButton.Raycast(iRay)) {
            if (this.mStateSwitch != null)
                this.mStateSwitch(MainMenuGui.State.Network);
        }
        else if (mDebugProfileButton != null && mDebugProfileButton.Raycast(iRay)) {
            if (this.mStateSwitch != null)
                this.mStateSwitch(MainMenuGui.State.ProfileEditor);
        }
    }

    protected override void OnDisable() {
        mMaxScoreIndicator.enable = false;
    }

    protected override void OnEnable() {
        // ResetDisplay puts the panel at the hidden offset and refreshes button enabling from
        // tutorial state. Setting Displayed next makes later Update calls slide the panel up to
        // shift zero.
        mBottomControlPanel.ResetDisplay();
        mBottomControlPanel.panelState = MenuBottomControlPanel.PanelState.Displayed;
        // Runs after ResetDisplay because indicator visibility reads the buttons' enabled flags.
        // Passing true arms a single pulse for when the panel is nearly extended.
        mBottomControlPanel.UpdateIndicators(true);
        mMaxScoreIndicator.UpdateScore();

        mMaxScoreIndicator.enable = true;
        mOptionsButton.enabled = true;
        // These comparisons rely on TutorialState's declared order: each control appears once the
        // profile has reached the named stage.
        mMaxScoreIndicator.enable = ProfileManager.tutorialState >= TutorialController.TutorialState.TutorialInvitationViewed;
        mShopButton.enabled = ProfileManager.tutorialState >= TutorialController.TutorialState.RarityTutorial;
        mStatsButton.enabled = ProfileManager.tutorialState >= TutorialController.TutorialState.TutorialInvitationViewed;
        
        // If a splash screen is up, the SplashScreenChangedState handler from the constructor
        // starts these instead.
        if (!mStateManager.splashScreenActive) {
            TryInitializeShopTutorial();
            TryInitializeMonsterUpdateTutorial();
        }
    }

    #endregion
   
    void TryInitializeShopTutorial() {
        if (ProfileManager.tutorialState != TutorialController.TutorialState.Shop)
            return;

        // A delta of 2 gives a Lerp factor of 12, clamped to 1, so the panel jumps straight to its
        // target shift before the popup reads button positions.
        mBottomControlPanel.Update(2);

        // Declared before the callback so the lambda can capture it. The callback runs only on a
        // later click, when the variable has been assigned.
        TutorialInteractWithElementPopup _tutorialInteraction = null;
        Action tOnInteraction = () => {
                                    _tutorialInteraction.Shutdown();
                                    mStateSwitch(MainMenuGui.State.Shop);
                                };

        // The popup moves onto the shop button, offset -0.5 on z, and glows around it. When a ray
        // hits the shop button it fires tOnInteraction, which shuts the popup and opens the shop.
        _tutorialInteraction = new TutorialInteractWithElementPopup(mGuiCamera, 0.8f, string.Empty, null, 0.5f, 0.6f)
            .AnimatePosition(mShopButton, mShopButton.position + new Vector3(0, 0, -0.5f))
            .AnimateGlow(new Vector3(0, 0, 0), TutorialInteractWithElementPopup.GlowType.ButtonSquare, 0.6f)
            .ReactToRaycast(mShopButton.Raycast, tOnInteraction);
    }

    void TryInitializeMonsterUpdateTutorial() {
        if (ProfileManager.tutorialState != TutorialController.TutorialState.MonsterUpgrade)
            return;

        mBottomControlPanel.Update(2);

        TutorialInteractWithElementPopup _tutorialInteraction = null;

        Action tOnInteraction = () => {
            _tutorialInteraction.Shutdown();
            mStateSwitch(MainMenuGui.State.Monsters);
        };

        // Taken from the bottom panel, so its position includes the panel shift snapped by the
        // Update(2) call above.
        GuiButton tMonsterButton = mBottomControlPanel.monstersButton;

        _tutorialInteraction = new TutorialInteractWithElementPopup(mGuiCamera, 0.8f, string.Empty, null, 0.5f, 0.6f)
            .AnimatePosition(tMonsterButton, tMonsterButton.position + new Vector3(0, 0, -0.5f))
            .AnimateGlow(new Vector3(0, 0, 0), TutorialInteractWithElementPopup.GlowType.ButtonSquare, 0.7f)
            .ReactToRaycast(tMonsterButton.Raycast, tOnInteraction);
    }
}
