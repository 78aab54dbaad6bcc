/*
 * Runs the main-menu shop screen: a top bar with a resource indicator and a back action, over a
 * scrolling slider of chest, pack, gem and restore offers. Presses and drags go straight to the
 * ShopSlider. Clicks are hit-tested against slider items and sent, by item type, either to chest
 * opening or to ShopManager purchase calls. OpenChest is the shared path for item clicks, shop
 * suggestions and the tutorial: it asks ShopManager to consume a chest and shows the opening
 * popup, or else offers an in-app purchase that retries the same chest. OnEnable rebuilds the item
 * list before the tutorial step runs, and ShopManager's product-list event rebuilds it again while
 * the window is enabled and no tutorial popup is showing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Assets.Scripts.Network;

/*
Shop Window - exists in both tutorial and normal main menu. Has redundany checks that shows pop ups if needed and makes it unaccessible.
Also handles displaing additional UIs from the world (like Shop chest opening when you are paying with soft currency).
Consists of two elements:
- slider - chests and other items (with in app purchases)
- upper bar with money indicator and back button - standard stuff shared with all upper parts of the UI. 
*/
public class ShopWindow : MenuWindow
{
#region Constants
	/// <summary>
	/// Upper clamp, in world units, for the slider width computed in UpdateGuiPositions.
	/// </summary>
	private const float	SliderMaxWidth = 5.0f;
	/// <summary>
	/// Z of the middle backplate, which places it at a different depth from the upper backplate at
	/// z 0.
	/// </summary>
	private const float	BackgroundZDepth = 0.3f;
#endregion
#region Fields
	/// <summary>
	/// Scale passed to both backplate planes when they are assembled; UpdateGuiPositions later
	/// assigns their localScale directly.
	/// </summary>
	private float					mScale						= 1.0f;  
	//
	private GameObject				mRoot;
	private MenuResourceIndicator		mResourceIndicator;
	//
	private GameObject				mUpperMenuBackplate;
	private GameObject				mMiddleMenuBackplate;
	//
	private ShopSlider				mShopSlider;
	//
	private float						mResourceIndicatorHeight;
	/// <summary>
	/// Set by OnEnable and OnDisable; OnInAppListUpdated checks it so a product-list event does not
	/// rebuild the slider while the window is hidden.
	/// </summary>
	private bool						mEnabled				= false;
	//
	private Action						OnSuggestionCompleted ;
#endregion
#region Methods.MenuWindow
	public ShopWindow(GameObject iRoot, Action<MainMenuGui.State> iStateSwitch, MainMenuGui iMainMenuGui) : base(iStateSwitch, iMainMenuGui)
	{	
		// Builds every part once; the slider stays empty until OnEnable fills it. The constructor
		// also subscribes OnInAppListUpdated to ShopManager's product-list event.
		mRoot 					= iRoot;
		// This camera is handed to the indicator, both backplates and every popup opened from this
		// window, so all of them share one GUI view.
		mGuiCamera				= CreateCamera(iRoot, "Shop Window");
		//
		mResourceIndicator 		= new MenuResourceIndicator(mGuiCamera, ()=>{
			// The indicator's back action returns the menu to the Main state.
			iStateSwitch(MainMenuGui.State.Main);
		});
		//
		mUpperMenuBackplate		= AssamblePlaneGameObject(mGuiCamera, mScale,
				"Gui/Prorotype/Menu Gui/AvatarSelectionOpaqueBackground", "Upper Menu Backplate", ResourceUtils.MaterialType.Gui);
		//
		mMiddleMenuBackplate	= AssamblePlaneGameObject(mGuiCamera, mScale,
				"Gui/Prorotype/Menu Gui/AvatarSelectionTransparentBackground", "Middle Menu Backplate", ResourceUtils.MaterialType.Gui);
		//
		mShopSlider				= new ShopSlider(mRoot);
		//
		ShopManager.InAppProductsListUpdated	+= OnInAppListUpdated;
	}	
	
	public override void Update(float iDeltaTime)
	{
		// The indicator is always refreshed with a zero delta; only the slider receives the real
		// frame time.
		mResourceIndicator.Update(0.0f);
		mShopSlider.Update(iDeltaTime);
	}
	public override void UpdateGuiPositions()
	{
		// The indicator is laid out first because its iconBoundY feeds the top-bar height below.
		mResourceIndicator.UpdateGuiPositions(0.0f);
		//
		Vector3 cameraBound = mGuiCamera.ViewportToWorldPoint(new Vector3(0.0f, 1.0f, 0.0f));
		// cameraBound is the world point of the viewport's top-left corner, so this is the
		// distance from the top edge down to the indicator icon bound. Example: top y 5 and
		// iconBoundY 4.4 give 0.6.
		float indicatorCutoff = cameraBound.y - mResourceIndicator.iconBoundY;
		float upperBorder = 0.04f;
		// A 0.04 margin under the icons; continuing the example, the top bar is 0.64 high.
		float upperBackplateHeight = indicatorCutoff + upperBorder;
		//
		mUpperMenuBackplate.transform.position = new Vector3(0.0f, cameraBound.y - upperBackplateHeight * 0.5f, 0.0f);
		// The plane is sized on x and z, with z used as its on-screen height; x is the doubled
		// corner x.
		mUpperMenuBackplate.transform.localScale = new Vector3(cameraBound.x * 2.0f, 0.0f, upperBackplateHeight);
		//
		float resourceIndicatorHeight = upperBackplateHeight;
		// The rest of the screen height: 5 * 2 - 0.64 = 9.36 in the example.
		float lowerMenuBackpaneSize = cameraBound.y * 2.0f - upperBackplateHeight;
		// The centre of the region between the bar's lower edge and the bottom edge, assuming the
		// bottom is at -top: (4.36 + -5) / 2 = -0.32, which equals -0.64 / 2.
		float lowerMenuBackplateHeight = -resourceIndicatorHeight*0.5f;
		mMiddleMenuBackplate.transform.position = new Vector3(0.0f, lowerMenuBackplateHeight, BackgroundZDepth);
		mMiddleMenuBackplate.transform.localScale = new Vector3(cameraBound.x * 2.0f, 0.0f, lowerMenuBackpaneSize);
		// The y of the bar's lower edge (4.36 in the example). OnInputClick sends only rays below
		// this to the slider, so taps on the bar never reach items scrolled under it.
		mResourceIndicatorHeight = cameraBound.y - resourceIndicatorHeight;
		//
		float sliderOffsetX = Mathf.Clamp(-cameraBound.x*2.0f, 0.0f, SliderMaxWidth);
		// The slider area starts at the bar's lower edge and spans the remaining height (9.36 in
		// the example).
		mShopSlider.rect = new Rect(new Vector2(0.0f, cameraBound.y - resourceIndicatorHeight), new Vector2(sliderOffsetX, cameraBound.y*2.0f - resourceIndicatorHeight));
	}
#endregion
#region Methods
	public void ProcessShopSuggestion(SuggestionAction iSuggestion, Action iOnSuggestionCompleted)
	{
		// Only chest-opening and in-app-purchase suggestions are handled; any other
		// SuggestionAction type falls through and nothing happens.
		if(iSuggestion is SuggestionOpenChest)
		{
			var actionChest	= (SuggestionOpenChest)iSuggestion;
			OpenChest(actionChest.type, iOnSuggestionCompleted);
		}		
        //Direct buy in-app chest shop
		else if(iSuggestion is SuggestionBuyInApp)
		{
			var	actionInApp		= (SuggestionBuyInApp)iSuggestion;
			// Only chest products can be turned into a chest opening; any other in-app type is
			// logged and dropped, and the completion callback is never called.
			if(actionInApp.product.inAppType != InAppProduct.InAppType.Chest)
			{
				Debug.LogError("ProcessShopSuggestion: Recived in app suggestion for product of type " + actionInApp.product.inAppType + ". Unable to process product type.");
				return;
			}
			// The chest opens only from the purchase-success callback, and OpenChest still has to
			// consume it through ShopManager, so the chest bought here is the one spent.
			ShopManager.TryPurchaseInApp(actionInApp.product, mGuiCamera, delegate()
			{
				OpenChest(actionInApp.product.chestType, iOnSuggestionCompleted);
			});
		}
	}	
    protected override void	OnDisable()
	{
		// Clearing the slider here pairs with LoadItems in OnEnable, so every show starts from a
		// fresh item list.
		mEnabled 					= false;
		mResourceIndicator.enable	= false;
		mShopSlider.Clear();
	}
	protected override void	OnEnable()
	{
		mEnabled 					= true;
		mResourceIndicator.enable	= true;
		// The items must exist before TryInitializeShopTutorial runs at the end of this method,
		// because the tutorial looks up the KeyChestItem in the slider's list.
		mShopSlider.LoadItems(ShopManager.inAppProducts);
		//
		if(PackDealEndPopup.GetShouldSpawn())
		{
			// The deal popup needs the product with this exact platform id; if ShopManager has no
			// such product, no popup is shown at all.
			var				product			= ShopManager.inAppProducts.FirstOrDefault(_inApp=>_inApp.platformSpecificId.Equals("pack.starter.1"));
			if(product != null)
			{
				// Shared by both popups: the purchase's success callback rebuilds the slider,
				// which re-runs the pack availability filter in LoadItems.
				Action		PurchasePack	= delegate()	{
					ShopManager.TryPurchaseInApp(product, mGuiCamera, delegate()
					{
						OnInAppListUpdated(ShopManager.inAppProducts);
					});
				};
				//
				PackDealEndPopup		popup				= new PackDealEndPopup(mGuiCamera, PurchasePack, delegate () {
					// The popup's second callback opens a confirmation popup that offers the same
					// purchase again.
					PackDealEndConfirmation	conformation	= new PackDealEndConfirmation(mGuiCamera, TextManager.GetText("PopUp_PackDealEndConfirmation"), PurchasePack);
				});
			}
		}
		//
		TryInitializeShopTutorial();
	}
	protected override void		OnInputClick(Ray iRay)
	{	
		// The indicator gets every click as a release, wherever the click falls.
		mResourceIndicator.OnInputRelease(iRay);
		//
		Ray		sliderRay	= iRay;
		// Rays at or above the top bar's lower edge (set by UpdateGuiPositions) are kept away from
		// the slider.
		if(sliderRay.origin.y < mResourceIndicatorHeight)
		{
			// A null result means the click missed every item button, and nothing else happens.
			SliderItem	clickedItem	= mShopSlider.OnInputClick(iRay);
			if(clickedItem != null)
				ProcessShopItemClick(clickedItem);
			//
		}
	}
	//Main logic for chest opening in the shop is here
	private void	ProcessShopItemClick(SliderItem iClickedItem)
	{
		//
		//	ChestItems
		//
		if(iClickedItem is ChestItem)
		{
			// The free chest needs both a verified network and the network time, the same
			// condition FreeChestItem.Update uses to show its Free button; without them a
			// no-internet notice is shown instead.
			if(iClickedItem is FreeChestItem)
			{
                if (NetworkController.isNetworkVerified && NetworkController.networkTime.timeRecived)
                {
                    OpenChest(ChestType.Wood);
                }
                else
                {
                    new NotificationPopup(mGuiCamera, TextManager.GetText("Popop_NoInternetNotification"), null);
                }
			}
			else if(iClickedItem is KeyChestItem)
			{
				// Key and gem chests go straight to OpenChest, which decides between opening the
				// chest and showing a purchase suggestion.
				OpenChest(ChestType.Silver);
			}
			else if(iClickedItem is GemChestItem)
			{
				OpenChest(ChestType.Gold);
			}
		}
		//
		//	InAppItems
		//
		if(iClickedItem is PackItem)
		{
			var		item			= (PackItem)iClickedItem;
			// Checks are separate ifs, not else-ifs; pack, in-app and restore items do not derive
			// from ChestItem or from each other, so one click matches at most one branch.
			if (ShopManager.isInAppSystemConnected)
            {
                // After a pack purchase the slider is rebuilt, so a pack that GetPackAvailable no
                // longer reports disappears from the list.
                ShopManager.TryPurchaseInApp(item.product, mGuiCamera, delegate ()
                {
                    OnInAppListUpdated(ShopManager.inAppProducts);
                });
            }
            else
            {
                new NotificationPopup(mGuiCamera, TextManager.GetText("Popop_NoInternetNotification"), null);
            }
		}
		//
		if(iClickedItem is InAppItem)
		{
			var		item			= (InAppItem)iClickedItem;
			if (ShopManager.isInAppSystemConnected)
            {
                // Gem purchases pass no completion callback, so the slider is not rebuilt
                // afterwards.
                ShopManager.TryPurchaseInApp(item.product, mGuiCamera, null);
            }
            else
            {
                new NotificationPopup(mGuiCamera, TextManager.GetText("Popop_NoInternetNotification"), null);
            }
		}
		//
		if(iClickedItem is RestoreItem)
		{
			ShopManager.TryRestore();
		}
	}
	/// <summary>
	/// Each chest type asks ShopManager to consume the chest and gets back the prices it produced
	/// for the opening popup. iOnSuggestionCompleted is passed on to that popup.
	/// </summary>
	private void	OpenChest(ChestType iChestType, Action iOnSuggestionCompleted = null)
	{
		//
		//	Wood
		//
		if(iChestType == ChestType.Wood)
		{
			CastleManager.PriceConstructor[] outPrices;
			var consumed = ShopManager.TryConsumeChest(iChestType, out outPrices);
			// A wood chest that cannot be consumed shows nothing, so the callback is never called.
			if(consumed)
                new ShopChestOpenPopup(mGuiCamera, ChestType.Wood, outPrices, iOnSuggestionCompleted);
		}
		//
		//	Silver
		//
		if (iChestType == ChestType.Silver)
		{
			CastleManager.PriceConstructor[] outPrices;
			var consumed = ShopManager.TryConsumeChest(iChestType, out outPrices);
			if(consumed)
			{
				// The indicator is refreshed at once so the spent keys show before the popup
				// covers the screen.
				mResourceIndicator.Update(0.0f);
                new ShopChestOpenPopup(mGuiCamera, ChestType.Silver, outPrices, iOnSuggestionCompleted);
			}
			else
			{
				//If there was no resource in savefile
				SuggestionPopup.ProcessActionHandler	action = delegate(SuggestionAction iAction){
					// A purchase offered by the popup retries OpenChest with the same chest type
					// and callback after it succeeds, so buying keys leads straight into the chest
					// opening, or into another suggestion if the keys still fall short.
					if(iAction is SuggestionBuyInApp)
					{
						var	_inApp	= (SuggestionBuyInApp)iAction;
						if(!ShopManager.isInAppSystemConnected)
						{
							new NotificationPopup(mGuiCamera, TextManager.GetText("Popop_NoInternetNotification"), null);
						}
						else
						{
							ShopManager.TryPurchaseInApp(_inApp.product, mGuiCamera, delegate()
							{
								OpenChest(iChestType, iOnSuggestionCompleted);
							});
						}
					}
					else ProcessSuggestedAction(iAction);
				};
				//
				var	missingPrice	= new CastleManager.Price(new CastleManager.PriceConstructor[] { new CastleManager.PriceConstructor(Resource.Keys, GameConfig.KeyChestPrice) });
				SuggestionPopup	suggestionPopup	= new SuggestionPopup(mGuiCamera, missingPrice, action, SuggestionPopup.Context.Generic);
			}
		}
		//
		//	Gold
		//
		if (iChestType == ChestType.Gold)
		{
			CastleManager.PriceConstructor[] outPrices;
			var consumed = ShopManager.TryConsumeChest(iChestType, out outPrices);
			if(consumed)
			{
				mResourceIndicator.Update(0.0f);
                new ShopChestOpenPopup(mGuiCamera, ChestType.Gold, outPrices, iOnSuggestionCompleted);
			}
			else
			{
				//If there was no resource in savefile
				SuggestionPopup.ProcessActionHandler	action = delegate(SuggestionAction iAction){
					// Same flow as the silver branch: a purchase retries this chest after it
					// succeeds, and other actions go to ProcessSuggestedAction.
					if(iAction is SuggestionBuyInApp)
					{
						var	_inApp	= (SuggestionBuyInApp)iAction;
						if(!ShopManager.isInAppSystemConnected)
						{
							new NotificationPopup(mGuiCamera, TextManager.GetText("Popop_NoInternetNotification"), null);
						}
						else
						{
							ShopManager.TryPurchaseInApp(_inApp.product, mGuiCamera, delegate()
							{
								OpenChest(iChestType, iOnSuggestionCompleted);
							});
						}
					}
					else ProcessSuggestedAction(iAction);
				};
				//
				var	missingPrice	= new CastleManager.Price(new CastleManager.PriceConstructor[] { new CastleManager.PriceConstructor(Resource.Gems, GameConfig.GoldChestPrice) });
				// The missing price here is GameConfig.GoldChestPrice gems.
				SuggestionPopup	suggestionPopup	= new SuggestionPopup(mGuiCamera, missingPrice, action, SuggestionPopup.Context.ChestGold);
			}
		}
	}
	//
	//	Input	->	Slider
	//
	protected override void		OnInputBegan(Ray iRay)
	{
		// Press, drag and release go straight to the slider for scrolling; only OnInputClick
		// hit-tests items.
		mShopSlider.OnInputBegan(iRay);
	}
	protected override void		OnInputDrag(Ray iRay)
	{
		mShopSlider.OnInputDrag(iRay);
	}
	protected override void		OnInputEnded(Ray iRay)
	{
		mShopSlider.OnInputEnded(iRay);
	}
	//
	//	Callbacks
	//
	private void				OnInAppListUpdated(InAppProduct[] iProducts)
	{
		// The rebuild is skipped while the tutorial popup is up, because that popup holds the
		// current KeyChestItem and a rebuild would replace it. The handler also ignores its
		// argument and reloads from ShopManager.inAppProducts.
		if(!mEnabled || (mShopSlider.tutorIsEnabled))
			return;
		mShopSlider.Clear();
		mShopSlider.LoadItems(ShopManager.inAppProducts);
	}
#endregion
#region Methods.Tutor
	private void	TryInitializeShopTutorial()
	{
		// Runs only in the Shop tutorial step; in any other state the shop opens normally.
		if(ProfileManager.tutorialState != TutorialController.TutorialState.Shop)
			return;
		//set up correct resource amount if needed
		var	priceConstructor			= new CastleManager.PriceConstructor(Resource.Keys, GameConfig.KeyChestPrice);
		var	tutorPrice					= new CastleManager.Price(new CastleManager.PriceConstructor[] { priceConstructor });
		//
		List<CastleManager.PriceConstructor>	priceCorrection;
		// With PriceCheck.AllValues, a failed check fills priceCorrection, which is saved straight
		// into the profile. This way the player can always afford the key chest the tutorial asks
		// them to open.
		bool					shouldCorrectPrice		= !(ShopManager.CheckCanAffordPrice(tutorPrice, out priceCorrection, ShopManager.PriceCheck.AllValues));
		//
		if(shouldCorrectPrice)
		{
			// Saved resources bypass the indicator's cached values, so Update(0) refreshes them
			// before the tutorial starts.
			ProfileManager.SaveResources(priceCorrection);
			//Update cached shop values, since we've just forced save change manually in profile
			Update(0.0f);
		}
		//
		//	Start tutorial
		//
		Action					OnAfterChestOpened	= delegate()
		{
			// Moves the tutorial to the next enum value, saves the profile, and then returns to
			// the main menu.
			ProfileManager.tutorialState=(TutorialController.TutorialState)((int)ProfileManager.tutorialState + 1);
			ProfileManager.SaveActiveProfile();
			mStateSwitch(MainMenuGui.State.Main);
		};
		//
		Action					TryToOpenTutorChest	= delegate()
		{
			// The tutorial chest goes through the normal Silver path, so keys are really consumed;
			// the resource correction above makes that possible.
			OpenChest(ChestType.Silver, OnAfterChestOpened);
		};
		//
		mShopSlider.StartTutorialChestInteraction(mGuiCamera, TryToOpenTutorChest);
	}
#endregion
#region Nested Classes
	//
	//	Slider
	//
	public class ShopSlider : Slider
	{
		#region Properties
        /// <summary>
        /// True from the moment the tutorial popup is created until its close callback runs;
        /// OnInAppListUpdated reads it to hold off rebuilds.
        /// </summary>
        public bool						tutorIsEnabled		{get; private set;}
        #endregion

        #region Constructors
        public 	ShopSlider(GameObject iRoot) : base(iRoot)
		{
		}
		#endregion
		#region Methods
		
		public void		LoadItems(InAppProduct[] iInAppProducts)
		{
			// The list is rebuilt from scratch in this fixed order: chests header, available
			// packs, free, key and gem chests, gems header with gem products, then restore.
			mItems				= new List<SliderItem>();
			//
			mItems.Add(new GroupHeader(mRoot, this.rect.size.x, TextManager.GetText("ShopWindow_Header_Chests")));
			//
			if(iInAppProducts != null)
			{
				// Only Pack products are listed here; each one is shown only if
				// ShopManager.GetPackAvailable allows it.
				var		packProducts	= iInAppProducts.Where(_item => {
					return _item.inAppType==InAppProduct.InAppType.Pack;
				});
				//
				foreach(var product in packProducts)
				{
					//Personal Deal
					bool	isPlayerSpecific		= product.packName.StartsWith("starter");
					// Names starting with "starter" are checked as player-specific packs; every
					// other pack is checked as shared.
					bool	isPackShopAvailable		= ShopManager.GetPackAvailable(product.packName, isPlayerSpecific);
					if(isPackShopAvailable == false)
						continue;
					var		item					= new PackItem(mRoot, product, rect.size.x, !ShopManager.isInAppSystemConnected);
					mItems.Add(item);
				}
			}
			//
			var free	= new FreeChestItem	(mRoot, rect.size.x);
			// The three chest items are always added, even when the product array is null.
			var key		= new KeyChestItem	(mRoot, rect.size.x);
			var gem		= new GemChestItem	(mRoot, rect.size.x);
			mItems.Add(free);
			mItems.Add(key);
			mItems.Add(gem);
			//
			if(iInAppProducts != null)
			{
				// Gem products are sorted by inAppValue, lowest first, which is the order they
				// appear in.
				var		gemProducts			= iInAppProducts.Where(_inApp => _inApp.inAppType == InAppProduct.InAppType.Gems).OrderBy(_inApp => _inApp.inAppValue);
				bool	placeholder			= !ShopManager.isInAppSystemConnected;
				//
				if(gemProducts != null)
				{
					// The highest-value product gets the BestValue badge. If several tie for the
					// top value, the stable descending sort keeps the earliest of them in the
					// ascending order.
					InAppProduct	bestValue	= gemProducts.OrderByDescending(_item => _item.inAppValue).FirstOrDefault();
					//
					mItems.Add(new GroupHeader(mRoot, this.rect.size.x, TextManager.GetText("ShopWindow_Header_Gems")));
					//
					foreach(var product in gemProducts)
					{
						GemInAppItem.BestOfferProp bestOffer = GemInAppItem.BestOfferProp.None;
						if(bestValue == product)
						{
							bestOffer = GemInAppItem.BestOfferProp.BestValue;
						}
						else if((product.platformSpecificId.Contains("res.gems.330")) 
							|| (product.platformSpecificId.Contains("res.gems.660"))
							|| (product.platformSpecificId.Contains("res.gems.700"))
							)
						{
							// Ids containing any of these three substrings get the BestOffer
							// badge, unless the product already has BestValue.
							bestOffer = GemInAppItem.BestOfferProp.BestOffer;
						}
						var		item		= new GemInAppItem(mRoot, product, placeholder, rect.size.x, bestOffer);
						mItems.Add(item);
					}
				}
			}
			//
			if(ApplicationUtils.platform == RuntimePlatform.IPhonePlayer && ShopManager.isInAppSystemConnected)
			{
				// The restore button is shown only on iPhone builds and only while the in-app
				// system is connected.
				mItems.Add(new RestoreItem(mRoot, rect.size.x));
			}
			//
			UpdateItemsPosition();
		}
		public void		StartTutorialChestInteraction(Camera iPopupCamera, Action OnComplete)
		{
			// With no items loaded, the tutorial is skipped by calling OnComplete at once, which
			// opens the chest without any highlight.
			if(mItems == null)
			{
				Debug.LogError("ShopSlider: Unable to initialize tutor while there is no items!");
				OnComplete();
				return;
			}
			//
			//	Find chest
			//
			KeyChestItem		_sliderItem		= (KeyChestItem)(mItems.FirstOrDefault(_item => (_item is KeyChestItem)));
			// The tutorial accepts a ray only when it hits the key chest's own button, so the rest
			// of the item is ignored.
			Func<Ray, bool>		raycastChest	= delegate(Ray iRay){
				bool			chestSelected	= (_sliderItem.RaycastButton(iRay) != null);
				return chestSelected;
			};
			//
			//	Initialize tutor pop up
			//
			tutorIsEnabled = true;
			// The popup moves the key chest forward on z, puts a glow just over its button, and
			// calls OnComplete when raycastChest accepts a ray.
			new TutorialInteractWithElementPopup(iPopupCamera, 0.8f, string.Empty, delegate ()
			{
				// Clearing the flag when the popup closes lets OnInAppListUpdated rebuild the
				// slider again.
				tutorIsEnabled = false;
			}, 0.7f).AnimatePosition(_sliderItem, _sliderItem.position + new Vector3(0.0f, 0.0f, -0.8f))
			.AnimateGlow(_sliderItem.buttonLocalPosition + new Vector3(0.0f, 0.0f, 0.05f), TutorialInteractWithElementPopup.GlowType.ButtonSquareWide, 0.4f)
			.ReactToRaycast(raycastChest, OnComplete);
		}
		#endregion
	}
	//
	//	No connection display
	//
	public class	NoConnectionDisplay : SliderItem
	{
		/// <summary>
		/// A slider row with a backplate, a no-connection picture and a centred message, laid out
		/// for the width it is given.
		/// </summary>
		private readonly float	mWidth;
		//
		private MeshFilter		mMeshFilter;
		private GameObject		mPicture;
		private TextMesh		mDescriptionTextMesh;
		
		public	NoConnectionDisplay(GameObject iRoot, float iWidth) : base(iRoot)
		{
			mWidth					= iWidth;
			//
			mBackplate				= CreateBackplate(mRoot, backplateTextureLocation, out mMeshFilter);
			mPicture				= CreateNoConnectionPicture(mRoot);
			mDescriptionTextMesh	= CreateTextMesh();
			//
			mDescriptionTextMesh.transform.localScale	= new Vector3(0.01276795f, 0.01361963f, 0.01361963f);
			mDescriptionTextMesh.alignment				= TextAlignment.Center;
			mDescriptionTextMesh.anchor					= TextAnchor.MiddleCenter;
			//
			mDescriptionTextMesh.text	= TextManager.GetText("ShopWindow_NoInternetOption");
			//
			this.ResetSize(iWidth);
			UpdateGuiPosition();
		}
		
		#region Properties
        #region SliderItemProperties
        private string			backplateTextureLocation	{get {return "Gui/Prorotype/Shop Gui/ShopItem Pack New Backplate";}}
        #endregion
        #region SliderItemOverrides
		public override void			ResetSize(float iWidth)
		{
			//
			Mesh		mesh			= GenerateBackplateMesh(new Vector2(iWidth, height));
			mMeshFilter.mesh			= mesh;
		}
        #endregion
        #endregion
		#region Methods
		public override float height {get{return 0.3f;}}
		private Mesh	GenerateBackplateMesh(Vector2 iSize)
		{
			string	outerMeshLocation	= "Gui/Prorotype/Popup Gui/Mesh/Popup Backplate Mesh";
			Mesh	outerMesh			= ResourceUtils.LoadMesh(outerMeshLocation);
			if(outerMesh == null)
			{
				Debug.LogError("Gui Popup Screen: Unable to load Mesh at " + outerMeshLocation);
				return null;
			}
			//
			Bounds		outerMeshBounds	= outerMesh.bounds;
			// The space to add beyond the source mesh. Example: size (4, 0.3) and mesh bounds (1,
			// 0.2) give (3, 0.1). Vertices flagged red move 3 left and vertices flagged green move
			// 0.1 down, so the rest keep the corner shape. Every vertex then moves 4 right,
			// keeping the plate to the right of the local origin.
			Vector2		outerSize		= iSize - new Vector2(outerMeshBounds.size.x, outerMeshBounds.size.y);
			//
			Vector3[]	vertices		= outerMesh.vertices;
			Color[]		vertexColors	= outerMesh.colors;
			//
			for(int i = 0; i < vertices.Length;i++)
			{
				// Each vertex is scaled and centred on the source mesh's bounds before the
				// colour-flagged stretch is applied.
				vertices[i] *= mScale;
				vertices[i] -= new Vector3(outerMeshBounds.size.x, outerMeshBounds.size.y, 0.0f)*0.5f;
				//
				if(vertexColors[i].r > 0.99f)
				{
					// The vertex colour channels act as stretch masks: above 0.99 means the vertex
					// moves with the growing edge.
					vertices[i] += new Vector3(-outerSize.x, 0.0f, 0.0f);
				}
				if(vertexColors[i].g > 0.99f)
				{
					vertices[i] += new Vector3(0.0f, -outerSize.y, 0.0f);
				}
				//
				//Move backplate close to right edge
				vertices[i] += new Vector3(iSize.x, 0.0f, 0.0f);
			}
			//
			Mesh		mesh			= new Mesh
			{
				name		= "Shop Item Backpalte Mesh",
				vertices	= vertices,
				triangles	= outerMesh.triangles,
				uv			= outerMesh.uv
			};
			//
			return mesh;
		}
		private Mesh	GenerateBackplatePlaneMesh(Vector2 iSize)
		{
			string	outerMeshLocation	= "Gui/Prorotype/Popup Gui/Mesh/Popup Backplate Plane Mesh";
			Mesh	outerMesh			= ResourceUtils.LoadMesh(outerMeshLocation);
			if(outerMesh == null)
			{
				Debug.LogError("Gui Popup Screen: Unable to load Mesh at " + outerMeshLocation);
				return null;
			}
			//
			Vector3[]	vertices		= outerMesh.vertices;
			//
			for(int i = 0; i < vertices.Length;i++)
			{
				// Scales the unit plane's x and y by the requested size and sets z to 0.
				vertices[i]				= new Vector3(vertices[i].x*iSize.x, vertices[i].y*iSize.y, 0.0f);
			}
			//
			Mesh		mesh			= new Mesh
			{
				name		= "Shop Item Backpalte Plane Mesh",
				vertices	= vertices,
				triangles	= outerMesh.triangles,
				uv			= outerMesh.uv
			};
			//
			return mesh;
		}

		/// <summary>
		/// Creates the renderer and an empty MeshFilter; the caller receives the filter through
		/// outMeshFilter so ResetSize can give it a mesh.
		/// </summary>
		private GameObject		CreateBackplate(GameObject iRoot, string iTextureLocation, out MeshFilter outMeshFilter)
		{
			GameObject		backpanelGO			= new GameObject("Item Backplate");
			backpanelGO.transform.parent		= iRoot.transform;
			backpanelGO.layer					= Layer;
			//
			Texture2D		texture				= ResourceUtils.LoadTexture(iTextureLocation);
			Material		material			= ResourceUtils.LoadMaterial(ResourceUtils.MaterialType.Gui);
			//
			MeshRenderer	meshRenderer		= backpanelGO.AddComponent<MeshRenderer>();
			meshRenderer.material				= material;
			//
			meshRenderer.material.SetTexture("_MainTex", texture);
			//
			MeshFilter		meshFilter			= backpanelGO.AddComponent<MeshFilter>();
			outMeshFilter						= meshFilter;
			//
			return backpanelGO;
		}
		private GameObject		CreateNoConnectionPicture(GameObject iRoot)
		{
			GameObject		pictureGO		= ResourceUtils.AssemblePlaneGOFromTexture("Gui/Prorotype/Shop Gui/NoInternetConnection", ResourceUtils.MaterialType.Gui);
			pictureGO.name					= "Chest Picture";
			pictureGO.transform.parent		= iRoot.transform;
			pictureGO.layer					= Layer;
			pictureGO.transform.localScale	*= 0.3f;
			return pictureGO;
		}
		protected virtual void UpdateGuiPosition()
		{
			var bounds = this.mPicture.GetComponent<MeshRenderer>().bounds;
			Vector2		borderSize			= new Vector2(0.08f, -0.0f);
			// The picture's left edge sits 0.08 from the row's left side, centred vertically.
			this.mPicture.transform.localPosition = new Vector3(bounds.extents.x + borderSize.x, -(this.height)*0.5f + borderSize.y, -0.1f);
			//
			float narrowing					= (mWidth - (mWidth - (bounds.size.x + borderSize.x))*0.5f) - 0.01f;
			this.mDescriptionTextMesh.transform.localPosition	= new Vector3(narrowing, (-this.height)*0.5f + 0.001f, -0.1f);				
		}
		#endregion
	}

	/// <summary>
	/// A starter-pack row: contents prefab, chest picture with particles, a price or no-WiFi
	/// button, and a countdown timer.
	/// </summary>
	private class	PackItem : BackplateItem
	{
		private const string		ContextDisplay						= "Gui/Prorotype/Shop Gui/Starter Pack Prefab/Starter Pack Contents 2";
		private const string		ParticlePrefab						= "Gui/Prorotype/Shop Gui/Starter Pack Prefab/Chest Embers";
		
		private				float			mWidth;

		private	readonly	GameObject		mContentsDisplay;
		private				GameObject		mChestPicture;
		private				GameObject		mChestParticles;

		private				GuiComplexButton	mButton;
		private				GuiTimer			mTimer;
		
		/// <summary>
		/// Missing contents or particle prefabs are only logged; UpdateGuiPosition skips them when
		/// null.
		/// </summary>
		public PackItem(GameObject iRoot, InAppProduct iProduct, float iWidth, bool iIsPlaceholder) : base(iRoot)
		{
			mWidth					= iWidth;
			this.product			= iProduct;

			//Starter Pack contents
			var starterPack = Resources.Load(ContextDisplay) as GameObject;
			if (starterPack != null) {
				mContentsDisplay = GameObject.Instantiate(starterPack);
				mContentsDisplay.transform.parent = mRoot.transform;
			} else {
				Debug.LogError("Pack Item: Unable to load Contents display prefab at " + ContextDisplay);
			}
			//Particle prefab
			var particlePrefab = Resources.Load(ParticlePrefab) as GameObject;
			if (particlePrefab != null) {
				mChestParticles = GameObject.Instantiate(particlePrefab);
				mChestParticles.transform.parent = mRoot.transform;
			} else {
				Debug.LogError("Pack Item: Unable to load Chest Particles prefab at " + ParticlePrefab);
			}

			//Chest Picture Texture
			string packPictureTexture	= "Gui/Prorotype/Shop Gui/Starter Pack Chest Picture";
			var texture				= ResourceUtils.LoadTexture(packPictureTexture);
			mChestPicture			= ResourceUtils.AssemblePlaneGOFromTexture(texture, ResourceUtils.MaterialType.Gui);
			mChestPicture.name		= "Pack Chest Picture";
			mChestPicture.transform.parent	= mRoot.transform;
			mChestPicture.layer		= Layer;
			mChestPicture.transform.localScale *= 0.55f;
			//
			string currency = "";
			// The label joins price and currency symbol with no space (for example 4.99 and € give
			// 4.99€), falling back to the currency code when there is no symbol.
			if(!string.IsNullOrEmpty(iProduct.currencySymbol))
				currency = iProduct.price + iProduct.currencySymbol;
			else
				currency = iProduct.price + iProduct.currencyCode;
			//
			if(!iIsPlaceholder)
				mButton					= new GuiComplexButton(mRoot, ButtonTexture.Green, new ButtonConstructionElement[]{new TextElement(currency)});
			else
			{
				// When the in-app system is not connected the button shows a no-WiFi icon instead
				// of the price.
				mButton					= new GuiComplexButton(mRoot, ButtonTexture.Green, new ButtonConstructionElement[]{new IconElement(IconElement.IconType.NoWiFi){scale = 0.13f}});
				//
			}

            mTimer = new GuiTimer(mRoot);
            // Update replaces this value on every frame with the starter-pack time left.
            mTimer.displayedTimeSpan = new TimeSpan(80, 23, 15);

			ResetSize(iWidth);
            
        }
        #region Properties
        protected override string backplateTextureLocation {get {return "Gui/Prorotype/Shop Gui/ShopItem Pack Backplate";}}
		protected override bool	backplateMeshIsPlane {get{return false;}}
		/// <summary>
		/// Pack rows are 1.16 times the base BackplateItem height.
		/// </summary>
		public override float height {get {return base.height * 1.16f;}}
		//
		public InAppProduct	product	{get; private set;}
		#endregion
		#region Methods
		public override void	ResetSize(float iWidth)
		{
			base.ResetSize(iWidth);
			mWidth					= iWidth;
			UpdateGuiPosition();
		}
        public override SliderItem RaycastButton(Ray iRay)
        {
            if (mButton.Raycast(iRay))
                return this;
            return null;
        }
		private void	UpdateGuiPosition()
		{
			//Special pack contents
			if(mContentsDisplay != null)
			{
				mContentsDisplay.transform.localPosition	= new Vector3(0.0f, -this.height*0.5f, -0.05f);
			}
			//Chest picture
			Vector2		picttureBorderSize			= new Vector2(-0.03f, 0.03f);
			// The chest picture is centred horizontally, offset 0.03 left and up from the row's
			// centre.
			mChestPicture.transform.localPosition		= new Vector3(mWidth*0.5f + picttureBorderSize.x, -this.height*0.5f + picttureBorderSize.y, -0.05f);
			//Chest particles
			if(mChestParticles != null)
			{
				mChestParticles.transform.localPosition = mChestPicture.transform.localPosition + new Vector3(0.0f, 0.0f, -0.1f);
			}
			//Button
			Vector2		buttonBorderSize			= new Vector2(-0.065f, -0.09f);
			// The button's right edge is inset 0.065 from the row's right side and its top 0.09
			// below the row's top; the timer sits 0.15 below the button.
			mButton.localPosition					= new Vector3(mWidth + buttonBorderSize.x - mButton.bounds.extents.x, buttonBorderSize.y - mButton.bounds.extents.y, -0.1f);
			//Timer
			mTimer.localPosition					= new Vector3(mWidth + buttonBorderSize.x - mButton.bounds.extents.x, buttonBorderSize.y - mButton.bounds.extents.y - 0.15f, -0.1f);
		}
        #endregion
        #region Update
        public override void Update(float iDeltaTime)
        {
            base.Update(iDeltaTime);
            TimeSpan timeLeft = TimeManager.starterPackTimeLeft;
            // Negative time left is shown as zero instead of counting below zero.
            TimeSpan _time =  (timeLeft > (TimeSpan.Zero)) ? timeLeft : TimeSpan.Zero;
            mTimer.displayedTimeSpan =  _time;
            
        }
        #endregion
    }
	// Restore In-App
	private class	RestoreItem : BackplateItem
	{
		/// <summary>
		/// A row with the restore picture and a wide button; the two prefab paths declared here are
		/// not loaded by this class.
		/// </summary>
		private const string		ContextDisplay						= "Gui/Prorotype/Shop Gui/Starter Pack Prefab/Starter Pack Contents 2";
		private const string		ParticlePrefab						= "Gui/Prorotype/Shop Gui/Starter Pack Prefab/Chest Embers";
		
		private	float			mWidth;

		private	GameObject		mChestPicture;

		private				GuiComplexButton	mButton;
		
		public RestoreItem(GameObject iRoot, float iWidth) : base(iRoot)
		{
			mWidth					= iWidth;

			//Chest Picture Texture
			string restorePictureTexture	= "Gui/Prorotype/Shop Gui/RestoreOption";
			var texture				= ResourceUtils.LoadTexture(restorePictureTexture);
			mChestPicture			= ResourceUtils.AssemblePlaneGOFromTexture(texture, ResourceUtils.MaterialType.Gui);
			mChestPicture.name		= "Pack Chest Picture";
			mChestPicture.transform.parent	= mRoot.transform;
			mChestPicture.layer		= Layer;
			mChestPicture.transform.localScale *= 0.28f;
			//
			mButton					= new GuiComplexButton(mRoot, ButtonTexture.GreenExtraSuperWide, new ButtonConstructionElement[]{new TextElement(TextManager.GetText("Challenge_RestorePurchases"))});

			ResetSize(iWidth);
		}
		#region Properties
		protected override string backplateTextureLocation {get {return "Gui/Prorotype/Shop Gui/ShopItem Pack New Backplate";}}
		/// <summary>
		/// Uses the plane backplate mesh, unlike PackItem.
		/// </summary>
		protected override bool	backplateMeshIsPlane {get{return true;}}
		#endregion
		#region Methods
		public override void	ResetSize(float iWidth)
		{
			base.ResetSize(iWidth);
			mWidth					= iWidth;
			UpdateGuiPosition();
		}
        public override SliderItem RaycastButton(Ray iRay)
        {
            if (mButton.Raycast(iRay))
                return this;
            return null;
        }
		private void	UpdateGuiPosition()
		{
			//Chest picture
			Vector2		picttureBorderSize			= new Vector2(0.09f, -0.0f);
			var meshBounds 							= mChestPicture.GetComponent<MeshRenderer>().bounds;
			// The picture's left edge sits 0.09 in from the row's left side and is centred
			// vertically; the button is right-aligned with a 0.1 inset.
			mChestPicture.transform.localPosition		= new Vector3(meshBounds.extents.x + picttureBorderSize.x, -this.height*0.5f + picttureBorderSize.y, -0.05f);
			//Button
			Vector2		buttonBorderSize			= new Vector2(-0.1f, 0.0f);
			mButton.localPosition					= new Vector3(mWidth + buttonBorderSize.x - mButton.bounds.extents.x, -this.height*0.5f + buttonBorderSize.y, -0.1f);
		}
		#endregion
	}
    //
	//	SliderItems
	//
	public abstract class ChestItem : BackplateItem
	{
		/// <summary>
		/// The base for the three chest rows. The constructor reads the abstract texture, prefab
		/// and text-key properties before the derived constructor body runs, so overrides must
		/// return constants and must not use derived fields.
		/// </summary>
		protected GameObject	mChestPictureGO;
		protected GameObject	mContentPictureGO;
		//
		protected TextMesh		mUpperDescriptionTextMesh;

		protected float			mWidth;

		private const float 	ChestPictureSize = 0.4f;
		private const float 	ContentPictureSize = 0.25f;

        #region Constructors
        public 	ChestItem(GameObject iRoot, float iWidth) : base(iRoot)
		{
			mChestPictureGO			= CreateChestPicture(mRoot);
			mContentPictureGO		= CreateContentPicture(mRoot);
			//
			mUpperDescriptionTextMesh				= CreateTextMesh();
			mUpperDescriptionTextMesh.transform.localScale	= new Vector3(0.01f, 0.01f, 0.01f);
			mUpperDescriptionTextMesh.alignment		= TextAlignment.Center;
			mUpperDescriptionTextMesh.lineSpacing	= 0.85f;
			mUpperDescriptionTextMesh.anchor		= TextAnchor.MiddleCenter;
			// Rich-text tags make the upper description white at size 48.
			mUpperDescriptionTextMesh.text			= 
				"<color=white><size=48>" + TextManager.GetText(upperDescriptionTextKey) + "</size></color>";
		}
        #endregion

        #region Properties
        /// <summary>
        /// The lower description key is declared and overridden but never read here.
        /// </summary>
        protected abstract string			chestTextureLocation	{get;}
        protected abstract string			contentPrefabLocation	{get;}
		//
		protected override string			backplateTextureLocation	{get {return "Gui/Prorotype/Shop Gui/ShopItem Pack New Backplate";}}
		protected override bool				backplateMeshIsPlane	{get{return true;}}
		protected abstract string			upperDescriptionTextKey	{get;}
		protected abstract string			lowerDescriptionTextKey	{get;}
		/// <summary>
		/// Chest rows are 0.95 times the base height.
		/// </summary>
		public override float				height {get {return base.height * 0.95f;}}
		#endregion
		#region Methods
		/// <summary>
		/// This calls ChestItem's own UpdateGuiPosition. The derived classes declare their
		/// UpdateGuiPosition with new or without override, which hides this one, so each derived
		/// ResetSize calls its own version after this one.
		/// </summary>
		public override void	ResetSize(float iWidth)
		{
			base.ResetSize(iWidth);
			mWidth					= iWidth;
			UpdateGuiPosition();
		}
		protected virtual void	UpdateGuiPosition()
		{
			//Chest picture
			var chestMeshBounds 				= mChestPictureGO.GetComponent<MeshRenderer>().bounds;
			Vector2		picturetBorderSize		= new Vector2(0.015f, -0.015f);
			// The chest picture sits at the left with a 0.015 inset; the content prefab and the
			// upper text are placed just right of the row's centre, at 0.7 and 0.28 of the height
			// down.
			mChestPictureGO.transform.localPosition	= new Vector3(chestMeshBounds.extents.x + picturetBorderSize.x, -this.height*0.5f + picturetBorderSize.y, -0.1f);
			//Content picture
			mContentPictureGO.transform.localPosition	= new Vector3(mWidth*0.5f + 0.015f, -this.height*0.7f + 0.05f, -0.1f);
			//
			mUpperDescriptionTextMesh.transform.localPosition	= new Vector3(mWidth*0.5f + 0.015f, -this.height*0.28f, -0.1f);
		}
		
		private GameObject		CreateChestPicture(GameObject iRoot)
		{
			GameObject		pictureGO		= ResourceUtils.AssemblePlaneGOFromTexture(chestTextureLocation, ResourceUtils.MaterialType.Gui);
			pictureGO.name					= "Chest Picture";
			pictureGO.transform.parent		= iRoot.transform;
			pictureGO.layer					= Layer;
			pictureGO.transform.localScale	*= ChestPictureSize;
			return pictureGO;
		}
		private GameObject		CreateContentPicture(GameObject iRoot)
		{
			
			// The prefab is instantiated without a null check, so a wrong contentPrefabLocation
			// fails here.
			UnityEngine.Object	prefab			= Resources.Load(contentPrefabLocation);
			GameObject			pictureGO		= (GameObject)GameObject.Instantiate(prefab);
			pictureGO.transform.parent 			= iRoot.transform;
			pictureGO.layer 					= Layer;
			return pictureGO;
		}
		#endregion
	}
	/// <summary>
	/// The free chest shows one of three overlapping elements chosen by state: a Free button, a
	/// recharge timer or a no-WiFi button.
	/// </summary>
	public class	FreeChestItem : ChestItem
	{
		/// <summary>
		/// None is only the starting value; the first Update always moves to one of the other
		/// three.
		/// </summary>
		enum			State {None, Ready, Charging, RequireConnection}
		//
		private GuiComplexButton		mButton;
        private GuiTimer				mTimer;
		private GuiComplexButton		mWifyButton;
        private State					mState;
		public	FreeChestItem(GameObject iRoot, float iWidth) : base(iRoot, iWidth)
		{
			mButton					= new GuiComplexButton(mRoot, ButtonTexture.Green, new ButtonConstructionElement[]{new TextElement("Free")});
            mWifyButton = new GuiComplexButton(mRoot, ButtonTexture.Green, new ButtonConstructionElement[] { new IconElement(IconElement.IconType.NoWiFi) {scale = 0.13f}});
            mTimer = new GuiTimer(mRoot);
            mTimer.supplementaryText = TextManager.GetText("Button_ChestTimerText");
            ResetSize(iWidth);
			UpdateGuiPosition();
		}

        #region Properties
        /// <summary>
        /// The setter ignores repeated values, so OnStateChange runs only on transitions and not on
        /// every frame.
        /// </summary>
        private	State	state {get {return mState;}set {if (value == mState) return;mState = value;OnStateChange(value);}}

		protected override string		contentPrefabLocation	{get {return "Gui/Prorotype/Shop Gui/ZR2-resources-pack-1";}}
		protected override string		upperDescriptionTextKey	{get {return "ShopWindow_ChestWood_UpperText";}}
		protected override string		lowerDescriptionTextKey	{get {return "ShopWindow_ChestWood_LowerText";}}
		protected override string		chestTextureLocation	{get {return "Gui/Prorotype/Shop Gui/Chest_Wood";}}
        #endregion
        #region Methods
		public override void	ResetSize(float iWidth)
		{
			base.ResetSize(iWidth);
			UpdateGuiPosition();
		}	
        public override SliderItem RaycastButton(Ray iRay)
        {
            // Clicks count only on the element the current state shows, so a hidden button can
            // never trigger a purchase or an opening.
            if (state == State.RequireConnection && mWifyButton.Raycast(iRay))
                return this;
            if (state == State.Ready && mButton.Raycast(iRay))
                return this;
            return null;
        }
        public override void Update(float iDeltaTime)
        {
            base.Update(iDeltaTime);
            // Without a verified network and network time the chest falls back to
            // RequireConnection, matching the check in ProcessShopItemClick.
            if (NetworkController.isNetworkVerified && NetworkController.networkTime.timeRecived)
            {
                // The timer is refreshed only while charging; in the other states it is hidden and
                // keeps its last value.
                state = ShopManager.freeChestAvailable ? State.Ready : State.Charging;
                if(state == State.Charging)
                {
                    mTimer.displayedTimeSpan = ShopManager.freeChestRechargeTimeLeft;
                }
            }
            else
            {
                state = State.RequireConnection;
            }
        }
        #endregion

        #region Update
        protected virtual void UpdateGuiPosition()
		{
			//Button
			Vector2		upperDescriptionBorderSize		= new Vector2(-0.065f, -0.03f);
			// All three elements use mButton's extents, so the no-WiFi button and the timer share
			// the Free button's anchor.
			mButton.localPosition						= new Vector3(mWidth + upperDescriptionBorderSize.x - mButton.bounds.extents.x, -this.height*0.5f, -0.1f);
			mWifyButton.localPosition					= new Vector3(mWidth + upperDescriptionBorderSize.x - mButton.bounds.extents.x, -this.height*0.5f, -0.1f);
			mTimer.localPosition						= new Vector3(mWidth + upperDescriptionBorderSize.x - mButton.bounds.extents.x, -this.height*0.5f, -0.1f);
		}
        private void OnStateChange(State iValue)
        {
            // Everything is hidden first, then only the element for the new state is enabled.
            mButton.enabled = false;
            mTimer.enabled = false;
			mWifyButton.enabled = false;
            if (iValue == State.Ready)
            {
                mButton.enabled = true;
            }
            else if (iValue == State.Charging)
            {
                mTimer.enabled = true;
            }
			else if (iValue == State.RequireConnection)
			{
				mWifyButton.enabled = true;
			}
        }
        #endregion
    }
	public class	KeyChestItem : ChestItem
	{
		private	GuiComplexButton		mButton;
        #region Constructors
        public 	KeyChestItem(GameObject iRoot, float iWidth) : base(iRoot, iWidth)
		{
			// The button shows a key icon and GameConfig.KeyChestPrice; the tutorial glow is
			// placed at this button.
			mButton					= new GuiComplexButton(mRoot, ButtonTexture.Green, new ButtonConstructionElement[]{new IconElement(IconElement.IconType.Key){ scale = 0.1f},new TextElement(GameConfig.KeyChestPrice.ToString())});
			
			ResetSize(iWidth);
			UpdateGuiPosition();
		}
        #endregion
        #region Properties
        protected override string		contentPrefabLocation	{get {return "Gui/Prorotype/Shop Gui/ZR2-resources-pack-2";}}
		protected override string		upperDescriptionTextKey			{get {return "ShopWindow_ChestSilver_UpperText";}}
		protected override string		lowerDescriptionTextKey	{get {return "ShopWindow_ChestSilver_LowerText";}}
		protected override string		chestTextureLocation	{get {return "Gui/Prorotype/Shop Gui/Chest_Iron";}}
        /// <summary>
        /// Read by the tutorial popup to place its glow over the button.
        /// </summary>
        public	Vector3					buttonLocalPosition	{get {return mButton.localPosition;}}
		//

		#endregion
        #region Methods
		public override void	ResetSize(float iWidth)
		{
			base.ResetSize(iWidth);
			UpdateGuiPosition();
		}
        public override SliderItem RaycastButton(Ray iRay)
        {
            if (mButton.Raycast(iRay))
                return this;
            return null;
        }
        #endregion
        #region Update
        /// <summary>
        /// The button's right edge is inset 0.065 from the row's width and the button is centred
        /// vertically; the same layout is used in GemChestItem.
        /// </summary>
        protected void	UpdateGuiPosition()
		{
			//Button
			Vector2		upperDescriptionBorderSize		= new Vector2(-0.065f, -0.03f);
			mButton.localPosition						= new Vector3(mWidth + upperDescriptionBorderSize.x - mButton.bounds.extents.x, -this.height*0.5f, -0.1f);
		}
        #endregion
    }
	public class	GemChestItem : ChestItem
	{
		private GuiComplexButton mButton;
        #region Constructors
        public 	GemChestItem(GameObject iRoot, float iWidth) : base(iRoot, iWidth)
		{
			// The button shows a gem icon and GameConfig.GoldChestPrice.
			mButton					= new GuiComplexButton(mRoot, ButtonTexture.Green, new ButtonConstructionElement[]{new IconElement(IconElement.IconType.Gem), new TextElement(GameConfig.GoldChestPrice.ToString())});
			
			ResetSize(iWidth);
			UpdateGuiPosition();
		}
        #endregion
        #region Properties
        protected override string		contentPrefabLocation	{get {return "Gui/Prorotype/Shop Gui/ZR2-resources-pack-3";}}
		protected override string		upperDescriptionTextKey			{get {return "ShopWindow_ChestGold_UpperText";}}
		protected override string		lowerDescriptionTextKey	{get {return "ShopWindow_ChestGold_LowerText";}}
		protected override string		chestTextureLocation	{get {return "Gui/Prorotype/Shop Gui/Chest_Gold";}}
		#endregion
        #region Methods
		public override void	ResetSize(float iWidth)
		{
			base.ResetSize(iWidth);
			UpdateGuiPosition();
		}
		public override SliderItem	RaycastButton(Ray iRay)
        {
            if (mButton.Raycast(iRay))
                return this;
            return null;
        }

        #endregion
        #region Update
        protected virtual void  UpdateGuiPosition()
		{
			//Button
			Vector2		upperDescriptionBorderSize		= new Vector2(-0.065f, -0.03f);
			mButton.localPosition						= new Vector3(mWidth + upperDescriptionBorderSize.x - mButton.bounds.extents.x, -this.height*0.5f, -0.1f);
		}
        #endregion
    }
	/// <summary>
	/// The base for in-app rows: two text meshes, an optional picture set by subclasses, and the
	/// product the click handler buys.
	/// </summary>
	public abstract class	InAppItem : BackplateItem
	{
		private readonly int	mPictureIndex;
		//
		protected GameObject	mTextureGO;
		//
		protected TextMesh		mUpperDescriptionTextMesh;
		protected TextMesh		mLowerDescriptionTextMesh;

		protected float			mWidth;
		//
		public readonly InAppProduct		product;
        #region Constructors
        public 	InAppItem(GameObject iRoot, InAppProduct iProduct, float iWidth) : base(iRoot)
		{
			product							= iProduct;
			//
			mUpperDescriptionTextMesh				= CreateTextMesh();
			mUpperDescriptionTextMesh.transform.localScale	= new Vector3(0.01076973f, 0.01148812f, 0.01148812f);
			mUpperDescriptionTextMesh.alignment		= TextAlignment.Center;
			// Upper text is anchored at its bottom and lower text at its top. Both are placed near
			// the row's middle (0.025 and 0.035 above it), so the upper text grows upward and the
			// lower text downward.
			mUpperDescriptionTextMesh.anchor		= TextAnchor.LowerCenter;
			//
			mLowerDescriptionTextMesh				= CreateTextMesh("Gui/Font/GOTHICB HiRes");
			mLowerDescriptionTextMesh.transform.localScale	= Vector3.one * 0.013f;
			mLowerDescriptionTextMesh.alignment		= TextAlignment.Center;
			mLowerDescriptionTextMesh.anchor		= TextAnchor.UpperCenter;
		}
        #endregion
        #region Properties
        protected abstract string		chestTextureLocation	{get;}
        //
        protected override string		backplateTextureLocation				{get {return "Gui/Prorotype/Shop Gui/ShopItem Pack New Backplate";}}
		protected override bool			backplateMeshIsPlane					{get{return true;}}
		/// <summary>
		/// In-app rows are 1.02 times the base height.
		/// </summary>
		public override float			height {get {return base.height * 1.02f;}}
		#endregion
		#region Methods
		public override void	ResetSize(float iWidth)
		{
			base.ResetSize(iWidth);
			mWidth					= iWidth;
			UpdateGuiPosition();
		}
        #endregion

        #region Update
        /// <summary>
        /// mTextureGO is null while the base constructor and ResetSize first run, so the picture is
        /// positioned only once a subclass has assigned it.
        /// </summary>
        protected virtual void  UpdateGuiPosition()
		{
			//Chest picture
			if(mTextureGO != null)
			{
				var			textureMeshBounds 			= mTextureGO.GetComponent<MeshRenderer>().bounds;
				Vector2		picturetBorderSize			= new Vector2(0.04f, -0.0f);
				mTextureGO.transform.localPosition		= new Vector3(textureMeshBounds.extents.x + picturetBorderSize.x, -this.height*0.5f + picturetBorderSize.y, -0.1f);
			}
			//Description
			mUpperDescriptionTextMesh.transform.localPosition	= new Vector3(mWidth*0.5f + 0.015f, -this.height*0.5f + 0.025f, -0.1f);
			mLowerDescriptionTextMesh.transform.localPosition	= new Vector3(mWidth*0.5f + 0.015f, -this.height*0.5f + 0.035f, -0.07f);
		}
        #endregion

    }
	public class	GemInAppItem : InAppItem
	{
        private	GuiComplexButton		mButton;
		//
		private BestOfferProp			bestOffer;

        #region Constructors
        public enum BestOfferProp
		{
			None, BestValue, BestOffer
		}
		//
		public 	GemInAppItem(GameObject iRoot, InAppProduct iProduct, bool iIsPlaceholder, float iWidth, BestOfferProp iBestOffer = BestOfferProp.None) : base(iRoot, iProduct, iWidth)
		{
			
			// The price label is built the same way as in PackItem: price followed by the symbol,
			// or by the code when there is no symbol.
			var currency = "";
			//
			if(!string.IsNullOrEmpty(iProduct.currencySymbol))
				currency = iProduct.price + iProduct.currencySymbol;
			else
				currency = iProduct.price + iProduct.currencyCode;
			//
			if(!iIsPlaceholder)
			{
				// bestOffer is set only for live buttons; placeholders keep None, so Update never
				// casts a plain button to a badge button.
				bestOffer = iBestOffer;
				if(iBestOffer == BestOfferProp.None)
					mButton			= new GuiComplexButton(mRoot, ButtonTexture.Green, new ButtonConstructionElement[]{new TextElement(currency)});
				else if(iBestOffer == BestOfferProp.BestValue)
					mButton			= new GuiBestValueButton(mRoot, ButtonTexture.Green, new ButtonConstructionElement[]{new TextElement(currency){scale = 0.015f}});
				else if(iBestOffer == BestOfferProp.BestOffer)
					mButton			= new GuiBestOfferButton(mRoot, ButtonTexture.Green, new ButtonConstructionElement[]{new TextElement(currency){scale = 0.015f}});
			}
			else{
				mButton			= new GuiComplexButton(mRoot, ButtonTexture.Green, new ButtonConstructionElement[]{new IconElement(IconElement.IconType.NoWiFi){scale = 0.13f}});
			}

			// The product name goes on top and "x" plus inAppValue below (for example x330 for a
			// value of 330), in a yellow colour.
			mUpperDescriptionTextMesh.text						= iProduct.name;
			//
			mLowerDescriptionTextMesh.text						= ("x" + iProduct.inAppValue);
			mLowerDescriptionTextMesh.color						= new Color32(232, 224, 2, 255);
			//
			mTextureGO											= LoadGemInAppTexture(mRoot, ResourceUtils.GetInAppAssociatedTexturePath(iProduct));
			//
			ResetSize(iWidth);
			UpdateGuiPosition();
		}
        #endregion
        #region Properties
        /// <summary>
        /// A path prefix that this class never reads; the picture path comes from
        /// ResourceUtils.GetInAppAssociatedTexturePath instead.
        /// </summary>
        protected override string		chestTextureLocation	{get {return "Gui/Prorotype/Shop Gui/InAppIcon/InAppIcon_";}}
        #endregion
        #region Methods
		public override void	ResetSize(float iWidth)
		{
			base.ResetSize(iWidth);
			UpdateGuiPosition();
		}

        #endregion

        #region Update
		public override void	Update(float deltaTime)
		{
			base.Update(deltaTime);
			// Only badge buttons animate, and the cast matches the button type the constructor
			// chose for the same bestOffer value.
			if(bestOffer == BestOfferProp.BestValue)
				((GuiBestValueButton)mButton).UpdateBestOfferAnimation(deltaTime);
			else if(bestOffer == BestOfferProp.BestOffer)
				((GuiBestOfferButton)mButton).UpdateBestOfferAnimation(deltaTime);
		}
		public override SliderItem RaycastButton(Ray iRay)
        {
            if (mButton.Raycast(iRay))
                return this;
            return null;
        }
		/// <summary>
		/// This hides InAppItem's version, so InAppItem.ResetSize lays out text and picture, and
		/// then GemInAppItem.ResetSize places the button.
		/// </summary>
		protected void UpdateGuiPosition()
		{
			//Button
			Vector2		upperDescriptionBorderSize		= new Vector2(-0.065f, -0.03f);
			mButton.localPosition						= new Vector3(mWidth + upperDescriptionBorderSize.x - mButton.bounds.extents.x, -this.height*0.5f, -0.1f);
		}
        #endregion

		#region Destroy
		public override void Destroy()
		{
			base.Destroy();
		}
		#endregion
		#region InAppItemSpecific
		private GameObject		LoadGemInAppTexture(GameObject iRoot, string iTexturePath)
		{
			GameObject		pictureGO		= ResourceUtils.AssemblePlaneGOFromTexture(iTexturePath, ResourceUtils.MaterialType.Gui);
			pictureGO.name					= "Chest Picture";
			pictureGO.transform.parent		= iRoot.transform;
			pictureGO.layer					= Layer;
			pictureGO.transform.localScale	*= 0.43f;
			
			return pictureGO;
		}
		#endregion
	}
	public class	DebugItem : BackplateItem
	{
		private TextMesh		mTextMesh;
		public	DebugItem(GameObject iRoot, float iWidth, string iDebugMessage) : base(iRoot)
		{
			mTextMesh				= CreateTextMesh();
			mTextMesh.text			= iDebugMessage;
			//
			mTextMesh.transform.localPosition	= new Vector3(iWidth * 0.5f, -this.height*0.5f, -0.1f);
			this.ResetSize(iWidth);
		}
		#region Properties
        protected override string			backplateTextureLocation	{get {return "Gui/Prorotype/Shop Gui/ShopItem Backplate";}}
		protected override bool				backplateMeshIsPlane		{get {return false;}}
		#endregion
	}

	/// <summary>
	/// Wraps a single slider click category chosen from the Type enum.
	/// </summary>
	public class SliderClick
	{
		public enum Type{PackItem, FreeChest, KeyChest, GemChest, InApp};
		public readonly Type type;

		public SliderClick(Type iType)
		{
			type = iType;
		}
	}
#endregion
}
