using UnityEngine;

/// <summary>
/// Sets the engine's time scale once a frame from the chosen mode: Running is 1, Stopped is 0,
/// AnimatingStopped eases from the current scale down to 0 over StopAnimationDuration seconds of
/// real time, and ManualControl follows manualControlTimeScale.
/// </summary>
public static class TimeScaleController
{
    public enum TimeScaleType
    {
        Running,
        Stopped,
        AnimatingStopped,
        ManualControl
    }

    private const float StopAnimationDuration = 0.5f;

    public static TimeScaleType timeScale = TimeScaleType.Running;

    public static float manualControlTimeScale = 1f;

    public static void Update()
    {
        switch (timeScale)
        {
            case TimeScaleType.Running:
                Time.timeScale = 1f;
                break;

            case TimeScaleType.Stopped:
                Time.timeScale = 0f;
                break;

            case TimeScaleType.AnimatingStopped:
                Time.timeScale = Mathf.MoveTowards(Time.timeScale, 0f, Time.unscaledDeltaTime / StopAnimationDuration);
                break;

            case TimeScaleType.ManualControl:
                Time.timeScale = manualControlTimeScale;
                break;
        }
    }
}
