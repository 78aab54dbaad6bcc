/*
 * Base class for camera-attached popups. The constructor creates a root under the GUI camera and a
 * backplate with a mesh filter, then registers the popup with PopupManager. Subclasses then add
 * the background, close button and content through the protected helpers, and size the backplate
 * with GenerateBackplateMesh. ProcessInput turns touch phases into begin, drag, end and click
 * hooks, and Update closes the popup on the device back button when a close button exists. Disable
 * hands closing to PopupManager, and Destroy removes the created objects.
 */
using System.IO;
using UnityEngine;

public abstract class GuiPopup
{
    protected const float CameraDepthOffset = -0.5f;
    /// <summary>
    /// The largest viewport-space distance between touch start and end that still counts as a
    /// click.
    /// </summary>
    private const float InputClickPositionTolerance = 0.075f;
    protected const int Layer = 5;

    protected readonly GameObject mBackplate;
    protected readonly MeshFilter mBackplateMeshFilter;
    protected readonly Camera mGuiCamera;

    protected GuiButton mCloseButton;

    protected GameObject mRoot;
    private GameObject mBackground;
    private bool mTouchBegan;
    private Vector2 mInitialTouchPosition;
    private MeshRenderer mBackgroundRenderer;

    /// <summary>
    /// Read during construction by CreateRoot and CreateBackplate, before the subclass constructor
    /// body runs, so overrides cannot rely on subclass fields.
    /// </summary>
    protected abstract string popupName { get; }

    protected float mScale = 1.0f;
    /// <summary>
    /// Starts below 1 so that the first set to 1.0 in CreateBackground is not skipped by the
    /// setter's equality check.
    /// </summary>
    private float mBackgroundAlpha = 0.01f;

    protected GuiPopup(Camera iGuiCamera)
    {
        mGuiCamera = iGuiCamera;
        mRoot = CreateRoot(iGuiCamera);
        mBackplate = CreateBackplate(mRoot, out mBackplateMeshFilter);
        // Registration happens before the subclass constructor body runs.
        PopupManager.Instance.EnablePopup(this);
    }

    protected float backgroundAlpha {
        get { return mBackgroundAlpha; }
        set {
            // An equal value skips the material write; any new value needs mBackgroundRenderer,
            // which is set only by CreateBackground.
            if(mBackgroundAlpha == value) {
                return;
            }
            mBackgroundAlpha = value;
            mBackgroundRenderer.material.SetFloat("_Alpha", value);
        }
    }

    public virtual void UpdateGuiPositions()
    {
        UpdateBackgroundScale();
    }

    public virtual void Update(float iDeltaTime)
    {
        // Only applies when a close button exists and is enabled; the press is consumed after it
        // is handled.
        if(mCloseButton != null && mCloseButton.enabled && InputDeviceBackButton.isPressed) {
            InputDeviceBackButton.ConsumePress();
            Disable();
        }
    }

    protected GameObject CreateBackplate(GameObject iRoot, out MeshFilter outMeshFilter)
    {
        var backplate = new GameObject("Gui Popup (" + popupName + ") Backplate");
        backplate.transform.parent = iRoot.transform;
        backplate.layer = Layer;

        outMeshFilter = backplate.AddComponent<MeshFilter>();
        var renderer = backplate.AddComponent<MeshRenderer>();

        // If the material fails to load, no material or texture is assigned; the texture is
        // applied only when both load.
        Material material = ResourceUtils.LoadMaterial(ResourceUtils.GetMaterialLocation(ResourceUtils.MaterialType.Gui));
        if(material != null) {
            renderer.material = material;
            Texture2D texture = ResourceUtils.LoadTexture(@"Gui/Prorotype/Popup Gui/Popup Backpate");
            if(texture != null) {
                renderer.material.SetTexture("_MainTex", texture);
            }
        }

        return backplate;
    }

    protected Mesh GenerateBackplateMesh(Vector2 iSize)
    {
        Mesh originalMesh = ResourceUtils.LoadMesh(@"Gui/Prorotype/Popup Gui/Mesh/Popup Backplate Mesh");
        if(originalMesh == null) {
            Debug.LogError(@"Gui Popup Screen: Unable to load Mesh at Gui/Prorotype/Popup Gui/Mesh/Popup Backplate Mesh");
            return null;
        }

        // Half of the template mesh's bounds size.
        Vector3 max = (originalMesh.bounds.size * 0.5f);
        // The requested size minus half the template size, which is the shift applied to the
        // marked vertices.
        Vector2 adjustedSizeOffset = iSize - new Vector2(max.x, max.y);

        Vector3[] vertices = originalMesh.vertices;
        Color[] colors = originalMesh.colors;
        // Vertex colours must exist for every vertex, because colors[i] is read with the same
        // index as vertices[i].
        for(int i = 0; i < vertices.Length; i++) {
            // Each vertex is scaled by half of mScale and then moved by a quarter of the template
            // size.
            vertices[i] *= mScale * 0.5f;
            vertices[i] -= new Vector3(max.x, max.y, 0.0f) * 0.5f;

            // A red channel near 1 marks a vertex to move along -x. With a 2x1 template and iSize
            // (3,1.2), max is (1,0.5) and the offset is (2,0.7), so marked vertices shift 2 along
            // -x and, if green-marked, 0.7 along -y.
            if(colors[i].r > 0.99f) {
                vertices[i] -= new Vector3(adjustedSizeOffset.x, 0.0f);
            }

            if(colors[i].g > 0.99f) {
                vertices[i] -= new Vector3(0.0f, adjustedSizeOffset.y);
            }
        }

        // A new mesh is built, leaving the loaded template untouched; vertex colours are not
        // copied into it.
        Mesh mesh = new Mesh {
            name = "Generated Popup (" + popupName + ") Backpalte Mesh",
            vertices = vertices,
            triangles = originalMesh.triangles,
            uv = originalMesh.uv
        };
        return mesh;
    }

    protected GameObject CreateRoot(Camera iGuiCamera)
    {
        // Parenting the root to the camera makes all popup content follow the camera.
        return new GameObject("Popup (" + popupName + ") Root") {
            transform = {parent = iGuiCamera.transform},
            layer = Layer
        };
    }

    protected void Disable()
    {
        // Does not destroy anything itself; closing is left to PopupManager.
        PopupManager.Instance.DisablePopup();
    }

    protected void CreateBackground(string iBackgroundTextureOverride = null)
    {
        string tPath;
        if(string.IsNullOrEmpty(iBackgroundTextureOverride)) {
            tPath = @"Gui/Prorotype/Menu Gui/AvatarSelectionTransparentBackground";
        } else {
            tPath = iBackgroundTextureOverride;
        }
        // The background is a plane under the root, scaled by mScale; its position is then set in
        // world space.
        mBackground = AssamblePlaneGameObject(mScale, tPath, "Popup Background");
        mBackground.transform.position = new Vector3(0.0f, 0.0f, -0.4f);
        mBackgroundRenderer = mBackground.GetComponent<MeshRenderer>();
        // Must run after mBackgroundRenderer is assigned, because the setter writes to its
        // material.
        backgroundAlpha = 1.0f;
        UpdateBackgroundScale();
    }

    protected void CreateCloseButton()
    {
        mCloseButton = LoadButton(0.15f * mScale, @"Gui/Prorotype/Buttons/Button_Close_Inactive");
        mCloseButton.colliderSizeMuliplyer = 1.3f;
    }

    private void UpdateBackgroundScale()
    {
        var min = mGuiCamera.ViewportToWorldPoint(new Vector3(0.0f, 0.0f, 0.0f));
        if(mBackground != null) {
            // The world point of the viewport's bottom-left corner gives the plane's x and z
            // scale, times 2.01; nothing happens before CreateBackground.
            mBackground.transform.localScale = new Vector3(min.x, 0.0f, min.y) * 2.01f;
        }
    }

    public virtual void Destroy()
    {
        // Destroys the backplate and root; the background is destroyed only if it was created.
        Object.Destroy(mBackplate);
        Object.Destroy(mRoot);
        if(mBackground != null) {
            Object.Destroy(mBackground);
        }
    }

    public void ProcessInput(Touch iTouch, InputProcessor.InterpretedAction iInterpretedAction, float iGyro)
    {
        // Without a camera no input is processed, including the interpreted action.
        if(mGuiCamera == null) {
            return;
        }

        // The interpreted action is forwarded before any phase check, even for a cancelled touch.
        OnInterpretedAction(iInterpretedAction);

        if(iTouch.phase == TouchPhase.Canceled)
        {
            // A cancel clears the flag, so the next Began is accepted.
            mTouchBegan = false;
            return;
        }
        
        Ray touchRay = mGuiCamera.ScreenPointToRay(iTouch.position);

        // A Began is ignored while a touch is already marked as begun.
        if(iTouch.phase == TouchPhase.Began && !mTouchBegan) {
            mInitialTouchPosition = mGuiCamera.ScreenToViewportPoint(iTouch.position);
            mTouchBegan = true;
            OnInputBegan(touchRay);
        } else if(iTouch.phase == TouchPhase.Ended) {
            // The end point comes from Input.mousePosition converted to viewport space. For
            // example, a start of (0.5,0.5) and an end of (0.55,0.55) are 0.071 apart, which is
            // within 0.075, so it counts as a click.
            Vector3 finalPosition = mGuiCamera.ScreenToViewportPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0.0f));
            if((mInitialTouchPosition - new Vector2(finalPosition.x, finalPosition.y)).magnitude <= InputClickPositionTolerance)
                OnInputClick(touchRay);
            // The flag is cleared before OnInputEnded, whether or not the touch was a click.
            mTouchBegan = false;
            OnInputEnded(touchRay);
        } else if(iTouch.phase == TouchPhase.Moved) {
            OnInputDrag(touchRay);
        }
    }

    protected virtual void OnInterpretedAction(InputProcessor.InterpretedAction iInterpretedAction)
    {
    }

    protected virtual void OnInputDrag(Ray iTouchRay)
    {
    }

    protected virtual void OnInputEnded(Ray iTouchRay)
    {
    }

    protected virtual void OnInputClick(Ray iTouchRay)
    {
    }

    protected virtual void OnInputBegan(Ray iTouchRay)
    {
    }

    protected GuiButton LoadButton(float iSize, string iTextureLocation)
    {
        // A missing texture is logged, but the button is still created with a null texture.
        var buttonTexture = Resources.Load(iTextureLocation, typeof(Texture2D)) as Texture2D;
        if(buttonTexture == null) {
            Debug.LogError(@"RunGui: Unable to load Button texture at " + iTextureLocation);
        }

        var button = new GuiButton(mRoot) {texture = buttonTexture, size = iSize, layer = Layer};
        button.ApplyTextureProportionalSize();
        return button;
    }

    protected GameObject AssamblePlaneGameObject(float iSize, string iTextureLocation, string iName = null)
    {
        string tName;
        if(string.IsNullOrEmpty(iName)) {
            // With no name given, the root's name is joined with the texture's file name.
            tName = mRoot.name + " " + Path.GetFileName(iTextureLocation);
        } else {
            tName = iName;
        }
        var assampledPlane = ResourceUtils.AssemblePlaneGOFromTexture(iTextureLocation, ResourceUtils.MaterialType.GuiAlpha, tName);
        assampledPlane.transform.parent = mRoot.transform;
        assampledPlane.layer = Layer;
        assampledPlane.transform.localScale *= iSize;
        return assampledPlane;
    }

    protected TextMesh CreateTextMesh(string iFontLocation = null)
    {
        TextMesh textMesh;
        if(string.IsNullOrEmpty(iFontLocation)) {
            textMesh = ResourceUtils.CreateTextMesh(@"Gui/Font/GOTHICB");
        } else {
            textMesh = ResourceUtils.CreateTextMesh(iFontLocation);
        }
        textMesh.gameObject.layer = Layer;
        textMesh.transform.parent = mRoot.transform;
        // Text is scaled by 0.0155 times mScale on top of the font's own size.
        textMesh.transform.localScale = Vector3.one * 0.0155f * mScale;
        return textMesh;
    }
}
