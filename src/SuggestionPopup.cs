/*
 * Builds a popup that turns a price and a context into a header plus one row per suggestion
 * action, using SuggestionStrategy.CreateStrategy to decide the header text, the shown resources
 * and the actions. The constructor builds either a single-value header (any strategy type except
 * Resources) or a per-resource grid (Resources), then creates the rows through a factory that
 * picks a row class from the action's runtime type, and finally runs UpdateGuiPositions once.
 * Layout stacks everything downward from y = 0, then shifts it all up by half the accumulated
 * height and sizes the backplate to that height. Update forwards frame time to every row, and a
 * click on a row disables the popup and passes that row's action to the caller's handler.
 */
using System;
using System.Linq;
using UnityEngine;
using Assets.Scripts.Network;

public class SuggestionPopup : GuiPopup
{
    #region internal_classes
    /// <summary>
    /// Base row: a left-aligned description, a button on the right and a separator under the row,
    /// all parented to one root object so moving the root moves the whole row. Subclasses replace
    /// the protected parts after this constructor has run, which is why the fields are protected
    /// rather than private.
    /// </summary>
    private class SuggestingActionElement
    {
        protected GameObject mRoot;
        protected TextMeshShadow mDescriptionText;
        protected GuiComplexButton mComplexButton;
        protected GameObject mSeparator;

        /// <summary>
        /// Builds the default parts under a new root attached to iRoot. A SuggestionGoRun action
        /// gets a red button and every other action a green one. The separator starts hidden; the
        /// popup turns it on for every row except the last.
        /// </summary>
        public SuggestingActionElement(GameObject iRoot, SuggestionAction iSuggestionAction)
        {
            suggestionAction = iSuggestionAction;
            mRoot = new GameObject("Suggesting Action Root");
            mRoot.layer = Layer;
            mRoot.transform.parent = iRoot.transform;

            mDescriptionText = new TextMeshShadow(null);
            mDescriptionText.layer = Layer;
            mDescriptionText.parent = mRoot.transform;
            mDescriptionText.localScale = Vector3.one * 0.014f;
            mDescriptionText.anchor = TextAnchor.MiddleLeft;
            mDescriptionText.alignment = TextAlignment.Left;
            mDescriptionText.text = iSuggestionAction.text;

            ButtonTexture buttonType = iSuggestionAction is SuggestionGoRun ? ButtonTexture.Red : ButtonTexture.Green;
            // The button shows the action's actionText. Subclass constructors destroy this button
            // and build their own, so whatever is set here is only the fallback for plain rows.
            mComplexButton = new GuiComplexButton(mRoot, buttonType, 0.12f, new ButtonConstructionElement[] {new TextElement(iSuggestionAction.actionText) {scale = 0.0123f}}, 0.012f);

            mSeparator = ResourceUtils.AssemblePlaneGOFromTexture("Gui/Prorotype/Popup Gui/Suggestion_Separator", ResourceUtils.MaterialType.Gui, "Suggestion Separator");
            mSeparator.layer = Layer;
            mSeparator.transform.parent = mRoot.transform;
            mSeparator.transform.localScale = new Vector3(0.8f, 0.015f, 0.01f);
            enableSeparator = false;
        }

        /// <summary>
        /// Factory used by the popup for every action. The type checks run in order and the first
        /// match picks the row class; an action of any type not listed falls through to a plain
        /// base row.
        /// </summary>
        public static SuggestingActionElement Create(GameObject iRoot, SuggestionAction iSuggestionAction)
        {
            if (iSuggestionAction is SuggestionDebugResourceDisplay)
                return new SuggestingActionDebugResource(iRoot, iSuggestionAction as SuggestionDebugResourceDisplay);
            else if(iSuggestionAction is SuggestionBuyInApp)
                return new SuggestingActionInApp(iRoot, iSuggestionAction as SuggestionBuyInApp);
            else if (iSuggestionAction is SuggestionOpenChest)
                return new SuggestingActionChest(iRoot, iSuggestionAction as SuggestionOpenChest);
            else if (iSuggestionAction is SuggestionWatchRV)
                return new SuggestingActionWatchRV(iRoot, iSuggestionAction as SuggestionWatchRV);
            else if (iSuggestionAction is SuggestionLikeFacebook)
                return new SuggestingActionLikeFB(iRoot, iSuggestionAction as SuggestionLikeFacebook);
            else if (iSuggestionAction is SuggestionRateGame)
                return new SuggestingActionRateGame(iRoot, iSuggestionAction as SuggestionRateGame);
            else
                return new SuggestingActionElement(iRoot, iSuggestionAction);
        }

        /// <summary>
        /// Vertical slot of a row before popup scaling; the popup multiplies it by mScale when
        /// stacking rows, and the base layout puts the separator at -height * 0.5, that is -0.1 for
        /// the default 0.2.
        /// </summary>
        public virtual float height
        {
            get { return 0.2f; }

        }
        public SuggestionAction suggestionAction { get; private set; }
        /// <summary>
        /// Write-only switch for the separator object.
        /// </summary>
        public bool enableSeparator { set { mSeparator.SetActive(value); } }

        /// <summary>
        /// World position of the row root; the popup sets it after laying out the row's children in
        /// local space.
        /// </summary>
        public Vector3 position
        {
            get { return mRoot.transform.position; }
            set { mRoot.transform.position = value; }
        }

        /// <summary>
        /// Empty in the base; the chest and in-app rows override it to drive their timer and button
        /// animation, and the popup calls it on every row each frame.
        /// </summary>
        public virtual void Update(float iDeltaTime)
        {

        }

        /// <summary>
        /// Lays out children in row-local space for a given row width. With iWidth 0.84 the
        /// description's left anchor sits at x = -0.42, and the button's centre sits its own
        /// half-width in from x = 0.42 so its right edge meets the row edge.
        /// </summary>
        public virtual void UpdateGuiPosition(float iWidth)
        {
            mDescriptionText.localPosition = new Vector3(-iWidth * 0.5f, 0.0024f, -0.1f);
            mComplexButton.localPosition = new Vector3(iWidth * 0.5f - mComplexButton.bounds.extents.x, 0.0f, -0.1f);
            mSeparator.transform.localPosition = new Vector3(-0.1603f, -height * 0.5f, -0.1f);
        }

        /// <summary>
        /// Hit-test used by the popup's click handling; only the button counts, so clicks on the
        /// text or picture of a row do nothing.
        /// </summary>
        public bool Raycast(Ray iRay)
        {
            return mComplexButton.Raycast(iRay);
        }
    }

    /// <summary>
    /// Row offering a reward for watching a video: reward icon on the left, resource name above a
    /// yellow "x" amount in the middle, and a watch button on the right.
    /// </summary>
    private class SuggestingActionWatchRV : SuggestingActionElement
    {
        private SuggestionWatchRV mSuggestionAction;
        private TextMeshShadow mUpperDescriptionTextMesh;
        private GuiPriceElement mResourceIcon;

        public SuggestingActionWatchRV(GameObject iRoot, SuggestionWatchRV iSuggestionAction) : base(iRoot, iSuggestionAction)
        {
            mSuggestionAction = iSuggestionAction;
            // The base constructor already built a text button; it is destroyed before being
            // replaced so the root does not keep two buttons.
            if (mComplexButton != null)
                mComplexButton.Destroy();
            mComplexButton = new GuiComplexButton(mRoot, ButtonTexture.Green, 0.12f, new ButtonConstructionElement[] { new TextElement(TextManager.GetText("Button_WATCH")) { scale = 0.0123f }, new IconElement(IconElement.IconType.Movie) }, 0.012f);

            // Without a verified network the watch button is swapped once more for a button
            // showing only a no-WiFi icon.
            if(!NetworkController.isNetworkVerified)
            {
                if (mComplexButton != null)
                    mComplexButton.Destroy();
                mComplexButton = new GuiComplexButton(mRoot, ButtonTexture.Green, 0.12f, new ButtonConstructionElement[] { new IconElement(IconElement.IconType.NoWiFi) { scale = 0.11f } }, 0.012f);
            }

            // The price element is created with a value of 0 and scaled up to act as a reward
            // icon.
            mResourceIcon = new GuiPriceElement(mRoot, iSuggestionAction.reward.resourceType, 0, true);
            mResourceIcon.scale = 2.15f;

            mUpperDescriptionTextMesh = new TextMeshShadow(null);
            mUpperDescriptionTextMesh.layer = Layer;
            mUpperDescriptionTextMesh.parent = mRoot.transform;
            mUpperDescriptionTextMesh.localScale = new Vector3(0.01076973f, 0.01148812f, 0.01148812f) * 0.9f;
            mUpperDescriptionTextMesh.anchor = TextAnchor.LowerCenter;
            mUpperDescriptionTextMesh.alignment = TextAlignment.Center;
            // The resource name is looked up under the key "Resource_" followed by the reward's
            // resource type.
            mUpperDescriptionTextMesh.text = TextManager.GetText("Resource_" + iSuggestionAction.reward.resourceType);

            // The field now points at a new centred mesh in the reward font; the base-class
            // description mesh is not destroyed here and stays under the row root.
            mDescriptionText = new TextMeshShadow("Gui/Font/GOTHICB HiRes");
            mDescriptionText.layer = Layer;
            mDescriptionText.parent = mRoot.transform;
            mDescriptionText.color = new Color32(232, 224, 2, 255);
            mDescriptionText.localScale = Vector3.one * 0.0115f;
            mDescriptionText.alignment = TextAlignment.Center;
            mDescriptionText.anchor = TextAnchor.UpperCenter;
            // Amount line; a reward value of 50 shows as "x50".
            mDescriptionText.text = "x" + iSuggestionAction.reward.value;
        }

        /// <summary>
        /// Runs the base layout first, then overrides the two text positions: the resource name's
        /// lower edge and the amount's upper edge both anchor near the row centre, so the name sits
        /// above the amount.
        /// </summary>
        public override void UpdateGuiPosition(float iWidth)
        {
            base.UpdateGuiPosition(iWidth);

            if (mResourceIcon != null)
            {
                Vector2 resourceIconOffset = new Vector2(0.04f, 0.01f);
                // The icon's centre sits 0.04 in from the left edge of the row and 0.01 above its
                // middle.
                mResourceIcon.localPosition = new Vector3(-iWidth * 0.5f + resourceIconOffset.x, resourceIconOffset.y, -0.1f);
            }

            mUpperDescriptionTextMesh.localPosition = new Vector3(-0.015f, 0.018f, -0.1f);
            mDescriptionText.localPosition = new Vector3(-0.015f, 0.028f, -0.07f);
        }
    }

    /// <summary>
    /// Row offering a reward for a Facebook like; it is built and laid out the same way as the
    /// video row, with a like icon as the button content.
    /// </summary>
    private class SuggestingActionLikeFB : SuggestingActionElement
    {
        private SuggestionLikeFacebook mSuggestionAction;
        private TextMeshShadow mUpperDescriptionTextMesh;
        private GuiPriceElement mResourceIcon;

        public SuggestingActionLikeFB(GameObject iRoot, SuggestionLikeFacebook iSuggestionAction) : base(iRoot, iSuggestionAction)
        {
            mSuggestionAction = iSuggestionAction;
            if (mComplexButton != null)
                mComplexButton.Destroy();
            // allowRescale is turned off for the like icon so it keeps the given 0.11 scale inside
            // the button.
            mComplexButton = new GuiComplexButton(mRoot, ButtonTexture.Green, 0.12f, new ButtonConstructionElement[] { new IconElement(IconElement.IconType.FBLike) { allowRescale=false, scale = 0.11f } }, 0.012f);

            if (!NetworkController.isNetworkVerified)
            {
                if (mComplexButton != null)
                    mComplexButton.Destroy();
                // Without a verified network the like button is replaced by a no-WiFi icon button.
                mComplexButton = new GuiComplexButton(mRoot, ButtonTexture.Green, 0.12f, new ButtonConstructionElement[] { new IconElement(IconElement.IconType.NoWiFi) { scale = 0.11f } }, 0.012f);
            }

            mResourceIcon = new GuiPriceElement(mRoot, iSuggestionAction.reward.resourceType, 0, true);
            mResourceIcon.scale = 2.15f;

            mUpperDescriptionTextMesh = new TextMeshShadow(null);
            mUpperDescriptionTextMesh.layer = Layer;
            mUpperDescriptionTextMesh.parent = mRoot.transform;
            mUpperDescriptionTextMesh.localScale = new Vector3(0.01076973f, 0.01148812f, 0.01148812f) * 0.9f;
            mUpperDescriptionTextMesh.anchor = TextAnchor.LowerCenter;
            mUpperDescriptionTextMesh.alignment = TextAlignment.Center;
            // Resource name from the "Resource_" key of the reward type, shown above the amount.
            mUpperDescriptionTextMesh.text = TextManager.GetText("Resource_" + iSuggestionAction.reward.resourceType);

            mDescriptionText = new TextMeshShadow("Gui/Font/GOTHICB HiRes");
            mDescriptionText.layer = Layer;
            mDescriptionText.parent = mRoot.transform;
            mDescriptionText.color = new Color32(232, 224, 2, 255);
            mDescriptionText.localScale = Vector3.one * 0.0115f;
            mDescriptionText.alignment = TextAlignment.Center;
            mDescriptionText.anchor = TextAnchor.UpperCenter;
            // The amount reads "x" followed by the reward value.
            mDescriptionText.text = "x" + iSuggestionAction.reward.value;
        }

        /// <summary>
        /// Same layout as the video row: icon 0.04 in from the left edge, name above and amount
        /// below a point just left of centre.
        /// </summary>
        public override void UpdateGuiPosition(float iWidth)
        {
            base.UpdateGuiPosition(iWidth);

            if (mResourceIcon != null)
            {
                Vector2 resourceIconOffset = new Vector2(0.04f, 0.01f);
                mResourceIcon.localPosition = new Vector3(-iWidth * 0.5f + resourceIconOffset.x, resourceIconOffset.y, -0.1f);
            }

            mUpperDescriptionTextMesh.localPosition = new Vector3(-0.015f, 0.018f, -0.1f);
            mDescriptionText.localPosition = new Vector3(-0.015f, 0.028f, -0.07f);
        }
    }

    /// <summary>
    /// Row offering a reward for rating the game; it matches the video and like rows except for the
    /// rate icon on its button.
    /// </summary>
    private class SuggestingActionRateGame : SuggestingActionElement
    {
        private SuggestionRateGame mSuggestionAction;
        private TextMeshShadow mUpperDescriptionTextMesh;
        private GuiPriceElement mResourceIcon;

        public SuggestingActionRateGame(GameObject iRoot, SuggestionRateGame iSuggestionAction) : base(iRoot, iSuggestionAction)
        {
            mSuggestionAction = iSuggestionAction;
            if (mComplexButton != null)
                mComplexButton.Destroy();
            // The rate icon also has rescaling turned off and a fixed scale of 0.11.
            mComplexButton = new GuiComplexButton(mRoot, ButtonTexture.Green, 0.12f, new ButtonConstructionElement[] { new IconElement(IconElement.IconType.GameRate) { allowRescale = false, scale = 0.11f} }, 0.012f);

            if (!NetworkController.isNetworkVerified)
            {
                if (mComplexButton != null)
                    mComplexButton.Destroy();
                // Without a verified network the button shows only a no-WiFi icon.
                mComplexButton = new GuiComplexButton(mRoot, ButtonTexture.Green, 0.12f, new ButtonConstructionElement[] { new IconElement(IconElement.IconType.NoWiFi) { scale = 0.11f } }, 0.012f);
            }

            mResourceIcon = new GuiPriceElement(mRoot, iSuggestionAction.reward.resourceType, 0, true);
            mResourceIcon.scale = 2.15f;

            mUpperDescriptionTextMesh = new TextMeshShadow(null);
            mUpperDescriptionTextMesh.layer = Layer;
            mUpperDescriptionTextMesh.parent = mRoot.transform;
            mUpperDescriptionTextMesh.localScale = new Vector3(0.01076973f, 0.01148812f, 0.01148812f) * 0.9f;
            mUpperDescriptionTextMesh.anchor = TextAnchor.LowerCenter;
            mUpperDescriptionTextMesh.alignment = TextAlignment.Center;
            // Upper line: localised resource name for the reward type.
            mUpperDescriptionTextMesh.text = TextManager.GetText("Resource_" + iSuggestionAction.reward.resourceType);

            mDescriptionText = new TextMeshShadow("Gui/Font/GOTHICB HiRes");
            mDescriptionText.layer = Layer;
            mDescriptionText.parent = mRoot.transform;
            mDescriptionText.color = new Color32(232, 224, 2, 255);
            mDescriptionText.localScale = Vector3.one * 0.0115f;
            mDescriptionText.alignment = TextAlignment.Center;
            mDescriptionText.anchor = TextAnchor.UpperCenter;
            // Lower line: "x" plus the reward amount.
            mDescriptionText.text = "x" + iSuggestionAction.reward.value;
        }

        /// <summary>
        /// Places the reward icon and the two text lines the same way as the other reward rows.
        /// </summary>
        public override void UpdateGuiPosition(float iWidth)
        {
            base.UpdateGuiPosition(iWidth);

            if(mResourceIcon != null)
            {
                Vector2 resourceIconOffset = new Vector2(0.04f, 0.01f);
                mResourceIcon.localPosition = new Vector3(-iWidth * 0.5f + resourceIconOffset.x, resourceIconOffset.y, -0.1f);
            }

            mUpperDescriptionTextMesh.localPosition = new Vector3(-0.015f, 0.018f, -0.1f);
            mDescriptionText.localPosition = new Vector3(-0.015f, 0.028f, -0.07f);
        }
    }

    /// <summary>
    /// Row offering an in-app product: product picture on the left, product name above a yellow "x"
    /// amount, and a buy button that can carry a best-offer or best-value style.
    /// </summary>
    private class SuggestingActionInApp : SuggestingActionElement
    {
        private GameObject mInAppPicture;
        private TextMeshShadow mUpperDescriptionTextMesh;

        /// <summary>
        /// True only while mComplexButton was built by the best-offer branch; Update relies on it
        /// before casting the button.
        /// </summary>
        private bool isBestOffer;

        public SuggestingActionInApp(GameObject iRoot, SuggestionBuyInApp iSuggestionAction) : base(iRoot, iSuggestionAction)
        {
            // Picture path comes from the product. The helper scales it by 0.25, and chest
            // products are scaled a further 0.9, giving 0.225 overall, the same factor the chest
            // row uses.
            mInAppPicture = LoadGemInAppTexture(mRoot, ResourceUtils.GetInAppAssociatedTexturePath(iSuggestionAction.product));
            if (iSuggestionAction.product.inAppType == InAppProduct.InAppType.Chest)
            {
                mInAppPicture.transform.localScale *= 0.9f;
            }
            // For any best-offer property other than None, the default button is destroyed and a
            // styled button with the same action text is built in its place.
            if (iSuggestionAction.bestOffer != ShopWindow.GemInAppItem.BestOfferProp.None)
            {
                if (mComplexButton != null)
                    mComplexButton.Destroy();

                isBestOffer = true;
                if (iSuggestionAction.bestOffer == ShopWindow.GemInAppItem.BestOfferProp.BestOffer)
                    mComplexButton = new GuiBestOfferButton(mRoot, ButtonTexture.Green, 0.12f, new ButtonConstructionElement[] { new TextElement(iSuggestionAction.actionText) { scale = 0.0123f } });
                else if (iSuggestionAction.bestOffer == ShopWindow.GemInAppItem.BestOfferProp.BestValue)
                    mComplexButton = new GuiBestValueButton(mRoot, ButtonTexture.Green, 0.12f, new ButtonConstructionElement[] { new TextElement(iSuggestionAction.actionText) { scale = 0.0123f } });
            }

            // With the in-app system not connected the button becomes a no-WiFi icon, and
            // isBestOffer is reset so Update never casts this plain button to GuiBestOfferButton.
            if (!ShopManager.isInAppSystemConnected)
            {
                if (mComplexButton != null)
                    mComplexButton.Destroy();

                isBestOffer = false;
                mComplexButton = new GuiComplexButton(mRoot, ButtonTexture.Green, 0.12f, new ButtonConstructionElement[] { new IconElement(IconElement.IconType.NoWiFi) { scale = 0.11f } }, 0.012f);
            }

            // The base description mesh stays under the row root, so its text is blanked before
            // the field is pointed at the new amount mesh below.
            mDescriptionText.text = string.Empty;

            mUpperDescriptionTextMesh = new TextMeshShadow(null);
            mUpperDescriptionTextMesh.layer = Layer;
            mUpperDescriptionTextMesh.parent = mRoot.transform;
            mUpperDescriptionTextMesh.localScale = new Vector3(0.01076973f, 0.01148812f, 0.01148812f) * 0.9f;
            mUpperDescriptionTextMesh.anchor = TextAnchor.LowerCenter;
            mUpperDescriptionTextMesh.alignment = TextAlignment.Center;
            // Upper line shows the product's own name rather than a localised resource name.
            mUpperDescriptionTextMesh.text = iSuggestionAction.product.name;

            mDescriptionText = new TextMeshShadow("Gui/Font/GOTHICB HiRes");
            mDescriptionText.layer = Layer;
            mDescriptionText.parent = mRoot.transform;
            mDescriptionText.color = new Color32(232, 224, 2, 255);
            mDescriptionText.localScale = Vector3.one * 0.0115f;
            mDescriptionText.alignment = TextAlignment.Center;
            mDescriptionText.anchor = TextAnchor.UpperCenter;
            // Lower line: "x" followed by the product's inAppValue.
            mDescriptionText.text = "x" + iSuggestionAction.product.inAppValue;
        }

        /// <summary>
        /// Runs the base update, then advances the best-offer button animation by the frame time
        /// while a styled button is active.
        /// </summary>
        public override void Update(float iDeltaTime)
        {
            base.Update(iDeltaTime);
            if (isBestOffer)
                ((GuiBestOfferButton)mComplexButton).UpdateBestOfferAnimation(iDeltaTime);
        }

        /// <summary>
        /// Builds a GUI-material plane from the texture path, attaches it to iRoot on the popup
        /// layer and scales it to a quarter of its built size.
        /// </summary>
        private GameObject LoadGemInAppTexture(GameObject iRoot, string iTexturePath)
        {
            GameObject chestPictureGameObject = ResourceUtils.AssemblePlaneGOFromTexture(iTexturePath, ResourceUtils.MaterialType.Gui, "Chest Picture");

            chestPictureGameObject.transform.parent = iRoot.transform;
            chestPictureGameObject.layer = Layer;
            chestPictureGameObject.transform.localScale *= 0.25f;

            return chestPictureGameObject;
        }

        /// <summary>
        /// Base layout first; the picture and the two text lines are then placed over it.
        /// </summary>
        public override void UpdateGuiPosition(float iWidth)
        {
            base.UpdateGuiPosition(iWidth);

            if(mInAppPicture != null)
            {
                // The picture is placed at a fixed offset of 0.1 from the left edge of the row.
                Vector2 inAppPictureOffset = new Vector2(0.1f, 0.0f);
                mInAppPicture.transform.localPosition = new Vector3(-iWidth * 0.5f + inAppPictureOffset.x, inAppPictureOffset.y, -0.1f);
            }
            
            // Text anchors sit slightly left of the row centre, the name's lower edge at y 0.018
            // and the amount's upper edge at y 0.028.
            mUpperDescriptionTextMesh.localPosition = new Vector3(-0.015f, 0.018f, -0.1f);
            mDescriptionText.localPosition = new Vector3(-0.015f, 0.028f, -0.07f);
        }
    }

    /// <summary>
    /// Row offering a chest: chest picture on the left, a large title in the middle and the button
    /// on the right. A wood chest also gets a recharge timer that takes the button's place while
    /// the free chest is unavailable.
    /// </summary>
    private class SuggestingActionChest : SuggestingActionElement
    {
        #region internal_members
        private readonly SuggestionOpenChest mSuggestionAction;
        private GameObject mInAppPicture;
        private TextMesh mChestText;
        /// <summary>
        /// Set only for wood chests; Update reads it to switch between button and timer.
        /// </summary>
        private bool isFreeChest;
        private GuiTimer mFreeChestTimer;
        #endregion

        public SuggestingActionChest(GameObject iRoot, SuggestionOpenChest iSuggestionAction) : base(iRoot, iSuggestionAction)
        {
            mSuggestionAction = iSuggestionAction;

            // Picture path is chosen by chest type and loaded in colour; the grayscale option of
            // the loader is not used here.
            mInAppPicture = LoadChestTexture(mRoot, GetAssociatedChestTexture(iSuggestionAction.type), false);

            string upperText, lowerText;
            // Only the upper text key is used for the visible title.
            GetAssociatedChestTextKey(iSuggestionAction.type, out upperText, out lowerText);

            // The base description mesh is destroyed; the chest title below replaces it.
            if(mDescriptionText != null)
                mDescriptionText.Destroy();

            // The title is wrapped in a rich-text size tag so it renders at size 48 inside a mesh
            // scaled to 0.012.
            string text = "<size=48>" + TextManager.GetText(upperText) + "</size>";
            mChestText = ResourceUtils.CreateTextMesh("Gui/Font/GOTHICB");
            mChestText.gameObject.layer = Layer;
            mChestText.transform.parent = mRoot.transform;
            mChestText.transform.localScale = new Vector3(0.012f, 0.012f, 0.012f);
            mChestText.alignment = TextAlignment.Center;
            mChestText.lineSpacing = 0.85f;
            mChestText.anchor = TextAnchor.MiddleCenter;
            mChestText.text = text;

            // Only a wood chest gets the timer, with a localised label from
            // "Button_ChestTimerText".
            if (iSuggestionAction.type == ChestType.Wood)
            {
                isFreeChest = true;
                mFreeChestTimer = new GuiTimer(mRoot);
                mFreeChestTimer.supplementaryText = TextManager.GetText("Button_ChestTimerText");
            }

            // Running one update with zero time sets the initial visibility of timer and button
            // before the row is first drawn.
            Update(0);
        }

        /// <summary>
        /// Builds the chest picture plane, optionally with the grayscale GUI material, parents it
        /// to iRoot on the popup layer and scales it to 0.225 of its built size.
        /// </summary>
        private GameObject LoadChestTexture(GameObject iRoot, string iTexturePath, bool iGrayscale)
        {
            ResourceUtils.MaterialType materialType = iGrayscale ? ResourceUtils.MaterialType.GuiGrayScale : ResourceUtils.MaterialType.Gui;
            GameObject chestPictureGameObject = ResourceUtils.AssemblePlaneGOFromTexture(iTexturePath, materialType, "Chest Picture");

            chestPictureGameObject.transform.parent = iRoot.transform;
            chestPictureGameObject.layer = Layer;
            chestPictureGameObject.transform.localScale *= 0.225f;

            return chestPictureGameObject;
        }

        /// <summary>
        /// Base layout, then the picture 0.1 in from the left edge and the title just left of the
        /// row centre.
        /// </summary>
        public override void UpdateGuiPosition(float iWidth)
        {
            base.UpdateGuiPosition(iWidth);

            if(mInAppPicture != null)
            {
                Vector2 inAppPictureOffset = new Vector2(0.1f, 0.0f);
                mInAppPicture.transform.localPosition = new Vector3(-iWidth * 0.5f + inAppPictureOffset.x, inAppPictureOffset.y, -0.1f);
            }

            mChestText.transform.localPosition = new Vector3(-0.015f, 0.005f, -0.07f);

            // The timer is placed at the button's local position so the two share one slot; Update
            // shows only one of them at a time.
            if (mFreeChestTimer != null)
                mFreeChestTimer.localPosition = mComplexButton.localPosition;
        }

        /// <summary>
        /// For a wood chest, polls ShopManager each frame: while the free chest is available the
        /// button shows and the timer hides; otherwise the button hides and the timer shows the
        /// remaining recharge time.
        /// </summary>
        public override void Update(float iDeltaTime)
        {
            base.Update(iDeltaTime);
            if(isFreeChest)
            {
                if (ShopManager.freeChestAvailable)
                {
                    mFreeChestTimer.enabled = false;
                    mComplexButton.enabled = true;
                }
                else
                {
                    mComplexButton.enabled = false;
                    mFreeChestTimer.enabled = true;
                    mFreeChestTimer.displayedTimeSpan = ShopManager.freeChestRechargeTimeLeft;
                }
            }
        }

        /// <summary>
        /// Maps the chest type to its texture path; any type other than wood, silver or gold gets
        /// an empty string.
        /// </summary>
        private string GetAssociatedChestTexture(ChestType iChestType)
        {
            switch (iChestType)
            {
                case ChestType.Wood:
                    return "Gui/Prorotype/Shop Gui/Chest_Wood";
                case ChestType.Silver:
                    return "Gui/Prorotype/Shop Gui/Chest_Iron";
                case ChestType.Gold:
                    return "Gui/Prorotype/Shop Gui/Chest_Gold";
                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// Maps the chest type to its upper and lower localisation keys; both out values are empty
        /// strings for any other type, so every path assigns them.
        /// </summary>
        private void GetAssociatedChestTextKey(ChestType iChestType, out string outUpperTextKey, out string outLowerTextKey)
        {
            switch(iChestType)
            {
                case ChestType.Wood:
                    outUpperTextKey = "ShopWindow_ChestWood_UpperText";
                    outLowerTextKey = "ShopWindow_ChestWood_LowerText";
                    break;
                case ChestType.Silver:
                    outUpperTextKey = "ShopWindow_ChestSilver_UpperText";
                    outLowerTextKey = "ShopWindow_ChestSilver_LowerText";
                    break;
                case ChestType.Gold:
                    outUpperTextKey = "ShopWindow_ChestGold_UpperText";
                    outLowerTextKey = "ShopWindow_ChestGold_LowerText";
                    break;
                default:
                    outUpperTextKey = String.Empty;
                    outLowerTextKey = String.Empty;
                    break;
            }
        }
    }

    /// <summary>
    /// Row that lays out, from left to right, a resource icon, the amount the player has, the
    /// amount shown as insufficient and a "Last Run" field with the fixed text "None", using the
    /// base button disabled.
    /// </summary>
    private class SuggestingActionDebugResource : SuggestingActionElement
    {
        private GuiPriceIcon mIcon;
        private TextMeshShadow mCurrentResText;
        private TextMeshShadow mRequiedResText;
        private TextMeshShadow mLastSessionResText;

        public SuggestingActionDebugResource(GameObject iRoot, SuggestionDebugResourceDisplay iSuggestionAction) : base(iRoot, iSuggestionAction)
        {
            // Current-amount text, tinted green.
            mCurrentResText = new TextMeshShadow(null);
            mCurrentResText.layer = Layer;
            mCurrentResText.parent = mRoot.transform;
            mCurrentResText.localScale = Vector3.one * 0.011f;
            mCurrentResText.anchor = TextAnchor.MiddleLeft;
            mCurrentResText.alignment = TextAlignment.Left;
            mCurrentResText.color = new Color32(200, 255, 200, 255);
            int resValue;
            PlayerProfile profile = ProfileManager.profile;
            // Reads the player's current amount of the action's resource type from the profile; a
            // type not listed here throws ArgumentOutOfRangeException and the row is never built.
            switch (iSuggestionAction.mResource.resourceType)
            {
                case Resource.Coins:
                    resValue = profile.coins;
                    break;
                case Resource.Gems:
                    resValue = profile.gems;
                    break;
                case Resource.Keys:
                    resValue = profile.keys;
                    break;
                case Resource.Magnet:
                    resValue = profile.resourcesMagnet;
                    break;
                case Resource.PotionEnchanter:
                    resValue = profile.resourcesPotionEnchanter;
                    break;
                case Resource.Shield:
                    resValue = profile.resourcesShield;
                    break;
                case Resource.ScoreBoost:
                    resValue = profile.resourcesScoreBoost;
                    break;
                case Resource.Eye:
                    resValue = profile.resourcesEye;
                    break;
                case Resource.Brain:
                    resValue = profile.resourcesBrain;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            mCurrentResText.text = "Avalible:\n" + resValue;

            // Text showing the action's resource value as the insufficient amount, tinted red.
            mRequiedResText = new TextMeshShadow(null);
            mRequiedResText.layer = Layer;
            mRequiedResText.parent = mRoot.transform;
            mRequiedResText.localScale = Vector3.one * 0.011f;
            mRequiedResText.anchor = TextAnchor.MiddleLeft;
            mRequiedResText.alignment = TextAlignment.Left;
            mRequiedResText.text = "Insufficient:\n" + iSuggestionAction.mResource.value;
            mRequiedResText.color = new Color32(255, 200, 200, 255);

            // Last-run text, tinted blue; its value is always the literal "None".
            mLastSessionResText = new TextMeshShadow(null);
            mLastSessionResText.layer = Layer;
            mLastSessionResText.parent = mRoot.transform;
            mLastSessionResText.localScale = Vector3.one * 0.011f;
            mLastSessionResText.anchor = TextAnchor.MiddleLeft;
            mLastSessionResText.alignment = TextAlignment.Left;
            mLastSessionResText.color = new Color32(200, 200, 255, 255);
            string lastSessionResource = "Last Run:\n";
            lastSessionResource += "None";
            mLastSessionResText.text = lastSessionResource;

            // Icon for the resource type and value, shown in its unavailable style.
            mIcon = new GuiPriceIcon(mRoot, iSuggestionAction.mResource.resourceType, iSuggestionAction.mResource.value, 0.12f);
            mIcon.displayedAsUnavailable = true;

            mComplexButton.enabled = false;
        }

        /// <summary>
        /// Flows the blocks left to right from the row's left edge. The icon centre is its
        /// half-width in from the edge; every later block starts 0.07 past the previous one's right
        /// side, and the texts, anchored MiddleLeft, advance by their full width.
        /// </summary>
        public override void UpdateGuiPosition(float iWidth)
        {
            base.UpdateGuiPosition(iWidth);

            float horzOffset = 0.07f;
            float left = -iWidth * 0.5f + mIcon.bounds.extents.x;
            mIcon.localPosition = new Vector3(left, 0.0024f, -0.1f);
            left += horzOffset + mIcon.bounds.extents.x;

            mCurrentResText.localPosition = new Vector3(left, 0.0024f, -0.1f);
            left += horzOffset + mCurrentResText.bounds.size.x;

            mRequiedResText.localPosition = new Vector3(left, 0.0024f, -0.1f);
            left += horzOffset + mRequiedResText.bounds.size.x;

            mLastSessionResText.localPosition = new Vector3(left, 0.0024f, -0.1f);
            left += horzOffset + mLastSessionResText.bounds.size.x;
        }
    }
    #endregion

    /// <summary>
    /// Passed with the price to SuggestionStrategy.CreateStrategy; the popup does not branch on it
    /// itself.
    /// </summary>
    public enum Context
    {
        Generic = 0,
        InRun,
        ChestGold,
		Resurrection
    }

    /// <summary>
    /// Callback that receives the chosen action after the popup disables itself.
    /// </summary>
    public delegate void ProcessActionHandler(SuggestionAction iSuggestionAction);
    private readonly ProcessActionHandler mActionHandler;

    private TextMeshShadow mHeaderText;

    private TextMeshShadow mRequiredText;
    private TextMeshShadow mValueText;
    /// <summary>
    /// Icons for the resources of the strategy; every entry is shown in its unavailable style. The
    /// layout code reads index 0, so at least one resource is needed.
    /// </summary>
    private GuiPriceIcon[] mPriceIcons;

    /// <summary>
    /// Resource-header value texts, one per price icon and at the same index; left null for other
    /// strategy types.
    /// </summary>
    private TextMeshShadow[] mResourceValues;

    /// <summary>
    /// Rows in the order the strategy lists its actions; row index decides vertical order and which
    /// rows get a separator.
    /// </summary>
    private SuggestingActionElement[] mSuggestingActionElements;

    /// <summary>
    /// Chooses which header is built and laid out: the resource grid for Resources, the
    /// single-value header for every other type.
    /// </summary>
    private SuggestionStrategy.StrategyType mActiveSuggestionType;

    /// <summary>
    /// Builds the background and close button first, then asks for a strategy. If none can be made
    /// it logs, disables the popup and returns early, leaving header, icons and rows null and
    /// skipping layout.
    /// </summary>
    public SuggestionPopup(Camera iGuiCamera, CastleManager.Price iPrice, ProcessActionHandler iActionHandler, Context iContext) : base(iGuiCamera) 
    {
        mActionHandler = iActionHandler;

        CreateBackground();
        CreateCloseButton();

        SuggestionStrategy suggestionStrategy = SuggestionStrategy.CreateStrategy(iPrice, iContext);
        if (suggestionStrategy == null)
        {
            Debug.LogError("Unable to create suggestion");
            Disable();
            return;
        }

        mActiveSuggestionType = suggestionStrategy.type;

        mHeaderText = new TextMeshShadow("Gui/Font/GOTHICB HiRes");
        mHeaderText.layer = Layer;
        mHeaderText.parent = mRoot.transform;
        mHeaderText.localScale = Vector3.one * 0.013f;
        mHeaderText.anchor = TextAnchor.MiddleCenter;
        mHeaderText.text = suggestionStrategy.description;

        if (mActiveSuggestionType != SuggestionStrategy.StrategyType.Resources)
        {
            ConstructCoinsHeader(suggestionStrategy);
        }
        else if (mActiveSuggestionType == SuggestionStrategy.StrategyType.Resources)
        {
            ConstructResourceHeader(suggestionStrategy, iPrice);
        }

        // One row per action, built through the factory.
        mSuggestingActionElements = suggestionStrategy.suggestionActions.Select(_item => SuggestingActionElement.Create(mRoot, _item)).ToArray();
        // Turns on the separator of every row but the last; with three rows, rows 0 and 1 get one.
        for (int i = 0; i < mSuggestingActionElements.Length - 1; i++)
            mSuggestingActionElements[i].enableSeparator = true;

        // Plays the popup sound once all parts exist, then lays them out.
        SoundSystem.PlayAudioClipGroup("GUI_Suggestion");

        UpdateGuiPositions();
    }

    /// <summary>
    /// Builds one unavailable-style icon per strategy resource and a matching value text showing
    /// the player's available amount over the missing amount.
    /// </summary>
    private void ConstructResourceHeader(SuggestionStrategy iStrategy, CastleManager.Price iPrice)
    {
        mPriceIcons = iStrategy.priceResources.Select(_item => new GuiPriceIcon(mRoot, _item.resourceType, 0, 0.175f)).ToArray();
        foreach (GuiPriceIcon icon in mPriceIcons)
            icon.displayedAsUnavailable = true;

        mResourceValues = new TextMeshShadow[mPriceIcons.Length];

        CastleManager.PriceConstructor[] resourcesArray = iStrategy.priceResources.ToArray();
        // The price is broken into per-resource entries so each strategy resource can find its own
        // missing amount.
        CastleManager.PriceConstructor[] priceConstructorResources = iPrice.DeconstructToArray();
        for (int i = 0; i < resourcesArray.Length; i++)
        {
            int currentResource = ShopManager.GerAvailableResourceValue(resourcesArray[i].resourceType);

            int recourceLack = 0;
            // The first price entry with the same resource type supplies the missing amount; with
            // no match it stays 0, showing e.g. "2/0".
            CastleManager.PriceConstructor priceConstructor = priceConstructorResources.FirstOrDefault(_item => _item.resourceType == resourcesArray[i].resourceType);
            if (priceConstructor != null)
                recourceLack = priceConstructor.value;

            TextMeshShadow resText = new TextMeshShadow("Gui/Font/GOTHICB HiRes");
            resText.layer = Layer;
            resText.parent = mRoot.transform;
            resText.localScale = Vector3.one * 0.012f;
            resText.anchor = TextAnchor.MiddleCenter;
            resText.color = new Color32(210, 029, 031, 255);
            // With 2 available and 5 missing the text reads "2/5".
            resText.text = currentResource + "/" + recourceLack;

            mResourceValues[i] = resText;
        }
    }

    /// <summary>
    /// Builds a small "required" label, a larger yellow amount and a small unavailable-style icon
    /// per strategy resource.
    /// </summary>
    private void ConstructCoinsHeader(SuggestionStrategy iStrategy)
    {
        mRequiredText = new TextMeshShadow("Gui/Font/GOTHICB HiRes");
        mRequiredText.layer = Layer;
        mRequiredText.parent = mRoot.transform;
        mRequiredText.localScale = Vector3.one * 0.01f;
        mRequiredText.anchor = TextAnchor.LowerLeft;
        mRequiredText.alignment = TextAlignment.Left;
        mRequiredText.text = TextManager.GetText("Popup_Suggestion_Header_Required");

        mValueText = new TextMeshShadow("Gui/Font/GOTHICB HiRes");
        mValueText.layer = Layer;
        mValueText.parent = mRoot.transform;
        mValueText.localScale = Vector3.one * 0.014f;
        mValueText.anchor = TextAnchor.LowerLeft;
        mValueText.color = new Color32(251, 212, 076, 255);
        mValueText.alignment = TextAlignment.Center;

        CastleManager.PriceConstructor recourceLack = null;

        // Picks the strategy resource whose type matches the strategy type (coins, gems or keys).
        // For any other type, or when no entry matches, the amount text is left unset.
        if (iStrategy.type == SuggestionStrategy.StrategyType.Coins)
            recourceLack = iStrategy.priceResources.FirstOrDefault(_item => _item.resourceType == Resource.Coins);
        else if (iStrategy.type == SuggestionStrategy.StrategyType.Gems)
            recourceLack = iStrategy.priceResources.FirstOrDefault(_item => _item.resourceType == Resource.Gems);
        else if (iStrategy.type == SuggestionStrategy.StrategyType.Keys)
            recourceLack = iStrategy.priceResources.FirstOrDefault(_item => _item.resourceType == Resource.Keys);

        if (recourceLack != null)
            mValueText.text = recourceLack.value.ToString();

        mPriceIcons = iStrategy.priceResources.Select(_item => new GuiPriceIcon(mRoot, _item.resourceType, 0, 0.08f)).ToArray();
        foreach (GuiPriceIcon icon in mPriceIcons)
            icon.displayedAsUnavailable = true;
    }
	
    #region GuiPopup
    /// <summary>
    /// Popup name reported to the GuiPopup base.
    /// </summary>
    protected override string popupName { get { return "Suggestions"; } }

    /// <summary>
    /// Runs the base update, then forwards the frame time to every row; the null check covers a
    /// popup that bailed out in its constructor.
    /// </summary>
    public override void Update(float iDeltaTime)
    {
        base.Update(iDeltaTime);

        if (mSuggestingActionElements != null)
            foreach (SuggestingActionElement element in mSuggestingActionElements)
                element.Update(iDeltaTime);
    }

    /// <summary>
    /// Stacks the popup top-down from y = 0 in a running offset appShifter, then moves everything
    /// up by half the total height and sizes the backplate. With mScale 1, a coins header and two
    /// default rows the offset goes 0, -0.1, -0.31 after the header, -0.39 after the gap, -0.59 and
    /// -0.79 after the rows and -0.815 at the end, so every part is moved up by 0.4075.
    /// </summary>
    public override void UpdateGuiPositions()
    {
        base.UpdateGuiPositions();

        // Viewport corners at depth 0 give the full visible width, used as the popup width.
        Vector3 bottomLeft = mGuiCamera.ViewportToWorldPoint(new Vector3(0.0f, 0.0f, 0.0f));
        Vector3 topRight = mGuiCamera.ViewportToWorldPoint(new Vector3(1.0f, 1.0f, 0.0f));
        float popupWidth = Mathf.Abs(bottomLeft.x - topRight.x);
        float appShifter = 0;
        Vector3 commonInterval = new Vector3(-0.02f, -0.03f, 0.0f) * mScale;
        // Top-right corner: the button is pulled in by its own extents so it stays inside the
        // popup, plus a small margin scaled by mScale.
        mCloseButton.position = new Vector3(popupWidth * 0.5f, appShifter, -0.6f)
            - new Vector3(mCloseButton.bounds.extents.x, mCloseButton.bounds.extents.y, 0.0f)
            + commonInterval;
        appShifter -= 0.1f * mScale;

        //Update concete suggestion
        if (mActiveSuggestionType != SuggestionStrategy.StrategyType.Resources)
        {
            // The header method returns an absolute y position and it is added to the current
            // offset; from -0.1 the coins header returns -0.21, so appShifter becomes -0.31.
            appShifter += UpdateCoinsHeaderGui(appShifter);
        }
        else if (mActiveSuggestionType == SuggestionStrategy.StrategyType.Resources)
        {
            appShifter += UpdateResourceHeaderGui(appShifter);
        }

        if (mSuggestingActionElements != null && mSuggestingActionElements.Length > 0)
            appShifter -= 0.08f * mScale;

        // Each row moves down half its scaled height, is centred there, then moves down the other
        // half. Rows are laid out 0.16 narrower than the popup, leaving 0.08 of margin on each
        // side.
        foreach (SuggestingActionElement element in mSuggestingActionElements)
        {
            appShifter -= element.height * 0.5f * mScale;
            element.UpdateGuiPosition(popupWidth - 0.16f);
            element.position = new Vector3(0.0f, appShifter, -0.6f);
            appShifter -= element.height * 0.5f * mScale;
        }

        appShifter -= 0.025f * mScale;

        // Half the total height, applied to every placed part, centres the stack around y = 0.
        Vector3 baseShift = new Vector3(0.0f, -appShifter * 0.5f, 0.0f);
        mCloseButton.position += baseShift;
        mHeaderText.position += baseShift;
        if (mRequiredText != null) mRequiredText.position += baseShift;
        if (mValueText != null) mValueText.position += baseShift;
        if (mResourceValues != null) foreach (TextMeshShadow res in mResourceValues) res.position += baseShift;
        foreach (GuiPriceIcon icon in mPriceIcons) icon.position += baseShift;
        foreach (SuggestingActionElement element in mSuggestingActionElements) element.position += baseShift;

        // Backplate size uses the full width and the total stacked height; its position is half
        // that size, pushed back to z -0.5 behind the parts at -0.6, and the mesh is rebuilt for
        // the new size.
        Vector2 backplateSize = new Vector2(popupWidth, -appShifter);
        mBackplate.transform.position = (Vector3)(backplateSize * 0.5f);
        mBackplate.transform.position += new Vector3(0.0f, 0.0f, -0.5f);
        mBackplateMeshFilter.mesh = GenerateBackplateMesh(backplateSize);
    }

    /// <summary>
    /// Puts the header text at iYPosition, then a row of icons spaced 0.3 apart and centred on x =
    /// 0, each with its value text under it. With three icons barWidth is 0.6, so icon centres land
    /// at x -0.295, 0.005 and 0.305. All icons use the sizes of icon 0 and value text 0.
    /// </summary>
    private float UpdateResourceHeaderGui(float iYPosition)
    {
        mHeaderText.position = new Vector3(0, iYPosition, -0.6f);
        iYPosition -= 0.2f * mScale;

        float horzOffset = 0.3f;
        float barWidth;
        if (mPriceIcons.Length > 1)
            barWidth = horzOffset * (mPriceIcons.Length - 1);
        else
            barWidth = 0;

        float left = -barWidth * 0.5f - mPriceIcons[0].bounds.extents.x;
        float iconTop = iYPosition - 0.1f;
        float gameObjectYPosition = -0.6f;
        for (int i = 0; i < mPriceIcons.Length; i++)
        {
            mPriceIcons[i].position = new Vector3(left + mPriceIcons[0].bounds.extents.x + 0.005f, iconTop + mPriceIcons[0].bounds.extents.y + 0.006f, gameObjectYPosition);
            mResourceValues[i].position = new Vector3(left + mPriceIcons[0].bounds.extents.x + 0.005f, iconTop - mResourceValues[0].bounds.extents.y, gameObjectYPosition);
            left += horzOffset;
        }

        // Returns the y position below the header: the start minus 0.3 * mScale.
        iYPosition -= 0.1f * mScale;
        return iYPosition;
    }

    /// <summary>
    /// Puts the header text at iYPosition and lays out a centred line made of the price icons, the
    /// amount and the required label, separated by 0.03. The centring width is the sum of all icon
    /// widths, both text widths and two gaps.
    /// </summary>
    private float UpdateCoinsHeaderGui(float iYPosition)
    {
        mHeaderText.position = new Vector3(0, iYPosition, -0.6f);
        iYPosition -= 0.085f * mScale;

        float horzOffset = 0.03f;
        float barWidth = mPriceIcons.Sum(_item => _item.bounds.size.x);
        barWidth += mRequiredText.bounds.size.x;
        barWidth += mValueText.bounds.size.x;
        barWidth += horzOffset * 2;

        float left = -barWidth * 0.5f - 0.005f;
        float iconTop = iYPosition - 0.1f;
        float gameObjectYPosition = -0.6f;
        // Each icon is placed at the same spot, the line's left end plus icon 0's half-width.
        for (int i = 0; i < mPriceIcons.Length; i++)
        {
            mPriceIcons[i].position = new Vector3(left + mPriceIcons[0].bounds.extents.x + 0.005f, iconTop + mPriceIcons[0].bounds.extents.y + 0.006f, gameObjectYPosition);
        }

        // The amount follows one icon width after the icons, and the required label follows the
        // amount.
        left += mPriceIcons[0].bounds.size.x + horzOffset;
        mValueText.position = new Vector3(left, iconTop - 0.005f, gameObjectYPosition);
        left += mValueText.bounds.size.x + horzOffset;
        mRequiredText.position = new Vector3(left, iconTop, gameObjectYPosition);
        left += mRequiredText.bounds.size.x + horzOffset;

        // The returned position is 0.085 * mScale plus a fixed 0.025 below the start.
        return iYPosition - 0.025f;
    }

    /// <summary>
    /// The close button disables the popup. A hit on a row reads that row's action, disables the
    /// popup, then calls the handler with the action; the loop keeps testing the remaining rows
    /// after a hit.
    /// </summary>
    protected override void OnInputClick(Ray iTouchRay)
    {
        if (mCloseButton.Raycast(iTouchRay))
        {
            Disable();
        }

        if (mSuggestingActionElements == null)
            return;

        foreach(SuggestingActionElement element in mSuggestingActionElements)
        {
            if (element.Raycast(iTouchRay))
            {
                SuggestionAction action = element.suggestionAction;
                Disable();
                mActionHandler(action);
            }
        }
    }
    #endregion
}
