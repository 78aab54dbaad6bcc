/*
 * Builds a tutorial overlay that waits a set delay, then fades in a dimmed background, a message
 * and an optional glow. While it fades in, it moves and scales a target element from its captured
 * original values toward given targets. The chained Animate, React and Add methods return the
 * popup so they can be set up in one expression before the first Update. Each frame, a value from
 * 0 to 1 derived from the state timer drives every animation and registered callback. Shutdown
 * starts the fade-out, which ends in Disable, and Destroy puts the target's original position and
 * scale back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TutorialInteractWithElementPopup
    : GuiPopup
{
    public enum GlowType
    {
        Cloud,
        ButtonSquare,
        ButtonSquareWide,
    }
    private enum State
    {
        None,
        Wait,
        AnimateIn,
        AnimateOut
    }

    #region Variables
    #region Event
    /// <summary>
    /// Seconds spent in Wait before the fade-in starts; nothing is animated during that time.
    /// </summary>
    private readonly float mTimeBeforeStart;
    private readonly Action OnRaycast;
    /// <summary>
    /// Click checks paired with handlers, tested in the order they were registered.
    /// </summary>
    private List<KeyValuePair<Func<Ray, bool>, Action>> mRaycastActionsList = new List<KeyValuePair<Func<Ray, bool>, Action>>();
    private List<Action<float>> mValueAnimationList = new List<Action<float>>();
    /// <summary>
    /// Callbacks that get the raw frame delta, but only on frames past Wait.
    /// </summary>
    private List<Action<float>> mUpdatebleTargets = new List<Action<float>>();
    /// <summary>
    /// Dictionary.Add throws if the same interpreted action is registered twice.
    /// </summary>
    private Dictionary<InputProcessor.InterpretedAction, Action> mInterpretedActionToActionDict = new Dictionary<InputProcessor.InterpretedAction, Action>();
    #endregion

    private Vector3 mOriginalPosition;
    private Vector3 mOriginalScale;

    private IPositionable mTargetPositionable;
    private IScalable mTargetScalable;
    private Vector3 mFloatPosition;

    private Action mOnDestroy;
    private State mState;
    private float mStateTime;
    private GameObject mGlowRaysGO;
    private TextMeshShadow mMessageText;
    private float mScaleMulti;
    private Vector3 mGlowPositionOffset;
    private float mAnimationDuration = 1f;
    private float mBackgroundAlpha = 1.2f;
    private GlowType mGlowType;
    #endregion

    /// <summary>
    /// Everything starts invisible: the text alpha and background alpha are 0, and Wait starts its
    /// timer at 0.
    /// </summary>
    public TutorialInteractWithElementPopup(Camera iGuiCamera, float iTimeBeforeStart, string iMessageText, Action iOnDestroy, float iAnimationDuration = 1f, float iBackgroundAlpha = 1.2f)
        : base(iGuiCamera)
    {
        CreateBackground();
        mTimeBeforeStart = iTimeBeforeStart;
        mOnDestroy = iOnDestroy;
        mAnimationDuration = iAnimationDuration;
        mBackgroundAlpha = iBackgroundAlpha;

        mMessageText = new TextMeshShadow();
        mMessageText.parent = iGuiCamera.transform;
        mMessageText.layer = Layer;
        mMessageText.anchor = TextAnchor.MiddleCenter;
        mMessageText.localScale = Vector3.one * 0.023f;
        mMessageText.text = iMessageText;
        mMessageText.anchor = TextAnchor.LowerCenter;
        mMessageText.alpha = 0f;
        mMessageText.color = new Color32(242, 236, 21, 255);

        state = State.Wait;
        backgroundAlpha = 0f;
    }

    #region Properties
    protected override string popupName { get { return "Tutorial Element Interaction"; } }
    /// <summary>
    /// Every assignment resets mStateTime, even one that sets the same state again, so each phase
    /// times itself from zero.
    /// </summary>
    private State state { get { return mState; } set { mState = value; mStateTime = 0f; } }
    #endregion

    #region Public Methods

    public TutorialInteractWithElementPopup AnimatePosition(IPositionable iPositionable, Vector3 iTarget)
    {
        // The position is captured at the time of this call, and Destroy restores this value.
        mOriginalPosition = iPositionable.position;
        mFloatPosition = iTarget;

        mTargetPositionable = iPositionable;
        return this;
    }
    public TutorialInteractWithElementPopup AnimateScale(IScalable iScalable, float iMultiplication)
    {
        mOriginalScale = iScalable.scale;
        // The end scale is the original times this factor, so 1.2 grows the element by 20 percent.
        mScaleMulti = iMultiplication;

        mTargetScalable = iScalable;
        return this;
    }

    public TutorialInteractWithElementPopup AnimateGlow(Vector3 iGlowPositionOffset, GlowType iGlowType = GlowType.Cloud, float iSize = 1f)
    {
        string path = null;
        switch (iGlowType)
        {
            case GlowType.Cloud:
                path = "Gui/Prorotype/Menu Gui/Cloud GlowRays/Cloud GlwoRays Prefab";
                break;
            case GlowType.ButtonSquare:
                path = "Gui/Prorotype/Menu Gui/ButtonGlowRays/Button GlwoRays Prefab";
                break;
            case GlowType.ButtonSquareWide:
                path = "Gui/Prorotype/Menu Gui/ButtonGlowRays/Button Glwo Rays Wide Prefab";
                break;
        }

        // With an enum value outside the three cases, path stays null.
        GameObject lPrefab = Resources.Load(path) as GameObject;
        mGlowRaysGO = MonoBehaviour.Instantiate(lPrefab) as GameObject;
        mGlowRaysGO.layer = Layer;
        mGlowRaysGO.transform.parent = mGuiCamera.transform;
        // This multiplies the prefab's own scale, so iSize 2 gives three times the prefab size.
        mGlowRaysGO.transform.localScale *= 1.5f * iSize;
        mGlowRaysGO.GetComponent<MeshRenderer>().material.SetFloat("_Alpha", 0f);

        // The glow is placed relative to mTargetPositionable each frame, so a glow needs
        // AnimatePosition too. Without it, the update throws and the catch destroys the popup.
        mGlowPositionOffset = iGlowPositionOffset;
        mGlowType = iGlowType;
        return this;
    }

    public TutorialInteractWithElementPopup AnimateValue(Action<float> iApplyAnimationToValue)
    {
        mValueAnimationList.Add(iApplyAnimationToValue);
        return this;
    }

    public TutorialInteractWithElementPopup ReactToRaycast(Func<Ray, bool> iRaycastCheck, Action iOnRaycast)
    {
        mRaycastActionsList.Add(new KeyValuePair<Func<Ray, bool>, Action>(iRaycastCheck, iOnRaycast));
        return this;
    }

    public TutorialInteractWithElementPopup AddUpdateble(Action<float> iUpdateble)
    {
        mUpdatebleTargets.Add(iUpdateble);
        return this;
    }

    public TutorialInteractWithElementPopup ReactInterpretedAction(InputProcessor.InterpretedAction iInterpretedAction, Action iAction)
    {
        mInterpretedActionToActionDict.Add(iInterpretedAction, iAction);
        return this;
    }

    #endregion

    #region Private Methods
    public override void Update(float iDeltaTime)
    {
        base.Update(iDeltaTime);
        try
        {
            // Any exception thrown while animating is logged and tears the popup down, so a bad
            // callback cannot fail on every frame.
            ProtectedUpdate(iDeltaTime);
        }
        catch (Exception iException)
        {
            Debug.LogError("TutorialInteractWithElementPopup: Exception occurred during update. " + iException.Message + iException.StackTrace);
            Destroy();
        }
    }

    private void ProtectedUpdate(float iDeltaTime)
    {
        mStateTime += iDeltaTime;
        if (state == State.Wait)
        {
            if (mStateTime >= mTimeBeforeStart)
            {
                state = State.AnimateIn;
            }
            return;
        }
        // In AnimateOut, once the duration has passed, the popup is disabled and animating stops.
        if (state == State.AnimateOut)
        {
            if (mStateTime >= mAnimationDuration)
            {
                Disable();
                return;
            }
        }

        float lAnimationValue;
        if (state == State.AnimateIn)
        {
            // With a duration of 1 and a state time of 0.25, this gives 0.25 while animating in
            // and 0.75 while animating out. After the fade-in finishes, the value stays clamped at
            // 1 until Shutdown.
            lAnimationValue = mStateTime / mAnimationDuration;
        }
        else
        {
            lAnimationValue = 1f - (mStateTime / mAnimationDuration);
        }
        lAnimationValue = Mathf.Clamp01(lAnimationValue);

        float lTargetBGAlpha = state == State.AnimateIn ? mBackgroundAlpha : 0f;
        // This lerps from the current alpha, not a fixed start. Early in the fade-out the weight
        // is high, so the background drops almost at once: 1.2 at weight 0.9 becomes 0.12.
        backgroundAlpha = Mathf.Lerp(backgroundAlpha, lTargetBGAlpha, lAnimationValue);

        mMessageText.alpha = Easing.Ease(Easing.EaseType.ExponentialIn, lAnimationValue) * 1.5f;
        mMessageText.position = new Vector3(0f, 0.34f, -0.43f);

        if (mTargetPositionable != null)
        {
            mTargetPositionable.position = Vector3.Lerp(mOriginalPosition, mFloatPosition, Easing.Ease(Easing.EaseType.QuadraticInOut, lAnimationValue));
            // Only x and y are eased; z jumps straight to the target depth.
            mTargetPositionable.position = new Vector3(mTargetPositionable.position.x, mTargetPositionable.position.y, mFloatPosition.z);
        }

        if (mGlowRaysGO != null)
        {
            float lGlowAlpha = Easing.Ease(Easing.EaseType.ExponentialIn, lAnimationValue) * 0.8f;
            if (mGlowType == GlowType.ButtonSquare || mGlowType == GlowType.ButtonSquareWide)
                lGlowAlpha *= 1.6f;
            mGlowRaysGO.GetComponent<MeshRenderer>().material.SetFloat("_Alpha", lGlowAlpha);
            // The small z offset places the glow just behind the target.
            mGlowRaysGO.transform.position = mTargetPositionable.position + mGlowPositionOffset + new Vector3(0f, 0f, 0.002f);
        }

        if (mTargetScalable != null)
        {
            mTargetScalable.scale = Vector3.Lerp(mOriginalScale, mOriginalScale * mScaleMulti, Easing.Ease(Easing.EaseType.QuadraticInOut, lAnimationValue));
        }

        if (mValueAnimationList != null)
        {
            foreach (var lAction in mValueAnimationList)
            {
                // Each value callback gets the same eased-free 0 to 1 value, so it fades in and
                // out along with the popup.
                lAction(lAnimationValue);
            }
        }

        if (mUpdatebleTargets != null && mUpdatebleTargets.Any())
        {
            foreach (var lAction in mUpdatebleTargets)
            {
                lAction(iDeltaTime);
            }
        }
    }
    public override void Destroy()
    {
        base.Destroy();

        if (mTargetPositionable != null)
        {
            // Restoring here undoes any partly finished move or scale, even when Destroy comes
            // from the exception handler.
            mTargetPositionable.position = mOriginalPosition;
        }
        if (mTargetScalable != null)
        {
            mTargetScalable.scale = mOriginalScale;
        }

        mGlowRaysGO.NullCheckDestroy();
        mGlowRaysGO = null;
        mMessageText.Destroy();

        if (mOnDestroy != null)
        {
            mOnDestroy();
            // Clearing the callback makes sure it runs at most once, even if Destroy is called
            // again.
            mOnDestroy = null;
        }
    }
    #endregion

    #region Input Handler
    protected override void OnInputClick(Ray iTouchRay)
    {
        // Clicks are ignored during the fade-out and in the None state.
        if (state != State.Wait && state != State.AnimateIn) return;
        base.OnInputClick(iTouchRay);

        foreach (var lRaycastPositionAction in mRaycastActionsList)
        {
            // Every handler whose check passes is run, not just the first one. The check is still
            // called when its handler is null.
            if (lRaycastPositionAction.Key(iTouchRay) && lRaycastPositionAction.Value != null)
            {
                lRaycastPositionAction.Value();
            }
        }
    }
    protected override void OnInterpretedAction(InputProcessor.InterpretedAction iInterpretedAction)
    {
        base.OnInterpretedAction(iInterpretedAction);
        // Actions with no registered handler only reach the base class.
        if (mInterpretedActionToActionDict.ContainsKey(iInterpretedAction))
        {
            var lAction = mInterpretedActionToActionDict[iInterpretedAction];
            if (lAction != null)
            {
                lAction();
            }
        }
    }
    #endregion

    #region HardCodedStuff
    /// <summary>
    /// Triggers the end of this tutorial element for use in popup constructors. It will then fade out, disable, destroy and run the OnDestroy action.
    /// </summary>
    public void Shutdown()
    {
        // Resetting the state timer makes the fade-out last mAnimationDuration from this call,
        // however far the fade-in had got.
        state = State.AnimateOut;
    }

    #endregion
}
