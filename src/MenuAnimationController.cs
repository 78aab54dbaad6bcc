/*
 * Holds the menu's prop animations and the two runner avatars, and each Update scrubs the runner
 * avatar's Idle clip back and forth instead of letting it play.
 */
using UnityEngine;

public class MenuAnimationController
{
    private readonly Animation mIgorBallAnimation;
    private readonly Animation mBeltSmallAnimation;
    private readonly Animation mBeltBigAnimation;
    private readonly CharacterAvatar mRunnerControllerAvatar;
    private readonly CatchAvatar mCatchRunnerAvatar;

    public MenuAnimationController(
        Animation iIgorBallAnimation,
        Animation iBeltSmallAnimation,
        Animation iBeltBigAnimation,
        CharacterAvatar iRunnerControllerAvatar,
        CatchAvatar iCatchRunnerAvatar
    )
    {
        mIgorBallAnimation = iIgorBallAnimation;
        mBeltSmallAnimation = iBeltSmallAnimation;
        mBeltBigAnimation = iBeltBigAnimation;
        mRunnerControllerAvatar = iRunnerControllerAvatar;
        mCatchRunnerAvatar = iCatchRunnerAvatar;
    }

    public void Update(float iDeltaTime)
    {
        // Sin spans -1..1, so this maps to 0..1: 0.5 at 0 s and 1 at about 1.57 s, one sweep every
        // 2π seconds.
        float animationTime = 0.5f + Mathf.Sin(Time.realtimeSinceStartup) * 0.5f;

        AnimatorStateInfo runnerStateInfo = mRunnerControllerAvatar.animator.GetCurrentAnimatorStateInfo(0);

        // Play with a normalized time jumps layer 0 straight to that point on every call.
        mRunnerControllerAvatar.animator.Play("Idle", 0, animationTime);
    }
}
