/*
 * Builds a popup that announces an event. The constructor creates the base background and close
 * button, a description text, a shadowed header, three reward pictures and an accept button, all
 * under the base root, and then lays them out once. UpdateGuiPositions sizes the backplate to the
 * camera's full world width and pins both buttons to its edges. A click on the accept button
 * disables the popup and then runs the callback given to the constructor. A click on the close
 * button only disables it.
 */
using UnityEngine;

public class EventStartPopup : GuiPopup
{
    /// <summary>
    /// Runs after the popup is disabled by the accept button; when it is null, accepting only
    /// closes the popup.
    /// </summary>
    private readonly System.Action mOnPressedOk;

    private TextMesh mButtonText;
    private TextMesh mHeaderText;
    private TextMesh mMessageText;

    private GuiComplexButton mAcceptButton;
    private TextMeshShadow mHeaderTM;
    private GameObject[] mPictures;

    public EventStartPopup(Camera iGuiCamera, System.Action iOnPressedOk) : base(iGuiCamera)
    {
        mOnPressedOk = iOnPressedOk;

        // These calls must come before UpdateGuiPositions at the end of the constructor, because
        // that method positions mCloseButton and the base layout rescales the background.
        CreateBackground();
        CreateCloseButton();

        // Create Message Text 1
        mMessageText = CreateTextMesh();
        mMessageText.anchor = TextAnchor.MiddleCenter;
        mMessageText.transform.localScale = Vector3.one * 0.01806199f;
        mMessageText.text = TextManager.GetText("EventWindow_EventDescription");
        mMessageText.anchor = TextAnchor.UpperCenter;
        
        //Create Header text
        mHeaderTM = new TextMeshShadow("Gui/Font/GOTHICB HiRes");
        mHeaderTM.layer = Layer;
        mHeaderTM.parent = mRoot.transform;
        mHeaderTM.localScale *= 0.0110f;
        mHeaderTM.text = TextManager.GetText("EventWindow_Header");

        // Load Pictures
        mPictures = new GameObject[3];
        // Each picture is parented to the root and put on the GUI layer so the GUI camera renders
        // it; its position is set later in UpdateGuiPositions.
        mPictures[0] = ResourceUtils.AssemblePlaneGOFromTexture(@"Gui/Prorotype/Event Gui/Winter/CookeReward", ResourceUtils.MaterialType.Gui, "Event Picture");
        mPictures[0].transform.parent = mRoot.transform;
        mPictures[0].layer = Layer;
        mPictures[0].transform.localScale *= 0.52333772182464599609375f;
        mPictures[0].transform.localEulerAngles = new Vector3(78.85159f,90.00014f,270.0002f);

        mPictures[1] = ResourceUtils.AssemblePlaneGOFromTexture(@"Gui/Prorotype/Event Gui/Winter/ZantaReward", ResourceUtils.MaterialType.Gui, "Event Picture");
        mPictures[1].transform.parent = mRoot.transform;
        mPictures[1].layer = Layer;
        mPictures[1].transform.localScale *= 0.6593599319458007f;
        mPictures[1].transform.localEulerAngles = new Vector3(90f, 180f, 0f);

        mPictures[2] = ResourceUtils.AssemblePlaneGOFromTexture(@"Gui/Prorotype/Event Gui/Winter/MonsterZantaReward", ResourceUtils.MaterialType.Gui, "Event Picture");
        mPictures[2].transform.parent = mRoot.transform;
        mPictures[2].layer = Layer;
        mPictures[2].transform.localScale *= 0.5155594825744629f;
        mPictures[2].transform.localEulerAngles = new Vector3(87.01968f, 90.00085f, 270.0009f);

        // The accept button is created last, so the first layout pass places every element.
        mAcceptButton = new GuiComplexButton(mRoot, ButtonTexture.OrangeExtraWide, new ButtonConstructionElement[] { new TextElement(TextManager.GetText("Button_EVENT")) }, 0.012f);

        UpdateGuiPositions();
    }

    protected override string popupName
    {
        get { return "Event Start"; }
    }

    public override void UpdateGuiPositions()
    {
        base.UpdateGuiPositions();

        // Mapping viewport corners (0,0) and (1,1) to world space gives the camera's visible
        // width, which limits both the message text and the backplate.
        Vector3 leftBottom = mGuiCamera.ViewportToWorldPoint(new Vector3(0.0f, 0.0f, 0.0f));
        Vector3 rightTop = mGuiCamera.ViewportToWorldPoint(new Vector3(1.0f, 1.0f, 0.0f));
        float cameraWidth = Mathf.Abs(leftBottom.x - rightTop.x);

        mMessageText.transform.position = new Vector3(0.0f, 0.422f, -0.6f);
        Bounds messageTextBounds = mMessageText.GetComponent<MeshRenderer>().bounds;
        // A zero-width bound, such as empty text, skips the scaling, which avoids dividing by
        // zero.
        if(Mathf.Abs(messageTextBounds.size.x) > 0.0f)
        {
            // Text wider than the camera width minus a 0.1 margin is shrunk to fit: with
            // cameraWidth 3 and text 3.8 wide, scale = 2.9 / 3.8 ≈ 0.763.
            if(messageTextBounds.size.x > cameraWidth - 0.1f)
            {
                float scale = (cameraWidth - 0.1f) / messageTextBounds.size.x;
                mMessageText.transform.localScale *= scale;
            }
        }

        mHeaderTM.localPosition = new Vector3(0.000f, 0.497f,-0.6f);

        mPictures[0].transform.localPosition = new Vector3(0.363f, -0.106f, -0.55f);
        mPictures[1].transform.localPosition = new Vector3(0.000f, -0.189f, -0.55f);
        mPictures[2].transform.localPosition = new Vector3(-0.355f, -0.093f, -0.55f);

        // The backplate is as wide as the camera view and 1.2 units tall; this size feeds
        // GenerateBackplateMesh, and both buttons are placed relative to it.
        Vector2 backplateMinSize = new Vector2(cameraWidth, 1.2f);  
        // Half the size becomes the position, with z = 0 from the Vector2: for cameraWidth 3 this
        // gives (1.5, 0.6, 0), which the next line moves to z = -0.5.
        mBackplate.transform.position = backplateMinSize * 0.5f;
        mBackplate.transform.position += new Vector3(0.0f, 0.0f, -0.5f);
        mBackplateMeshFilter.mesh = GenerateBackplateMesh(backplateMinSize);
       
        // Centres the accept button on the backplate's bottom edge, at y = -0.6.
        mAcceptButton.position = new Vector3(0.0f, -backplateMinSize.y * 0.5f, -0.6f);
        // The inset is multiplied by mScale so it stays proportional to the popup's scale.
        Vector3 closeButtonPositionOffset = new Vector3(-0.02f, -0.03f, 0.0f) * mScale;
        // Half the size minus the button's extents puts the close button just inside the top-right
        // corner, for example (1.5, 0.6) minus its extents, and the offset then nudges it 0.02
        // left and 0.03 down.
        mCloseButton.position = new Vector3(backplateMinSize.x * 0.5f, backplateMinSize.y * 0.5f, -0.6f) - new Vector3(mCloseButton.bounds.extents.x, mCloseButton.bounds.extents.y, 0.0f) + closeButtonPositionOffset;
    }

    protected override void OnInputClick(Ray iTouchRay)
    {
        // The popup is disabled before the callback runs.
        if(mAcceptButton.Raycast(iTouchRay))
        {
            Disable();
            if(mOnPressedOk != null)
            {
                mOnPressedOk();
            }
        }

        // This check is independent of the accept check above.
        if(mCloseButton.Raycast(iTouchRay))
        {
            Disable();
        }
    }
}
