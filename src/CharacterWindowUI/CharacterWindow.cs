/*
 * Builds and runs a character-selection menu window: the constructor creates widgets parented to
 * one camera, including a resource indicator, header, backplate, avatar, main button, score
 * button, arrow selector, ability display and four boost elements, and then lays them out. The
 * displayedCharacterData setter is the hub of the window. Every change of the shown character
 * passes through it, whether it comes from arrows, swipe gestures, enable or disable,
 * TrySelectCharacter or a purchase event, and it refreshes the avatar, ability colour, name, main
 * button and score button. Update then polls status and progression each frame to keep the
 * buttons, boosts, lock state and tutorial-gated visibility current. Clicks are routed by raycast
 * priority to browsing, buying, activating or upgrading, and OnEnable wires one of two tutorial
 * popups depending on the profile's tutorial state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

namespace CharacterWindowUI
{
    public class CharacterWindow : MenuWindow
    {
        private const string BackplatePrefab = "Gui/Prorotype/EndGame Gui/Menu_Background";
        
        private readonly AvatarDisplay mAvatarDisplay;
        private readonly GameObject mBackpalteGO;
        /// <summary>
        /// Renderer bounds of the backplate as instantiated, before any scaling; UpdateGuiPositions
        /// divides by it to size the plate to the camera view.
        /// </summary>
        private readonly Vector3 mBackpalteOriginalSize;
    	/// <summary>
    	/// Character list fetched once at construction; its order defines the wrap-around sequence
    	/// used by next/previous browsing.
    	/// </summary>
    	private readonly CharacterData[] mCharacterDataArray;
    	private readonly CharacterManagementFacade mCharacterManagement;
        private readonly MainInteractionButton mMainButton;
        private readonly ScoreMultiplyButton mScoreMultiplyButton;
        private readonly MenuResourceIndicator mResourceIndicator;
    	
    	private readonly BoostElement[] mBoostElements;
    	private readonly CharacterArrowSelector mCharacterArrowSelector;
        private readonly MenuHeaderBar mMenuHeader;
        private readonly CharacterAbilityDisplay mCharacterAbilityDisplay;
        
        private DefaultStats.Ability mDisplayedCharacterAbility;
    	/// <summary>
    	/// Backing field for displayedCharacterData; OnDisable sets it to null, and OnEnable sets
    	/// it to the manager's active character.
    	/// </summary>
    	private CharacterData mDisplayedCharacterData;

    	public
    	CharacterWindow(GameObject iRoot, Action<MainMenuGui.State> iStateSwitch, MainMenuGui iMainMenuGui, CharacterManagementFacade iCharacterManagement)
    		: base(iStateSwitch, iMainMenuGui)
    	{
    		mCharacterManagement = iCharacterManagement;
    		
    		// The camera is created first because every widget below is parented to its
    		// GameObject.
    		mGuiCamera = CreateCamera(iRoot, "Avatars Window");
    	    // The resource indicator's callback returns the menu to the Main state.
    	    mResourceIndicator = new MenuResourceIndicator(mGuiCamera, () => { iStateSwitch(MainMenuGui.State.Main); } );
    		mMenuHeader = new MenuHeaderBar(mGuiCamera.gameObject, 1f, TextManager.GetText("CHOOSE_ZOMBIE"), Layer);
    		mBackpalteGO = CreateBackplate(mGuiCamera.gameObject, out mBackpalteOriginalSize);
    		
            mAvatarDisplay = new AvatarDisplay(mGuiCamera, 1f, false);
    		// Passes a getter rather than a value, so the button reads whichever character is
    		// displayed at the moment it rebuilds.
    		mMainButton = new MainInteractionButton(mGuiCamera.gameObject, () => displayedCharacterData);
            mScoreMultiplyButton = new ScoreMultiplyButton(mGuiCamera.gameObject);
            mCharacterArrowSelector = new CharacterArrowSelector(mGuiCamera.gameObject, mGuiCamera, Layer);
    		mCharacterAbilityDisplay = new CharacterAbilityDisplay(mGuiCamera.gameObject, 5);
    		mBoostElements = InitializeBoostElements(mGuiCamera.gameObject, 5);
    		mCharacterDataArray = mCharacterManagement.charactersData;
    	    
    	    // Static shop event; OnCharacterPurchased ignores it while the window is disabled.
    	    ShopManager.CharacterPurchased += OnCharacterPurchased;
            
            // Runs last because it reads positions and bounds from the indicator and avatar
            // display created above.
            UpdateGuiPositions();
    	}

        private CharacterData displayedCharacterData
    	{
    		get { return mDisplayedCharacterData; }
    		set
    		{
    			// Re-assigning the current value does nothing, including no sound;
    			// OnCharacterPurchased assigns null first to get past this check and force a full
    			// refresh.
    			if (mDisplayedCharacterData == value)
    				return;
    			
    			mDisplayedCharacterData = value;

                if (value != null)
                {
                    // A character with no progression is shown with the display flag set true;
                    // Update treats the same condition as locked.
                    bool isDisplayingCharacter = displayedCharacterProgression == null;
                    mAvatarDisplay.Display(mDisplayedCharacterData, isDisplayingCharacter);
                    mCharacterAbilityDisplay.displayedAbility = value.defaultStats.ability;

                    switch (value.priceType)
                    {
                        case CharacterData.CharacterPriceType.Free:
                        case CharacterData.CharacterPriceType.Coins:
                        // Any price type not listed falls into this default together with Free and
                        // Coins and gets the Blue mode.
                        default:

                            mCharacterAbilityDisplay.mode = CharacterAbilityDisplay.Mode.Blue;
                            break;

                        case CharacterData.CharacterPriceType.Gems:
                        case CharacterData.CharacterPriceType.Brains:

                            mCharacterAbilityDisplay.mode = CharacterAbilityDisplay.Mode.Purple;
                            break;

                        case CharacterData.CharacterPriceType.InApp:
                        case CharacterData.CharacterPriceType.EventUnlock:

                            mCharacterAbilityDisplay.mode = CharacterAbilityDisplay.Mode.Gold;
                            break;

                    }

                    mCharacterArrowSelector.DisplayCharacterName(value.shopName);
                }
                else
                {
                    // Clearing resets avatar, ability and name, so nothing from the previous
                    // character stays on screen.
                    mAvatarDisplay.Reset();
                    mCharacterAbilityDisplay.displayedAbility = DefaultStats.Ability.None;
                    mCharacterArrowSelector.DisplayCharacterName(string.Empty);
                }

    			// Forced update: the button is rebuilt even if the status is unchanged, because
    			// two characters with the same status, such as both Buy, can need different price
    			// text.
    			mMainButton.Update(displayedCharacterStatus, true);
                mScoreMultiplyButton.Update(displayedCharacterData, displayedCharacterProgression, ProfileManager.scoreMultiplier);

                // The switch sound plays on every real change, including the clear to null in
                // OnDisable.
                SoundSystem.PlayAudioClipGroup("GUI_Button_Switch");
    		}
        }

        /// <summary>
        /// Derived on each read from the manager; None when nothing is displayed.
        /// </summary>
        private CharacterManagementFacade.CharacterStatus displayedCharacterStatus
    	{
    		get
    		{
    		    if (displayedCharacterData == null)
    		        return CharacterManagementFacade.CharacterStatus.None;

    			return mCharacterManagement.GetCharacterStatus(displayedCharacterData);
    		}
    	}

        /// <summary>
        /// Null when nothing is displayed; otherwise the manager's value, and a null value there is
        /// what the setter and Update treat as the locked case.
        /// </summary>
        private ICharacterProgression displayedCharacterProgression
    	{
    		get
    		{
    		    if (displayedCharacterData == null)
    		        return null;

    			return mCharacterManagement.GetCharacterProgression(displayedCharacterData);
    		}
    	}
    	
        #region "Window magic"
    	
        /// <summary>
        /// Per-frame polling, so changes made elsewhere (purchases, upgrades, tutorial progress,
        /// connection) show up without an explicit refresh.
        /// </summary>
        public override void
    	Update(float iDeltaTime)
    	{
            mResourceIndicator.Update(iDeltaTime);
    		// Not forced, so the main button is rebuilt only when the derived status differs from
    		// the last one, for example after a purchase turns AvailableForPurchase into
    		// Purchased.
    		mMainButton.Update(displayedCharacterStatus);
    		UpdateBoostElements();
    		
    		if (displayedCharacterProgression == null)
    		{
                mCharacterAbilityDisplay.lockedState = CharacterAbilityDisplay.LockedState.Locked;
    		}
    		else
    		{
                mCharacterAbilityDisplay.lockedState = CharacterAbilityDisplay.LockedState.UnLocked;
    		}

    	    mAvatarDisplay.Update(iDeltaTime);

            bool scoreMultiplierVisible = displayedCharacterProgression != null;
            mScoreMultiplyButton.Update(displayedCharacterData, displayedCharacterProgression, ProfileManager.scoreMultiplier);
            // The score button needs both a progression and a tutorial state at or past
            // PlayerCanSwitchCharacter; this comparison and the arrow one below rely on the enum's
            // declared order.
            mScoreMultiplyButton.enable = scoreMultiplierVisible && ProfileManager.tutorialState >= TutorialController.TutorialState.PlayerCanSwitchCharacter;

            mCharacterArrowSelector.displayArrows = ProfileManager.tutorialState >= TutorialController.TutorialState.PlayerCanSwitchCharacter;
    	}

        public override void
    	UpdateGuiPositions()
    	{
            // The resource indicator is laid out first because the header height below is taken
            // from its iconBoundY.
            mResourceIndicator.UpdateGuiPositions(0f);
    		
    		// Placed just inside the far clip plane, so the plate sits behind every other widget
    		// without being clipped.
    		mBackpalteGO.transform.localPosition = new Vector3(0f, 0f, mGuiCamera.farClipPlane - 0.01f);
    		// With aspect 1.5 and original bounds (1, 1, z), the scale is (1.5, 1, -1) × 2.001 =
    		// (3.0015, 2.001, -2.001).
    		mBackpalteGO.transform.localScale = new Vector3(mGuiCamera.aspect / mBackpalteOriginalSize.x, 1f / mBackpalteOriginalSize.y, -1f) * 2.001f;

            mAvatarDisplay.UpdateGuiPositions(0.55f, -0.45f, 0.3f, true);
    		// World point of the viewport's top-left corner at depth 0; the code below uses -x as
    		// the right edge and -y as the bottom edge.
    		Vector3 viewportTopLeft = mGuiCamera.ViewportToWorldPoint(new Vector3(0f, 1f, 0f));
    		
    		mCharacterArrowSelector.UpdateGuiPositions(-0.63f);
    		
            // Header width is the full view width, twice the half-width.
            mMenuHeader.ResetSize(-viewportTopLeft.x * 2f);
            mMenuHeader.position = new Vector3(0f, mResourceIndicator.iconBoundY - 0.005f, -0.3f);

    		float yOffset = 0.3f;
    		for (int i = 0; i < mBoostElements.Length; ++i)
    		{
    			// The four boost elements stack down the right side at y = 0.6, 0.3, 0 and -0.3,
    			// each 0.41 in from the right edge.
    			mBoostElements[i].localPosition = new Vector3(-viewportTopLeft.x - 0.41f, 0.6f - yOffset * i, 0f);
    		}

            // The main button sits bottom-right and the score button mirrors it bottom-left;
            // MainInteractionButton shifts its graphic left by half its width from this point.
            mMainButton.localPosition = new Vector3(-viewportTopLeft.x - 0.042f, -viewportTopLeft.y + 0.11f, -0.3f);
            mScoreMultiplyButton.localPosition = new Vector3(viewportTopLeft.x + 0.042f, -viewportTopLeft.y + 0.11f, -0.3f);

            // Aligned to the avatar's x, so mAvatarDisplay must already be positioned, which
            // happens above.
            mCharacterAbilityDisplay.localPosition = new Vector3(mAvatarDisplay.avatarPosition.x + 0.02f, viewportTopLeft.y - 0.45f, 0f);
    	}

        protected override void
        OnDisable()
        {
            mResourceIndicator.enable = false;
            // Clearing here means the next OnEnable always counts as a change and refreshes
            // everything, even if the active character is the same.
            displayedCharacterData = null;
        }

        protected override void
        OnEnable()
        {
            mResourceIndicator.enable = true;
            // Always starts on the active character, not where browsing left off.
            displayedCharacterData = mCharacterManagement.activeCharacter;

            // Check the tutorial state and enable/disable the main button glow
            if (ProfileManager.tutorialState == TutorialController.TutorialState.CharacterUpgrade)
            {
                InitializeCharacterUpdateTutorial();
            }

            if (ProfileManager.tutorialState == TutorialController.TutorialState.CharacterPurchase)
            {
                InitializeCharacterPurchaseTutorial();
            }

            // Glow and enable are recomputed here and again when the upgrade tutorial completes,
            // because that tutorial changes the state while the window is open.
            mMainButton.glowEnable = ProfileManager.tutorialState == TutorialController.TutorialState.MonsterRecharge;
            mMainButton.enable = ProfileManager.tutorialState >= TutorialController.TutorialState.UpgradedCharacterReady;
        }

        private void
        InitializeCharacterPurchaseTutorial()
        {
            // Declared before the lambda so the lambda captures the variable and reads the popup
            // assigned below when it runs.
            TutorialInteractWithElementPopup _tutorialInteraction = null;

            // Either turn gesture or a hit on either arrow closes the popup, shows the next
            // character and refreshes the window at once with a zero-length Update.
            Action interactionNotificationAction = () =>
            {
                _tutorialInteraction.Shutdown();
                DisplayNextCharacter();
                Update(0f);
            };

            Action completeAction = () =>
            {
                // Advances to the following tutorial state by enum order and saves the profile.
                ProfileManager.tutorialState++;
                ProfileManager.SaveActiveProfile();
            };

            // Target point for the popup animation: 0.3 above the arrow selector and 0.5 lower in
            // z.
            Vector3 position = mCharacterArrowSelector.position + new Vector3(0f, 0.3f, -0.5f);

            _tutorialInteraction = new TutorialInteractWithElementPopup(mGuiCamera, 0.9f, TextManager.GetText("PopUp_TutorialCharacterPurchase"), completeAction, 0.8f, 1.2f)
                .AnimatePosition(mCharacterArrowSelector, position)
                .ReactInterpretedAction(InputProcessor.InterpretedAction.TurnRight, interactionNotificationAction)
                .ReactInterpretedAction(InputProcessor.InterpretedAction.TurnLeft, interactionNotificationAction)
                .ReactToRaycast((iRay) => mCharacterArrowSelector.Raycast(iRay) != CharacterArrowSelector.ArrowRaycast.None, interactionNotificationAction);
        }

        private void
    	InitializeCharacterUpdateTutorial()
    	{
            Resource resource;
            // Looks up the magnet upgrade cost for the displayed character; OnEnable sets
            // displayedCharacterData before calling this method.
            int price = ShopManager.GetCharacterUpgradePrice(displayedCharacterData.characterName, BoostType.Magnet, out resource);
            var priceToAfford = new CastleManager.PriceConstructor(resource, price);

            List<CastleManager.PriceConstructor> missingResources;

            // If the price can't be met, the list of missing amounts is passed to SaveResources
            // and the window is refreshed with a zero-length Update.
            if (!ShopManager.CheckCanAffordPrice(new CastleManager.Price(priceToAfford), out missingResources, ShopManager.PriceCheck.AllValues))
            {
                ProfileManager.SaveResources(missingResources);
                Update(0f);
            }

            #region Explanation of the Mechanic to Player

            TutorialInteractWithElementPopup _tutorialInteraction = null;

            // First() finds a match here because InitializeBoostElements always creates a Magnet
            // element.
            BoostElement _magnetBoost = mBoostElements.First(_boost => _boost.type == BoostType.Magnet);
            
            // Tapping the magnet boost performs the real upgrade through ShopManager, refreshes
            // the window, plays the boost's upgrade animation and closes the popup.
            Action _tutorialAction = () =>
            {
                bool _success = ShopManager.TryUpgradeCharacter(displayedCharacterData.characterName, _magnetBoost.type, mGuiCamera, ProcessSuggestedAction);

    			// In theory, upgrading boost might fail if there is no upgrade path for boost or player missing some requirements, 
    			// however the only reason why TryUpgradeCharacter method was used is because it has 2 helpful methods for us: ProcessSuggestedAction and OnUpgradeComplete
    			if (!_success)
    			{
    				Debug.LogError("CharacterWindow: Unable to purchase character update during tutorial. This should not happen.");
    			}

                Update(0f);

                _magnetBoost.AnimateUpgrade();

                _tutorialInteraction.Shutdown();
            };

            // The same amount is shown in the reward popup and paid out by its callback.
            int _rewardGemsOnCompletion = 20;

            Action _rewardUpgradeTutorial = () =>
            {
                var _price = new CastleManager.PriceConstructor[] { new CastleManager.PriceConstructor(Resource.Gems, _rewardGemsOnCompletion) };
                ProfileManager.SaveResources(_price);
            };

            Action _completeAction = () =>
            {
                // The gems are saved only inside _rewardUpgradeTutorial, which is handed to
                // GemRewardPopup.
                new GemRewardPopup(mGuiCamera, _rewardGemsOnCompletion, _rewardUpgradeTutorial);
                ProfileManager.tutorialState++;
                ProfileManager.SaveActiveProfile();
                // Same rules as OnEnable, applied again because the tutorial state has just
                // advanced.
                mMainButton.glowEnable = ProfileManager.tutorialState == TutorialController.TutorialState.MonsterRecharge;
                mMainButton.enable = ProfileManager.tutorialState >= TutorialController.TutorialState.UpgradedCharacterReady;
            };

            Vector3 _position = new Vector3(-0.25f, -0.161f, -0.432f);

            // Keeps the magnet element's values current each frame while the popup holds it;
            // skipped when the character has no progression.
            Action<float> _boostMultiplierUpdateAction = (float iDeltaTime) =>
            {
                if (displayedCharacterProgression != null)
                    _magnetBoost.Update(displayedCharacterData, displayedCharacterProgression);
            };

            _tutorialInteraction = new TutorialInteractWithElementPopup(mGuiCamera, 0.8f, TextManager.GetText("PopUp_TutorialUpgradeMagnetBoost"), _completeAction, 1f, 1.2f)
                .AnimatePosition(_magnetBoost, _position)
                .AnimateScale(_magnetBoost, 1.4f)
                .AnimateGlow(new Vector3(0.25f, -0.05f, 0f), TutorialInteractWithElementPopup.GlowType.Cloud, 1f)
                .AddUpdateble(_boostMultiplierUpdateAction)
                .ReactToRaycast(_magnetBoost.Raycast, _tutorialAction);

            #endregion
        }

        #endregion

        #region "Input processing"

        protected override void
    	OnInputClick(Ray iRay)
    	{
            // The resource indicator sees every release first; after that only one branch runs, in
            // the order arrows, main button, score button, boost elements.
            mResourceIndicator.OnInputRelease(iRay);

    		CharacterArrowSelector.ArrowRaycast arrowRaycast = mCharacterArrowSelector.Raycast(iRay);

            if (arrowRaycast == CharacterArrowSelector.ArrowRaycast.Right)
            {
                DisplayNextCharacter();
            }
            else if (arrowRaycast == CharacterArrowSelector.ArrowRaycast.Left)
            {
                DisplayPreviousCharacter();
            }
            else if (mMainButton.Raycast(iRay))
            {
                OnMainButtonClick();
            }
            else if (mScoreMultiplyButton.Raycast(iRay))
            {
                OnUpgradeBoostClick(BoostType.ScoreMultiplier);
            }
            else
            {
                // There is no break, so every boost element hit by the ray gets an upgrade
                // attempt.
                foreach (BoostElement boostElement in mBoostElements)
                {
                    if (boostElement.Raycast(iRay))
                    {
                        OnUpgradeBoostClick(boostElement.type);
                    }
                }
            }
    	}

        protected override void
        OnInterpretedAction(Touch iAction, InputProcessor.InterpretedAction iInterpretedAction)
        {
            base.OnInterpretedAction(iAction, iInterpretedAction);

            // TurnLeft shows the next character and TurnRight the previous one; only one of them
            // can match per call.
            if (iInterpretedAction == InputProcessor.InterpretedAction.TurnLeft)
            {
                DisplayNextCharacter();
            }

            if (iInterpretedAction == InputProcessor.InterpretedAction.TurnRight)
            {
                DisplayPreviousCharacter();
            }
        }

        #endregion
        #region "static methods"

        private static BoostElement[]
        InitializeBoostElements(GameObject iRoot, int iLayer)
    	{
    		// Creates Magnet, ScoreBoost, PotionEnchanter and Shield in that order, and
    		// UpdateGuiPositions stacks them top to bottom in the same order.
    		BoostType[] boostTypes = new BoostType[] { BoostType.Magnet, BoostType.ScoreBoost, BoostType.PotionEnchanter, BoostType.Shield };
    		BoostElement[] boostElements = new BoostElement[boostTypes.Length];
    		for (int i = 0; i < boostElements.Length; ++i)
    		{
    			boostElements[i] = new BoostElement(boostTypes[i], iRoot, iLayer);
    		}
    		
    		return boostElements;
    	}
    	
    	private static TextMeshShadow
    	CreatePriceText(GameObject iRoot)
    	{
    		TextMeshShadow textMesh = new TextMeshShadow()
    		{
    			parent = iRoot.transform,
    			anchor = TextAnchor.LowerCenter,
    			layer = Layer,
    			localScale = new Vector3(0.02f, 0.02f, 0.02f)
    		};
    		return textMesh;
    	}
    	
    	private static TextMeshShadow
    	CreateAbilityText(GameObject iRoot)
    	{
    		TextMeshShadow textMesh = new TextMeshShadow()
    		{
    			parent = iRoot.transform,
    			anchor = TextAnchor.MiddleCenter,
    			layer = Layer,
    			localScale = new Vector3(0.017f, 0.017f, 0.017f)
    		};
    		return textMesh;
    	}

    	private static GameObject
    	CreateBackplate(GameObject iRoot, out Vector3 outOriginalSize)
    	{
    		GameObject originalPrefab = (GameObject)Resources.Load(BackplatePrefab);
    		GameObject backplate = GameObject.Instantiate(originalPrefab);
    		backplate.layer = Layer;
    		backplate.transform.parent = iRoot.transform;
    		MeshRenderer meshRenderer = backplate.GetComponent<MeshRenderer>();
    		// Size is read from the world-space renderer bounds right after instantiation, before
    		// UpdateGuiPositions rescales the plate, so it stays the unscaled reference.
    		outOriginalSize = meshRenderer.bounds.size;
    		return backplate;
    	}
    	
        #endregion
        #region "private methods"

        private void
    	UpdateBoostElements()
        {
            // Boost elements keep their previous values while nothing is displayed.
            if (displayedCharacterData != null)
            {
                foreach (var _element in mBoostElements)
                {
                    _element.Update(displayedCharacterData, displayedCharacterProgression);
                }
            }
    	}

        private void
    	DisplayNextCharacter()
    	{
            // Browsing is blocked until the tutorial reaches PlayerCanSwitchCharacter.
            if (ProfileManager.tutorialState < TutorialController.TutorialState.PlayerCanSwitchCharacter)
                return;

            // With nothing displayed, this jumps to the first listed character instead of
            // stepping.
            if (displayedCharacterData == null)
            {
                Debug.LogError("AvatarsPlaceholder: Trying to select next character while display character is null. displayedCharacterData should be set when window is enabled.");
                displayedCharacterData = mCharacterDataArray.First();
                return;
            }

    		// Wraps around: with 5 characters, index 4 goes to 0; a displayed character missing
    		// from the list gives IndexOf -1, which steps to 0.
    		int currentIndex = Array.IndexOf(mCharacterDataArray, displayedCharacterData);
    		if (currentIndex + 1 >= mCharacterDataArray.Length)
    		{
    			currentIndex = 0;
    		}
    		else
    		{
    			++currentIndex;
    		}
    		
    		displayedCharacterData = mCharacterDataArray[currentIndex];
    	}
    	
    	private void
    	DisplayPreviousCharacter()
    	{
            if (ProfileManager.tutorialState < TutorialController.TutorialState.PlayerCanSwitchCharacter)
                return;

            if (displayedCharacterData == null)
            {
                Debug.LogError("AvatarsPlaceholder: Trying to select next character while display character is null. displayedCharacterData should be set when window is enabled.");
                displayedCharacterData = mCharacterDataArray.First();
                return;
            }

    		// Wraps the other way: index 0 goes to Length - 1, and a character missing from the
    		// list (-1) also lands on the last one.
    		int currentIndex = Array.IndexOf(mCharacterDataArray, displayedCharacterData);
    		if (currentIndex - 1 < 0)
    		{
    			currentIndex = mCharacterDataArray.Length - 1;
    		}
    		else
    		{
    			--currentIndex;
    		}

    		displayedCharacterData = mCharacterDataArray[currentIndex];
    	}

        /// <summary>
        /// Shows the named character; ignored unless the window lists it.
        /// </summary>
        public void TrySelectCharacter(string iName)
        {
            // Takes the first character whose characterName equals iName; selecting the one
            // already displayed is a no-op through the setter.
            CharacterData lCharacterData = Array.Find(mCharacterDataArray, _data => _data.characterName == iName);
            if (lCharacterData != null)
                displayedCharacterData = lCharacterData;
        }

        private void
        OnUpgradeBoostClick(BoostType iBoostType)
        {
            // The name is captured before the upgrade call so the warning below can report it next
            // to whatever is displayed afterwards.
            string characterName = displayedCharacterData.characterName;
            bool _success = ShopManager.TryUpgradeCharacter(displayedCharacterData.characterName, iBoostType, mGuiCamera, ProcessSuggestedAction);
            if (_success)
            {
                // On success the avatar and the matching boost element both play their upgrade
                // animations.
                mAvatarDisplay.AnimateUpgrade();
                BoostElement _item = mBoostElements.FirstOrDefault(_item1 => _item1.type == iBoostType);
                if (_item != null)
                    _item.AnimateUpgrade();
                else
                    Debug.LogWarning("CharacterWindow: Can't get boost element for type " + iBoostType + " while animating successful upgrade for " + characterName + ". Current character is " + displayedCharacterData.characterName);
            }
        }

        private void
    	OnMainButtonClick()
        {
            if (displayedCharacterData == null) return;

            // The status is read once, so every branch below tests the same value.
            CharacterManagementFacade.CharacterStatus characterStatus = displayedCharacterStatus;

            if (characterStatus == CharacterManagementFacade.CharacterStatus.AvailableForPurchase)
            {
                // Purchase non in app character
                bool success = ShopManager.TryPurchaseCharacter(displayedCharacterData, mGuiCamera, ProcessSuggestedAction);
                // On success the bought character becomes active at once, and the main button
                // picks up the new status on the next Update.
                if (success)
                {
                    mCharacterManagement.SelectActiveCharacter(displayedCharacterData);
                    SoundSystem.PlayAudioClipGroup("GUI_Avatar_Unlock");
                }

                return;
            }
            else if (characterStatus == CharacterManagementFacade.CharacterStatus.RequireInAppPurchase)
            {
                // Purchase in app
                if (ShopManager.isInAppSystemConnected)
                {
                    // The product is matched by the character's inAppAndroidName; without a match
                    // the purchase is abandoned and an error is logged.
                    var inAppProduct = ShopManager.GetInAppProductForCharacter(displayedCharacterData.inAppAndroidName);
                    if (inAppProduct == null)
                    {
                        Debug.LogError("Unable to initialize InApp purchase. Unable to match avatar inAppAndroidName to inApp Product "
                            + displayedCharacterData.inAppAndroidName);
                        return;
                    }

                    Action callback = () =>
                    {
                        // If the callback runs while the window is disabled, it does nothing.
                        if (!enable) return;

                        // The status is read again so that only a Purchased result activates and
                        // refreshes the character.
                        var currentCharacterStatus = displayedCharacterStatus;

                        if (currentCharacterStatus == CharacterManagementFacade.CharacterStatus.Purchased)
                        {
                            mCharacterManagement.SelectActiveCharacter(displayedCharacterData);

                            OnCharacterPurchased(displayedCharacterData);
                        }

                        // The unlock sound plays whenever the callback runs on an enabled window,
                        // whether or not the status became Purchased.
                        SoundSystem.PlayAudioClipGroup("GUI_Avatar_Unlock");
                    };

                    ShopManager.TryPurchaseInApp(inAppProduct, mGuiCamera, callback);
                }
                else
                {
                    // Without an in-app connection, only a notification popup is shown.
                    new NotificationPopup(mGuiCamera, TextManager.GetText("Popop_NoInternetNotification"), null);
                }

                return;
            }
            else if (characterStatus == CharacterManagementFacade.CharacterStatus.Purchased)
            {
                // Just activate a purchased avatar
                mCharacterManagement.SelectActiveCharacter(displayedCharacterData);
            }
            else if (characterStatus == CharacterManagementFacade.CharacterStatus.Active && mStateSwitch != null)
            {
                // Clicking the already active character leaves for the Main menu state.
                mStateSwitch(MainMenuGui.State.Main);
            }

            // Statuses other than the returning ones reach this check, but only RequireEventUnlock
            // with the event window available switches to the Event state.
            if ((characterStatus == CharacterManagementFacade.CharacterStatus.RequireEventUnlock && EventWindow.availble) && mStateSwitch != null)
            {
                mStateSwitch(MainMenuGui.State.Event);
            }
        }

        private void
        OnCharacterPurchased(CharacterData iCharacterData)
        {
            if (!enable)
                return;

            // Null is assigned first so the setter sees a change even for the same character and
            // rebuilds everything, including the forced main-button update.
            displayedCharacterData = null;
            displayedCharacterData = iCharacterData;
        }

        #endregion
    }
}
