using UnityEngine;

/// <summary>
/// Shows the frame rate in the top left corner, measured over half a second of real time.
/// </summary>
public class GuiFpsCounter : MonoBehaviour
{
    private const float MeasureInterval = 0.5f;

    private int mFrames;
    private float mElapsed;
    private float mFps;

    private void Update()
    {
        mFrames++;
        mElapsed += Time.unscaledDeltaTime;

        if (mElapsed >= MeasureInterval)
        {
            mFps = mFrames / mElapsed;
            mFrames = 0;
            mElapsed = 0f;
        }
    }

    private void OnGUI()
    {
        GUI.Label(new Rect(10, 10, 120, 30), "FPS: " + mFps.ToString("0"));
    }
}
