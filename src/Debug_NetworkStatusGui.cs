/*
 * Immediate-mode debug panel redrawn on every OnGUI pass. It shows network status, the network and
 * verified times, the current event's data when one is available, buttons that trigger ad calls on
 * the ad controller, and a Back button. Rows stack down one column, with centerX as the running y.
 * The shared box style is changed per section and restored before the Back button, which invokes
 * SwitchToMainWindow as set by the hosting window.
 */
using Assets.Scripts.Network;
using Network.Api.Data;
using System;
using UnityEngine;

public class Debug_NetworkStatusGui : MonoBehaviour
{
	public Action SwitchToMainWindow;

	void OnGUI()
	{
		int centerX = 80;
		// Rect takes x first, so verticalPos (230) is the column's x and centerX (80) is the
		// starting y.
		int verticalPos = 230;

		int originalFontSize = GUI.skin.box.fontSize;
		TextAnchor originalAlignment = GUI.skin.box.alignment;
		GUI.skin.box.alignment = TextAnchor.MiddleCenter;

		GUI.skin.box.fontSize = 25;

		string status = NetworkController.isNetworkVerified ? "<color=green>Online</color>" : "<color=red>Offline</color>";
		GUI.Box (new Rect (verticalPos, centerX, 300, 46), "Network Status: " + status);
		// Each 46-high row advances by 51, leaving a 5-pixel gap; the 138-high time box below
		// advances by 143.
		centerX+= 51;

		GUI.skin.box.fontSize = 18;
		GUI.Box (new Rect (verticalPos, centerX, 300, 138),
				"Network UTC: \n" + NetworkController.networkTime.networkUTC +
				"\nLocal UTC: \n" + "Verified Time: \n" + NetworkController.networkTime.verifiedNetworkTime.ToLocalTime());

		GUI.skin.box.fontSize = 25;

		centerX += 143;

		// The event box needs both an available event on the server client and event data on the
		// profile; otherwise a one-row notice is shown.
		if (NetworkController.eventServerClient.eventAvailable == true && ProfileManager.profile.prodEventData != null) 
		{
			GUI.skin.box.alignment = TextAnchor.UpperLeft;
			GUI.skin.box.fontSize = 15;

			EventData eventData = ProfileManager.profile.prodEventData;
			GUI.Box (new Rect (verticalPos, centerX, 300, 184), "Event Data:\n"  + "ID: " + eventData.id + "\nName: " +
				eventData.name + "\nType: " + eventData.type + "\nTarget Value: " + eventData.eventTargetContribution + "\nAccumulated Value: " + eventData.eventAccumulatedContribution);

			centerX += 281;
			GUI.skin.box.fontSize = 25;
			// Restores the size and alignment that the later rows expect.
			GUI.skin.box.alignment = TextAnchor.MiddleCenter;

		}
		else
		{
			GUI.Box (new Rect (verticalPos, centerX, 300, 46), "Event Not available");
			centerX+= 51;
		}

		if (GUI.Button (new Rect (verticalPos, centerX, 300, 46), "Cloud Save UI"))
		{
		}
		centerX += 51;

		if (GUI.Button (new Rect (verticalPos, centerX, 300, 46), "Show Appodeal Test Screen"))
		{
			CommonObjects.adController.ShowTestScreen();
		}		
		
		centerX += 51;

		if (GUI.Button (new Rect (verticalPos, centerX, 300, 46), "Show Appodeal Interstitial"))
		{
			Action<bool> callback = (iClicked) => { Debug.Log("ShowInterstitial Callback. Clicked " + iClicked); };
			CommonObjects.adController.ShowInterstitial(AdController.Placement.Unspecified, callback);
		}
		centerX += 51;

		if (GUI.Button (new Rect (verticalPos, centerX, 300, 46), "Show Appodeal RewardedVideo"))
		{
            Action<bool> callback = (iWatched) => { Debug.Log("RewardedVideo Callback. Watched " + iWatched); };
			CommonObjects.adController.ShowRewardedVideo(AdController.Placement.Unspecified, callback);
		}

		GUI.skin.box.fontSize = originalFontSize;
		GUI.skin.box.alignment = originalAlignment;

		int backButtonWidth = 200;
		const int ButtonHeight = 46;
		const int cornerOffset = 20;
		// Anchors Back to the bottom-right corner, 20 pixels in from both edges: a 1920×1080
		// screen gives x 1700 and y 1014.
		int horizontalPos = Screen.width - backButtonWidth - cornerOffset;
		verticalPos = Screen.height - ButtonHeight - cornerOffset;

		if (GUI.Button(new Rect(horizontalPos, verticalPos, backButtonWidth, ButtonHeight), "Back"))
		{
			// The null check leaves the button inert when no handler is assigned.
			if (SwitchToMainWindow != null)
				SwitchToMainWindow();
		}	
	}
}
