/*
 * Shows a price tag: a currency icon plane with a number beside it, both under a root object that
 * it creates on layer 5. The constructor builds the root, icon and text, sets the value, then lays
 * them out with UpdateGuiPosition. That layout puts the icon's left edge at the root's origin and
 * the text just to its right, and records the total width. The width is stored independent of
 * mScale and multiplied by the current scale when read. Setting textOverride redoes the layout,
 * while changing value only rewrites the text.
 */
using JetBrains.Annotations;
using UnityEngine;

public class GuiPriceElement
{
    private GameObject mRoot;
    private GameObject mIconGo;
    private TextMesh mTextMesh;
    private int mValue;
    private float mWidth;
    private float mScale = 1f;
    private bool mColorizedAsAvailable = true;
    private static int Layer = 5;
     
    /// <summary>
    /// The resource passed at construction; it picks the icon and does not change afterwards.
    /// </summary>
    public Resource iconType { get; private set; }

    public GuiPriceElement(GameObject iRoot, Resource iIcon, int iValue, bool iIconVariant = false)
    {
        iconType = iIcon;
        mRoot = CreateRoot(iRoot);
        mIconGo = CreateIcon(mRoot, iIcon, iIconVariant);
        mTextMesh = CreateTextMesh(mRoot);
        value = iValue;

        UpdateGuiPosition();
    }

    public int value
    {
        get { return mValue; }
        set
        {
            // An unchanged value skips the text write.
            if(mValue == value)
                return;

            mValue = value;
            mTextMesh.text = value.ToString();
        }
    }

    public float scale
    {
        get { return mScale; }
        set
        {
            if(mScale == value)
                return;

            mScale = value;
            // Scaling the root scales the icon and text together, and the width getter follows
            // through mScale.
            mRoot.transform.localScale = Vector3.one * value;
        }
    }

    /// <summary>
    /// Replaces the text with any string and recalculates layout and width; a later value
    /// assignment writes the number back.
    /// </summary>
    public string textOverride
    {
        set
        {
            mTextMesh.text = value;
            UpdateGuiPosition();
        }
    }

    public Vector3 position
    {
        get { return mRoot.transform.position; }
        set { mRoot.transform.position = value; }
    }

    public Vector3 localPosition
    {
        get { return mRoot.transform.localPosition; }
        set { mRoot.transform.localPosition = value; }
    }

    public float width
    {
        // Example: a width of 0.2 measured at mScale 2 is stored as 0.1, and after scale is set to
        // 1 the getter reports 0.1.
        get { return mWidth*mScale; }
        private set { mWidth = value; }
    }

    public bool colorizedAsAvailable
    {
        get { return mColorizedAsAvailable; }
        set
        {
            if(value == mColorizedAsAvailable)
                return;

            mColorizedAsAvailable = value;
            // White marks the price as affordable, red as not.
            if(value)
            {
                mTextMesh.color = Color.white;
            }
            else
            {
                mTextMesh.color = Color.red;
            }
        }
    }

    private Texture2D GetIconTexture(Resource iIcon, bool iIconVariant = false)
    {
        string _iconLocation;
        // Coins, gems and keys have a variant without the white frame; the other resources ignore
        // iIconVariant.
        switch (iIcon)
        {
            case Resource.Coins:
                _iconLocation = !iIconVariant ? "Gui/Prorotype/Icons/Icon_Potion_Whiteframe" : "Gui/Prorotype/Icons/Icon_Potion";
                break;
            case Resource.Gems:
                _iconLocation = !iIconVariant ? "Gui/Prorotype/Icons/Icon_Gem_Whiteframe" : "Gui/Prorotype/Icons/Icon_Gem";    
                break;
            case Resource.Keys:
                _iconLocation = !iIconVariant ? "Gui/Prorotype/Icons/Icon_Key_Whiteframe" : "Gui/Prorotype/Icons/Icon_Key";
                break;
            case Resource.Magnet:
                _iconLocation = "Gui/Prorotype/Icons/Resources/ZR2-resource-manget";
                break;
            case Resource.PotionEnchanter:
                _iconLocation = "Gui/Prorotype/Icons/Resources/ZR2-resource-coinEnchanter";
                break;
            case Resource.Shield:
                _iconLocation = "Gui/Prorotype/Icons/Resources/ZR2-resource-shield";
                break;
            case Resource.ScoreBoost:
                _iconLocation = "Gui/Prorotype/Icons/Resources/ZR2-resource-scoreBoost";
                break;
            case Resource.Eye:
                _iconLocation = "Gui/Prorotype/Icons/Resources/ZR2-resource-eye-t";
                break;
            case Resource.Brain:
                _iconLocation = "Gui/Prorotype/Icons/Resources/ZR2-resource-brain-t2";
                break;
            default:
                // A resource without a path throws, which aborts the constructor.
                throw new System.ArgumentOutOfRangeException("iIcon", iIcon, null);
        }
        if(string.IsNullOrEmpty(_iconLocation))
        {
            Debug.LogError("Price Element: Unable to get icon texture location for " + iIcon);
            return null;
        }
        Texture2D _iconTexture = ResourceUtils.LoadTexture(_iconLocation);
        return _iconTexture;
    }

    private GameObject CreateIcon(GameObject iRoot, Resource iIcon, bool iIconVariant = false)
    {
        var _iconGo = ResourceUtils.AssemblePlaneGOFromTexture(GetIconTexture(iIcon, iIconVariant), ResourceUtils.MaterialType.Gui, "PriceTag CurrencyIcon");
        _iconGo.layer = Layer;
        _iconGo.transform.parent = iRoot.transform;
        // Starting offset and shrink; UpdateGuiPosition replaces this position right away in the
        // constructor, but the 0.05 scale stays.
        _iconGo.transform.localPosition = new Vector3(0.255f, 0.107f, 0.009f);
        _iconGo.transform.localScale *= 0.05f;
        return _iconGo;
    }

    private GameObject CreateRoot(GameObject iRoot)
    {
        var _go = new GameObject
        {
            name = "Price Element"
        };
        _go.transform.parent = iRoot.transform;
        _go.layer = Layer;
        return _go;
    }

    private TextMesh CreateTextMesh(GameObject iRoot, [CanBeNull] string iFontLocation = null)
    {
        TextMesh _textMesh;
        // A null or empty location falls back to the default font, which is what the constructor
        // gets since it passes none.
        if(string.IsNullOrEmpty(iFontLocation))
        {
            _textMesh = ResourceUtils.CreateTextMesh("Gui/Font/GOTHICB");
        }
        else
        {
            _textMesh = ResourceUtils.CreateTextMesh(iFontLocation);
        }
        _textMesh.gameObject.layer = Layer;
        _textMesh.transform.parent = iRoot.transform;
        _textMesh.alignment = TextAlignment.Left;
        // Left alignment with a MiddleLeft anchor makes the text's position its left edge, so it
        // can be placed directly after the icon.
        _textMesh.anchor = TextAnchor.MiddleLeft;
        _textMesh.transform.localScale = Vector3.one * 0.0155f;
        return _textMesh;
    }

    private void UpdateGuiPosition()
    {
        var _iconBounds = mIconGo.GetComponent<MeshRenderer>().bounds;
        var _textBounds = mTextMesh.GetComponent<MeshRenderer>().bounds;
        // The total width is the icon plus the text plus a fixed 0.01.
        var _width = _iconBounds.size.x + _textBounds.size.x + 0.01f;
        
        // Constant depth added so text is displayed above the background.
        mIconGo.transform.localPosition = new Vector3(_iconBounds.extents.x, -0.003f, -0.01f);
        // The text's left edge starts 0.005 past the icon's right edge, at the icon's height and
        // depth. Example: an icon 0.04 wide sits at x 0.02, so the text starts at 0.045.
        mTextMesh.transform.localPosition = new Vector3(mIconGo.transform.localPosition.x + _iconBounds.extents.x + 0.005f, mIconGo.transform.localPosition.y, mIconGo.transform.localPosition.z);

        // Bounds include the root's scale, so dividing by mScale stores the unscaled width; a zero
        // scale stores 0 instead of dividing by zero.
        width = mScale != 0f ? _width / mScale : 0f;
    }
}
