using UnityEngine;

/// <summary>
/// A rail of a tile: a chain of cubic Bezier segments, baked into points spaced evenly along its
/// length so a distance along the rail maps straight onto a point.
/// mPoints are in the curve's local space: start, control, control, end, then control, control,
/// end for each further segment (3n + 1 points for n segments).
/// BakeCurve samples the curve in world space; the tile bakes its rails with the tile and the
/// rail at the origin, so mBakedPoints and mLength are in the tile's space and the tile
/// transforms them. A rail from the tile's origin along +X of length 10 may carry just
/// mBakedPoints [(0,0,0), (10,0,0)] and mLength 10.
/// </summary>
public class BezierCurve : MonoBehaviour
{
    private const int BakeSamplesPerSegment = 100;
    private const float BakeStep = 0.1f;
    private const int GizmoSamplesPerSegment = 20;

    public Vector3[] mPoints;
    /// <summary>
    /// Point i lies at length i * mLength / (mBakedPoints.Length - 1) from the start.
    /// </summary>
    public Vector3[] mBakedPoints;
    public float mLength;

    private int segmentCount
    {
        get { return (mPoints.Length - 1) / 3; }
    }

    /// <summary>
    /// Measures the curve and resamples it every BakeStep of length (at least the two ends).
    /// </summary>
    public void BakeCurve()
    {
        int lSampleCount = segmentCount * BakeSamplesPerSegment;
        Vector3[] lSamples = new Vector3[lSampleCount + 1];
        float[] lLengths = new float[lSampleCount + 1];
        for (int i = 0; i <= lSampleCount; i++)
        {
            lSamples[i] = GetPointAt((float)i / lSampleCount);
            lLengths[i] = i == 0 ? 0f : lLengths[i - 1] + Vector3.Distance(lSamples[i - 1], lSamples[i]);
        }
        mLength = lLengths[lSampleCount];

        int lBakedCount = Mathf.Max(2, Mathf.CeilToInt(mLength / BakeStep) + 1);
        float lStep = mLength / (lBakedCount - 1);
        mBakedPoints = new Vector3[lBakedCount];
        int lSample = 0;
        for (int i = 0; i < lBakedCount; i++)
        {
            float tLength = i * lStep;
            while (lSample < lSampleCount - 1 && lLengths[lSample + 1] < tLength)
            {
                lSample++;
            }
            float tSegmentLength = lLengths[lSample + 1] - lLengths[lSample];
            float tBlend = tSegmentLength > 0f ? (tLength - lLengths[lSample]) / tSegmentLength : 0f;
            mBakedPoints[i] = Vector3.Lerp(lSamples[lSample], lSamples[lSample + 1], tBlend);
        }
    }

    /// <summary>
    /// The baked point at iLength along the rail (clamped to the rail), and in outAngle the yaw
    /// in degrees around Y that turns +X onto the rail's direction there, as the runner's
    /// eulerAngles.y takes it: 0 along +X, 90 along -Z, 270 along +Z.
    /// </summary>
    public Vector3 GetPointAtLength(float iLength, out float outAngle)
    {
        int lLast = mBakedPoints.Length - 1;
        float lPosition = mLength > 0f ? Mathf.Clamp(iLength, 0f, mLength) / mLength * lLast : 0f;
        int lIndex = Mathf.Min((int)lPosition, lLast - 1);

        Vector3 lFrom = mBakedPoints[lIndex];
        Vector3 lTo = mBakedPoints[lIndex + 1];
        outAngle = 180f - Mathf.Atan2(lFrom.z - lTo.z, lFrom.x - lTo.x) * Mathf.Rad2Deg;
        return Vector3.Lerp(lFrom, lTo, lPosition - lIndex);
    }

    /// <summary>
    /// The curve's point in world space at iTime, 0 at the start and 1 at the end, each segment
    /// taking an equal share. Times past either end extend the first or last segment.
    /// </summary>
    public Vector3 GetPointAt(float iTime)
    {
        int lSegments = segmentCount;
        float lScaledTime = iTime * lSegments;
        int lSegment = Mathf.Clamp(Mathf.FloorToInt(lScaledTime), 0, lSegments - 1);
        float lT = lScaledTime - lSegment;
        float lU = 1f - lT;

        int lFirst = lSegment * 3;
        Vector3 lLocalPoint = lU * lU * lU * mPoints[lFirst]
                              + 3f * lU * lU * lT * mPoints[lFirst + 1]
                              + 3f * lU * lT * lT * mPoints[lFirst + 2]
                              + lT * lT * lT * mPoints[lFirst + 3];
        return transform.TransformPoint(lLocalPoint);
    }

    /// <summary>
    /// The length along the rail of the baked point closest to iPoint (given in the baked space),
    /// e.g. where a turn rail leaves the main rail.
    /// </summary>
    public float GetClosestSegmentToPoint(Vector3 iPoint)
    {
        int lClosest = 0;
        float lClosestSqrDistance = float.MaxValue;
        for (int i = 0; i < mBakedPoints.Length; i++)
        {
            float tSqrDistance = (mBakedPoints[i] - iPoint).sqrMagnitude;
            if (tSqrDistance < lClosestSqrDistance)
            {
                lClosestSqrDistance = tSqrDistance;
                lClosest = i;
            }
        }
        return lClosest * mLength / (mBakedPoints.Length - 1);
    }

    /// <summary>
    /// Draws the curve; with iTransform its points are taken as local to that transform.
    /// </summary>
    public void DrawGizmos(Transform iTransform)
    {
        int lSampleCount = segmentCount * GizmoSamplesPerSegment;
        Vector3 lLast = GetGizmoPoint(0f, iTransform);
        for (int i = 1; i <= lSampleCount; i++)
        {
            Vector3 tPoint = GetGizmoPoint((float)i / lSampleCount, iTransform);
            Gizmos.DrawLine(lLast, tPoint);
            lLast = tPoint;
        }
    }

    /// <summary>
    /// Draws the control points with their handles and the baked points.
    /// </summary>
    public void DrawDetailGizmos()
    {
        for (int i = 0; i < mPoints.Length; i++)
        {
            Vector3 tPoint = transform.TransformPoint(mPoints[i]);
            Gizmos.DrawWireSphere(tPoint, i % 3 == 0 ? 0.1f : 0.05f);
            if (i % 3 != 0)
            {
                // Each control point belongs to the end point next to it.
                int tAnchor = i % 3 == 1 ? i - 1 : i + 1;
                Gizmos.DrawLine(transform.TransformPoint(mPoints[tAnchor]), tPoint);
            }
        }

        foreach (Vector3 lPoint in mBakedPoints)
        {
            Gizmos.DrawSphere(lPoint, 0.02f);
        }
    }

    private Vector3 GetGizmoPoint(float iTime, Transform iTransform)
    {
        Vector3 lPoint = GetPointAt(iTime);
        return iTransform != null ? iTransform.TransformPoint(lPoint) : lPoint;
    }
}
