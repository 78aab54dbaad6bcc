/*
 * Menu window for a debug view of the active challenges. It draws nothing itself and leaves
 * Update, layout and click handling empty. Each enable creates a new display object under the
 * given root and each disable destroys it, so the display exists only while the window is active.
 */
using System;
using UnityEngine;

public class DebugChallangesWindow : MenuWindow
{
	private        GameObject mChallengeDisplayGO;
	private        GameObject mRoot; 
		
	public DebugChallangesWindow(GameObject iRoot, Action<MainMenuGui.State> iStateSwitch, MainMenuGui iMainMenuGui)
		:   base(iStateSwitch, iMainMenuGui)
	{

		mRoot = iRoot;
	}
	
	public override void Update(float iDeltaTime) { }

	public override void UpdateGuiPositions() { }

	protected override void OnInputClick(Ray iRay) { }

	protected override void OnDisable()
	{
		// Guards against disable running before any enable.
		if (mChallengeDisplayGO != null)
		{
			UnityEngine.Object.Destroy(mChallengeDisplayGO);	
		}
	}

	protected override void OnEnable()
	{
		mChallengeDisplayGO = new GameObject("RunFinalizationSuperState Challenge Display");
		mChallengeDisplayGO.transform.parent = mRoot.transform;		
		// The display is fed the challenge controller's active challenges as they are when the
		// window is enabled. Its back action switches the menu to the Main state.
		mChallengeDisplayGO.AddComponent<DebugGui_ChallengeDisplay>().DisplayChallenges(CommonObjects.challengeController.activeChallenges);
		// Vertical offset of -20% of the screen height, for example -216 at 1080 pixels.
		mChallengeDisplayGO.GetComponent<DebugGui_ChallengeDisplay>().iPixelPosModifier = new Vector2(0, -Screen.height * 0.2f);
		mChallengeDisplayGO.GetComponent<DebugGui_ChallengeDisplay>().menuMode = true;
		mChallengeDisplayGO.GetComponent<DebugGui_ChallengeDisplay>().SwitchToMainWindow = () => { mStateSwitch(MainMenuGui.State.Main); };	
	}
}
