/*
 * Shows one monster at a time from the character management facade's monster list, and lets the
 * player cycle through them with arrows or turn gestures and buy, select or upgrade the shown one.
 * Every element hangs off one orthographic GUI camera that the constructor creates first.
 * Assigning displayedCharacterData is the single refresh path: it redraws the avatar, ability,
 * border textures, name and main button, and OnEnable, OnDisable, the arrow handlers and purchase
 * callbacks all go through it. Update polls status every frame, and clicks are dispatched by
 * raycast priority. When the window is enabled while the tutorial is at MonsterUpgrade, it sets up
 * a guided lifetime upgrade with a gem reward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CharacterWindowUI
{
    public class MonsterWindow : MenuWindow
    {
        private const string BackplatePrefab = "Gui/Prorotype/EndGame Gui/Menu_Background";
        private const string BoarderTextureLocation_Blue = "Gui/Prorotype/CharacterWindow/Ability Display/BoarderLine_Blue";
        private const string BoarderTextureLocation_Pink = "Gui/Prorotype/CharacterWindow/Ability Display/BoarderLine_Pink";
        private const string BoarderTextureLocation_Gold = "Gui/Prorotype/CharacterWindow/Ability Display/BoarderLine_Gold";

        /// <summary>
        /// Border textures chosen by the displayed character's price type. Only the
        /// displayedCharacterData setter reads them, and the constructor never calls it, so loading
        /// them near the end of the constructor is early enough.
        /// </summary>
        private readonly Texture2D mBorderTextureBlue;
        private readonly Texture2D mBorderTexturePink;
        private readonly Texture2D mBorderTextureGold;

        private readonly AvatarDisplay mAvatarDisplay;
        /// <summary>
        /// Renderer bounds of the backplate right after instantiation, before UpdateGuiPositions
        /// rescales it. The scale divides by it, so the plate fills the view whatever its mesh
        /// size.
        /// </summary>
        private readonly Vector3 mBackpalteOriginalSize;
        private readonly MutantAbilityDisplay mMutantAbilityDisplay;
        private readonly CharacterArrowSelector mCharacterArrowSelector;
        private readonly CharacterManagementFacade mCharacterManagement;
        private readonly MainInteractionButton mMainButton;
        private readonly MenuHeaderBar mMenuHeader;
        private readonly MenuResourceIndicator mResourceIndicator;
        private readonly MeshRenderer mBoarderUpperRenderer;
        private readonly MeshRenderer mBoarderLowerRenderer;
        private readonly GameObject mBoarderUpperGO;
        private readonly GameObject mBoarderLowerGO;
        /// <summary>
        /// Cycling order for the arrows, taken once from the facade's monstersData when the window
        /// is built.
        /// </summary>
        private readonly CharacterData[] mCharacterDataArray;
        private readonly GameObject mBackpalteGO;
        private readonly BoostElementWide mBoostElementWide;

        private Color32 mBorderColor;
        /// <summary>
        /// Backing field for displayedCharacterData. Assign through the property so that the
        /// visuals stay in step.
        /// </summary>
        private CharacterData mDisplayedCharacterData;

        public MonsterWindow(GameObject iRoot, Action<MainMenuGui.State> iStateSwitch, MainMenuGui iMainMenuGui, CharacterManagementFacade iCharacterManagement)
            : base(iStateSwitch, iMainMenuGui)
        {
            mCharacterManagement = iCharacterManagement;

            // The camera must exist before every other element, since all of them are parented to
            // its GameObject or take the camera itself.
            mGuiCamera = CreateCamera(iRoot, "Mosnter Window");
            mGuiCamera.gameObject.layer = Layer;
            // Leaving through the resource indicator always returns to the main menu state.
            mResourceIndicator = new MenuResourceIndicator(mGuiCamera, () =>
            {
                iStateSwitch(MainMenuGui.State.Main);
            });

            mMenuHeader = new MenuHeaderBar(mGuiCamera.gameObject, 1f, TextManager.GetText("CHOOSE_MUTATION"), Layer);
            mBackpalteGO = CreateBackplate(mGuiCamera.gameObject, out mBackpalteOriginalSize);
            mAvatarDisplay = new AvatarDisplay(mGuiCamera, 1.3f, true);
            // The button gets a getter rather than a value, so it always reads whichever character
            // is displayed at the moment it asks.
            mMainButton = new MainInteractionButton(mGuiCamera.gameObject, () => displayedCharacterData);
            mCharacterArrowSelector = new CharacterArrowSelector(mGuiCamera.gameObject, mGuiCamera, Layer);
            mMutantAbilityDisplay = new MutantAbilityDisplay(mGuiCamera.gameObject, Layer);
            mBoarderUpperGO = CreateBoarders(mGuiCamera.gameObject, out mBoarderUpperRenderer);
            mBoarderLowerGO = CreateBoarders(mGuiCamera.gameObject, out mBoarderLowerRenderer);
            mBoostElementWide = new BoostElementWide(BoostType.MonsterLifetime, mGuiCamera.gameObject, Layer);

            mCharacterDataArray = mCharacterManagement.monstersData;
            // Purchases made anywhere raise this event, and OnCharacterPurchased ignores it while
            // the window is disabled.
            ShopManager.CharacterPurchased += OnCharacterPurchased;

            mBorderTextureBlue = ResourceUtils.LoadTexture(BoarderTextureLocation_Blue);
            mBorderTexturePink = ResourceUtils.LoadTexture(BoarderTextureLocation_Pink);
            mBorderTextureGold = ResourceUtils.LoadTexture(BoarderTextureLocation_Gold);

            // Runs last because it positions every element created above.
            UpdateGuiPositions();
        }

        private CharacterData displayedCharacterData
        {
            get
            {
                return mDisplayedCharacterData;
            }
            set
            {
                // Re-assigning the same character is a no-op, with no redraw and no sound.
                // OnCharacterPurchased relies on this by passing null first to force a refresh.
                if (mDisplayedCharacterData == value)
                    return;

                mDisplayedCharacterData = value;

                if (value != null)
                {
                    // Read after the field is updated, so it checks the new character. The avatar
                    // animates only when the facade has no progression for it, the same case that
                    // Update shows as locked.
                    bool lAnimate = displayedCharacterProgression == null;
                    mAvatarDisplay.Display(mDisplayedCharacterData, lAnimate);
                    mMutantAbilityDisplay.displayedAbility = value.defaultStats.ability;

                    Texture2D lTexture;
                    // Price type decides the border colour. Free and Coins, plus any unlisted type
                    // through the default label, get blue; Brains and Gems get pink; EventUnlock
                    // and InApp get gold.
                    switch (value.priceType)
                    {
                        default:
                        case CharacterData.CharacterPriceType.Free:
                        case CharacterData.CharacterPriceType.Coins:
                            lTexture = mBorderTextureBlue;
                            break;
                        case CharacterData.CharacterPriceType.Brains:
                        case CharacterData.CharacterPriceType.Gems:
                            lTexture = mBorderTexturePink;
                            break;
                        case CharacterData.CharacterPriceType.EventUnlock:
                        case CharacterData.CharacterPriceType.InApp:
                            lTexture = mBorderTextureGold;
                            break;
                    }

                    // Both border strips share one texture, set on each renderer's own material
                    // instance.
                    mBoarderUpperRenderer.material.SetTexture("_MainTex", lTexture);
                    mBoarderLowerRenderer.material.SetTexture("_MainTex", lTexture);

                    mCharacterArrowSelector.DisplayCharacterName(value.shopName);
                }
                else
                {
                    // A null character clears the avatar, ability and name, but the main button
                    // update and switch sound below still run.
                    mAvatarDisplay.Reset();
                    mMutantAbilityDisplay.displayedAbility = DefaultStats.Ability.None;
                    mCharacterArrowSelector.DisplayCharacterName(string.Empty);
                }

                // Called with true here on every change, and with false every frame from Update.
                mMainButton.Update(displayedCharacterStatus, true);
                SoundSystem.PlayAudioClipGroup("GUI_Button_Switch");
            }
        }

        /// <summary>
        /// Derived on each read from the facade, so it reflects purchases without any cached state.
        /// It is null when nothing is displayed.
        /// </summary>
        private ICharacterProgression displayedCharacterProgression
        {
            get
            {
                if (displayedCharacterData == null) return null;
                return mCharacterManagement.GetCharacterProgression(displayedCharacterData);
            }
        }

        /// <summary>
        /// Returns None when nothing is displayed; otherwise the facade decides the status of the
        /// current character.
        /// </summary>
        private CharacterManagementFacade.CharacterStatus displayedCharacterStatus
        {
            get
            {
                if (displayedCharacterData == null) return CharacterManagementFacade.CharacterStatus.None;
                return mCharacterManagement.GetCharacterStatus(displayedCharacterData);
            }
        }

        /// <summary>
        /// Sets the tint colour on both border materials.
        /// </summary>
        private Color32 borderColor
        {
            get
            {
                return mBorderColor;
            }
            set
            {
                mBorderColor = value;

                    mBoarderUpperRenderer.GetComponent<MeshRenderer>().material.SetColor("_TintColor", value);
                    mBoarderLowerRenderer.GetComponent<MeshRenderer>().material.SetColor("_TintColor", value);
            }
        }

        /// <summary>
        /// Loads and instantiates the backplate prefab under the camera on the GUI layer. It
        /// reports the renderer's world bounds so that UpdateGuiPositions can normalise its scale.
        /// </summary>
        private static GameObject CreateBackplate(GameObject iRoot, out Vector3 outOriginalSize)
        {
            GameObject lPrefab = Resources.Load(BackplatePrefab) as GameObject;
            GameObject lMenuBackPlateGO = UnityEngine.Object.Instantiate(lPrefab);
            lMenuBackPlateGO.layer = Layer;
            lMenuBackPlateGO.transform.parent = iRoot.transform;
            MeshRenderer lPlateRenderer = lMenuBackPlateGO.GetComponent<MeshRenderer>();
            outOriginalSize = lPlateRenderer.bounds.size;
            return lMenuBackPlateGO;
        }

        private void OnCharacterPurchased(CharacterData iCharacterData)
        {
            // Purchase events that arrive while the window is hidden are ignored. OnEnable then
            // reloads the active monster anyway.
            if(!enable) return;
            // Going through null defeats the setter's equality check, so the same character is
            // redrawn with its new owned status.
            displayedCharacterData = null;
            displayedCharacterData = iCharacterData;
        }

        public override void Update(float iDeltaTime)
        {
            mResourceIndicator.Update(iDeltaTime);
            // Polled every frame so the button follows status changes that don't pass through the
            // setter.
            mMainButton.Update(displayedCharacterStatus, false);

            // A missing progression shows the ability as locked, any existing one as unlocked.
            if (displayedCharacterProgression == null)
            {
                mMutantAbilityDisplay.lockedState = MutantAbilityDisplay.LockedState.Locked;
            }
            else
            {
                mMutantAbilityDisplay.lockedState = MutantAbilityDisplay.LockedState.UnLocked;
            }

            // Arrows appear only once the tutorial has reached MonsterUpgrade.
            // DisplayNextCharacter and DisplayPreviousCharacter use the same threshold, so hidden
            // arrows also can't be triggered by gestures.
            mCharacterArrowSelector.displayArrows = ProfileManager.tutorialState >= TutorialController.TutorialState.MonsterUpgrade;

            if (displayedCharacterData != null)
            {
                // Skipped when nothing is displayed, since the boost element needs a character and
                // its progression.
                mBoostElementWide.Update(displayedCharacterData, displayedCharacterProgression);
            }
            mAvatarDisplay.Update(iDeltaTime);
        }

        protected override void OnInputClick(Ray iRay)
        {
            // The resource indicator always sees the release. After that, at most one element
            // acts, in priority order: right arrow, left arrow, main button, boost element.
            mResourceIndicator.OnInputRelease(iRay);
            CharacterArrowSelector.ArrowRaycast lArrowSeletion = mCharacterArrowSelector.Raycast(iRay);
            if (lArrowSeletion == CharacterArrowSelector.ArrowRaycast.Right)
            {
                DisplayNextCharacter();
            }

            else if (lArrowSeletion == CharacterArrowSelector.ArrowRaycast.Left)
            {
                DisplayPreviousCharacter();
            }

            else if(mMainButton.Raycast(iRay))
            {
                OnMainButtonClick();
            }

            else if(mBoostElementWide.Raycast(iRay))
            {
                OnUpgradeBoostClick(mBoostElementWide.type);
            }

        }

        public override void UpdateGuiPositions()
        {
            mResourceIndicator.UpdateGuiPositions(0);

            // The backplate sits just inside the far clip plane of 1, at z 0.99, so everything
            // else draws in front of it.
            mBackpalteGO.transform.localPosition = new Vector3(0f, 0f, mGuiCamera.farClipPlane - 0.01f);
            // An orthographic size of 1 makes the view 2 units tall and 2*aspect wide. With aspect
            // 1.5 and a plate of unit bounds, this gives an x scale of 3.0015 and a y scale of
            // 2.001, slightly over-covering the view.
            mBackpalteGO.transform.localScale = new Vector3(mGuiCamera.aspect / mBackpalteOriginalSize.x, 1f / mBackpalteOriginalSize.y, -1f) * 2.001f;

            // The top-left corner of the view in world space. With the camera centred at the
            // origin, x is minus the aspect and y is 1.
            Vector3 lMenuOrigin = mGuiCamera.ViewportToWorldPoint(new Vector3(0, 1, 0));

            mAvatarDisplay.UpdateGuiPositions(0.75f, -0.15f, 0.5f, true);

            mCharacterArrowSelector.UpdateGuiPositions(-0.3f);

            // Twice the negated corner x is the full view width in that setup, so the header spans
            // the screen.
            mMenuHeader.ResetSize(-lMenuOrigin.x * 2f);
            // Hangs the header just below the resource icons.
            mMenuHeader.position = new Vector3(0f, mResourceIndicator.iconBoundY - 0.005f, -0.3f);

            mBoarderUpperGO.transform.localPosition = new Vector3(0, -0.4f, 0);
            mBoarderLowerGO.transform.localPosition = new Vector3(0, -0.77f, 0);


            // Negating the top-left corner gives the bottom-right one, and the button is inset
            // from there by 0.042 horizontally and 0.11 vertically.
            mMainButton.localPosition = new Vector3(-lMenuOrigin.x - 0.042f, -lMenuOrigin.y + 0.11f, -0.3f);
            mBoostElementWide.localPosition = new Vector3(0f, -0.5f, 0f);
            mMutantAbilityDisplay.localPosition = new Vector3(0f, -0.65f, 0f);
        }

        protected override void OnDisable()
        {
            mResourceIndicator.enable = false;
            // Cleared through the setter so that the avatar resets and the next OnEnable always
            // redraws.
            displayedCharacterData = null;
        }

        protected override void OnEnable()
        {
            mResourceIndicator.enable = true;
            // Opens on the currently active monster.
            displayedCharacterData = mCharacterManagement.activeMonster;

            // Must run after the assignment above, because the tutorial setup reads
            // displayedCharacterData for its upgrade price.
            if (ProfileManager.tutorialState == TutorialController.TutorialState.MonsterUpgrade)
            {
                InitializeMonsterUpdateTutorial();
            }

            // The main button stays inactive until the tutorial is past GoRun.
            mMainButton.enable = ProfileManager.tutorialState > TutorialController.TutorialState.GoRun;
        }

        protected override void OnInterpretedAction(Touch iAction, InputProcessor.InterpretedAction iInterpretedAction)
        {
            base.OnInterpretedAction(iAction, iInterpretedAction);
            // A TurnLeft gesture moves forward in the list and TurnRight moves back. The two
            // checks are independent ifs.
            if (iInterpretedAction == InputProcessor.InterpretedAction.TurnLeft)
            {
                DisplayNextCharacter();
            }
            if (iInterpretedAction == InputProcessor.InterpretedAction.TurnRight)
            {
                DisplayPreviousCharacter();
            }
        }

        private void DisplayNextCharacter()
        {
            // Cycling is blocked before the MonsterUpgrade tutorial step, matching the hidden
            // arrows.
            if (ProfileManager.tutorialState < TutorialController.TutorialState.MonsterUpgrade)
            {
                return;
            }

            if (displayedCharacterData == null)
            {
                Debug.LogError("AvatarsPlaceholder: Trying to select next character while display character is null. displayedCharacterData should be set when window is enabled.");
                // Recovers by showing the first monster, which needs a non-empty array because
                // First throws otherwise.
                displayedCharacterData = mCharacterDataArray.First();
                return;
            }

            // IndexOf gives -1 for a character not in the array, and the step below then lands on
            // index 0.
            int lIndex = Array.IndexOf(mCharacterDataArray, displayedCharacterData);

            // Wraps around: with 4 monsters, index 3 goes to 0.
            if (lIndex + 1 >= mCharacterDataArray.Length)
            {
                lIndex = 0;
            }
            else
            {
                lIndex++;
            }
            displayedCharacterData = mCharacterDataArray[lIndex];
        }

        private void DisplayPreviousCharacter()
        {
            if (ProfileManager.tutorialState < TutorialController.TutorialState.MonsterUpgrade)
            {
                return;
            }

            if (displayedCharacterData == null)
            {
                Debug.LogError("AvatarsPlaceholder: Trying to select next character while display character is null. displayedCharacterData should be set when window is enabled.");
                displayedCharacterData = mCharacterDataArray.First();
                return;
            }

            int lIndex = Array.IndexOf(mCharacterDataArray, displayedCharacterData);

            // Wraps around: index 0 goes to the last element, Length - 1. An unknown character
            // (-1) also lands on the last one.
            if (lIndex - 1 < 0)
            {
                lIndex = mCharacterDataArray.Length - 1;
            }
            else
            {
                lIndex--;
            }
            displayedCharacterData = mCharacterDataArray[lIndex];
        }

        private void OnUpgradeBoostClick(BoostType iBoostType)
        {
            // ProcessSuggestedAction is handed to the shop so that suggestions such as going to
            // the shop can be followed up. The upgrade animations play only when the shop reports
            // success.
            bool lSuccess = ShopManager.TryUpgradeCharacter(displayedCharacterData.characterName, iBoostType, mGuiCamera, ProcessSuggestedAction);
            if (lSuccess)
            {
                mAvatarDisplay.AnimateUpgrade();
                mBoostElementWide.AnimateUpgrade();
            }
        }

        private void OnMainButtonClick()
        {
            if (displayedCharacterData == null)
                return;

            // Read once so that the whole branch below acts on a single status value.
            CharacterManagementFacade.CharacterStatus lDisplayCharacterStatus = displayedCharacterStatus;

            if (lDisplayCharacterStatus == CharacterManagementFacade.CharacterStatus.AvailableForPurchase)
            {
                // A successful coin-style purchase also makes the monster the active one.
                bool lPurchased = ShopManager.TryPurchaseCharacter(displayedCharacterData, mGuiCamera, ProcessSuggestedAction);
                if (lPurchased)
                {
                    mCharacterManagement.SelectActiveCharacter(displayedCharacterData);
                    SoundSystem.PlayAudioClipGroup("GUI_Avatar_Unlock");
                }
            }
            else if (lDisplayCharacterStatus == CharacterManagementFacade.CharacterStatus.RequireInAppPurchase)
            {
                if (ShopManager.isInAppSystemConnected)
                {
                    // The product is looked up by the character's inAppAndroidName. With no match,
                    // the purchase is abandoned with an error log.
                    InAppProduct lProduct = ShopManager.GetInAppProductForCharacter(displayedCharacterData.inAppAndroidName);

                    if (lProduct == null)
                    {
                        Debug.LogError("Unable to initialize InApp purchase. Unable to match avatar inAppAndroidName to inApp Product " + displayedCharacterData.inAppAndroidName);
                        return;
                    }

                    // Runs later, after the store flow. It re-checks that the window is still
                    // enabled and re-reads the status, because the displayed character may have
                    // changed meanwhile.
                    Action lInAppUnlocked = () =>
                    {
                        if(!enable) return; //If player leaves menu before action call, then explode (because the item is recalled)
                        CharacterManagementFacade.CharacterStatus lCharacterStatus = displayedCharacterStatus;

                        //lCharacterStatus should be .Purchased now
                        if (lCharacterStatus == CharacterManagementFacade.CharacterStatus.Purchased)
                        {
                            mCharacterManagement.SelectActiveCharacter(displayedCharacterData);
                            // Forces a redraw of the now-owned character through the null-then-set
                            // path.
                            OnCharacterPurchased(displayedCharacterData);
                        }

                        // Plays whether or not the status came back as Purchased.
                        SoundSystem.PlayAudioClipGroup("GUI_Avatar_Unlock");
                    };

                    ShopManager.TryPurchaseInApp(lProduct, mGuiCamera, lInAppUnlocked);
                }
                else
                {
                    // Without a store connection, only a notification popup is shown.
                    new NotificationPopup(mGuiCamera, TextManager.GetText("Popop_NoInternetNotification"), null);
                }
            }
            else if (lDisplayCharacterStatus == CharacterManagementFacade.CharacterStatus.Purchased)
            {
                // An owned but inactive monster becomes the active one.
                mCharacterManagement.SelectActiveCharacter(displayedCharacterData);
            }
            else if (lDisplayCharacterStatus == CharacterManagementFacade.CharacterStatus.Active && mStateSwitch != null)
            {
                // Pressing the button on the already active monster closes the window back to the
                // main menu.
                mStateSwitch(MainMenuGui.State.Main);
            }
            else if(lDisplayCharacterStatus == CharacterManagementFacade.CharacterStatus.RequireEventUnlock && EventWindow.availble && mStateSwitch != null)
            {
                // Event-locked monsters lead to the event window only when an event is available.
                // Every other status leaves the click without effect.
                mStateSwitch.Invoke(MainMenuGui.State.Event);
            }
        }

        private void InitializeMonsterUpdateTutorial()
        {
            Resource lPrimaryResourceType;
            // Looks up the price of the MonsterLifetime upgrade for the displayed monster, which
            // OnEnable has just set.
            int lPrimaryResourceValue = ShopManager.GetCharacterUpgradePrice(displayedCharacterData.characterName, BoostType.MonsterLifetime, out lPrimaryResourceType);
            CastleManager.PriceConstructor lConstructor = new CastleManager.PriceConstructor(lPrimaryResourceType, lPrimaryResourceValue);
            List<CastleManager.PriceConstructor> lOppositeConstructor;
            // If the player can't pay with all values, the constructors returned by the check are
            // saved to the profile and the window refreshes. The tutorial step below logs an error
            // if the upgrade still fails.
            if (!ShopManager.CheckCanAffordPrice(new CastleManager.Price(new CastleManager.PriceConstructor[] { lConstructor }), out lOppositeConstructor, ShopManager.PriceCheck.AllValues))
            {
                ProfileManager.SaveResources(lOppositeConstructor);
                Update(0);
            }

            // Declared before the closures that use it. It is assigned at the end of this method,
            // before any raycast can trigger _onItemPurchase.
            TutorialInteractWithElementPopup _tutorialInteraction = null;

            // Invoked when the tutorial popup sees a raycast hit on the boost element. It performs
            // the upgrade, refreshes, then closes the popup.
            Action _onItemPurchase = () =>
            {
                bool lSuccess = ShopManager.TryUpgradeCharacter(displayedCharacterData.characterName, BoostType.MonsterLifetime, mGuiCamera, ProcessSuggestedAction);
                if (!lSuccess)
                {
                    Debug.LogError("CharacterWindow: Unable to purchase character update during tutorial. This should not happen.");
                }
                Update(0);
                _tutorialInteraction.Shutdown();
            };

            int _rewardGemsOnCompletion = 10;
            // Handed to GemRewardPopup, and it is what actually credits the 10 gems to the
            // profile.
            Action _rewardUpgradeTutorial = () =>
            {
                CastleManager.PriceConstructor[] _rewardConstructor = new CastleManager.PriceConstructor[]
                {
                    new CastleManager.PriceConstructor(Resource.Gems, _rewardGemsOnCompletion)
                };
                ProfileManager.SaveResources(_rewardConstructor);
            };

            Action onPopUpComplete = () =>
            {
                new GemRewardPopup(mGuiCamera, _rewardGemsOnCompletion, _rewardUpgradeTutorial);
                // Advances the tutorial by exactly one step and saves, so the tutorial doesn't
                // start again on the next enable.
                ProfileManager.tutorialState++;
                ProfileManager.SaveActiveProfile();

                // The main button glows only once the tutorial is Completed, and is enabled once
                // it is past GoRun, mirroring OnEnable.
                mMainButton.glowEnable = ProfileManager.tutorialState == TutorialController.TutorialState.Completed;
                mMainButton.enable = ProfileManager.tutorialState > TutorialController.TutorialState.GoRun;
            };

            // The pointer animates to 0.2 above the boost element and 0.6 toward the camera.
            Vector3 lPointerNewPosition = mBoostElementWide.position + new Vector3(0, 0.2f, -0.6f);

            _tutorialInteraction = new TutorialInteractWithElementPopup(mGuiCamera,
                                                                        0.8f,
                                                                        TextManager.GetText("PopUp_TutorialUpgradeMutantLifetime"),
                                                                        onPopUpComplete,
                                                                        1f,
                                                                        1.2f)
            .AnimatePosition(mBoostElementWide, lPointerNewPosition)
            .AnimateGlow(new Vector3(.32f, -.00f, 0), TutorialInteractWithElementPopup.GlowType.Cloud, 0.6f)
            .ReactToRaycast(mBoostElementWide.Raycast, _onItemPurchase);
        }
        
        /// <summary>
        /// Builds a thin strip, 0.9 by 0.05, from the blue border texture with an additive-colour
        /// material. The displayedCharacterData setter later swaps its texture.
        /// </summary>
        private GameObject CreateBoarders(GameObject iRoot, out MeshRenderer outMeshRenderer)
        {
            GameObject lBoarders = ResourceUtils.AssemblePlaneGOFromTexture(BoarderTextureLocation_Blue, ResourceUtils.MaterialType.AdditiveColor, "Ability Icon");
            lBoarders.transform.parent = iRoot.transform;
            lBoarders.layer = iRoot.layer;
            lBoarders.transform.localScale = new Vector3(0.9f, 0.05f, 0.1f);

            outMeshRenderer = lBoarders.GetComponent<MeshRenderer>();
            return lBoarders;
        }
    }
}
