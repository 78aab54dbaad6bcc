/*
 * Drives a camera built in code under a root object through the states Menu, MenuRunBlending, Run
 * and KnockedOut, which are chosen through the state property. The constructor creates the camera,
 * loads camera presets from Resources and applies the first one, and loads an animated bone whose
 * clip defines the menu camera path. Each frame, Update blends the fog, recomputes the field of
 * view from the menu and monster modifiers, and asks the current state for a world position and
 * rotation. It writes that pose to the camera and adds a decaying shake offset.
 * UpdateRunnerPosition must keep it fed with the runner pose, and SwitchFog sets the fog from a
 * tileset's data.
 */
using UnityEngine;
using System;

public partial class SceneCamera
{
    /// <summary>
    /// Extra field of view, in degrees, that UpdateFov adds while in the Menu state and fades out
    /// in other states.
    /// </summary>
    private const float MainMenuAdditionalFog = 2F;
    /// <summary>
    /// Degrees added to the field of view when the smoothed monster modifier reaches 1.
    /// </summary>
    private const float MonsterFovMaxModification = 10.0f;
    /// <summary>
    /// Scale of the shake offset: at full power x spans plus or minus 0.07 and y spans plus or
    /// minus 0.035.
    /// </summary>
    private const float CameraShakeFxMax = 0.07f;
    
	private const float CameraMenuRunTransitionTimeOffset = 3.0F;	// Offset of the time at which the blend occures, counted from the end position
	private const string CameraPresetsLocation = "Temp/CameraPresets/";	// Resources.Load directory
	
	private const bool EnableGifRecorder = false;
	#region [Private Fields]
	private readonly Camera mCamera;
	private readonly GameObject mCameraRootGO;
	
	private float mDiveInBlendSpeed;
	private float mDiveOutBlendSpeed;
	private AnimationCurve mDiveAnimationCurve;
    private AnimationCurve mKnockOutAnimationCurve;

    private AnimationCurve MenuRunFogBlendAnimation;
	
	private Vector3 mDivePosition;
	private Vector3 mDiveRotation;
	private Vector3 mRunnerPosition;
	private Vector3 mRunnerRotation;
	private Vector3 mPresetPosition;
	private Vector3 mPresetRotation;
    private Vector3 mKnockOutPosition;
    private Vector3 mKnockOutRotation;
	
	private Transform mRunnerPointTransformer;
	private float mPresetFieldOfView;
	/// <summary>
	/// Linear dive progress, kept in 0..1 by UpdateRunnerTransformPoint; the dive curve maps it to
	/// the blend that is actually used.
	/// </summary>
	private float mDiveBlend;
    private State mState;
	#endregion
	
	#region [Blending]
	private Animation mMenuTransitionBoneAnimation;
	/// <summary>
	/// Length of the transition clip in seconds, read once in the constructor.
	/// </summary>
	private float mTransitionAnimationDuration;
	/// <summary>
	/// Seconds into the menu-to-run transition. It is reset to 0 on entering Menu or
	/// MenuRunBlending and advances only while not in Menu.
	/// </summary>
	private float mMenuTransitionAnimationTime;
    
    #endregion
    
    #region [Fog Blending]
    
    private bool mAnimateFogChange;
    /// <summary>
    /// Progress of the fog animation from 0 to 1, advanced at 0.2 per second.
    /// </summary>
    private float mFogChangeAnimationTime;
    private Color mTargetFogColor;
    private float mTargetFogStart;
    private float mTargetFogEnd;
    
    #endregion
    
	#region [Presets]
	/// <summary>
	/// Presets loaded from Resources; the constructor applies the first one.
	/// </summary>
	public CameraPreset[] mCameraPresets;
	public string mPresetName;
	#endregion
	
    #region [Dive]
    public bool enableCameraDive
    {
        get
        {
            return mCameraDive;
        }
        set
        {
            if (mCameraDive == value)
            {
                return;
            }
            
            mCameraDive = value;
        }
    }
    
    private bool mCameraDive;
    
	#endregion
	
	#region [Properties]
	
	#region [Private Properties]
	
	private float fieldOfView
	{
		get
		{
			return mFieldOfView;
		}
		// Changes smaller than 0.03 degrees are ignored, so the camera is not written for tiny
		// drift; ApplyPreset writes both fields directly and so bypasses this check.
		set
		{
			// do not set if fov difference is negligible
			if (Math.Abs(mFieldOfView - value) < 0.03f)
			{
				return;
			}
			
			mFieldOfView = value;
			mCamera.fieldOfView = value;
		}
	}
	#endregion
	
	public State state
	{
		get
		{
			return mState;
		}
		// Assigning the current state again does nothing, so OnStateChange runs only on a real
		// change.
		set
		{
			if (mState == value)
			{
				return;
			}
			
			mState = value;
			OnStateChange(value);
		}
	}
	#region [Transform point properties]
	public Transform cameraSpaceTransform 
	{ 
		get
		{
			return mRunnerPointTransformer;
		}
	}
    #endregion
	#region [Camera Properties]
    public Camera camera
    {
		get
		{
			return mCamera;
		}
    }
    
    public Transform cameraTransform
    {
        get 
        {
            return mCamera.transform;
        }
    }
    
    private float mFieldOfView;
    #endregion
    
    private float mMonsterFovModificator;
    private float mSmoothedMonsterFovModificator;
    private float mCameraShakePower;
    
    private float mKnockOutStateTime;
    private bool mEnableKnockedOutState;
    
    private float mMenuFovModifierPower;
    #region [Public Fields]
    private bool mEnabled;
    
    public bool enabled
    {
        get
        {
            return mEnabled;
        }
        set
        {
            if (mEnabled == value)
            {
                return;
            }
            
            mEnabled = value;
            camera.enabled = value;
        }
    }
    
    #endregion
	#endregion
	
	#region [MonoBehaviour Methods]
	/// <summary>
	/// The steps run in dependency order: the camera and the transform point need the root,
	/// ApplyPreset writes to the camera, and the transition bone is parented to the root.
	/// </summary>
	public SceneCamera()
	{
        mCameraRootGO = CreateRoot();
		
		mCamera = CreateCamera(mCameraRootGO);
		
		mCameraPresets = LoadPresets();
		
		mRunnerPointTransformer = LoadTransformPoint(mCameraRootGO);
		
		// With no presets loaded, the preset position, dive speeds and blend fields stay at their
		// defaults and only the fixed default setup applies.
		if (mCameraPresets == null || mCameraPresets.Length == 0)
		{
			LoadDefaultCameraSetup();
		}
		else
		{
			ApplyPreset(mCameraPresets[0]);
		}
		
		LoadTranstionBone(mCameraRootGO, out mMenuTransitionBoneAnimation, out mTransitionAnimationDuration);
	    
	    // Load Animation Curve
	    MenuRunFogBlendAnimation = CurveConfig.LoadCurveConfig("Various/Menu Props/Animations/CameraMenuRunFogBlend");
	}
	
	/// <summary>
	/// Copies the preset values into fields. The current dive blend is kept, so a dive in progress
	/// continues with the new speeds and offsets.
	/// </summary>
	public void ApplyPreset(CameraPreset iCameraPreset)
	{
		mPresetPosition = iCameraPreset.Position;
		mPresetRotation = iCameraPreset.Rotation;
		
		mDivePosition = iCameraPreset.DivePosition;
		mDiveRotation = iCameraPreset.DiveRotation;
		
        mKnockOutPosition = iCameraPreset.KnockOutPosition;
        mKnockOutRotation = iCameraPreset.KnockOutRotation;
        
		mDiveInBlendSpeed = iCameraPreset.DiveInBlendSpeed;
		mDiveOutBlendSpeed = iCameraPreset.DiveOutBlendSpeed;
		mDiveAnimationCurve = iCameraPreset.DiveAnimationCurve;
        mKnockOutAnimationCurve = iCameraPreset.KnockOutAnimationCurve;

        mEnableKnockedOutState = iCameraPreset.EnableKnockedOutState;

		mPresetFieldOfView = iCameraPreset.FieldOfView;
		
		mPresetName = iCameraPreset.name;
		
		mCamera.fieldOfView = mPresetFieldOfView;
		mFieldOfView = mPresetFieldOfView;
	}

    /// <summary>
    /// The runner controller's monster component and the catch runner must already exist, since
    /// both are dereferenced here. After this, monster taps widen the field of view and a capture
    /// starts a shake.
    /// </summary>
    public void SubscribeToEvents()
    {
        CommonObjects.runnerController.mMonsterComponent.OnMonsterTap += AnimateMonsterTap;
        CommonObjects.catchRunner.OnCapturedByMonsterEvent += AnimateCameraShake;
    }

	public void Update(float iDeltaTime)
	{
        // While blending from menu to run, the fog follows the transition clock; otherwise it
        // follows any pending SwitchFog animation.
        if (state != State.MenuRunBlending)
        {
            UpdateFogAnimation(iDeltaTime);
        }
        else
        {
            UpdateMenuRunFogAnimation(iDeltaTime);
        }

		
        // The field of view is updated before the state switch, so it keeps changing even in None,
        // which returns before any transform is written or any shake is applied.
        UpdateFov(iDeltaTime);
        Vector3 cameraPosition = Vector3.zero;
        Vector3 cameraRotationEuler = Vector3.zero;

		switch (state)
		{
			case State.None:
				return;
			case State.Menu:
                UpdateMenuState(iDeltaTime, out cameraPosition, out cameraRotationEuler);
				break;
			case State.MenuRunBlending:
                UpdateMenuRunBlendingState(iDeltaTime, out cameraPosition, out cameraRotationEuler);
				break;
			case State.Run:
                UpdateRunState(iDeltaTime, out cameraPosition, out cameraRotationEuler);
				break;
            case State.KnockedOut:
                UpdateKnockedOutState(iDeltaTime, out cameraPosition, out cameraRotationEuler);
                break;
			default:
				throw new ArgumentOutOfRangeException();
		}
        
        // The pose is overwritten each frame. The shake is then applied in the camera's local
        // space with Translate, so it does not build up across frames.
        camera.transform.position = cameraPosition;
        camera.transform.eulerAngles = cameraRotationEuler;

        var cameraShakeOffset = UpdateCameraShake(iDeltaTime);
        camera.transform.Translate(cameraShakeOffset);
	}
	#endregion
	
	#region [Private State Methods]
	/// <summary>
	/// Fog colour and distances are interpolated from the "Menu Enviroment" set to the active
	/// tileset by the curve sampled at transition progress; for example, 2.5 s into a 5 s clip
	/// samples the curve at 0.5.
	/// </summary>
	private void UpdateMenuRunFogAnimation(float iDeltaTime)
	{
		TileCatalog catalog = Database.Tiles.catalog;
		SetData menuData = catalog.sets["Menu Enviroment"].data;
		SetData runData = catalog.sets[CommonObjects.pathController.activeTileset].data;
		float delta = mMenuTransitionAnimationTime / mTransitionAnimationDuration;
		float animationMultiplyer = MenuRunFogBlendAnimation.Evaluate(delta);
		
		camera.backgroundColor = Color.Lerp(menuData.fogColor, runData.fogColor, animationMultiplyer);
		RenderSettings.fogColor = Color.Lerp(menuData.fogColor, runData.fogColor, animationMultiplyer);
		RenderSettings.fogStartDistance = Mathf.Lerp(menuData.fogStart, runData.fogStart, animationMultiplyer);
		RenderSettings.fogEndDistance = Mathf.Lerp(menuData.fogEnd, runData.fogEnd, animationMultiplyer);
	}
	
	private void UpdateMenuState(float iDeltaTime, out Vector3 outPosition, out Vector3 outRotation)
	{
		UpdateMenuTransformPoint(iDeltaTime, out outPosition, out outRotation);
	}
	
	/// <summary>
	/// Example: with a 5 s clip and the 3 s offset, totalBlendTime is 2. At time 1 the delta is 0,
	/// at 3.5 it is (3.5 - 2) / 3 = 0.5, and past 5 the delta is 1 and the state switches to Run.
	/// </summary>
	private void UpdateMenuRunBlendingState(float iDeltaTime, out Vector3 outPosition, out Vector3 outRotation)
	{
        // The clamp to 0.2 limits how far the clip time and the dive blend jump after a long
        // frame.
        var deltaTime = Mathf.Clamp(iDeltaTime, 0f, 0.2f);
		var totalBlendTime = mTransitionAnimationDuration - CameraMenuRunTransitionTimeOffset;
        
		float transitionDelta;
		
		// This test uses the clock from before this frame; UpdateMenuTransformPoint below advances
		// it.
		if (mMenuTransitionAnimationTime > mTransitionAnimationDuration)
		{
			transitionDelta = 1F;
			// The switch to Run happens mid-update. This frame still returns the fully blended
			// pose, and from the next frame Run uses the runner point alone.
			state = State.Run;
		}
		else if (mMenuTransitionAnimationTime > totalBlendTime) // Only take the offset in account
		{
			var localDelta = mMenuTransitionAnimationTime - totalBlendTime;
			var linearTransitionDelta = localDelta / CameraMenuRunTransitionTimeOffset;
			
			transitionDelta = linearTransitionDelta;
		}
		else
		{
			transitionDelta = 0f;
		}
		
		transitionDelta = Mathf.Clamp01(transitionDelta);

        Vector3 menuPointPosition;
        Vector3 menuPointRotation;
		UpdateMenuTransformPoint(deltaTime, out menuPointPosition, out menuPointRotation);
		
        Vector3 runnerPointPosition;
        Vector3 runnerPointRotation;
		UpdateRunnerTransformPoint(deltaTime, out runnerPointPosition, out runnerPointRotation);
				
		// LerpAngle on each Euler axis takes the shorter way round, so going from 350 to 10
		// degrees passes through 0 instead of through 180.
		Vector3 blendPosition = Vector3.Lerp(menuPointPosition, runnerPointPosition, transitionDelta);
		Vector3 blendRotation = new Vector3
		(
			Mathf.LerpAngle(menuPointRotation.x, runnerPointRotation.x, transitionDelta),
			Mathf.LerpAngle(menuPointRotation.y, runnerPointRotation.y, transitionDelta),
			Mathf.LerpAngle(menuPointRotation.z, runnerPointRotation.z, transitionDelta)
		);
		outPosition = blendPosition;
		outRotation = blendRotation;
	}
	
	private void UpdateRunState(float iDeltaTime, out Vector3 outPosition, out Vector3 outRotation)
	{
		UpdateRunnerTransformPoint(iDeltaTime, out outPosition, out outRotation);
	}

    /// <summary>
    /// Parameterless overload so the method can be subscribed to the capture event.
    /// </summary>
    public void AnimateCameraShake()
    {
        AnimateCameraShake(1f);
    }
	/// <summary>
	/// Restarts the shake at full power; UpdateCameraShake then decays it.
	/// </summary>
	public void AnimateCameraShake(float iPower = 1f)
	{
		mCameraShakePower = 1f;
	}

    /// <summary>
    /// Power decays by a lerp with t = deltaTime × 6, about 10% per frame at 60 fps, and below
    /// 0.001 this returns zero. Each frame picks a new random direction, which gives jitter rather
    /// than smooth motion.
    /// </summary>
    private Vector3 UpdateCameraShake(float iDeltaTime)
    {
        if (mCameraShakePower < 0.001f)
        {
            return Vector3.zero;
        }

        mCameraShakePower = Mathf.Lerp(mCameraShakePower, 0f, iDeltaTime * 6f);

        var shakeVector = new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-0.5f, 0.5f), 0f);

        return shakeVector * mCameraShakePower * CameraShakeFxMax;
    }

    /// <summary>
    /// The field of view is the preset value, plus up to 10 degrees from monster taps, plus up to 2
    /// in the menu. Example: preset 46, smoothed monster value 0.5 and full menu power give 46 + 5
    /// + 2 = 53.
    /// </summary>
    private void UpdateFov(float iDeltaTime)
    {
        if (state == State.Menu)
        {
            mMenuFovModifierPower = Mathf.Lerp(mMenuFovModifierPower, 1f, iDeltaTime * 6f);
        }
        else
        {
            mMenuFovModifierPower = Mathf.Lerp(mMenuFovModifierPower, 0f, iDeltaTime * 8f);
        }

        var menuFovModifierFOV = Mathf.Lerp(0f, MainMenuAdditionalFog, mMenuFovModifierPower);

        // The raw monster value decays toward 0 at rate 1 while the smoothed copy chases it at
        // rate 8, so a tap widens the view quickly and lets it settle slowly.
        mSmoothedMonsterFovModificator = Mathf.Lerp(mSmoothedMonsterFovModificator, mMonsterFovModificator, iDeltaTime * 8f);
        mMonsterFovModificator = Mathf.Lerp(mMonsterFovModificator, 0f, iDeltaTime * 1f);
        fieldOfView = mPresetFieldOfView + (mSmoothedMonsterFovModificator * MonsterFovMaxModification) + menuFovModifierFOV;
    }

    /// <summary>
    /// Each frame lerps from the current values with a growing t, so the approach speeds up and
    /// reaches the targets exactly when the time hits 1, after about 5 seconds.
    /// </summary>
    private void UpdateFogAnimation(float iDeltaTime)
    {
        if (!mAnimateFogChange)
        {
            return;
        }
		
        const float FogAnimationSpeed = 0.2f; // Blend time to make fog transitions less abrupt
		mFogChangeAnimationTime+= iDeltaTime * FogAnimationSpeed;
        if (mFogChangeAnimationTime > 1) // No Smooth here, otherwise trasition will be endless
        {
            mFogChangeAnimationTime = 1;
            mAnimateFogChange = false;
        }
        
		camera.backgroundColor = Color.Lerp(camera.backgroundColor, mTargetFogColor, mFogChangeAnimationTime);
		RenderSettings.fogColor = Color.Lerp(camera.backgroundColor, mTargetFogColor, mFogChangeAnimationTime);
		RenderSettings.fogStartDistance = Mathf.Lerp(RenderSettings.fogStartDistance, mTargetFogStart, mFogChangeAnimationTime);
		RenderSettings.fogEndDistance = Mathf.Lerp(RenderSettings.fogEndDistance, mTargetFogEnd, mFogChangeAnimationTime);
    }
	
	/// <summary>
	/// A null or empty name is ignored and an unknown name is logged. The fog end is clamped to
	/// 6..100 in both modes, while the fog start is used as given.
	/// </summary>
	public void SwitchFog(string iTileSetName, bool iAnimate = false)
	{
        if (String.IsNullOrEmpty(iTileSetName))
        {
            return;
        }
        
		TileCatalog catalog = Database.Tiles.catalog;
		
		if (!catalog.sets.ContainsKey(iTileSetName))
        {
            Debug.LogError("SceneCamera Unable to get SetData for " + iTileSetName + " : key is missing from dictionary.");
			return;
		}
		
		SetData data = catalog.sets[iTileSetName].data;
		if (!catalog.sets.ContainsKey(iTileSetName))
        {
            Debug.LogError("SceneCamera Unable to get SetData for " + iTileSetName + " : SetData is missing from Catalog.");
			return;
		}
		
		// An animated switch only stores targets for UpdateFogAnimation. The immediate path also
		// cancels any running animation, so that animation does not overwrite these values.
		if (iAnimate)
		{
            mAnimateFogChange = true;
			
            mFogChangeAnimationTime = 0;
            mTargetFogColor = data.fogColor;
            mTargetFogStart = data.fogStart;
            mTargetFogEnd = Mathf.Clamp(data.fogEnd, 6, 100.0F);
		}
		else
		{
            mAnimateFogChange = false;
            mCamera.backgroundColor = data.fogColor;
            RenderSettings.fogColor = data.fogColor;
            RenderSettings.fogStartDistance = data.fogStart;
            RenderSettings.fogEndDistance = Mathf.Clamp(data.fogEnd, 6, 100.0F);
		}
	}
	#endregion
	
	#region [Private Point Update]
	/// <summary>
	/// The transform point is moved to the runner pose, and the preset and dive offsets are blended
	/// in its local space, so the camera follows the runner's position and yaw.
	/// </summary>
	private void UpdateRunnerTransformPoint(float iDeltaTime, out Vector3 outPointPosition, out Vector3 outPointRotation)
	{
		if (enableCameraDive)
		{
			// The blend rises or falls at the preset speed per second; for example, a speed of 2
			// reaches full dive in 0.5 s.
			mDiveBlend += (iDeltaTime) * mDiveInBlendSpeed;
		}
		else
		{
			mDiveBlend -= (iDeltaTime) * mDiveOutBlendSpeed;
		}
		
		mDiveBlend = Mathf.Clamp01(mDiveBlend);
			
		float blend = mDiveAnimationCurve.Evaluate(mDiveBlend);
		
		mRunnerPointTransformer.transform.position = mRunnerPosition;
		mRunnerPointTransformer.transform.eulerAngles = mRunnerRotation;
		
		outPointPosition = mRunnerPointTransformer.TransformPoint(Vector3.Lerp(mPresetPosition, mDivePosition, blend));
		
		Quaternion presetRotation = Quaternion.Euler(mPresetRotation);
		Quaternion diveRotation = Quaternion.Euler(mDiveRotation);
		// A quaternion lerp avoids the wrap-around problems of blending Euler angles.
		Quaternion blendRotation = Quaternion.Lerp(presetRotation, diveRotation, blend);
	
		outPointRotation = (mRunnerPointTransformer.rotation * blendRotation).eulerAngles;
	}
	
	/// <summary>
	/// In Menu the bone is held at clip time 0; in other states the shared transition clock
	/// advances by real seconds.
	/// </summary>
	private void UpdateMenuTransformPoint(float iDeltaTime, out Vector3 outMenuPointPosition, out Vector3 outMenuPointRotation)
	{
	    float lAnimationTime;
	    if (state == State.Menu)
	    {
	        lAnimationTime = 0.0F;
	    }
	    else
	    {
	        const float MenuCameraAnimationSpeed = 1f;
	        mMenuTransitionAnimationTime += iDeltaTime * MenuCameraAnimationSpeed;
	        lAnimationTime = mMenuTransitionAnimationTime;
	    }
		SampleTransitionBone(lAnimationTime, out outMenuPointPosition, out outMenuPointRotation);
	}
	#endregion
	
	#region [Methods]
	/// <summary>
	/// Each loaded asset is cast to CameraPreset. An empty directory gives an empty array, which
	/// the constructor handles with the default setup.
	/// </summary>
	private CameraPreset[] LoadPresets()
	{
		UnityEngine.Object[] Presets = Resources.LoadAll(CameraPresetsLocation, typeof(CameraPreset));
        CameraPreset[] returnArray = Array.ConvertAll(Presets, item => (CameraPreset)item);
        return returnArray;
	}
	
	private GameObject CreateRoot()
	{
		GameObject root = new GameObject("Run Camera Root");
		return root;
	}
	
	/// <summary>
	/// Writes the camera's local pose directly. The dive speeds stay 0 here, so mDiveBlend never
	/// moves from 0.
	/// </summary>
	private void LoadDefaultCameraSetup()
	{
		mCamera.transform.localPosition = new Vector3(-2.3555f, 2, 0);
		mCamera.transform.localEulerAngles = new Vector3(22.00001f, 90, 0);
		mPresetFieldOfView = 46.0f;
		mCamera.fieldOfView = mPresetFieldOfView;
		mFieldOfView = mPresetFieldOfView;
		mDiveAnimationCurve = new AnimationCurve();
		
		mPresetName = "Default";
	}
	
	/// <summary>
	/// Only yaw is kept, so the camera follows the runner's heading but not its pitch or roll.
	/// </summary>
	public void UpdateRunnerPosition(Vector3 iPosition, float iAngle)
	{
		mRunnerPosition = iPosition;
		mRunnerRotation = new Vector3(0, iAngle, 0);
	}
	
	/// <summary>
	/// The camera is parented under the root and clears to a solid colour that fog switches later
	/// replace. It uses a perspective projection with a 46 degree default field of view.
	/// </summary>
	private Camera CreateCamera(GameObject iRoot)
	{	
		float FOV = 46.0F;
		float camDepth = 0.0F;

		var go = new GameObject();
        go.name = "Run Camera";
        
		Camera cam = go.AddComponent<Camera>();
		go.transform.parent = iRoot.transform;
		cam.clearFlags = CameraClearFlags.SolidColor;
		cam.backgroundColor = new Color32(174, 211, 255, 0);
		cam.orthographic = false;
		cam.cullingMask = 257;
		cam.fieldOfView = FOV;
		cam.farClipPlane = 1000;
        cam.nearClipPlane = 0.3f;
		cam.depth = camDepth;
		
		return cam;
	}	

	/// <summary>
	/// Instantiates the bone prefab under the root. Its Animation must hold a clip named "Take
	/// 001", whose length sets the transition duration.
	/// </summary>
	private void LoadTranstionBone(GameObject iRoot, out Animation outAnimation, out float outAnimationLength)
	{
		GameObject bone = UnityEngine.Object.Instantiate(Resources.Load("Various/CameraMenuRunBlendBone/CameraMenuRunBlendBone") as GameObject);
		bone.transform.parent = iRoot.transform;
		outAnimation = bone.GetComponent<Animation>();
		outAnimationLength = outAnimation["Take 001"].length;
	}

	/// <summary>
	/// Samples the clip at an exact time by enabling it at full weight, calling Sample, and then
	/// disabling it so it does not play on its own. The pose is read in world space from the bone's
	/// first child, which must exist.
	/// </summary>
	private void SampleTransitionBone(float iTime, out Vector3 outPosition, out Vector3 outRotation)
	{
		mMenuTransitionBoneAnimation["Take 001"].time = iTime;
		mMenuTransitionBoneAnimation["Take 001"].enabled = true;
		mMenuTransitionBoneAnimation["Take 001"].weight = 1;
		mMenuTransitionBoneAnimation.Sample();
		mMenuTransitionBoneAnimation["Take 001"].enabled = false;
		
		Transform pointOfFirstChild = mMenuTransitionBoneAnimation.transform.GetChild(0).transform;
		outPosition = pointOfFirstChild.position;
		outRotation = pointOfFirstChild.eulerAngles;
	}
    
    /// <summary>
    /// Entering Menu or MenuRunBlending restarts the transition clock. Entering KnockedOut when the
    /// preset disables it sets Run at once, which re-enters the setter; the knock-out timer is
    /// still reset afterwards.
    /// </summary>
    private void OnStateChange(State iState)
    {
		if (iState == State.Menu || iState == State.MenuRunBlending)
        {
			mMenuTransitionAnimationTime = 0.0F;
        }

        if (iState == State.KnockedOut)
        {
            if (!mEnableKnockedOutState)
            {
                state = State.Run;
            }

            mKnockOutStateTime = 0.0F;
        }
    }
	
	private Transform LoadTransformPoint(GameObject iRoot)
	{
		GameObject pointParent = new GameObject("Camera Transform Point");
		pointParent.transform.parent = iRoot.transform;
		
		return pointParent.transform;
	}

    /// <summary>
    /// Each tap adds 0.05, capped at 1, so 20 quick taps reach the full 10 degree widening before
    /// decay takes effect.
    /// </summary>
    private void AnimateMonsterTap()
    {
        mMonsterFovModificator = Mathf.Clamp01(mMonsterFovModificator + 0.05f);
    }
    #endregion
    
    #region [Enums]
    public enum State
	{
		None,
		Menu,
		MenuRunBlending,
		Run,
        KnockedOut
	}
	#endregion
}
