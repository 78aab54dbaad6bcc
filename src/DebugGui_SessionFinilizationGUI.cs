/*
 * Draws one Ok button near the bottom of the screen and, when it is pressed, invokes
 * SwitchToMenuiAction if it is set.
 */
using System;
using UnityEngine;

public class DebugGui_SessionFinilizationGUI : MonoBehaviour
{

  public Action SwitchToMenuiAction;

  void OnGUI()
  {
    int centerWidthOffset = Mathf.FloorToInt(Screen.width * 0.5f);
    int buttonHeightOffset = Mathf.FloorToInt(Screen.height * 0.8f);

    if (GUI.Button(new Rect(centerWidthOffset - 40, buttonHeightOffset, 220, 80), "Ok"))
    {
      if (SwitchToMenuiAction != null)
      {
        SwitchToMenuiAction();
      }
    }
  }

}
