/*
 * Shows the single main action button of the character window and rebuilds its graphic whenever
 * the character status maps to a different ButtonStatus. Update converts a
 * CharacterManagementFacade status into a ButtonStatus, the buttonStatus setter builds a new
 * GuiComplexButton for it, and the button setter destroys the previous one before the new graphic
 * is shifted left by half its width. Character data is pulled through the getter passed to the
 * constructor at build time, so the Buy price and the in-app price reflect whatever character is
 * displayed then. A glow-rays object under the same root can be toggled on its own, while enable
 * hides root, button and glow together.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CharacterWindowUI
{
    public class MainInteractionButton
    {
        /// <summary>
        /// BuildButton returns no button for None, and Update with iForceUpdate resets to None so
        /// the next assignment always counts as a change.
        /// </summary>
        private enum ButtonStatus
        {
            None,
            Buy,
            Activate,
            Run,
            RequireConnection,
            InApp,
            RequireEventUnlock
        }

        /// <summary>
        /// Called on every rebuild, so the owner decides which character is current.
        /// </summary>
        private readonly Func<CharacterData> mGetCharacterData;
        private readonly GameObject mRoot;
        private GuiComplexButton mButton;
        private ButtonStatus mButtonStatus;
        private GameObject mStartGlowRaysGO;
        /// <summary>
        /// Starts true to match the newly created root, which is active.
        /// </summary>
        private bool mEnabled = true;
        /// <summary>
        /// Starts true so the constructor's glowEnable = false passes the equality check and
        /// actually deactivates the glow object.
        /// </summary>
        private bool mGlowEnabled = true;

        public MainInteractionButton(GameObject iRoot, Func<CharacterData> iGetCharacterData)
        {
            mGetCharacterData = iGetCharacterData;

            // A separate root lets enable show or hide the button and glow together, and lets
            // localPosition move both.
            mRoot = new GameObject("Main Button Root");
            mRoot.transform.parent = iRoot.transform;

            var _glowRays = (Resources.Load("Gui/Prorotype/Menu Gui/ButtonGlowRays/Button GlwoRays Prefab") as GameObject);
            mStartGlowRaysGO = GameObject.Instantiate(_glowRays);
            mStartGlowRaysGO.SetChildOf(mRoot);
            mStartGlowRaysGO.GetComponent<MeshRenderer>().material.SetFloat("_Alpha", 1.6f);
            mStartGlowRaysGO.layer = 5;
            mStartGlowRaysGO.transform.localPosition = new Vector3(-0.1648f, -0.0031f, 0f);
            mStartGlowRaysGO.transform.localScale = new Vector3(1.218864f, 0.5619634f, 1.311072f);
            glowEnable = false;
        }

        public Bounds
        bounds
        {
            get
            {
                // With no button built, a zero-size box at the root's world position is returned.
                if (button == null)
                    return new Bounds(mRoot.transform.position, Vector3.zero);
                return button.bounds;
            }
        }

        public Vector3
        localPosition
        {
            get { return mRoot.transform.localPosition; }
            set { mRoot.transform.localPosition = value; }
        }
        
        private GuiComplexButton
        button
        {
            get { return mButton; }
            set
            {
                // Assigning the same button is ignored; otherwise the old one is destroyed before
                // being replaced, so only one button object stays under the root.
                if (mButton == value)
                    return;

                if (mButton != null)
                {
                    mButton.Destroy();
                }

                mButton = value;

                if (mButton != null)
                {
                    mButton.localPosition = Vector3.zero;
                }
            }
        }

        private ButtonStatus
        buttonStatus
        {
            get { return mButtonStatus; }
            set
            {
                if (mButtonStatus == value)
                    return;

                mButtonStatus = value;
                // Rebuilding happens only here, on a real status change, so texture and price text
                // stay fixed until the next change or forced update.
                button = BuildButton(value, mRoot, characterData);
                UpdateGuiPosition();
            }
        }

        private void
        UpdateGuiPosition()
        {
            // Moves the button left by half its width: a button 0.4 wide has extents.x 0.2 and
            // lands at x = -0.2, so wider buttons extend further left from the root.
            button.localPosition = new Vector3(-button.bounds.extents.x, 0f, 0f);
        }

        private CharacterData
        characterData
        {
            // Re-evaluated on each read through the owner's getter.
            get { return mGetCharacterData(); }
        }

        public bool
        enable
        {
            get
            {
                return mEnabled;
            }
            set
            {
                if (mEnabled == value)
                    return;

                mEnabled = value;
                mRoot.SetActive(value);
            }
        }

        public bool
        glowEnable
        {
            get
            {
                return mGlowEnabled;
            }
            set
            {
                if (mGlowEnabled == value)
                    return;

                mGlowEnabled = value;
                mStartGlowRaysGO.SetActive(value);
            }
        }

        public bool
        Raycast(Ray iRay)
        {
            return mButton.Raycast(iRay);
        }

        public void
        Update(CharacterManagementFacade.CharacterStatus iCharacterStatus, bool iForceUpdate = false)
        {
            // Clearing the stored status makes the setter treat any result as a change, so
            // switching between two Buy characters with different prices still rebuilds.
            if (iForceUpdate)
                mButtonStatus = ButtonStatus.None;
            buttonStatus = GetButtonMode(iCharacterStatus);
        }

        private static GuiComplexButton
        BuildButton(ButtonStatus iValue, GameObject iRoot, CharacterData iCharacterData)
        {
            switch (iValue)
            {
                case ButtonStatus.Run:
                    return new GuiComplexButton(iRoot, ButtonTexture.GreenWide,
                        new ButtonConstructionElement[]
                        {
                            new TextElement(TextManager.GetText("Button_RUN")),
                        });

                case ButtonStatus.Buy:
                {
                    // Buy needs character data to fetch the price; a null result from the getter
                    // throws here.
                    if (iCharacterData == null)
                        throw new ArgumentNullException("iCharacterData");

                    Resource priceType;
                    int price = iCharacterData.GetPrice(out priceType);

                    IconElement.IconType iconType;

                    // Coins show the potion icon, Brain and Gems their own icons, and anything
                    // else the Skip icon.
                    if (priceType == Resource.Coins)
                    {
                        iconType = IconElement.IconType.Potion;
                    }
                    else if (priceType == Resource.Brain)
                    {
                        iconType = IconElement.IconType.Brain;
                    }
                    else if (priceType == Resource.Gems)
                    {
                        iconType = IconElement.IconType.Gem;
                    }
                    else
                    {
                        iconType = IconElement.IconType.Skip;
                    }

                    List<CastleManager.PriceConstructor> missingResources;
                    // Affordability is checked only at build time: an affordable price gives the
                    // blue texture, otherwise the disabled one, and this is not checked again
                    // until the next rebuild.
                    bool _isEnough = ShopManager.CheckCanAffordPrice(new CastleManager.Price(new CastleManager.PriceConstructor(priceType, price)), out missingResources, ShopManager.PriceCheck.AllValues);
                    var texture = _isEnough ? ButtonTexture.BlueWide : ButtonTexture.DisabledWide;

                    return new GuiComplexButton(iRoot, texture,
                        new ButtonConstructionElement[]
                    {
                        new TextElement(TextManager.GetText("Button_UNLOCK")) { scale = 0.01f },
                        new TextElement(price.ToString()) { scale = 0.0095f },
                        new IconElement(iconType), 
                    });

                }
                case ButtonStatus.InApp:
                {
                    InAppProduct product = ShopManager.GetInAppProductForCharacter(iCharacterData.inAppAndroidName);
                
                    if (product != null)
                    {
                        string priceText;
                        // The price text puts the currency symbol after the amount and falls back
                        // to the code; for example, price 0.99 with symbol "€" gives "0.99€".
                        if (!string.IsNullOrEmpty(product.currencySymbol))
                        {
                            priceText = product.price + product.currencySymbol;
                        }
                        else
                        {
                            priceText = product.price + product.currencyCode;
                        }

                        return new GuiComplexButton(iRoot, ButtonTexture.OrangeWide,
                            new ButtonConstructionElement[]
                            {
                                new TextElement(priceText),
                            });
                    }
                    else
                    {
                        // Without a matching product the button still appears, labelled as
                        // unavailable.
                        return new GuiComplexButton(iRoot, ButtonTexture.OrangeWide,
                            new ButtonConstructionElement[]
                            {
                                new TextElement(TextManager.GetText("Button_UNAVAILABLE")),
                            });
                    }
                }
                case ButtonStatus.Activate:
                    
                    return new GuiComplexButton(iRoot, ButtonTexture.GreenWide,
                        new ButtonConstructionElement[]
                        {
                            new TextElement(TextManager.GetText("Button_SELECT")),
                        });

                case ButtonStatus.RequireConnection:
                    
                    return new GuiComplexButton(iRoot, ButtonTexture.OrangeWide,
                        new ButtonConstructionElement[]
                        {
                            new IconElement(IconElement.IconType.NoWiFi){ scale = 0.13f}, 
                        });

                case ButtonStatus.RequireEventUnlock:

                    return new GuiComplexButton(iRoot, ButtonTexture.OrangeWide,
                        new ButtonConstructionElement[]
                        {
                            new TextElement(TextManager.GetText("Button_EVENT")), 
                        });
            }

            // Reached for None, leaving no button under the root.
            return null;
        }

        private static ButtonStatus
        GetButtonMode(CharacterManagementFacade.CharacterStatus iStatus)
        {
            if (iStatus == CharacterManagementFacade.CharacterStatus.Active)
                return ButtonStatus.Run;
            if (iStatus == CharacterManagementFacade.CharacterStatus.AvailableForPurchase)
                return ButtonStatus.Buy;
            if (iStatus == CharacterManagementFacade.CharacterStatus.Purchased)
                return ButtonStatus.Activate;
            if (iStatus == CharacterManagementFacade.CharacterStatus.RequireInAppPurchase)
                return ShopManager.isInAppSystemConnected ? ButtonStatus.InApp : ButtonStatus.RequireConnection;
            if (iStatus == CharacterManagementFacade.CharacterStatus.RequireEventUnlock)
                return ButtonStatus.RequireEventUnlock;

            // Any other status, including None, maps to no button.
            return ButtonStatus.None;
        }
    }
}
