/*
 * Popup that invites the player to an event once their accumulated event contribution is high
 * enough. ShouldSpawnPopup is the static gate for it. It needs event data in the profile, the
 * event server to report an event, and a contribution at or above the minimum for that type from
 * GetMinContribution, and it limits repeat showings with a shared counter. The constructor builds
 * the header, message, picture, contribution counter and two buttons, then UpdateGuiPositions lays
 * them out on a backplate of fixed height. The accept button disables the popup and runs the
 * optional callback.
 */
using System;
using Assets.Scripts.Network;
using Network.Api.Data;
using UnityEngine;

public class EventContributionPopup : GuiPopup
{
    private readonly Action mOnPressedOk;

    private TextMesh mButtonText;
    private TextMesh mHeaderText;
    private TextMesh mMessageText;

    private GuiComplexButton mAcceptButton;
    private GuiComplexButton mDeclineButton;

    private GameObject mContributionCounterBackplate;
    private TextMeshShadow mContributionTM;
    private TextMeshShadow mContributionPrefixTM;
    
    private TextMeshShadow mHeaderTM;
    private GameObject mPicture;

    public EventContributionPopup(Camera iGuiCamera, Action iOnPressedOk): base(iGuiCamera)
    {
        mOnPressedOk = iOnPressedOk;

        CreateBackground(null);

        mMessageText = CreateTextMesh(null);
        mMessageText.anchor = TextAnchor.MiddleCenter;
        mMessageText.transform.localScale = Vector3.one * 0.01483603f;
        mMessageText.text = TextManager.GetText("PopUp_Event_Contribution");
        // UpperCenter replaces the MiddleCenter anchor set above, so the message hangs down from
        // its position.
        mMessageText.anchor = TextAnchor.UpperCenter;

        mHeaderTM = new TextMeshShadow("Gui/Font/GOTHICB HiRes");
        mHeaderTM.layer = Layer;
        mHeaderTM.parent = mRoot.transform;
        mHeaderTM.localScale *= 0.012f;
        mHeaderTM.text = TextManager.GetText("EventWindow_Header");

        mContributionPrefixTM = new TextMeshShadow("Gui/Font/GOTHICB HiRes");
        mContributionPrefixTM.layer = Layer;
        mContributionPrefixTM.parent = mRoot.transform;
        mContributionPrefixTM.localScale *= 0.007332f;
        mContributionPrefixTM.color = new Color32(0xDD, 0xD5, 0x2C, 0xFF);
        mContributionPrefixTM.text = TextManager.GetText("PopUp_Event_Contribution_Prefix");

        mContributionCounterBackplate = ResourceUtils.AssemblePlaneGOFromTexture(
            @"Gui/Prorotype/Event Gui/DestroyIndicatorBackplate",
            ResourceUtils.MaterialType.Gui, "Indicator Backplate");
        mContributionCounterBackplate.layer = Layer;
        mContributionCounterBackplate.transform.parent = mRoot.transform;
        mContributionCounterBackplate.transform.localScale *= 0.22f;

        mContributionTM = new TextMeshShadow("Gui/Font/GOTHICB HiRes");
        mContributionTM.layer = Layer;
        mContributionTM.parent = mRoot.transform;
        mContributionTM.localScale *= 0.015f;
        // The counter shows the contribution as it was read at construction, and nothing in this
        // class updates it later.
        mContributionTM.text = ProfileManager.profile.accumulatedEventContribution.ToString();

        mPicture = ResourceUtils.AssemblePlaneGOFromTexture(@"Gui/Prorotype/Event Gui/Winter/CookeReward", ResourceUtils.MaterialType.Gui, "Event Picture");
        mPicture.transform.parent = mRoot.transform;
        mPicture.layer = Layer;
        mPicture.transform.localScale *= 0.5311313f;
        mPicture.transform.localEulerAngles = new Vector3(73.78204f, 90.00007f, 270.0001f);

        mAcceptButton = new GuiComplexButton(mRoot, ButtonTexture.Green, 
            new[] { new TextElement(TextManager.GetText("Button_EVENT")) { scale = 0.013f} }, 0.012f);
        mDeclineButton = new GuiComplexButton(mRoot, ButtonTexture.Blue,
            new[] { new TextElement(TextManager.GetText("Button_LATER")) { scale = 0.013f } }, 0.012f);

        UpdateGuiPositions();
    }

    protected override string popupName
    {
        get
        {
            return "Event Contribution";
        }
    }

    /// <summary>
    /// A call that qualifies returns true only when showAttempts is 0 or more. Showing the popup
    /// sets the counter to -2, and each later qualifying call adds one, so starting from 0 the
    /// qualifying calls go true, false, false, true. Calls that fail the checks leave the counter
    /// unchanged.
    /// </summary>
    public static bool ShouldSpawnPopup()
    {
    	bool eventAvailable = true;
	    // The profile check comes first, so prodEventData is known to be non-null before its type
	    // is read below. The server must also report eventAvailable as true.
	    bool result = ProfileManager.profile.prodEventData != null && NetworkController.eventServerClient.eventAvailable == eventAvailable;
	    if (!result) return false;

	    if (ProfileManager.profile.accumulatedEventContribution >= GetMinContribution(ProfileManager.profile.prodEventData.type))
	    {
	    	if (showAttempts >= 0)
	    	{
	    		showAttempts = -2;
	    		return true;
	    	}else showAttempts += 1;
	    }
	    
	    return false;
    }
    /// <summary>
    /// This is static, so the count is shared by all instances and kept from one popup to the next.
    /// </summary>
    private static int showAttempts = 0;

    public override void UpdateGuiPositions()
    {
        base.UpdateGuiPositions();

        Vector3 leftScreenBorder = mGuiCamera.ViewportToWorldPoint(new Vector3(0.0f, 0.0f, 0));
        Vector3 rightScreenBorder = mGuiCamera.ViewportToWorldPoint(new Vector3(1.0f, 1.0f, 0));
        float horizontalSize = Mathf.Abs(leftScreenBorder.x - rightScreenBorder.x);

        mMessageText.transform.position = new Vector3(0, 0.215f, -0.6f);
        Bounds textBounds = mMessageText.GetComponent<MeshRenderer>().bounds;

        // This follows the same fit rule as the confirmation message: a zero-width text is left
        // alone, and wider text is shrunk to the screen width minus 0.1.
        if (Mathf.Abs(textBounds.size.x) > 0.0f)
        {
            if (textBounds.size.x > horizontalSize - 0.1f)
            {
                float ratio = (horizontalSize - 0.1f) / (textBounds.size.x);
                mMessageText.transform.localScale *= ratio;
            }
        }

        mHeaderTM.localPosition = new Vector3(0, 0.294f, -0.6f);

        mPicture.transform.localPosition = new Vector3(horizontalSize * 0.5f - 0.07f, -0.097f, -0.55f);

        mContributionPrefixTM.localPosition = new Vector3(0.082f, -0.038f, -0.623f);
        mContributionCounterBackplate.transform.localPosition = new Vector3(0, -0.143f, -0.6f);
        mContributionTM.localPosition = new Vector3(0.088f, -0.136f, -0.77f);

        // The backplate height is fixed at 0.8, and most elements use fixed local offsets. Only
        // the backplate width and the horizontal placement of the picture and buttons follow the
        // screen width.
        Vector2 size = new Vector2(horizontalSize, 0.8f);

        mBackplate.transform.position = size * 0.5f;
        mBackplate.transform.position += new Vector3(0.0f, 0.0f, -0.5f);
        mBackplateMeshFilter.mesh = GenerateBackplateMesh(size);

        float inset = horizontalSize * 0.27f;

        // Decline sits on the left and accept on the right, each 27% of the width in from its
        // side.
        mDeclineButton.position = new Vector3(-size.x * 0.5f + inset, -size.y * 0.5f, -0.6f);
        mAcceptButton.position = new Vector3(size.x * 0.5f - inset, -size.y * 0.5f, -0.6f);
    }

    protected override void OnInputClick(Ray iTouchRay)
    {
        if (mAcceptButton.Raycast(iTouchRay))
        {
            Disable();
            if (mOnPressedOk != null)
            {
                mOnPressedOk();
            }
        }

        if (mDeclineButton.Raycast(iTouchRay))
        {
            Disable();
        }
    }
    
    /// <summary>
    /// Minimum contribution for each event type. Score, and any type not listed, falls through to
    /// 10000.
    /// </summary>
    private static int GetMinContribution(EventData.EventType iEventType)
    {
        switch(iEventType)
	    {
		    case EventData.EventType.Coins:
		    	return 100;
		    case EventData.EventType.Distance:
		    	return 1000;
		    case EventData.EventType.ObstaclesDestroyed:
		    	return 10;
		    case EventData.EventType.Score:
		    default:
		    	return 10000;
		}
    }
}
