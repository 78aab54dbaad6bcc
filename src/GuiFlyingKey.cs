/*
 * Animates a key icon that flies from a start point to a target point over one second. It moves
 * along a quadratic Bezier curve whose middle control point is jittered at random, while it
 * rotates and is scaled by a shared curve. The owner calls Update every frame and polls
 * readyForDestruction, which turns true once more than AnimationTime has passed. The owner then
 * calls Destroy to remove the icon object.
 */
using UnityEngine;

public class GuiFlyingKey {
    private const float AnimationTime = 1;
    private const string TextureLocation = "Gui/Prorotype/Challange Display/Icon Key";

    private readonly Vector3 mOriginalPosition;
    private readonly Vector3 mTargetPosition;
    /// <summary>
    /// Bezier control point: the midpoint of start and target, shifted by a random x between -0.35
    /// and 0.5 and a random y between -0.45 and 0.45, so each key bends differently.
    /// </summary>
    private readonly Vector3 mCurvePointPosition;

    private readonly GameObject mRoot;
    private readonly Vector3 mOriginalScale;
    /// <summary>
    /// Static, so the first instance loads the scale curve and every later instance reuses it.
    /// </summary>
    private static AnimationCurve mScaleAnimation;
    
	private GameObject mKeyGo;
    private MeshRenderer mKeyRenderer;

    private float mActivityTime = 0;
    private float mTransparency = 0;

    public GuiFlyingKey(GameObject mRoot, Vector3 iOriginalPosition, Vector3 iTargetPosition) {
        if (mScaleAnimation == null)
            mScaleAnimation = CurveConfig.LoadCurveConfig("Gui/Prorotype/Challange Display/Flying Key ScaleAnimation");

        mOriginalPosition = iOriginalPosition;
        mTargetPosition = iTargetPosition;
        mCurvePointPosition = (iOriginalPosition + iTargetPosition) * 0.5f +
                              new Vector3(Random.Range(-0.35f, 0.50f), Random.Range(-0.45f, 0.45f), 0);

        mKeyGo = ResourceUtils.AssemblePlaneGOFromTexture(TextureLocation, ResourceUtils.MaterialType.GuiAlpha, "Gui Flying Key");
        // Same layer 5 as the main menu root and the bottom panel buttons.
        mKeyGo.layer = 5;
        mKeyGo.transform.parent = mRoot.transform;
        mKeyGo.transform.localScale *= 0.11f;
        mOriginalScale = mKeyGo.transform.localScale;

        mKeyRenderer = mKeyGo.GetComponent<MeshRenderer>();

        iconTransparency = 1;

        // Applies the t = 0 pose at once, so the icon sits at the curve's first point with its
        // starting rotation and scale before any frame passes.
        Update(0);
    }

    public float iconTransparency {
        get { return mTransparency; }
        set {
            float value1 = Mathf.Clamp01(value);
            // Equal values return early, so repeated sets with the same value do not touch the
            // renderer's material.
            if (mTransparency == value1)
                return;
            mTransparency = value1;
            mKeyRenderer.material.SetFloat("_Alpha", value);
        }
    }

    public bool readyForDestruction { get; private set; }

    public void Update(float iDeltaTime) {
        mActivityTime += iDeltaTime;
        // With AnimationTime 1 the parameter is the seconds elapsed. LerpAngle clamps it to 0..1
        // and takes the shorter way round, so at t = 0.5 X is 43 (90 moving -94 degrees towards
        // 356), Y is 225 and Z is 45.
        float tParamter = mActivityTime/AnimationTime;

        float tEulersX = Mathf.LerpAngle(90, 356, tParamter);
        float tEulersY = Mathf.LerpAngle(180, 270, tParamter);
        float tEulersZ = Mathf.LerpAngle(0, 90, tParamter);
        mKeyGo.transform.localEulerAngles = new Vector3(tEulersX, tEulersY, tEulersZ);

        mKeyGo.transform.localScale = mOriginalScale * mScaleAnimation.Evaluate(tParamter);
        mKeyGo.transform.position = CalculateBezierPoint(tParamter, mOriginalPosition, mCurvePointPosition,
                                                         mTargetPosition) + new Vector3(0, 0, -0.1f);


        if (mActivityTime > AnimationTime)
            readyForDestruction = true;
	}

    public void Destroy() {
        Object.Destroy(mKeyGo);
    }

    private Vector3 CalculateBezierPoint(float iT, Vector3 iP0, Vector3 iP1, Vector3 iP2) {
        // Quadratic Bezier with weights (1-t)², 2t(1-t) and t². At t = 0.5 they are 0.25, 0.5 and
        // 0.25, so the point lies halfway between the midpoint of the two ends and the control
        // point.
        float uSqrt = iT*iT;
        float invertedT = 1 - iT;
        float multTAndInvertedT = 2*iT*invertedT;
        float invertedTSqrt = invertedT*invertedT;

        float newX = invertedTSqrt*iP0.x + multTAndInvertedT*iP1.x + uSqrt*iP2.x;
        float newY = invertedTSqrt*iP0.y + multTAndInvertedT*iP1.y + uSqrt*iP2.y;
        float newZ = invertedTSqrt*iP0.z + multTAndInvertedT*iP1.z + uSqrt*iP2.z;

        return new Vector3(newX, newY, newZ);
    }
}
