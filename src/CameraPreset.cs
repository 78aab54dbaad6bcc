/*
 * Holds camera settings as a Unity asset: a base pose and field of view, plus dive and knock-out
 * poses, with their animation curves, blend speeds and a flag enabling the knocked-out state.
 */
using UnityEngine;

public class CameraPreset : ScriptableObject
{
    public Vector3 Position;
    public Vector3 Rotation;

    //'Field Of View' (in degrees)
    public float FieldOfView;
    public Vector3 DivePosition;
    public Vector3 DiveRotation;
    public Vector3 KnockOutPosition;
    public Vector3 KnockOutRotation;
    public AnimationCurve DiveAnimationCurve;
    public AnimationCurve KnockOutAnimationCurve;

    public float DiveInBlendSpeed = 1f;
    public float DiveOutBlendSpeed = 1f;
    public bool  EnableKnockedOutState = true;
}
