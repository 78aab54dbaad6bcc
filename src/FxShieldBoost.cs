/*
 * Shows the boost shield on the runner's chest through a small state machine. OnEnable enters
 * AnimateIn, which scrubs the intro clip and plays the hit flash curve; Loop then pulses the glow.
 * EndAnimation switches to AnimateOut, which fades the glow, scrubs the outro clip and finally
 * flags the effect for release. The shield, two glow meshes and a hit mesh all sit under one
 * created root, so hiding or disabling toggles them together. Each active Update ends by moving
 * every piece to a point on the chest bone, offset and rotated by the fx setup loaded in OnEnable.
 */
using UnityEngine;

public class FxShieldBoost : FxBase
{
	private const       string             PrefabLocation       = "Various/Fx Props/Mesh/Boost_Shield";
	private const       string             GlowPrefabLocation   = "Various/Fx Props/Mesh/Boost_ShieldGlow";
	private const       string             HitPrefabLocation    = "Various/Fx Props/Mesh/Boost_ShieldHit";
	private const       float              AnimateInDuration    = 0.6f;
	private const       float              AnimateOutDuration   = 0.4f;
	
	private readonly    GameObject         mFxRoot;
	
	private static      AnimationCurve     mGlowAnimation;
	private static      AnimationCurve     mHitAnimationCurve;
	
	private             MeshRenderer       mLeftRenderer;
	private             MeshRenderer       mRightRenderer;

	private             GameObject         mShieldRoot;
	private             GameObject         mShieldGlowLeft;
	private             MeshRenderer       mShieldGlowRendererLeft;
	private             GameObject         mShieldGlowRight;
	private             MeshRenderer       mShieldGlowRendererRight;
	
	private             State              mState;
	private             float              mStateTime;
	private             Animation          mAnimation;
	
	/// <summary>
	/// Starts just below zero so the constructor's assignment of 0 passes the setter's equality
	/// check and actually writes alpha 0 to both glow materials.
	/// </summary>
	private             float              mGlowValue = -0.01f;
	private             GameObject         mShieldHit;
	private             MeshRenderer       mShieldHitRenderer;
	
	/// <summary>
	/// Starts below zero for the same reason: the constructor's assignment of 0 then writes alpha 0
	/// to the hit material.
	/// </summary>
	private             float              mHitAnimation = -0.01f;
	private             bool               mHitEnabled;
	
	private             bool               mHidden;
	private             GameObject         mRoot;

	private             FxSetup            mLoadedFxSetup;

	public FxShieldBoost(GameObject iFxRoot)
	{
		if(mGlowAnimation == null)
		{
			mGlowAnimation = CurveConfig.LoadCurveConfig("Various/Fx Props/Animations/BoostShield_GlowAnimation");
		}
		
		if(mHitAnimationCurve == null)
		{
			mHitAnimationCurve = CurveConfig.LoadCurveConfig("Various/Fx Props/Animations/BoostShield_HitAnimation");
		}

		mFxRoot                  = iFxRoot;
		mRoot                    = new GameObject("Shield Fx Root");
		mRoot.transform.parent   = iFxRoot.transform;

		mShieldRoot              = LoadShield(mRoot, out mLeftRenderer, out mRightRenderer, out mAnimation);
		
		mShieldGlowLeft          = LoadShieldGlow(mRoot, out mShieldGlowRendererLeft);
		mShieldGlowRight         = LoadShieldGlow(mRoot, out mShieldGlowRendererRight);
		// A negative Z scale mirrors the second glow mesh to make the right side.
		mShieldGlowRight.transform.localScale = new Vector3(1.0f, 1.0f, -1.0f);

		mShieldHit               = LoadHit(mRoot, out mShieldHitRenderer);
		// Deactivated here to match mHitEnabled's default of false, because the hitEnabled setter
		// only acts when the value changes.
		mShieldHit.SetActive(false);

		glow                     = 0.0f;
		hitAnimation             = 0.0f;
	}

	public override FxType type
	{
		get { return FxType.ShieldBoost; }
	}

	public enum EndAnimationType
	{
		BoostTimeOut,
		Break
	}
	
	public bool hidden
	{
		get { return mHidden; }
		set
		{
			// The root is toggled only when the value changes. OnEnable activates the root
			// directly and then sets hidden to false, which keeps the two in step.
			if(value == mHidden) return;

			mHidden         = value;
			mRoot.SetActive(!value);
		}
	}

	private State state
	{
		get { return mState; }
		set
		{
			if(mState == value) return;
			
			mState     = value;
			// Entering a new state restarts its timer. Assigning the current state again does not,
			// so a second EndAnimation call leaves the fade-out running from where it is.
			mStateTime = 0.0f;
			
			if(value == State.AnimateIn)
			{
				glow             = 0.0f;
				hitAnimation     = 0.0f;

				SoundSystem.PlayAudioClipGroup("Boost_Shield", 0.5f);
			}
		}
	}

	private Vector3 masterPosition
	{
		get { return mShieldRoot.transform.position; }
		set
		{
			mShieldRoot.transform.position     = value;
			mShieldGlowLeft.transform.position = value;
			mShieldGlowRight.transform.position = value;
			mShieldHit.transform.position      = value;
		}
	}

	private float glow
	{
		get { return mGlowValue; }
		set
		{
			if(mGlowValue == value) return;
			
			mGlowValue = value;
			
			mShieldGlowRendererLeft.material.SetFloat("_Alpha", value);
			mShieldGlowRendererRight.material.SetFloat("_Alpha", value);
		}
	}

	private float hitAnimation
	{
		get { return mHitAnimation; }
		set
		{
			if(mHitAnimation == value) return;

			mHitAnimation = value;
			// The hit mesh is active only while its alpha is above 0.01, so the zero assigned in
			// Loop and AnimateOut hides it completely.
			hitEnabled    = value > 0.01f;
			mShieldHitRenderer.material.SetFloat("_Alpha", value);
		}
	}

	private bool hitEnabled
	{
		get { return mHitEnabled; }
		set
		{
			if(mHitEnabled == value) return;

			mHitEnabled = value;

			mShieldHit.SetActive(value);
		}
	}

	public override void Update(float iDeltaTime, FxManager.FxWorkParameters iWorkParameters)
	{
		base.Update(iDeltaTime, iWorkParameters);

		mStateTime += iDeltaTime;

		if(state == State.None)
		{
			// Returning here also skips UpdatePosition, so a shield in None stays where it last
			// was.
			return;
		}
		else if(state == State.AnimateIn)
		{
			float lPercentageOfAnimation = mStateTime / AnimateInDuration;
			UpdateAnimation(lPercentageOfAnimation);
			
			glow         = 0.0f;
			// The hit curve runs on the same progress as the clip. For example, 0.3 seconds into
			// AnimateIn gives 0.3 / 0.6 = 0.5 for both.
			hitAnimation = mHitAnimationCurve.Evaluate(lPercentageOfAnimation);

			// The comparison is strict, so the switch to Loop happens on the first frame past 0.6
			// seconds.
			if(lPercentageOfAnimation > 1.0f)
			{
				state = State.Loop;
			}
		}
		else if(state == State.Loop)
		{
			// The glow moves toward the pulsing target, curve value plus 0.3, by at most 2 units
			// per second, which turns the jump from 0 at the end of AnimateIn into a ramp.
			glow = Mathf.MoveTowards(glow, mGlowAnimation.Evaluate(liveTime * 1.0f) + 0.3f, iDeltaTime * 2.0f);
			hitAnimation = 0.0f;
		}
		else if(state == State.AnimateOut)
		{
			// The glow fades at up to 5 units per second, so a glow of 1 is gone in 0.2 seconds,
			// inside the 0.4-second outro.
			glow    = Mathf.MoveTowards(glow, 0.0f, iDeltaTime * 5.0f);
			hitAnimation = 0.0f; 
			
			float lPercentageOfAnimation = mStateTime / AnimateOutDuration;
			UpdateAnimation(lPercentageOfAnimation);

			if(mStateTime / AnimateOutDuration > 1.0f)
			{
				state = State.None;
				isReadyForRelease = true;
			}
		}

		UpdatePosition(iDeltaTime, iWorkParameters);
	}

	public void EndAnimation(EndAnimationType iEndAnimation)
	{
		state = State.AnimateOut;
	}

	public override void OnEnable(FxManager.FxWorkParameters iWorkParameters, object[] iCustomParameters)
	{
		base.OnEnable(iWorkParameters, null);
		mRoot.SetActive(true);
		hidden = false;
		state  = State.AnimateIn;
		
		// UpdatePosition reads this setup on every active frame, so OnEnable must run before the
		// first Update.
		mLoadedFxSetup = iWorkParameters.fxSetup;
	}

	public override void OnDisable()
	{
		base.OnDisable();
		mRoot.SetActive(false);
	}
	
	private GameObject LoadShield(GameObject iFxRoot, out MeshRenderer outLeftPart, out MeshRenderer outRightPart, out Animation outAnimation)
	{
		var lPrefabShield   = Resources.Load(PrefabLocation) as GameObject;
		var lShieldInstance = GameObject.Instantiate(lPrefabShield);
		lShieldInstance.transform.parent = iFxRoot.transform;

		var lMeshRenderers  = lShieldInstance.GetComponentsInChildren<MeshRenderer>();
		// The first two MeshRenderers that GetComponentsInChildren returns become the left and
		// right parts, so the prefab needs at least two.
		outLeftPart         = lMeshRenderers[0];
		outRightPart        = lMeshRenderers[1];
		outAnimation        = lShieldInstance.GetComponent<Animation>();

		return lShieldInstance;
	}
	
	private GameObject LoadShieldGlow(GameObject iFxRoot, out MeshRenderer outGlowRenderer)
	{
		var lGlowPrefab   = Resources.Load(GlowPrefabLocation) as GameObject;
		var lGlowInstance = GameObject.Instantiate(lGlowPrefab);
		lGlowInstance.transform.parent = iFxRoot.transform;
		
		outGlowRenderer = lGlowInstance.GetComponent<MeshRenderer>();

		return lGlowInstance;
	}

	private GameObject LoadHit(GameObject iFxRoot, out MeshRenderer outMeshRenderer)
	{
		var lPrefabShield   = Resources.Load(HitPrefabLocation) as GameObject;
		var lShieldInstance = GameObject.Instantiate(lPrefabShield);
		lShieldInstance.transform.parent = iFxRoot.transform;

		outMeshRenderer = lShieldInstance.GetComponent<MeshRenderer>();

		return lShieldInstance;
	}

	private void UpdatePosition(float iDeltaTime, FxManager.FxWorkParameters iWorkParameters)
	{
		var lCharacterTransform = iWorkParameters.runnerController.avatar.chestBoneTransform;
		masterPosition          = lCharacterTransform.TransformPoint(new Vector3(-0.029f, 0.064f, -0.001f) *1.2f * mLoadedFxSetup.positionOffset);
		// The shield is briefly parented to the chest bone so the fixed local Euler angles apply
		// in bone space. It is then returned under mRoot, which keeps the resulting world
		// rotation.
		mShieldRoot.transform.parent = lCharacterTransform;
		mShieldRoot.transform.localEulerAngles = new Vector3(6.095458f, 179.5589f, 266.4731f) + mLoadedFxSetup.shieldRotationModifier;
		mShieldRoot.transform.parent = mRoot.transform;
		
		// The glow and hit meshes copy the shield's world rotation rather than being parented to
		// it.
		mShieldGlowLeft.transform.eulerAngles  = mShieldRoot.transform.eulerAngles;
		mShieldGlowRight.transform.eulerAngles = mShieldRoot.transform.eulerAngles;
		mShieldHit.transform.eulerAngles       = mShieldRoot.transform.eulerAngles;
	}

	private void UpdateAnimation(float iNormalizedTime)
	{
		string lClipName = GetAnimationClipName(state);
		
		if(lClipName == null)
		{
			return;
		}
		// Scrubs the clip: it enables the clip, sets its time and weight, and calls Sample to pose
		// the object at that instant. Disabling the clip afterwards stops it from playing on its
		// own. Times past 1 pass through unchanged.
		mAnimation[lClipName].enabled = true;
		mAnimation[lClipName].normalizedTime = iNormalizedTime;
		mAnimation[lClipName].weight = 1.0f;
		mAnimation.Sample();
		mAnimation[lClipName].enabled = false;
	}

	private string GetAnimationClipName(State iAnimationState)
	{
		switch(iAnimationState)
		{
			case State.AnimateIn:  return "BoostShield_Animation";
			// Loop has no clip, so UpdateAnimation returns early and the pose from the end of
			// AnimateIn stays.
			case State.Loop:       return null;
			case State.AnimateOut: return "BoostShield_AnimationOut";
		}

		return null;
	}

	public enum State
	{
		None,
		AnimateIn,
		Loop,
		AnimateOut
	}
}
