/*
 * Drives an animated trap whose pose comes from the runner's position rather than from elapsed
 * time. Awake makes sure a box collider and a debris component exist. Start then loads the prefab
 * for the selected type, finds its renderer and Animation, and takes the default clip's name and
 * length. Each ObsticleUpdate turns the runner's local x into a normalized clip position, and
 * SampleAnimation poses the model there without playing the clip. In the editor outside play mode,
 * Update previews the pose at syncTime, and breaking hides the main part, plays sound and spawns
 * debris and particles.
 */
using System;
using UnityEngine;

public class SynchronizedObstacle : Obstacle
{
    public enum ObstacleType
    {
        SwingAxe = 0,
        SwingLog,
        SatansWheel,
        TypeCount
    }

    /// <summary>
    /// Animation on the loaded prefab; Start or LoadObstacle fill it only while it is null, and
    /// turn playAutomatically off so the clip moves only through sampling.
    /// </summary>
    [SerializeField]
    private Animation mAnimator;

    [SerializeField]
    public string mActiveAnimationName;

    /// <summary>
    /// Normalized clip position (0 is the start, 1 the full mActiveAnimationTime) used when the
    /// runner's local x is zero, and the pose previewed in the editor.
    /// </summary>
    public float syncTime;
    
    /// <summary>
    /// Scales the runner's local x into an offset on the normalized clip position; see
    /// ObsticleUpdate.
    /// </summary>
    public float oscillationMulty;

    public bool axeSwingDirection;

    /// <summary>
    /// Clip length in seconds, taken from the default clip; SampleAnimation multiplies it by a
    /// normalized value to get the sample time.
    /// </summary>
    [SerializeField]
    public float mActiveAnimationTime;

    /// <summary>
    /// Previous sample minus current sample from the last normal update; it is replayed on each
    /// update while the runner is knocked out.
    /// </summary>
    private float mLastAnimationStep = 0f;

    public ObstacleType mType = ObstacleType.SwingAxe;

    /// <summary>
    /// Backing field for the enabled override; it starts true, so a first enabled = true changes
    /// nothing.
    /// </summary>
    private bool mEnabled = true;

    private SkinnedMeshRenderer mRenderer;

    public GameObject mObstacleGO;

    /// <summary>
    /// Normalized value last passed to the animation; it is updated only when a clip name is set.
    /// </summary>
    private float mLastSampleValue = 0f;

    /// <summary>
    /// Returned unchanged by impact; the default is None.
    /// </summary>
    public Obstacle.ImpactType impactOverride = Obstacle.ImpactType.None;

    [SerializeField]
    public DebrisComponent mDebrisComponent;

    [SerializeField]
    public GameObject mMainPart;

    /// <summary>
    /// Runs before Start, so the LoadObstacle call in Start finds a debris component to use; an
    /// existing BoxCollider is reused before a new one is added.
    /// </summary>
    public void Awake()
    {
        if ( mCollider == null )
        {
            mCollider = gameObject.GetComponent<BoxCollider>();

            if ( mCollider == null )
            {
                mCollider = gameObject.AddComponent<BoxCollider>();
            }
        }

        if ( mDebrisComponent == null )
        {
            mDebrisComponent = new DebrisComponent(this);
        }
    }

    /// <summary>
    /// Each step fills only what is still unassigned, so references set in the scene are kept; the
    /// closing ObsticleUpdate(0) poses the model before the first frame.
    /// </summary>
    public void Start()
    {
        if (mObstacleGO == null)
        {
            mObstacleGO = LoadObstacle(type);
        }

        if (mRenderer == null)
        {
            mRenderer = mObstacleGO.GetComponentInChildren<SkinnedMeshRenderer>();
        }

        if ( mAnimator == null )
        {
            mAnimator = mObstacleGO.GetComponent<Animation>();
            // Stops the clip from playing on its own so that only SampleAnimation moves it.
            mAnimator.playAutomatically = false;

            if ( mAnimator.clip != null )
            {
                mActiveAnimationName = mAnimator.clip.name;
                mActiveAnimationTime = mAnimator.clip.length;
                mAnimator.clip.wrapMode = WrapMode.Once;
            }
            else
            {
                Debug.LogError("SynchronizedObstacle: Animator lacking AnimationClip!");
            }
        }
        ObsticleUpdate(0.0f);
    }

    public override bool enabled
    {
        get
        {
            return mEnabled;
        }

        // Returns early when the value is unchanged, so repeated calls toggle nothing; otherwise
        // the loaded instance, the collider and the main part, if found, all follow the new value.
        set
        {
            if (mEnabled == value)
            {
                return;
            }

            mObstacleGO.SetActive(value);
            mCollider.enabled = value;
            mEnabled = value;

            if (mMainPart != null)
            {
                mMainPart.SetActive(value);
            }

        }
    }

    public override Obstacle.ObstacleType genericType
    {
        get { return Obstacle.ObstacleType.Synchronized; }
    }

    public override Obstacle.ImpactType impact
    {
        get { return impactOverride; }
    }

    public override Mesh mesh
    {
        get { return null; }
    }

    public override Renderer obstacleRenderer
    {
        get { return mRenderer; }
    }

    /// <summary>
    /// Every type, and any other value, maps to Wood.
    /// </summary>
    public override CrushSoundGroup crushSoundGroup
    {
        get
        {
            switch (type)
            {
                case ObstacleType.SwingLog:
                case ObstacleType.SatansWheel:
                case ObstacleType.SwingAxe:
                    return Obstacle.CrushSoundGroup.Wood;
            }

            return Obstacle.CrushSoundGroup.Wood;

        }
    }

    /// <summary>
    /// Changing the type destroys the loaded instance and loads the new prefab; Destroy is deferred
    /// to the end of the frame in play mode, while edit mode needs DestroyImmediate.
    /// </summary>
    public ObstacleType type
    {
        get { return mType; }

        set
        {
            if (value == mType) { return; }

            mType = value;
            if (mObstacleGO != null)
            {
                if (Application.isPlaying)
                {
                    Debug.Log("Changing active obstacle types while in play. This should not happen.");
                    Destroy(mObstacleGO);
                }
                else
                {
                    DestroyImmediate(mObstacleGO);
                }
            }

            mObstacleGO = LoadObstacle(value);
        }
    }

    /// <summary>
    /// Declared new, this hides the base member, so calls inside this class such as
    /// AnimateObstacleBreaking use this mapping: stone debris for the axe, wood for the others.
    /// </summary>
    new private FxParticleWrapper.ParticleType particleType
    {
        get
        {
            switch (type)
            {
                case ObstacleType.SwingLog:
                case ObstacleType.SatansWheel:
                    return FxParticleWrapper.ParticleType.WoodDebris;
                case ObstacleType.SwingAxe:
                    return FxParticleWrapper.ParticleType.StoneDebris;
            }
            return FxParticleWrapper.ParticleType.WoodDebris;
        }
    }

    /// <summary>
    /// Maps the type to a Resources path, instantiates it as a child at the local origin, lets the
    /// debris component register its pieces and records the main part; TypeCount or any unlisted
    /// value throws ArgumentOutOfRangeException before anything loads.
    /// </summary>
    private GameObject LoadObstacle(ObstacleType iType)
    {
        string prefabPath = "";
        switch (iType)
        {
            case ObstacleType.SwingAxe:
                prefabPath = "Environment/Obstacles/Animated/Obstacles_AnimatedTrap_SwingAxe";
                break;

            case ObstacleType.SwingLog:
                prefabPath = "Environment/Obstacles/Animated/Obstacles_AnimatedTrap_SwingLog";
                break;

            case ObstacleType.SatansWheel:
                prefabPath = "Environment/Obstacles/Animated/Obstacles_AnimatedTrap_SatansWheel";
                break;

            default:
                throw new ArgumentOutOfRangeException("iType", iType, null);
        }

        var prefab = Resources.Load(prefabPath) as GameObject;
        var obstacleGO = Instantiate(prefab);

        obstacleGO.transform.parent = transform;
        obstacleGO.transform.localPosition = Vector3.zero;

        mDebrisComponent.mParentObstacle = this;
        mDebrisComponent.LoadDebris(obstacleGO);

        // The search includes inactive children and the root itself, and each match overwrites
        // mMainPart, so the last transform in hierarchy order whose name contains Main, in any
        // letter case, wins.
        Transform[] children = obstacleGO.transform.GetComponentsInChildren<Transform>(true);
        foreach ( Transform child in children )
        {
            if ( child.name.Contains("Main", StringComparison.OrdinalIgnoreCase) )
            {
                mMainPart = child.gameObject;
            }
        }

        // Animation setup runs here only when no animator is held yet, so Start's own setup then
        // finds it already filled.
        if (mAnimator == null)
        {
            mAnimator = obstacleGO.GetComponent<Animation>();
            mAnimator.playAutomatically = false;

            if ( mAnimator.clip != null )
            {
                mActiveAnimationName = mAnimator.clip.name;
                mActiveAnimationTime = mAnimator.clip.length;
                mAnimator.clip.wrapMode = WrapMode.Once;
            }
        }

        return obstacleGO;
    }

    /// <summary>
    /// Poses the model at iValue times the clip length by enabling the state at full weight,
    /// sampling once and disabling it again, so the pose holds without the clip advancing; for
    /// example, a 2 s clip with iValue 0.25 samples at 0.5 s, and with no clip name it returns
    /// without recording the value.
    /// </summary>
    private void SampleAnimation(float iValue)
    {
        if (string.IsNullOrEmpty(mActiveAnimationName))
        {
            return;
        }
        mLastSampleValue = iValue;
        float targetTime = mActiveAnimationTime * iValue;
        mAnimator [mActiveAnimationName].wrapMode = WrapMode.Once;
        mAnimator [mActiveAnimationName].time = targetTime;
        mAnimator [mActiveAnimationName].enabled = true;
        mAnimator [mActiveAnimationName].weight = 1;
        mAnimator.Sample ();
        mAnimator [mActiveAnimationName].enabled = false;
    }

    /// <summary>
    /// Runs only in the editor outside play mode, previewing the pose at syncTime; in play mode
    /// ObsticleUpdate drives the pose.
    /// </summary>
    public void Update()
    {
        if (!Application.isEditor || Application.isPlaying)
        {
            return;
        }

        SampleAnimation(syncTime);
    }

    /// <summary>
    /// iDeltaTime is not used, because the pose comes from the runner's position; debris updates on
    /// every call, even when no runner exists.
    /// </summary>
    public override void ObsticleUpdate(float iDeltaTime)
    {
        mDebrisComponent.Update();

        RoadRunner runner = CommonObjects.runnerController;
        if (runner == null)
        {
            return;
        }

        // While knocked out, the trap keeps stepping by the last change without recomputing it:
        // with a step of -0.1 and a last sample of 0.7, it samples 0.8, then 0.9.
        if (runner.knockedOut)
        {
            SampleAnimation( mLastSampleValue - mLastAnimationStep );
            return;
        }

        // sampleValue works out to syncTime plus local x times oscillationMulty, so syncTime 0.5,
        // multiplier 0.1 and local x 2 give 0.7.
        var railPos = transform.InverseTransformPoint(runner.railPosition);
        var directionMult = (-railPos.x * oscillationMulty);
        var sampleValue = syncTime - directionMult;
        // Stored as previous minus new, so subtracting it again continues in the same direction.
        mLastAnimationStep = mLastSampleValue - sampleValue;

        SampleAnimation( sampleValue );
    }

    /// <summary>
    /// Only DestroyedCollider breaks the trap; any other response is ignored here.
    /// </summary>
    public override void OnCollidedByRunner(Obstacle.CollisionRespounce iResponse, Collision iCollision)
    {
        if (iResponse == Obstacle.CollisionRespounce.DestroyedCollider)
        {
            AnimateObstacleBreaking();
        }
    }

    /// <summary>
    /// Disables the collider and hides the main part, plays the break sound for the crush group,
    /// starts debris breaking and spawns particles.
    /// </summary>
    public override void AnimateObstacleBreaking()
    {
        mCollider.enabled = false;
        if ( mMainPart != null )
        {
            mMainPart.SetActive(false);
        }

        SoundSystem.PlayAudioClipGroup("Enviroment_ObstacleBreak", crushSoundGroup.ToString(), 1.0f);

        mDebrisComponent.ProcessObstacleBreaking(0.1f);

        // Particles spawn one unit along the trap's local x from the runner's avatar, so local (0,
        // 0, 5) becomes (1, 0, 5) before conversion back to world space, and they are rotated by a
        // fixed offset from the trap's angles.
        var particleRot = transform.eulerAngles + new Vector3(-40.0f, 90.0f, 0.0f);
        var runnerLocalPos = transform.InverseTransformPoint(CommonObjects.runnerController.avatarPosition);
        var particlePos = transform.TransformPoint(runnerLocalPos + new Vector3(1.0f, 0.0f, 0.0f));
        CommonObjects.fxManager.SpawnParticle(particleType, particlePos, particleRot, null);
    }

    /// <summary>
    /// Re-enables the obstacle and resets its debris; enabled toggles objects only when the value
    /// actually changes.
    /// </summary>
    public override void onPathPlacement()
    {
        enabled = true;
        mDebrisComponent.Reset();
    }

    /// <summary>
    /// Disables the obstacle and resets its debris.
    /// </summary>
    public override void onRelease()
    {
        enabled = false;
        mDebrisComponent.Reset();
    }
}
