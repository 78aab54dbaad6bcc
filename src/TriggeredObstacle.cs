/*
 * Drives a trap that plays its animation once when triggered: by a runner collision, by the
 * runner's avatar coming within triggerDistance, or, when mTriggeredByCatch is set, by catchRunner
 * being inside a narrow local x band. Start loads the prefab for the type, finds its renderer and
 * Animation, aligns the instance with this object and calls Reset, which poses the clip at its
 * first frame. mTriggered latches after the first trigger, so the clip plays once until Reset
 * clears it again on placement or release. Breaking disables the collider, hides the main part,
 * and plays sound, debris and particles.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class TriggeredObstacle : Obstacle
{
    public enum ObstacleType
    {
        SRTrap = 0,
        Press,
        Thorns,
        Thorns2,
        Door,
        TypeCount
    }

    public enum TriggerType
    {
        OnCollision = 0,
        Distance,
        TypeCount
    }

    [SerializeField]
    private Animation mAnimator;

    /// <summary>
    /// When set, ObsticleUpdate also triggers once CheckIgorCollision returns true.
    /// </summary>
    [SerializeField]
    public bool mTriggeredByCatch = false;

    /// <summary>
    /// Selects the automatic trigger only; collisions trigger in OnCollidedByRunner whatever this
    /// is set to.
    /// </summary>
    public TriggerType mTriggerType;

    /// <summary>
    /// Compared against squared distance, so a value of 4 triggers within 2 units, and 0 triggers
    /// only at distance zero.
    /// </summary>
    public float triggerDistance = 0.0f;

    public ObstacleType mType = ObstacleType.SRTrap;

    public Obstacle.ImpactType impactOverride = Obstacle.ImpactType.None;

    /// <summary>
    /// Latch set by OnTrigger and cleared only by Reset; it blocks repeated triggers.
    /// </summary>
    private bool mTriggered = false;

    private SkinnedMeshRenderer mRenderer;

    private bool mEnabled = true;

    public GameObject mObstacleGO;

    [SerializeField]
    public DebrisComponent mDebrisComponent;

    [SerializeField]
    public GameObject mMainPart;

    public override bool enabled
    {
        get
        {
            return mEnabled;
        }

        // Only the collider and the loaded instance follow the value, while the main part is
        // reactivated by Reset instead; an unchanged value returns early.
        set
        {
            if(mEnabled == value)
            {
                return;
            }

            mCollider.enabled = value;
            mObstacleGO.SetActive(value);
            mEnabled = value;
        }
    }

    /// <summary>
    /// Door has no crush sound; every other type maps to Wood.
    /// </summary>
    public override Obstacle.CrushSoundGroup crushSoundGroup
    {
        get
        {
            switch (type)
            {
                case ObstacleType.Door:
                    return Obstacle.CrushSoundGroup.None;

                case ObstacleType.SRTrap:
                case ObstacleType.Press:
                case ObstacleType.Thorns:
                case ObstacleType.Thorns2:
                default:
                    return Obstacle.CrushSoundGroup.Wood;
            }


        }
    }

    /// <summary>
    /// Changing the type destroys the loaded instance, deferred in play mode and immediate in edit
    /// mode, and then loads the new prefab.
    /// </summary>
    public ObstacleType type
    {
        get
        {
            return mType;
        }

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
    /// Hides the base member: Door and Press have their own clips, and every other type uses
    /// trap-sound.
    /// </summary>
    new private string onTriggerSound
    {
        get
        {
            switch (type)
            {
                case ObstacleType.Door:
                    return "fx-door-open1";
                
                case ObstacleType.Press:
                    return "impacts-fall1";

                case ObstacleType.SRTrap:
                default:
                    return "trap-sound";
            }
        }
    }

    /// <summary>
    /// Hides the base member: the thorn types give wood debris, Press and SRTrap give stone, and
    /// Door falls through to wood.
    /// </summary>
    new private FxParticleWrapper.ParticleType particleType
    {
        get
        {
            switch (type)
            {
                case ObstacleType.Thorns:
                case ObstacleType.Thorns2:
                    return FxParticleWrapper.ParticleType.WoodDebris;

                case ObstacleType.Press:
                case ObstacleType.SRTrap:
                    return FxParticleWrapper.ParticleType.StoneDebris;
            }
            return FxParticleWrapper.ParticleType.WoodDebris;
        }
    }

    /// <summary>
    /// Makes sure the collider and debris component exist before Start's LoadObstacle uses the
    /// debris component; the closing ObsticleUpdate(0) updates debris and, in play mode, runs the
    /// trigger checks once.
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

        if ( mAnimator == null && mObstacleGO != null )
        {
            // If mObstacleGO is not assigned in the scene yet, Start loads it and sets up the
            // animation, as LoadObstacle runs only later in Start.
            mAnimator = mObstacleGO.GetComponent<Animation>();
            // Keeps the clip from starting on activation; OnTrigger plays it.
            mAnimator.playAutomatically = false;
        }

        ObsticleUpdate(0.0f);
    }

    /// <summary>
    /// Order matters here: the instance must exist before the renderer and animator are looked up,
    /// and Reset runs last so the loaded clip is posed at its first frame.
    /// </summary>
    public void Start()
    {
        if(mObstacleGO == null)
        {
            mObstacleGO = LoadObstacle(type);
        }

        if ( mRenderer == null )
        {
            mRenderer = mObstacleGO.GetComponentInChildren<SkinnedMeshRenderer>();
        }

        if ( mAnimator == null )
        {
            mAnimator = mObstacleGO.GetComponent<Animation>();
            mAnimator.playAutomatically = false;
        }

        // Copies this object's world position and rotation onto the loaded instance.
        UpdateObsticlePosition();

        // Outside play mode this update, including its debris update, is skipped.
        if (Application.isPlaying)
        {
            ObsticleUpdate(0.0f);
        }

        Reset();
    }

    public override Obstacle.ObstacleType genericType
    {
        get { return Obstacle.ObstacleType.TriggeredObstacle; }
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
    /// iDeltaTime is not used; each call updates debris and then, in play mode only and while
    /// untriggered, checks the distance and catch conditions.
    /// </summary>
    public override void ObsticleUpdate(float iDeltaTime)
    {
        mDebrisComponent.Update();

        if (!Application.isPlaying) { return; }

        if(mTriggerType == TriggerType.Distance && !mTriggered && CommonObjects.runnerController != null)
        {
            // Squared distance avoids a square root, and triggerDistance is read in the same
            // squared units.
            var distSq = (CommonObjects.runnerController.avatarPosition - transform.position).sqrMagnitude;
            if (distSq <= triggerDistance)
            {
                OnTrigger();
            }
        }

        if (mTriggeredByCatch && !mTriggered && CheckIgorCollision())
        {
            OnTrigger();
        }
    }

    /// <summary>
    /// Any collision triggers the trap first if it has not yet fired; the response then decides
    /// whether the collider is only disabled or the trap breaks.
    /// </summary>
    public override void OnCollidedByRunner(Obstacle.CollisionRespounce iResponse, Collision iCollision)
    {
        if (!mTriggered)
        {
            OnTrigger();
        }

        if (iResponse == Obstacle.CollisionRespounce.DisableCollisions)
        {
            mCollider.enabled = false;
        }

        if (iResponse == Obstacle.CollisionRespounce.DestroyedCollider)
        {
            AnimateObstacleBreaking();
        }
    }

    /// <summary>
    /// Door's crush group None skips the break sound, while debris, particles and hiding the main
    /// part happen for every type.
    /// </summary>
    public override void AnimateObstacleBreaking()
    {
        mCollider.enabled = false;

        if ( mMainPart != null )
        {
            mMainPart.SetActive(false);
        }

        Obstacle.CrushSoundGroup crushType = crushSoundGroup;
        if (crushType != CrushSoundGroup.None)
        {
            SoundSystem.PlayAudioClipGroup("Enviroment_ObstacleBreak", crushSoundGroup.ToString(), 1.0f);
        }

        mDebrisComponent.ProcessObstacleBreaking(0.1f);

        // The particle position is the runner's avatar moved one unit along the trap's local x, so
        // local (0, 0, 5) becomes (1, 0, 5) before conversion back to world space.
        var particleRot = transform.eulerAngles + new Vector3( -40.0f, 90.0f, 0.0f );
        var runnerLocalPos = transform.InverseTransformPoint(CommonObjects.runnerController.avatarPosition);
        var particlePos = transform.TransformPoint( runnerLocalPos + new Vector3( 1.0f, 0.0f, 0.0f ) );
        CommonObjects.fxManager.SpawnParticle(particleType, particlePos, particleRot, null);
    }

    /// <summary>
    /// Re-enables the obstacle and restores the untriggered, unbroken state.
    /// </summary>
    public override void onPathPlacement()
    {
        enabled = true;
        Reset();
    }

    /// <summary>
    /// Disables the obstacle and restores the first-frame pose, debris and main part.
    /// </summary>
    public override void onRelease()
    {
        enabled = false;
        Reset();
    }

    /// <summary>
    /// Returns early when nothing is loaded yet.
    /// </summary>
    private void UpdateObsticlePosition()
    {
        if(mObstacleGO == null)
        {
            return;
        }
        mObstacleGO.transform.position = transform.position;
        mObstacleGO.transform.eulerAngles = transform.eulerAngles;
    }

    /// <summary>
    /// Maps the type to a Resources path, instantiates it as a child at the local origin, lets the
    /// debris component register its pieces and records the main part; TypeCount or any unlisted
    /// value throws ArgumentOutOfRangeException.
    /// </summary>
    private GameObject LoadObstacle(ObstacleType iType)
    {
        string prefabPath = "";
        switch (iType)
        {
            case ObstacleType.SRTrap:
                prefabPath = "Environment/Obstacles/Animated/Obstacles_AnimatedTrap_SRTest";
                break;

            case ObstacleType.Press:
                prefabPath = "Environment/Obstacles/Animated/Obstacles_AnimatedTrap_Press";
                break;

            case ObstacleType.Thorns:
                prefabPath = "Environment/Obstacles/Animated/Obstacles_AnimatedTrap_Thorns";
                break;

            case ObstacleType.Thorns2:
                prefabPath = "Environment/Obstacles/Animated/Obstacles_AnimatedTrap_thorns_02";
                break;

            case ObstacleType.Door:
                prefabPath = "Environment/Obstacles/Animated/Obstacles_AnimatedTrap_Door";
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

        // The search includes inactive children and the root, and the last name containing Main
        // wins; the match here is case-sensitive.
        Transform[] children = obstacleGO.transform.GetComponentsInChildren<Transform>(true);
        foreach ( Transform child in children )
        {
            if ( child.name.Contains("Main") )
            {
                mMainPart = child.gameObject;
            }
        }

        // Animation setup runs here only when no animator is held yet.
        if (mAnimator == null)
        {
            mAnimator = obstacleGO.GetComponent<Animation>();
            mAnimator.playAutomatically = false;
        }

        return obstacleGO;
    }
    
    /// <summary>
    /// Setting mTriggered first stops the per-update checks from calling again, and Rewind before
    /// Play restarts the clip from its first frame.
    /// </summary>
    private void OnTrigger()
    {
        mTriggered = true;
        mAnimator.Rewind();
        mAnimator.Play();

        string sound = onTriggerSound;
        if (sound != null)
        {
            SoundSystem.PlayAudioClip(onTriggerSound, 1.0f);
        }
    }

    /// <summary>
    /// Stops the clip and samples the default clip at time 0 with the state briefly enabled, so the
    /// trap shows its untriggered pose without playing; it then resets debris and reactivates the
    /// main part.
    /// </summary>
    private void Reset()
    {
        mTriggered = false;
        if(mAnimator != null)
        {
            mAnimator.Stop();
            string animPlayer = mAnimator.clip.name;
            mAnimator[animPlayer].time = 0;
            mAnimator[animPlayer].enabled = true;
            mAnimator[animPlayer].weight = 1;
            mAnimator.Sample();
            mAnimator[animPlayer].enabled = false;
        }

        mDebrisComponent.Reset();

        if (mMainPart != null)
        {
            mMainPart.SetActive(true);
        }
    }

    /// <summary>
    /// Returns true when catchRunner's rail position, in this object's local space, has x strictly
    /// between -0.4 and 0.3: x 0 gives true, while x 0.3 or -0.4 give false.
    /// </summary>
    private bool CheckIgorCollision()
    {
        CatchRunner runner = CommonObjects.catchRunner;
        var railPos = transform.InverseTransformPoint(runner.railPosition).x;
        bool isFarFromRunner = railPos > -0.4f;
        if (railPos < 0.3f && isFarFromRunner)
        {
            return true;
        }
        return false;
    }
}
