/*
 * Debug overlay for a run. A column of buttons in the top-left toggles the runner's auto-turn,
 * unkillable and free-monster debug flags, each saving its new state to PlayerPrefs as 1 or 0. A
 * further button cycles the scene camera through its presets, and a Resume button in the
 * bottom-right corner invokes ResumeGame if it is set.
 */
using UnityEngine;

public class DebugGui_RunnerControls : MonoBehaviour
{
  public RoadRunner mRoadRunner;

  public System.Action ResumeGame;

  void OnGUI()
  {
    int buttonsHeight = 110;

    int buttonsHeightOffset = 10;
    int buttonsWidthOffset = 10;

    

    int prevFontSize = GUI.skin.button.fontSize;
    GUI.skin.button.fontSize = 30;

    if (GUI.Button(new Rect(buttonsWidthOffset, buttonsHeightOffset, 200, buttonsHeight), "AutoTurn:\n" + mRoadRunner.mDebugAutoTurn))
    {
      mRoadRunner.mDebugAutoTurn = !mRoadRunner.mDebugAutoTurn;
      PlayerPrefs.SetInt("Debug Gui Autoturn", mRoadRunner.mDebugAutoTurn ? 1 : 0);
    }
    // Each button is 110 pixels tall with a 5-pixel gap below it.
    buttonsHeightOffset += buttonsHeight + 5;

    if (GUI.Button(new Rect(buttonsWidthOffset, buttonsHeightOffset, 200, buttonsHeight), "UnKillable:\n" + mRoadRunner.mDebugUnkillable))
    {
      mRoadRunner.mDebugUnkillable = !mRoadRunner.mDebugUnkillable;
      PlayerPrefs.SetInt("Debug Gui UnKillable", mRoadRunner.mDebugUnkillable ? 1 : 0);
    }
    buttonsHeightOffset += buttonsHeight + 5;

    if (GUI.Button(new Rect(buttonsWidthOffset, buttonsHeightOffset, 200, buttonsHeight), "Free\nMonster Mode\n" + mRoadRunner.mMonsterComponent.mDebugFreeTransform))
    {
      mRoadRunner.mMonsterComponent.mDebugFreeTransform = !mRoadRunner.mMonsterComponent.mDebugFreeTransform;
      PlayerPrefs.SetInt("Debug Gui TempMonsterTransforFree", mRoadRunner.mMonsterComponent.mDebugFreeTransform ? 1 : 0);
    }
    buttonsHeightOffset += buttonsHeight + 35;



    if (CommonObjects.sceneCamera != null)
    {
      SceneCamera _runCamera = CommonObjects.sceneCamera;
      if (GUI.Button(new Rect(buttonsWidthOffset, buttonsHeightOffset, 300, buttonsHeight), "Camera Preset:\n" + _runCamera.mPresetName))
      {
        if (_runCamera.mCameraPresets == null || _runCamera.mCameraPresets.Length == 0)
        {
          // This return ends the whole OnGUI pass, so the Resume button is not drawn in that pass.
          return;
        }

        // FindIndex gives -1 when the current name matches no preset, so the lines below then
        // apply preset 0, as they also do after the last preset: with 3 presets, index 2 wraps to
        // 0.
        int index = System.Array.FindIndex(_runCamera.mCameraPresets, w => w.name.Equals(_runCamera.mPresetName));

        if (index + 1 == _runCamera.mCameraPresets.Length)
        {
          _runCamera.ApplyPreset(_runCamera.mCameraPresets[0]);
        }
        else
        {
          _runCamera.ApplyPreset(_runCamera.mCameraPresets[index + 1]);
        }
      }
    }

    if (GUI.Button(new Rect(Screen.width - 200, Screen.height - buttonsHeight, 200, buttonsHeight), "Resume"))
    {
      if (ResumeGame != null)
      {
        ResumeGame();
      }
    }
    GUI.skin.button.fontSize = prevFontSize;
  }
}
