/*
 * Holds a popup open while a purchase result is awaited. It closes when TryEndPopup receives a
 * matching product, which also runs the completion callback. It also closes when 12 seconds of
 * Update time pass or ErrorEnd is called, and in those cases no callback runs.
 */
using UnityEngine;

public class InAppPurchasePopUp : GuiPopup
{
    private const float MaxTime = 12.0f;
    private InAppProduct iProduct;

    private readonly System.Action mOnCompletionCallback;
    private float mTimer;

    public InAppPurchasePopUp(Camera iGuiCamera, InAppProduct iProduct, System.Action iOnCompletionCallback) : base(iGuiCamera)
    {
        this.iProduct = iProduct;
        mOnCompletionCallback = iOnCompletionCallback;
        CreateBackground();
    }

    protected override string popupName
    {
        get { return "InApp Purchase"; }
    }

    public override void Update(float iDeltaTime)
    {
        base.Update(iDeltaTime);
        // The timer counts only the time passed to Update since construction.
        mTimer += iDeltaTime;
        if(mTimer >= MaxTime)
        {
            if(Debug.isDebugBuild)
                Debug.LogError("InAppPurchasePopUp: Disabling on timeout. Product result hasten been received in time");
            ErrorEnd();
        }
    }

    public bool TryEndPopup(InAppProduct iProduct)
    {
        // With no stored product, any product ends the popup; otherwise the platformSpecificId
        // values must be equal. Returns whether the popup closed.
        if(this.iProduct == null || iProduct.platformSpecificId.Equals(this.iProduct.platformSpecificId))
        {
            Disable();
            if(mOnCompletionCallback != null) {
                mOnCompletionCallback();
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Closes without running the completion callback.
    /// </summary>
    public void ErrorEnd()
    {
        Disable();
    }
}
