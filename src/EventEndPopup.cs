/*
 * End-of-event popup that congratulates the player, shows three reward pictures and offers a
 * single finish button. The constructor loads the header, subheader, message and pictures under
 * the popup root, then lays them out through UpdateGuiPositions. That method fits the message to
 * the screen width and places everything on a backplate of fixed height 1.3. Clicking the finish
 * button only disables the popup, since no callback is taken.
 */
using UnityEngine;

public class EventEndPopup : GuiPopup
{
    private TextMesh mButtonText;
    private TextMesh mHeaderText;
    private TextMesh mMessageText;

    private GuiComplexButton mAcceptButton;

    private TextMeshShadow mHeaderTM;
    private GameObject[] mPictures;
    private TextMeshShadow mHeaderSubTM;

    public EventEndPopup(Camera iGuiCamera): base(iGuiCamera)
    {
        CreateBackground(null);

        mMessageText = CreateTextMesh(null);
        mMessageText.anchor = TextAnchor.MiddleCenter;
        mMessageText.transform.localScale = Vector3.one * 0.01806199f;
        mMessageText.text = TextManager.GetText("PopUp_Event_End");
        // UpperCenter overrides the MiddleCenter anchor set two lines up.
        mMessageText.anchor = TextAnchor.UpperCenter;

        mHeaderTM = new TextMeshShadow("Gui/Font/GOTHICB HiRes");
        mHeaderTM.layer = Layer;
        mHeaderTM.parent = mRoot.transform;
        mHeaderTM.localScale *= 0.011f;
        mHeaderTM.text = TextManager.GetText("EventWindow_Header");

        mHeaderSubTM = new TextMeshShadow("Gui/Font/GOTHICB HiRes");
        mHeaderSubTM.layer = Layer;
        mHeaderSubTM.parent = mRoot.transform;
        mHeaderSubTM.localScale *= 0.01344796f;
        mHeaderSubTM.text = TextManager.GetText("PopUp_Event_End_Congratulations");
        mHeaderSubTM.color = new Color32(0xFC, 0xD1, 0x4F, 0xFF);
        
        // The array has exactly three slots, and UpdateGuiPositions uses all three, so each must
        // be filled here before the layout runs.
        mPictures = new GameObject[3];
        
        // Each picture is parented to the root and put on the popup layer, then given its own
        // scale and Euler rotation.
        mPictures[0] = ResourceUtils.AssemblePlaneGOFromTexture(@"Gui/Prorotype/Event Gui/Winter/CookeReward", ResourceUtils.MaterialType.Gui, "Event Picture");
        mPictures[0].transform.parent = mRoot.transform;
        mPictures[0].layer = Layer;
        mPictures[0].transform.localScale *= 0.5630373f;
        mPictures[0].transform.localEulerAngles = new Vector3(89.68597f, 269.9856f, 89.98576f);
        
        mPictures[1] = ResourceUtils.AssemblePlaneGOFromTexture(@"Gui/Prorotype/Event Gui/Winter/ZantaReward", ResourceUtils.MaterialType.Gui, "Event Picture");
        mPictures[1].transform.parent = mRoot.transform;
        mPictures[1].layer = Layer;
        mPictures[1].transform.localScale *= 0.6593602f;
        mPictures[1].transform.localEulerAngles = new Vector3(82.28505f, 270, 90.00000f);
        
        mPictures[2] = ResourceUtils.AssemblePlaneGOFromTexture(@"Gui/Prorotype/Event Gui/Winter/MonsterZantaReward", ResourceUtils.MaterialType.Gui, "Event Picture");
        mPictures[2].transform.parent = mRoot.transform;
        mPictures[2].layer = Layer;
        mPictures[2].transform.localScale *= 0.6908135f;
        mPictures[2].transform.localEulerAngles = new Vector3(81.46245f, 90.00031f, 270.0003f);

        mAcceptButton = new GuiComplexButton(mRoot, ButtonTexture.OrangeExtraWide, new[] { new TextElement(TextManager.GetText("Button_FINISH")) }, 0.012f);

        // The layout runs at the end of the constructor, once every element it positions exists.
        UpdateGuiPositions();
    }

    protected override string popupName
    {
        get
        {
            return "Event End";
        }
    }

    public override void UpdateGuiPositions()
    {
        base.UpdateGuiPositions();

        Vector3 leftScreenBorder = mGuiCamera.ViewportToWorldPoint(new Vector3(0.0f, 0.0f, 0));
        Vector3 rightScreenBorder = mGuiCamera.ViewportToWorldPoint(new Vector3(1.0f, 1.0f, 0));
        // The screen width in world units comes from the viewport corners. Only the message scale
        // and the backplate width depend on it.
        float horizontalSize = Mathf.Abs(leftScreenBorder.x - rightScreenBorder.x);

        mMessageText.transform.position = new Vector3(0, 0.357f, -0.6f);
        Bounds textBounds = mMessageText.GetComponent<MeshRenderer>().bounds;

        // A zero-width message is left alone. A message wider than the width minus 0.1 is scaled
        // by the ratio, for example width 1.5 and text 1.8 give 1.4 / 1.8 ≈ 0.78.
        if (Mathf.Abs(textBounds.size.x) > 0.0f)
        {
            if (textBounds.size.x > horizontalSize - 0.1f)
            {
                float ratio = (horizontalSize - 0.1f) / (textBounds.size.x);
                mMessageText.transform.localScale *= ratio;
            }
        }

        mHeaderTM.localPosition = new Vector3(0, 0.547f, -0.6f);
        mHeaderSubTM.localPosition = new Vector3(0, 0.435f, -0.6f);

        // The pictures use fixed local offsets with slightly different depths: -0.55 for the first
        // and -0.54 for the other two.
        mPictures[0].transform.localPosition = new Vector3(0.087f, -0.3f, -0.55f);
        mPictures[1].transform.localPosition = new Vector3(0.271f, -0.119f, -0.54f);
        mPictures[2].transform.localPosition = new Vector3(-0.228f, -0.165f, -0.54f);

        Vector2 size = new Vector2(horizontalSize, 1.3f);

        mBackplate.transform.position = size * 0.5f;
        mBackplate.transform.position += new Vector3(0.0f, 0.0f, -0.5f);
        mBackplateMeshFilter.mesh = GenerateBackplateMesh(size);
        
		// The single button is centred horizontally on the lower edge of the backplate.
		mAcceptButton.position = new Vector3(0, -size.y * 0.5f, -0.6f);
    }

    protected override void OnInputClick(Ray iTouchRay)
    {
        // Only Disable is called here, and nothing else is notified.
        if (mAcceptButton.Raycast(iTouchRay))
        {
            Disable();
        }
    }
}
