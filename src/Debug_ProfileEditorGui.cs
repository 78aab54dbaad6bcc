/*
 * Immediate-mode editor for the active profile's counters and tutorial state. Each OnGUI pass
 * draws one row per resource through DrawResourceIndicator and writes the returned value straight
 * back to the profile, whether or not a button was pressed. Further buttons cycle the tutorial
 * state, clear character progressions, save the profile through ProfileManager and return to the
 * main window through SwitchToMainWindow.
 */
using Assets.Scripts.Network;
using System;
using UnityEngine;

public class Debug_ProfileEditorGui : MonoBehaviour
{	
	public Action SwitchToMainWindow;

	/// <summary>
	/// Read on every access, so edits always go to whatever profile ProfileManager holds at that
	/// moment.
	/// </summary>
	private PlayerProfile profile
	{
		get { return ProfileManager.profile; }
	}

	void OnGUI()
	{
		GUI.Box (new Rect (10,10,400,600), string.Empty);

		int originalFontSize = GUI.skin.box.fontSize;
		TextAnchor originalAlignment = GUI.skin.box.alignment;
		GUI.skin.box.alignment = TextAnchor.MiddleLeft;

		GUI.skin.box.fontSize = 25;

		int verticalPos = 20;
		int horizontalPos = 20;
		
		// Rows are 50 pixels apart, and the extra 30 added after the keys row and after the brain
		// row separates the groups. Each row's second argument is its step per click, such as
		// 10000 for coins and 1 for keys.
		profile.coins = DrawResourceIndicator (profile.coins, 10000, "Coins", horizontalPos, verticalPos);
		verticalPos += 50;
		profile.gems = DrawResourceIndicator (profile.gems, 100, "Gems", horizontalPos, verticalPos);
		verticalPos += 50;
		profile.keys = DrawResourceIndicator (profile.keys, 1, "Keys", horizontalPos, verticalPos);
		verticalPos += 50;

		verticalPos += 30;

		profile.resourcesMagnet = DrawResourceIndicator (profile.resourcesMagnet, 50, "Magnet", horizontalPos, verticalPos);
		verticalPos += 50;
		profile.resourcesPotionEnchanter = DrawResourceIndicator (profile.resourcesPotionEnchanter, 50, "PotionEnchanter", horizontalPos, verticalPos);
		verticalPos += 50;
		profile.resourcesShield = DrawResourceIndicator (profile.resourcesShield, 50, "Shield", horizontalPos, verticalPos);
		verticalPos += 50;
		profile.resourcesScoreBoost = DrawResourceIndicator (profile.resourcesScoreBoost, 50, "ScoreBoost", horizontalPos, verticalPos);
		verticalPos += 50;
		profile.resourcesEye = DrawResourceIndicator (profile.resourcesEye, 100, "Eye", horizontalPos, verticalPos);
		verticalPos += 50;
		profile.resourcesBrain = DrawResourceIndicator (profile.resourcesBrain, 500, "Brain", horizontalPos, verticalPos);
		verticalPos += 50;

		verticalPos += 30;

		profile.monsterCharges = DrawResourceIndicator(profile.monsterCharges, 1, "Monster Charges", horizontalPos, verticalPos);
		

		verticalPos += 80;

		// Steps through tutorial states in enum order, wrapping from Completed back to Controls.
		if (GUI.Button(new Rect (horizontalPos, verticalPos, 200, 46), "Tutorial State:\n" + profile.tutorialState)) 
		{
			if (((int)(profile.tutorialState) + 1) > ((int)(TutorialController.TutorialState.Completed)))
				profile.tutorialState = TutorialController.TutorialState.Controls;
			else
				profile.tutorialState++;
		}
		verticalPos += 56;

		if (GUI.Button(new Rect (horizontalPos, verticalPos, 200, 46), "Reset Avatars")) 
		{
			// Only clears the reference; saving is done by the separate Save Profile button.
			profile.characterProgressions = null;
		}
		verticalPos += 56;

		if (GUI.Button(new Rect (horizontalPos, verticalPos, 200, 46), "Save Profile")) 
		{
			ProfileManager.SaveActiveProfile();
		}
		verticalPos += 56;

		GUI.skin.box.fontSize = originalFontSize;
		GUI.skin.box.alignment = originalAlignment;


		int backButtonWidth = 200;
		const int ButtonHeight = 46;
		const int cornerOffset = 20;
		// Back sits in the bottom-right corner, 20 pixels in from both edges.
		horizontalPos = Screen.width - backButtonWidth - cornerOffset;
		verticalPos = Screen.height - ButtonHeight - cornerOffset;

		if (GUI.Button(new Rect(horizontalPos, verticalPos, backButtonWidth, ButtonHeight), "Back"))
		{
			if (SwitchToMainWindow != null)
				SwitchToMainWindow();
		}
	}

	/// <summary>
	/// Draws a label with the value plus "+" and "-" buttons at x+180 and x+245, applies one
	/// increment per click, and returns the result clamped to at least 0. For example, coins at
	/// 5000 minus 10000 give 0. Under C#'s default unchecked arithmetic, adding past Int32.MaxValue
	/// wraps to a negative value, which the clamp also turns into 0.
	/// </summary>
	int DrawResourceIndicator(int iValue, int iIncrement, string iName, int iXpos, int iYpos)
	{
		GUI.Label (new Rect(iXpos, iYpos, 200, 80), "<size=25> " + iName + ": " + iValue + "</size>");
		int OffsetX = iXpos + 150 + 30;
		if (GUI.Button (new Rect (OffsetX, iYpos, 35, 35), "<size=28> + </size>"))
		{
			iValue += iIncrement;
		}
		OffsetX += 65;
		if (GUI.Button (new Rect (OffsetX, iYpos, 35, 35), "<size=28> - </size>"))
		{
			iValue -= iIncrement;
		}

		return (Mathf.Clamp(iValue,0,Int32.MaxValue));
	}
}
