/*
 * Runs the end-of-run results screen. LoadSessionStats supplies the run data, and OnEnable uses it
 * to build one display per session challenge and one icon per earned resource. Each Update then
 * counts the score up in three phases (distance, coins, resources), driving text, fades, offsets
 * and a sweeping glow sprite from curves loaded in the constructor. When counting ends, the screen
 * shows the bottom panel, the close button, a new-record animation, tutorial or event popups, and
 * possibly a rewarded-video skip button on one challenge. Shutdown only records the requested
 * action; later Update calls auto-collect remaining keys, then switch menu state or start a
 * session.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

public class EndGameWindow : MenuWindow
{
    #region Variables
    /// <summary>
    /// Length in seconds of each counting phase at normal speed. state = mStateTime / 2.0, and the
    /// phase advances when state reaches 1. Counted numbers use mStateTime / 1.2 instead, so they
    /// reach their targets at 1.2 s while the fades and offsets continue until 2 s.
    /// </summary>
    private const float ScoreCountingStateTime = 2.0f;
    private const float ResourceIconScale = 0.175f;

    /// <summary>
    /// Seconds before the first challenge display starts updating. Each later display waits a
    /// further 0.65 s.
    /// </summary>
    private const float ChallengesDelay = 0.8f;

    /// <summary>
    /// Callback run by Update when a shutdown requested with StartSession feedback completes.
    /// </summary>
    private readonly Action StartSession;

    private float mScale = 1.0f;
    private readonly GameObject mRoot;

    private readonly MenuBottomControlPanel mBottomControlPanel;
    private readonly MenuResourceIndicator mResourceIndicator;

    /// <summary>
    /// Curves loaded once in the constructor. UpdateScoreCounter evaluates them with the phase
    /// progress state (0..1) or with a resource icon's alpha.
    /// </summary>
    private readonly AnimationCurve mGlowSparkAnimation;
    private readonly AnimationCurve mDisplayOffsetAnimation;
    private readonly AnimationCurve mDisplayAlphaAnimation;

    private readonly AnimationCurve mDisplayResourceIconsScaleAnimation;

    private SessionStats mSessionStats;

    /// <summary>
    /// Keys flying from challenges to the resource indicator. Removing each one decrements
    /// obscuredKeysValue, so the shown key count drops as each key lands.
    /// </summary>
    private List<GuiFlyingKey> mFlyingKeys = new List<GuiFlyingKey>(2);

    private readonly NewRecordDisplay mNewRecordDisplay;
    private readonly GuiScoreMultiplier mMultiplierDisplay;

    private GameObject mBackplate;

    /// <summary>
    /// One display per session challenge, in the same order as
    /// challengeController.activeChallenges, which Update relies on when it replaces a faded
    /// display. Null while the window is disabled.
    /// </summary>
    private GuiChallengeDisplay[] mDisplayedChallenges;

    private GameObject mRedBackplate;

    #region Coin Display
    private TextMeshShadow mCoinsText;

    private int mDisplayedCoins;
    private int mTargetDisplayCoins;

    private GameObject mPotionIcon;
    private MeshRenderer mPotionRenderer;

    /// <summary>
    /// Shared vertical centre of the coin row, the distance row and the resource icons.
    /// UpdateGuiPositions sets it midway between the red backplate top and the first challenge's
    /// bottom.
    /// </summary>
    private float mCoinDisplayYAnchor = 0;

    private float mCoinDisplayOffset = 0;

    private float mCoinDisplayAlpha = 1.0f;
    #endregion

    #region Score Display

    private TextMeshShadow mScoreText;

    private int mDisplayedScore;
    private int mTargetDisplayScore;

    /// <summary>
    /// Seconds since OnEnable. Update compares it with each challenge's start time to stagger the
    /// displays.
    /// </summary>
    private float mChallengesAnimation = 0.0f;
    #endregion

    #region Glow sprite
    private GameObject mGlowSparkleSprite;
    /// <summary>
    /// Total horizontal travel of the sparkle sprite. UpdateGuiPositions sets it to 1.5 times the x
    /// of the camera's top-left viewport corner.
    /// </summary>
    private float mGlowSparkleXBounds = 0;

	private float mGlowSparkProgression = 0;

    private MeshRenderer mGlowSparkleRenderer;
    #endregion

    #region Red Glow Rays
    private GameObject mGlowRaysGO;
    private AnimationCurve mGlowRaysAnimation;
    private MeshRenderer mGlowRaysRenderer;

    /// <summary>
    /// Seconds since OnEnable, used as the time input of the glow rays curve.
    /// </summary>
    private float mActivityTime = 0;
    private float mGlowRaysAlpha = 0;
    #endregion

    #region Score Counting
    private ScoreCountingState mScoreCountingState = ScoreCountingState.None;
    private float mStateTime;
    #endregion

    #region Distance Display
    private GameObject mDistanceIcon;
    private MeshRenderer mDistanceRenderer;
    private TextMeshShadow mDistanceText;

    private int mDisplayedDistance;

    private float mDistanceDisplayOffset = 0;

    private float mDistanceDisplayAlpha = 1.0f;
    #endregion

    #region Resources Display

    private GuiPriceIcon[] mResourcesIcons;
    /// <summary>
    /// Scale of the first resource icon after the row is fitted to the screen. The Resources phase
    /// multiplies it by the scale curve.
    /// </summary>
    private Vector3 mIconOriginalScale = Vector3.one;
    #endregion

    /// <summary>
    /// Gates UpdateScoreCounter. OnEnable sets it and OnScoreCountingFinish clears it.
    /// </summary>
    private bool mScoreCountInProgress = false;

    private float mLastClickTime = 0;
    /// <summary>
    /// Set by a double tap in OnInputEnded. It makes counting run 2.5 times faster for the rest of
    /// this showing.
    /// </summary>
    private bool mEnableFastAnimation = false;

    #region ResourceIndicator Values

    /// <summary>
    /// Values pushed to the resource indicator. Coins count down from the run's coins to 0 during
    /// the coin phase. Keys start at the number of completed challenges and fall by one as each
    /// flying key is removed.
    /// </summary>
    private int mObscuredCoinsValue;
    private int mObscuredKeysValue;
    #endregion

    #region Shutdown
    private bool mShutdownInProgress;
    private float mShutdownTime = 0;

    private MenuBottomControlPanel.ActionFeedback mActionOnShutdown;
    
    /// <summary>
    /// Seconds since the last automatic key pickup during shutdown. Shutdown sets it to 1 so the
    /// first pickup happens at once, since the threshold is 0.4 s.
    /// </summary>
    private float mTimeAfterLastAutopick;
    #endregion

    #region RV
    /// <summary>
    /// Set inside the rewarded-video completion callback. It is run and cleared at the start of the
    /// next Update's shutdown section, so the challenge skip is applied from the window's own
    /// update.
    /// </summary>
    private Action mSkipRVCallback;

    /// <summary>
    /// True while a skip button is shown. Update hides the buttons and clears this once a rewarded
    /// video is no longer available.
    /// </summary>
    private bool mSkipChallengeDisplayed;
    #endregion

    #endregion

    #region Interface
    /// <summary>
    /// Builds every persistent GUI object once, under a camera created for this window; per-run
    /// objects are made in OnEnable. Pressing the resource indicator's close control requests a
    /// Cancel shutdown, which returns to the main menu once keys are collected.
    /// </summary>
    public EndGameWindow(GameObject iRoot, Action<MainMenuGui.State> iStateSwitch, Action iStartSession,
                         MainMenuGui iMainMenuGui)
        : base(iStateSwitch, iMainMenuGui)
    {
        mRoot = iRoot;

        StartSession = iStartSession;

        mGuiCamera = CreateCamera(iRoot, "End Game Window");
        mBottomControlPanel = new MenuBottomControlPanel(mGuiCamera, MenuBottomControlPanel.PanelState.Displayed);
        mResourceIndicator = new MenuResourceIndicator(mGuiCamera, () =>
        {
            Shutdown(MenuBottomControlPanel.ActionFeedback.Cancel);
        });
        mNewRecordDisplay = new NewRecordDisplay(mGuiCamera);

        GameObject backplatePrototype = Resources.Load("Gui/Prorotype/EndGame Gui/Menu_Background") as GameObject;
        mBackplate = GameObject.Instantiate(backplatePrototype);
        mBackplate.layer = ResourceUtils.MaterialLayer;
        mBackplate.transform.parent = mGuiCamera.transform;

        mRedBackplate = AssamblePlaneGameObject(mGuiCamera, mScale, "Gui/Prorotype/EndGame Gui/Red Backplate",
                                                "Red Backplate", ResourceUtils.MaterialType.Gui);

        mGlowSparkleSprite = AssamblePlaneGameObject(mGuiCamera, mScale, "Gui/Prorotype/EndGame Gui/Red Backplate Sparcle Glow",
                                                     "Menu Backplate", ResourceUtils.MaterialType.GuiAlpha);
        // Fixed scale of the sparkle sprite. Its x position is rewritten each time
        // glowSparkProgression changes.
        mGlowSparkleSprite.transform.localScale = new Vector3(0.06472657f, 0.05178123f, 0.05178123f);
        mGlowSparkleRenderer = mGlowSparkleSprite.GetComponent<MeshRenderer>();
        
        mMultiplierDisplay = new GuiScoreMultiplier("Gui/Font/GOTHICB HiRes");
        mMultiplierDisplay.layer = ResourceUtils.MaterialLayer;
        mMultiplierDisplay.parent = mGuiCamera.transform;
        mMultiplierDisplay.localScale = Vector3.one * 0.023f;
        mMultiplierDisplay.color = new Color32(172, 249, 21, 255);
        mMultiplierDisplay.colorBack = new Color32(80, 153, 34, 255);
        mMultiplierDisplay.anchor = TextAnchor.MiddleCenter;
        mMultiplierDisplay.angle = 15;

        mPotionIcon = CreateIcon("Gui/Prorotype/Icons/Icon_Potion_Whiteframe", mGuiCamera.gameObject, out mPotionRenderer);

        mCoinsText = new TextMeshShadow("Gui/Font/GOTHICB HiRes");
        mCoinsText.layer = ResourceUtils.MaterialLayer;
        mCoinsText.parent = mGuiCamera.transform;
        mCoinsText.localScale = Vector3.one * 0.019f;
        mCoinsText.color = new Color32(255, 239, 56, 255);
        mCoinsText.anchor = TextAnchor.MiddleLeft;

        mDistanceIcon = CreateIcon("Gui/Prorotype/Icons/Icon_Distance_White", mGuiCamera.gameObject, out mDistanceRenderer);

        mDistanceText = new TextMeshShadow("Gui/Font/GOTHICB HiRes");
        mDistanceText.layer = ResourceUtils.MaterialLayer;
        mDistanceText.parent = mGuiCamera.transform;
        mDistanceText.localScale = Vector3.one * 0.019f;
        mDistanceText.color = new Color32(255, 255, 255, 255);
        mDistanceText.anchor = TextAnchor.MiddleLeft;

        // Both rows start fully transparent. The alpha setters push the value to the text and to
        // the icon material's _Alpha.
        coinDisplayAlpha = 0;
        distanceDisplayAlpha = 0;

        mScoreText = new TextMeshShadow("Gui/Font/GOTHICB HiRes");
        mScoreText.layer = ResourceUtils.MaterialLayer;
        mScoreText.parent = mGuiCamera.transform;
        mScoreText.localScale = Vector3.one * 0.023f;
        mScoreText.anchor = TextAnchor.MiddleCenter;

        mGlowRaysAnimation = CurveConfig.LoadCurveConfig("Gui/Prorotype/EndGame Gui/Glow Rays/Glow Rays Animation");
        GameObject glowRaysPrototype = Resources.Load("Gui/Prorotype/EndGame Gui/Glow Rays/Glow Rays Prefab") as GameObject;
        mGlowRaysGO = GameObject.Instantiate(glowRaysPrototype);
        mGlowRaysGO.layer = ResourceUtils.MaterialLayer;
        mGlowRaysGO.transform.parent = mGuiCamera.transform;
        mGlowRaysRenderer = mGlowRaysGO.GetComponent<MeshRenderer>();

        mGlowSparkAnimation = CurveConfig.LoadCurveConfig("Gui/Prorotype/EndGame Gui/GlowSparkAnimation");
        mDisplayOffsetAnimation = CurveConfig.LoadCurveConfig("Gui/Prorotype/EndGame Gui/DisplayOffsetAnimation");
        mDisplayAlphaAnimation = CurveConfig.LoadCurveConfig("Gui/Prorotype/EndGame Gui/DisplayAlphaAnimation");

        mDisplayResourceIconsScaleAnimation = CurveConfig.LoadCurveConfig("Gui/Prorotype/EndGame Gui/DisplayResourceIconsScaleAnimation");
    }
    #endregion

    #region Properties
    /// <summary>
    /// The setter does nothing for an unchanged value. OnEnable assigns -1 so the first counted
    /// value, even 0, differs and rewrites the text. Each change re-centres the row because the
    /// text width changes.
    /// </summary>
    int displayedCoins
    {
        get
        {
            return mDisplayedCoins;
        }
        
        set
        {
            if(mDisplayedCoins == value)
                return;

            mDisplayedCoins = value;
            mCoinsText.text = "+" + value;
            UpdateCoinDisplayGuiPosition(mCoinDisplayOffset);
        }
    }


    /// <summary>
    /// Same change-only pattern as displayedCoins. The distance row is re-centred with its current
    /// slide offset.
    /// </summary>
    int displayedDistance
    {
        get
        {
            return mDisplayedDistance;
        }

        set
        {
            if (mDisplayedDistance == value)
                return;

            mDisplayedDistance = value;
            mDistanceText.text = value.ToString();
            UpdateDistanceDisplayGuiPosition(mDistanceDisplayOffset);
        }
    }

    /// <summary>
    /// Horizontal slide of the coin row, driven by the offset curve. Only a changed value moves the
    /// row.
    /// </summary>
    float coinDisplayOffset
    {
        get
        {
            return mCoinDisplayOffset;
        }

        set
        {
            if (mCoinDisplayOffset == value)
                return;

            mCoinDisplayOffset = value;
            UpdateCoinDisplayGuiPosition(mCoinDisplayOffset);
        }
    }

    float distanceDisplayOffset
    {
        get
        {
            return mDistanceDisplayOffset;
        }

        set
        {
            if (mDistanceDisplayOffset == value)
                return;

            mDistanceDisplayOffset = value;
            UpdateDistanceDisplayGuiPosition(mDistanceDisplayOffset);
        }
    }

    /// <summary>
    /// Fades the coin text and the potion icon together.
    /// </summary>
    float coinDisplayAlpha
    {
        get
        {
            return mCoinDisplayAlpha;
        }

        set
        {
            if(mCoinDisplayAlpha == value)
                return;

            mCoinDisplayAlpha = value;
            mCoinsText.alpha = value;
            mPotionRenderer.material.SetFloat("_Alpha", value);
        }
    }

    float distanceDisplayAlpha
    {
        get
        {
            return mDistanceDisplayAlpha;
        }

        set
        {
            if (mDistanceDisplayAlpha == value)
                return;

            mDistanceDisplayAlpha = value;
            mDistanceText.alpha = value;
            mDistanceRenderer.material.SetFloat("_Alpha", value);
        }
    }

    /// <summary>
    /// Formats the score with a space as thousands separator, so 1234567 shows as "1 234 567".
    /// InvariantCulture's NumberFormat is read-only, which is why it is cloned before the separator
    /// is changed. The multiplier is then placed to the left of centre by the score's and its own
    /// half-widths, raised by 30% of its half-height.
    /// </summary>
    int displayedScore
    {
        get
        {
            return mDisplayedScore;
        }

        set
        {
            if (mDisplayedScore == value)
                return;

            mDisplayedScore = value;

            var invariant = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
            invariant.NumberGroupSeparator = " "; 
            mScoreText.text = value.ToString("#,0", invariant);

            mMultiplierDisplay.localPosition = new Vector3(-mScoreText.bounds.extents.x - mMultiplierDisplay.bounds.extents.x,
                            mScoreText.localPosition.y + mMultiplierDisplay.bounds.extents.y * 0.3f, mScoreText.localPosition.z);
        }
    }

    /// <summary>
    /// Takes values clamped to 0..1. Alpha comes from the spark curve plus a ping-pong flicker of
    /// up to 0.2 scaled by that alpha, and the sum is halved. x runs from +half to -half of
    /// mGlowSparkleXBounds; with bounds 3, x goes from 1.5 at 0 to -1.5 at 1. Once the value stays
    /// clamped at 1 the setter returns early, so the flicker stops.
    /// </summary>
    float glowSparkProgression
    {
        get
        {
            return mGlowSparkProgression;
        }
        
        set
        {
            float lValue = Mathf.Clamp01(value);
            if (lValue == mGlowSparkProgression)
                return;

            mGlowSparkProgression = lValue;
            

            float alpha = mGlowSparkAnimation.Evaluate(lValue);
            float randomModifier = Mathf.PingPong(Time.time * 3.5f, 0.2f) * alpha;
            
            mGlowSparkleRenderer.material.SetFloat("_Alpha", (alpha + randomModifier) * 0.5f);
            float x = mGlowSparkleXBounds * 0.5f - mGlowSparkleXBounds * lValue;
            mGlowSparkleSprite.transform.position = new Vector3(x, mGlowSparkleSprite.transform.position.y, mGlowSparkleSprite.transform.position.z);
        }
    }

    /// <summary>
    /// Clamped to 0..1 before it is compared and written to the rays material.
    /// </summary>
    float glowRaysAlpha
    {
        get
        {
            return mGlowRaysAlpha;
        }

        set
        {
            float lValue = Mathf.Clamp01(value);
            if (lValue == mGlowRaysAlpha)
                return;

            mGlowRaysAlpha = lValue;
            mGlowRaysRenderer.material.SetFloat("_Alpha", lValue);
        }
    }

    /// <summary>
    /// Forwards to the resource indicator only when the value changes.
    /// </summary>
    int obscuredCoinsValue
    {
        get
        {
            return mObscuredCoinsValue;
        }

        set
        {
            if(mObscuredCoinsValue == value)
                return;

            mObscuredCoinsValue = value;
            mResourceIndicator.obscuredCoins = value;
        }
    }

    int obscuredKeysValue
    {
        get
        {
            return mObscuredKeysValue;
        }

        set
        {
            if (mObscuredKeysValue == value)
                return;

            mObscuredKeysValue = value;
            mResourceIndicator.obscuredKeys = value;
        }
    }

    /// <summary>
    /// Entering a phase restarts its timer and hides both the coin and distance rows. The new
    /// phase's row then fades in by its curve. Only Distance and Coins play a fill sound here; in
    /// the Resources phase each icon plays its own sound.
    /// </summary>
    ScoreCountingState scoreCountingState
    {
        get
        {
            return mScoreCountingState;
        }
        
        set
        {
            if(mScoreCountingState == value)
                return;

            mScoreCountingState = value;
            mStateTime = 0;

            coinDisplayAlpha = 0.0f;
            distanceDisplayAlpha = 0.0f;

            if (value == ScoreCountingState.Distance)
                SoundSystem.PlayAudioClip("menu-score-fill1");
            else if(value == ScoreCountingState.Coins)
                SoundSystem.PlayAudioClip("menu-score-fill2");
        }
    }
    #endregion

    #region Window Impl
    /// <summary>
    /// Limits the step to 20 ms, so a 0.1 s hitch advances every animation by only 0.02 s.
    /// </summary>
    public override void Update(float iDeltaTime)
    {
        iDeltaTime = Mathf.Clamp(iDeltaTime, 0, 0.02f);

        mResourceIndicator.Update (iDeltaTime);
        mBottomControlPanel.Update(iDeltaTime);
        mNewRecordDisplay.Update(iDeltaTime);
        
        // Iterates backwards so removing a finished key does not skip the next one.
        for (int i = mFlyingKeys.Count - 1; i >= 0; i--)
        {
            mFlyingKeys[i].Update(iDeltaTime);
            if (mFlyingKeys[i].readyForDestruction)
            {
                mFlyingKeys[i].Destroy();
                mFlyingKeys.Remove(mFlyingKeys[i]);
                --obscuredKeysValue;
            }
        }

        mActivityTime += iDeltaTime;

        // Hides any shown skip buttons once a rewarded video stops being available.
        if(mSkipChallengeDisplayed && !CommonObjects.adController.isRewardedVideoAvailable)
        {
            if(mDisplayedChallenges != null)
                mDisplayedChallenges.ForEach(_challenge => _challenge.DisableSkipButton());
            mSkipChallengeDisplayed = false;
        }

        if (mDisplayedChallenges != null)
        {
            mChallengesAnimation += iDeltaTime;

            float duration = 0.65f;
            float delay = ChallengesDelay;
            for (int i = mDisplayedChallenges.Length - 1; i >= 0; i--)
            {
                // Challenge i starts updating once mChallengesAnimation passes 0.8 + 0.65·i
                // seconds, so the third display (i = 2) starts at 2.1 s.
                float criteria = delay + i * duration;
                if ( criteria < mChallengesAnimation)
                {
                    mDisplayedChallenges[i].Update(iDeltaTime);

                    // True only on the frame where the start time is crossed, so the whoosh plays
                    // once per display.
                    if(criteria > (mChallengesAnimation - iDeltaTime))
                        SoundSystem.PlayAudioClip("menu-progress-woosh1");

                    // A display whose key was taken or whose challenge was skipped fades by 1 per
                    // second, so it takes about one second to disappear.
                    if (mDisplayedChallenges[i].keyAnimated || mDisplayedChallenges[i].fadeOutOverride)
                    {
                        float alphaChange = iDeltaTime * 1.0f;
                        mDisplayedChallenges[i].backpalteGroupTransparency -= alphaChange;
                        mDisplayedChallenges[i].iconTransparency -= alphaChange;
                        mDisplayedChallenges[i].textTransparency -= alphaChange;

                        // Once nearly invisible, the display is replaced by a new one for whatever
                        // challenge now sits at that index in activeChallenges, and the layout is
                        // redone. If no display is left complete, the tutorial follow-up runs.
                        if(mDisplayedChallenges[i].backpalteGroupTransparency < 0.001f)
                        {
                            Challenge challenge = CommonObjects.challengeController.activeChallenges[i];
                            mDisplayedChallenges[i].Destroy();
                            mDisplayedChallenges[i] = new GuiChallengeDisplay(mRoot, challenge, true, false);
                            UpdateGuiPositions();

                            if(!mDisplayedChallenges.Any(_challenge => _challenge.isComplete))
                                OnAllChallengesCollected();
                        }
                    }
                }
            }
        }
        // Runs after the challenge updates, every frame, even while shutting down.
        UpdateScoreCounter(iDeltaTime);

        // For example, a curve value of 0.4 gives 0.9; a value of 0.5 gives 1.05, which the setter
        // clamps to 1.
        glowRaysAlpha = 0.3f + mGlowRaysAnimation.Evaluate(mActivityTime) * 1.5f;
        if(mSkipRVCallback != null)
        {
            mSkipRVCallback();
            mSkipRVCallback = null;
        }

        // Shutdown finishes only when no display has an enabled pickup button, no key is flying
        // and no display is still animating in. Until then, one pending key is collected
        // automatically every 0.4 s.
        if (mShutdownInProgress)
        {
            bool flyingKeysPresent = mFlyingKeys.Count > 0;
            bool hasAnimatedChallenges = false;
            bool challengesAnimationInProgress;
            if (mDisplayedChallenges != null)
            {
                challengesAnimationInProgress = mDisplayedChallenges.FirstOrDefault(_item => _item.animateAppearance) != null;
                mTimeAfterLastAutopick += iDeltaTime;

                GuiChallengeDisplay challenge = mDisplayedChallenges.FirstOrDefault(_item => _item.pickUpButtonEnabled);
                if(challenge != null)
                {
                    if(mTimeAfterLastAutopick >= 0.4f)
                    {
                        Vector3 iconPosition;
                        challenge.AnimateKey(out iconPosition);
                        mFlyingKeys.Add(new GuiFlyingKey(mRoot, iconPosition, mResourceIndicator.keyPosition));
                        mTimeAfterLastAutopick = 0;
                    }

                    hasAnimatedChallenges = true;
                }
            }
            else
                challengesAnimationInProgress = false;

            bool complete = !hasAnimatedChallenges && !flyingKeysPresent && !challengesAnimationInProgress;

            // Maps the recorded feedback to a menu state, or to StartSession. Other feedback
            // values cause no switch. mShutdownInProgress stays set here; OnEnable and OnDisable
            // clear it.
            if (complete)
            {
                if (mActionOnShutdown == MenuBottomControlPanel.ActionFeedback.Avatars)
                {
                    if (mStateSwitch != null)
                        mStateSwitch(MainMenuGui.State.Avatars);
                }
                else if (mActionOnShutdown == MenuBottomControlPanel.ActionFeedback.Monster)
                {
                    if (mStateSwitch != null)
                        mStateSwitch(MainMenuGui.State.Monsters);
                }
                else if (mActionOnShutdown == MenuBottomControlPanel.ActionFeedback.Cancel)
                {
                    if (mStateSwitch != null)
                        mStateSwitch(MainMenuGui.State.Main);
                }
                else if (mActionOnShutdown == MenuBottomControlPanel.ActionFeedback.Event)
                {
                    if (mStateSwitch != null)
                        mStateSwitch(MainMenuGui.State.Event);
                }
                else if (mActionOnShutdown == MenuBottomControlPanel.ActionFeedback.StartSession)
                {
                    if (StartSession != null)
                        StartSession();
                }

                return;
            }
        }
    }

    /// <summary>
    /// Runs only during the CharacterUpgrade and Shop tutorial steps; other tutorial states do
    /// nothing. In CharacterUpgrade, the panel and close button are hidden and a wood chest popup
    /// is shown. Closing it opens the shop window, found in the state manager's window array by its
    /// State index, with an open-wood-chest suggestion that returns to Main when done. In Shop, an
    /// iron chest popup is shown and closing it goes straight to Main.
    /// </summary>
    private void OnAllChallengesCollected()
    {
        if (ProfileManager.tutorialState == TutorialController.TutorialState.CharacterUpgrade)
        {
            mBottomControlPanel.panelState = MenuBottomControlPanel.PanelState.Hidden;
            mResourceIndicator.closeButtonState = MenuResourceIndicator.CloseButtonState.Hidden;

            Action CloseSilverPopup = () =>
            {
                mStateSwitch(MainMenuGui.State.Shop);
                ((ShopWindow)mStateManager.mMenuWindows[(int)MainMenuGui.State.Shop]).ProcessShopSuggestion(new SuggestionOpenChest(ChestType.Wood),
                    () =>
                    {
                        mStateSwitch(MainMenuGui.State.Main);
                        return;
                    }
                );
                return;
            };
            string lTextureLocation = "Gui/Prorotype/Shop Gui/Chest_Wood";
            string lPopUpString = TextManager.GetText("PopUp_FreeChest");
            Color lFieldColor = new Color(0f, 0.5f, 0.8f, 1);

            new GetChestPopup(mGuiCamera, CloseSilverPopup, lTextureLocation, lPopUpString, lFieldColor);
        }
        else if(ProfileManager.tutorialState == TutorialController.TutorialState.Shop)
        {
            Action CloseSilverPopup = () =>
            {
                mStateSwitch(MainMenuGui.State.Main);
                return;
            };
            string lTextureLocation = "Gui/Prorotype/Shop Gui/Chest_Iron";
            string lPopUpString = TextManager.GetText("PopUp_SilverChest");
            Color lFieldColor = new Color(0f, 0.5f, 0.8f, 1);

            new GetChestPopup(mGuiCamera, CloseSilverPopup, lTextureLocation, lPopUpString, lFieldColor);
        }
    }

    /// <summary>
    /// Must be called before each enable. OnDisable clears the stats, and OnEnable without them
    /// logs an error and returns to Main.
    /// </summary>
    public void LoadSessionStats(SessionStats iSessionStats)
    {
        mSessionStats = iSessionStats;
    }

    /// <summary>
    /// Lays out the screen from the world position of the camera's top-left viewport corner. The
    /// order matters. The red backplate is placed before its bounds are read. The challenges are
    /// stacked before the coin anchor uses their bottom. The anchor is set before the coin,
    /// distance and resource rows are placed.
    /// </summary>
    public override void UpdateGuiPositions()
    {
        mBottomControlPanel.UpdateGuiPositions();
        mResourceIndicator.UpdateGuiPositions(0);

        Vector3 cameraExtends = mGuiCamera.ViewportToWorldPoint(new Vector3(0, 1, 0));

        mBackplate.transform.position = new Vector3(0, 0, 0.1f);
        mBackplate.transform.localScale = new Vector3(cameraExtends.x, 1.05f, cameraExtends.y * 2) * 1.001f;
        mBackplate.transform.localEulerAngles = new Vector3(0, 180.0004f, 0);

        mRedBackplate.transform.position = new Vector3(0, 0.45f, 0.08f);
        mRedBackplate.transform.localScale = new Vector3(cameraExtends.x * 2.001f, 0, 0.20f);

        mGlowRaysGO.transform.position = mRedBackplate.transform.position + new Vector3(0, 0, 0.01f);

        Bounds redBackplateBounds = mRedBackplate.GetComponent<MeshRenderer>().bounds;

        // Centres the new-record display between the resource indicator's icon bound and the red
        // backplate top.
        mNewRecordDisplay.UpdateGuiPositions((mResourceIndicator.iconBoundY + redBackplateBounds.max.y) * 0.5f);

        mGlowSparkleSprite.transform.position = mRedBackplate.transform.position + new Vector3(0, -redBackplateBounds.extents.y + 0.01f, -0.05f);
        mGlowSparkleXBounds = cameraExtends.x * 1.5f;

        float challengeScreenBottom = 0;
        if (mDisplayedChallenges != null)
        {
            // Displays stack downward 0.23 apart, so three sit at -0.02, -0.25 and -0.48. The
            // anchor uses the bottom of the first (topmost) display; with no challenges it uses 0.
            float y = -0.02f;
            for (int i = 0; i < mDisplayedChallenges.Length; i++)
            {
                mDisplayedChallenges[i].localPosition = new Vector3(0, y, 0);
                y -= 0.23f;
            }
            challengeScreenBottom = mDisplayedChallenges[0].bounds.min.y;
        }

        mCoinDisplayYAnchor = (redBackplateBounds.max.y + challengeScreenBottom) * 0.5f;
        UpdateCoinDisplayGuiPosition(mCoinDisplayOffset);
        UpdateDistanceDisplayGuiPosition(mDistanceDisplayOffset);
        UpdateResourcesGuiPositions();
        mScoreText.localPosition = mRedBackplate.transform.position + new Vector3(0, 0.01f, -0.05f);
    }
    #endregion

    #region Overrides
    /// <summary>
    /// Tears down everything created per run. Switching the panel and the close button to Hidden is
    /// followed by an Update with a 100-second step, so their time-based transitions advance by
    /// that much at once. Each flying key destroyed here also lowers the key count shown by the
    /// indicator.
    /// </summary>
    protected override void OnDisable()
    {
        mScoreCountInProgress = false;

        mResourceIndicator.enable = false;
        mNewRecordDisplay.enabled = false;

        mShutdownInProgress = false;

        mSessionStats = null;

        mBottomControlPanel.panelState = MenuBottomControlPanel.PanelState.Hidden;
        mBottomControlPanel.Update(100);

        mResourceIndicator.closeButtonState = MenuResourceIndicator.CloseButtonState.Hidden;
        mResourceIndicator.Update(100);

        // Leaving counting through the setter also zeroes both row alphas.
        scoreCountingState = ScoreCountingState.None;

        if (mDisplayedChallenges != null)
        {
            foreach (var gui in mDisplayedChallenges)
                gui.Destroy();
            mDisplayedChallenges = null;
        }

        if (mResourcesIcons != null)
        {
            foreach (var icon in mResourcesIcons)
                icon.Destroy();
            mResourcesIcons = null;
        }

        CommonObjects.adController.HideBanner();

        for (int i = mFlyingKeys.Count - 1; i >= 0; i--)
        {
            mFlyingKeys[i].Destroy();
            mFlyingKeys.Remove(mFlyingKeys[i]);
            --obscuredKeysValue;
        }
    }

    /// <summary>
    /// Requires stats from LoadSessionStats. Each run's values are applied before the objects that
    /// show them. Distance counting starts at once; the fast-animation flag from a previous showing
    /// is cleared.
    /// </summary>
    protected override void OnEnable()
    {
        mEnableFastAnimation= false;
        
        mResourceIndicator.enable = true;
        mNewRecordDisplay.enabled = false;

        mShutdownInProgress = false;

        mScoreCountInProgress = true;

        if (mSessionStats == null)
        {
            Debug.LogError("Unable to load EndGameWindow: Session stats is null");
            OnDisable();
            mStateSwitch(MainMenuGui.State.Main);
            return;
        }

        obscuredCoinsValue = mSessionStats.coins;

        mActivityTime = 0;

        scoreCountingState = ScoreCountingState.Distance;

        mMultiplierDisplay.text = "x" + mSessionStats.scoreMultilayer;

        // -1 ensures the first counted value differs from the stored one, so the setter rewrites
        // the text.
        displayedCoins = -1;
        mTargetDisplayCoins = mSessionStats.coins;

        displayedScore = -1;
        mTargetDisplayScore = mSessionStats.totalScore;

        mChallengesAnimation = 0;

        var challenges = mSessionStats.sessionChallenges;
        mDisplayedChallenges = challenges.Select(_challenge => new GuiChallengeDisplay(mRoot, _challenge, true, true)).ToArray();

        // Starts the indicator's key count at the number of completed challenges; each collected
        // key that lands lowers it by one.
        var completedChallengesCount = challenges.Count(_item => _item.completed);
        obscuredKeysValue = completedChallengesCount;

        if (mSessionStats.resources != null && mSessionStats.resources.Count > 0)
        {
            // Resource icons are created hidden and revealed one by one in the Resources phase.
            mResourcesIcons = mSessionStats.resources.Select(_resource => new GuiPriceIcon(mRoot, _resource.resourceType, _resource.value, ResourceIconScale, true)).ToArray();
            foreach (var icon in mResourcesIcons)
                icon.enable = false;
            UpdateResourcesGuiPositions();
        }

        // The banner is shown only when no new record was set and no rate-me popup is due.
        // WorldToScreenPoint measures y from the bottom, so Screen.height minus it gives the pixel
        // distance from the top of the screen to 0.05 units below the indicator icon.
        if (mSessionStats.profileScoreRecord >= mSessionStats.totalScore && !RateMePopup.ShouldSpawnRateMe())
        {
            int bottomGuiPosition = Screen.height - (int)mGuiCamera.WorldToScreenPoint(new Vector3(0, mResourceIndicator.iconBoundY - 0.05f, 0)).y;
            CommonObjects.adController.ShowBanner(bottomGuiPosition, AdController.Placement.AfterRun);
        }

        SoundSystem.PlayAudioClipGroup("GUI_EndGame");
        mBottomControlPanel.ResetDisplay();
    }

    /// <summary>
    /// Forwards the release to the resource indicator, whose close control can request a Cancel
    /// shutdown. Each challenge is then tested for its pickup button, which launches a flying key,
    /// and for its skip button. A tap on the bottom panel also starts a shutdown.
    /// </summary>
    protected override void OnInputClick(Ray iRay)
    {
        mResourceIndicator.OnInputRelease(iRay);

        if (mDisplayedChallenges != null)
        {
            for (int i = 0; i < mDisplayedChallenges.Length; i++)
            {
                var item = mDisplayedChallenges[i];
                if (item.RaycastPickUpButton(iRay))
                {
                    Vector3 iconPosition;
                    item.AnimateKey(out iconPosition);
                    mFlyingKeys.Add(new GuiFlyingKey(mRoot, iconPosition, mResourceIndicator.keyPosition));

                    SoundSystem.PlayAudioClipGroup("GUI_Avatar_Unlock");
                }
                if(item.RaycastSkipButton(iRay))
                {
                    AdController controller = CommonObjects.adController;
                    // A rewarded video is offered when one is available, or always in the editor.
                    // If it is watched, the skip is stored and applied on the next Update.
                    // callIndex copies the loop index so the callback uses this challenge's index.
                    if(controller.isRewardedVideoAvailable || Application.isEditor)
                    {
                        int callIndex = i;
                        Action OnRVWatched = () =>
                        {
                            CommonObjects.challengeController.SkipChallenge(callIndex);
                            mDisplayedChallenges[callIndex].fadeOutOverride = true;
                        };
                        CommonObjects.adController.ShowRewardedVideo(AdController.Placement.EndGame, (bool iWatched) =>
                        {
                            if(iWatched)
                                mSkipRVCallback = OnRVWatched;
                        });
                    }
                }
            }
        }
        var feedback = mBottomControlPanel.Raycast(iRay);
        if (feedback != MenuBottomControlPanel.ActionFeedback.None)
            Shutdown(feedback);
    }

    /// <summary>
    /// Two input releases within 0.5 s of real time, unaffected by time scale, switch on fast
    /// counting.
    /// </summary>
    protected override void OnInputEnded(Ray iRay)
    {
        base.OnInputEnded(iRay);

        if(Time.realtimeSinceStartup - mLastClickTime <= 0.5f)
        {
            mEnableFastAnimation = true;
        }

        mLastClickTime = Time.realtimeSinceStartup;
    }

    /// <summary>
    /// Shows a skip button on one randomly chosen skippable challenge. The integer Random.Range
    /// excludes its upper bound, so any index 0..Length-1 can be picked.
    /// </summary>
    private void TryOfferSkipChallenge()
    {
        if(!CommonObjects.adController.isRewardedVideoAvailable)
            return;

        if(mDisplayedChallenges != null)
        {
            var incompleteChallenges = mDisplayedChallenges.Where(_Item => _Item.isCanBeSkipped).ToArray();
            if(incompleteChallenges.Length == 0)
                return;

            int index = UnityEngine.Random.Range(0, incompleteChallenges.Length);
            var challengeToSkip = incompleteChallenges[index];
            challengeToSkip.DisplaySkipButton();
            mSkipChallengeDisplayed = true;
        }
    }
    #endregion

    /// <summary>
    /// Mathf.Lerp clamps its t, so counted numbers stop at their targets after 1.2 s while the
    /// curves continue to 2 s. With 500 m at mStateTime 0.6, lerp is 0.5 and 250 is shown. Fast
    /// mode shortens each phase to 0.8 s.
    /// </summary>
    private void UpdateScoreCounter(float iDeltaTime)
    {
        if (scoreCountingState == ScoreCountingState.None || !mScoreCountInProgress)
            return;

        if (mEnableFastAnimation)
            iDeltaTime *= 2.5f;

        mStateTime += iDeltaTime;
        float state = mStateTime / ScoreCountingStateTime;
        float lerp = mStateTime / 1.2f;

        if (scoreCountingState == ScoreCountingState.Distance)
        {
            displayedDistance = (int)Mathf.Lerp(0, mSessionStats.distance, lerp);
            distanceDisplayAlpha = mDisplayAlphaAnimation.Evaluate(state);
            distanceDisplayOffset = mDisplayOffsetAnimation.Evaluate(state);

            displayedScore = (int)Mathf.Lerp(0, mSessionStats.distanceScore, lerp);
            glowSparkProgression = lerp;
        }
        else if (scoreCountingState == ScoreCountingState.Coins)
        {
            // With no resource icons, the coin phase is the last. state is capped at 0.6 (1.2 s),
            // counting finishes there, and the Coins state is left in place. This is also why the
            // Resources phase is only reached when icons exist.
            if(mResourcesIcons == null)
                state = Mathf.Clamp(state, 0.0f, 0.6f);

            displayedCoins = (int)Mathf.Lerp(0, mSessionStats.coins, lerp);
            coinDisplayAlpha = mDisplayAlphaAnimation.Evaluate(state);
            coinDisplayOffset = mDisplayOffsetAnimation.Evaluate(state);

            displayedScore = mSessionStats.distanceScore + (int)Mathf.Lerp(0, mSessionStats.coinScore, lerp);
            glowSparkProgression = lerp;
            // The indicator counts down as the row counts up. With 40 coins at lerp 0.25, the row
            // shows +10 and the indicator shows 30.
            obscuredCoinsValue = (int)Mathf.Lerp(mSessionStats.coins, 0, lerp);

            if(mResourcesIcons == null && state >= 0.6f)
                OnScoreCountingFinish();
        }
        else if (scoreCountingState == ScoreCountingState.Resources)
        {
            float divider = (1.0f / mResourcesIcons.Length);
            for (int i = 0; i < mResourcesIcons.Length; i++)
            {
                // Icon i fades in across its own 1/n slice of the phase. With 4 icons at state
                // 0.6, icons 0 and 1 are full, icon 2 is at (0.6 - 0.5)·4 = 0.4 and icon 3 is
                // still 0.
                float iconAlpha = Mathf.Clamp01((state - divider * i) * mResourcesIcons.Length);
                // The sound plays on the first frame an icon's transparency rises above 0.
                bool playSound = mResourcesIcons[i].transparency == 0 && iconAlpha > 0;
                if (playSound)
                    SoundSystem.PlayAudioClip("menu-progress-fill1");
                mResourcesIcons[i].enable = true;
                mResourcesIcons[i].transparency = iconAlpha;
                mResourcesIcons[i].scale = mIconOriginalScale * mDisplayResourceIconsScaleAnimation.Evaluate(iconAlpha);
            }

            // The resources part uses state rather than lerp, so it fills over the full 2 s.
            displayedScore = mSessionStats.distanceScore + mSessionStats.coinScore + (int)Mathf.Lerp(0, mSessionStats.resourcesScore, state);
            glowSparkProgression = state;
        }

        // Phases advance by enum order. After Resources, 3 + 1 equals StateCount, so counting ends
        // and the rows are hidden.
        if (state >= 1.0f)
        {
            if (scoreCountingState + 1 == ScoreCountingState.StateCount)
            {
                scoreCountingState = ScoreCountingState.None;
                OnScoreCountingFinish();
            }
            else scoreCountingState += 1;
        }
    }

    /// <summary>
    /// Plays the new-record animation once if the run beat the stored record, then redoes the
    /// layout. It shows the panel and the extended close button, which the tutorial steps hide
    /// again. Outside tutorial runs, at most one popup appears: rate-me first, then a one-time
    /// new-event notice, then event contribution. Both event popups request an Event shutdown.
    /// </summary>
    private void OnScoreCountingFinish()
    {
        if (!mNewRecordDisplay.enabled && mSessionStats.profileScoreRecord < mSessionStats.totalScore)
        {
            mNewRecordDisplay.Animate();
            UpdateGuiPositions();
        }

        mScoreCountInProgress = false;
        mBottomControlPanel.UpdateIndicators(true);
        mBottomControlPanel.panelState = MenuBottomControlPanel.PanelState.Displayed;
        mResourceIndicator.closeButtonState = MenuResourceIndicator.CloseButtonState.Extended;

        if (ProfileManager.tutorialState == TutorialController.TutorialState.CharacterUpgrade || ProfileManager.tutorialState == TutorialController.TutorialState.Shop)
        {
            mBottomControlPanel.panelState = MenuBottomControlPanel.PanelState.Hidden;
            mResourceIndicator.closeButtonState = MenuResourceIndicator.CloseButtonState.Hidden;
            if (!mDisplayedChallenges.Any(_challenge => _challenge.isComplete))
                OnAllChallengesCollected();
        }
        else if (!mSessionStats.isTutorialRun)
        {
            if (RateMePopup.ShouldSpawnRateMe())
                new RateMePopup(mGuiCamera);
            else if (ProfileManager.tutorialState == TutorialController.TutorialState.Completed && ProfileManager.profile.prodEventData != null
                     && ProfileManager.hasProfileConflict == false && ProfileManager.profile.eventNewNotified == false)
            {
                ProfileManager.profile.eventNewNotified = true;
                new EventStartPopup(mGuiCamera, () => Shutdown(MenuBottomControlPanel.ActionFeedback.Event));
            }
            else if(EventContributionPopup.ShouldSpawnPopup())
            {
                new EventContributionPopup(mGuiCamera, () => Shutdown(MenuBottomControlPanel.ActionFeedback.Event));
            }
        }
        TryOfferSkipChallenge();
    }

    /// <summary>
    /// Centres the text plus icon around iOffset. With an icon 0.1 wide and text 0.3 wide, the
    /// total is 0.41 and the text starts at -0.205 + offset. The icon follows the text after a 0.01
    /// gap, 0.01 lower.
    /// </summary>
    private void UpdateCoinDisplayGuiPosition(float iOffset)
    {
        Bounds potionBounds = mPotionIcon.GetComponent<MeshRenderer>().bounds;
        float right = potionBounds.size.x + mCoinsText.bounds.size.x + 0.01f; //Full object width
        mCoinsText.position = new Vector3(-right * 0.5f + iOffset, mCoinDisplayYAnchor + -0.02f, -0.05f);

        mPotionIcon.transform.position = new Vector3(mCoinsText.position.x + mCoinsText.bounds.size.x + 0.01f + potionBounds.extents.x, mCoinsText.position.y - 0.01f, mCoinsText.position.z);
    }

    /// <summary>
    /// Uses the same anchor as the coin row. Only one row is visible at a time, because each phase
    /// change zeroes both alphas.
    /// </summary>
    private void UpdateDistanceDisplayGuiPosition(float iOffset)
    {
        Bounds distanceBounds = mDistanceIcon.GetComponent<MeshRenderer>().bounds;
        float right = distanceBounds.size.x + mDistanceText.bounds.size.x + 0.01f; //Full object width

        mDistanceText.position = new Vector3(-right * 0.5f + iOffset, mCoinDisplayYAnchor + -0.02f, -0.05f);

        mDistanceIcon.transform.position = new Vector3(mDistanceText.position.x + mDistanceText.bounds.size.x + 0.01f + distanceBounds.extents.x, mDistanceText.position.y - 0.01f, mDistanceText.position.z);
    }

    /// <summary>
    /// If the row (icon widths plus 0.02 gaps) is wider than the screen minus 0.1, all icons are
    /// scaled by the ratio. A 2.0 wide row in 1.6 of space gives 0.8. Spacing assumes every icon
    /// has the first icon's width.
    /// </summary>
    private void UpdateResourcesGuiPositions()
    {
        float distBtwnIcons = 0.02f;
        if (mResourcesIcons == null || mResourcesIcons.Length == 0)
            return;

        float totalIconsWidth = mResourcesIcons.Sum(item => item.bounds.size.x);
        if (mResourcesIcons.Length > 1)
            totalIconsWidth += distBtwnIcons * (mResourcesIcons.Length - 1);

        float cameraExtendsWidth = -mGuiCamera.ViewportToWorldPoint(new Vector3(0, 1, 0)).x * 2;
        cameraExtendsWidth -= 0.1f;
        if (totalIconsWidth > cameraExtendsWidth)
        {
            float ratio = cameraExtendsWidth / totalIconsWidth;
            foreach (var icon in mResourcesIcons)
                icon.scale *= ratio;
            totalIconsWidth = cameraExtendsWidth;
        }

        mIconOriginalScale = mResourcesIcons[0].scale;

        float iconWidth = mResourcesIcons[0].bounds.size.x;
        float iconHeight = mResourcesIcons[0].bounds.size.y;

        float x = -totalIconsWidth * 0.5f + iconWidth * 0.5f;

        for (int i = 0; i < mResourcesIcons.Length; i++)
        {
            float iconX = x + iconWidth * i + distBtwnIcons * i;
            mResourcesIcons[i].position = new Vector3(iconX, mCoinDisplayYAnchor + -0.02f, -0.05f);
        }
    }

    /// <summary>
    /// Only records the requested action. Update performs it once all keys are collected and no
    /// challenge is animating.
    /// </summary>
    private void Shutdown(MenuBottomControlPanel.ActionFeedback iResponse)
    {
        mActionOnShutdown = iResponse;
        mShutdownInProgress = true;
        mShutdownTime = 0;
        mTimeAfterLastAutopick = 1;
    }

    /// <summary>
    /// Builds a GUI-layer plane from a texture and returns its renderer for alpha changes. The
    /// preset local position is replaced by the row layout methods.
    /// </summary>
    private GameObject CreateIcon(string iTextureLocation, GameObject iRoot, out MeshRenderer outMeshRenderer)
    {
        GameObject icon = ResourceUtils.AssemblePlaneGOFromTexture(iTextureLocation, ResourceUtils.MaterialType.GuiAlpha, "PriceTag CurrencyIcon");
        icon.layer = ResourceUtils.MaterialLayer;
        icon.transform.parent = iRoot.transform;
        icon.transform.localPosition = new Vector3(0.255f, 0.107f, 0.009f);
        icon.transform.localScale *= 0.11f;
        outMeshRenderer = icon.GetComponent<MeshRenderer>();
        return icon;
    }

    /// <summary>
    /// UpdateScoreCounter advances phases by adding 1, so this order is the phase order. StateCount
    /// marks the end and is never a phase.
    /// </summary>
    private enum ScoreCountingState
    {
        None = 0,
        Distance = 1,
        Coins = 2,
        Resources = 3,
        StateCount = 4
    }
}
