/*
 * Builds a composite GUI button: a textured backplate plus a horizontal row of icon and text
 * elements laid across it, all parented under one root object that it creates. The constructor
 * creates the root, assembles the backplate, turns each ButtonConstructionElement into an
 * InstanceElement through InstanceElement.Create, then runs CalculateElementPositions once to
 * shrink and space the elements. Construction elements are plain settings such as scale, rescale
 * permission, colour and offset, while instance elements own the scene objects. Position, scale,
 * enabled state and destruction act on the shared root, and transparency fans out to the backplate
 * material and every element.
 */
using System;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

/// <summary>
/// Every public transform property works on mRoot, so moving or scaling it carries the backplate
/// and all elements together. Hit testing and bounds come from the backplate alone.
/// </summary>
public class GuiComplexButton:
    IPositionable,
    IScalable
{
    /// <summary>
    /// Minimum gap per space, reached only when elements have to be shrunk to fit; see
    /// CalculateElementPositions.
    /// </summary>
    protected const float DefaultSpaceWidth = 0.012f;
    /// <summary>
    /// Backplate size handed to GuiButton when a constructor without iSize is used.
    /// </summary>
    protected const float DefaultSize = 0.14f;
    /// <summary>
    /// Fixed at construction; it decides which material icons get and whether the transparency
    /// property has any effect.
    /// </summary>
    protected readonly bool mUseAlphaShader;
    protected readonly float mSpaceWidth;

    protected GameObject mRoot;
    protected GuiButton mButton;

    /// <summary>
    /// Stays null when the constructor gets a null or empty array, so any code that touches it must
    /// check for null, as the transparency setter does.
    /// </summary>
    protected InstanceElement[] mInstanceElements;

    /// <summary>
    /// Uses DefaultSize and leaves the alpha shader off.
    /// </summary>
    public GuiComplexButton(GameObject iRoot, ButtonTexture iBackpalte, ButtonConstructionElement[] iConstructionElements, float iSpaceWidth = DefaultSpaceWidth)
        :this(iRoot, iBackpalte, DefaultSize, iConstructionElements, iSpaceWidth)
    {
        
    }
    
    /// <summary>
    /// Chains to the full constructor with the alpha shader disabled.
    /// </summary>
    public GuiComplexButton(GameObject iRoot, ButtonTexture iBackpalte, float iSize, ButtonConstructionElement[] iConstructionElements, float iSpaceWidth = DefaultSpaceWidth)
        :this(iRoot, iBackpalte, iSize, false, iConstructionElements, iSpaceWidth)
    {
        
    }

    public GuiComplexButton(GameObject iRoot, ButtonTexture iBackpalte, float iSize, bool iUseAlphaShader, ButtonConstructionElement[] iConstructionElements, float iSpaceWidth = DefaultSpaceWidth)
    {
        mUseAlphaShader = iUseAlphaShader;
        mRoot = CreateRoot(iRoot);
        mButton = AssembleButton(mRoot, iBackpalte, iSize);
        // Assigned before the layout call below, which reads it to size the gaps.
        mSpaceWidth = iSpaceWidth;
        if(iConstructionElements != null && iConstructionElements.Length > 0)
        {
            // The instance type is chosen from each element's runtime type; a subtype other than
            // IconElement or TextElement puts null into the array.
            mInstanceElements = iConstructionElements
                .Select(_constElement => InstanceElement.Create(mRoot, _constElement, iUseAlphaShader))
                .ToArray();

            CalculateElementPositions();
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

    public Vector3 scale
    {
        get { return mRoot.transform.localScale; }
        set { mRoot.transform.localScale = value; }
    }

    /// <summary>
    /// Covers the backplate only; the elements are not included.
    /// </summary>
    public Bounds bounds
    {
        get { return mButton.bounds; }
    }

    protected bool mEnabled = true; 
    public bool enabled
    {
        get
        {
            return mEnabled;
        }
        set
        {
            // Assigning the current value again skips the SetActive call.
            if(mEnabled == value)
                return;
            mEnabled = value;
            // Deactivating the root hides the backplate and every element, because they are all
            // its children.
            mRoot.SetActive(value);
        }
    }
    protected float mTransparency = 1f;
    public float transparency
    {
        get
        {
            // Without the alpha shader this reports 1 whatever the stored field holds.
            if(!mUseAlphaShader)
                return 1f;

            return mTransparency;
        }
        set
        {
            if(!mUseAlphaShader)
            {
                Debug.Log("ComplexButton: Trying to set transparency when UseAlphaShader is disabled.");
                return;
            }
            // Clamping happens before the comparison, so 1.5 and 1 count as the same value.
            float newVal = Mathf.Clamp01(value);
            if(mTransparency == newVal)
                return;

            mTransparency = newVal;
            // AssembleButton gives the backplate the GuiAlpha material in every case, so it is
            // updated here as well as each element.
            buttonTransparency = newVal;
            if(mInstanceElements != null)
            {
                foreach(var _instanceElement in mInstanceElements)
                {
                    _instanceElement.transparency = newVal;
                }
            }
        }
    }
    
    public bool Raycast(Ray iRay)
    {
        return mButton.Raycast(iRay);
    }

    /// <summary>
    /// The backplate and all element objects are children of the root and go with it; Unity carries
    /// out the destruction at the end of the frame.
    /// </summary>
    public void Destroy()
    {
        Object.Destroy(mRoot);
    }

    /// <summary>
    /// Write-only pass-through to the backplate.
    /// </summary>
    public string soundClipOnRaycast
    {
        set
        {
            mButton.soundClipOnRaycast = value;
        }
    }
    /// <summary>
    /// Cached _Alpha of the backplate, used to skip redundant material writes. It starts at 1,
    /// matching the value AssembleButton writes.
    /// </summary>
    protected float mButtonTransparency = 1f;
    private float buttonTransparency
    {
        get
        {
            return mButtonTransparency;
        }
        set
        {
            float newVal = Mathf.Clamp01(value);
            if (mButtonTransparency == newVal)
                return;
            mButtonTransparency = newVal;
            mButton.material.SetFloat("_Alpha", newVal);
        }
    }

    /// <summary>
    /// Every other object of the button hangs off this root, which is placed on layer 5 under the
    /// caller's object.
    /// </summary>
    private GameObject CreateRoot(GameObject iRoot)
    {
        var _root = new GameObject("Gui Complex Button");
        _root.layer = 5;
        _root.transform.parent = iRoot.transform;
        return _root;
    }

    /// <summary>
    /// Sizes the backplate from iSize using the texture's proportions and centres it on the root at
    /// local zero. CalculateElementPositions relies on that centring when it starts from minus half
    /// the button width.
    /// </summary>
    private GuiButton AssembleButton(GameObject iRoot, ButtonTexture iTextureType, float iSize)
    {
        string _textureLocation = GetButtonTexture(iTextureType);
        Texture2D _texture = ResourceUtils.LoadTexture(_textureLocation);
        var _button = new GuiButton(iRoot);
        _button.material = ResourceUtils.LoadMaterial(ResourceUtils.MaterialType.GuiAlpha);
        _button.material.SetFloat("_Alpha", 1f);
        _button.texture = _texture;
        _button.size = iSize;
        _button.ApplyTextureProportionalSize();
        _button.localPosition = Vector3.zero;
        
        return _button;
    }

    /// <summary>
    /// Maps each supported enum value to a resource path. An unmapped value throws
    /// ArgumentOutOfRangeException, which aborts the constructor.
    /// </summary>
    private string GetButtonTexture(ButtonTexture iTextureType)
    {
        switch (iTextureType)
        {
            case ButtonTexture.Green:
                return "Gui/Prorotype/Buttons/Button_New_Green";
            case ButtonTexture.GreenWide:
                return "Gui/Prorotype/Buttons/Button_New_GreenWide";
            case ButtonTexture.GreenExtraWide:
                return "Gui/Prorotype/Buttons/Button_New_GreenExtraWide";
            case ButtonTexture.GreenExtraSuperWide:
                return "Gui/Prorotype/Buttons/Button_New_GreenExtraSuperWide";
            case ButtonTexture.Blue:
                return "Gui/Prorotype/Buttons/Button_New_Blue";
            case ButtonTexture.BlueExtraWide:
                return "Gui/Prorotype/Buttons/Button_New_BlueExtraWide";
            case ButtonTexture.DarkBlueExtraWide:
                return "Gui/Prorotype/Buttons/Button_New_DarkBlueExtraWide";
            case ButtonTexture.OrangeWide:
                return "Gui/Prorotype/Buttons/Button_New_OrangeWide";
            case ButtonTexture.OrangeExtraWide:
                return "Gui/Prorotype/Buttons/Button_New_OrangeExtraWide";
            case ButtonTexture.OrangeSuperWide:
                return "Gui/Prorotype/Buttons/Button_New_OrangeSuperWide";
            case ButtonTexture.OrangeExtraSuperWide:
                return "Gui/Prorotype/Buttons/Button_New_OrangeExtraSuperWide";
            case ButtonTexture.Pink:
                return "Gui/Prorotype/Buttons/Button_New_Pink";
            case ButtonTexture.GreenBig:
                return "Gui/Prorotype/Buttons/Button_New_GreenBig";
            case ButtonTexture.GreenLocked:
                return "Gui/Prorotype/Buttons/Button_New_GreenLocked";
            case ButtonTexture.BlueWide:
                return "Gui/Prorotype/Buttons/Button_New_BlueWide";
            case ButtonTexture.DisabledWide:
                return "Gui/Prorotype/Buttons/Button_New_DisabledWide";
            case ButtonTexture.GrayBig:
                return "Gui/Prorotype/Buttons/Button_New_GrayBig";
            case ButtonTexture.Red:
                return "Gui/Prorotype/Buttons/Button_New_Red";
            default:
                throw new ArgumentOutOfRangeException("iTextureType", iTextureType, null);
        }
    }

    /// <summary>
    /// Fits the elements into the backplate width, measuring each one by its bounds. If the
    /// elements and the minimum gaps do not fit, only elements with isRescaleAllowed shrink, all by
    /// one shared factor chosen so the total fits exactly. Fixed-size elements are never scaled.
    /// The leftover width is then split into equal gaps: two at each end and one between
    /// neighbours.
    /// </summary>
    protected virtual void CalculateElementPositions()
    {
        var _buttonWidth = mButton.bounds.size.x;
        var _elementsWidthSum = mInstanceElements.Sum(_item => _item.bounds.size.x);
        var _unrescalableWidth = mInstanceElements.Where(_item => _item.isRescaleAllowed == false).Sum(_item => _item.bounds.size.x);
        var _rescalableWidth = mInstanceElements.Where(_item => _item.isRescaleAllowed == true).Sum(_item => _item.bounds.size.x);
        // When the fixed-size elements alone are wider than the backplate, layout is abandoned and
        // the elements keep the positions they were created with.
        if (_buttonWidth < _unrescalableWidth)
        {
            Debug.LogError("GuiComplexButton: Unable to assemble button; Width of unscaled elements exceeds the width of a button.");
            return;
        }
        int _spaceCount = 3 + mInstanceElements.Length; // Off-sides and inbetween space + 1
        // For n elements there are n - 1 gaps between neighbours plus two at each end, n + 3 in
        // total; two elements give 5.
        var _spaceWidthSum = _spaceCount * mSpaceWidth;
        // Rescaling is needed when the elements would leave less than mSpaceWidth for each gap.
        var _isRescalingNeeded = (_buttonWidth - _spaceWidthSum) < _elementsWidthSum;
        if (_isRescalingNeeded)
        {
            // Example: a 1.0 backplate with mSpaceWidth 0.012, a fixed icon 0.3 wide and
            // rescalable text 0.8 wide gives five gaps totalling 0.06. Because 0.94 < 1.1, the
            // text gets 0.94 - 0.3 = 0.64, a factor of 0.64 / 0.8 = 0.8.
            var _maxRescalableWidth = _buttonWidth - _spaceWidthSum - _unrescalableWidth;
            var _maxScale = _maxRescalableWidth / _rescalableWidth;
            foreach (var _item in mInstanceElements.Where(_item => _item.isRescaleAllowed == true))
            {
                // Multiplying keeps any scale the element already had and applies the shared
                // factor on top of it.
                _item.scale *= _maxScale;
            }
            // Widths are read again from the bounds after scaling, so layout uses the sizes the
            // renderers now report.
            _elementsWidthSum = mInstanceElements.Sum(_item => _item.bounds.size.x);
            _unrescalableWidth = mInstanceElements.Where(_item => _item.isRescaleAllowed == false).Sum(_item => _item.bounds.size.x);
        }
        // Leftover width is split equally. After a rescale this equals mSpaceWidth, as in the
        // example above (0.06 / 5 = 0.012); otherwise it is larger.
        float _space = (_buttonWidth - _elementsWidthSum) / _spaceCount;
        // Starts two gaps in from the backplate's left edge, since the backplate is centred at
        // local x 0.
        var _iteratorPosition = (-_buttonWidth * 0.5f) + _space + _space;
        // Every element gets the same z offset, which separates it from the backplate in depth.
        var _zCompensator = -0.01f;
        foreach (var _item in mInstanceElements)
        {
            // Elements are placed by centre, so half the width is added to the running left edge.
            // Example: a 1.0 backplate with elements 0.3 and 0.2 gives a gap of (1.0 - 0.5) / 5 =
            // 0.1, a start of -0.3 and centres at -0.15 and 0.2, leaving two gaps of 0.1 before
            // the right edge at 0.5.
            _item.adjustedLocalPosition = new Vector3(_iteratorPosition + _item.bounds.extents.x, 0f, _zCompensator);
            _iteratorPosition += _item.bounds.size.x + _space;
        }
    }
    
    /// <summary>
    /// Common face of a placed element, so that layout and transparency can treat icons and text
    /// alike.
    /// </summary>
    public abstract class InstanceElement
    {
        public static InstanceElement Create(GameObject iRoot, ButtonConstructionElement iConstructionElement, bool iUseAlphaShader = false)
        {
            if (iConstructionElement is IconElement)
            {
                return new IconInstance(iRoot, (IconElement) iConstructionElement, iUseAlphaShader);
            }
            else if (iConstructionElement is TextElement)
            {
                return new TextInstance(iRoot, (TextElement) iConstructionElement, iUseAlphaShader);
            }
            else
                return null;
        }

        /// <summary>
        /// The setter adds a subclass-specific offset, so the getter returns the shifted position
        /// rather than the value that was assigned.
        /// </summary>
        public abstract Vector3 adjustedLocalPosition { get; set; }
        public abstract bool isRescaleAllowed { get; }
        /// <summary>
        /// A single uniform factor; layout re-reads bounds after changing it and expects them to
        /// follow.
        /// </summary>
        public abstract float scale { get; set; }
        public abstract Bounds bounds { get; }
        public abstract float transparency { get; set; }
    }

    /// <summary>
    /// Icon shown as a textured plane, with its scale taken relative to the plane's scale at
    /// creation.
    /// </summary>
    public class IconInstance : InstanceElement
    {
        private readonly IconElement mElement;
        private readonly bool mUseAlphaShader;
        private readonly GameObject mGameObject;
        private MeshRenderer mRenderer;
        private Vector3 mOriginalScale;
        /// <summary>
        /// Starts at 0, so the constructor's assignment takes effect unless the element's scale is
        /// also 0.
        /// </summary>
        private float mScale;

        public IconInstance(GameObject iRoot, IconElement iElement, bool iUseAlphaShader = false)
        {
            mElement = iElement;
            mUseAlphaShader = iUseAlphaShader;
            mGameObject = CreateIcon(iRoot, iElement, iUseAlphaShader);
            scale = iElement.scale;
            // Runs with or without the alpha shader, so the material always receives an explicit
            // _Alpha of 1.
            transparency = 1f;
        }

        /// <summary>
        /// The start value -1 lies outside the clamped range 0..1, so the first assignment always
        /// reaches the material.
        /// </summary>
        private float mTransparency = -1f;
        public override float transparency
        {
            get
            {
                if(!mUseAlphaShader)
                    return 1f;

                return mTransparency;
            }
            set
            {
                float newVal = Mathf.Clamp01(value);
                if (mTransparency == newVal)
                    return;

                mTransparency = newVal;
                // In Unity, Renderer.material gives this renderer its own material instance, so
                // the change affects only this icon.
                mRenderer.material.SetFloat("_Alpha", newVal);
            }
        }

        public override Vector3 adjustedLocalPosition
        {
            get { return mGameObject.transform.localPosition; }
            set { mGameObject.transform.localPosition = value + GetIconAdjustment(mElement.iconType); }
        }

        private Vector3 GetIconAdjustment(IconElement.IconType iElementIconType)
        {
            switch (iElementIconType)
            {
                case IconElement.IconType.Potion:
                    break;
                case IconElement.IconType.Gem:
                    break;
                case IconElement.IconType.Key:
                    break;
            }

            return Vector3.zero;
        }

        /// <summary>
        /// For icons this is false unless set on the IconElement, which leaves it unset by default.
        /// </summary>
        public override bool isRescaleAllowed
        {
            get { return mElement.allowRescale; }
        }

        public override float scale
        {
            get { return mScale; }
            set
            {
                if (value == mScale)
                    return;

            mScale = value;
            // Scale is derived from mOriginalScale rather than the current scale, so repeated
            // assignments do not compound; 0.085 gives the creation scale times 0.085.
            mGameObject.transform.localScale = mOriginalScale * value;
            }
        }

        public override Bounds bounds
        {
            // World-space renderer bounds, so they include the root's scale.
            get { return mRenderer.bounds; }
        }

        private GameObject CreateIcon(GameObject iRoot, IconElement iElement, bool iUseAlphaShader)
        {
            // The alpha-capable material is chosen only when the button uses the alpha shader.
            var _go = ResourceUtils.AssemblePlaneGOFromTexture(GetIconTextureLocation(iElement.iconType),
                iUseAlphaShader ? ResourceUtils.MaterialType.GuiAlpha : ResourceUtils.MaterialType.Gui, "Resource Icon");
            _go.layer = 5;
            _go.transform.parent = iRoot.transform;
            // mRenderer and mOriginalScale are set here as side effects, and the scale and
            // transparency setters that the constructor calls next depend on both.
            mRenderer = _go.GetComponent<MeshRenderer>();
            mOriginalScale = _go.transform.localScale;
            return _go;
        }

        /// <summary>
        /// An icon type without a path throws ArgumentOutOfRangeException.
        /// </summary>
        private string GetIconTextureLocation(IconElement.IconType iIcon)
        {
            switch (iIcon)
            {
                case IconElement.IconType.Potion:
                    return "Gui/Prorotype/Icons/Icon_Potion_Whiteframe";
                case IconElement.IconType.Gem:
                    return "Gui/Prorotype/Icons/Icon_Gem_Whiteframe";
                case IconElement.IconType.Key:
                    return "Gui/Prorotype/Icons/Icon_Key_Whiteframe";
                case IconElement.IconType.Movie:
                    return "Gui/Prorotype/Icons/Icon_Movie";
                case IconElement.IconType.NoWiFi:
                    return "Gui/Prorotype/Icons/Icon_NoWiFi";
                case IconElement.IconType.FBLike:
                    return "Gui/Prorotype/Icons/Icon_FBLike";
                case IconElement.IconType.GameRate:
                    return "Gui/Prorotype/Icons/Icon_RateGame";
                case IconElement.IconType.Skip:
                    return "Gui/Prorotype/Icons/Icon_Skip";
                case IconElement.IconType.BoostBoost:
                    return "Gui/Prorotype/Icons/Boosts/Boost_Small_Icon";
                case IconElement.IconType.BoostLightning:
                    return "Gui/Prorotype/Icons/Boosts/Lightning_Small_Icon";
                case IconElement.IconType.BoostMagnet:
                    return "Gui/Prorotype/Icons/Boosts/Magnet_Small_Icon";
                case IconElement.IconType.BoostShield:
                    return "Gui/Prorotype/Icons/Boosts/Shield_Small_Icon";
                case IconElement.IconType.Brain:
                    return "Gui/Prorotype/Icons/Icon_Brain";
                case IconElement.IconType.Eye:
                    return "Gui/Prorotype/Icons/Icon_Eye";
                case IconElement.IconType.Mutation:
                    return "Gui/Prorotype/Icons/Icon_Mutant";
                case IconElement.IconType.MutationMax:
                    return "Gui/Prorotype/Icons/Icon_MutantMax";
                case IconElement.IconType.Share:
                    return "Gui/Prorotype/Icons/Icon_Share";
                default:
                    throw new ArgumentOutOfRangeException("iIcon", iIcon, null);
            }
        }
    }

    /// <summary>
    /// Text element drawn with TextMeshShadow; its scale is an absolute uniform local scale rather
    /// than one relative to a creation size.
    /// </summary>
    public class TextInstance : InstanceElement
    {
        private readonly TextElement mElement;
        private readonly bool mUseAlphaShader;
        private readonly TextMeshShadow mTextMesh;
        private float mScale;
        /// <summary>
        /// Fixed upward nudge of 0.005, applied to every text position on top of the element's own
        /// positionAdjustment.
        /// </summary>
        private readonly Vector3 mBaseAdjustment = new Vector3(0f, 0.005f, 0f);

        public TextInstance(GameObject iRoot, TextElement iElement, bool iUseAlphaShader = false)
        {
            mElement = iElement;
            mUseAlphaShader = iUseAlphaShader;
            mTextMesh = CreateTextMesh(iRoot, iElement);
            scale = iElement.scale;
        }


        /// <summary>
        /// Starts at 1, so nothing is written at construction; the text mesh keeps its initial
        /// alpha until a different value is set.
        /// </summary>
        private float mTransparency = 1f;
        public override float transparency
        {
            get
            {
                if (!mUseAlphaShader)
                    return 1f;

                return mTransparency;
            }
            set
            {
                float newVal = Mathf.Clamp01(value);
                if (mTransparency == newVal)
                    return;

                mTransparency = newVal;
                mTextMesh.alpha = newVal;
            }
        }

        public override Vector3 adjustedLocalPosition
        {
            get { return mTextMesh.localPosition; }
            set
            {
                // Example: a layout position of (0.1, 0, -0.01) with a positionAdjustment of (0,
                // 0.002, 0) ends at (0.1, 0.007, -0.01).
                mTextMesh.localPosition = value + mBaseAdjustment + mElement.positionAdjustment;
            }
        }

        public override bool isRescaleAllowed
        {
            get { return mElement.allowRescale; }
        }

        public override float scale
        {
            get { return mScale; }
            set
            {
                if (value == mScale)
                    return;
                mScale = value;
                // Example: the TextElement default of 0.016 gives a local scale of 0.016 on each
                // axis, and a layout factor of 0.8 turns it into 0.0128.
                mTextMesh.localScale = Vector3.one * value;
            }
        }
        public override Bounds bounds
        {
            get { return mTextMesh.bounds; }
        }

        /// <summary>
        /// Centred alignment and a middle-centre anchor make the mesh's position its centre, which
        /// matches how CalculateElementPositions places elements by centre.
        /// </summary>
        private TextMeshShadow CreateTextMesh(GameObject iRoot, TextElement iElement)
        {
            const string fontMaterialLocation = "Gui/Font/GOTHICB HiRes";
            return new TextMeshShadow(fontMaterialLocation)
            {
                layer = 5,
                parent = iRoot.transform,
                alignment = TextAlignment.Center,
                anchor = TextAnchor.MiddleCenter,
                text = iElement.text,
                color = iElement.color
            };
        }
    }
}

// ================================== ABSTRACT BUTTON ELEMENTS CLASSES ============================= //
public abstract class ButtonConstructionElement
{
    /// <summary>
    /// Describes an element before it is built. The scale is copied when the instance is created,
    /// while allowRescale, and for text positionAdjustment, are read from the element whenever the
    /// instance needs them.
    /// </summary>
    public abstract float scale { get; set; }
    public abstract bool allowRescale { get; set; }
    public abstract Vector3 positionAdjustment { get; set; }
}

/// <summary>
/// Icons default to scale 0.085 and are not rescalable unless allowRescale is set.
/// </summary>
public class IconElement : ButtonConstructionElement
{
    public enum IconType
    {
        Potion,
        Gem,
        Key,
        Movie,
        NoWiFi,
        FBLike,
        GameRate,
        Skip,
        Share,
        Brain,
        Eye,
        Mutation,
        MutationMax,

        BoostBoost,
        BoostShield,
        BoostMagnet,
        BoostLightning,
    }

    private readonly IconType mIconType;
    private bool mAllowRescale;
    private float mScale = 0.085f;

    public IconElement(IconType iIcon)
    {
        mIconType = iIcon;
    }

    public override float scale
    {
        get { return mScale; }
        set { mScale = value; }
    }

    public override bool allowRescale
    {
        get { return mAllowRescale; }
        set { mAllowRescale = value; }
    }

    public override Vector3 positionAdjustment { get; set; }

    public IconType iconType
    {
        get { return mIconType; }
    }
}

/// <summary>
/// Text defaults to scale 0.016, opaque white and rescalable, so by default text rather than icons
/// absorbs any shrinking needed to fit a button.
/// </summary>
public class TextElement : ButtonConstructionElement
{
    private readonly string mText;
    private float mScale = 0.016f;
    private bool mAllowRescale = true;
    private Color32 mColor = new Color32(255, 255, 255, 255);

    public TextElement(string iText)
    {
        mText = iText;
    }

    public override float scale
    {
        get { return mScale; }
        set { mScale = value; }
    }

    public override bool allowRescale
    {
        get { return mAllowRescale; }
        set { mAllowRescale = value; }
    }

    public Color32 color
    {
        get { return mColor; }
        set { mColor = value; }
    }

    public override Vector3 positionAdjustment { get; set; }
    public string text
    {
        get { return mText; }
    }
}
