/*
 * Base class for main-menu screens, each drawing through its own orthographic camera on GUI layer
 * 5. The enable property shows or hides that camera and calls the subclass's OnEnable or OnDisable
 * hook. ProcessInput turns touch phases into began, drag, click and ended callbacks, passing the
 * interpreted gesture first. Utility methods build cameras, buttons, textured planes and text
 * meshes on the GUI layer. ProcessSuggestedAction routes shop suggestions, switching to the shop
 * window and back when needed.
 */
using UnityEngine;
using System;
using System.IO;

public abstract class MenuWindow
{
    protected const int Layer = 5;
    
    public Camera mGuiCamera { get; protected set; }
    public virtual bool enable
    {
        get { return mEnable; }
        set
        {
            // Setting the current value does nothing, so a hook never runs twice in a row.
            if (value == mEnable) return;

            mEnable = value;

            if (mGuiCamera != null)
            {
                // Both the GameObject and the camera component are toggled, which stops rendering
                // and hides all child elements.
                mGuiCamera.gameObject.SetActive(value);
                mGuiCamera.enabled = value;
            }

            // Hooks run after the flag and camera change, so they see the new state.
            if (value) OnEnable(); else OnDisable();
        }
    }

    /// <summary>
    /// Starts true, so assigning true to a new window calls no OnEnable. The hook first runs after
    /// the window has been disabled and enabled again.
    /// </summary>
    private bool mEnable = true;
    protected readonly Action<MainMenuGui.State> mStateSwitch;
    protected readonly MainMenuGui mStateManager;
    private bool mTouchBegan = false;
    /// <summary>
    /// Maximum move in viewport units between press and release that still counts as a click. A
    /// move from (0.5, 0.5) to (0.55, 0.55) is 0.071, so it clicks.
    /// </summary>
    private const float InputMapClickPositionTolerance = 0.075f;
    private Vector2 mInitialTouchPosition;

    public abstract void Update(float iDeltaTime);
    public abstract void UpdateGuiPositions();
    protected abstract void OnDisable();
    protected abstract void OnEnable();

    protected MenuWindow(Action<MainMenuGui.State> iStateSwitch, MainMenuGui iMainMenuGui)
    {
        mStateManager = iMainMenuGui;
        mStateSwitch = iStateSwitch;
    }
    
    public void ProcessInput(Touch iTouch, InputProcessor.InterpretedAction iInterpretedAction)
    {
        if (mGuiCamera == null) return;
        // The gesture is forwarded before the phase checks, so even cancelled touches reach it.
        OnInterpretedAction(iTouch, iInterpretedAction);

        if (iTouch.phase == TouchPhase.Canceled)
        {
            mTouchBegan = false;
            return;
        }

        Ray lRay = mGuiCamera.ScreenPointToRay(iTouch.position);

        // A second Began without an Ended in between is ignored, so the start position is kept.
        if (iTouch.phase == TouchPhase.Began && !mTouchBegan)
        {
            mInitialTouchPosition = mGuiCamera.ScreenToViewportPoint(iTouch.position);
            mTouchBegan = true;
            OnInputBegan(lRay);
        }
        else if (iTouch.phase == TouchPhase.Ended)
        {
            mTouchBegan = false;
            // The release point comes from the mouse position, while the press point came from the
            // touch.
            Vector3 lViewport = mGuiCamera.ScreenToViewportPoint(new Vector3(UnityEngine.Input.mousePosition.x, UnityEngine.Input.mousePosition.y, 0f));

            if ((mInitialTouchPosition - new Vector2(lViewport.x, lViewport.y)).magnitude <= InputMapClickPositionTolerance)
            {
                OnInputClick(lRay);
            }
            // Ended fires after the optional click, whether or not the touch counted as a click.
            OnInputEnded(lRay);
        }
        else if (iTouch.phase == TouchPhase.Moved)
        {
            OnInputDrag(lRay);
        }
    }

    protected virtual void OnInputClick(Ray iRay) { }
    protected virtual void OnInputDrag(Ray iRay) { }
    protected virtual void OnInputBegan(Ray iRay) { }
    protected virtual void OnInputEnded(Ray iRay) { }

    protected virtual void OnInterpretedAction(Touch iAction, InputProcessor.InterpretedAction iInterpretedAction) { }
    //-------------- Utility methods -----------------

    /// <summary> Creates a camera on a subscene that is only used for gui drawing, and anchors it to a gameobject.</summary>
    protected Camera CreateCamera(GameObject iRoot, string iName)
    {
        GameObject lCameraGO = new GameObject { name = iName };
        Camera lGuiCamera = lCameraGO.AddComponent<Camera>();
        lCameraGO.transform.parent = iRoot.transform;
        // The background is transparent, so the menu draws over the cameras below it.
        lGuiCamera.clearFlags = CameraClearFlags.SolidColor;
        lGuiCamera.backgroundColor = new Color(0f, 0f, 0f, 0f);
        lGuiCamera.orthographic = true;
        // Renders only the GUI layer. Setting eventMask to 0 turns off Unity's mouse-event
        // messages for this camera.
        lGuiCamera.cullingMask = (1 << Layer); // Layer "Gui"
        lGuiCamera.eventMask = 0;
        // With an orthographic size of 1, the view is 2 units tall. Clip planes at -1 and 1 take
        // in objects on both sides of the camera plane.
        lGuiCamera.orthographicSize = 1f;
        lGuiCamera.farClipPlane = 1.0f;
        lGuiCamera.nearClipPlane = -1f;
        // A depth of 1 makes it draw after cameras of depth 0.
        lGuiCamera.depth = 1f;
        return lGuiCamera;
    }

    protected GuiButton LoadButton(Camera iCamera, float iSize, string iTextureLocation)
    {
        Texture2D lTexture = Resources.Load(iTextureLocation, typeof(Texture2D)) as Texture2D;
        
        // A missing texture is only logged, and the button is still built with a null texture.
        if (lTexture == null)
        {
            Debug.LogError("RunGui: Unable to load Button texture at " + iTextureLocation);
        }

        GuiButton lButton = new GuiButton(iCamera.gameObject)
        {
            texture = lTexture,
            size = iSize,
            layer = Layer
        };
        // Resizes the button to keep the texture's proportions for the given size.
        lButton.ApplyTextureProportionalSize();

        return lButton;
    }

    protected GameObject AssamblePlaneGameObject(Camera iCamera, float iSize, string iTextureLocation, string iName = null, ResourceUtils.MaterialType iMaterialType = ResourceUtils.MaterialType.Gui)
    {
        return AssamblePlaneGameObject(iCamera.gameObject, iSize, iTextureLocation, iName, iMaterialType);
    }

    protected GameObject AssamblePlaneGameObject(GameObject iRoot, float iSize, string iTextureLocation, string iName = null, ResourceUtils.MaterialType iMaterialType = ResourceUtils.MaterialType.Gui)
    {
        string lName;

        if(string.IsNullOrEmpty(iName))
        {
            // Without a name, the object is named after the root plus the texture's file name.
            lName = iRoot.name + " " + Path.GetFileName(iTextureLocation);
        }
        else
        {
            lName = iName;
        }

        GameObject lTextureGO = ResourceUtils.AssemblePlaneGOFromTexture(iTextureLocation, iMaterialType, lName);
        lTextureGO.transform.parent = iRoot.transform;
        lTextureGO.layer = Layer;
        // Multiplies whatever scale the assembled plane already has.
        lTextureGO.transform.localScale *= iSize;
        return lTextureGO;
    }

    protected TextMesh CreateTextMesh(Camera iCamera, string iFontLocation = null)
    {
        return CreateTextMesh(iCamera.gameObject, iFontLocation);
    }

    protected TextMesh CreateTextMesh(GameObject iRoot, string iFontLocation = null)
    {
        TextMesh lTextMesh;
        if(string.IsNullOrEmpty(iFontLocation))
        {
            // Falls back to a fixed font path when none is given.
            lTextMesh = ResourceUtils.CreateTextMesh("Gui/Font/GOTHICB");
        }
        else
        {
            lTextMesh = ResourceUtils.CreateTextMesh(iFontLocation);
        }

        lTextMesh.gameObject.layer = Layer;
        lTextMesh.transform.parent = iRoot.transform;
        // A fixed small scale for all menu text.
        lTextMesh.transform.localScale = Vector3.one * 0.0155f;
        return lTextMesh;
    }

    protected void ProcessSuggestedAction(SuggestionAction iAction)
    {
        // Go-run suggestions return to the main menu and then start a session.
        if (iAction is SuggestionGoRun)
        {
            mStateSwitch(MainMenuGui.State.Main);
            mStateManager.mStartSession();
        }
        else if (iAction is SuggestionOpenChest)
        {
            // The current state is remembered, so the shop's completion callback can switch back
            // to it.
            MainMenuGui.State _originalState = mStateManager.state;
            mStateSwitch(MainMenuGui.State.Shop);
            Action _done = () => mStateSwitch(_originalState);
            ((ShopWindow)mStateManager.mMenuWindows[(int)MainMenuGui.State.Shop]).ProcessShopSuggestion(iAction, _done);
        }
        else if (iAction is SuggestionBuyInApp)
        {
            SuggestionBuyInApp _suggestion = (SuggestionBuyInApp)iAction;

            // In-app suggestions are handled only for chest products, and others are ignored.
            if (_suggestion.product.inAppType == InAppProduct.InAppType.Chest)
            {
                MainMenuGui.State _originalState = mStateManager.state;
                mStateSwitch(MainMenuGui.State.Shop);
                Action _done = () => mStateSwitch(_originalState);
                ((ShopWindow)mStateManager.mMenuWindows[(int)MainMenuGui.State.Shop]).ProcessShopSuggestion(iAction, _done);
            }
        }
        else if (iAction is SuggestionWatchRV)
        {
            // The remaining suggestion types run their own handlers with this window's camera and
            // no callback. Unmatched types do nothing.
            SuggestionWatchRV.ProcessAction(mGuiCamera, (SuggestionWatchRV)iAction, null);
        }
        else if (iAction is SuggestionLikeFacebook)
        {
            SuggestionLikeFacebook.ProcessAction(mGuiCamera, (SuggestionLikeFacebook)iAction, null);
        }
        else if (iAction is SuggestionRateGame)
        {
            SuggestionRateGame.ProcessAction(mGuiCamera, (SuggestionRateGame)iAction, null);
        }
    }
}
