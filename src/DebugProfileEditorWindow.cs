/// <summary>
/// Shows a debug profile editor while the window is enabled: enabling creates a fresh GameObject
/// hosting Debug_ProfileEditorGui, whose exit callback returns the menu to the Main state, and
/// disabling destroys that object.
/// </summary>
public class DebugProfileEditorWindow : MenuWindow
{
    private UnityEngine.GameObject mProfileEditorDisplayGO;
    private UnityEngine.GameObject mRoot;

    public DebugProfileEditorWindow(UnityEngine.GameObject iRoot, System.Action<MainMenuGui.State> iStateSwitch, MainMenuGui iMainMenuGui)
      : base(iStateSwitch, iMainMenuGui)
    {
      this.mRoot = iRoot;
    }

    public override void Update(float iDeltaTime)
    {
    }

    public override void UpdateGuiPositions()
    {
    }

    protected override void OnInputClick(UnityEngine.Ray iRay)
    {
    }

    protected override void OnDisable()
    {
      // Disabling before any enable leaves the field null, and Unity's overloaded comparison also
      // treats an already destroyed object as null, so Destroy is skipped.
      if (!(this.mProfileEditorDisplayGO != null))
        return;
      UnityEngine.Object.Destroy(this.mProfileEditorDisplayGO);
    }

    protected override void OnEnable()
    {
      this.mProfileEditorDisplayGO = new UnityEngine.GameObject("Profile Editor Display");
      this.mProfileEditorDisplayGO.AddComponent<Debug_ProfileEditorGui>();
      // The lambda captures this window, so the editor calls mStateSwitch only when it asks to
      // leave.
      this.mProfileEditorDisplayGO.GetComponent<Debug_ProfileEditorGui>().SwitchToMainWindow = new System.Action(() => this.mStateSwitch(MainMenuGui.State.Main));
    }
}
