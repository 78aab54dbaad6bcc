using UnityEngine;

public partial class SceneCamera
{
    /// <summary>
    /// After a knock-out the runner stands still and the camera moves from its run view to the
    /// preset's knock-out view around the runner. The knock-out curve, sampled at the time spent
    /// in the state, gives the blend: 0 keeps the run view, 1 is the knock-out view. The state
    /// holds until something sets another state (Run on resurrection).
    /// </summary>
    private void UpdateKnockedOutState(float iDeltaTime, out Vector3 outPosition, out Vector3 outRotation)
    {
        mKnockOutStateTime += iDeltaTime;
        float lBlend = mKnockOutAnimationCurve.Evaluate(mKnockOutStateTime);

        Vector3 lRunPosition;
        Vector3 lRunRotation;
        // Also leaves the transform point on the runner, so the knock-out offsets are taken in the
        // runner's space like the preset and dive offsets.
        UpdateRunnerTransformPoint(iDeltaTime, out lRunPosition, out lRunRotation);

        Vector3 lKnockOutPosition = mRunnerPointTransformer.TransformPoint(mKnockOutPosition);
        Quaternion lKnockOutRotation = mRunnerPointTransformer.rotation * Quaternion.Euler(mKnockOutRotation);

        outPosition = Vector3.Lerp(lRunPosition, lKnockOutPosition, lBlend);
        outRotation = Quaternion.Lerp(Quaternion.Euler(lRunRotation), lKnockOutRotation, lBlend).eulerAngles;
    }
}
