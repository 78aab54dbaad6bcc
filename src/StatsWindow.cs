/*
 * Lists player stats in a scrolling slider below a resource indicator bar. UpdateGuiPositions lays
 * out two backplates from the camera's top-left corner and the indicator's icon bound, then
 * assigns the slider rect, which resizes and restacks any loaded items. Enabling the window
 * rebuilds the list in order (header, resources, monster charges, header, challenges), and
 * disabling destroys it, so values are read afresh on each opening. Input goes to the slider;
 * clicks below the indicator reach items, and a monster charge click starts a purchase through
 * ShopManager.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

public class StatsWindow : MenuWindow
{
    const float SliderZDepth = 0.2f;
    const float SliderMaxWidth = 5;
    const float BackgroundZDepth = 0.3f;
    const float mScale = 1.0f;

    public StatsWindow(GameObject iRoot, Action<MainMenuGui.State> iStateSwitch, MainMenuGui iMainMenuGui)
        : base(iStateSwitch, iMainMenuGui)
    {
        mRoot = iRoot;
        mGuiCamera = CreateCamera(iRoot, "Stats Window");
        // The indicator's callback switches back to the main menu state.
        mResourceIndicator = new MenuResourceIndicator(mGuiCamera, () =>
        {
			iStateSwitch(MainMenuGui.State.Main);
        });

        mUpperMenuBackplate = AssamblePlaneGameObject(mGuiCamera, 1f, "Gui/Prorotype/Menu Gui/AvatarSelectionOpaqueBackground", "Upper Menu Backplate", ResourceUtils.MaterialType.Gui);
        mMiddleMenuBackplate = AssamblePlaneGameObject(mGuiCamera, 1f, "Gui/Prorotype/Menu Gui/AvatarSelectionOpaqueBackground", "Middle Menu Backplate", ResourceUtils.MaterialType.Gui);

        mSlider = new StatsSlider(mRoot);
    }

	public override void Update(float iDeltaTime)
	{
        mResourceIndicator.Update(0);
        mSlider.Update(iDeltaTime);
	}

    public override void UpdateGuiPositions()
	{
        mResourceIndicator.UpdateGuiPositions(0);

		// Gives the world position of the camera's top-left viewport corner; every layout value
		// below is derived from it.
		Vector3 lOrigin = mGuiCamera.ViewportToWorldPoint(new Vector3(0, 1, 0));
        float lPanelTopPositionY = lOrigin.y - mResourceIndicator.iconBoundY;
        float lTransparentRegion = 0.04f;
        // Sets the boundary 0.04 above the level found by subtracting the indicator's icon bound
        // from the top edge.
        float lRegionBottomPositionY = lPanelTopPositionY + lTransparentRegion;

        //Upper menu background
        mUpperMenuBackplate.transform.position = new Vector3(0, lOrigin.y - lRegionBottomPositionY * 0.5f, 0);
        mUpperMenuBackplate.transform.localScale = new Vector3(lOrigin.x * 2, 0, lRegionBottomPositionY);

        //Middle menu background
        float lBackplateHeight = lRegionBottomPositionY;
        mMiddleMenuBackplate.transform.position = new Vector3(0, -lBackplateHeight * 0.5f, BackgroundZDepth);
        mMiddleMenuBackplate.transform.localScale = new Vector3(lOrigin.x * 2, 0, lOrigin.y * 2 - lRegionBottomPositionY);

		//Slider
		float lSliderWidth = Mathf.Clamp(-lOrigin.x * 2, 0, SliderMaxWidth);
		// The rect's position is the top of the list area below the indicator region, and it is
		// also where the slider root is moved to.
		mSlider.rect = new Rect(new Vector2(0, lOrigin.y - lRegionBottomPositionY), new Vector2(lSliderWidth, lOrigin.y * 2 - lRegionBottomPositionY));

        // OnInputClick uses this as the y level below which clicks reach the slider.
        mResourceIndicatorHeight = lOrigin.y - lRegionBottomPositionY;
    }

    protected override void OnDisable()
    {
        mEnabled = false;
        mResourceIndicator.enable = false;
        mSlider.Clear();
    }

    protected override void OnEnable()
    {
        mEnabled = true;
        mResourceIndicator.enable = true;
        // Items take their width from the current rect. Of them, only GroupHeader follows later
        // width changes through ResetSize.
        mSlider.LoadItems();
    }

    protected override void OnInputClick(Ray iRay)
    {
        // The indicator receives every click, wherever it lands.
        mResourceIndicator.OnInputRelease(iRay);

		if (iRay.origin.y < mResourceIndicatorHeight)
		{
			SliderItem lClick = mSlider.OnInputClick(iRay);
			if (lClick != null)
			{
				ProcessOptionClick(lClick, iRay);
			}
		}
    }

    protected override void OnInputBegan(Ray iRay)
    {
        mSlider.OnInputBegan(iRay);
    }

	void ProcessOptionClick(SliderItem iClick, Ray iRay)
	{
        // Only MonsterChargeDisplay clicks act. The same ray is tested again against its buy
        // buttons to choose the purchase, and any other result does nothing.
        if (iClick is MonsterChargeDisplay)
        {
            var lClickTarget = iClick as MonsterChargeDisplay;
            PauseMonsterIndicatorGui.ButtonAction lAction = lClickTarget.RaycastChargeBuyButtons(iRay);

            if (lAction == PauseMonsterIndicatorGui.ButtonAction.BuyMaxCharges)
            {
                ShopManager.TryPurchaseMaxMonsterCharges(mGuiCamera);
            }
            else if (lAction == PauseMonsterIndicatorGui.ButtonAction.BuyOneCharge)
            {
                ShopManager.TryPurchaseMonsterCharge(mGuiCamera);
            }
        }
	}

    protected override void OnInputDrag(Ray iRay)
    {
        mSlider.OnInputDrag(iRay);
    }

	protected override void OnInputEnded(Ray iRay)
	{
        mSlider.OnInputEnded(iRay);
	}

    void ResetSlider()
    {
        mSlider.Clear();
        mSlider.LoadItems();
    }
 
    #region FORWARD_CLASS_DEFINITION
    public class StatsSlider : Slider
    {
		public StatsSlider(GameObject iRoot)
            : base (iRoot)
        {}

        public void LoadItems()
	    {
			// The order added here is the top-to-bottom display order, since UpdateItemsPosition
			// stacks items in list order.
			mItems = new List<SliderItem>();

			mItems.Add(new GroupHeader(mRoot, rect.size.x, TextManager.GetText("Stats_GroupHeader_Resources")));
			mItems.Add(new ResourcesDisplay(mRoot, rect.size.x));
            mItems.Add(new MonsterChargeDisplay(mRoot, rect.size.x));
			mItems.Add(new GroupHeader(mRoot, rect.size.x, TextManager.GetText("Stats_GroupHeader_Challenges")));
			mItems.Add(new ChallangesDisplay(mRoot, rect.size.x));

			UpdateItemsPosition();
	    }
    }

    public class ResourcesDisplay : SliderItem
    {
        const float RewardSummeryIconScaleMultiplier = 1.2f;

        public ResourcesDisplay(GameObject iRoot, float iWidth)
            : base(iRoot)
        {
            mWidth = iWidth;

            // Creates one icon for each Resource value from 3 through 8, six in all. Each icon
            // starts with the currently available amount.
            mIcons = Enumerable.Range(3, 6)
                               .Select(_res => new GuiPriceIcon(mRoot, (Resource)_res, -1, 0.15f))
                               .ToArray();

            mIcons.ForEach(_icon => _icon.displayedUnformatedValue = ShopManager.GerAvailableResourceValue(_icon.resource));

            UpdateGuiPositions();
        }

        public override float height
        {
            get
            {
                return 0.6f;
            }
        }

        /// <summary>
        /// Icons are placed once using the constructor width, so later width changes leave them
        /// where they are.
        /// </summary>
        public override void ResetSize(float iWidth)
        {
            /* intentionally left blank */
        }


        void UpdateGuiPositions()
        {
            Vector3 lPosition = new Vector3(mWidth * 0.5f, -height * 0.5f);

            // With six icons, the first row holds 6/2 + 0 + 1 = 4 and the second holds 6/2 - 1 =
            // 2.
            int lFirstRowCount = mIcons.Length / 2 + (mIcons.Length) % 2 + 1;
            int lSecondRowCount = mIcons.Length / 2 - 1;

            foreach (GuiPriceIcon _icon in mIcons)
            {
                _icon.enable = true;
                _icon.scale = Vector3.one * RewardSummeryIconScaleMultiplier;
            }

            Bounds lIconBounds = mIcons[0].bounds;

            float lFirstRowWidth = 0;

            if (lFirstRowCount == 1)
            {
                lFirstRowWidth = lIconBounds.size.x;
            }
            else
            {
                // A row's width is its icons plus 0.03 gaps; with an icon width of 0.3, four icons
                // give 1.29.
                lFirstRowWidth = lIconBounds.size.x * lFirstRowCount + 0.03f * (lFirstRowCount - 1);
            }


            float lSecondRowWidth = 0;

            if (lSecondRowCount == 1)
            {
                lSecondRowWidth = lIconBounds.size.x;
            }
            else
            {
                lSecondRowWidth = lIconBounds.size.x * lSecondRowCount + 0.03f * (lSecondRowCount - 1);
            }

            float lIconOffsetY = 0;

            // The rows are separated only when the second row has icons. The first row is raised
            // and the second lowered by half an icon height plus 0.015.
            if (lSecondRowCount != 0)
            {
                lIconOffsetY = lIconBounds.extents.y + 0.015f;
            }

            for (int i = 0; i < mIcons.Length; i++)
            {
                bool lFirstRow = (i < lFirstRowCount);

                int lIndex = lFirstRow ? i : i - lFirstRowCount;
                float lRowSize = lFirstRow ? lFirstRowWidth : lSecondRowWidth;
                // Each row is centred on half the width: start at the centre minus half the row
                // width, add half an icon to reach the first icon's centre, then step by icon
                // width plus gap.
                float lPositionX = lPosition.x - lRowSize * 0.5f + lIconBounds.extents.x + (lIconBounds.size.x + 0.03f) * lIndex;
                float lPositionY = lPosition.y + (lFirstRow ? lIconOffsetY : - lIconOffsetY);

                mIcons[i].localPosition = new Vector3(lPositionX, lPositionY, -0.11f);
            }
        }

        #region FIELDS
        readonly float mWidth;
        GuiPriceIcon[] mIcons;
        #endregion
    }

    public class MonsterChargeDisplay : SliderItem
    {
        public MonsterChargeDisplay(GameObject iRoot, float iWidth)
            : base(iRoot)
        {
            mWidth = iWidth;

            mMonsterIndicator = new PauseMonsterIndicatorGui(mRoot);
            // The indicator is placed once near the centre of the 0.45-high row, and ResetSize
            // ignores later widths.
            mMonsterIndicator.localPosition = new Vector3(mWidth * 0.5f - 0.03f, -height * 0.5f + 0.06f, -0.1f);
        }

        public override void Update(float iDeltaTime)
        {
            base.Update(iDeltaTime);
            mMonsterIndicator.Update(iDeltaTime);
        }

        public override float height
        {
            get
            {
                return 0.45f;
            }
        }

        public override void ResetSize(float iWidth) { }

        public override SliderItem RaycastButton(Ray iRay)
        {
            // The item reports itself as clicked whenever the ray hits either buy button;
            // ProcessOptionClick raycasts again to find which one.
            if (mMonsterIndicator.RaycastBuyCharges(iRay) != PauseMonsterIndicatorGui.ButtonAction.None)
            {
                return this;
            }

            return null;
        }

        public PauseMonsterIndicatorGui.ButtonAction RaycastChargeBuyButtons(Ray iRay)
        {
            return mMonsterIndicator.RaycastBuyCharges(iRay);
        }

        #region FIELDS
        readonly float mWidth;
        float mHeight;
        PauseMonsterIndicatorGui mMonsterIndicator;
        #endregion
    }

    public class ChallangesDisplay : SliderItem
    {
        public ChallangesDisplay(GameObject iRoot, float iWidth)
            : base(iRoot)
        {
            mWidth = iWidth;

            // Active challenges are read once and shown one every 0.26 below a 0.18 title gap. The
            // row height stays 1 whatever their count.
            Challenge[] lChallenges = CommonObjects.challengeController.activeChallenges;

            mChallenges = lChallenges.Select(_challenge => new GuiChallengeDisplay(mRoot, _challenge, true, false)).ToArray();

            const float kTitleSpace = 0.18f;

            float lPositionY = -kTitleSpace;

            for (int i = 0; i < mChallenges.Length; i++)
            {
                mChallenges[i].localPosition = new Vector3(mWidth * 0.5f, lPositionY, 0);
                lPositionY -= 0.26f;
            }
        }

        public override void Update(float iDeltaTime)
        {
            base.Update(iDeltaTime);

            mChallangeAnimationTime += iDeltaTime;

            const float kChallangeAnimationInterval = 0.35f;

            for(int i = 0; i < mChallenges.Length; i++)
            {
                // Updates are staggered, so challenge i only updates once more than i * 0.35
                // seconds have passed since this item's first Update. At 0.5 seconds, for example,
                // the first two challenges update.
                float lStart = i * kChallangeAnimationInterval;

                if (lStart < mChallangeAnimationTime)
                {
                    mChallenges[i].Update(iDeltaTime);
                }
            }
        }

        public override float height
        {
            get
            {
                return 1f;
            }
        }

        public override void ResetSize(float iWidth) { }

        #region FIELDS
        readonly float mWidth;
        float mHeight;
        GuiChallengeDisplay[] mChallenges;
        float mChallangeAnimationTime;
        #endregion
    }
    #endregion

    #region FIELDS
    GameObject mRoot;

    MenuResourceIndicator mResourceIndicator;

    GameObject mUpperMenuBackplate;
    GameObject mMiddleMenuBackplate;

    bool mEnabled;

	StatsSlider mSlider;
	float mResourceIndicatorHeight;

    #endregion
}
