/*
 * Immediate-mode debug panel that lists challenge descriptions with their status, centred on
 * screen under a Challenges header. DisplayChallenges fills the string list from challenge data;
 * OnGUI draws it on every GUI pass and does nothing while the list is null or empty. In menu mode
 * it adds a keys count, a Skip button on each row that skips that challenge and rebuilds the list,
 * and a Back button that calls SwitchToMainWindow if it is set.
 */
using System;
using UnityEngine;

public class DebugGui_ChallengeDisplay : MonoBehaviour
{
  public string[] mChallengesStrings;
  public bool menuMode;
  public Action SwitchToMainWindow;

  public Vector2 iPixelPosModifier = Vector2.zero;

  void OnGUI()
  {
    if (mChallengesStrings == null || mChallengesStrings.Length == 0)
    {
      return;
    }

    int verticalPrefsProceedingOffset = (int)iPixelPosModifier.y;

    // Centres by row count: with 4 challenges on a 1080-pixel screen the header sits at 540 - 100
    // = 440 and the rows at 490 to 640, each plus the y modifier.
    int boxHeightOffset = verticalPrefsProceedingOffset + Mathf.FloorToInt(Screen.height * 0.5f - (mChallengesStrings.Length * 50) * 0.5f);
    // Screen centre minus 250 centres the 500-pixel rows horizontally.
    int boxWidthOffset = (int)iPixelPosModifier.x + Mathf.FloorToInt(Screen.width * 0.5f - 250);

    // The box style is shared by all OnGUI code, so font size and alignment are saved here and put
    // back after drawing.
    int prevFontSize = GUI.skin.box.fontSize;
    TextAnchor prevAlignment = GUI.skin.box.alignment;
    GUI.skin.box.alignment = TextAnchor.MiddleCenter;
    GUI.skin.box.fontSize = 25;
    GUI.Box(new Rect((boxWidthOffset), boxHeightOffset, 200, 50), "Challenges");
    if (menuMode)
    {
      GUI.Box(new Rect((boxWidthOffset + 200), boxHeightOffset, 150, 50), "Keys: " + ProfileManager.profile.keys);
    }
    GUI.skin.box.fontSize = prevFontSize;
    GUI.skin.box.alignment = prevAlignment;

    boxHeightOffset += 50;
    for (int i = 0; i < mChallengesStrings.Length; i++)
    {
      string itemText = mChallengesStrings[i];
      prevFontSize = GUI.skin.box.fontSize;
      prevAlignment = GUI.skin.box.alignment;
      GUI.skin.box.alignment = TextAnchor.MiddleCenter;
      GUI.skin.box.fontSize = 25;
      GUI.Box(new Rect((boxWidthOffset), boxHeightOffset, 500, 50), itemText);
      if (menuMode && GUI.Button(new Rect((boxWidthOffset + 500), boxHeightOffset, 60, 50), "Skip"))
      {
        SkipChellengeHack(i);
      }
      GUI.skin.box.fontSize = prevFontSize;
      GUI.skin.box.alignment = prevAlignment;
      boxHeightOffset += 50;
    }

    if (menuMode)
    {
      if (GUI.Button(new Rect(Screen.width - 200 - 20, Screen.height - 50 - 20, 200, 50), "Back"))
      {
        if (SwitchToMainWindow != null)
        {
          SwitchToMainWindow();
        }
      }
    }
  }

  public void DisplayChallenges(Challenge[] iChallenges)
  {
    mChallengesStrings = new string[iChallenges.Length];
    for (int i = 0; i < iChallenges.Length; i++)
    {
      mChallengesStrings[i] = iChallenges[i].descriptionKey + " : " + (iChallenges[i].completed ? "<color=green>Completed</color>" : "InProgress");
    }
  }

  void SkipChellengeHack(int iIndex)
  {
    CommonObjects.challengeController.SkipChallenge(iIndex);
    // Rebuilds from activeChallenges so the list shows the skip on the next pass.
    DisplayChallenges(CommonObjects.challengeController.activeChallenges);
  }


}
