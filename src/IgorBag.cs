/*
 * Animates a reward bag that flies from a drop point to a fixed spot in camera space during
 * Spawned, then flies into the runner during Consumed, and then returns to None and flags release.
 * Positions are recomputed each frame through the camera-space transform, so the bag moves with
 * the camera. A glow plane sits on the bag, turns toward the camera, and grows and brightens while
 * the bag spawns. The state setter restarts the state timer and sets isReadyForRelease, and Update
 * advances the states in enum order.
 */
using UnityEngine;

public class IgorBag : FxBase
{
	private const string PrefabLocation = "Various/IgorBag/Igor Bag Root";
	private const float SpawnedStateDuration = 1.0f;
	private const float ConsumedStateDuration = 0.35f;
	private const float GlowMaxAlpha = 0.4f;
	
	private GameObject mBagRoot;
	private MeshRenderer mRenderer;
	private Animation mAnimation;

	private AnimationState mAnimationState;
	private float mStateTime;
	
	private AnimationCurve mPositionAnimationIn;
	private AnimationCurve mPositionAnimationOut;
	private Vector3 mBagDropPoint;
	private GameObject mRewardGlow;
	private MeshRenderer mRewardGlowRenderer;
	private float mRewardGlowTransparency;
	private bool mEnabled = true;

	public IgorBag(GameObject iRoot)
	{
		// Unlike the static curves of the other effects, these curves are loaded separately for
		// each instance.
		mPositionAnimationIn = CurveConfig.LoadCurveConfig("Various/IgorBag/BagPositionAnimationIn");
		mPositionAnimationOut = CurveConfig.LoadCurveConfig("Various/IgorBag/BagPositionAnimationOut");
		
		mBagRoot     = LoadBag(iRoot, out mRenderer, out mAnimation);

		mRewardGlow = ResourceUtils.AssemblePlaneGOFromTexture("Gui/Prorotype/Popup Gui/RewardGlow_1", ResourceUtils.MaterialType.GuiColorAlpha, "Reward Glow");
		mRewardGlow.transform.parent = iRoot.transform;
		mRewardGlowRenderer = mRewardGlow.GetComponent<MeshRenderer>();
		mRewardGlowRenderer.material.SetColor("_Color", new Color32(174, 238, 255, 255));
		rewardGlow = 0.0f;
		
		// The bag starts hidden; OnEnable activates the bag and the glow.
		OnDisable();
	}

	private float rewardGlow
	{
		get { return mRewardGlowTransparency; }
		set
		{
			float lNewValue = Mathf.Clamp01(value); 
			if(mRewardGlowTransparency == lNewValue) return;
			mRewardGlowTransparency = lNewValue;
			mRewardGlowRenderer.material.SetFloat("_Alpha", lNewValue * GlowMaxAlpha);
			
			// For example, glow 0 gives scale 0.3 and alpha 0, and glow 1 gives scale 0.53 and
			// alpha 0.4.
			mRewardGlow.transform.localScale = Vector3.one * Mathf.Lerp(0.3f, 0.53f, lNewValue);
		}
	}

	private AnimationState animationState
	{
		get { return mAnimationState; }
		set
		{
			if(mAnimationState == value) return;
			// Entering None is what releases the effect, and entering any other state clears the
			// flag.
			isReadyForRelease = value == AnimationState.None;
			mAnimationState   = value;
			mStateTime        = 0.0f;
		}
	}

	public override FxType type
	{
		get { return FxType.IgorBag; }
	}

	public override void Update(float iDeltaTime, FxManager.FxWorkParameters iWorkParameters)
	{
		base.Update(iDeltaTime, iWorkParameters);
		mStateTime += iDeltaTime;

		float lAnimationDuration = 0.0f;
		
		switch(animationState)
		{
			case AnimationState.Spawned: lAnimationDuration = SpawnedStateDuration; break;
			case AnimationState.Consumed: lAnimationDuration = ConsumedStateDuration; break;
			// None uses a duration of 1 second, so the division below never divides by zero.
			default: lAnimationDuration = 1.0f; break;
		}
		
		float lAnimationEvaluationProgress = mStateTime / lAnimationDuration;
		
		Transform lCameraSpaceTransform = iWorkParameters.sceneCamera.cameraSpaceTransform;
		Vector3 lWorldPositionOfBag = lCameraSpaceTransform.TransformPoint(new Vector3(0.3f, 1.3f, 0.0f));
		
		Vector3 lWantedWorldPosition = Vector3.zero;

		if(animationState == AnimationState.Spawned)
		{
			Vector3 lBagDropPointWorld = lCameraSpaceTransform.TransformPoint(mBagDropPoint);
			// The lerp is unclamped, so a curve value such as 1.1 carries the bag past its resting
			// point before it settles.
			lWantedWorldPosition = Vector3.LerpUnclamped(lBagDropPointWorld, lWorldPositionOfBag, mPositionAnimationIn.Evaluate(lAnimationEvaluationProgress));
			
		}
		else if(animationState == AnimationState.Consumed)
		{
			Vector3 lOffset = new Vector3(0.0f, 0.5f, 0.0f);
			// The bag leaves its resting point for a spot 0.5 above the avatar. That spot is read
			// every frame, so the bag follows a moving runner.
			lWantedWorldPosition = Vector3.LerpUnclamped(lWorldPositionOfBag, iWorkParameters.runnerController.avatarPosition + lOffset, mPositionAnimationOut.Evaluate(lAnimationEvaluationProgress));
		}
		else
		{
			lWantedWorldPosition = lWorldPositionOfBag;
		}
		
		mBagRoot.transform.position = lWantedWorldPosition;
		mRewardGlow.transform.position = lWantedWorldPosition;

		if(animationState == AnimationState.Spawned)
		{
			// Using progress times 2 as the factor brings the glow to full by 0.5 seconds into the
			// 1-second Spawned state. In Consumed the glow eases toward 0.5 instead.
			rewardGlow = Mathf.Lerp(rewardGlow, 1.0f, lAnimationEvaluationProgress * 2.0f);
		}
		else
		{
			rewardGlow = Mathf.Lerp(rewardGlow, 0.5f, lAnimationEvaluationProgress * 1.0f);
		}

		mBagRoot.transform.eulerAngles = lCameraSpaceTransform.eulerAngles;
		
		mRewardGlow.transform.LookAt(iWorkParameters.sceneCamera.cameraTransform);
		// After LookAt aims the plane's forward axis at the camera, the extra 90 degrees on X
		// turns the plane to face it.
		mRewardGlow.transform.eulerAngles += new Vector3(90.0f, 0.0f, 0.0f);
		
		UpdateAnimation(lAnimationEvaluationProgress);

		if (lAnimationEvaluationProgress >= 1.0f)
		{
			// States advance in enum order: Spawned goes to Consumed, and because Consumed plus
			// one equals StateCount, Consumed goes to None.
			if (animationState + 1 != AnimationState.StateCount)
			{
				animationState = animationState + 1;
			}
			else
			{
				animationState = AnimationState.None;
			}
		}
	}

	private void UpdateAnimation(float iStateProgression)
	{
		string animationClipName = GetAnimationClipName(animationState);
		if(animationClipName == null)
		{
			return;
		}
		mAnimation[animationClipName].enabled = true;
		mAnimation[animationClipName].normalizedTime = iStateProgression;
		mAnimation[animationClipName].weight = 1.0f;
		mAnimation.Sample();
		mAnimation[animationClipName].enabled = false;
	}

	public override void OnEnable(FxManager.FxWorkParameters iWorkParameters, object[] iCustomParameters)
	{
		base.OnEnable(iWorkParameters, null);

		Vector3 lDropPoint = Vector3.zero;
		
		// With no parameter, the bag drops from the chasing runner's avatar. A first parameter
		// that is not a Vector3 leaves the drop point at the world origin.
		if(iCustomParameters == null || iCustomParameters.Length == 0)
		{
			lDropPoint = iWorkParameters.catchRunner.avatarPosition;
		}
		else if (iCustomParameters[0] is Vector3)
		{
			lDropPoint = (Vector3)iCustomParameters[0];
		}

		Transform lCameraSpaceTransform = iWorkParameters.sceneCamera.cameraSpaceTransform;
		// The drop point is stored in camera space, so the start of the flight moves with the
		// camera.
		Vector3 lLocalSpacePoint = lCameraSpaceTransform.InverseTransformPoint(lDropPoint);
		mBagDropPoint = lLocalSpacePoint;
		animationState = AnimationState.Spawned;
		mBagRoot.SetActive(true);
		mRewardGlow.SetActive(true);
		SoundSystem.PlayAudioClip("menu-score-fill2", 1.0f);
	}


	public override void OnDisable()
	{
		base.OnDisable();
		mBagRoot.SetActive(false);
		mRewardGlow.SetActive(false);
		rewardGlow = 0.0f;

		// Setting None here also marks the effect as ready for release.
		animationState = AnimationState.None;
	}
	
	private GameObject LoadBag(GameObject iRoot, out MeshRenderer outMeshRenderer, out Animation outAnimation)
	{
		var lPrefabIgorBog= Resources.Load(PrefabLocation) as GameObject;
		
		if(lPrefabIgorBog == null)
		{
			Debug.LogError("IgorBag: Unable to load prefab at Various/IgorBag/Igor Bag Root");
			outMeshRenderer = null;
			outAnimation = null;
			return null;
		}
		
		var lBagInstance  = GameObject.Instantiate(lPrefabIgorBog);
		lBagInstance.transform.parent   = iRoot.transform;
		
		outMeshRenderer = lBagInstance.transform.GetComponentInChildren<MeshRenderer>();
		outAnimation    = lBagInstance.transform.GetComponentInChildren<Animation>();
		
		return lBagInstance;
	}

	private string GetAnimationClipName(AnimationState iAnimationState)
	{
		switch(iAnimationState)
		{
			case AnimationState.None:      return null;
			case AnimationState.Spawned:   return "Spawned";
			case AnimationState.Consumed:  return "Consumed";
			default:
				// StateCount has no clip, so it throws along with any other value outside the
				// three real states.
				throw new System.ArgumentOutOfRangeException("iAnimationState", iAnimationState, null);
		}
	}

	private enum AnimationState
	{
		None,
		Spawned,
		Consumed,
		StateCount
	} 
}
