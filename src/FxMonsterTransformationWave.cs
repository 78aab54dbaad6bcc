/*
 * Plays a short expanding sphere effect around the runner. The constructor instantiates a front
 * sphere and a backface sphere under the fx root and parents the backface sphere to the front one,
 * so scaling the front sphere scales both. Each Update places the sphere just above the avatar and
 * turns the base class's liveTime into progress over AnimationDuration. That progress feeds the
 * scale and alpha setters, which read shared static curves, and once it reaches 1 the effect flags
 * itself for release. Subclasses change only the peak scale and alpha, through maxScale and
 * maxAlpha.
 */
using UnityEngine;

public class FxMonsterTransformationWave : FxBase
{
	private const       string         PrefabLocation         = "Various/Fx Props/Mesh/MonsterTrnsformSphere";
	private const       string         PrefabBackfaceLocation = "Various/Fx Props/Mesh/MonsterTrnsformSphereBackface";
	public const        float          AnimationDuration      = 0.4f;
	
	/// <summary>
	/// Both curves are static: the first instance constructed loads them, and every later instance
	/// reuses them.
	/// </summary>
	private static      AnimationCurve mTransformSphereAlphaAnimation;
	private static      AnimationCurve mTransformSphereYAnimation;
	
	private             GameObject     mRoot;
	private             float          mScaleAnimation;
	private             float          mAlphaAnimation;

	protected GameObject     mSphere;
	protected MeshRenderer   mSphereRenderer;
	protected GameObject     mBackfaceSphere;
	protected MeshRenderer   mBackfaceSphereRenderer;
	
	public FxMonsterTransformationWave(GameObject iFxRoot)
	{
		if(mTransformSphereAlphaAnimation == null)
		{
			mTransformSphereAlphaAnimation = CurveConfig.LoadCurveConfig("Various/Fx Props/Animations/TransformSphereAlpha");
		}
		
		if(mTransformSphereYAnimation == null)
		{
			mTransformSphereYAnimation = CurveConfig.LoadCurveConfig("Various/Fx Props/Animations/TransformSphereYAnimation");
		}

		mRoot                    = iFxRoot;
		mSphere                  = LoadSphere(mRoot, PrefabLocation, out mSphereRenderer);
		mBackfaceSphere          = LoadSphere(mRoot, PrefabBackfaceLocation, out mBackfaceSphereRenderer);
		mBackfaceSphere.transform.parent = mSphere.transform;
		// Reset after reparenting so the backface sphere matches the front sphere's size, whatever
		// scale its prefab had.
		mBackfaceSphere.transform.localScale = Vector3.one;
	}

	private float scaleAnimation
	{
		get { return mScaleAnimation; }
		set
		{
			float lScaleValue = Mathf.Clamp01(value);
			// Skips all work when the clamped progress has not changed, for example while it sits
			// at 1 waiting for release.
			if(mScaleAnimation == lScaleValue) return;

			mScaleAnimation = lScaleValue;
			// With the default maxScale of 1.75, progress 0.5 gives a uniform scale of 0.01 + 0.5
			// * 1.74 = 0.88, and the Y curve value then multiplies the height.
			float lScale    = Mathf.Lerp(0.01f, maxScale, lScaleValue);
			float ly        = mTransformSphereYAnimation.Evaluate(lScaleValue);
			
			mSphere.transform.localScale = (new Vector3(1.0f, 1.0f * ly, 1.0f)) * lScale;
		}
	}
	
	private float alphaAnimation
	{
		get { return mAlphaAnimation; }
		set
		{
			float lScaleValue = Mathf.Clamp01(value);
			if(mAlphaAnimation == lScaleValue) return;

			mAlphaAnimation = lScaleValue;
			float lAlpha    = mTransformSphereAlphaAnimation.Evaluate(lScaleValue) * maxAlpha;

			mSphereRenderer.material.SetFloat("_Alpha", lAlpha);
			// The backface sphere gets half the front alpha. Writing through material gives each
			// renderer its own material copy, so instances do not affect one another.
			mBackfaceSphereRenderer.material.SetFloat("_Alpha", lAlpha * 0.5f);
		}
	}

	protected virtual float maxScale
	{
		get { return 1.75f; }
	}

	protected virtual float maxAlpha
	{
		get { return 0.9f; }
	}

	private GameObject LoadSphere(GameObject iRoot, string iPrefabLocation, out MeshRenderer outMeshRenderer)
	{
		var lPrefabShield   = Resources.Load(iPrefabLocation) as GameObject;
		var lShieldInstance = GameObject.Instantiate(lPrefabShield);
		lShieldInstance.transform.parent = iRoot.transform;
		outMeshRenderer                  = lShieldInstance.GetComponent<MeshRenderer>();

		return lShieldInstance;
	}

	public override void Update(float iDeltaTime, FxManager.FxWorkParameters iWorkParameters)
	{
		base.Update(iDeltaTime, iWorkParameters);

		mSphere.transform.position = iWorkParameters.runnerController.avatarPosition + new Vector3(0.0f, 0.3f, 0.0f);
		// Progress is not clamped here because the setters clamp it. For example, liveTime 0.2
		// gives 0.5, and liveTime 0.5 gives 1.25, which clamps to 1 and marks the effect for
		// release.
		float lPercentageOfAnimation = liveTime / AnimationDuration;
		scaleAnimation = lPercentageOfAnimation;
		alphaAnimation = lPercentageOfAnimation;

		if(lPercentageOfAnimation >= 1.0f)
		{
			isReadyForRelease = true;
		}
	}
	
	public override FxType type
	{
		get { return FxType.TransformationWave; }
	}

	public override void OnEnable(FxManager.FxWorkParameters iWorkParameters, object[] iCustomParameters)
	{
		// The custom parameters are not forwarded; the base receives null.
		base.OnEnable(iWorkParameters, null);
		mSphere.SetActive(true);
	}

	public override void OnDisable()
	{
		base.OnDisable();
		// Only the front sphere is toggled, because the backface sphere follows it as its child.
		mSphere.SetActive(false);
	}
}
