/*
 * Builds and runs the main menu's options screen. It shows a resource indicator bar at the top and
 * two opaque backplates behind a vertically scrollable list of rows: a header, the platform game
 * service connection, controls, music and sound effects. OnEnable builds the rows and OnDisable
 * destroys them. UpdateGuiPositions lays out the backplates from the camera viewport and gives the
 * list its rectangle, which re-stacks the rows. Input rays go to the list for drag scrolling and
 * button hit tests. A button click flips the matching profile setting or service connection and
 * saves the profile, and each row re-reads that state in its per-frame Update to refresh its look.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class OptionsWindow : MenuWindow
{
    /// <summary>
    /// Local z of every row in the list. The same constant also serves as the row height of the
    /// sound and music rows and as their button size.
    /// </summary>
    private const float SliderZDepth = 0.2f;
    /// <summary>
    /// Upper bound, in world units, on the list's width in UpdateGuiPositions.
    /// </summary>
    private const float SliderMaxWidth = 5f;
    /// <summary>
    /// Z of the middle backplate. Rows sit at SliderZDepth and the upper backplate at 0.
    /// </summary>
    private const float BackgroundZDepth = 0.3f;
    /// <summary>
    /// Parent object passed in by the caller; the list's own root is created under it.
    /// </summary>
    private GameObject mRoot = null;

    private Action<MainMenuGui.State> stateSwitch;
    private MainMenuGui mainMenuGui;

    private MenuResourceIndicator mResourceIndicator = null;
    private GameObject mUpperMenuBackplate = null;
    private GameObject mMiddleMenuBackplate = null;
    private float mScale = 1f;

    private bool mEnabled = false;

    private OptionsSlider mOptionsSlider;
    /// <summary>
    /// World y of the boundary between the top band and the list, set in UpdateGuiPositions. Clicks
    /// are tested against rows only below it; until the first layout it is 0.
    /// </summary>
    private float mResourceIndicatorHeight;

    /// <summary>
    /// The camera is created first because the indicator and both backplates are built against it.
    /// The indicator's callback returns the menu to the Main state.
    /// </summary>
    public OptionsWindow(GameObject iRoot, Action<MainMenuGui.State> iStateSwitch, MainMenuGui iMainMenuGui) :
        base(iStateSwitch, iMainMenuGui)
    {
        mRoot = iRoot;
        mGuiCamera = CreateCamera(iRoot, "Options Window");

        mResourceIndicator = new MenuResourceIndicator(mGuiCamera, () => { iStateSwitch(MainMenuGui.State.Main); });
        mUpperMenuBackplate = AssamblePlaneGameObject(mGuiCamera, mScale,
            "Gui/Prorotype/Menu Gui/AvatarSelectionOpaqueBackground", "Upper Menu Backplate", ResourceUtils.MaterialType.Gui);
        mMiddleMenuBackplate = AssamblePlaneGameObject(mGuiCamera, mScale,
            "Gui/Prorotype/Menu Gui/AvatarSelectionOpaqueBackground", "Middle Menu Backplate", ResourceUtils.MaterialType.Gui);
        
        mOptionsSlider = new OptionsSlider(mRoot);
    }

    /// <summary>
    /// The indicator is always updated with 0, while the list gets the real frame time for its
    /// scroll inertia and row refresh.
    /// </summary>
    public override void Update(float iDeltaTime)
    {
        mResourceIndicator.Update(0);

        mOptionsSlider.Update(iDeltaTime);
    }

    /// <summary>
    /// Example: top-left viewport corner at world (-2.5, 4) with iconBoundY 3.5 gives a band of
    /// 0.5, sliderHeight 0.54 and an upper plate centred at y 3.73. The middle plate is 7.46 tall,
    /// centred at y -0.27. The list rect starts at y 3.46 with width 5 and height 7.46.
    /// </summary>
    public override void UpdateGuiPositions()
    {
        mResourceIndicator.UpdateGuiPositions(0);

        // Viewport (0,1) is the top-left corner. The layout treats its y as half the visible
        // height and -x as half the visible width.
        Vector3 indicatorPosition = mGuiCamera.ViewportToWorldPoint(new Vector3(0, 1, 0));

        float upperBackplateHeight = indicatorPosition.y - mResourceIndicator.iconBoundY;

        float upperMenuSliderPadding = 0.04f;
        float sliderHeight = upperBackplateHeight + upperMenuSliderPadding;
        // The plates are sized through local x and z, with y scale 0, so z carries the plate
        // height.
        mUpperMenuBackplate.transform.position = new Vector3(0, indicatorPosition.y - sliderHeight * .5f, 0);
        mUpperMenuBackplate.transform.localScale = new Vector3(indicatorPosition.x * 2, 0, sliderHeight);

        float middleMenuHeight = sliderHeight;
        mMiddleMenuBackplate.transform.position = new Vector3(0, -middleMenuHeight*0.5f, BackgroundZDepth);
        mMiddleMenuBackplate.transform.localScale = new Vector3(indicatorPosition.x*2, 0, indicatorPosition.y*2 - sliderHeight);

        // Clamp keeps the list width between 0 and SliderMaxWidth whatever the screen size.
        float rectWidth = Mathf.Clamp(-indicatorPosition.x * 2f, 0f, SliderMaxWidth);
        // The rect's position is the top of the list area, just below the top band, and its height
        // is the rest of the visible height. Assigning it re-stacks the rows only when the value
        // changed.
        mOptionsSlider.rect = new Rect(new Vector2(0, indicatorPosition.y - sliderHeight), 
            new Vector2(rectWidth, indicatorPosition.y * 2.0f - sliderHeight));

        mResourceIndicatorHeight = indicatorPosition.y - sliderHeight;
    }

    /// <summary>
    /// Rows are destroyed on hide and rebuilt on the next show, so they never outlive the window's
    /// visible period.
    /// </summary>
    protected override void OnDisable()
    {
        mEnabled = false;
        mResourceIndicator.enable = false;

        mOptionsSlider.Clear();
    }

    /// <summary>
    /// Rows are built with the list's current rect width; a later rect change resizes them through
    /// OnRectChange.
    /// </summary>
    protected override void OnEnable()
    {
        mEnabled = true;
        mResourceIndicator.enable = true;

        mOptionsSlider.LoadItems();
    }

    /// <summary>
    /// Every click reaches the indicator as a release. Rows are only hit-tested below the top band,
    /// so a row scrolled under the band can't be clicked through it.
    /// </summary>
    protected override void OnInputClick(Ray iRay)
    {
        mResourceIndicator.OnInputRelease(iRay);

        if (iRay.origin.y < mResourceIndicatorHeight)
        {
            OptionItem item = mOptionsSlider.OnInputClick(iRay);
            if (item != null)
            {
                ProcessOptionClick(item);
            }
        }
    }

    /// <summary>
    /// This only flips the stored setting (saved with the profile) or the service connection. Each row's Update re-reads
    /// that state every frame, so the switch graphic changes on the next frame and not here.
    /// </summary>
    private void ProcessOptionClick(OptionItem iOption)
    {
        // The checks are independent, but every clickable row matches exactly one type. A row of
        // any other type matches none and only leads to the save.
        if (iOption is GooglePlayOption)
        {
            if (PlatformGameService.isPlayerConnected)
            {
                PlatformGameService.Disconnect();
            }
            else
            {
                PlatformGameService.Connect();
            }
        }
        if (iOption is SFXOption)
        {
            ProfileManager.profile.audioOptions.sfxEnabled = !ProfileManager.profile.audioOptions.sfxEnabled;
        }
        if (iOption is MusicOption)
        {
            ProfileManager.profile.audioOptions.musicEnabled = !ProfileManager.profile.audioOptions.musicEnabled;
        }
        if (iOption is ControlsOption)
        {
            ProfileManager.profile.controlOption = !ProfileManager.profile.controlOption;
        }
        // Runs after every click, including the service branch, which does not touch the profile.
        ProfileManager.SaveActiveProfile();
    }

    /// <summary>
    /// Any press starts a potential drag, wherever it lands; the list decides nothing about
    /// regions.
    /// </summary>
    protected override void OnInputBegan(Ray iRay)
    {
        mOptionsSlider.OnInputBegan(iRay);
    }

    protected override void OnInputDrag(Ray iRay)
    {
        mOptionsSlider.OnInputDrag(iRay);
    }

    /// <summary>
    /// Scrollable row list. One root object holds all rows stacked downward from its origin.
    /// Scrolling moves that root up from its base position by sliderShift, which is held between 0
    /// and the amount the content overflows the rect.
    /// </summary>
    private class OptionsSlider
    {
        /// <summary>
        /// Every row is parented here, so moving this object scrolls all rows at once.
        /// </summary>
        private readonly GameObject mRoot;

        private List<OptionItem> mItems = null;

        /// <summary>
        /// Position is the top-centre of the list area. Its width sizes the rows, and its height
        /// bounds the scroll.
        /// </summary>
        private Rect mRect;

        private bool mSliderDrag = false;
        /// <summary>
        /// Scroll velocity in world units per Update, left over from the last drag.
        /// </summary>
        private float mSliderDragInertia = 0;

        /// <summary>
        /// Ray origin of the previous drag event, used to turn each event into a delta.
        /// </summary>
        private Vector3 mLastDragPosition;
        private float mSliderShift = 0;
        /// <summary>
        /// Bottom of the stacked rows plus the rect height. A negative value means the content is
        /// taller than the view by that amount.
        /// </summary>
        private float mMaxSliderShift;
        private bool mSliderShiftDisabled = false;

        /// <summary>
        /// Unscrolled root position; the scroll offset is added to it.
        /// </summary>
        private Vector3 mBasePosition;
        
        public Rect rect
        {
            get { return mRect; }

            set
            {
                // An equal rect is ignored, so repeated layout calls with the same rect don't
                // regenerate row meshes.
                if (value == mRect)
                {
                    return;
                }
                mRect = value;
                // The root moves to the unscrolled rect position here. mSliderShift itself is not
                // reset.
                mRoot.transform.position = mRect.position;

                mBasePosition = mRect.position;

                OnRectChange();
            }
        }

        private float sliderShift
        {
            get { return mSliderShift; }
            // Example: row heights 0.1+0.3+0.4+0.2+0.2 = 1.2 with a rect height of 1.0 give
            // mMaxSliderShift -0.2, so shift is clamped to [0, 0.2]. With a rect height of 7.46 it
            // is 6.26, so shift is forced to 0 and the list can't scroll. A value of exactly 0
            // also gives 0.
            set
            {
                if (mMaxSliderShift < 0)
                    mSliderShift = Mathf.Clamp(value, 0, -mMaxSliderShift);
                else
                    mSliderShift = 0;
            }
        }

        public OptionsSlider(GameObject iRoot)
        {
            mRoot = CreateRoot(iRoot);
        }

        /// <summary>
        /// mItems is null before the first LoadItems. Afterwards the list object is kept but
        /// emptied.
        /// </summary>
        public void Clear()
        {
            if (mItems == null) {
                return;
            }

            foreach (OptionItem item in mItems)
            {
                item.Destroy();
            }

            mItems.Clear();
        }

        /// <summary>
        /// A fresh list replaces the old one. Insertion order is the top-to-bottom order on screen
        /// and the order clicks are tested in.
        /// </summary>
        public void LoadItems()
        {
            mItems = new List<OptionItem>();

            mItems.Add(new GroupHeader(mRoot, rect.size.x, TextManager.GetText("Options_SettingsHeader")));
            mItems.Add(new GooglePlayOption(mRoot, rect.size.x));
            mItems.Add(new ControlsOption(mRoot, rect.size.x));
            mItems.Add(new MusicOption(mRoot, rect.size.x));
            mItems.Add(new SFXOption(mRoot, rect.size.x));
            
            UpdateItemsPosition();
        }

        /// <summary>
        /// A new press cancels any remaining inertia and starts tracking from this ray.
        /// </summary>
        public void OnInputBegan(Ray iRay)
        {
            mSliderDragInertia = 0;
            mSliderDrag = true;
            mLastDragPosition = iRay.origin;
        }

        public void OnInputDrag(Ray iRay)
        {
            if (mSliderDrag)
            {
                // Delta is current y minus last y. For example, from 1.0 to 1.1 gives +0.1,
                // raising the shift and moving the rows up with the finger.
                float dragDelta = -(mLastDragPosition.y - iRay.origin.y);
                sliderShift += dragDelta;

                mLastDragPosition = iRay.origin;
                UpdateIconPositions();
            }
        }

        /// <summary>
        /// The final event's movement becomes the inertia velocity that Update keeps applying.
        /// </summary>
        public void OnInputEnded(Ray iRay)
        {
            if (!mSliderDrag)
            {
                return;
            }
            mSliderDrag = false;

            float dragDelta = -(mLastDragPosition.y - iRay.origin.y);
            mSliderDragInertia = dragDelta;
        }

        /// <summary>
        /// Returns null before rows exist. Otherwise the first row in list order whose button the
        /// ray hits wins.
        /// </summary>
        public OptionItem OnInputClick(Ray iRay)
        {
            if (mItems == null)
            {
                return null;
            }

            foreach (OptionItem item in mItems)
            {
                OptionItem button = item.RaycastButton(iRay);
                if (button != null)
                {
                    return button;
                }
            }

            return null;
        }

        public void Update(float iDeltaTime)
        {
            // Inertia keeps scrolling each frame and decays toward 0. At dt 0.016 the lerp keeps
            // about 93.6% per frame, and movement stops once below 0.01. With dt*4 at or above 1,
            // Lerp clamps and zeroes it at once.
            if (Mathf.Abs(mSliderDragInertia) > 0.01f)
            {
                sliderShift += mSliderDragInertia;
                UpdateIconPositions();

                mSliderDragInertia = Mathf.Lerp(mSliderDragInertia, 0, iDeltaTime * 4);
            }

            // Each row re-reads its setting here, which is how clicks become visible.
            foreach (OptionItem item in mItems)
            {
                item.Update(iDeltaTime);
            }
        }

        private void UpdateIconPositions()
        {
            float sliderDelta = 0;

            if (!mSliderShiftDisabled)
            {
                sliderDelta = sliderShift;
            }
            else
            {
                sliderDelta = 0;
            }

            // The vertical offset is the clamped sliderShift; x and z stay at the base.
            mRoot.transform.position = mBasePosition + new Vector3(0, sliderShift, 0);
        }

        /// <summary>
        /// Nothing to do before LoadItems or after Clear. Otherwise each row is resized to the new
        /// width, then re-stacked, which also recomputes the scroll limit.
        /// </summary>
        private void OnRectChange()
        {
            if (mItems == null || mItems.Count == 0)
            {
                return;
            }

            foreach (OptionItem item in mItems)
            {
                item.ResetSize(rect.size.x);
            }

            UpdateItemsPosition();
        }

        private void UpdateItemsPosition()
        {
            // Rows start at minus half the width, so a row spanning the full width sits centred on
            // the root.
            float x = -rect.size.x * 0.5f;
            float y = 0;

            // Each row's top edge is placed at y, and y then drops by its height. Heights 0.1,
            // 0.3, 0.4, 0.2, 0.2 give tops 0, -0.1, -0.4, -0.8, -1.0 and end at -1.2.
            foreach (OptionItem item in mItems)
            {
                item.localPosition = new Vector3(x, y, SliderZDepth);
                y -= item.height;
            }

            // Example: y -1.2 with rect height 1.0 gives -0.2, the overflow the sliderShift setter
            // permits scrolling through.
            mMaxSliderShift = y + rect.size.y;
        }

        private GameObject CreateRoot(GameObject iRoot)
        {
            return new GameObject("Shop Slider")
            {
                transform =
                {
                    parent = iRoot.transform
                },
                layer = Layer
            };
        }
    }

    /// <summary>
    /// Base for one list row. Each row owns a root under the list root and a backplate plane whose
    /// mesh is regenerated to width × height in ResetSize. Subclasses supply the height, text,
    /// buttons, click hit test and per-frame refresh.
    /// </summary>
    private abstract class OptionItem
    {
        protected readonly GameObject mRoot;
        protected GameObject mBackplate;

        private MeshFilter mMeshFilter;
        protected float mScale = 1.0f;

        /// <summary>
        /// Vertical space the row takes when rows are stacked and when its backplate mesh is sized.
        /// </summary>
        public abstract float height { get; }

        /// <summary>
        /// The backplate's mesh filter starts without a mesh. Subclass constructors call ResetSize
        /// once their own fields exist, and that fills it.
        /// </summary>
        public OptionItem(GameObject iRoot)
        {
            mRoot = CreateRoot(iRoot);
            mBackplate = CreateBackplate(mRoot, backplateTextureLocation, out mMeshFilter);
        }

        protected string backplateTextureLocation
        {
            get { return "Gui/Prorotype/Shop Gui/ShopItem Pack New Backplate"; }
        }

        public Vector3 localPosition
        {
            set { mRoot.transform.localPosition = value; }
        }

        /// <summary>
        /// The backplate and text are children of the root, so destroying the root also removes
        /// anything else parented to it.
        /// </summary>
        public virtual void Destroy()
        {
            UnityEngine.Object.Destroy(mBackplate);
            UnityEngine.Object.Destroy(mRoot);
        }

        /// <summary>
        /// Builds a new mesh on every call from the loaded base plane. If loading fails the filter
        /// gets null.
        /// </summary>
        public virtual void ResetSize(float iWidth)
        {
            Mesh backplateMesh = GenerateBackplatePlaneMesh(new Vector2(iWidth, height));
            mMeshFilter.mesh = backplateMesh;
        }

        /// <summary>
        /// Copies the base plane with each vertex's x scaled by width and y by height, and z
        /// flattened. For example, vertex (1, -1) with size (5, 0.3) becomes (5, -0.3). Triangles
        /// and UVs are reused unchanged.
        /// </summary>
        private Mesh GenerateBackplatePlaneMesh(Vector2 iSize)
        {
            string meshAsset = "Gui/Prorotype/Popup Gui/Mesh/Popup Backplate Plane Mesh";
            Mesh iOriginalPlane = ResourceUtils.LoadMesh(meshAsset);

            // A missing asset is logged and null is returned rather than thrown.
            if (iOriginalPlane == null)
            {
                Debug.LogError("Gui Popup Screen: Unable to load Mesh at " + meshAsset);
                return null;
            }

            Vector3[] originalVertices = iOriginalPlane.vertices;
            Vector3[] newVertices = new Vector3[originalVertices.Length];

            for (int i = 0; i < originalVertices.Length; i++)
            {
                newVertices[i] = new Vector3(originalVertices[i].x*iSize.x,
                    originalVertices[i].y*iSize.y, 0);
            }

            Mesh plane = new Mesh
            {
                name = "Shop Item Backpalte Plane Mesh",
                vertices = newVertices,
                triangles = iOriginalPlane.triangles,
                uv = iOriginalPlane.uv
            };

            return plane;
        }

        /// <summary>
        /// Rows without a button keep this default and never report a click.
        /// </summary>
        public virtual OptionItem RaycastButton(Ray iRay)
        {
            return null;
        }

        /// <summary>
        /// A null or empty location falls back to the default font. The mesh is parented to the row
        /// root, scaled by mScale and centred; callers usually override scale, alignment and anchor
        /// afterwards.
        /// </summary>
        protected TextMesh CreateTextMesh(string iFountLocation = null)
        {
            TextMesh textMesh;
            if (string.IsNullOrEmpty(iFountLocation))
            {
                textMesh = ResourceUtils.CreateTextMesh("Gui/Font/GOTHICB");
            }
            else
            {
                textMesh = ResourceUtils.CreateTextMesh(iFountLocation);
            }

            textMesh.gameObject.layer = Layer;
            textMesh.transform.parent = mRoot.transform;
            textMesh.transform.localScale = Vector3.one*0.0155f * mScale;
            textMesh.alignment = TextAlignment.Center;
            textMesh.anchor = TextAnchor.MiddleCenter;

            return textMesh;
        }

        private GameObject CreateRoot(GameObject iRoot)
        {
            return new GameObject("Shop Item")
            {
                transform =
                {
                    parent = iRoot.transform
                },
                layer = Layer
            };
        }

        public virtual void Update(float iDeltaTime) {}

        /// <summary>
        /// Size 0.14 is set and then made proportional to the texture before the caller gets the
        /// button. Callers here then assign their own size.
        /// </summary>
        protected GuiButton CreateButton(string iButtonTextureLocation)
        {
            string buttonTexturePath = iButtonTextureLocation;
            Texture2D buttonTexture = ResourceUtils.LoadTexture(buttonTexturePath);

            GuiButton button = new GuiButton(mRoot)
            {
                texture = buttonTexture,
                size = 0.14f
            };
            button.ApplyTextureProportionalSize();

            return button;
        }

        /// <summary>
        /// Creates the textured plane object with a GUI material and an empty MeshFilter. The
        /// filter is handed back through the out parameter so ResetSize can later assign the
        /// generated mesh.
        /// </summary>
        private GameObject CreateBackplate(GameObject iRoot, string iTextureLocation, out MeshFilter outMeshFilter)
        {
            GameObject plane = new GameObject("Item Backplate");
            plane.transform.parent = iRoot.transform;
            plane.layer = Layer;

            Texture2D itemBackImg = ResourceUtils.LoadTexture(iTextureLocation);
            Material planeMaterial = ResourceUtils.LoadMaterial(ResourceUtils.MaterialType.Gui);

            MeshRenderer renderer = plane.AddComponent<MeshRenderer>();
            renderer.material = planeMaterial;
            renderer.material.SetTexture("_MainTex", itemBackImg);
            MeshFilter meshFilter = plane.AddComponent<MeshFilter>();
            outMeshFilter = meshFilter;

            return plane;
        }
    }

    /// <summary>
    /// Sound effects row: a label plus an on/off switch mirroring the profile's sfxEnabled,
    /// refreshed each Update. The click itself is handled by the window's ProcessOptionClick.
    /// </summary>
    private class SFXOption : OptionItem
    {
        private TextMesh mUpperDescriptionTextMesh = null;
        private GuiButton mButton;

        private float mWidth;
        /// <summary>
        /// Starts false, matching the Off texture the button is created with. A texture swap only
        /// happens once the profile says otherwise.
        /// </summary>
        private bool mSwitch;

        public SFXOption(GameObject iRoot, float iWidth) : base(iRoot)
        {
            mUpperDescriptionTextMesh = CreateTextMesh();
            mUpperDescriptionTextMesh.transform.localScale = Vector3.one * 0.02f;
            mUpperDescriptionTextMesh.alignment = TextAlignment.Left;
            mUpperDescriptionTextMesh.lineSpacing = 0.85f;
            mUpperDescriptionTextMesh.anchor = TextAnchor.MiddleLeft;

            mUpperDescriptionTextMesh.text = TextManager.GetText("Options_Sound");

            mButton = CreateButton("Gui/Prorotype/Buttons/Button_Switch_Off");
            mButton.size = SliderZDepth;
            mButton.soundClipOnRaycast = "GUI_Button_Switch";
            ResetSize(iWidth);
        }

        private bool stateSwitch
        {
            get { return mSwitch; }
            set
            {
                // Only a change swaps the texture, so the per-frame assignment from Update costs
                // nothing while the setting is unchanged.
                if (mSwitch == value)
                {
                    return;
                }

                mSwitch = value;

                Texture2D buttonTexture;
                if (value)
                {
                    buttonTexture = Resources.Load("Gui/Prorotype/Buttons/Button_Switch_On") as Texture2D;
                }
                else
                {
                    buttonTexture = Resources.Load("Gui/Prorotype/Buttons/Button_Switch_Off") as Texture2D;
                }
                mButton.texture = buttonTexture;
            }
        }

        public override float height
        {
            get { return SliderZDepth; }
        }

        /// <summary>
        /// Returns the row itself so the window can pick the action by its type.
        /// </summary>
        public override OptionItem RaycastButton(Ray iRay)
        {
            if (mButton.Raycast(iRay))
            {
                return this;
            }

            return null;
        }

        /// <summary>
        /// The base call rebuilds the backplate mesh. The stored width then places the switch near
        /// the right edge.
        /// </summary>
        public override void ResetSize(float iWidth)
        {
            base.ResetSize(iWidth);
            mWidth = iWidth;
            UpdateGuiPosition();
        }

        public override void Update(float iDeltaTime)
        {
            base.Update(iDeltaTime);
            stateSwitch = ProfileManager.profile.audioOptions.sfxEnabled;
        }

        /// <summary>
        /// The label sits 0.07 in from the left and is vertically centred. The switch sits at width
        /// - 0.175; width 5 puts it at x 4.825, y -0.1. Text is at z -0.1, the button at -0.05 and
        /// the backplate at 0.
        /// </summary>
        private void UpdateGuiPosition()
        {
            Vector2 upperDescriptionTextPosition = new Vector2(0.07f, 0.005f);
            mUpperDescriptionTextMesh.transform.localPosition = new Vector3(upperDescriptionTextPosition.x,
                -height *0.5f + upperDescriptionTextPosition.y, -0.1f);

            Vector2 switchOffset = new Vector2(-0.175f, 0);
            mButton.localPosition = new Vector3(mWidth + switchOffset.x, -height * 0.5f + switchOffset.y, -0.05f);
        }
    }

    /// <summary>
    /// Music row, matching the sound row except that it mirrors the profile's musicEnabled and
    /// shows a different label.
    /// </summary>
    private class MusicOption : OptionItem
    {
        private TextMesh mUpperDescriptionTextMesh = null;
        private GuiButton mButton;

        private float mWidth;
        /// <summary>
        /// Starts false to match the initial Off texture.
        /// </summary>
        private bool mSwitch;

        public MusicOption(GameObject iRoot, float iWidth) : base(iRoot)
        {
            mUpperDescriptionTextMesh = CreateTextMesh();
            mUpperDescriptionTextMesh.transform.localScale = Vector3.one*0.02f;
            mUpperDescriptionTextMesh.alignment = TextAlignment.Left;
            mUpperDescriptionTextMesh.lineSpacing = 0.85f;
            mUpperDescriptionTextMesh.anchor = TextAnchor.MiddleLeft;

            mUpperDescriptionTextMesh.text = TextManager.GetText("Options_Music");

            mButton = CreateButton("Gui/Prorotype/Buttons/Button_Switch_Off");
            mButton.size = SliderZDepth;
            mButton.soundClipOnRaycast = "GUI_Button_Switch";

            ResetSize(iWidth);
        }

        private bool stateSwitch
        {
            get { return mSwitch; }
            set
            {
                if (mSwitch == value)
                {
                    return;
                }

                mSwitch = value;

                Texture2D buttonTexture;
                if (value)
                {
                    buttonTexture = Resources.Load("Gui/Prorotype/Buttons/Button_Switch_On") as Texture2D;
                }
                else
                {
                    buttonTexture = Resources.Load("Gui/Prorotype/Buttons/Button_Switch_Off") as Texture2D;
                }
                mButton.texture = buttonTexture;
            }
        }

        public override float height
        {
            get { return SliderZDepth; }
        }

        public override void ResetSize(float iWidth)
        {
            base.ResetSize(iWidth);
            mWidth = iWidth;
            UpdateGuiPosition();
        }

        public override OptionItem RaycastButton(Ray iRay)
        {
            if (mButton.Raycast(iRay))
            {
                return this;
            }

            return null;
        }

        public override void Update(float iDeltaTime)
        {
            base.Update(iDeltaTime);
            stateSwitch = ProfileManager.profile.audioOptions.musicEnabled;
        }

        private void UpdateGuiPosition()
        {
            Vector2 upperDescriptionTextPosition = new Vector2(0.07f, 0.005f);
            mUpperDescriptionTextMesh.transform.localPosition = new Vector3(upperDescriptionTextPosition.x,
                -height*0.5f + upperDescriptionTextPosition.y, -0.1f);

            Vector2 switchOffset = new Vector2(-0.175f, 0);
            mButton.localPosition = new Vector3(mWidth + switchOffset.x, -height*0.5f + switchOffset.y, -0.05f);
        }
    }

    /// <summary>
    /// Controls row: a header, two choice labels and one switch button. The active choice is shown
    /// by rotating the button and dimming the inactive label to 60% white rather than swapping
    /// textures.
    /// </summary>
    private class ControlsOption : OptionItem
    {
        private TextMesh mUpperDescriptionTextMesh = null;
        private TextMesh mOptionOneDescriptionTextMesh = null;
        private TextMesh mOptionTwoDescriptionTextMesh = null;
        private GuiButton mButton;

        private float mWidth;
        /// <summary>
        /// Starts false, matching the rotation and colours the constructor applies for the first
        /// choice.
        /// </summary>
        private bool mSwitch;

        public ControlsOption(GameObject iRoot, float iWidth) : base(iRoot)
        {
            mUpperDescriptionTextMesh = CreateTextMesh();
            mUpperDescriptionTextMesh.transform.localScale = Vector3.one*0.026f;
            mUpperDescriptionTextMesh.alignment = TextAlignment.Left;
            mUpperDescriptionTextMesh.lineSpacing = 0.85f;
            mUpperDescriptionTextMesh.anchor = TextAnchor.MiddleLeft;

            mUpperDescriptionTextMesh.text = TextManager.GetText("Options_ControlsHeader");

            mOptionOneDescriptionTextMesh = CreateTextMesh();
            mOptionOneDescriptionTextMesh.transform.localScale = Vector3.one * 0.018f;
            mOptionOneDescriptionTextMesh.alignment = TextAlignment.Left;
            mOptionOneDescriptionTextMesh.lineSpacing = 0.85f;
            mOptionOneDescriptionTextMesh.anchor = TextAnchor.MiddleLeft;
           
            mOptionOneDescriptionTextMesh.text = TextManager.GetText("Options_ControlsAccelerometer");

            mOptionTwoDescriptionTextMesh = CreateTextMesh();
            mOptionTwoDescriptionTextMesh.transform.localScale = Vector3.one * 0.018f;
            mOptionTwoDescriptionTextMesh.alignment = TextAlignment.Left;
            mOptionTwoDescriptionTextMesh.lineSpacing = 0.85f;
            mOptionTwoDescriptionTextMesh.anchor = TextAnchor.MiddleLeft;

            mOptionTwoDescriptionTextMesh.text = TextManager.GetText("Options_ControlsSwipe");
            mButton = CreateButton("Gui/Prorotype/Buttons/Button_Switch_On");
            mButton.size = SliderZDepth;
            mButton.rotation = new Vector3(0,270,270);
            mButton.soundClipOnRaycast = "GUI_Button_Switch";
            mButton.rotation = new Vector3(0, 270, 270);
            mOptionOneDescriptionTextMesh.color = Color.white * 1.0f;
            mOptionTwoDescriptionTextMesh.color = Color.white * 0.6f;

            ResetSize(iWidth);
            // Syncs with the profile right away instead of waiting for the first frame.
            Update(0);
        }

        private bool stateSwitch
        {
            get { return mSwitch; }
            set
            {
                if (mSwitch == value)
                {
                    return;
                }

                mSwitch = value;
                // False brightens the first label, keyed Options_ControlsAccelerometer, and uses
                // rotation (0,270,270). True brightens the second, keyed Options_ControlsSwipe,
                // and uses (0,90,90).
                if (!value)
                {
                    mButton.rotation = new Vector3(0, 270, 270);
                    mOptionOneDescriptionTextMesh.color = Color.white*1.0f;
                    mOptionTwoDescriptionTextMesh.color = Color.white * 0.6f;
                }
                else
                {
                    mButton.rotation = new Vector3(0, 90, 90);
                    mOptionOneDescriptionTextMesh.color = Color.white*0.6f;
                    mOptionTwoDescriptionTextMesh.color = Color.white * 1.0f;
                }
            }
        }

        /// <summary>
        /// The tallest row, because it holds three lines of text.
        /// </summary>
        public override float height
        {
            get { return 0.4f; }
        }

        public override void ResetSize(float iWidth)
        {
            base.ResetSize(iWidth);
            mWidth = iWidth;
            UpdateGuiPosition();
        }

        public override void Update(float iDeltaTime)
        {
            base.Update(iDeltaTime);
            
            stateSwitch = ProfileManager.profile.controlOption;
        }

        public override OptionItem RaycastButton(Ray iRay)
        {
            if (mButton.Raycast(iRay))
            {
                return this;
            }

            return null;
        }

        /// <summary>
        /// Labels use fixed offsets from the row top at y -0.10, -0.22 and -0.32. The switch sits
        /// at -0.4*0.5 - 0.07 = -0.27, between the two choice labels.
        /// </summary>
        private void UpdateGuiPosition()
        {
            Vector2 upperDescriptionTextPosition = new Vector2(0.07f, -0.10f);
            mUpperDescriptionTextMesh.transform.localPosition = new Vector3(upperDescriptionTextPosition.x,
                upperDescriptionTextPosition.y, -0.1f);

            Vector2 optionOneDescriptionTextPosition = new Vector2(0.07f, -0.22f);
            mOptionOneDescriptionTextMesh.transform.localPosition = new Vector3(optionOneDescriptionTextPosition.x,
                optionOneDescriptionTextPosition.y, -0.1f);

            Vector2 optionTwoDescriptionTextPosition = new Vector2(0.07f, -0.32f);
            mOptionTwoDescriptionTextMesh.transform.localPosition = new Vector3(optionTwoDescriptionTextPosition.x,
                optionTwoDescriptionTextPosition.y, -0.1f);

            Vector2 switchOffset = new Vector2(-0.175f, -0.07f);
            mButton.localPosition = new Vector3(mWidth + switchOffset.x, -height * 0.5f + switchOffset.y, -0.05f);
        }
    }

    /// <summary>
    /// Service connection row: an icon button plus header and sub text that switch between connect
    /// and disconnect wording according to PlatformGameService.isPlayerConnected, polled each
    /// Update.
    /// </summary>
    private class GooglePlayOption : OptionItem
    {
        protected GameObject mChestPictureGO = null;

        protected TextMesh mUpperDescriptionTextMesh = null;

        protected TextMesh mLowerDescriptionTextMesh = null;
        protected float mWidth;

        private GuiButton mButton;
        /// <summary>
        /// Starts at None, which differs from both real states. The first Update therefore always
        /// fills in the texts.
        /// </summary>
        private State mState;

        public GooglePlayOption(GameObject iRoot, float iWidth) : base(iRoot)
        {
            mUpperDescriptionTextMesh = CreateTextMesh();
            mUpperDescriptionTextMesh.transform.localScale = Vector3.one * 0.018f;
            mUpperDescriptionTextMesh.alignment = TextAlignment.Left;
            mUpperDescriptionTextMesh.lineSpacing = 0.85f;
            mUpperDescriptionTextMesh.anchor = TextAnchor.UpperLeft;

            mLowerDescriptionTextMesh = CreateTextMesh();
            mLowerDescriptionTextMesh.transform.localScale = Vector3.one*0.016f;
            mLowerDescriptionTextMesh.alignment = TextAlignment.Left;
            mLowerDescriptionTextMesh.lineSpacing = 0.85f;
            mLowerDescriptionTextMesh.anchor = TextAnchor.UpperLeft;
            mLowerDescriptionTextMesh.color = Color.white * 0.8f;

            mButton = CreateButton("Gui/Prorotype/Icons/Icon_GameCenter");
            mButton.size = SliderZDepth;
            mButton.soundClipOnRaycast = "GUI_Button_Switch";

            ResetSize(iWidth);
        }

        private State state
        {
            get { return mState; }
            set
            {
                // The texts are fetched from TextManager only when the state actually changes, not
                // every frame.
                if (mState == value)
                {
                    return;
                }
                mState = value;
                if (mState == State.GMSConnected)
                {
                    mUpperDescriptionTextMesh.text = TextManager.GetText("Options_AndroidGMS_DisconnectHeader");
                    mLowerDescriptionTextMesh.text = TextManager.GetText("Options_AndroidGMS_DisconnectSub");
                }
                else
                {
                    mUpperDescriptionTextMesh.text = TextManager.GetText("Options_AndroidGMS_ConnectHeader");
                    mLowerDescriptionTextMesh.text = TextManager.GetText("Options_AndroidGMS_ConnectSub");
                }
            }
        }

        public override float height
        {
            get { return 0.3f; }
        }

        public override void ResetSize(float iWidth)
        {
            base.ResetSize(iWidth);
            mWidth = iWidth;
            UpdateGuiPosition();
        }

        public override void Update(float iDeltaTime)
        {
            base.Update(iDeltaTime);

            if (PlatformGameService.isPlayerConnected)
            {
                state = State.GMSConnected;
            }
            else
            {
                state = State.GMSDisconnected;
            }
        }

        public override OptionItem RaycastButton(Ray iRay)
        {
            if (mButton.Raycast(iRay))
            {
                return this;
            }

            return null;
        }

        private void UpdateGuiPosition()
        {
            // Both texts use an UpperLeft anchor, so these y values are their top edges. The
            // button is centred at -0.15.
            Vector2 upperDescriptionTextPosition = new Vector2(0.07f, -0.07f);
            mUpperDescriptionTextMesh.transform.localPosition = new Vector3(upperDescriptionTextPosition.x,
                upperDescriptionTextPosition.y, -0.1f);
            // The lower text uses a fixed y of -0.16.
            mLowerDescriptionTextMesh.transform.localPosition = new Vector3(upperDescriptionTextPosition.x,
                -0.16f,  -0.1f);

            Vector2 switchOffset = new Vector2(-0.175f, 0);
            mButton.localPosition = new Vector3(mWidth + switchOffset.x, -height * 0.5f + switchOffset.y, -0.05f);
        }

        /// <summary>
        /// None is only the initial value; Update only ever sets the other two.
        /// </summary>
        private enum State
        {
            None,
            GMSConnected,
            GMSDisconnected
        }
    }

    /// <summary>
    /// Section title band. It has a textured plane scaled to size instead of a generated mesh,
    /// centred text and no button, so it never reports clicks.
    /// </summary>
    private class GroupHeader : OptionItem
    {
        private TextMesh mGroupText;

        private const string BackplateTextureLocation = "Gui/Prorotype/Shop Gui/GroupHeaderBackplate";

        public GroupHeader(GameObject iRoot, float iWidth, string iGroupName)
            : base(iRoot)
        {
            // The base constructor already made a backplate with an empty mesh. This field now
            // points to the textured plane, and the first object stays a child of the row root,
            // which Destroy removes with it.
            mBackplate = CreateBackplate(mRoot);

            mGroupText = CreateTextMesh();
            mGroupText.text = iGroupName;
            // Fixed scale replacing CreateTextMesh's default.
            mGroupText.transform.localScale = Vector3.one * 0.0193245f;

            ResetSize(iWidth);
        }

        public override float height
        {
            get { return 0.1f; }
        }

        /// <summary>
        /// Doesn't call the base, so no mesh is generated; the plane is scaled instead. Width 5
        /// gives scale (5, 0, 0.1), with plane and text centred at (2.5, -0.05).
        /// </summary>
        public override void ResetSize(float iWidth)
        {
            mBackplate.transform.localScale = new Vector3(iWidth, 0, height);
            mBackplate.transform.localPosition = new Vector3(iWidth * 0.5f, -height * 0.5f, 0);

            mGroupText.transform.localPosition = new Vector3(iWidth * 0.5f, -height * 0.5f, -0.1f);
        }

        /// <summary>
        /// The plane is reparented under the row root and placed at its origin; ResetSize then
        /// positions and scales it.
        /// </summary>
        private GameObject CreateBackplate(GameObject iRoot)
        {
            GameObject backplate = ResourceUtils.AssemblePlaneGOFromTexture(BackplateTextureLocation, ResourceUtils.MaterialType.Gui,
                "Item Backplate");
            backplate.layer = Layer;

            backplate.transform.parent = iRoot.transform;
            backplate.transform.localPosition = Vector3.zero;

            return backplate;
        }
    }
}
