/*
 * Builds the main-menu screen where the player browses, buys and activates avatars. The window
 * owns two AvatarSlider rows, an AvatarDisplay that shows the chosen model with an action button,
 * and a resource indicator. OnEnable loads Player characters into one row and Mutant characters
 * into the other. Input from the base window goes to both rows, and a tapped icon becomes the
 * current choice through selectedCharacterData, which passes it on to both rows and the display.
 * Icons and display both read purchase state from the static GetAvatarStatus, so owned, active and
 * locked characters look and behave the same everywhere in the window.
 */
using System;
using UnityEngine;
using System.Linq;

public class AvatarsWindow : MenuWindow
{
    #region CLASS_MEMBERS

    private MenuResourceIndicator mResourceIndicator;

    /// <summary>
    /// Opaque bands: the upper one covers the header and character row, the lower one covers the
    /// mutant row and its header, and the middle one fills the space between them.
    /// </summary>
    private GameObject mUpperMenuBackplate;
    private GameObject mMiddleMenuBackplate;
    private GameObject mLowerMenuBackplate;

    /// <summary>
    /// Header strips behind the two captions; UpdateGuiPositions stretches their x scale to the
    /// full visible width.
    /// </summary>
    private GameObject mUpperMenuTextBackplate;
    private GameObject mLowerMenuTextBackplate;

    private TextMeshShadow mLowerMenuTextTM;
    private TextMeshShadow mUpperMenuTextTM;

    /// <summary>
    /// After OnEnable the first row holds Player characters and the second holds Mutant ones. Each
    /// selection goes to both rows, and only the row that owns the character highlights an icon.
    /// </summary>
    private AvatarSlider mCharacterSlider;
    private AvatarSlider mMonsterSlider;
    private AvatarDisplay mAvatarDisplay;

    /// <summary>
    /// Null while the window is disabled; OnDisable clears it so the first assignment in OnEnable
    /// counts as a change.
    /// </summary>
    private CharacterData mSelectedCharacterData;

    /// <summary>
    /// Multiplier applied to every size and offset created below.
    /// </summary>
    private float mScale = 1.0f;

    #endregion

    #region CLASS_METHODS

    public AvatarsWindow(GameObject iRoot, Action<MainMenuGui.State> iStateSwitch, MainMenuGui iMainMenuGui) :
        base(iStateSwitch, iMainMenuGui)
    {
        // Every GUI object below is parented to this camera, so it has to exist before any of them
        // is built.
        mGuiCamera = CreateCamera(iRoot, "Avatars Window");
        
        // The handler stays subscribed for the object's lifetime and ignores events while the
        // window is disabled.
        ShopManager.InAppProductsListUpdated += OnInAppProductsListUpdated;
        
        // The indicator's back action uses the same state-switch delegate to return to the main
        // menu.
        mResourceIndicator = new MenuResourceIndicator(mGuiCamera, () => iStateSwitch(MainMenuGui.State.Main));

        mUpperMenuBackplate = AssamblePlaneGameObject(mGuiCamera, mScale, "Gui/Prorotype/Menu Gui/AvatarSelectionOpaqueBackground", 
            "Upper Menu Backplate", ResourceUtils.MaterialType.Gui);

        mLowerMenuBackplate = AssamblePlaneGameObject(mGuiCamera, mScale, "Gui/Prorotype/Menu Gui/AvatarSelectionOpaqueBackground",
            "Lower Menu Backplate", ResourceUtils.MaterialType.Gui);

        // Header strips start at a tenth of the scale; only their y and z scale survive, because
        // UpdateGuiPositions replaces x with the full width.
        mUpperMenuTextBackplate = AssamblePlaneGameObject(mGuiCamera, mScale * 0.1f,
            "Gui/Prorotype/Shop Gui/GroupHeaderBackplate");

        mLowerMenuTextBackplate = AssamblePlaneGameObject(mGuiCamera, mScale * 0.1f,
            "Gui/Prorotype/Shop Gui/GroupHeaderBackplate");

        // The middle band comes from a prefab rather than the plane helper. It is therefore moved
        // onto the window layer and parented to the camera by hand, like the other elements.
        GameObject middleMenuPrefab = Resources.Load("Gui/Prorotype/EndGame Gui/Menu_Background")
            as GameObject;


        mMiddleMenuBackplate = GameObject.Instantiate(middleMenuPrefab);
        mMiddleMenuBackplate.layer = Layer;
        mMiddleMenuBackplate.transform.parent = mGuiCamera.transform;

        // Shadowed captions for the two rows; UpdateGuiPositions places each one 0.02 in front of
        // its header strip.
        mUpperMenuTextTM = new TextMeshShadow();
        mUpperMenuTextTM.layer = Layer;
        mUpperMenuTextTM.parent = mGuiCamera.transform;
        mUpperMenuTextTM.anchor = TextAnchor.MiddleCenter;
        mUpperMenuTextTM.localScale = new Vector3(0.016f, 0.016f, 0.016f) * mScale;
        mUpperMenuTextTM.text = TextManager.GetText("CHOOSE_ZOMBIE");

        mLowerMenuTextTM = new TextMeshShadow();
        mLowerMenuTextTM.layer = Layer;
        mLowerMenuTextTM.parent = mGuiCamera.transform;
        mLowerMenuTextTM.anchor = TextAnchor.MiddleCenter;
        mLowerMenuTextTM.localScale = new Vector3(0.016f, 0.016f, 0.016f) * mScale;
        mLowerMenuTextTM.text = TextManager.GetText("CHOOSE_MUTATION");

        // Sliders start empty and get icons only in OnEnable. Until then UpdateSliderWidth returns
        // early and reports zero height, so the layout call at the end of this constructor is
        // provisional.
        mCharacterSlider = new AvatarSlider(mGuiCamera, mScale);
        mMonsterSlider = new AvatarSlider(mGuiCamera, mScale);
        mAvatarDisplay = new AvatarDisplay(mGuiCamera, mScale);

        // A purchase reported by the shop reselects that character here, but only while the window
        // is enabled.
        ShopManager.CharacterPurchased += OnCharacterPurchased;

        // Provisional layout; OnEnable repeats it once the rows have icons and real heights.
        UpdateGuiPositions();
    }

    /// <summary>
    /// The setter does nothing when the same reference is assigned, so the switch sound plays only
    /// on a real change. A new value is pushed to both rows and to the display. Null deselects
    /// every icon, and the display ignores it.
    /// </summary>
    private CharacterData selectedCharacterData
    {
        set
        {
            if (mSelectedCharacterData == value)
                return;

            mSelectedCharacterData = value;

            mCharacterSlider.Select(mSelectedCharacterData);
            mMonsterSlider.Select(mSelectedCharacterData);
            mAvatarDisplay.Display(mSelectedCharacterData);

            SoundSystem.PlayAudioClipGroup("GUI_Button_Switch");
        }
        get { return mSelectedCharacterData; }
    }

    /// <summary>
    /// Forwards frame time to the rows (for scroll inertia and icon scaling) and to the display;
    /// the resource indicator is given zero.
    /// </summary>
    public override void Update(float iDeltaTime)
    {
        mResourceIndicator.Update(0.0f);
        mCharacterSlider.Update(iDeltaTime);
        mMonsterSlider.Update(iDeltaTime);
        mAvatarDisplay.Update(iDeltaTime);
    }

    /// <summary>
    /// Layout runs top-down. The header sits under the resource indicator, the character row hangs
    /// under the header, the mutant row sits on the bottom edge with its header above it, and the
    /// opaque plates fill those bands. topLeftCorner holds the top-left corner of the GUI camera,
    /// so x is negative and y is half the visible height.
    /// </summary>
    public override void UpdateGuiPositions()
    {
        // Gap between the bottom edge of the view and the mutant row.
        float buttonFringeOffset = 0.1f * mScale;

        mResourceIndicator.UpdateGuiPositions(0.0f);

        Vector3 topLeftCorner = mGuiCamera.ViewportToWorldPoint(new Vector3(0.0f, 1.0f, 0.0f));
        // Because hightBound is topLeftCorner.y minus iconBoundY, the expression below reduces to
        // iconBoundY minus the strip's half height. With iconBoundY 0.8 and half height 0.05, the
        // strip is centred at 0.75 and its top edge touches 0.8.
        float hightBound = topLeftCorner.y - mResourceIndicator.iconBoundY;
        float upperSliderHight;

        float upperTextLoverBound = 0.0f;

        // Bounds are read before the width stretch below; only extents.y is used, and the x
        // rescale does not change it.
        Bounds upperMenuBackplateBounds = mUpperMenuTextBackplate.GetComponent<MeshRenderer>().bounds;

        mUpperMenuTextBackplate.transform.position = new Vector3(0.0f, topLeftCorner.y - hightBound - upperMenuBackplateBounds.
            extents.y - upperTextLoverBound, -0.01f);

        Vector3 localScale = mUpperMenuTextBackplate.transform.transform.localScale;

        // topLeftCorner.x is negative, so its doubled absolute value is the full visible width.
        mUpperMenuTextBackplate.transform.localScale = new Vector3(Mathf.Abs(topLeftCorner.x * 2.0f), localScale.y, localScale.z);

        mUpperMenuTextTM.position = mUpperMenuTextBackplate.transform.position + new Vector3(0.0f, 0.0f, -0.02f);

        // Bottom edge of the upper header strip; the character row hangs from this height.
        upperSliderHight = mUpperMenuTextBackplate.transform.position.y - upperMenuBackplateBounds.extents.y;

        // Negative value drops the character row 0.01 below the header strip.
        float sliderToTextOffset = -0.01f;

        float sliderCharacterHight;
        // With OffsetUp true the given y becomes the row's top edge. The row's height comes back
        // in sliderCharacterHight for the band sizing below.
        mCharacterSlider.UpdateSliderWidth(upperSliderHight + sliderToTextOffset, Mathf.Abs(topLeftCorner.x * 2.0f), out sliderCharacterHight, true);

        float sliderFringe = 0.02f;
        float sliderMonsterHight;
        // -topLeftCorner.y is the bottom edge. With OffsetUp false the row's top is set at the
        // bound plus its own height. For example, bottom -1, fringe 0.1 and height 0.2 give a top
        // of -0.7 and a bottom of -0.9.
        mMonsterSlider.UpdateSliderWidth(-topLeftCorner.y + buttonFringeOffset, Mathf.Abs(topLeftCorner.x * 2.0f), out sliderMonsterHight, false);

        float lowerTextLoverOffset;

        Bounds lowerMenuBackplateBounds = mLowerMenuTextBackplate.GetComponent<MeshRenderer>().bounds;

        // Stacks upward from the bottom edge: row height, fringe, the strip's half height, then a
        // 0.02 gap. With the numbers above and half height 0.05, the strip is centred at -0.63.
        mLowerMenuTextBackplate.transform.position = new Vector3(0.0f, -topLeftCorner.y + sliderMonsterHight + buttonFringeOffset 
            + lowerMenuBackplateBounds.extents.y + sliderFringe, -0.01f);

        Vector3 localScale2 = mLowerMenuTextBackplate.transform.transform.localScale;

        mLowerMenuTextBackplate.transform.localScale = new Vector3(Mathf.Abs(topLeftCorner.x * 2.0f), localScale2.y, localScale2.z);

        mLowerMenuTextTM.position = mLowerMenuTextBackplate.transform.position + new Vector3(0.0f, 0.0f, -0.02f);
        // Full height of the lower header strip, used in the lower band's height below.
        lowerTextLoverOffset = lowerMenuBackplateBounds.size.y;

        // Distance from the top edge to the bottom of the character row. The row's bottom sits at
        // the header bottom minus 0.01 minus the row height, which gives top - headerBottom +
        // rowHeight + 0.01.
        float vieportHight = topLeftCorner.y - upperSliderHight + sliderCharacterHight - sliderToTextOffset;

        // Centred halfway down the band. This plane is sized through its z scale, with y left at
        // zero, so z carries the band height.
        mUpperMenuBackplate.transform.position = new Vector3(0.0f, topLeftCorner.y - vieportHight * 0.5f, 0.0f);
        mUpperMenuBackplate.transform.localScale = new Vector3(topLeftCorner.x * 2.0f, 0.0f, vieportHight);

        // Height from the bottom edge to the top of the lower header strip. With the earlier
        // numbers it is 0.2 + 0.1 + 0.1 + 0.02 = 0.42.
        float lowerVieportHight = sliderMonsterHight + buttonFringeOffset + lowerTextLoverOffset + sliderFringe;

        mLowerMenuBackplate.transform.position = new Vector3(0.0f, -topLeftCorner.y + lowerVieportHight * 0.5f, 0.0f);
        mLowerMenuBackplate.transform.localScale = new Vector3(topLeftCorner.x * 2.0f, 0.0f, lowerVieportHight);

        float middleVieportHight = vieportHight - lowerVieportHight;

        mMiddleMenuBackplate.transform.position = new Vector3(0.0f, -middleVieportHight * 0.5f, 0.99f);
        mMiddleMenuBackplate.transform.localScale = new Vector3(topLeftCorner.x, 0.5f, topLeftCorner.y * 2.0f - vieportHight - lowerVieportHight);

        mMiddleMenuBackplate.transform.localEulerAngles = new Vector3(0.0f, 180.0004f, 0.0f);

        // The display gets the free band between the upper plate's lower edge and the lower
        // plate's upper edge to fit the model and the button.
        mAvatarDisplay.UpdateGuiPositions(mUpperMenuBackplate.GetComponent<MeshRenderer>().bounds.min.y, mLowerMenuBackplate.GetComponent<MeshRenderer>().bounds.max.y);
    }

    /// <summary>
    /// Selects a character by name only if the database knows it and one of the rows shows its
    /// icon. Unknown names and characters hidden by the rows' display filter are ignored.
    /// </summary>
    public void TrySelectCharacter(string iName)
    {
        bool characterExist = Database.Characters.GetCharacterExist(iName);

        if (!characterExist)
            return;

        CharacterData characterData = Database.Characters.mCharacterDatas[iName];

        // Icons exist only after LoadAvatars, so this returns false before the window has been
        // enabled.
        bool canSelect = mCharacterSlider.GetHasIconForCharacter(characterData) || mMonsterSlider.GetHasIconForCharacter(characterData);

        if (!canSelect)
            return;

        selectedCharacterData = characterData;
    }

    #endregion

    #region PRIVATE_METHODS

    /// <summary>
    /// Both rows are tested, and a hit in the mutant row overrides one in the character row because
    /// it is assigned last. The selection changes before the button test, so OnBuyButtonPress acts
    /// on what was just tapped.
    /// </summary>
    protected override void OnInputClick(Ray iRay)
    {
        mResourceIndicator.OnInputRelease(iRay);

        CharacterData clickedCharacterData;

        clickedCharacterData = mCharacterSlider.OnInputClick(iRay);

        if (clickedCharacterData != null)
            selectedCharacterData = clickedCharacterData;


        clickedCharacterData = mMonsterSlider.OnInputClick(iRay);

        if (clickedCharacterData != null)
            selectedCharacterData = clickedCharacterData;

        if (mAvatarDisplay.RaycastBuyButton(iRay))
            OnBuyButtonPress();
    }

    /// <summary>
    /// Each row tests its own collider, so only the touched row starts scrolling.
    /// </summary>
    protected override void OnInputBegan(Ray iRay)
    {
        mCharacterSlider.OnInputBegan(iRay);
        mMonsterSlider.OnInputBegan(iRay);
    }

    protected override void OnInputDrag(Ray iRay)
    {
        mCharacterSlider.OnInputDrag(iRay);
        mMonsterSlider.OnInputDrag(iRay);
    }

    protected override void OnInputEnded(Ray iRay)
    {
        mCharacterSlider.OnInputEnded(iRay);
        mMonsterSlider.OnInputEnded(iRay);
    }

    /// <summary>
    /// Handles interpreted gestures. A touch that lands on an icon of either row counts as a tap
    /// and no switch happens. Only TurnLeft and TurnRight step the selection within the row whose
    /// type matches the current character.
    /// </summary>
    protected override void OnInterpretedAction(Touch iAction, InputProcessor.InterpretedAction iInterpretedAction)
    {
        if (iInterpretedAction == InputProcessor.InterpretedAction.None)
            return;

        Ray ray = mGuiCamera.ScreenPointToRay(iAction.position);

        CharacterData result = mCharacterSlider.OnInputClick(ray);

        if (result != null)
            return;

        result = mMonsterSlider.OnInputClick(ray);

        if (result != null)
            return;

        bool switchButtonPressed = iInterpretedAction == InputProcessor.InterpretedAction.TurnLeft ||
            iInterpretedAction == InputProcessor.InterpretedAction.TurnRight;

        if (switchButtonPressed)
        {         
            AvatarSlider currentSlider;

            if (selectedCharacterData.type == CharacterData.CharacterType.Player)
                currentSlider = mCharacterSlider;
            else
                currentSlider = mMonsterSlider;

            // TurnLeft maps to Right, which moves to the next index in the row; TurnRight moves to
            // the previous one.
            AvatarSlider.SelectionShift shift = iInterpretedAction == InputProcessor.InterpretedAction.TurnLeft ? 
                AvatarSlider.SelectionShift.Right : AvatarSlider.SelectionShift.Left;

            // Null at either end of the row, or when the row has no selected icon, leaves the
            // selection unchanged.
            CharacterData data = currentSlider.GetNeighborSelection(shift);

            if (data != null)
                selectedCharacterData = data;
        }
    }

    /// <summary>
    /// Clearing the selection means OnEnable's later assignment passes the setter's change check
    /// and rebuilds the display. Clean destroys the loaded model.
    /// </summary>
    protected override void OnDisable()
    {
        mResourceIndicator.enable = false;

        selectedCharacterData = null;
        mAvatarDisplay.Clean();

    }

    /// <summary>
    /// Icons are rebuilt on every enable because the display filter depends on purchase and event
    /// state that may have changed. Rows must be loaded before UpdateGuiPositions, since row sizing
    /// is measured from their first icon.
    /// </summary>
    protected override void OnEnable()
    {
        mResourceIndicator.enable = true;

        mCharacterSlider.LoadAvatars(CharacterData.CharacterType.Player);
        mMonsterSlider.LoadAvatars(CharacterData.CharacterType.Mutant);

        UpdateGuiPositions();

        // Only the active player avatar is preselected. A name missing from the database leaves
        // nothing selected and the display empty.
        string activeName = ProfileManager.profile.activeCharacterAvatar;

        if (Database.Characters.mCharacterDatas.ContainsKey(activeName))
            selectedCharacterData = Database.Characters.mCharacterDatas[activeName];
    }

    /// <summary>
    /// The action button's effect depends on the selected character's status: coin or gem purchase,
    /// store purchase, activation, returning to the main menu, or opening the event window.
    /// </summary>
    private void OnBuyButtonPress()
    {
        if (selectedCharacterData == null)
            return;

        AvatarStatus status = GetAvatarStatus(selectedCharacterData);

        // The coin/gem branch returns before the shared tail below, so activation, state switches
        // and the final Display do not run for it.
        if (status == AvatarStatus.AvailableForPurchase)
        {
            bool result = ShopManager.TryPurchaseCharacter(selectedCharacterData, mGuiCamera, ProcessSuggestedAction);

            if (result)
            {
                status = GetAvatarStatus(selectedCharacterData);
                SoundSystem.PlayAudioClipGroup("GUI_Avatar_Unlock");
            }

            return;
        }
        else if (status == AvatarStatus.RequireInAppPurchase)
        {
            // Without a store connection a no-internet popup is shown instead of starting a
            // purchase.
            if (ShopManager.isInAppSystemConnected)
            {
                // The product is matched by the character's inAppAndroidName; with no match, an
                // error is logged and nothing happens.
                InAppProduct product = ShopManager.GetInAppProductForCharacter(selectedCharacterData.inAppAndroidName);

                if (product == null)
                {
                    Debug.LogError("Unable to initialize InApp purchase. Unable to match avatar inAppAndroidName to inApp Product " +
                        selectedCharacterData.inAppAndroidName);
                    return;
                }

                // Continuation handed to the store. It does nothing if the window was disabled in
                // the meantime. If the character is now Purchased, it assigns it to the runner by
                // type, then refreshes the display and plays the unlock sound.
                System.Action nextActiton = () =>
                {
                    if (enable == false)
                        return;

                    AvatarStatus updatedStatus = GetAvatarStatus(selectedCharacterData);

                    if (updatedStatus == AvatarStatus.Purchased)
                    {
                        if (selectedCharacterData.type == CharacterData.CharacterType.Player)
                            CommonObjects.runnerController.characterAvatar = selectedCharacterData.characterName;

                        if (selectedCharacterData.type == CharacterData.CharacterType.Mutant)
                            CommonObjects.runnerController.monsterAvatar = selectedCharacterData.characterName;
                    }

                    mAvatarDisplay.Display(selectedCharacterData);
                    SoundSystem.PlayAudioClipGroup("GUI_Avatar_Unlock");
                };

                ShopManager.TryPurchaseInApp(product, mGuiCamera, nextActiton);
            }
            else
                new NotificationPopup(mGuiCamera, TextManager.GetText("Popop_NoInternetNotification"), null);
        }

        // status is still the value read before the purchase attempt. After the in-app branch it
        // remains RequireInAppPurchase, none of the checks below match, and only the final Display
        // runs.
        if (status == AvatarStatus.Purchased)
        {
            // Activating an owned character writes it to the runner's player or monster slot by
            // type, then saves the profile.
            if (selectedCharacterData.type == CharacterData.CharacterType.Player)
                CommonObjects.runnerController.characterAvatar = selectedCharacterData.characterName;

            if (selectedCharacterData.type == CharacterData.CharacterType.Mutant)
                CommonObjects.runnerController.monsterAvatar = selectedCharacterData.characterName;

            ProfileManager.SaveActiveProfile();
        }

        // An active character's button returns to the main menu.
        if (status == AvatarStatus.Active && mStateSwitch != null)
            mStateSwitch(MainMenuGui.State.Main);

        // Event-locked characters lead to the event window only while EventWindow.availble is
        // true.
        if (status == AvatarStatus.RequireEventUnlock && EventWindow.availble && mStateSwitch != null)
            mStateSwitch(MainMenuGui.State.Event);

        // Recomputes the button mode for the possibly changed status; the model is kept because
        // the character is the same.
        mAvatarDisplay.Display(selectedCharacterData);
    }

    /// <summary>
    /// Refreshes the price tags in both rows and the display's in-app button once store prices
    /// arrive; ignored while the window is disabled.
    /// </summary>
    private void OnInAppProductsListUpdated(InAppProduct[] iProducts)
    {
        if (enable == false)
            return;

        mCharacterSlider.OnInAppProductsListUpdated(iProducts);
        mMonsterSlider.OnInAppProductsListUpdated(iProducts);
        mAvatarDisplay.OnInAppProductsListUpdated(iProducts);
    }

    /// <summary>
    /// Runs when the shop reports a finished character purchase and only while the window is
    /// enabled.
    /// </summary>
    private void OnCharacterPurchased(CharacterData iCharacterData)
    {
        if (enable == false)
            return;

        if (selectedCharacterData.type == CharacterData.CharacterType.Player)
            CommonObjects.runnerController.characterAvatar = selectedCharacterData.characterName;

        if (selectedCharacterData.type == CharacterData.CharacterType.Mutant)
            CommonObjects.runnerController.monsterAvatar = selectedCharacterData.characterName;

        selectedCharacterData = iCharacterData;
        // Called directly because the setter returns early when iCharacterData is already
        // selected, yet icons and button still need the new status.
        mCharacterSlider.Select(iCharacterData);
        mMonsterSlider.Select(iCharacterData);
        mAvatarDisplay.Display(iCharacterData);
    }

    /// <summary>
    /// Order matters. Being the active avatar for its type wins over everything, so a free active
    /// character reports Active. Then free and bought characters report Purchased, then InApp and
    /// EventUnlock prices map to their own states, and anything else is AvailableForPurchase. None
    /// and RequireCastleUpgrade are never returned here.
    /// </summary>
    private static AvatarStatus GetAvatarStatus(CharacterData iCharacterData)
    {
        if (iCharacterData.type == CharacterData.CharacterType.Player)
        {
            if (ProfileManager.profile.activeCharacterAvatar.Equals(iCharacterData.characterName))
                return AvatarStatus.Active;
        }
        else
        {
            if (ProfileManager.profile.activeMonsterAvatar.Equals(iCharacterData.characterName))
                return AvatarStatus.Active;
        }

        if (iCharacterData.priceType == CharacterData.CharacterPriceType.Free)
            return AvatarStatus.Purchased;

        if (ShopManager.GetCharacterPurchased(iCharacterData.characterName))
            return AvatarStatus.Purchased;

        if (iCharacterData.priceType == CharacterData.CharacterPriceType.InApp)
            return AvatarStatus.RequireInAppPurchase;

        if (iCharacterData.priceType == CharacterData.CharacterPriceType.EventUnlock)
            return AvatarStatus.RequireEventUnlock;

        return AvatarStatus.AvailableForPurchase;
    }

    #endregion

    #region INNER_STRUCTURES


    /// <summary>
    /// None and RequireCastleUpgrade are handled by the icon and button code but never produced by
    /// GetAvatarStatus.
    /// </summary>
    private enum AvatarStatus
    {
        None,
        AvailableForPurchase,
        Purchased,
        Active,
        RequireCastleUpgrade,
        RequireInAppPurchase,
        RequireEventUnlock,
    }

    /// <summary>
    /// Horizontally scrolling row of avatar icons under one root object. A box collider across the
    /// whole row catches drags and taps, drag movement carries on as decaying inertia, and arrow
    /// markers at each edge fade with how much more there is to scroll.
    /// </summary>
    private class AvatarSlider
    {
        #region CLASS_MEMBERS

        #region PUBLIC

        public enum SelectionShift
        {
            Left,
            Right,
        }

        #endregion

        #region PRIVATE

        /// <summary>
        /// Gap between neighbouring icons in world units; it is also part of the icon pitch used in
        /// sizing and positioning.
        /// </summary>
        private const float SpaceBetweenIcons = 0.015f;

        private const float IconMaxSize = 0.3f;
        private const float ArrowSizeProportion = 0.065f;

        private readonly float mScale;

        private GameObject mRoot;
        private GameObject mArrowRight;
        private GameObject mArrowLeft;

        private MeshRenderer mArrowRightRenderer;
        private MeshRenderer mArrowLeftRenderer;

        /// <summary>
        /// Ordered by shopOrderPriority, highest first; neighbour selection steps through this
        /// array by index.
        /// </summary>
        private AvatarIcon[] mIcons;

        /// <summary>
        /// World y of the row's top edge.
        /// </summary>
        private float mYPosition;

        private float mWidth;

        /// <summary>
        /// Both start at 0.01 so the first assignment of 0 or 1 differs and passes the setters'
        /// equality check.
        /// </summary>
        private float mLeftArrowAlpha = 0.01f;
        private float mRightArrowAlpha = 0.01f;

        private BoxCollider mCollider;

        /// <summary>
        /// Drag state. mLastDragPosition is the previous sample, and mSliderDragInertia is the
        /// per-frame shift left after a release.
        /// </summary>
        private bool mSliderDrag;
        private float mSliderDragInertia;
        private Vector3 mLastDragPosition;

        /// <summary>
        /// Kept in the range from -mMaxSliderShift to 0 by sliderShift; 0 puts the first icon at
        /// the left edge.
        /// </summary>
        private float mSliderShift;
        private float mIconSize;
        private float mMaxSliderShift;
        /// <summary>
        /// Set when every icon fits in the width; the row then ignores sliderShift and is centred
        /// by mDisabledSliderOffset.
        /// </summary>
        private bool mSliderShiftDisabled;
        private float mDisabledSliderOffset;
        private float mIconWidth;
        private float mIconHeight;

        private AvatarIcon mSelected;

        #endregion

        #endregion

        #region CLASS_METHODS

        /// <summary>
        /// Only the left arrow gets an explicit rotation; the right one keeps the orientation the
        /// plane helper gives it.
        /// </summary>
        public AvatarSlider(Camera iGuiCamera, float iScale)
        {
            mScale = iScale;

            mRoot = CreateRoot(iGuiCamera.gameObject, out mCollider);

            mArrowRight = CreateSliderArrow(mRoot, iScale * ArrowSizeProportion, out mArrowRightRenderer);
            mArrowLeft = CreateSliderArrow(mRoot, iScale * ArrowSizeProportion, out mArrowLeftRenderer);
            mArrowLeft.transform.eulerAngles = new Vector3(270.0f, 0.0f, 0.0f);
        }

        /// <summary>
        /// Rebuilds the row for one character type, destroying any previous icons first. Each icon
        /// is created at IconMaxSize, which sets its defaultIconWidth, and then given mIconSize. On
        /// the first load that is 0, so icons stay at zero scale until UpdateSliderWidth sets the
        /// real size.
        /// </summary>
        public void LoadAvatars(CharacterData.CharacterType iAvatarsType)
        {
            if (mIcons != null && mIcons.Length > 0)
            {
                foreach (AvatarIcon icon in mIcons)
                    icon.Destroy();

                mIcons = null;
            }

            float iconScale = mScale * IconMaxSize;

            // Always is shown. WithAssociatedEvent is shown once bought, otherwise only while the
            // event is available and the character is rewarded there. Any other value is shown.
            System.Predicate<CharacterData> CheckShouldDisplay = (iData) =>
                {
                    if (iData.displayInShop == CharacterData.DisplayInShop.Always)
                        return true;

                    if (iData.displayInShop == CharacterData.DisplayInShop.WithAssociatedEvent)
                    {
                        bool purchased = ShopManager.GetCharacterPurchased(iData.characterName);

                        if (purchased)
                            return true;

                        if (EventWindow.availble == false)
                            return false;

                        bool rewarded = EventWindow.GetCharacterIsRewarded(iData.characterName);

                        return rewarded;
                    }

                    return true;
                };

            // OrderBy is stable, so characters with equal priority keep the dictionary's
            // enumeration order.
            var characterDatas =
                from _character in Database.Characters.mCharacterDatas.Values
                where _character.type == iAvatarsType
                where CheckShouldDisplay(_character)
                orderby _character.shopOrderPriority descending
                select _character;

            CharacterData[] characters = characterDatas.ToArray();
            
            mIcons = new AvatarIcon[characters.Length];

            for (int i = 0; i < characters.Length; i++)
            {
                mIcons[i] = new AvatarIcon(mRoot, iconScale, characters[i]);
                mIcons[i].size = mIconSize;
            }

            UpdateIconPositions();
        }

        #region PROPERTIES

        /// <summary>
        /// Clamped so the row never scrolls past either end. For example, with a maximum of 0.5, a
        /// value of 0.2 becomes 0 and -0.7 becomes -0.5.
        /// </summary>
        private float sliderShift
        {
            set { mSliderShift = Mathf.Clamp(value, -mMaxSliderShift, 0.0f); }
            get { return mSliderShift; }
        }

        /// <summary>
        /// Pushes a changed size to every icon; an equal value is skipped.
        /// </summary>
        private float iconSize
        {
            set
            {
                if (mIconSize == value)
                    return;

                mIconSize = value;

                if (mIcons != null)
                {
                    foreach (AvatarIcon icon in mIcons)
                        icon.size = mIconSize;
                }
            }

            get { return mIconSize; }
        }

        /// <summary>
        /// Below 0.01 the arrow's renderer is switched off entirely; otherwise the shader's _Alpha
        /// receives the value.
        /// </summary>
        private float leftArrowAlpha
        {
            set
            {
                if (mLeftArrowAlpha == value)
                    return;

                mLeftArrowAlpha = value;

                if (mLeftArrowAlpha < 0.01f)
                    mArrowLeftRenderer.enabled = false;
                else
                    mArrowLeftRenderer.enabled = true;

                mArrowLeftRenderer.material.SetFloat("_Alpha", Mathf.Clamp01(value));
            }
        }

        private float rightArrowAlpha
        {
            set
            {
                if (mRightArrowAlpha == value)
                    return;

                mRightArrowAlpha = value;

                if (mRightArrowAlpha < 0.01f)
                    mArrowRightRenderer.enabled = false;
                else
                    mArrowRightRenderer.enabled = true;

                mArrowRightRenderer.material.SetFloat("_Alpha", value);
            }
        }

        #endregion

        /// <summary>
        /// The root is parented to the GUI camera. Its box collider spans the whole row, is sized
        /// in UpdateSliderWidth, and is tested before individual icons in every input handler.
        /// </summary>
        private GameObject CreateRoot(GameObject iRoot, out BoxCollider outCollider)
        {
            GameObject root = new GameObject("Slider Root");
            root.layer = Layer;

            root.transform.parent = iRoot.transform;
            outCollider = root.AddComponent<BoxCollider>();

            return root;
        }

        /// <summary>
        /// IndexOf gives -1 when mSelected is not among the current icons, and null is returned.
        /// For example, with 5 icons and the last one selected, Right gives index 5, which is out
        /// of bounds, so the result is null.
        /// </summary>
        public CharacterData GetNeighborSelection(SelectionShift iSelectionShift)
        {
            int selectedPosition = System.Array.IndexOf(mIcons, mSelected);

            if (selectedPosition < 0)
                return null;

            int resultionIndex;

            if (iSelectionShift == SelectionShift.Left)
                resultionIndex = selectedPosition - 1;
            else
                resultionIndex = selectedPosition + 1;

            bool outOfBounds = resultionIndex < 0 || resultionIndex > mIcons.Length - 1;

            if (outOfBounds)
                return null;

            return mIcons[resultionIndex].mCharacterData;
        }

        /// <summary>
        /// Fits the row into the given width. It works out how many icons fit, shrinks icons to
        /// share the width evenly, and sets the scroll limit, vertical position, collider and
        /// arrows. The row height comes back through outSliderHight, which stays 0 for an empty
        /// row.
        /// </summary>
        public void UpdateSliderWidth(float iYBound, float iWidth, out float outSliderHight, bool OffsetUp)
        {
            outSliderHight = 0.0f;

            if (mIcons == null || mIcons.Length == 0)
                return;

            AvatarIcon firstIcon = mIcons[0];

            // The first icon is temporarily deselected so its bounds are measured without the 1.11
            // selection enlargement.
            bool firstIconSelected = firstIcon.selected;

            firstIcon.selected = false;

            //this is done to adjust the position of the icon during the next update.
            firstIcon.Update(100.0f);

            mWidth = iWidth;
            // For example, a width of 3.2 and an icon width of 0.3 give 3.2 / 0.315 ≈ 10.16, so 10
            // icons are displayed.
            float iconPerWidth = (mWidth) / (firstIcon.defaultIconWidth + SpaceBetweenIcons);
            int displayedIcons = Mathf.FloorToInt(iconPerWidth);

            // Continuing the example: 0.32 - 0.015 = 0.305, and the offset below, -0.0015, brings
            // it to 0.3035.
            float iconSize = (mWidth / displayedIcons) - SpaceBetweenIcons;

            //beacuse of the float precisions errors we need to take into account the icons will not fit perfectly into the viewport.
            float sizeOffset = -(SpaceBetweenIcons * 1) / displayedIcons;
            iconSize += sizeOffset;

            this.iconSize = iconSize;

            // Scroll range is the surplus icons times the pitch. With 14 icons and 10 displayed,
            // that is 4 × 0.3185 = 1.274.
            mMaxSliderShift = (mIcons.Length - displayedIcons) * (iconSize + SpaceBetweenIcons);

            // Measured after the resize; the first icon's scale was snapped to 1 above, so this is
            // the unselected height.
            outSliderHight = firstIcon.bounds.size.y;

            // OffsetUp treats iYBound as the top edge; otherwise iYBound is the bottom edge and
            // the top is one icon height above it.
            if (OffsetUp)
                mYPosition = iYBound;
            else
                mYPosition = iYBound + firstIcon.bounds.size.y;

            // If the whole row is narrower than the width, scrolling is switched off and the row
            // is centred. For example, 4 icons × 0.3185 = 1.274 in 3.2 leaves an offset of 0.963.
            float fullIconsLength = mIcons.Length * (iconSize + SpaceBetweenIcons);
            if (Mathf.Abs(fullIconsLength) < mWidth)
            {
                mDisabledSliderOffset = (mWidth - fullIconsLength) * 0.5f;
                mSliderShiftDisabled = true;
            }
            else
                mSliderShiftDisabled = false;

            // The collider covers the full width and one row height, centred on the row's middle.
            mCollider.center = new Vector3(0.0f, mYPosition - firstIcon.bounds.extents.y, 0.0f);
            mCollider.size = new Vector3(iWidth, firstIcon.bounds.size.y, 0.0f);

            Bounds bounds = mArrowRightRenderer.bounds;

            float arrowHeight = mYPosition - firstIcon.bounds.extents.y;

            // Arrows sit inside the edges by their own half width, centred vertically on the row,
            // and at z -0.5 so they lie in front of the icons.
            mArrowRight.transform.position = new Vector3(iWidth * 0.5f - bounds.extents.x, arrowHeight, -0.5f);
            mArrowLeft.transform.position = new Vector3(-iWidth * 0.5f + bounds.extents.x, arrowHeight, -0.5f);

            // Cached for UpdateIconPositions and FocusSliderView.
            mIconWidth = firstIcon.bounds.size.x;
            mIconHeight = firstIcon.bounds.size.y;

            UpdateIconPositions();

            // Restores the previous selection, and the large step snaps a selected icon straight
            // back to its enlarged scale.
            firstIcon.selected = firstIconSelected;

            firstIcon.Update(100.0f);
        }

        /// <summary>
        /// Inertia keeps scrolling after a release until it drops below 0.01 per frame. Lerp with
        /// iDeltaTime × 6 shrinks it by about 10% per frame at 60 fps.
        /// </summary>
        public void Update(float iDeltaTime)
        {
            if (Mathf.Abs(mSliderDragInertia) > 0.01f)
            {
                sliderShift += mSliderDragInertia;
                UpdateIconPositions();

                mSliderDragInertia = Mathf.Lerp(mSliderDragInertia, 0.0f, iDeltaTime * 6.0f);
            }

            if (mIcons != null)
            {
                foreach (AvatarIcon icon in mIcons)
                    icon.Update(iDeltaTime);
            }
        }

        /// <summary>
        /// Matches by reference against the icons' character data.
        /// </summary>
        public bool GetHasIconForCharacter(CharacterData iCharacterData)
        {
          var result =

            from _icon in mIcons
            where _icon.mCharacterData == iCharacterData
            select _icon;

            return result.Any();
        }

        /// <summary>
        /// Icon i's centre x is the left edge plus half an icon plus the gap, plus i pitches, plus
        /// the scroll shift or the centring offset. With width 3.2, icon width 0.3 and shift 0,
        /// icon 0 sits at -1.435.
        /// </summary>
        public void UpdateIconPositions()
        {
            float iconWidth = -mWidth * 0.5f;
           
            float width;

            if (!mSliderShiftDisabled)
                width = sliderShift;
            else
                width = mDisabledSliderOffset;

            float fringe = mIconWidth * 0.5f + SpaceBetweenIcons;

            for (int i = 0; i < mIcons.Length; i++)
            {
                float internalWidth = (mIconWidth + SpaceBetweenIcons) * i;

                mIcons[i].position = new Vector3(iconWidth + fringe + internalWidth + width, mYPosition - mIconHeight * 0.5f, -0.2f);
            }

            UpdateArrowIndicators();
        }

        /// <summary>
        /// Each arrow's alpha is the remaining scroll on its side divided by 0.1, and it is fully
        /// visible beyond that. A shift of -0.05 gives the left arrow 0.5; at shift 0 the left
        /// arrow is hidden.
        /// </summary>
        private void UpdateArrowIndicators()
        {
            float lefSide = -sliderShift;

            if (lefSide < 0.1f)
            {
                if (lefSide != 0.0f)
                    leftArrowAlpha = lefSide / 0.1f;
                else
                    leftArrowAlpha = 0.0f;
            }
            else
                leftArrowAlpha = 1.0f;

            float rightSide = mMaxSliderShift + sliderShift;

            if (rightSide < 0.1f)
            {
                if (rightSide != 0.0f)
                    rightArrowAlpha = rightSide / 0.1f;
                else
                    rightArrowAlpha = 0.0f;
            }
            else
                rightArrowAlpha = 1.0f;
        }

        /// <summary>
        /// A touch on the row stops any inertia and starts a drag from the hit point; a touch
        /// elsewhere ends any drag.
        /// </summary>
        public void OnInputBegan(Ray iRay)
        {
            RaycastHit hit;

            if (mCollider.Raycast(iRay, out hit, 10.0f))
            {
                mSliderDragInertia = 0.0f;
                mSliderDrag = true;
                mLastDragPosition = hit.point;
            }
            else
            {
                mSliderDrag = false;          
            }
        }

        /// <summary>
        /// While the ray stays on the row, the horizontal difference from the previous sample is
        /// added to sliderShift. When the ray leaves the row mid-drag, the last difference becomes
        /// inertia and the drag stops.
        /// </summary>
        public void OnInputDrag(Ray iRay)
        {
            RaycastHit hit;

            if (mCollider.Raycast(iRay, out hit, 10.0f))
            {
                mSliderDrag = true;
                float horizontalDrag = -(mLastDragPosition.x - hit.point.x);
                sliderShift += horizontalDrag;
                
                mLastDragPosition = iRay.origin;
                UpdateIconPositions();
            }
            else
            {
                if (mSliderDrag)
                {
                    mSliderDrag = false;
                    float horizontalDrag = -(mLastDragPosition.x - iRay.origin.x);
                    
                    mSliderDragInertia = horizontalDrag;
                }
                else
                    mSliderDrag = false;
            }
        }

        /// <summary>
        /// Only a release over the row turns the last movement into inertia. A release elsewhere
        /// leaves the drag flag as it was until the next touch begins.
        /// </summary>
        public void OnInputEnded(Ray iRay)
        {
            if (mSliderDrag == false)
                return;
            
            RaycastHit hit;

            if (mCollider.Raycast(iRay, out hit, 10.0f))
            {
                mSliderDrag = false;
                float horizontalDrag = -(mLastDragPosition.x - hit.point.x);
                
                mSliderDragInertia = horizontalDrag;
            }
        }

        /// <summary>
        /// The row collider has to be hit first, then the icons are tested in order and the first
        /// hit wins; otherwise null is returned.
        /// </summary>
        public CharacterData OnInputClick(Ray iRay)
        {
            RaycastHit hit;

            if (mCollider.Raycast(iRay, out hit, 10.0f))
            {
                foreach (AvatarIcon icon in mIcons)
                {
                    if (icon.Raycast(iRay))
                        return icon.mCharacterData;
                }
            }
            return null;
        }

        /// <summary>
        /// Uses the GuiAlpha material, whose _Alpha value the arrow alpha setters drive.
        /// </summary>
        private GameObject CreateSliderArrow(GameObject iRoot, float iScale, out MeshRenderer outRenderer)
        {
            string textureLocation = "Gui/Prorotype/Menu Gui/AvatarSelection_SliderArrow";

            GameObject sliderArrow = ResourceUtils.AssemblePlaneGOFromTexture(textureLocation, 
                ResourceUtils.MaterialType.GuiAlpha, "Arrow");

            sliderArrow.transform.parent = iRoot.transform;
            sliderArrow.layer = Layer;

            sliderArrow.transform.localScale *= iScale;

            outRenderer = sliderArrow.GetComponent<MeshRenderer>();

            return sliderArrow;
        }

        /// <summary>
        /// Every icon's flag is set by reference match. The matched icon becomes mSelected and is
        /// scrolled into view. For a character of the other row, or null, all icons are deselected
        /// and mSelected keeps its old value.
        /// </summary>
        public void Select(CharacterData iCharacterData)
        {
            foreach (AvatarIcon icon in mIcons)
            {
                icon.selected = (icon.mCharacterData == iCharacterData);

                if (icon.selected)
                {
                    mSelected = icon;
                    FocusSliderView(mSelected);
                }
            }
        }

        /// <summary>
        /// Tests only the icon's centre against half the width. If the centre is outside, the row
        /// scrolls so the icon's edge plus 0.015 meets the view edge. With width 3.2, icon width
        /// 0.3 and x 1.8, the offset is 1.6 - 1.965 = -0.365, so the shift drops by 0.365.
        /// </summary>
        private void FocusSliderView(AvatarIcon iSelected)
        {
            bool isInsideView = mWidth * 0.5f >= Mathf.Abs(iSelected.position.x);

            if (isInsideView)
                return;

            float offset = (mWidth * 0.5f) - (Mathf.Abs(iSelected.position.x) + (mIconWidth + 0.03f) * 0.5f);

            if (iSelected.position.x > 0.0f)
            {
                sliderShift -= Mathf.Abs(offset);
            }
            else
            {
                sliderShift += Mathf.Abs(offset);
            }

            UpdateIconPositions();
        }

        /// <summary>
        /// Does nothing before the first LoadAvatars.
        /// </summary>
        public void OnInAppProductsListUpdated(InAppProduct[] iProducts)
        {
            if (mIcons == null)
                return;

            foreach (AvatarIcon icon in mIcons)
            {
                icon.OnInAppProductsListUpdated(iProducts);
            }
        }

        #endregion

    }

    /// <summary>
    /// One slot in a row: a background plane with a portrait, a selection frame and a price tag as
    /// children. Each frame it re-reads its status to choose background texture, grayscale and tag
    /// visibility, and it eases its scale toward the selected or normal size.
    /// </summary>
    private class AvatarIcon
    {
        #region CLASS_MEMBERS

        #region PUBLIC

        /// <summary>
        /// Identity of the icon; selection, hit tests and neighbour lookup all compare this
        /// reference.
        /// </summary>
        public readonly CharacterData mCharacterData;

        #endregion

        #region PRIVATE

        private readonly Vector3 IconProportions = new Vector3(1.0f, 0.8922153f, 0.8922153f);

        private const bool EnableSizeIncreaseOnSelection = true;
        /// <summary>
        /// A selected icon eases toward 1.11 times its base size.
        /// </summary>
        private const float SizeIncreaseOnSelectionFactor = 1.11f;

        private const string DefaultAvatarTextureLocation = "Gui/Prorotype/Menu Gui/AvatarSelection_DefaultAvatarIcon";
        private const string SelectedFrameTextureLocation = "Gui/Prorotype/Menu Gui/AvatarSelection_SelectedIconRectangle_Var3";

        private GameObject mAvatarGO;
        private GameObject mIconGO;
        private GameObject mSelectedFrameGO;

        private MeshRenderer mRenderer;
        private MeshRenderer mIconRenderer;

        private BoxCollider mCollider;

        private bool mSelected = false;

        /// <summary>
        /// Base scale: proportions times the size given through the size property.
        /// </summary>
        private Vector3 mSize;
        private float mSelectionScale = 1.0f;
        /// <summary>
        /// Starts as None, which GetAvatarStatus never returns, so the constructor's first status
        /// update always applies textures and tag visibility.
        /// </summary>
        private AvatarStatus mAvatarStatus;

        private GameObject mPriceTagGO;
        /// <summary>
        /// Starts at -1 so the first value of 0 or 1 passes the 0.03 change threshold.
        /// </summary>
        private float mIconGrayscale = -1.0f;

        #endregion

        #endregion

        #region CLASS_METHODS

        /// <summary>
        /// The price tag must exist before UpdateAvatarStatus, because the status change handler
        /// toggles it. defaultIconWidth is measured after the size is applied, so it reflects
        /// iScale.
        /// </summary>
        public AvatarIcon(GameObject iRoot, float iScale, CharacterData iCharacterData)
        {
            mCharacterData = iCharacterData;
            mAvatarGO = CreateAvatarGO(iRoot, iCharacterData.characterName, out mCollider);
            mIconGO = CreateIconGO(mAvatarGO, iCharacterData, out mIconRenderer);
            mRenderer = mAvatarGO.GetComponent<MeshRenderer>();

            mSelectedFrameGO = CreateSelectedFrame(mAvatarGO);
            
            mPriceTagGO = LoadPriceTag(mAvatarGO, iCharacterData);
            
            this.size = iScale;

            defaultIconWidth = bounds.size.x;
            UpdateAvatarStatus();
        }

        #region PROPERTIES

        public Vector3 position
        {
            set { mAvatarGO.transform.position = value; }
            get { return mAvatarGO.transform.position; }
        }

        /// <summary>
        /// World-space bounds of the background renderer only; the child portrait, frame and tag
        /// are not included.
        /// </summary>
        public Bounds bounds
        {
            get { return mRenderer.bounds; }
        }

        /// <summary>
        /// Write-only; it sets the base scale and applies it at once without easing.
        /// </summary>
        public float size
        {
            set
            {
                mSize = IconProportions * value;
                UpdateSize(0.0f);
            }
        }

        public float defaultIconWidth { private set; get; }

        /// <summary>
        /// Only the frame is toggled here; the size change follows gradually in Update.
        /// </summary>
        public bool selected
        {
            set 
            {
                if (mSelected == value)
                    return;

                mSelected = value;
                mSelectedFrameGO.SetActive(value);
             }

            get { return mSelected; }
        }

        private AvatarStatus avatarStatus
        {
            set
            {
                if (value == mAvatarStatus)
                    return;

                mAvatarStatus = value;

                OnAvatarStatusChange(value);
            }

            get { return mAvatarStatus; }
        }

        /// <summary>
        /// Changes smaller than 0.03 are ignored, so the material is not touched every frame.
        /// </summary>
        private float iconGrayscale
        {
            set
            {
                if (Math.Abs(value - mIconGrayscale) < 0.03f)
                    return;

                mIconGrayscale = value;

                mIconRenderer.material.SetFloat("_Lerp", value);
            }
        }

        #endregion

        /// <summary>
        /// Status is re-read every frame, so purchases or activations made elsewhere show up
        /// without a reload.
        /// </summary>
        public void Update(float iDeltaTime)
        {
            UpdateSize(iDeltaTime);
            UpdateAvatarStatus();
        }

        private void UpdateSize(float iDeltaTime)
        {
            // Each frame closes dt × 8 of the remaining gap, about 13% at 60 fps; a step of 0.125
            // s or more snaps straight to the target.
            mSelectionScale = Mathf.Lerp(mSelectionScale, selected ? SizeIncreaseOnSelectionFactor : 1.0f, iDeltaTime * 8.0f);

            mAvatarGO.transform.localScale = mSize * mSelectionScale;
        }

        /// <summary>
        /// Portrait, frame and tag are children of this object, so they are destroyed with it.
        /// </summary>
        public void Destroy()
        {
            GameObject.Destroy(mAvatarGO);
        }
        /// <summary>
        /// Only in-app characters rebuild their tag, so it shows the fetched store price. The
        /// status handler is rerun to set the new tag's visibility.
        /// </summary>
        public void OnInAppProductsListUpdated(InAppProduct[] iProducts)
        {
            if (mCharacterData.priceType != CharacterData.CharacterPriceType.InApp)
                return;

            if (mPriceTagGO != null)
                GameObject.Destroy(mPriceTagGO);

            mPriceTagGO = LoadPriceTag(mAvatarGO, mCharacterData);

            OnAvatarStatusChange(mAvatarStatus);
        }

        public bool Raycast(Ray iRay)
        {
            RaycastHit hit;
            
            return mCollider.Raycast(iRay, out hit, 10.0f);
        }

        /// <summary>
        /// Starts with the purchased background; SetBackgroundTexture replaces it once the status
        /// is known.
        /// </summary>
        private GameObject CreateAvatarGO(GameObject iRoot, string iName, out BoxCollider outBoxCollider)
        {
            GameObject avatarIcon = ResourceUtils.AssemblePlaneGOFromTexture(
              "Gui/Prorotype/Menu Gui/AvatarSelection_PurchasedBackground", ResourceUtils.MaterialType.Gui,
                "Avatar " + iName);

            avatarIcon.transform.parent = iRoot.transform;
            avatarIcon.layer = Layer;

            // The size setter in the constructor overwrites this scale.
            avatarIcon.transform.localScale = IconProportions;

            outBoxCollider = avatarIcon.AddComponent<BoxCollider>();

            return avatarIcon;
        }

        private GameObject CreateSelectedFrame(GameObject iRoot)
        {
            GameObject selectedFrame = ResourceUtils.AssemblePlaneGOFromTexture(SelectedFrameTextureLocation,
                ResourceUtils.MaterialType.Gui, "Selected Frame");

            selectedFrame.transform.parent = iRoot.transform;
            selectedFrame.layer = Layer;

            // Frame is drawn slightly larger than the icon and offset so it surrounds it.
            selectedFrame.transform.localScale = Vector3.one * 1.01f;
            selectedFrame.transform.localPosition = new Vector3(0.0f, 0.1f, 0.005f);

            selectedFrame.SetActive(false);

            return selectedFrame;
        }

        /// <summary>
        /// Falls back to a default portrait when the character has none. The grayscale material's
        /// _Lerp value is driven by iconGrayscale.
        /// </summary>
        private GameObject CreateIconGO(GameObject iRoot, CharacterData iCharacterData, out MeshRenderer outMeshRenderer)
        {
            Texture2D avatarIconTexture = Database.Characters.GetAvatarIcon(iCharacterData.characterName);

            if (avatarIconTexture == null)
                avatarIconTexture = ResourceUtils.LoadTexture(DefaultAvatarTextureLocation);

            GameObject avatarIcon = ResourceUtils.AssemblePlaneGOFromTexture(avatarIconTexture, ResourceUtils.MaterialType.GuiGrayScale, "Avatar Icon");

            avatarIcon.transform.parent = iRoot.transform;
            avatarIcon.layer = Layer;

            avatarIcon.transform.localScale = Vector3.one * 1.015f;
            avatarIcon.transform.localPosition = new Vector3(0.0f, 0.05f, 0.005f);

            outMeshRenderer = avatarIcon.GetComponent<MeshRenderer>();

            return avatarIcon;
        }

        /// <summary>
        /// Builds the tag under the icon. In-app characters show the store price, preferring the
        /// currency symbol over the code, or "Unavailable" with no store connection. A connected
        /// store with no matching product leaves the text empty. Coin and gem characters show price
        /// and currency icon, and other price types get a bare backplate.
        /// </summary>
        private GameObject LoadPriceTag(GameObject iRoot, CharacterData iCharacterData)
        {
            GameObject priceTag = ResourceUtils.AssemblePlaneGOFromTexture("Gui/Prorotype/Menu Gui/AvatarSelection_PriceTagBackplate",
                ResourceUtils.MaterialType.Gui, "Avatar PriceTag");

            priceTag.transform.parent = iRoot.transform;
            priceTag.layer = Layer;

            priceTag.transform.localPosition = new Vector3(0.0f, -0.05f, 0.61f);
            priceTag.transform.localScale = new Vector3(0.9086125f, 0.2269698f, 0.2269698f);

            if (iCharacterData.priceType == CharacterData.CharacterPriceType.InApp)
            {
                TextMesh infoTextMesh = CreateTextMesh(priceTag);
                infoTextMesh.transform.localPosition = new Vector3(0.0f, 0.1f, 0.0f);

                if (ShopManager.isInAppSystemConnected)
                {
                    InAppProduct product = ShopManager.GetInAppProductForCharacter(iCharacterData.inAppAndroidName);

                    if (product != null)
                    {

                        string priceText;

                        if (!string.IsNullOrEmpty(product.currencySymbol))
                            priceText = product.price + product.currencySymbol;
                        else
                            priceText = product.price + product.currencyCode;

                        infoTextMesh.transform.localScale = new Vector3(0.04081792f, 0.1762758f, 0.1831436f);
                        infoTextMesh.text = priceText;
                    }
                }
                else
                {
                    infoTextMesh.transform.localScale = new Vector3(0.03187294f, 0.1376462f, 0.1430089f);
                    infoTextMesh.text = "Unavailable";
                }
            }
            else
            {
                if (iCharacterData.priceType == CharacterData.CharacterPriceType.Coins ||
                    iCharacterData.priceType == CharacterData.CharacterPriceType.Gems)
                {
                    TextMesh priceTextMesh = CreateTextMesh(priceTag);
                    priceTextMesh.transform.localScale = new Vector3(0.04081792f, 0.1762758f, 0.1831436f);
                    priceTextMesh.anchor = TextAnchor.MiddleLeft;

                    priceTextMesh.text = iCharacterData.priceType == CharacterData.CharacterPriceType.Coins ?
                        iCharacterData.coinPrice.ToString() : iCharacterData.gemPrice.ToString();

                    GameObject currencyIcon = CreateCurrencyIcon(priceTag, iCharacterData.priceType == CharacterData.CharacterPriceType.Coins ?
                       "Gui/Prorotype/Icons/Icon_Potion_Whiteframe" : "Gui/Prorotype/Icons/Icon_Gem_Whiteframe");

                    Bounds iconBound = currencyIcon.GetComponent<MeshRenderer>().bounds;

                    // Width of the icon, the text and a 0.004 gap; the pair is centred on the tag.
                    // With icon 0.03 and text 0.05 this gives 0.084, so the icon's centre sits
                    // 0.027 left of the tag's centre.
                    float descriptionWidth = iconBound.size.x + priceTextMesh.GetComponent<MeshRenderer>().bounds.size.x + 0.004f;

                    currencyIcon.transform.position = new Vector3(iconBound.extents.x - descriptionWidth * 0.5f, -0.003f, -0.01f) + priceTag.transform.position;

                    // Text starts 0.002 right of the icon's edge; its MiddleLeft anchor makes this
                    // its left end.
                    priceTextMesh.transform.position = new Vector3(currencyIcon.transform.position.x + iconBound.extents.x + 0.002f,
                        currencyIcon.transform.position.y, currencyIcon.transform.position.z);
                }
            }

            return priceTag;
        }

        private void UpdateAvatarStatus()
        {
            avatarStatus = GetAvatarStatus(mCharacterData);
        }

        /// <summary>
        /// Owned and active icons are shown in colour, locked ones in grayscale. The tag is shown
        /// only for coin/gem purchases and in-app purchases, so event-locked icons have no tag.
        /// </summary>
        private void OnAvatarStatusChange(AvatarStatus iStatus)
        {
            SetBackgroundTexture(iStatus);

            bool displayGrayscale = iStatus == AvatarStatus.AvailableForPurchase || iStatus == AvatarStatus.RequireCastleUpgrade ||
                iStatus == AvatarStatus.RequireInAppPurchase || iStatus == AvatarStatus.RequireEventUnlock;

            iconGrayscale = displayGrayscale ? 1 : 0;

            mPriceTagGO.SetActive(iStatus == AvatarStatus.AvailableForPurchase || iStatus == AvatarStatus.RequireInAppPurchase);
        }

        /// <summary>
        /// RequireEventUnlock and None match no texture and keep the current background.
        /// </summary>
        private void SetBackgroundTexture(AvatarStatus iStatus)
        {
            string textureName = null;

            if (iStatus == AvatarStatus.Purchased)
                textureName = "Gui/Prorotype/Menu Gui/AvatarSelection_PurchasedBackground";
            else
            {
                if (iStatus == AvatarStatus.AvailableForPurchase || iStatus == AvatarStatus.RequireCastleUpgrade ||
                        iStatus == AvatarStatus.RequireInAppPurchase)
                    textureName = "Gui/Prorotype/Menu Gui/AvatarSelection_NotPurchasedBackground";
                else
                {
                    if (iStatus == AvatarStatus.Active)
                        textureName = "Gui/Prorotype/Menu Gui/AvatarSelection_ActiveBackground";
                }
            }

            if (string.IsNullOrEmpty(textureName))
                return;

            Texture2D backgroundTexture = Resources.Load<Texture2D>(textureName);

            mRenderer.material.SetTexture("_MainTex", backgroundTexture);
        }

        private TextMesh CreateTextMesh(GameObject iRoot)
        {
            TextMesh textMesh = ResourceUtils.CreateTextMesh("Gui/Font/GOTHICB");
            textMesh.name = "PriceTag Text";
            textMesh.gameObject.layer = Layer;
            textMesh.transform.parent = iRoot.transform;
            return textMesh;
        }

        private GameObject CreateCurrencyIcon(GameObject iRoot, string iTextureLocation)
        {
            GameObject currencyIcon = ResourceUtils.AssemblePlaneGOFromTexture(iTextureLocation, 
                ResourceUtils.MaterialType.Gui, "PriceTag CurrencyIcon");

            currencyIcon.layer = Layer;
            currencyIcon.transform.parent = iRoot.transform;

            currencyIcon.transform.localScale *= 0.15f;

            return currencyIcon;
        }

        #endregion
    }

    /// <summary>
    /// Shows the selected character as an animated model parented to the GUI camera, with name and
    /// description text and one action button. The button's label and colour follow the character's
    /// status, and the model is scaled to fit the band between the two rows.
    /// </summary>
    private class AvatarDisplay
    {
        #region CLASS_MEMBERS

        #region PRIVATE

        private readonly int GuiLayer = Layer;

        private readonly float CharacterScaleFactor = 0.75f;
        private readonly float MonsterScaleFactor = 0.85f;

        private readonly Vector3 AvatarCameraWorldSpacePosition = new Vector3(0.0f, -1000.0f, 0.0f);
        /// <summary>
        /// Viewport point where the model is placed before scaling: 30% across, mid-height.
        /// </summary>
        private readonly Vector3 AvatarViewportSpacePosition = new Vector3(0.3f, 0.5f, 0.5f);

        /// <summary>
        /// Local rotation applied to every loaded model.
        /// </summary>
        private readonly Vector3 AvatarCameraSpaceRotation = new Vector3(0.0f, 65.0f, 0.0f);

        private GameObject mRoot;
        private Camera mGuiCamera;
        private CharacterAvatar mLoadedAvatar;

        private float mUpperViewportYBound;
        private float mLowerViewportYBound;

        /// <summary>
        /// Description scale from the constructor, restored before each width check so repeated
        /// layouts do not keep shrinking it.
        /// </summary>
        private Vector3 mOriginalDescriptionScale;

        private GuiComplexButton mActionButton;

        private TextMesh mDescriptionTM;
        private TextMesh mNameTM;

        /// <summary>
        /// Starts as None; the first Display sets a real mode and so builds the first button.
        /// </summary>
        private ButtonMode mButtonMode;
        private CharacterData mActiveCharacterData;

        #endregion

        #endregion

        #region CLASS_METHODS

        /// <summary>
        /// No button exists until the first Display call sets a mode.
        /// </summary>
        public AvatarDisplay(Camera iGuiCamera, float iScale)
        {
            mRoot = CreateRoot(iGuiCamera.gameObject);

            mGuiCamera = iGuiCamera;

            mDescriptionTM = CreateTextMesh();
            mDescriptionTM.anchor = TextAnchor.UpperCenter;
            mDescriptionTM.alignment = TextAlignment.Center;
            mDescriptionTM.transform.localScale = Vector3.one * 0.016f;
            mDescriptionTM.color = new Color32(236, 215, 103, 255);

            mOriginalDescriptionScale = mDescriptionTM.transform.localScale;

            mNameTM = CreateTextMesh();
            mNameTM.anchor = TextAnchor.UpperCenter;
            mNameTM.alignment = TextAlignment.Center;
            mNameTM.transform.localScale = Vector3.one * 0.022f;
        }

        /// <summary>
        /// A changed mode rebuilds the button. InApp always rebuilds, so a price fetched later
        /// replaces the old label.
        /// </summary>
        private ButtonMode buttonMode
        {
            set
            {
                if (mButtonMode == value && value != ButtonMode.InApp)
                    return;

                mButtonMode = value;
                OnButtonModeChange(value);
            }

            get { return mButtonMode; }
        }

        /// <summary>
        /// Without a font path the default font is used; text meshes are parented to the GUI camera
        /// on the window layer.
        /// </summary>
        private TextMesh CreateTextMesh(string iFountLocation = null)
        {
            TextMesh asset;

            if (string.IsNullOrEmpty(iFountLocation))
                asset = ResourceUtils.CreateTextMesh("Gui/Font/GOTHICB");
            else 
                asset = ResourceUtils.CreateTextMesh(iFountLocation);

            asset.gameObject.layer = GuiLayer;
            asset.transform.parent = mGuiCamera.transform;
            return asset;
        }

        public void Update(float iDeltaTime)
        {
           
        }              

        private GameObject CreateRoot(GameObject iRoot)
        {
            GameObject result = new GameObject("Avatar Display Root");
            result.layer = Layer;

            result.transform.parent = iRoot.transform;

            return result;
        }

        /// <summary>
        /// Builds a depth-only orthographic camera at AvatarCameraWorldSpacePosition that renders
        /// only the window layer and draws above depth 2 cameras.
        /// </summary>
        protected Camera CreateAvatarCamera(GameObject iRoot)
        {
            var cameraObject = new GameObject()
            {
                name = "Avatar Display Camera",
            };

            var camera = cameraObject.AddComponent<Camera>();

            cameraObject.transform.parent = iRoot.transform;
            cameraObject.transform.position = AvatarCameraWorldSpacePosition;

            camera.clearFlags = CameraClearFlags.Depth;
            camera.backgroundColor = new Color(0f, 0f, 0f, 0f);
            camera.orthographic = true;
            camera.orthographicSize = 1f;
            camera.cullingMask = 1 << Layer;
            camera.eventMask = 0;
            camera.farClipPlane = 10f;
            camera.nearClipPlane = -10.01f;
            camera.depth = 2;

            return camera;
        }

        /// <summary>
        /// Builds a depth-only orthographic camera at depth 3 that renders only layer 9.
        /// </summary>
        protected Camera CreateGuCamera(GameObject iRoot)
        {
            var cameraObject = new GameObject()
            {
                name = "Avatar Display Gui Camera",
            };

            var camera = cameraObject.AddComponent<Camera>();

            cameraObject.transform.parent = iRoot.transform;

            camera.clearFlags = CameraClearFlags.Depth;
            camera.backgroundColor = new Color(0f, 0f, 0f, 0f);
            camera.orthographic = true;
            camera.cullingMask = 1 << 9;
            camera.eventMask = 0;
            camera.orthographicSize = 1f;
            camera.farClipPlane = 1f;
            camera.nearClipPlane = -1f;
            camera.depth = 3;

            return camera;
        }

        /// <summary>
        /// Null is ignored. The button mode is refreshed every time, but the model is reloaded only
        /// when the character differs from the loaded one.
        /// </summary>
        public void Display(CharacterData iCharacterData)
        {
            if (iCharacterData == null)
                return;

            mActiveCharacterData = iCharacterData;

            SetButtonMode(GetAvatarStatus(iCharacterData));

            if (mLoadedAvatar != null && mLoadedAvatar.mData == iCharacterData)
                return;

            Clean();

            mLoadedAvatar = LoadAvatar(iCharacterData.characterName);

            AdjustAvatarSize(mLoadedAvatar, mUpperViewportYBound, mLowerViewportYBound);

            mDescriptionTM.text = iCharacterData.shopDescription;
            mNameTM.text = iCharacterData.shopName;
            // false because the model was just sized above.
            UpdateGuiPositions(mUpperViewportYBound, mLowerViewportYBound, false);
        }

        /// <summary>
        /// Stores the band, resizes the model if asked, and anchors the button to the bottom-right
        /// corner just above the lower bound. Name and description are placed left of the button's
        /// centre, and a description wider than 0.5 is scaled down. A width of 0.8 scales by 0.625.
        /// </summary>
        public void UpdateGuiPositions(float iUpperYBound, float iLowerYBound, bool iAdjustAvatar = true)
        {
            mUpperViewportYBound = iUpperYBound;
            mLowerViewportYBound = iLowerYBound;

            if (iAdjustAvatar)
                AdjustAvatarSize(mLoadedAvatar, mUpperViewportYBound, mLowerViewportYBound);

            // Viewport (1, 0) is the bottom-right corner; only its x is used.
            Vector3 viewportBounds = mGuiCamera.ViewportToWorldPoint(new Vector3(1.0f, 0.0f, 0.0f));

            Vector2 buttonOffset = new Vector2(0.05f, 0.045f);

            // Before the first button exists only the bounds are stored.
            if (mActionButton != null)
            {
                mActionButton.position = new Vector3(viewportBounds.x - mActionButton.bounds.extents.x - buttonOffset.x,
                    iLowerYBound + mActionButton.bounds.extents.y + buttonOffset.y, -0.1f);

                Vector2 textOffset = new Vector2(-0.05f, 0.17f);

                mNameTM.transform.position = new Vector3(
                   mActionButton.position.x + textOffset.x,
                   iUpperYBound - textOffset.y, 0.01f);

                Vector2 descriptionOffset = new Vector2(-0.05f, 0.1f);

                mDescriptionTM.transform.position = new Vector3(mActionButton.position.x + textOffset.x,
                    mNameTM.transform.position.y - descriptionOffset.y, 0.01f);

                mDescriptionTM.transform.localScale = mOriginalDescriptionScale;

                Bounds descriptionBounds = mDescriptionTM.GetComponent<MeshRenderer>().bounds;

                float textureMaxSize = 0.5f;

                if (descriptionBounds.size.x > textureMaxSize)
                {
                    float scaleMag = textureMaxSize / descriptionBounds.size.x;
                    mDescriptionTM.transform.localScale *= scaleMag;
                }
            }
        }

        public void Clean()
        {
            if (mLoadedAvatar != null)
            {
                mLoadedAvatar.Destroy();
                mLoadedAvatar = null;
            }
        }

        /// <summary>
        /// Parents the model to the GUI camera and moves the root and its direct children onto the
        /// window layer. The run animation is started at once. A missing model is logged and null
        /// is returned, and the sizing code skips null.
        /// </summary>
        private CharacterAvatar LoadAvatar(string iName)
        {
            CharacterAvatar result = Database.Characters.GetAvatar(iName);

            if (result == null)
            {
                Debug.LogError("Unable to load Avatar for character " + iName);
                return null;
            }

            result.transform.parent = mGuiCamera.transform;

            result.transform.localEulerAngles = AvatarCameraSpaceRotation;
            result.layer = Layer;

            foreach (Transform child in result.transform)
                child.gameObject.layer = Layer;

            result.animator.Play("Run");

            //Force update animation to force initial position
            result.animator.Update(1.0f);

            return result;
        }

        /// <summary>
        /// Resets the model to its base scale, places it at the viewport point and measures its
        /// height from transform positions in its hierarchy. It then scales it to fill the band,
        /// times 0.75 for players or 0.85 for mutants.
        /// </summary>
        private void AdjustAvatarSize(CharacterAvatar iAvatar, float iUpperYBound, float iLowerYBound)
        {
            if (iAvatar == null)
                return;

            //To get proper bound and to avoid distored perpective need to adjust original size of character
            if (iAvatar.mData.shopSizeMode == CharacterData.ShopSize.Override)
                iAvatar.scale = iAvatar.mData.shopSizeOverride;
            else
                iAvatar.scale = 1.0f;

            iAvatar.transform.position = mGuiCamera.ViewportToWorldPoint(AvatarViewportSpacePosition);

            float highestPoint = float.NegativeInfinity;
            float lowestPoint = float.PositiveInfinity;

            ScanTransformHierarchy(iAvatar.transform, ref highestPoint, ref lowestPoint);

            highestPoint -= AvatarCameraWorldSpacePosition.y;
            lowestPoint -= AvatarCameraWorldSpacePosition.y;

            float avatarSize = Mathf.Abs(highestPoint - lowestPoint);
            float spaceBetweenButton = Mathf.Abs(iUpperYBound - iLowerYBound);

            // For example, a band of 1.2 and a model height of 1.6 give 0.75; times 0.75 for a
            // player, that is 0.5625.
            float scaleMag = spaceBetweenButton / avatarSize;

            // Raises the model by the lower bound plus 0.05 so it stands inside the band.
            iAvatar.transform.position += new Vector3(0.0f, iLowerYBound + 0.05f, 0.0f);

            //narrowing the characters a bit 
            float scaleDownFactor;

            if (iAvatar.mData.type == CharacterData.CharacterType.Player)
                scaleDownFactor = CharacterScaleFactor;
            else
                scaleDownFactor = MonsterScaleFactor;

            iAvatar.scale = scaleMag * scaleDownFactor;
        }

        /// <summary>
        /// Visits every descendant, not just direct children, keeping the highest and lowest world
        /// y seen.
        /// </summary>
        private void ScanTransformHierarchy(Transform iTransform, ref float iHighestPoint, ref float iLowestPoint)
        {
            if (iTransform.position.y > iHighestPoint)
                iHighestPoint = iTransform.position.y;

            if (iTransform.position.y < iLowestPoint)
                iLowestPoint = iTransform.position.y;

            foreach (Transform child in iTransform)
                ScanTransformHierarchy(child, ref iHighestPoint, ref iLowestPoint);
        }

        /// <summary>
        /// Maps status to button mode. InApp needs a store connection, otherwise RequireConnection
        /// is used. None leaves the current mode unchanged.
        /// </summary>
        private void SetButtonMode(AvatarStatus iAvatarStatus)
        {
            if (iAvatarStatus == AvatarStatus.Active)
                buttonMode = ButtonMode.Run;
            else
            {
                if (iAvatarStatus == AvatarStatus.AvailableForPurchase)
                    buttonMode = ButtonMode.Buy;
                else
                {
                    if (iAvatarStatus == AvatarStatus.RequireCastleUpgrade)
                        buttonMode = ButtonMode.Castle;
                    else
                    {
                        if (iAvatarStatus == AvatarStatus.Purchased)
                            buttonMode = ButtonMode.Activate;
                        else
                        {
                            if (iAvatarStatus == AvatarStatus.RequireInAppPurchase)
                            {    
                                if (ShopManager.isInAppSystemConnected)
                                    buttonMode = ButtonMode.InApp;
                                else
                                    buttonMode = ButtonMode.RequireConnection;
                            }
                            else
                            {
                                if (iAvatarStatus == AvatarStatus.RequireEventUnlock)
                                    buttonMode = ButtonMode.RequireEventUnlock;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the button for the new mode. Run, Buy and Select use the green texture; Castle,
        /// in-app price, no-connection and Event use the orange one.
        /// </summary>
        private void OnButtonModeChange(ButtonMode iValue)
        {
            if (mActionButton != null)
            {
                mActionButton.Destroy();
                mActionButton = null;
            }

            if (iValue == ButtonMode.Run)
                mActionButton = new GuiComplexButton(mRoot, ButtonTexture.GreenWide, new ButtonConstructionElement[]{new TextElement(TextManager.GetText("Button_RUN"))});
            else
            {
                if (iValue == ButtonMode.Buy)
                    mActionButton = new GuiComplexButton(mRoot, ButtonTexture.GreenWide, new ButtonConstructionElement[] { new TextElement(TextManager.GetText("Button_BUY")) });
                else
                {
                    if (iValue == ButtonMode.Activate)
                        mActionButton = new GuiComplexButton(mRoot, ButtonTexture.GreenWide, new ButtonConstructionElement[] { new TextElement(TextManager.GetText("Button_SELECT")) });
                    else
                    {
                        if (iValue == ButtonMode.Castle)
                            mActionButton = new GuiComplexButton(mRoot, ButtonTexture.OrangeWide, new ButtonConstructionElement[] { new TextElement(TextManager.GetText("Button_CASTLE")) });
                        else
                        {
                            if (iValue == ButtonMode.InApp)
                            {
                                // The label shows the store price, preferring the currency symbol
                                // over the code, or an unavailable text when the product is not
                                // known yet.
                                InAppProduct product = ShopManager.GetInAppProductForCharacter(mActiveCharacterData.inAppAndroidName);

                                if (product != null)
                                {
                                    string priceText;

                                    if (!string.IsNullOrEmpty(product.currencySymbol))
                                        priceText = product.price + product.currencySymbol;
                                    else
                                        priceText = product.price + product.currencyCode;

                                    mActionButton = new GuiComplexButton(mRoot, ButtonTexture.OrangeWide, new ButtonConstructionElement[] 
                                    {
                                        new TextElement(priceText) 
                                    });
                                }
                                else
                                    mActionButton = new GuiComplexButton(mRoot, ButtonTexture.OrangeWide, new ButtonConstructionElement[] 
                                    {
                                        new TextElement(TextManager.GetText("Button_UNAVAILABLE")) 
                                    });
                            }
                            else
                            {
                                if (iValue == ButtonMode.RequireConnection)
                                    mActionButton = new GuiComplexButton(mRoot, ButtonTexture.OrangeWide, new ButtonConstructionElement[] { new IconElement(IconElement.IconType.NoWiFi) { scale = 0.13f } });
                                else
                                {
                                    if (iValue == ButtonMode.RequireEventUnlock)
                                        mActionButton = new GuiComplexButton(mRoot, ButtonTexture.OrangeWide, new ButtonConstructionElement[] { new TextElement(TextManager.GetText("Button_EVENT")) });
                                }
                            }
                        }
                    }
                }
            }
            mActionButton.soundClipOnRaycast = "GUI_Button_Close";
            // The new button may differ in size, so the layout is redone without resizing the
            // model.
            UpdateGuiPositions(mUpperViewportYBound, mLowerViewportYBound, false);
        }

        /// <summary>
        /// Tests the button in whatever mode it is in, not just Buy.
        /// </summary>
        public bool RaycastBuyButton(Ray iRay)
        {
            return mActionButton.Raycast(iRay);
        }

        /// <summary>
        /// Only in-app characters depend on store data; the InApp mode always rebuilds, so the new
        /// price appears.
        /// </summary>
        public void OnInAppProductsListUpdated(InAppProduct[] iProducts)
        {
            if (mActiveCharacterData.priceType != CharacterData.CharacterPriceType.InApp)
                return;

            SetButtonMode(GetAvatarStatus(mActiveCharacterData));
        }

        #endregion

        #region INNER_STRUCTURES

        private enum ButtonMode
        {
            None,
            Buy,
            Activate,
            Run,
            Castle,
            RequireConnection,
            InApp,
            RequireEventUnlock,
        }

        #endregion
    }

    #endregion

}
