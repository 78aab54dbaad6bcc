/*
 * Chooses a warning state once, at construction, from the loaded path designer options. For any
 * state but None it creates two text meshes parented to the GUI camera: the orange text and a copy
 * used as its shadow. UpdateGuiPositions places both relative to the bottom-left corner of the
 * camera's viewport, and it is public so they can be placed again later.
 */
using System;
using UnityEngine;

/// <summary>
/// Shows an orange warning with a half-transparent black shadow in the bottom-left of the GUI
/// camera whenever the path designer is not in Release mode.
/// </summary>
public class DebugWarningGui
{
  private enum WarningState
  {
    None,
    Dubug,
    Debug_PredefinedSequenceGeneration
  }

  private Camera mGuiCamera;

  private WarningState mState;
  private TextMesh mWarningTM;
  private TextMesh mWarningTMShadow;

  private const int Layer = 5;

  /// <summary>
  /// Viewport point (0,0) is the bottom-left corner of the camera's view.
  /// </summary>
  private readonly Vector3 PauseButtonAnchore = new Vector3(0, 0, 0);

  public DebugWarningGui(Camera iGuiCamera)
  {
    mGuiCamera = iGuiCamera;
    PathDesignerOptions pathDesignerOptions = PathDesignerOptions.Load();
    // Release mode takes precedence over the sequence generator flag; in that case no text meshes are
    // created at all.
    if (pathDesignerOptions.mMode == PathDesignerOptions.Mode.Release)
    {
      mState = WarningState.None;
    }
    else if (pathDesignerOptions.mEnableSequenceGenerator)
    {
      mState = WarningState.Debug_PredefinedSequenceGeneration;
    }
    else
    {
      mState = WarningState.Dubug;
    }

    if (mState == WarningState.None)
    {
      return;
    }

    mWarningTM = InitializeWarningDisplay(iGuiCamera);
    mWarningTMShadow = InitializeWarningDisplay(iGuiCamera);

    mWarningTM.text = GetWarningText(mState);
    mWarningTMShadow.text = mWarningTM.text;
    mWarningTMShadow.name += " Shadow";
    mWarningTMShadow.color = new Color(0, 0, 0, 0.5f);

    UpdateGuiPositions();
  }

  public void UpdateGuiPositions()
  {
    // In the None state the text meshes were never created, so this guard keeps the lines below
    // from touching null fields.
    if (mState == WarningState.None)
    {
      return;
    }

    Vector3 anchoredPos = mGuiCamera.ViewportToWorldPoint(PauseButtonAnchore);

    mWarningTM.transform.position = anchoredPos + new Vector3(0.01f, 0.03f);
    // The shadow sits 0.002 left of and below the text and 0.01 further along z, so it shows as an
    // offset dark edge.
    mWarningTMShadow.transform.position = anchoredPos + new Vector3(0.007999999f, 0.027999999f, 0.01f);
  }

  private TextMesh InitializeWarningDisplay(Camera iCamera)
  {
    TextMesh state = TextMeshCreator.Create();
    state.gameObject.layer = DebugWarningGui.Layer;
    state.name = "Debug Warning Gui";
    state.transform.parent = iCamera.transform;
    state.anchor = TextAnchor.MiddleLeft;
    state.alignment = TextAlignment.Left;
    state.transform.localScale = new Vector3(0.0122976f, 0.01229759f, 0.01229759f);
    state.color = new Color32(255, 153, 0, 255);
    return state;
  }

  private string GetWarningText(WarningState iState)
  {
    switch (iState)
    {
      case WarningState.None:
        // The constructor never asks for None, because it returns before creating any text in that
        // state.
        return string.Empty;

      case WarningState.Dubug:
        return "Warning:\nPath designer in Debug Mode.";

      case WarningState.Debug_PredefinedSequenceGeneration:
        return "Warning:\nPath designer running predefined sequence.";

      default:
        throw new ArgumentOutOfRangeException("iState", iState, null);
    }
  }
}
