/*
 * A minimal popup with a single exit button. The constructor loads the button and background, then
 * lays them out. UpdateGuiPositions sizes the backplate to 30% of the camera's visible width and
 * height, and a click ray that hits the button disables the popup.
 */
using UnityEngine;

public class TestPopup : GuiPopup
{
  private GuiButton mExitBtn;

  public TestPopup(Camera iGuiCamera) : base(iGuiCamera)
  {
    mExitBtn = LoadButton(0.15f, "Gui/Prorotype/Buttons/Button_SmallGreen_Inactive");
    CreateBackground(null);

    UpdateGuiPositions();
  }

  protected override string popupName
  {
    get { return "TestPopup"; }
  }

  public override void UpdateGuiPositions()
  {
    base.UpdateGuiPositions();

    var leftTopCorner = mGuiCamera.ViewportToWorldPoint(new Vector3(0, 0, 0));
    var bottomRightCorner = mGuiCamera.ViewportToWorldPoint(new Vector3(1, 1, 0));
    var deltaX = Mathf.Abs(leftTopCorner.x - bottomRightCorner.x);
    var deltaY = Mathf.Abs(leftTopCorner.y - bottomRightCorner.y);

    // For example, a visible area 10 by 6 wide gives a 3 by 1.8 backplate, positioned at (1.5,
    // 0.9) with z offset to -0.5. The mesh is rebuilt on each layout pass to match.
    var backplateSize = new Vector2(deltaX, deltaY) * 0.3f;
    mBackplate.transform.position = backplateSize * 0.5f;
    mBackplate.transform.position += new Vector3(0, 0, -0.5f);
    mBackplateMeshFilter.mesh = GenerateBackplateMesh(backplateSize);

    mExitBtn.localPosition = new Vector3(0, -0.247f, -0.548f);
  }

  protected override void OnInputClick(Ray iTouchRay)
  {
    if (mExitBtn.Raycast(iTouchRay))
    {
      Disable();
    }
  }
}
