/*
 * Keeps at most one active GuiPopup behind a lazily created singleton, forwarding per-frame
 * updates and touches to it only while one is set. Initialize stores callbacks for when a popup is
 * enabled or torn down. Enabling while a popup is shown destroys the old one first, so the disable
 * callback fires before the enable callback.
 */
using UnityEngine;
using System;

public class PopupManager
{
    private static PopupManager	instance						= null;
    private Action          	OnPopupEnableHandler			= null;
    private Action          	OnPopupDisableHandler			= null;
    private GuiPopup          	mGuiPopup			    		= null;

    private PopupManager ()
    {
    }

    public static PopupManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new PopupManager ();
            }
            
            return instance;
        }
    }
        
    public static bool isEnabled
    {
        get
        { 
			// Goes through Instance, so reading this creates the singleton if needed.
			return (Instance.mGuiPopup != null);
        }
    }

    public void Initialize(Action OnPopupEnable, Action OnPopupDisable)
	{
		OnPopupEnableHandler			= OnPopupEnable;
		OnPopupDisableHandler			= OnPopupDisable;
    } 

	public void Update(float iDeltaTime)
	{
        if(mGuiPopup != null)
        {
            mGuiPopup.Update(iDeltaTime);
        }
	}
		
    public void EnablePopup(GuiPopup iGuiPopup)
    {  
        if(mGuiPopup != null)
        {
            DisablePopup();
        }
        
        mGuiPopup                   = iGuiPopup;
        
        if(OnPopupEnableHandler != null)
        {
            OnPopupEnableHandler();
        }
    }
    
    public void DisablePopup()
    {
        if(mGuiPopup == null)
        {
            return;
        }
        
        // The field is cleared before Destroy runs, so isEnabled already reads false during
        // Destroy.
        GuiPopup toDestroy			= mGuiPopup;
        mGuiPopup					= null;
        
        toDestroy.Destroy();
        
        // Skips the disable callback when Destroy has set a new popup in the meantime.
        if((mGuiPopup == null) && (OnPopupDisableHandler != null))
        {
            OnPopupDisableHandler();
        }
    }

    public void ProcessInput(Touch iTouch, InputProcessor.InterpretedAction iInterpretedAction, float iGyro)
	{
        if(mGuiPopup == null)
        {
            return;
        }
        mGuiPopup.ProcessInput(iTouch, iInterpretedAction, iGyro);
    }
}
