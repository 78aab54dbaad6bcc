/*
 * Immediate-mode overlay reporting whether the event server accepted a contribution: Set stores
 * the outcome, and each OnGUI pass draws either the accepted amount or an error box.
 */
using UnityEngine;

public class Debug_EventServerContributionDisplay : MonoBehaviour
{
	const int ButtonWidth = 600;
	const int ButtonHeight = 40;

	bool mSucces;
	int mContribution;

	void OnGUI()
	{
		int centerX = 30;
		int verticalPos = 50;

		// The box style is shared, so its font size and alignment are saved here and restored at
		// the end.
		int originalFontSize = GUI.skin.box.fontSize;
		TextAnchor originalAlignment = GUI.skin.box.alignment;
		GUI.skin.box.alignment = TextAnchor.MiddleCenter;

		GUI.skin.box.fontSize = 20;
		// Rect takes x first, so verticalPos (50) is the x and centerX (30) is the y.
		if (mSucces)
			GUI.Box (new Rect (verticalPos, centerX, 450, ButtonHeight), "Event Server Accepted contribution: " + mContribution);
		else
			GUI.Box (new Rect (verticalPos, centerX, 300, ButtonHeight), "Event Server contribution Error");
		
		centerX+= 45;

		GUI.skin.box.fontSize = originalFontSize;
		GUI.skin.box.alignment = originalAlignment;
	}

	public void Set(bool iSucces, int iContribution)
	{
		mContribution = iContribution;
		mSucces = iSucces;
	}
}
