/*
 * Builds and drives an in-run heads-up display parented to a GUI camera: a top backplate, a coin
 * counter beside a potion icon on the left, a gem counter beside a gem icon on the right, a
 * centred score with a multiplier label to its left, a pause button, and a vertical stack of boost
 * progress displays. The constructor creates every element. UpdateGuiPositions lays them out from
 * the camera's top viewport edge and records the backplate's lower edge. Update, called each
 * frame, pushes values from the runner, pickup manager, session stats and profile into cached
 * properties that only rewrite text, masks or layout when a value changes. ProcessInput turns a
 * ray hitting the pause button into the pause callback.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

#pragma warning disable 0414 // private field assigned but not used.

public class StatsIndicator
{
    private readonly Action SwitchStateToPause;
    private readonly Camera mGuiCamera;
    private readonly GameObject mRoot;
    private GameObject mBackplate;
    private GameObject mPotionIcon;
    /// <summary>
    /// Icon scale captured once at creation, after the 0.07 shrink, so UpdateGuiPositions can
    /// reapply it times mScale without compounding the factor on each call.
    /// </summary>
    private Vector3 mPotionIconBaseScale;
    private GameObject mGemIcon;
    private Vector3 mGemIconBaseScale;
    private TextMesh mCointCounterTM;
    private TextMesh mGemsCounterTM;
    private TextMesh mScoreCounterTM;
    private GuiButton mPauseButton;
    /// <summary>
    /// World-space y of the backplate's lower edge, set by UpdateGuiPositions; the boost display
    /// stack hangs below it, so it stays 0 until that method has run.
    /// </summary>
    private float mMinYBound;
    /// <summary>
    /// The -1 starting values differ from any count the game reports, so the first Update always
    /// writes the text even when the value is 0.
    /// </summary>
    private int mLastDisplayedCoins = -1;
    private int mLastDisplayedScore = -1;
    private int mLastDisplayedGem = -1;
    private int mLastDisplayedMultiplier = -1;
    private bool mStatusEnchantEnabled;
    private bool mStatusMagnetEnabled;
    private bool mStatusShieldEnabled;
    private RoadRunner mRunner;
    private PickUpManager mPickUpManager;
    private GuiScoreMultiplier mMultiplier;
    private MeshRenderer mScoreCounterTMRenderer;
    private bool mStatusScoreBoostEnabled;
    /// <summary>
    /// Pop factor for the multiplier label, starting at 0 so the constructor's assignment of 1 is
    /// not skipped by the equality check.
    /// </summary>
    private float    mMultiplierScale;

    private const int Layer = 5; // the layer number of stats indicator group of elements

    const float DefaultScale = 1f;
    /// <summary>
    /// Every size and offset in the layout is multiplied by this; with the default of 1 the raw
    /// constants apply unchanged.
    /// </summary>
    private readonly float mScale = DefaultScale;

    private BoostDisplay mMagnetDisplay;
    private BoostDisplay mEnchantDisplay;
    private BoostDisplay mShieldDisplay;
    private BoostDisplay mMultiplierDisplay;

    private float mBoostDisplayEnchant; // [0..1]
    private float mBoostDisplayShield; // [0..1]
    private float mBoostDisplayMagnet; // [0..1]
    private float mBoostDisplayMultiplier; // [0..1]

    /// <summary>
    /// The four progress properties follow one pattern: skip on exact equality, show the display
    /// only above 0.01, and pass the raw 0..1 value to the display's mask. A progress of 0.005
    /// therefore still updates the mask but hides the display.
    /// </summary>
    private float boostDisplayEnchant
    {
        get { return mBoostDisplayEnchant; }
        set
        {
            if (mBoostDisplayEnchant == value)
                return;
            mBoostDisplayEnchant = value;
            displayEnchantEnabled = (value > 0.01f);
            mEnchantDisplay.mask = value;

        }
    }

    private float boostDisplayShield
    {
        get { return mBoostDisplayShield; }
        set
        {
            if (mBoostDisplayShield == value)
                return;
            mBoostDisplayShield = value;
            displayShieldEnabled = (value > 0.01f);
            mShieldDisplay.mask = value;
        }
    }

    private float boostDisplayMagnet
	{
		get { return mBoostDisplayMagnet; }
		set
		{
			if (mBoostDisplayMagnet == value)
				return;
			mBoostDisplayMagnet = value; 
			displayMagnetEnabled = (value > 0.01f);
			mMagnetDisplay.mask = value;
		}
	}

    private float boostDisplayMultiplier
    {
        get { return mBoostDisplayMultiplier; }
        set
        {
            if (mBoostDisplayMultiplier == value)
                return;
            mBoostDisplayMultiplier = value;
            displayMultiplierEnabled = (value > 0.01f);
            mMultiplierDisplay.mask = value;
        }
    }

    /// <summary>
    /// Each enabled flag stores its state in the BoostDisplay itself; a real change re-stacks all
    /// displays, because hidden ones give up their slot.
    /// </summary>
    private bool displayEnchantEnabled
    {
        get { return mEnchantDisplay.enable; }
        set
        {
            if (mEnchantDisplay.enable == value)
                return;

            mEnchantDisplay.enable = value;
            UpdateStatusGuiPositions();
        }
    }

    private bool displayMagnetEnabled
	{
		get { return mMagnetDisplay.enable; }
		set
		{
            if (mMagnetDisplay.enable == value)
                return;

            mMagnetDisplay.enable = value;
            UpdateStatusGuiPositions();
        }
	}

    private bool displayShieldEnabled
    {
        get { return mShieldDisplay.enable; }
        set
        {
            if (mShieldDisplay.enable == value)
                return;

            mShieldDisplay.enable = value;
            UpdateStatusGuiPositions();
        }
    }

    private bool displayMultiplierEnabled
    {
        get { return mMultiplierDisplay.enable; }
        set
        {
            if (mMultiplierDisplay.enable == value)
                return;

            mMultiplierDisplay.enable = value;
            UpdateStatusGuiPositions();


            // Enabling or disabling the multiplier boost pops the label to 1.2 times its size;
            // Update then eases it back to 1 at 0.35 per second, about 0.57 s.
            multiplierScale = 1.2f;
            if (value)
            {
                // Blue marks an active score boost; the green pair below matches the colours set
                // in the constructor.
                mMultiplier.color = new Color32(80, 150, 255, 255); // blue
                mMultiplier.colorBack = new Color32(40, 100, 255, 255); // blue
            }
            else
            {
                mMultiplier.color = new Color32(172, 249, 21, 255); // green
                mMultiplier.colorBack = new Color32(80, 153, 34, 255); // green
            }
        }
    }

    /// <summary>
    /// Counter properties cache the last shown value so the TextMesh string is rebuilt only when
    /// the number changes.
    /// </summary>
    private int coinDisplay
    {
        get { return mLastDisplayedCoins; }
        set
        {
            if (value == mLastDisplayedCoins)
                return;
            mLastDisplayedCoins = value;
            mCointCounterTM.text = value.ToString();
        }
    }

    private int scoreDisplay
    {
        get { return mLastDisplayedScore; }
        set
        {
            if (value == mLastDisplayedScore)
                return;
            mLastDisplayedScore = value;
            mScoreCounterTM.text = value.ToString();
            // A new score string changes the score's width, and the multiplier label sits against
            // its left edge, so it must be moved too.
            UpdateScoreMultiplierPositions();
        }
    }

    private int gemDisplay
    {
        get { return mLastDisplayedGem; }
        set
        {
            if (value == mLastDisplayedGem)
                return;
            mLastDisplayedGem = value;
            mGemsCounterTM.text = value.ToString();
        }
    }

    private float multiplierScale
    {
        get { return mMultiplierScale; }
        set
        {
            if (mMultiplierScale == value)
                return;
            mMultiplierScale = value;
            // 0.011 is the label's base scale from the constructor; a factor of 1.2 gives 0.0132.
            mMultiplier.localScale = Vector3.one*0.011f*value;
        }
    }

    private int multiplierDisplay
    {
        get { return mLastDisplayedMultiplier; }
        set
        {
            if (mLastDisplayedMultiplier == value)
                return;
            mLastDisplayedMultiplier = value;
            // Writes the label as x followed by the number, such as x6; a longer string widens the
            // label, hence the repositioning.
            mMultiplier.text = "x" + value;
            UpdateScoreMultiplierPositions();
        }
    }

    public bool pauseButtonEnabled
    {
        get { return mPauseButton.enabled; }
        set { mPauseButton.enabled = value; }
    }

    /// <summary>
    /// The multiplier label is built before the boost displays, and the displays before any layout
    /// call, because the enabled setters read mMultiplier and UpdateStatusGuiPositions reads
    /// mMagnetDisplay's bounds.
    /// </summary>
    public StatsIndicator(Camera iGuiCamera, Action iSwitchStateToPause)
    {
        SwitchStateToPause = iSwitchStateToPause;
        mGuiCamera = iGuiCamera;
        mRoot = CreateRoot(iGuiCamera);
        mRunner = CommonObjects.runnerController;
        mPickUpManager = CommonObjects.pickupManager;

        // Returns null when the pause texture cannot be loaded.
        mPauseButton = CreatPauseButton(mRoot);
        mBackplate = CreateBackplate(mRoot);

        mPotionIcon = CreatePotionIcon(mRoot, out mPotionIconBaseScale);
        mGemIcon = CreateGemIcon(mRoot, out mGemIconBaseScale);

        mCointCounterTM = CreateTextMesh(mRoot);
        mCointCounterTM.name = "Stats Indicator CoinCountTM";
        mCointCounterTM.anchor = TextAnchor.LowerLeft;

        mGemsCounterTM = CreateTextMesh(mRoot);
        mGemsCounterTM.name = "Stats Indicator GemsCountTM";
        mGemsCounterTM.anchor = TextAnchor.LowerRight;

        mScoreCounterTM = CreateTextMesh(mRoot);
        mScoreCounterTM.name = "Stats Indicator ScoreCountTM";

        mScoreCounterTM.anchor = TextAnchor.LowerCenter;

		mScoreCounterTM.transform.localScale =  Vector3.one * 0.02f * mScale;
        mScoreCounterTMRenderer = mScoreCounterTM.GetComponent<MeshRenderer>();

        mScoreCounterTM.text = "0";

        // The multiplier label is parented straight to the camera transform, not to mRoot.
        mMultiplier = new GuiScoreMultiplier("Gui/Font/GOTHICB HiRes");
        mMultiplier.layer = Layer;
        mMultiplier.parent = mGuiCamera.transform;
        mMultiplier.localScale = Vector3.one * 0.011f;
        mMultiplier.backOffset *= 0.7f;
        mMultiplier.color = new Color32(172,249,21,255);
        mMultiplier.colorBack = new Color32(80, 153, 34, 255);
        mMultiplier.anchor = TextAnchor.MiddleCenter;
        // Goes through the property so mMultiplierScale becomes 1, the value the pop animation
        // returns to.
        multiplierScale = 1f;
        mMultiplier.angle = 15f;

        mShieldDisplay = new BoostDisplay(mRoot, BoostDisplay.Boost.Shield, true);
        mMagnetDisplay = new BoostDisplay(mRoot, BoostDisplay.Boost.Magnet, true);
        mEnchantDisplay = new BoostDisplay(mRoot, BoostDisplay.Boost.Enchanter, true);
        mMultiplierDisplay = new BoostDisplay(mRoot, BoostDisplay.Boost.Multiplier, true);

        // Places the multiplier against the initial score text of 0; UpdateGuiPositions must still
        // be called to position everything else.
        UpdateScoreMultiplierPositions();
        

    }

    public void UpdateGuiPositions()
    {
        // World points of the top-left and top-right corners of the GUI camera's viewport; the
        // whole bar is laid out from this top edge.
        Vector3 guiPosOldViewportMin = mGuiCamera.ViewportToWorldPoint(new Vector3(0, 1, 0));
        Vector3 guiPosOldViewportMax = mGuiCamera.ViewportToWorldPoint(new Vector3(1, 1, 0));
        // Clamped copies keep the icons no more than one world unit left or right of x 0, even on
        // a wider view; the backplate width still uses the unclamped corners.
        Vector3 guiPosOldViewportMinClamped = new Vector3(Mathf.Clamp(guiPosOldViewportMin.x, -1, 0), guiPosOldViewportMin.y, guiPosOldViewportMin.z);
        Vector3 guiPosOldViewportMaxClamped = new Vector3(Mathf.Clamp(guiPosOldViewportMax.x, 0, 1), guiPosOldViewportMax.y, guiPosOldViewportMax.z);

        float guiWidth = Mathf.Abs(guiPosOldViewportMin.x - guiPosOldViewportMax.x);

        // The scale is reset to mScale first so the renderer bounds read below are the backplate's
        // base size, not a size stretched by an earlier call.
        mBackplate.transform.position = guiPosOldViewportMin;
        mBackplate.transform.localScale = Vector3.one*mScale;
        MeshRenderer backplateRenderer = mBackplate.GetComponent<MeshRenderer>();
        float backplateHeight = backplateRenderer.bounds.size.y;
        // Stretch so the plate spans the full view plus a little: a 2-unit-wide view and a
        // 1.6-unit base plate give 2 / 1.6 + 0.1 = 1.35.
        float backScale = guiWidth / backplateRenderer.bounds.size.x + 0.1f;
        mBackplate.transform.localScale = new Vector3(backScale*mScale, mBackplate.transform.localScale.y, mBackplate.transform.localScale.z);

        mPotionIcon.transform.localScale = mPotionIconBaseScale*mScale;
        Bounds boundPotion = mPotionIcon.GetComponent<MeshRenderer>().bounds;
        // Icon sits 0.02 in from the clamped left edge with its centre 55% of the backplate height
        // below the top.
        mPotionIcon.transform.position = new Vector3(guiPosOldViewportMinClamped.x + boundPotion.extents.x + 0.02f,
            guiPosOldViewportMinClamped.y - backplateHeight * 0.55f, -0.1f);

        // Counter starts 0.035 right of the icon's right edge; with a LowerLeft anchor its
        // baseline is 0.004 below the icon's bottom.
        mCointCounterTM.transform.position = new Vector3(
            guiPosOldViewportMinClamped.x + boundPotion.size.x + 0.02f + 0.015f,
            mPotionIcon.transform.position.y - boundPotion.extents.y - 0.004f,
            -0.1f);

        mGemIcon.transform.localScale = mGemIconBaseScale*mScale;
        Bounds boundGem = mGemIcon.GetComponent<MeshRenderer>().bounds;
        // Mirrors the potion layout against the clamped right edge; the gem counter uses a
        // LowerRight anchor so it grows leftwards away from the icon.
        mGemIcon.transform.position = new Vector3(guiPosOldViewportMaxClamped.x - boundGem.extents.x - 0.02f,
            guiPosOldViewportMaxClamped.y - backplateHeight * 0.55f, -0.1f);

        mGemsCounterTM.transform.position = new Vector3(
            guiPosOldViewportMaxClamped.x - boundGem.size.x - 0.02f - 0.015f,
            mGemIcon.transform.position.y - boundGem.extents.y - 0.004f,
            -0.1f);

        // Score is centred at world x 0 with a LowerCenter anchor, which
        // UpdateScoreMultiplierPositions relies on.
        mScoreCounterTM.transform.position = new Vector3(0,
            guiPosOldViewportMin.y - backplateHeight*0.5f - 0.042f*mScale, -0.1f);


        Bounds pauseBtnBounds = mPauseButton.bounds;
        // Pause button sits just under the backplate at the right, 0.01 in from the edge and
        // lowered by its own height.
        mPauseButton.position = new Vector3(guiPosOldViewportMax.x - pauseBtnBounds.size.x - 0.01f,
            guiPosOldViewportMax.y - backplateHeight - pauseBtnBounds.size.y * 1, -0.1f);

        mMinYBound = guiPosOldViewportMin.y - backplateHeight;

        // mMinYBound was just set above, so the boost stack can now be placed below the backplate.
        UpdateStatusGuiPositions();
        UpdateScoreMultiplierPositions();
        
    }

    public void Update(SessionStats iSessionStats, float iDeltaTime)
    {
        if (iSessionStats == null)
            return;

        // Progress values are read straight from the runner and pickup manager each frame; the
        // setters ignore unchanged values.
        boostDisplayShield = mRunner.shieldBoostProgression;
        boostDisplayEnchant = mPickUpManager.coinEnchanterProgression;
        boostDisplayMagnet = mPickUpManager.magnetBoostProgression;
        boostDisplayMultiplier = mPickUpManager.scoreBoostProgression;

        coinDisplay = iSessionStats.coins;
        scoreDisplay = iSessionStats.totalScore;

        // The gem count comes from the player profile, not from this session's stats.
        gemDisplay = ProfileManager.profile.gems;

        // Reads the enabled flag just refreshed above, so a multiplier of 3 shows x6 from the same
        // frame the score boost becomes active.
        multiplierDisplay = displayMultiplierEnabled ? iSessionStats.scoreMultilayer * 2 : iSessionStats.scoreMultilayer;

        if (multiplierScale > 1f)
        {
            // MoveTowards never overshoots, so the scale settles exactly at 1 and this branch
            // stops running.
            multiplierScale = Mathf.MoveTowards(multiplierScale, 1f, iDeltaTime * 0.35f);
        }
    }
    

    public void ProcessInput(Ray iRay)
    {
        // The pause callback runs only when the button is enabled, the ray hits it and a callback
        // was supplied.
        if (mPauseButton.enabled && mPauseButton.Raycast(iRay) && SwitchStateToPause != null)
        {
            SwitchStateToPause();
        }
    }

    private void UpdateStatusGuiPositions()
    {
        Vector3 guiPosOldViewportMin = mGuiCamera.ViewportToWorldPoint(new Vector3(0, 1, 0));

        // The first visible display sits 0.3 below the backplate, and each further visible one
        // 0.175 lower.
        float ySlider = mMinYBound - 0.3f;
        // All displays share one x, taken from the magnet display's half-width.
        float xSlider = guiPosOldViewportMin.x + mMagnetDisplay.bounds.extents.x;
        float ySliderDelta = -0.175f;

        // Fixed order shield, magnet, enchant, multiplier; hidden ones take no slot. With only
        // shield and enchant visible, enchant lands at mMinYBound - 0.475.
        if (displayShieldEnabled)
        {
            mShieldDisplay.position = new Vector3(xSlider, ySlider, -0.1f);
            ySlider += ySliderDelta;
        }
        if (displayMagnetEnabled)
        {
            mMagnetDisplay.position = new Vector3(xSlider, ySlider, -0.1f);
            ySlider += ySliderDelta;
        }
        if (displayEnchantEnabled)
        {
            mEnchantDisplay.position = new Vector3(xSlider, ySlider, -0.1f);
            ySlider += ySliderDelta;
        }
        if (displayMultiplierEnabled)
        {
            mMultiplierDisplay.position = new Vector3(xSlider, ySlider, -0.1f);
            ySlider += ySliderDelta;
        }
    }

    private void UpdateScoreMultiplierPositions()
    {
        Bounds bound = mScoreCounterTMRenderer.bounds;
        // Both texts are centred on x 0, so minus both half-widths puts the label's right edge on
        // the score's left edge; it sits 0.05 above the score.
        mMultiplier.position = new Vector3(-bound.extents.x-mMultiplier.bounds.extents.x, mScoreCounterTM.transform.position.y+0.05f, -0.1f);
    }

    public float GetMinYBound()
    {
        return mMinYBound;
    }

    private GameObject CreateRoot(Camera iGuiCamera)
    {
        // Parenting the root to the GUI camera makes every element move with the camera.
        return new GameObject("Gui Stats Indicator Root") {transform = {parent = iGuiCamera.transform}};
    }

    private GameObject CreateBackplate(GameObject iRoot)
    {
        GameObject backplate = ResourceUtils.AssableGameObject("Gui/Prorotype/Run Gui/RunScore_TopBarBackplate",
            "Gui/Prorotype/Run Gui/Mesh/TopBarBackplate", ResourceUtils.MaterialType.Gui, "Stats Indicator Backplate");
        backplate.layer = Layer;
        backplate.transform.parent = iRoot.transform;
        return backplate;
    }

    private GameObject CreatePotionIcon(GameObject iRoot, out Vector3 outPotionIconBaseScale)
    {
        GameObject potionIcon = ResourceUtils.AssemblePlaneGOFromTexture("Gui/Prorotype/Icons/Icon_Potion",
            ResourceUtils.MaterialType.Gui, "Stats Indicator PotionIcon");
        potionIcon.layer = Layer;
        potionIcon.transform.parent = iRoot.transform;
        potionIcon.transform.localScale *= 0.07f;
        // Recorded after the 0.07 multiply, so the base scale already includes the shrink.
        outPotionIconBaseScale = potionIcon.transform.localScale;
        return potionIcon;
    }

    private GameObject CreateGemIcon(GameObject iRoot, out Vector3 outGemIconBaseScale)
    {
        GameObject gemIcon = ResourceUtils.AssemblePlaneGOFromTexture("Gui/Prorotype/Icons/Icon_Gem",
            ResourceUtils.MaterialType.Gui, "Stats Indicator GemIcon");
        gemIcon.layer = Layer;
        gemIcon.transform.parent = iRoot.transform;
        gemIcon.transform.localScale *= 0.07f;
        outGemIconBaseScale = gemIcon.transform.localScale;
        return gemIcon;
    }

    private TextMesh CreateTextMesh(GameObject iRoot)
    {
        TextMesh textMesh = ResourceUtils.CreateTextMesh("Gui/Font/GOTHICB");
        textMesh.gameObject.layer = Layer;
        textMesh.transform.parent = iRoot.transform;
        // Counters share this scale; the score counter overrides it with 0.02 in the constructor.
        textMesh.transform.localScale = Vector3.one*0.0155f*mScale;
        textMesh.text = "0";

        return textMesh;
    }

    private GuiButton CreatPauseButton(GameObject iRoot)
    {
        Texture2D texture = Resources.Load("Gui/Prorotype/Run Gui/Pause Btn") as Texture2D;
        Texture2D texturePressed = Resources.Load("Gui/Prorotype/Run Gui/Pause Btn Pressed") as Texture2D;
        // Only the normal texture is checked; the pressed texture may still be null.
        if (texture == null)
        {
            Debug.Log("Unable to intialize pause button: Unable to load texture at Gui/Prorotype/Run Gui/Pause Btn");
            return null;
        }

        GuiButton pauseButton = new GuiButton(iRoot);
        pauseButton.size = 0.072f*mScale;
        pauseButton.colliderSizeMuliplyer = 2;
        pauseButton.texture = texture;
        pauseButton.texturePressed = texturePressed;
        // Called after the texture is assigned, since the proportional size is taken from the
        // texture.
        pauseButton.ApplyTextureProportionalSize();

        return pauseButton;
    }

    private GameObject CreateStatusIcon(GameObject iRoot, StatusIcon iTypeIcon)
    {
        string texturePath;
        // Maps each status kind to its texture; any other enum value throws
        // ArgumentOutOfRangeException.
        switch (iTypeIcon)
        {
            case StatusIcon.Enchant:
                texturePath = "Gui/Prorotype/Run Gui/StatusIcon_Enchanted";
                break;
            case StatusIcon.Shield:
                texturePath = "Gui/Prorotype/Run Gui/StatusIcon_Shield";
                break;
            case StatusIcon.Magnet:
                texturePath = "Gui/Prorotype/Run Gui/StatusIcon_Magnet";
                break;
            default:
                throw new ArgumentOutOfRangeException("iTypeIcon", iTypeIcon, null);
        }

        GameObject statusIcon = ResourceUtils.AssemblePlaneGOFromTexture(texturePath, ResourceUtils.MaterialType.Gui,
            "Status Icon " + iTypeIcon);
        statusIcon.layer = Layer;
        statusIcon.transform.parent = iRoot.transform;
        statusIcon.transform.localScale *= 0.075f*mScale;
        // Created hidden, so the icon shows nothing until something activates it.
        statusIcon.SetActive(false);

        return statusIcon;
    }

    private enum StatusIcon
    {
        Enchant,
        Shield,
        Magnet
    }
}
