/*
 * Checks BezierCurve's baked length and its point and heading lookups on a quarter-circle rail,
 * and how TimeScaleController drives the engine time scale.
 */
using UnityEngine;
using Xunit;

public class RailAndTimeTests
{
    [Fact]
    public void PointAtALengthLiesOnTheRailWithItsHeading()
    {
        TestGame.NewDevice();
        BezierCurve lRail = new GameObject("Rail").AddComponent<BezierCurve>();
        // A quarter circle of radius 10 from the origin along +X, turning towards +Z.
        lRail.mPoints = new[] { Vector3.zero, new Vector3(5.5228f, 0, 0), new Vector3(10, 0, 4.4772f), new Vector3(10, 0, 10) };
        lRail.BakeCurve();
        // A quarter of a circle of radius 10 is 2π·10/4 ≈ 15.71, and inner control points at
        // 0.55228 times the radius are the usual cubic fit.
        Assert.InRange(lRail.mLength, 15.6f, 15.8f);

        Vector3 lMiddle = lRail.GetPointAtLength(lRail.mLength / 2, out float lAngle);
        // Halfway along, the point lies about 10 from the centre (0,0,10), at x ≈ 10·sin 45° ≈
        // 7.07.
        Assert.InRange(Vector3.Distance(lMiddle, new Vector3(0, 0, 10)), 9.95f, 10.05f);
        Assert.InRange(lMiddle.x, 7.0f, 7.15f);
        Assert.InRange(lAngle, 312f, 318f);

        // A length 5 past the end is held at the end point (10,0,10).
        Vector3 lPast = lRail.GetPointAtLength(lRail.mLength + 5, out float lEndAngle);
        Assert.True(Vector3.Distance(lPast, new Vector3(10, 0, 10)) < 0.01f);
        Assert.InRange(lEndAngle, 269f, 271f);
        Assert.InRange(lRail.GetClosestSegmentToPoint(lMiddle + new Vector3(0.1f, 0, 0)), lRail.mLength / 2 - 0.2f, lRail.mLength / 2 + 0.2f);
    }

    [Fact]
    public void AnimatingStoppedEasesTheEngineTimeScaleToZeroAndRunningRestoresIt()
    {
        TestGame.NewDevice();
        TimeScaleController.timeScale = TimeScaleController.TimeScaleType.AnimatingStopped;
        TestGame.Frames(1);
        TimeScaleController.Update();
        // One frame of AnimatingStopped lowers the scale only a little, forty more bring it to
        // exactly zero, and Running restores 1 on a single Update.
        Assert.InRange(Time.timeScale, 0.9f, 0.99f);
        for (int i = 0; i < 40; i++) { TestGame.Frames(1); TimeScaleController.Update(); }
        Assert.Equal(0f, Time.timeScale);

        TimeScaleController.timeScale = TimeScaleController.TimeScaleType.Running;
        TimeScaleController.Update();
        Assert.Equal(1f, Time.timeScale);
    }
}
