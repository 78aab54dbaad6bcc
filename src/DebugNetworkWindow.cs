/*
 * Menu window hosting the network status debug panel, with no drawing, layout or input of its own.
 * Enabling creates a new object under the root carrying a Debug_NetworkStatusGui component, and
 * disabling destroys it, so each enable starts from a new panel.
 */
using System;
using UnityEngine;

public class DebugNetworkWindow : MenuWindow
{
        private        GameObject mNetworkStatusDisplayGO;
        private        GameObject mRoot; 
		
        public DebugNetworkWindow(GameObject iRoot, Action<MainMenuGui.State> iStateSwitch, MainMenuGui iMainMenuGui) 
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
                if (mNetworkStatusDisplayGO != null)
                {
                        UnityEngine.Object.Destroy(mNetworkStatusDisplayGO);	
                }
        }

        protected override void OnEnable()
        {
                mNetworkStatusDisplayGO = new GameObject("Network status Display");
                mNetworkStatusDisplayGO.transform.parent = mRoot.transform;		
                mNetworkStatusDisplayGO.AddComponent<Debug_NetworkStatusGui>();
                // The panel's Back button calls this, which returns the menu to the Main state
                // through the state switch passed in at construction.
                mNetworkStatusDisplayGO.GetComponent<Debug_NetworkStatusGui>().SwitchToMainWindow = () => { mStateSwitch(MainMenuGui.State.Main);};	
        }
}
