/*
 * Extends the base avatar with the Catch character's extra animator triggers and finds its right
 * index-finger bone once the model exists. Punch-fly and mocking clear a pending Run trigger
 * before setting their own, and run clears Rest, so an older trigger cannot fire after the newer
 * one.
 */
using System.Linq;
using UnityEngine;

public class CatchAvatar : CharacterAvatar
{
    public CatchAvatar(CharacterData iData, GameObject iModel, Material iMaterial, AnimatorOverrideController iController) : base(iData, iModel, iMaterial, iController)
    {
        // Runs after the base constructor has cloned the model into mGameObject; the property
        // stays null if no child has that exact name.
        rightHandBone = GetIgorHandBone(mGameObject);
    }

    public Transform rightHandBone { get; private set; }

    private Transform GetIgorHandBone(GameObject iModel)
    {
        var items = iModel.GetComponentsInChildren<Transform>();
        var transform = items.FirstOrDefault(_item => _item.name.Equals("Igor_R_IndexFinger_controlNull"));
        return transform;
    }

    public override void ResetAnimationStates()
    {
        base.ResetAnimationStates();

        mAnimator.ResetTrigger("PunchFly");
        mAnimator.ResetTrigger("Mocking");
    }

    public override void AnimateRun(bool iForceSwitchToRunState = false)
    {
        mAnimator.ResetTrigger("Rest");

        base.AnimateRun(iForceSwitchToRunState);
    }

    public void AnimatePunchFly()
    {
        mAnimator.ResetTrigger("Run");
        mAnimator.SetTrigger("PunchFly");
    }

    public void AnimatePunchLanding()
    {
        mAnimator.SetTrigger("PunchLanding");
    }

    public void AnimateMocking()
    {
        mAnimator.ResetTrigger("Run");
        mAnimator.SetTrigger("Mocking");
    }
}
