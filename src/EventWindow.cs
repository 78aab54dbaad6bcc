/*
 * Builds a main-menu window for a community event: a scrolling list with a header, an event panel
 * showing global and personal contribution with contribute and share buttons, and one card per
 * event reward. Progress is the profile's accumulated contribution divided by the event target.
 * Each reward becomes unlockable once that fraction reaches its availability point, and clicking
 * an unlockable card buys the character through the shop. The slider is rebuilt on each enable and
 * cleared on disable, so cards read profile data as of that enable. Once the event is completed
 * and every reward is owned, the event data is removed from the profile and a closing popup is
 * shown.
 */
using System.Collections.Generic;
using System;
using System.Globalization;
using System.Linq;
using Assets.Scripts.Network;
using Network.Api.Data;
using UnityEngine;
using Object = UnityEngine.Object;
using Rect = UnityEngine.Rect;
using Vector2 = UnityEngine.Vector2;

public class EventWindow : MenuWindow
{
	private const float SliderZDepth = 0.2f;
	private const float SliderMaxWidth = 5.0f;

	private const float BackgroundZDepth = 0.3f;

	private GameObject mRoot;
	private Action<MainMenuGui.State> mStateSwitch;
	private MenuResourceIndicator mResourceIndicator;

	private GameObject mUpperMenuBackplate;
	private GameObject mMiddleMenuBackplate;
	/// <summary>
	/// Set by OnEnable and cleared by OnDisable. The contribution callback stays attached while the
	/// window is hidden, so this flag decides whether it plays its sound.
	/// </summary>
	private bool mEnabled;

	private EventSlider mSlider;

	/// <summary>
	/// World y of the bottom edge of the top backplate, written by UpdateGuiPositions. OnInputClick
	/// passes only clicks below it to the slider.
	/// </summary>
	private float mResourceIndicatorHeight;

	/// <summary>
	/// Static so GetCharacterIsRewarded can be called without an instance. Every constructor
	/// reassigns it, and it stays null until the first EventWindow is built.
	/// </summary>
	private static EventReward[] mEventRewards;

	private const float mScale = 1.0f;

	/// <summary>
	/// Creates the window's own GUI camera, the resource indicator, the two backplates, the reward
	/// table and the slider, then subscribes to contribution callbacks from the event server
	/// client.
	/// </summary>
	public EventWindow (GameObject iRoot, Action<MainMenuGui.State> iStateSwitch, MainMenuGui iMainMenuGui) : base (iStateSwitch, iMainMenuGui)
	{
		mRoot = iRoot;
		mStateSwitch = iStateSwitch;

		mGuiCamera = CreateCamera (iRoot, "Event Window");

		// The indicator's callback sends the menu back to the Main state.
		mResourceIndicator = new MenuResourceIndicator (mGuiCamera, () => { iStateSwitch (MainMenuGui.State.Main); } );

		mUpperMenuBackplate = AssamblePlaneGameObject (mGuiCamera, mScale,
			"Gui/Prorotype/Menu Gui/AvatarSelectionOpaqueBackground",
			"Upper Menu Backplate",
			ResourceUtils.MaterialType.Gui);
		mMiddleMenuBackplate = AssamblePlaneGameObject (mGuiCamera, mScale,
			"Gui/Prorotype/Menu Gui/AvatarSelectionOpaqueBackground",
			"Middle Menu Backplate",
			ResourceUtils.MaterialType.Gui);

		// Availability points are fractions of the event target. At 300 of 1000 contributed (0.3),
		// the first two rewards (0.0625 and 0.25) are unlockable and the last (1.0) is not.
		// Milestone points are passed separately to the progress bar.
		mEventRewards = new []
		{
			new EventReward
			{
				type = EventReward.Type.Character,
				rewardCharacterName = "Cookie",
				availabilityPoint = 2 / 32f,
				milestonePoint = 1 / 5f,
				rewardPriceDisplay = 250000,
				rewardTextureLocation = "Gui/Prorotype/Event Gui/Winter/CookeReward",
				milestoneTextureLocation = "Gui/Prorotype/Event Gui/Winter/CookieMilestone"
			},

			new EventReward
			{
				type = EventReward.Type.Character,
				rewardCharacterName = "Zanta",
				availabilityPoint = 1 / 4f,
				milestonePoint = 1 / 2f,
				rewardPriceDisplay = 1000000,
				rewardTextureLocation = "Gui/Prorotype/Event Gui/Winter/ZantaReward",
				milestoneTextureLocation = "Gui/Prorotype/Event Gui/Winter/ZantaMilestone"
			},

			new EventReward
			{
				type = EventReward.Type.Character,
				rewardCharacterName = "Mutant_05",
				availabilityPoint = 1f,
				milestonePoint = 1f,
				rewardPriceDisplay = 4000000,
				rewardTextureLocation = "Gui/Prorotype/Event Gui/Winter/MonsterZantaReward",
				milestoneTextureLocation = "Gui/Prorotype/Event Gui/Winter/MonsterZantaMilestone"
			}
		};

		mSlider = new EventSlider (mRoot);

		// Any contribution result plays the fill sound, but only while the window is enabled.
		NetworkController.eventServerClient.ContributionCallbackReceived += (iB) =>
		{
			if(!mEnabled)
				return;

			SoundSystem.PlayAudioClip ("menu-score-fill2", 1);
		};
	}

	/// <summary>
	/// True only when a profile exists, the tutorial is completed, the profile holds event data and
	/// the event server client reports the event as available.
	/// </summary>
	public static bool availble
	{
		get
		{
			bool availableValue = true;
			return  ProfileManager.profile != null &&
						ProfileManager.tutorialState == TutorialController.TutorialState.Completed &&
						ProfileManager.profile.prodEventData != null &&
						NetworkController.eventServerClient.eventAvailable == availableValue;
		}
	}

	/// <summary>
	/// Reports whether a character name is one of the event's character rewards. It returns false
	/// while mEventRewards is null or empty, so before any window is constructed every name is
	/// reported as not rewarded.
	/// </summary>
	public static bool GetCharacterIsRewarded (string iName)
	{
		if(mEventRewards == null || mEventRewards.Length == 0)
			return false;

		return mEventRewards.Any (_reward => _reward.type == EventReward.Type.Character && _reward.rewardCharacterName.Equals (iName));
	}

	/// <summary>
	/// The resource indicator is always updated with a zero delta. Only the slider receives the
	/// real frame time.
	/// </summary>
	public override void Update (float iDeltaTime)
	{
		mResourceIndicator.Update (0);
		mSlider.Update (iDeltaTime);
	}

	/// <summary>
	/// Lays out the top backplate under the resource icons, the middle backplate below it, and the
	/// slider's rectangle, all from the camera's view bounds.
	/// </summary>
	public override void UpdateGuiPositions ()
	{
		mResourceIndicator.UpdateGuiPositions (0);

		// World point of the viewport's top-left corner (viewport 0,1). Its y is the top of the
		// view, and twice its x sets the backplate widths.
		Vector3 upperRight = mGuiCamera.ViewportToWorldPoint (new Vector3 (0, 1, 0));

		// Distance from the top of the view down to the bottom of the resource icons. The top
		// backplate extends a further 0.04 below that.
		float height = upperRight.y - mResourceIndicator.iconBoundY;

		float topBackplateHeight = 0.04f;
		float totalTopBackplateHeight = height + topBackplateHeight;


		mUpperMenuBackplate.transform.position = new Vector3 (0, upperRight.y - totalTopBackplateHeight * 0.5f, 0);
		mUpperMenuBackplate.transform.localScale = new Vector3 (upperRight.x * 2, 0, totalTopBackplateHeight);

		float totalBottomBackplateHeight = totalTopBackplateHeight;

		// The middle backplate is centred at -total/2 and is 2*top - total tall, so for a view
		// centred on zero it spans from the bottom of the top backplate down to the bottom of the
		// view.
		mMiddleMenuBackplate.transform.position = new Vector3 (0, -totalBottomBackplateHeight * 0.5f, BackgroundZDepth);
		mMiddleMenuBackplate.transform.localScale = new Vector3 (upperRight.x * 2, 0, upperRight.y * 2 - totalTopBackplateHeight);




		// Width is twice the negated corner x, clamped to the range 0 to SliderMaxWidth.
		float sliderWidth = Mathf.Clamp (-upperRight.x * 2, 0, SliderMaxWidth);
		mSlider.rect = new Rect (new Vector2 (0, upperRight.y - totalTopBackplateHeight),
			new Vector2 (sliderWidth, upperRight.y * 2 - totalTopBackplateHeight));

		mResourceIndicatorHeight = upperRight.y - totalTopBackplateHeight;
	}

	#region Implementation of MenuWindow

	/// <summary>
	/// The slider's items are discarded on disable, so the next enable builds them from fresh
	/// profile data.
	/// </summary>
	protected override void OnDisable ()
	{
		mEnabled = false;
		mResourceIndicator.enable = false;
		mSlider.Clear ();
	}

	/// <summary>
	/// TryFinalizeEvent runs after loading items, so a completed event whose rewards are all owned
	/// is closed as soon as the window opens.
	/// </summary>
	protected override void OnEnable ()
	{
		mEnabled = true;
		mResourceIndicator.enable = true;

		mSlider.LoadItems (mEventRewards);

		TryFinalizeEvent ();
	}

	private void ResetSlider ()
	{
		mSlider.Clear ();
		mSlider.LoadItems (mEventRewards);
	}

	/// <summary>
	/// The resource indicator sees every release. The slider sees only clicks below the top
	/// backplate, so taps on the header area never trigger list items.
	/// </summary>
	protected override void OnInputClick (Ray iRay)
	{
		mResourceIndicator.OnInputRelease (iRay);

		if (iRay.origin.y < mResourceIndicatorHeight)
		{
			SliderItem click = mSlider.OnInputClick (iRay);

			if (click != null)
				ProcessOptionClick (click);
		}
	}

	protected override void OnInputBegan (Ray iRay)
	{
		mSlider.OnInputBegan (iRay);
	}

	protected override void OnInputDrag (Ray iRay)
	{
		mSlider.OnInputDrag (iRay);
	}

	protected override void OnInputEnded (Ray iRay)
	{
		mSlider.OnInputEnded (iRay);
	}

	#endregion

	/// <summary>
	/// A hit on the event panel sends a contribution unless the event is completed. A hit on a
	/// reward card selects an owned character, buys an unlockable one, or returns to Main for one
	/// that is still locked.
	/// </summary>
	private void ProcessOptionClick (SliderItem iClick)
	{
		if (iClick is EventItem)
		{
			if(!ProfileManager.profile.prodEventData.isEventCompleted)
				NetworkController.eventServerClient.MakeContribution ();
		}
		else if (iClick is EventRewardItem)
		{
			EventRewardItem _rewardItem = (EventRewardItem) iClick;

			bool purchased = ShopManager.GetCharacterPurchased (_rewardItem.mReward.rewardCharacterName);
			if(purchased)
			{
				// The state switch comes before the lookup, so the Avatars window is active when
				// TrySelectCharacter is asked to highlight the reward.
				mStateSwitch (MainMenuGui.State.Avatars);
				(mStateManager.mMenuWindows[(int)MainMenuGui.State.Avatars] as CharacterWindowUI.CharacterWindow).TrySelectCharacter (_rewardItem.mReward.rewardCharacterName);
				return;
			}

			// Same progress fraction as EventRewardItem.UpdateStatus: for example, 500 of 2000
			// gives 0.25.
			float progress = (float) ProfileManager.profile.prodEventData.eventAccumulatedContribution / ProfileManager.profile.prodEventData.eventTargetContribution;
			bool availableForUnlock = _rewardItem.mReward.availabilityPoint <= progress;

			if(availableForUnlock)
			{
				// FirstOrDefault on a dictionary returns a default pair whose Value is null when
				// no key matches, which the next check catches.
				KeyValuePair<string, CharacterData> characterData = Database.Characters.mCharacterDatas.FirstOrDefault (_item => _item.Key.Equals (_rewardItem.mReward.rewardCharacterName));
				if(characterData.Value == null)
				{
					Debug.LogError ("EventWindow: Unable to unlock character " + _rewardItem.mReward.rewardCharacterName + ". Unable to locate character in database.");
					return;
				}

				bool unlockSuccess = ShopManager.TryPurchaseCharacter (characterData.Value);

				if (unlockSuccess)
					SoundSystem.PlayAudioClip ("menu-key-pick-up1", 1f);

				// Called whether or not the purchase succeeded, so buying the last reward of a
				// completed event closes the event immediately.
				TryFinalizeEvent ();
			}
			else
			{
				mStateSwitch (MainMenuGui.State.Main);
				return;
			}
		}
	}

	/// <summary>
	/// Closes the event only when the profile has event data, the event is completed and every
	/// reward character is owned. It clears the profile's event data, saves, returns to Main and
	/// then shows the end popup.
	/// </summary>
	private void TryFinalizeEvent ()
	{
		if (ProfileManager.profile.prodEventData == null)
			return;

		bool isEventEnded = ProfileManager.profile.prodEventData.isEventCompleted;
		if(!isEventEnded)
			return;

		// Every reward in the table is checked, so one unowned reward keeps the event open.
		bool isAllRewardsAchieved = mEventRewards.Select (_item => ShopManager.GetCharacterPurchased(_item.rewardCharacterName)).All (_condition => _condition == true);
		if(!isAllRewardsAchieved)
			return;

		ProfileManager.profile.prodEventData = null;
		ProfileManager.SaveActiveProfile ();
		mStateSwitch (MainMenuGui.State.Main);

		// Created after the state switch, so the popup is placed on the camera of whichever window
		// is active at that point.
		new EventEndPopup (mStateManager.activeWindow.mGuiCamera);
	}

	/// <summary>
	/// Describes one event reward. availabilityPoint is the progress fraction at which it can be
	/// unlocked, milestonePoint is where the progress bar places its marker, and rewardPriceDisplay
	/// is only shown as text.
	/// </summary>
	public class EventReward
	{
		public enum Type
		{
			Character
		}

		public float availabilityPoint;
		public string rewardCharacterName;
		public int rewardPriceDisplay;
		public string rewardTextureLocation;
		public float rewardTextureScale = 1f;
		public string milestoneTextureLocation;
		public float milestonePoint;
		public Type type;
	}

	private class EventSlider : Slider
	{
		public EventSlider (GameObject iRoot) : base (iRoot) {	}

		/// <summary>
		/// Rebuilds the list in a fixed order: header, event panel, then one card per reward. Each
		/// item takes its width from the current rect, so items match whatever rect
		/// UpdateGuiPositions last set.
		/// </summary>
		public void LoadItems (EventReward[] iEventRewards)
		{
			mItems = new List<SliderItem> ();

			mItems.Add (new GroupHeader (mRoot, rect.size.x, TextManager.GetText ("EventWindow_Header")));

			mItems.Add (new EventItem (mRoot, iEventRewards, rect.size.x));

			foreach (EventReward _reward in iEventRewards)
				mItems.Add (new EventRewardItem (mRoot, _reward, rect.size.x));

			UpdateItemsPosition ();
		}
	}

	/// <summary>
	/// Card for one reward. Every Update recomputes its status from the shop and the event
	/// progress, and a status change swaps its button and check indicator.
	/// </summary>
	public class EventRewardItem : BackplateItem
	{
		private const float BasePictureSize = 0.35f;
		private const float ContentPictureSize = 0.25f;

		/// <summary>
		/// None is only the initial value. UpdateStatus never assigns it, so the first status
		/// assignment always counts as a change.
		/// </summary>
		enum Status
		{
			None,
			Locked,
			CanBeUnlocked,
			Unlocked
		}

		#region Visual members

		protected GameObject mChestPictureGO;
		protected TextMesh mUpperDescriptionTextMesh;
		protected TextMesh mPriceTextMesh;

		#endregion
		public readonly EventReward mReward;
		protected float mWidth;

		private GuiComplexButton mButton;
		private GameObject mCheckIndicator;

		private Status mStatus;

		private MeshRenderer mCheckIndicatorRenderer;

		public EventRewardItem (GameObject iRoot, EventReward iReward, float iWidth) : base (iRoot)
		{
			mReward = iReward;
			mWidth = iWidth;

			mChestPictureGO = CreateChestPicture (mRoot, iReward.rewardTextureLocation, iReward.rewardTextureScale);

			mCheckIndicator = CreateCheckIndicator (mRoot, out mCheckIndicatorRenderer);

			mUpperDescriptionTextMesh = CreateTextMesh (null);
			mUpperDescriptionTextMesh.transform.localScale = Vector3.one * 0.01431716f;
			mUpperDescriptionTextMesh.alignment = TextAlignment.Center;
			mUpperDescriptionTextMesh.lineSpacing = 0.85f;
			mUpperDescriptionTextMesh.anchor = TextAnchor.MiddleCenter;

			if (iReward.type == EventReward.Type.Character)
				mUpperDescriptionTextMesh.text = TextManager.GetText (iReward.rewardCharacterName + "_ShopName");


			mPriceTextMesh = CreateTextMesh (null);
			mPriceTextMesh.transform.localScale = Vector3.one * 0.022f;
			mPriceTextMesh.alignment = TextAlignment.Center;
			mPriceTextMesh.lineSpacing = 0.85f;
			mPriceTextMesh.anchor = TextAnchor.MiddleRight;
			mPriceTextMesh.color = new Color32 (234, 217, 25, 255);

			// A cloned invariant format with "." as the group separator renders 250000 as
			// "250.000".
			NumberFormatInfo _numberInfo = (NumberFormatInfo) CultureInfo.InvariantCulture.NumberFormat.Clone ();
			_numberInfo.NumberGroupSeparator = ".";

			mPriceTextMesh.text = iReward.rewardPriceDisplay.ToString ("#,0", _numberInfo);

			// Update(0) runs UpdateStatus, which leaves None and builds the first button.
			// RaycastButton relies on that button existing.
			ResetSize (iWidth);
			Update (0);
		}

		/// <summary>
		/// Repeated assignments of the same status do nothing. A change sets the check indicator
		/// material's _Lerp to 0 for CanBeUnlocked or Unlocked and to 1 for Locked, then rebuilds
		/// the button.
		/// </summary>
		private Status status
		{
			get { return mStatus; }
			set
			{
				if (mStatus == value)
					return;

				mStatus = value;

				if(value == Status.CanBeUnlocked || value == Status.Unlocked)
					mCheckIndicatorRenderer.material.SetFloat ("_Lerp", 0);
				else
					mCheckIndicatorRenderer.material.SetFloat ("_Lerp", 1);

				RebuildButton (value);
			}
		}

		protected override string backplateTextureLocation
		{
			get { return "Gui/Prorotype/Shop Gui/ShopItem Pack New Backplate"; }
		}

		protected override bool backplateMeshIsPlane
		{
			get { return true; }
		}

		public override float height
		{
			get { return base.height * 0.95f; }
		}

		public override void Update (float iDeltaTime)
		{
			base.Update (iDeltaTime);

			UpdateStatus ();
		}

		/// <summary>
		/// An owned character shows as Unlocked whatever the progress. Otherwise progress at or
		/// above availabilityPoint gives CanBeUnlocked, and anything below it gives Locked.
		/// </summary>
		private void UpdateStatus ()
		{
			bool charPurchased = ShopManager.GetCharacterPurchased (mReward.rewardCharacterName);
			if (charPurchased)
			{
				status = Status.Unlocked;
				return;
			}

			float progress = (float) ProfileManager.profile.prodEventData.eventAccumulatedContribution / ProfileManager.profile.prodEventData.eventTargetContribution;

			bool availableForUnlock = mReward.availabilityPoint <= progress;
			if (availableForUnlock)
			{
				status = Status.CanBeUnlocked;
			}
			else
			{
				status = Status.Locked;
			}
		}

		/// <summary>
		/// Destroys the previous button before creating the blue or green one for the new state,
		/// then repositions, because placement depends on the new button's bounds.
		/// </summary>
		private void RebuildButton(Status iState)
		{
			if (mButton != null)
			{
				mButton.Destroy ();
			}

			if (iState == Status.Locked)
			{
				mButton = new GuiComplexButton (mRoot,
					ButtonTexture.Blue, new ButtonConstructionElement[]
					{
						new TextElement (TextManager.GetText ("Button_RUN"))
					},
					0.012f);
			}
			else if (iState == Status.CanBeUnlocked)
			{
				mButton = new GuiComplexButton (mRoot,
					ButtonTexture.Green, new ButtonConstructionElement[]
					{
						new TextElement (TextManager.GetText ("Button_UNLOCK"))
					},
					0.012f);
			}
			else if (iState == Status.Unlocked)
			{
				mButton = new GuiComplexButton (mRoot,
					ButtonTexture.Green, new ButtonConstructionElement[]
					{
						new TextElement (TextManager.GetText ("Button_SELECT"))
					},
					0.012f);
			}


			UpdateGuiPosition ();

		}

		#region Overrides of ListItem

		public override void ResetSize (float iWidth)
		{
			base.ResetSize (iWidth);

			mWidth = iWidth;

			UpdateGuiPosition ();
		}

		#endregion

		/// <summary>
		/// The chest picture sits on the left, the name and check indicator are centred, and the
		/// button is right-aligned 0.065 from the card edge by subtracting its half-width.
		/// </summary>
		protected virtual void UpdateGuiPosition ()
		{
			Vector2 _chestPictureOffset = new Vector2 (0.22f, -0.015f);
			mChestPictureGO.transform.localPosition = new Vector3 (_chestPictureOffset.x, -height * 0.5f + _chestPictureOffset.y, -0.1f);

			mUpperDescriptionTextMesh.transform.localPosition = new Vector3 (mWidth * 0.5f, -height * 0.28f, -0.1f);

			mCheckIndicator.transform.localPosition = new Vector3 (mWidth * 0.5f, -height * 0.65f, -0.1f);


			Vector2 _buttonOffset = new Vector2 (-0.065f, 0.05f);
			if (mButton != null)
			{
				mButton.localPosition = new Vector3 (mWidth + _buttonOffset.x - mButton.bounds.extents.x, -height * 0.5f - _buttonOffset.y, -0.1f);
			}


			// The price text is anchored MiddleRight at the same x as the button's right edge, so
			// the two right edges line up, with the price 0.08 above the card's middle.
			mPriceTextMesh.transform.localPosition = new Vector3 (mWidth + _buttonOffset.x, -height * 0.5f + 0.08f, -0.1f);
		}

		public override SliderItem RaycastButton (Ray iRay)
		{
			if (mButton.Raycast (iRay))
				return this;

			return null;
		}




		#region Object building members

		/// <summary>
		/// Parents the picture to the card's root, puts it on the item's layer and multiplies the
		/// texture's own scale by BasePictureSize times the per-reward scale.
		/// </summary>
		private GameObject CreateChestPicture (GameObject iRoot,string iTextureLocation, float iScale)
		{
			GameObject _chestPictureGO = ResourceUtils.AssemblePlaneGOFromTexture (
				iTextureLocation,
				ResourceUtils.MaterialType.Gui,
				"Chest Picture");

			_chestPictureGO.transform.parent = iRoot.transform;
			_chestPictureGO.layer = Layer;

			_chestPictureGO.transform.localScale *= BasePictureSize * iScale;

			return _chestPictureGO;
		}

		private GameObject CreateCheckIndicator (GameObject iRoot, out MeshRenderer outRenderer)
		{
			GameObject _checkIndicatorGo = ResourceUtils.AssemblePlaneGOFromTexture (
				"Gui/Prorotype/Buttons/Indicator_Check",
				ResourceUtils.MaterialType.GuiGrayScale,
				"Check Indicator");

			_checkIndicatorGo.transform.parent = iRoot.transform;
			_checkIndicatorGo.layer = Layer;

			_checkIndicatorGo.transform.localScale *= 0.15f;

			outRenderer = _checkIndicatorGo.GetComponent <MeshRenderer> ();
			return _checkIndicatorGo;
		}

		#endregion
	}

	/// <summary>
	/// Event panel showing the community total, the player's own contribution, a progress bar with
	/// reward milestones, and share and contribute buttons. Every frame it eases the displayed
	/// values towards the profile data.
	/// </summary>
	private class EventItem : BackplateItem
	{
		private float mWidth;

		private GuiComplexButton mContributeButton;
		private GuiComplexButton mShareButton;

		private TextMeshShadow mEventValueAccumulatedHeaderTM;
		private TextMeshShadow mEventValueAccumulatedTM;
		private TextMeshShadow mEventDescriptionTM;
		private TextMeshShadow mEventValueUserContributionTM;

		private EventProgressBar mProgressBar;

		private GameObject mContributionCounterBackplate;

		/// <summary>
		/// Starts at -1 so the first real value always differs and writes the text.
		/// </summary>
		private int mAccumulatedDisplay = -1;
		private int mContributionDisplay = -1;

		private int accumulatedDisplay
		{
			get
			{
				return mAccumulatedDisplay;
			}
			set
			{
				if(value == mAccumulatedDisplay)
					return;

				mAccumulatedDisplay = value;

				NumberFormatInfo _numberInfo = (NumberFormatInfo) CultureInfo.InvariantCulture.NumberFormat.Clone ();
				_numberInfo.NumberGroupSeparator = ".";

				mEventValueAccumulatedTM.text = mAccumulatedDisplay.ToString ("#,0", _numberInfo);
			}
		}

		private int contributionDisplay
		{
			get
			{
				return mContributionDisplay;
			}
			set
			{
				if(value == mContributionDisplay)
					return;

				mContributionDisplay = value;

				mEventValueUserContributionTM.text = mContributionDisplay.ToString ();
			}
		}

		/// <summary>
		/// A share sets this flag and resets the timer. Update then counts the time, and after 2
		/// seconds it doubles the player's accumulated contribution.
		/// </summary>
		private bool mSharingInProgress;
		private float mSharingTime;

		public EventItem (GameObject iRoot, EventReward[] iEventRewards, float iWidth) : base (iRoot)
		{
			mWidth = iWidth;

			EventData _data = ProfileManager.profile.prodEventData;

			mEventValueAccumulatedHeaderTM = BuildTextMeshShadow (0.009f);
			mEventValueAccumulatedHeaderTM.color = new Color32 (234, 217, 25, 255);

			mEventValueAccumulatedTM = BuildTextMeshShadow (0.025f);
			mEventValueAccumulatedTM.color = new Color32 (255, 250, 83, 255);

			mEventDescriptionTM = BuildTextMeshShadow (0.008f);
			mEventDescriptionTM.anchor = TextAnchor.UpperCenter;

			mEventValueAccumulatedHeaderTM.text = TextManager.GetText ("EventWindow_AccamulatedPrefix");
			mEventDescriptionTM.text = TextManager.GetText ("EventWindow_EventDescription");

			mEventValueUserContributionTM = BuildTextMeshShadow (0.012f);


			mContributionCounterBackplate = ResourceUtils.AssemblePlaneGOFromTexture (
				"Gui/Prorotype/Event Gui/DestroyIndicatorBackplate",
				ResourceUtils.MaterialType.Gui,
				"Indicator Backplate");
			mContributionCounterBackplate.layer = Layer;
			mContributionCounterBackplate.transform.parent = mRoot.transform;
			mContributionCounterBackplate.transform.localScale *= 0.22f;


			// The bar spans 90% of the panel width and gets one milestone per reward, built from
			// its texture, availability point and milestone point.
			mProgressBar = new EventProgressBar (mRoot, 
									iWidth * 0.9f,
									_data.eventTargetContribution,
									iEventRewards.Select (_item => new EventProgressBar.MileStone (_item.milestoneTextureLocation, _item.availabilityPoint, _item.milestonePoint)).ToArray ());

			mContributeButton = new GuiComplexButton (mRoot, ButtonTexture.OrangeExtraWide, 0.135f, true,
			                                          new ButtonConstructionElement[]
			                                          {
				                                          new TextElement (TextManager.GetText ("Button_ContributeEvent"))
			                                          },
			                                          0.012f);

			mShareButton = new GuiComplexButton (mRoot, ButtonTexture.DarkBlueExtraWide, 0.135f, true,
			                                     new ButtonConstructionElement[]
			                                     {
				                                     new IconElement (IconElement.IconType.Share),
				                                     new TextElement (TextManager.GetText ("Button_SHARE")) {scale = 0.013f},
				                                     new TextElement ("x2"){scale = 0.013f, color = new Color32(232, 224, 2, 255)}
			                                     },
			                                     0.012f);

			ResetSize (iWidth);

			accumulatedDisplay = ProfileManager.profile.prodEventData.eventAccumulatedContribution;
			// The very large delta makes every MoveTowards in Update reach its target at once, so
			// the panel shows final values on its first frame instead of animating from zero.
			Update (100000000000);
		}

		public override void Update (float iDeltaTime)
		{
			base.Update(iDeltaTime);

			if(mSharingInProgress)
			{
				mSharingTime += iDeltaTime;

				// Once more than 2 seconds have passed since the share, the share token is used
				// up, the contribution is doubled and the profile is saved. The token check in
				// Update then keeps the share button faded.
				if(mSharingTime > 2)
				{
					mSharingInProgress = false;
					ProfileManager.profile.eventShareToken = false;
					ProfileManager.profile.accumulatedEventContribution *= 2;
					ProfileManager.SaveActiveProfile();
				}
			}

			int contribution = ProfileManager.profile.accumulatedEventContribution;
			int accumulated = ProfileManager.profile.prodEventData.eventAccumulatedContribution;

			// The shown total climbs by up to 600 per second and is truncated to int on each step.
			accumulatedDisplay = (int) Mathf.MoveTowards (accumulatedDisplay, accumulated, iDeltaTime * 600);

			contributionDisplay = contribution;

			float globalProgress = 0;
			// Global progress stays 0 until there is any accumulated contribution, then becomes
			// accumulated divided by target.
			if (ProfileManager.profile.prodEventData.eventAccumulatedContribution > 0)
				globalProgress = (float) ProfileManager.profile.prodEventData.eventAccumulatedContribution / ProfileManager.profile.prodEventData.eventTargetContribution;

			mProgressBar.globalContribution = Mathf.MoveTowards (mProgressBar.globalContribution, globalProgress, iDeltaTime * 1.5f);

			float localProgress = 0;
			if (ProfileManager.profile.eventPlayerContribution > 0)
			{
				const int contributionMultiplyer = 10;
				// The player's contribution is weighted tenfold against the total and clamped to
				// 0..1: 5 contributed out of 200 gives 50/200 = 0.25.
				localProgress = Mathf.Clamp01 (ProfileManager.profile.eventPlayerContribution * contributionMultiplyer / (float)ProfileManager.profile.prodEventData.eventAccumulatedContribution);
			}

			mProgressBar.localContribution = Mathf.MoveTowards (mProgressBar.localContribution, localProgress, iDeltaTime * 1.5f);
			mProgressBar.Update (iDeltaTime);

			// Both buttons need a positive contribution, and sharing also needs the profile's
			// share token. These flags only drive the fades, which ease to full opacity or 0.35 at
			// 3 units per second.
			shareBtnEnabled = contribution > 0 && ProfileManager.profile.eventShareToken;
			contributeBtnEnabled = contribution > 0;

			mShareButton.transparency = Mathf.MoveTowards (mShareButton.transparency, shareBtnEnabled ? 1f : 0.35f, iDeltaTime * 3);
			mContributeButton.transparency = Mathf.MoveTowards (mContributeButton.transparency, contributeBtnEnabled ? 1f : 0.35f, iDeltaTime * 3);
		}

		public override float height
		{
			get { return 1.3f; }
		}

		private bool contributeBtnEnabled { get; set; }
		private bool shareBtnEnabled { get; set; }

		protected string prefabLocation
		{
			get { return "Gui/Prorotype/Event Gui/Event Display"; }
		}

		#region Implementation of BackplateItem

		protected override string backplateTextureLocation
		{
			get { return "Gui/Prorotype/Shop Gui/ShopItem Pack Backplate"; }
		}

		protected override bool backplateMeshIsPlane
		{
			get { return false; }
		}

		#endregion

		#region Overrides of ListItem

		public override void ResetSize (float iWidth)
		{
			base.ResetSize (iWidth);

			mWidth = iWidth;
			UpdateGuiPosition ();
		}

		/// <summary>
		/// Stacks the header, the total and the description down from the panel top using their
		/// text bounds. The bar sits at 55% of the height and the contribution counter at 70.5%,
		/// with the two buttons along the bottom edge.
		/// </summary>
		private void UpdateGuiPosition ()
		{
			mEventValueAccumulatedHeaderTM.localPosition = new Vector3 (mWidth * 0.5f, -mEventValueAccumulatedHeaderTM.bounds.extents.y - 0.03f, -0.01f);
			mEventValueAccumulatedTM.localPosition = new Vector3 (mWidth * 0.5f, mEventValueAccumulatedHeaderTM.localPosition.y - mEventValueAccumulatedHeaderTM.bounds.size.y - 0.04f, -0.01f);
			mEventDescriptionTM.localPosition = new Vector3 (mWidth * 0.5f, mEventValueAccumulatedTM.localPosition.y - mEventValueAccumulatedHeaderTM.bounds.extents.y - 0.06f, -0.01f);

			float progressOffsetX = 0.05f;

			mProgressBar.localPosition = new Vector3 (mWidth * 0.5f, -height * 0.55f, -0.01f);

			mContributionCounterBackplate.transform.localPosition = new Vector3 (mWidth * 0.5f, -height * 0.705f, -0.01f);
			// The contribution number is offset 0.09 to the right of its backplate and drawn
			// slightly in front of it.
			mEventValueUserContributionTM.localPosition = mContributionCounterBackplate.transform.localPosition + new Vector3 (0.09f, 0, -0.01f);

			float buttonOffsetY = 0.1f;

			mShareButton.localPosition = new Vector3 (progressOffsetX + mShareButton.bounds.extents.x, -height + mContributeButton.bounds.extents.y + buttonOffsetY, -0.01f);
			mContributeButton.localPosition = new Vector3 (mWidth - progressOffsetX - mShareButton.bounds.extents.x, -height + mContributeButton.bounds.extents.y + buttonOffsetY, -0.01f);
		}

		#endregion

		/// <summary>
		/// A share hit is handled here and falls through. It needs the share flag enabled and no
		/// share already in progress, and it opens the native share sheet with a platform-specific
		/// message and image.
		/// </summary>
		public override SliderItem RaycastButton (Ray iRay)
		{
			if(shareBtnEnabled && !mSharingInProgress && mShareButton.Raycast (iRay))
			{
				string _shareMessage;

				if(Application.platform == RuntimePlatform.IPhonePlayer)
					_shareMessage = "Help me to unlock cool Zombies!\n#zombierun #ios #indiegames\nhttps://goo.gl/UCrwBC";
				else
					_shareMessage = "Help me to unlock cool Zombies!\n#zombierun #android #indiegames\nhttps://goo.gl/ZpBFAw";

				Texture2D texture = Resources.Load ("Gui/Prorotype/Event Gui/Winter/WinterEventShare") as Texture2D;
				NativeSharingManager.Share ("Zombie Run 2", _shareMessage, texture);

				mSharingInProgress = true;
				mSharingTime = 0;
			}


			// A contribute hit returns this item whatever contributeBtnEnabled says.
			// ProcessOptionClick then applies the completed-event check.
			if(mContributeButton.Raycast (iRay))
				return this;


			return null;
		}

		/// <summary>
		/// Creates shadowed text in the shared font on the item's layer, parents it to the item
		/// root and multiplies its scale by the given size.
		/// </summary>
		private TextMeshShadow BuildTextMeshShadow(float iSize)
		{
			TextMeshShadow _textMeshShadow = new TextMeshShadow ("Gui/Font/GOTHICB HiRes");
			_textMeshShadow.layer = Layer;
			_textMeshShadow.parent = mRoot.transform;
			_textMeshShadow.localScale *= iSize;

			return _textMeshShadow;
		}
	}
}
