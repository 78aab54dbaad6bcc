/*
 * Draws the pause-screen stats under the GUI camera: a "Paused" title, the score, and coin and gem
 * counters each paired with an icon. The constructor only creates and scales the objects.
 * UpdateGuiPositions stacks them downward from an anchor and records the lowest point for
 * GetMinYBound, and Update feeds session coins and score and profile gems into setters that
 * rewrite text only when a value changes. Layout reads each counter's current rendered width, so
 * it reflects whatever text was set before it ran.
 */
using UnityEngine;

public class PauseStatsIndicator
{
    // Instance
    private const int Layer = 5;
    private readonly Camera mGuiCamera;

    // Members
    private readonly GameObject mRoot;
    private GameObject mPotionIcon;
    private Vector3 mPotionIconBaseScale;

    private GameObject mGemIcon;
    private Vector3 mGemIconBaseScale;

    // Components
    private TextMesh mCointCounterTM;
    private TextMesh mGemsCounterTM;
    private TextMesh mScoreCounterTM;
    private TextMesh mPauseTextTM;

    /// <summary>
    /// Counters start at 0 and every counter text starts as "0", so a first value of 0 leaves the
    /// text as it is.
    /// </summary>
    private int mLastDisplayedCoins;
    private int mLastDisplayedScore;
    private int mLastDisplayedGem;

    /// <summary>
    /// Stays 0 until UpdateGuiPositions has run.
    /// </summary>
    private float mMinYBound;

    /// <summary>
    /// Multiplies the text and icon scales and the main layout offsets, but not the small fixed
    /// gaps.
    /// </summary>
    private readonly float mScale = 0.9f;

    // Properties
    private int coinDisplay
    {
        get
        {
            return mLastDisplayedCoins;
        }
        set
        {
            if (value == mLastDisplayedCoins)
            {
                return;
            }

            mLastDisplayedCoins = value;

            mCointCounterTM.text = value.ToString();
        }
    }

    private int scoreDisplay
    {
        get
        {
            return mLastDisplayedScore;
        }
        set
        {
            if (value == mLastDisplayedScore)
            {
                return;
            }

            mLastDisplayedScore = value;
            mScoreCounterTM.text = value.ToString();
        }
    }

    private int gemDisplay
    {
        get
        {
            return mLastDisplayedGem;
        }
        set
        {
            if (value == mLastDisplayedGem)
            {
                return;
            }

            mLastDisplayedGem = value;
            mGemsCounterTM.text = value.ToString();
        }
    }

    // Initializations
    public PauseStatsIndicator(Camera iGuiCamera)
    {
        mGuiCamera = iGuiCamera;

        // Constructions
        mRoot = CreateRoot(iGuiCamera);
        mPotionIcon = CreatePotionIcon(mRoot, out mPotionIconBaseScale);
        mGemIcon = CreateGemIcon(mRoot, out mGemIconBaseScale);

        // Components
        mCointCounterTM = CreateTextMesh(mRoot);
        mCointCounterTM.name = "Stats Indicator CoinCountTM";
        mCointCounterTM.anchor = TextAnchor.LowerLeft;
        mCointCounterTM.transform.localScale = Vector3.one * 0.02235659f * mScale;

        mGemsCounterTM = CreateTextMesh(mRoot);
        mGemsCounterTM.name = "Stats Indicator GemsCountTM";
        mGemsCounterTM.anchor = TextAnchor.LowerLeft;
        mGemsCounterTM.transform.localScale = Vector3.one * 0.02235659f * mScale;

        mScoreCounterTM = CreateTextMesh(mRoot);
        mScoreCounterTM.name = "Stats Indicator ScoreCountTM";
        mScoreCounterTM.anchor = TextAnchor.MiddleCenter;
        mScoreCounterTM.transform.localScale = Vector3.one * 0.0256472f * mScale;

        mPauseTextTM = CreateTextMesh(mRoot);
        mPauseTextTM.name = "Pause Text TM";
        mPauseTextTM.anchor = TextAnchor.MiddleCenter;
        // Non-uniform: the title is scaled slightly narrower than it is tall.
        mPauseTextTM.transform.localScale = new Vector3(0.03920682f, 0.04345f, 0.04345f) * mScale;
        mPauseTextTM.text = "Paused";
    }

    public void UpdateGuiPositions(Vector2 iWorldSpaceAnchore)
    {
        // Text at top middle
        mPauseTextTM.transform.position = new Vector3(iWorldSpaceAnchore.x, iWorldSpaceAnchore.y, -0.1f);

        float currentHeight = 0f;

        float offsetFromPauseText = -0.11f * mScale;
        Bounds pauseBounds = mPauseTextTM.GetComponent<MeshRenderer>().bounds;
        // The score is centred at world x 0, not at the anchor's x, and placed 0.099 below the
        // title's bottom edge.
        mScoreCounterTM.transform.position = new Vector3(0, pauseBounds.min.y + offsetFromPauseText, -0.3f);

        // Positioning coin
        currentHeight = mScoreCounterTM.GetComponent<MeshRenderer>().bounds.min.y;

        float offsetFromLastElement = 0.085f * mScale;
        float offsetFromXCenter = 0.175f * mScale;


        Bounds iconBounds = mPotionIcon.GetComponent<MeshRenderer>().bounds;
        // Icon width, counter width and a 0.01 gap make the pair's total width, and the pair is
        // centred on x = -0.1575. With an icon 0.08 wide and text 0.12 wide, the total is 0.21,
        // the icon's centre lands at -0.2225 and the text runs from -0.1725 to -0.0525.
        float totalWith = iconBounds.size.x + mCointCounterTM.GetComponent<MeshRenderer>().bounds.size.x + 0.01f;
        // Icon centres sit 0.0765 below the score's bottom edge.
        mPotionIcon.transform.position = new Vector3(-offsetFromXCenter + (iconBounds.extents.x - totalWith * 0.5f),
                                                     currentHeight - offsetFromLastElement, -0.1f);

        // The counter is anchored lower-left, so x is the icon's right edge plus the gap and y is
        // 0.006 below the icon's bottom.
        mCointCounterTM.transform.position = new Vector3(mPotionIcon.transform.position.x + iconBounds.extents.x + 0.01f,
                                                         currentHeight - offsetFromLastElement - iconBounds.extents.y - 0.006f, -0.1f);

        Bounds gemBounds = mGemIcon.GetComponent<MeshRenderer>().bounds;
        float totalWithGem = gemBounds.size.x + mGemsCounterTM.GetComponent<MeshRenderer>().bounds.size.x + 0.01f;
        // The same pairing is mirrored so it is centred on x = +0.1575.
        mGemIcon.transform.position = new Vector3(offsetFromXCenter + (gemBounds.extents.x - totalWithGem * 0.5f),
                                                  currentHeight - offsetFromLastElement, -0.1f);

        mGemsCounterTM.transform.position = new Vector3(mGemIcon.transform.position.x + gemBounds.extents.x + 0.01f,
                                                        currentHeight - offsetFromLastElement - gemBounds.extents.y - 0.006f, -0.1f);

        // Takes the row's centre line minus the gem counter's height and a 0.05 margin; only the
        // gem side is measured.
        mMinYBound = currentHeight - offsetFromLastElement - mGemsCounterTM.GetComponent<MeshRenderer>().bounds.size.y - 0.05f;
    }


    // Updates
    public void Update(SessionStats iSessionStats)
    {
        // Without stats nothing is updated, including the gem counter.
        if (iSessionStats == null)
        {
            return;
        }

        coinDisplay = iSessionStats.coins;
        scoreDisplay = iSessionStats.totalScore;

        // Gems come from the saved profile rather than from the session.
        gemDisplay = ProfileManager.profile.gems;
    }

    public float GetMinYBound()
    {
        return mMinYBound;
    }


    // Constructions
    private GameObject CreateRoot(Camera iGuiCamera)
    {
        // Parented to the camera so the stats move with it; unlike its children, the root gets no
        // layer assignment.
        return new GameObject("Gui Stats Indicator Root")
        {
            transform =
            {
                parent = iGuiCamera.transform
            },
        };
    }

    private GameObject CreatePotionIcon(GameObject iRoot, out Vector3 outPotionIconBaseScale)
    {
        GameObject potionIconGO = ResourceUtils.AssemblePlaneGOFromTexture("Gui/Prorotype/Run Gui/Gui_Potion",
                                                                           ResourceUtils.MaterialType.Gui,
                                                                           "Stats Indicator PotionIcon");

        potionIconGO.layer = Layer;
        potionIconGO.transform.parent = iRoot.transform;
        // Scales relative to the assembled plane's own scale, and the result is kept as the base
        // scale.
        potionIconGO.transform.localScale *= 0.09f * mScale;
        outPotionIconBaseScale = potionIconGO.transform.localScale;

        return potionIconGO;
    }

    private GameObject CreateGemIcon(GameObject iRoot, out Vector3 outGemIconBaseScale)
    {
        GameObject gemIconGO = ResourceUtils.AssemblePlaneGOFromTexture("Gui/Prorotype/Run Gui/Gui_Gem",
                                                                        ResourceUtils.MaterialType.Gui,
                                                                        "Stats Indicator GemIcon");
        gemIconGO.layer = Layer;
        gemIconGO.transform.parent = iRoot.transform;
        gemIconGO.transform.localScale *= 0.09f * mScale;
        outGemIconBaseScale = gemIconGO.transform.localScale; ;

        return gemIconGO;
    }

    private TextMesh CreateTextMesh(GameObject iRoot, string iFontLocation = null)
    {
        TextMesh textMesh;
        if (string.IsNullOrEmpty(iFontLocation))
        {
            textMesh = ResourceUtils.CreateTextMesh("Gui/Font/GOTHICB");
        }
        else
        {
            textMesh = ResourceUtils.CreateTextMesh(iFontLocation);
        }

        textMesh.gameObject.layer = Layer;
        textMesh.transform.parent = iRoot.transform;
        textMesh.transform.localScale = Vector3.one * 0.0155f * mScale;
        textMesh.text = "0";

        return textMesh;
    }

    private GuiButton CreatPauseButton(GameObject iRoot)
    {
        Texture2D normalTexture = Resources.Load("Gui/Prorotype/Run Gui/Pause Btn") as Texture2D;
        Texture2D pressedTexture = Resources.Load("Gui/Prorotype/Run Gui/Pause Btn Pressed") as Texture2D;

        // Only the normal texture is required; a missing pressed texture is still assigned.
        if (normalTexture == null)
        {
            Debug.Log("Unable to intialize pause button: Unable to load texture at Gui/Prorotype/Run Gui/Pause Btn");
            return null;
        }


        GuiButton pauseButton = new GuiButton(iRoot);
        pauseButton.size = 0.072f * mScale;
        pauseButton.texture = normalTexture;
        pauseButton.texturePressed = pressedTexture;
        pauseButton.ApplyTextureProportionalSize();

        return pauseButton;
    }
}
