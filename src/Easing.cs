/*
 * Maps a progress value through one of four curves chosen by the enum; the input is not clamped.
 */
using UnityEngine;

/// <summary>
/// Standard easing curves: each maps a 0..1 progress onto an eased 0..1 value (BackOut overshoots
/// above 1 before settling).
/// </summary>
public static class Easing
{
    public enum EaseType
    {
        QuadraticInOut,
        SinusoidalOut,
        ExponentialIn,
        BackOut
    }

    private const float BackOvershoot = 1.70158f;

    public static float Ease(EaseType iType, float iValue)
    {
        switch (iType)
        {
            case EaseType.QuadraticInOut:
                // Two parabolas meet at 0.5: 0.25 gives 0.125 and 0.75 gives 0.875.
                return iValue < 0.5f ? 2f * iValue * iValue : -1f + (4f - 2f * iValue) * iValue;
            case EaseType.SinusoidalOut:
                return Mathf.Sin(iValue * Mathf.PI * 0.5f);
            case EaseType.ExponentialIn:
                // Zero is special-cased because 2^-10 would leave about 0.001 instead of 0.
                return iValue == 0f ? 0f : Mathf.Pow(2f, 10f * (iValue - 1f));
            case EaseType.BackOut:
                float lValue = iValue - 1f;
                return lValue * lValue * ((BackOvershoot + 1f) * lValue + BackOvershoot) + 1f;
            default:
                throw new System.ArgumentOutOfRangeException("iType", iType, null);
        }
    }
}
