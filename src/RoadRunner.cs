/*
 * Moves one runner along the rails handed out by a RoadBuilder. Each Update runs the behaviour
 * state, advances the distance along the active tile's Bezier rail, applies lane side-stepping,
 * jumping and sliding, and then places the avatar, camera and shadows from the resulting rail
 * position. Input methods only record intentions, such as a lane target, a turn intention or a
 * queued jump or slide, and the per-frame updates act on them later. Physics collisions come back
 * through a RigidbodyController callback and are judged by a CollisionLogicComponent, whose result
 * changes speed, inertia, knock-out and death. Monster mode is handled by a MonsterComponent that
 * swaps the visible avatar through a callback, and death, obstacle destruction and tile broadcast
 * triggers are reported through events.
 */
using System;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public class RoadRunner
{
    /// <summary>
    /// Raised on each transition into Dead, whether that comes from a knock-out timeout, from Kill
    /// or from a collision result that forces instant death.
    /// </summary>
    public delegate void RunnerDiedHendler();
    public event RunnerDiedHendler runnerDied;

    /// <summary>
    /// Raised with the trigger id of the first BroadcastTrigger instruction on a newly entered
    /// tile, when such an instruction exists and a handler is attached.
    /// </summary>
    public delegate void BroadcastTriggerHandler(int Id);
    public event BroadcastTriggerHandler broadcastTrigger;

    /// <summary>
    /// Raised after a collision result reports that the obstacle was destroyed, right after the
    /// obstacle itself has been told about the hit.
    /// </summary>
    public event Action obstacleDestroyed;

    /// <summary>
    /// Chosen from the profile's control option through controlType. It decides whether left and
    /// right actions request junction turns or change lanes.
    /// </summary>
    private enum Controls
    {
        Accelerometer          = 0,
        Swipe                  = 1
    }

    public enum BehaviourState
    {
        None                   = 0,
        MenuIdle               = 1,
        Running                = 2,
        Dead                   = 3,
        StateCount             = 4
    }

    public enum SideStepOverride
    {
        None                   = 0,
        Left                   = 1,
        Right				   = 2,
        Center			       = 3
    }

    public enum RailMovementState
    {
        Running                = 0,   //  Regular running behaviour.
        Stopped                = 1,   //  Runner is stopped and unable to move.
        ImpactInertiaBack      = 2,   //  Runner is moving back from the impact point.
        ImpactInertiaFront     = 3,   //  Runner is moving forward from the impact point.           
        StateCount             = 4,
        None                   = 0
    }

    /// <summary>
    /// OnGround pins the rigidbody to rail height and zeroes its velocity every frame. Jumping
    /// keeps the rigidbody's own height until it lands. KnockOutFalling is never checked for
    /// landing, and it makes the ground shadow use a fixed alpha input.
    /// </summary>
    private enum GravityState
    {
        OnGround               = 0,
        Jumping                = 1,
        KnockOutFalling        = 2
    }

    /// <summary>
    /// Only Jump and Slide are replayed from the queue. Queued turns are logged and dropped, and
    /// any other value is just cleared.
    /// </summary>
    public enum MovementAction
    {
        None                   = 0,
        Jump                   = 1,
        Slide                  = 2,
        MonsterTransform       = 3,
        TurnLeft               = 4,
        TurnRight              = 5,
    }


    public const float RoadWidth                                = 0.43f;      //  Half of the road width.
    public const float InitialSpeed                             = 5.5f;       //  Standard cruise speed.
    public const float SlowStartSpeed                           = 0.20f;      //  Slower speed for special cases.
    private const float KnockOutTimeBeforeDeath                 = 2f;         //  Time delay after a KO before the runner is considered dead.
    /// <summary>
    /// Compared against a squared distance, so 16 allows a turn request within 4 units of the turn
    /// point.
    /// </summary>
    private const float TurnProximitySqrDistanceMax             = 16f;        //  Max distance to a turn point where turn instruction is acceptable.
    private const float JumpVelocity                            = 5.85f;      //  Initial upward velocity of a jump.
    private const float SlidingRepeatMinimumTime                = 0.7f;       //  Minimum time before a new slide can start.
    /// <summary>
    /// The repeat limit is 0.7 s and a slide lasts 0.8 s, so a queued slide can start a new one
    /// before the current slide ends.
    /// </summary>
    private const float SlidingTime                             = 0.8f;       //  Duration of a slide.
    private const float ObstacleDestroyDistanceOnMutation       = 35f;        //  Obstacles within this distance get destroyed when the runner leaves monster mode.

    /// <summary>
    /// Not assigned in this class, so it has to be set on the public field before StartRun, whose
    /// GetNextRail call queries it.
    /// </summary>
    public RoadBuilder  mPathController;
    public readonly     MonsterComponent        mMonsterComponent;
    private readonly    CollisionLogicComponent mCollisionLogicComponent;
    private readonly    SceneCamera             mSceneCamera;
    private readonly    RigidbodyController     mRigidbody;

    private             MonsterAvatar           mMonsterAvatar;
    private             CharacterAvatar         mCharacterAvatar;
    private             SessionStats            mActiveSessionStats;
    /// <summary>
    /// The character or monster avatar that is currently shown. mCharacterAvatar and mMonsterAvatar
    /// keep both, so SetMonsterAvatar can switch between them.
    /// </summary>
    private             CharacterAvatar         mAvatar;

    private             BehaviourState          mBehaviourState;
    private             RailMovementState       mRailMovementState;
    private             GravityState            mGravityState;

    private             AvatarShadow            mShadow;

    //  Locomotion
    private             RoadBuilder.RailTurn    mTurnIntension;
    /// <summary>
    /// Forward speed in units per second, before the slide and monster multipliers. Write it
    /// through the speed property so the avatar run animation and footstep pitch follow.
    /// </summary>
    private             float                   mSpeed;
    /// <summary>
    /// Lane target in Swipe mode: Left maps to +RoadWidth, Right to -RoadWidth, and Center and None
    /// to the middle. Collision results can also write it.
    /// </summary>
    private             SideStepOverride        mSwipeSideStepOverride;
    private             float                   mSideStepOverrideHold;
    private             Action                  mSideStepOverrideFinalizationAction;
    private             float                   mSideStepAccelerometerInput;
    /// <summary>
    /// Current sideways offset, applied along the runner's local z axis after the yaw rotation. It
    /// eases toward the lane target each frame.
    /// </summary>
    private             float                   mSideStepPosition;
    /// <summary>
    /// World point on the active rail at mActiveTileLength, before the side step and jump height
    /// are added.
    /// </summary>
    private             Vector3                 mRailPosition;
    private             float                   mRailAngle;
    /// <summary>
    /// Index of the active tile in the RoadBuilder sequence. It starts at -1 so that the first
    /// GetNextRail requests index 0.
    /// </summary>
    private             int                     mActiveTileIndex = -1;
    private             Tile                    mActiveTile;
    private             BezierCurve             mActiveRail;
    /// <summary>
    /// Distance travelled along the active rail. It is compared with the rail's mLength to detect
    /// moving past either end.
    /// </summary>
    private             float                   mActiveTileLength;
    private             AnimationCurve          mSideStepSmoothCurve;
    private             AnimationCurve          mSlideSpeedIncreaseCurve;
    private             AnimationCurve          mSpeedIncreaseConfig;

    private             AnimationCurve          MenuRunPositionBlendAnimation;
    private             AnimationCurve          mSpeedToFootStepsPitch;

    
    private             Vector3                 mRigidbodyVelocityBeforeLanding;
    private             float                   mLastLandingTime;

    private             float                   mTargetAvatarScale;
    private             PickUpManager           mPickUpManager;

    private             SessionConfig           mActiveSessionConfig;

    private             bool                    mKnockedOut;
    /// <summary>
    /// Speed of the sliding after an impact. It decays every frame, and the inertia state ends once
    /// it drops below 0.02.
    /// </summary>
    private             float                   mImpactInertia;
    private             float                   mTimeSinceKnockedOut;
    /// <summary>
    /// Holds at most one pending action, replayed on landing or when the slide cooldown expires. A
    /// newer request overwrites an older one.
    /// </summary>
    private             MovementAction          mQueuedMovementAction;
    private             bool                    mSliding;
    private             float                   mSlideStartTime;
    private             float                   mSlideSpeedIncreaseCurveMaxTime;
    private             float                   mJumpStartTime;
    private             bool                    mInTileShadow;
    private             float                   mInTileShadowValue;

    public              bool                    mDebugAutoTurn;
    public              bool                    mDebugUnkillable;

    //  Shield Boost
    private             bool                    mShieldBoostActive;
    private             float                   mShieldBoostTimer;

    //  Character
    private             string                  mCharacterAvatarName;
    private             string                  mMonsterAvatarName;

    //  Onboarding
    private             bool                    mBlendRailPositionWithMenuPosition;
    private             float                   mBlendRailPositionWithMenuPositionTime;

    //  FX
    private             FxShieldBoost           mShieldActiveFx;

    //  Sounds
    private             SoundLooperSource       mFootstepsLoopCharacter;
    private             SoundLooperSource       mFootstepsLoopMonster;
    private             float                   mFootstepsPitch;

    /// <summary>
    /// Number of obstacle hits that the protection abilities can still absorb. StartRun sets it to
    /// 3, 2 or 0, and each collision result that asks for it spends one.
    /// </summary>
    private             int                     mObstacleProtectionCharge;

    /// <summary>
    /// While set, a landing reflects the vertical velocity into a bounce and the inertia slows down
    /// more gently.
    /// </summary>
    private             bool                    mBouncing;


    /*
    //  ------------------------------------------------------------
    //  Construction
    */
    //  -------------------------------------------------------------------------------------------
    public RoadRunner(SceneCamera iSceneCamera)
    {
        mSceneCamera                        = iSceneCamera;

        // The avatar name setters run before mRigidbody and mMonsterComponent exist.
        // SetActiveAvatar's UpdateAvatarMovement call and isInMonsterMode both handle those nulls
        // during this step.
        characterAvatar                     = ProfileManager.profile.activeCharacterAvatar;
        monsterAvatar				        = ProfileManager.profile.activeMonsterAvatar;
        // Both avatars start with rendering off, and the character is then made the active avatar.
        mCharacterAvatar.renderingEnable    = false;
        mMonsterAvatar.renderingEnable      = false;

        SetActiveAvatar(mCharacterAvatar);

        // ProcessCollision is handed to the rigidbody controller as its collision callback.
        mRigidbody                          = RigidbodyController.Create(ProcessCollision);
        mShadow                             = AvatarShadow.Create();

        // SetMonsterAvatar is passed in as the callback the monster component uses to switch
        // between the character and monster avatars.
        mMonsterComponent                   = new MonsterComponent(this, SetMonsterAvatar);
        mCollisionLogicComponent            = new CollisionLogicComponent();

        mFootstepsLoopCharacter             = SoundSystem.CreateSoundLoop("CharacterFX_Footsteps", SoundLooperSource.Type.Sfx);
        mFootstepsLoopCharacter.volume      = 0.38f;

        mFootstepsLoopMonster               = SoundSystem.CreateSoundLoop("MonsterFX_Footsteps", SoundLooperSource.Type.Sfx);
        mFootstepsLoopMonster.volume        = 0.38f;

        // Leaving monster mode clears obstacles within ObstacleDestroyDistanceOnMutation of the
        // rail position. Entering monster mode does nothing here.
        mMonsterComponent.OnMonsterModeChange += (iTransformInToMonster) =>
        {
            if (!iTransformInToMonster)
            {
                DestroyObstaclesInProximity();
            }
        };

        // The speed setter evaluates the footstep pitch curve loaded here on every real change, so
        // the curves have to be loaded before a run starts.
        LoadCurveConfigs();
    }



    /*
    //  ------------------------------------------------------------
    //  Accessors
    */
    //  -------------------------------------------------------------------------------------------
    public CharacterAvatar avatar
    {
        get
        {
            return mAvatar; 
        }
    }


    //  -------------------------------------------------------------------------------------------
    public MonsterAvatar monster
    {
        get
        {
            return mMonsterAvatar;
        }
    }


    //  -------------------------------------------------------------------------------------------
    public string characterAvatar
    {
        get
        {
            return mCharacterAvatarName;
        }
        set
        {
            // Setting the same name again does nothing. An unknown name falls back to the avatar
            // named "Drake", and that fallback name is the one written to the profile.
            if (value != null && value.Equals(mCharacterAvatarName))
            {
                return;
            }
            
            mCharacterAvatarName = value;
            CharacterAvatar lAvatar = Database.Characters.GetAvatar(value);
            if (lAvatar != null)
            {
                if (mCharacterAvatar != null)
                {
                    // The old avatar is destroyed before the reference is replaced.
                    mCharacterAvatar.Destroy();
                    mCharacterAvatar = null;
                }

                mCharacterAvatar = lAvatar;
            }
            else
            {
                mCharacterAvatar = Database.Characters.GetAvatar("Drake");
                mCharacterAvatarName = "Drake";
            }

            ProfileManager.profile.activeCharacterAvatar = mCharacterAvatarName;
            // Re-applies enable state, scale, run animation and run speed to the new character
            // avatar through SetActiveAvatar.
            SetActiveAvatar(mCharacterAvatar);
        }
    }


    //  -------------------------------------------------------------------------------------------
    public string monsterAvatar
    {
        get
        {
            return mMonsterAvatarName;
        }

        set
        {
            // Works like the character setter, but the fallback is "Mutant_01" and the avatar is
            // not activated. It only renders when monster mode is already on.
            if (value != null && value.Equals(mMonsterAvatarName))
            {
                return;
            }

            mMonsterAvatarName      = value;
            MonsterAvatar lAvatar   = Database.Characters.GetAvatar(value) as MonsterAvatar;
            if (lAvatar != null)
            {
                if (mMonsterAvatar != null)
                {
                    mMonsterAvatar.Destroy();
                    mMonsterAvatar = null;
                }

                mMonsterAvatar = lAvatar;
            }
            else
            {
                mMonsterAvatar = Database.Characters.GetAvatar("Mutant_01") as MonsterAvatar;
                mMonsterAvatarName = "Mutant_01";
            }

            mMonsterAvatar.renderingEnable = isInMonsterMode;
            ProfileManager.profile.activeMonsterAvatar = mMonsterAvatarName;
        }
    }


    //  -------------------------------------------------------------------------------------------
    public float tileLength
    {
        get
        {
            return mActiveTileLength;
        }
    }


    //  -------------------------------------------------------------------------------------------
    public int tileIndex
    {
        get
        {
            return mActiveTileIndex;
        }
    }


    //  -------------------------------------------------------------------------------------------
    public BezierCurve activeRail
    {
        get
        {
            return mActiveRail;
        }
    }


    //  -------------------------------------------------------------------------------------------
    public BehaviourState behaviourState
    {
        get
        {
            return mBehaviourState;
        }
        set
        {
            if (mBehaviourState == value)
            {
                return;
            }

            mBehaviourState = value;
            OnBehaviourStateChange(mBehaviourState);
        }
    }


    //  -------------------------------------------------------------------------------------------
    public Vector3 avatarPosition
    {
        get
        {
            return mAvatar.transform.position;
        }
    }

    public Vector3 railPosition
    {
        get
        {
            return mRailPosition;
        }
    }

    public bool knockedOut
    {
        get
        {
            return mKnockedOut;
        }
    }


    //  -------------------------------------------------------------------------------------------
    public bool isInMonsterMode
    {
        get
        {
            if (mMonsterComponent == null)
            {
                return false;
            }

            return mMonsterComponent.isInMonsterMode;
        }
    }


    //  -------------------------------------------------------------------------------------------
    public bool isJumping
    {
        get
        {
            return mGravityState == GravityState.Jumping;
        }
    }


    //  -------------------------------------------------------------------------------------------
    public bool isSliding
    {
        get
        {
            return mSliding;
        }
    }


    //  -------------------------------------------------------------------------------------------
    public bool isShieldBoostEnabled
    {
        get
        {
            return mShieldBoostActive;
        }
    }


    //  -------------------------------------------------------------------------------------------
    public float shieldBoostProgression
    {
        get
        {
            // Fraction of the boost duration that has passed, or 0 when the boost is off. With a
            // 10 s duration and 2.5 s on the timer it returns 0.25, and UpdateShieldBoost ends the
            // boost once this reaches 1.
            if (!isShieldBoostEnabled)
            {
                return 0f;
            }

            float lDuration = GameConfig.GetBoostDuration(mActiveSessionConfig.shieldBoostLevel);
            return (mShieldBoostTimer / lDuration);
        }
    }


    //  -------------------------------------------------------------------------------------------
    public float jumpHeight
    {
        get
        {
            // Height of the rigidbody above the rail point. It is 0 on the ground, because
            // UpdateRigidbodyPosition pins the body to rail height there.
            return mRigidbody.position.y - mRailPosition.y;
        }
    }


    //  -------------------------------------------------------------------------------------------
    public SessionStats sessionStats
    {
        get
        {
            return mActiveSessionStats;
        }
    }


    //  -------------------------------------------------------------------------------------------
    public float speed
    {
        get
        {
            return mSpeed;
        }
        set
        {
            // Changes smaller than 0.001 are ignored, so writing a nearly equal value does not
            // touch the avatar animation or the pitch curve.
            if (Math.Abs(mSpeed - value) < 0.001f)
            {
                return;
            }

            mSpeed = value;
            mAvatar.SetRunSpeed(value);

            mFootstepsPitch = mSpeedToFootStepsPitch.Evaluate(value);
        }
    }


    //  -------------------------------------------------------------------------------------------
    private bool hasAutoTurn
    {
        get
        {
            // True when the debug flag is set or the session config grants the AutoTurn ability.
            // It is false before any run has supplied a config.
            return mDebugAutoTurn || (mActiveSessionConfig != null && mActiveSessionConfig.GetHasAbility(DefaultStats.Ability.AutoTurn));
        }
    }


    //  -------------------------------------------------------------------------------------------
    private Controls controlType
    {
        get
        {
            // A false profile control option means tilt steering; true means swipe lanes.
            if (!ProfileManager.profile.controlOption)
            {
                return Controls.Accelerometer;
            }

            return Controls.Swipe;
        }
    }


    //  -------------------------------------------------------------------------------------------
    public Vector3 InverseTransformPoint(Vector3 iPoint)
    {
        // Uses the active avatar's transform, so the result depends on whether the character or
        // the monster is currently shown.
        return mAvatar.transform.InverseTransformPoint(iPoint);
    }


    //  -------------------------------------------------------------------------------------------
    public Vector3 InverseTransformDirection(Vector3 Direction)
    {
        return mAvatar.transform.InverseTransformDirection(Direction);
    }


    /*
    //  ------------------------------------------------------------
    //  Public Methods
    */
    //  -------------------------------------------------------------------------------------------
    public void StartRun(SessionStats iSessionStats, SessionConfig iSessionConfig, bool iSlowStart, bool iBlendMenuPositionStart = false)
    {
        // Reset clears rail and state first. Entering Running then sets speed to InitialSpeed and
        // starts the run animation, and GetNextRail loads tile 0. Only after that can the
        // slow-start value override the speed.
        Reset();

        behaviourState          = BehaviourState.Running;
        GetNextRail();

        if (iSlowStart)
        {
            speed               = SlowStartSpeed;
        }

        mActiveSessionStats     = iSessionStats;
        mShieldBoostActive      = false;
        mShieldActiveFx         = null;

        mMonsterComponent.Start(iSessionStats);
        mActiveSessionConfig    = iSessionConfig;
        mMonsterComponent.OnStartRun(iSessionConfig);

        mAvatar.AnimateStartRun();

        // The avatar then blends from its menu spot onto the rail over about a third of a second,
        // inside UpdateAvatarMovement.
        if (iBlendMenuPositionStart)
        {
            mBlendRailPositionWithMenuPosition     = true;
            mBlendRailPositionWithMenuPositionTime = 0f;
        }

        // Three-obstacle protection takes precedence if both abilities are present. Reset has
        // already set the charge to 0.
        if (iSessionConfig.GetHasAbility(DefaultStats.Ability.ProtectionFromThreeObstacles))
        {
            mObstacleProtectionCharge = 3;
        }
        else if (iSessionConfig.GetHasAbility(DefaultStats.Ability.ProtectionFromTwoObstacles))
        {
            mObstacleProtectionCharge = 2;
        }
        else
        {
            mObstacleProtectionCharge = 0;
        }
    }


    //  -------------------------------------------------------------------------------------------
    public void RessurectionReset()
    {
        // Passes the resurrection flag on to the monster component's reset, restarts on tile 0 and
        // sets the fog back to that tile's set. The runner starts halfway along the tile, measured
        // by the tile's length rather than the rail's.
        Reset(true);

        behaviourState = BehaviourState.Running;
        GetNextRail();

        mSceneCamera.SwitchFog(mActiveTile.Set, false);
        mActiveTileLength = mActiveTile.length * 0.5f;
        mAvatar.AnimateRun(true);
    }


    //  -------------------------------------------------------------------------------------------
    public void Update(float iDeltaTime)
    {
        // The order matters. The rail position moves first, side step and gravity then build the
        // rigidbody pose from it, and the avatar, camera and shadows are placed last from that
        // pose.
        UpdateBehaviour(iDeltaTime);
        UpdateRailMovement(iDeltaTime);
        UpdateSideStep(iDeltaTime);
        UpdateJumping(iDeltaTime);
        UpdateSliding();
        UpdateAvatarScale(iDeltaTime);
        mMonsterComponent.Update(iDeltaTime);
        UpdateShieldBoost(iDeltaTime);
        UpdateAvatarMovement(iDeltaTime);
        UpdateGroundShadow();
        UpdateTileShadow(iDeltaTime);
    }


    //  -------------------------------------------------------------------------------------------
    private void UpdateAvatarScale(float iDeltaTime)
    {
        // Menu scale and monster scale are left alone. Otherwise the scale moves toward
        // mTargetAvatarScale at 0.03 per second, for example from 0.94 to 1.0 in 2 seconds.
        if (behaviourState == BehaviourState.MenuIdle || isInMonsterMode)
        {
            return;
        }

        if (mTargetAvatarScale != avatar.scale)
        {
            avatar.scale = Mathf.MoveTowards(avatar.scale, mTargetAvatarScale, iDeltaTime * 0.03f);
        }
    }


    //  -------------------------------------------------------------------------------------------
    public void TransformInToMonster()
    {
        mMonsterComponent.TryTransformInToMonster();
    }


    //  -------------------------------------------------------------------------------------------
    public void ProcessTouchInput(Touch iTouch)
    {
        mMonsterComponent.ProcessTouchInput(iTouch);
    }


    //  -------------------------------------------------------------------------------------------
    public void ProcessSideStepMovementInput(float iUnscaledValue)
    {
        // Input is ignored while knocked out, so the last tilt value stays. The value is used
        // unclamped as a multiple of RoadWidth.
        if (mKnockedOut)
        {
            return;
        }

        mSideStepAccelerometerInput = iUnscaledValue;
    }


    //  -------------------------------------------------------------------------------------------
    public void ProcessMovementActionInput(InputProcessor.InterpretedAction iMovementAction)
    {
        if (mKnockedOut)
        {
            return;
        }

        // Left and right actions request a junction turn in tilt mode and change lanes in swipe
        // mode. In swipe mode, turns happen later when the chosen lane side matches an available
        // branch.
        switch(iMovementAction)
        {
            case InputProcessor.InterpretedAction.None:
                break;

            case InputProcessor.InterpretedAction.Jump:
                Jump();
                break;

            case InputProcessor.InterpretedAction.Slide:
                Slide();
                break;

            case InputProcessor.InterpretedAction.TurnLeft:
                if (controlType == Controls.Accelerometer)
                {
                    TryTurn(RoadBuilder.RailTurn.Left);
                }
                else
                {
                    ProcessSwipe(SideStepOverride.Left);
                }
                break;
            
            case InputProcessor.InterpretedAction.TurnRight:
                if (controlType == Controls.Accelerometer)
                {
                    TryTurn(RoadBuilder.RailTurn.Right);
                }
                else
                {
                    ProcessSwipe(SideStepOverride.Right);
                }
                break;
            
            case InputProcessor.InterpretedAction.MutantTrtansform:
                // A tap adds monster charge rather than transforming directly.
                mMonsterComponent.IncrementCharge(MonsterComponent.ChargeIncrementType.Tap);
                break;

            case InputProcessor.InterpretedAction.Debug_Suicide:
                if (Debug.isDebugBuild)
                {
                    Kill();
                }
                break;
            // Any value not listed here throws, so new InterpretedAction values must be handled in
            // this switch.
            default:
                throw new ArgumentOutOfRangeException("iMovementAction", iMovementAction, null);
        }
    }


    //  -------------------------------------------------------------------------------------------
    public void InitializeShieldBoost()
    {
        // Activating again restarts the timer but reuses a shield effect that is still running
        // instead of spawning a second one.
        mShieldBoostActive  = true;
        mShieldBoostTimer   = 0f;

        if (mShieldActiveFx == null)
        {
            mShieldActiveFx = CommonObjects.fxManager.Spawn(FxBase.FxType.ShieldBoost) as FxShieldBoost;
        }
    }


    //  -------------------------------------------------------------------------------------------
    public void Kill()
    {
        // Marks the runner as knocked out first so that input is ignored. The switch to Dead then
        // stops rail movement and raises runnerDied.
        mKnockedOut = true;
        mAvatar.AnimateDead(CharacterAvatar.DeadAnimationType.Fall);
        behaviourState = BehaviourState.Dead;
    }

    

    /*
    //  ------------------------------------------------------------
    //  Internal implementation
    */
    //  -------------------------------------------------------------------------------------------
    private void UpdateShieldBoost(float iDeltaTime)
    {
        if (!mShieldBoostActive)
        {
            return;
        }

        mShieldBoostTimer += iDeltaTime;

        if (mShieldActiveFx != null)
        {
            // While in monster mode the shield effect is only hidden, not ended.
            mShieldActiveFx.hidden = isInMonsterMode;
        }


        if (shieldBoostProgression >= 1f)
        {
            mShieldBoostActive = false;
            if (mShieldActiveFx != null)
            {
                mShieldActiveFx.EndAnimation(FxShieldBoost.EndAnimationType.BoostTimeOut);
                mShieldActiveFx = null;
            }
        }
    }


    //  -------------------------------------------------------------------------------------------
    private void UpdateSideStep(float iDeltaTime)
    {
        if (behaviourState == BehaviourState.MenuIdle)
        {
            mSideStepPosition = 0f;
            return;
        }

        // While knocked out the lane stays frozen, unless something set the Center override, which
        // still pulls the runner back to the middle.
        if (knockedOut && mSwipeSideStepOverride != SideStepOverride.Center)
        {
            return;
        }

        float lMultiplyer   = 1f;
        float lTarget;

        if (controlType == Controls.Swipe)
        {
            //  Side step using Swipe override.
            float lInput    = 0f;
            // Swipe lane changes move 1.3 times faster than tilt steering.
            lMultiplyer     = 1.3f;

            if (mSwipeSideStepOverride == SideStepOverride.Left)
            {
                lInput  = 1f;
            }
            else if (mSwipeSideStepOverride == SideStepOverride.Right)
            {
                lInput  = -1f;
            }
            else if (mSwipeSideStepOverride == SideStepOverride.Center || mSwipeSideStepOverride == SideStepOverride.None)
            {
                lInput  = 0f;
            }

            lTarget     = lInput * RoadWidth;
        }
        else
        {
            //  Side step using Accelerometer input.
            lTarget     = mSideStepAccelerometerInput * RoadWidth;
        }

        float lDiff     = mSideStepPosition - lTarget;
        // The step size comes from the smoothing curve applied to the remaining gap, scaled to a
        // 60 Hz frame. With the default curve (0 at a gap of 0, 0.05 at 0.5), a full 0.43 gap
        // gives a step a little under 0.05 per frame at 60 fps, and it shrinks as the gap closes.
        float lSpeed    = mSideStepSmoothCurve.Evaluate(Mathf.Abs(lDiff)) * lMultiplyer * (iDeltaTime * 60f);

        if (lDiff < 0f)
        {
            mSideStepPosition += lSpeed;
        }
        else
        {
            mSideStepPosition -= lSpeed;
        }
    }


    //  -------------------------------------------------------------------------------------------
    private void UpdateBehaviour(float iDeltaTime)
    {
        switch (mBehaviourState)
        {
            case BehaviourState.MenuIdle:
                UpdateBehaviourMenuIdle();
                break;

            case BehaviourState.Running:
                UpdateBehaviourRunning(iDeltaTime);
                break;

            case BehaviourState.Dead:
                break;

            // None and StateCount are not valid runtime states, so they throw.
            default:
                throw new ArgumentOutOfRangeException();
        }
    }


    //  -------------------------------------------------------------------------------------------
    private void UpdateBehaviourRunning(float iDeltaTime)
    {
        //  If knocked out, track relevant timing.
        if (mKnockedOut)
        {
            mTimeSinceKnockedOut += iDeltaTime;
            // A knock-out turns into death after KnockOutTimeBeforeDeath (2 s). While the runner
            // is still moving from impact inertia, the limit is extended to 6 s.
            if (mTimeSinceKnockedOut > KnockOutTimeBeforeDeath)
            {
                if (mRailMovementState == RailMovementState.ImpactInertiaBack || mRailMovementState == RailMovementState.ImpactInertiaFront)
                {
                    if (mTimeSinceKnockedOut > KnockOutTimeBeforeDeath + 4f)
                    {
                        behaviourState = BehaviourState.Dead;
                    }
                }
                else
                {
                    behaviourState = BehaviourState.Dead;
                }
            }
        }

        // Footsteps play only when the runner is not jumping, sliding or knocked out. The loop for
        // the inactive form is muted, and the pitch follows both speed and Time.timeScale.
        bool lFootStepLoopShouldPlay = !isJumping && !isSliding && !knockedOut;

        if (!isInMonsterMode)
        {
            mFootstepsLoopMonster.enabled   = false;
            mFootstepsLoopCharacter.enabled = lFootStepLoopShouldPlay;
            mFootstepsLoopCharacter.pitch   = mFootstepsPitch * Time.timeScale;
        }
        else
        {
            mFootstepsLoopCharacter.enabled = false;
            mFootstepsLoopMonster.enabled   = lFootStepLoopShouldPlay;
            mFootstepsLoopMonster.pitch     = mFootstepsPitch * Time.timeScale;
        }
    }


    //  -------------------------------------------------------------------------------------------
    private void UpdateBehaviourMenuIdle()
    {
        MenuSetData lMenuData   = CommonObjects.menuEnvironment.menuSetData;
        // With no active tile, RailMovementStopped skips rail sampling, so the menu location set
        // here is not overwritten later in the same frame.
        mActiveTile             = null;

        if (lMenuData != null)
        {
            mSideStepPosition       = 0f;
            mRailPosition           = lMenuData.PlayerCharacterLocation + mAvatar.mData.menuPositionAdjustment;
            mRailAngle              = lMenuData.PlayerCharacterRotation;
        }
        else
        {
            Debug.LogError("RoadRuner: UpdateBehaviourMenuIdle unable to het MenuSetData to apply character position!");
        }

        mAvatar.materialMode        = CharacterAvatar.MaterialMode.LightSourced;
    }


    //  -------------------------------------------------------------------------------------------
    private void OnBehaviourStateChange(BehaviourState iState)
    {
        // Every state change drops any pending turn intention.
        mTurnIntension      = RoadBuilder.RailTurn.None;

        if (iState == BehaviourState.Running)
        {
            mKnockedOut                 = false;
            mTimeSinceKnockedOut        = 0f;
            mRailMovementState          = RailMovementState.Running;
            // Writing speed here restores cruise speed for both a fresh start and a resurrection.
            speed                       = InitialSpeed;
            mAvatar.materialMode        = CharacterAvatar.MaterialMode.Default;
            mAvatar.AnimateRun();
        }
        else
        {
            mFootstepsLoopCharacter.enabled     = false;
            mFootstepsLoopMonster.enabled       = false;
        }

        if (iState == BehaviourState.MenuIdle)
        {
            // Entering the menu fully resets the runner and applies the menu scale at once. Every
            // other state targets runScale, which UpdateAvatarScale approaches gradually.
            Reset();
            mKnockedOut                         = false;
            mTimeSinceKnockedOut                = 0f;
            mRailMovementState                  = RailMovementState.Stopped;
            mAvatar.ResetAnimationStates();
            mAvatar.SetAwakePose();
            mAvatar.scale                       = mAvatar.mData.menuScale;
        }
        else
        {
            mTargetAvatarScale = mAvatar.mData.runScale;
        }

        if (iState == BehaviourState.Dead)
        {
            mRailMovementState                  = RailMovementState.Stopped;
            
            // The setter ignores writes of an unchanged state, so listeners hear about death once
            // per transition, not on repeated Dead writes.
            if (runnerDied != null)
            {
                runnerDied();
            }
        }
    }


    //  -------------------------------------------------------------------------------------------
    private void UpdateRailMovement(float iDeltaTime)
    {
        // Auto-turn picks an intention before movement, so the turn can be taken in the same
        // frame.
        UpdateAutoTurn();

        switch (mRailMovementState)
        {
            case RailMovementState.Running:
                RailMovementRunning(iDeltaTime);
                break;
            case RailMovementState.Stopped:
                RailMovementStopped(iDeltaTime);
                break;
            case RailMovementState.ImpactInertiaBack:
                RailMovementImpactInertia(iDeltaTime);
                break;
            case RailMovementState.ImpactInertiaFront:
                RailMovementImpactInertia(iDeltaTime);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }


    //  -------------------------------------------------------------------------------------------
    private void UpdateAutoTurn()
    {
        // Auto-turn applies only in monster mode or with the auto-turn ability, and only while a
        // turn is pending and no intention is set yet.
        if (!isInMonsterMode && !hasAutoTurn)
        {
            return;
        }

        if (!mPathController.turnPending)
        {
            return;
        }

        if(mTurnIntension != RoadBuilder.RailTurn.None)
        {
            return;
        }

        if (mPathController.leftTurnAvalible && mPathController.rightTurnAvalible)
        {
            // Random.Range with int bounds excludes the maximum, so this is an even choice between
            // 0 and 1.
            int lRandom     = Random.Range(0, 2);
            mTurnIntension  = lRandom == 0 ? RoadBuilder.RailTurn.Left : RoadBuilder.RailTurn.Right;
        }
        else if (mPathController.leftTurnAvalible)
        {
            mTurnIntension  = RoadBuilder.RailTurn.Left;
        }
        else if (mPathController.rightTurnAvalible)
        {
            mTurnIntension  = RoadBuilder.RailTurn.Right;
        }
        else
        {
            Debug.LogError("Road runner: Unable to decide autoturn");
        }
    }


    //  -------------------------------------------------------------------------------------------
    private bool TryTurn(RoadBuilder.RailTurn iTurn)
    {
        if (iTurn == RoadBuilder.RailTurn.None || iTurn == RoadBuilder.RailTurn.Any)
        {
            Debug.LogError("TryTurn: unexpected turn request " + iTurn);
            return false;
        }

        bool    lPending;
        Vector3 lTurnPoint;

        if (iTurn == RoadBuilder.RailTurn.Left)
        {
            lPending    = mPathController.leftTurnAvalible;
            lTurnPoint  = mPathController.leftTurnPosition;
        }
        else
        {
            lPending    = mPathController.rightTurnAvalible;
            lTurnPoint  = mPathController.rightTurnPosition;
        }

        if (!lPending)
        {
            return false;
        }

        // For example, a turn point 3 units away (squared 9) is accepted, and one 5 units away
        // (squared 25) is rejected.
        float   lDistance   = (lTurnPoint - mRailPosition).sqrMagnitude;
        if (lDistance > TurnProximitySqrDistanceMax)
        {
            return false;
        }

        // Only the intention is recorded here. RailMovementRunning takes the turn once the runner
        // passes the turn point.
        mTurnIntension      = iTurn;
        return true;
    }


    //  -------------------------------------------------------------------------------------------
    private RoadBuilder.TileRequestResult GetNextRail(float iLeftowerStep = 0f)
    {
        BezierCurve lRail;
        Tile lTile;
        // Asks for the tile after the active one. On Ok, the leftover distance from the previous
        // rail becomes the start on the new rail, and OnChangeTile runs only if the returned Tile
        // differs from the current one. Other results, such as a pending-turn block, leave the
        // active rail as it was.
        RoadBuilder.TileRequestResult lResult = mPathController.GetTile(mActiveTileIndex + 1, out lRail, out lTile);

        if (lResult == RoadBuilder.TileRequestResult.Ok)
        {
            bool lTileDidChange = mActiveTile != lTile;

            mActiveTile         = lTile;
            mActiveRail         = lRail;
            mActiveTileLength   = iLeftowerStep;
            mActiveTileIndex++;

            if (lTileDidChange)
            {
                OnChangeTile(lTile);
            }
        }
        else if (lResult == RoadBuilder.TileRequestResult.TileAlreadyReleased)
        {
            Debug.LogError("Requesting already released tile. Jumping to the oldest avalibe tile.");
            JumpToOldestAvalibleTile();
        }

        return lResult;
    }


    //  -------------------------------------------------------------------------------------------
    private RoadBuilder.TileRequestResult GetLastRail(float iLeftowerStep = 0f)
    {
        BezierCurve lRail;
        Tile lTile;
        // Mirror of GetNextRail, used when impact inertia pushes the runner back past the start of
        // a rail. A released tile is only reported, so the caller stops rather than jumping to the
        // oldest tile.
        RoadBuilder.TileRequestResult lResult = mPathController.GetTile(mActiveTileIndex - 1, out lRail, out lTile);
    
        if (lResult == RoadBuilder.TileRequestResult.Ok)
        {
            bool lTileDidChange = mActiveTile != lTile;
            
            mActiveTile         = lTile;
            mActiveRail         = lRail;
            // Stepping back starts the runner near the end of the earlier tile. The leftover here
            // is negative, so adding it places the runner just before the tile end.
            mActiveTileLength   = mActiveRail.mLength + iLeftowerStep;
            mActiveTileIndex--;

            if (lTileDidChange)
            {
                OnChangeTile(lTile);
            }
        }
        else if (lResult == RoadBuilder.TileRequestResult.TileAlreadyReleased)
        {
            return RoadBuilder.TileRequestResult.TileAlreadyReleased;
        }

        return lResult;
    }


    //  -------------------------------------------------------------------------------------------
    private RoadBuilder.TileRequestResult GetNextTurnRail(RoadBuilder.RailTurn iTunrIntention, float iLeftowerStep = 0f)
    {
        BezierCurve lRail;
        Tile lTile;
        // Takes the branch chosen at a junction. The new rail starts at the given leftover, which
        // is 0 from every caller in this class.
        RoadBuilder.TileRequestResult lResult = mPathController.GetTurnTile(iTunrIntention, out lRail, out lTile);

        if (lResult == RoadBuilder.TileRequestResult.Ok)
        {
            mActiveRail         = lRail;
            mActiveTile			= lTile;
            mActiveTileLength	= iLeftowerStep;
            mActiveTileIndex++;
            return RoadBuilder.TileRequestResult.Ok;
        }

        if (lResult == RoadBuilder.TileRequestResult.TileAlreadyReleased)
        {
            Debug.LogError("Requesting already released tile. Jumping to the oldest avalibe tile.");
            JumpToOldestAvalibleTile();
        }

        return lResult;
    }


    //  -------------------------------------------------------------------------------------------
    private float SmoothRailAngle(float iOriginalAngle, float iTargetAngle, float iDeltaTime)
    {
        // LerpAngle takes the shorter way round and clamps t at 1. At 50 fps t is 0.2, so each
        // frame closes a fifth of the gap, and a frame of 0.1 s or longer snaps straight to the
        // target.
        float lAngle = Mathf.LerpAngle(iOriginalAngle, iTargetAngle, iDeltaTime * 10f);
        return lAngle;
	}


    //  -------------------------------------------------------------------------------------------
    private void RailMovementRunning(float iDeltaTime)
    {
        // Distance this frame is speed times the slide and monster multipliers times delta time,
        // for example 5.5 × 1 × 1 × 0.02 = 0.11 units.
        float lDistanceStep     = speed * GetSlideSpeedMultiplyer() * mMonsterComponent.speedMultiplier * iDeltaTime;
        mActiveTileLength       = mActiveTileLength + lDistanceStep;

        // Below cruise speed, as after a slow start, speed climbs by 4 units per second each
        // second, so 0.2 reaches 5.5 in about 1.3 s. Speed above cruise from turn bonuses is left
        // as it is.
        if (speed < InitialSpeed)
        {
            speed               += iDeltaTime * 4; 
        }

        RecordDistanceStep(lDistanceStep);

        // Overshoot carries over to the next rail. At 9.95 on a 10-unit rail, a 0.11 step leaves
        // 0.06, which becomes the new rail's start.
        if (mActiveTileLength > mActiveRail.mLength)
        {
            float lLeftover     = mActiveTileLength - mActiveRail.mLength;

            RoadBuilder.TileRequestResult lRequestResult = GetNextRail(lLeftover);

            bool lAutoTurnAvalible = hasAutoTurn && mTurnIntension != RoadBuilder.RailTurn.None;
            // A pending junction blocks the next straight rail. Without a chosen auto-turn,
            // running into it is handed to the end-of-tile collision logic.
            if (lRequestResult == RoadBuilder.TileRequestResult.TurnPendingBlock && !lAutoTurnAvalible)
            {
                ProcessEndOfTileCollision();
                return;
            }
        }

        float lOutAngle;
        MoveRail(mActiveTileLength, iDeltaTime, out lOutAngle);

        if (controlType == Controls.Accelerometer)
        {
            // A turn fires once a step along the current heading would take the runner farther
            // from the turn point than it is now, which is the first frame past the closest
            // approach. The heading comes from the raw rail angle, using cos and sin of its
            // negated value.
            if (mPathController.turnPending && mTurnIntension != RoadBuilder.RailTurn.None && lDistanceStep > 0f)
            {
                Vector3 lTurnPosition       = (mTurnIntension == RoadBuilder.RailTurn.Left) ? mPathController.leftTurnPosition : mPathController.rightTurnPosition;
                float   lOriginSqrDistance  = (mRailPosition - lTurnPosition).sqrMagnitude;

                Vector3 lIterativePosOffset = new Vector3(Mathf.Cos(lOutAngle * -Mathf.Deg2Rad), 0f, Mathf.Sin(lOutAngle * -Mathf.Deg2Rad)) * lDistanceStep;
                float   lNewSqrDistance     = (mRailPosition + lIterativePosOffset - lTurnPosition).sqrMagnitude;

                bool    lShouldTurn         = lNewSqrDistance > lOriginSqrDistance;
                if (lShouldTurn)
                {
                    RoadBuilder.TileRequestResult lResult = GetNextTurnRail(mTurnIntension, 0f);
                    mTurnIntension = RoadBuilder.RailTurn.None;
                    // Each turn taken raises speed by the speed-increase curve sampled at the
                    // current speed.
                    IncrementSpeed();
                    SoundSystem.PlayAudioClipGroup("CharacterFX_Turn", SlowStartSpeed);
                }
            }
        }
        else
        {
            if (mPathController.turnPending)
            {
                // In swipe mode the current lane side doubles as the turn request: a Left lane at
                // a junction with a left branch takes that branch.
                bool lLeftTurnTakesPriority     = mSwipeSideStepOverride == SideStepOverride.Left && mPathController.leftTurnAvalible;
                bool lRightTurnTakesPriority    = mSwipeSideStepOverride == SideStepOverride.Right && mPathController.rightTurnAvalible;

                if (lLeftTurnTakesPriority || lRightTurnTakesPriority)
                {
                    Vector3 lTurnPosition       = lLeftTurnTakesPriority ? mPathController.leftTurnPosition : mPathController.rightTurnPosition;
                    float   lOriginSqrDistance  = (mRailPosition - lTurnPosition).sqrMagnitude;

                    Vector3 lIterativePosOffset = new Vector3(Mathf.Cos(lOutAngle * -Mathf.Deg2Rad), 0f, Mathf.Sin(lOutAngle * -Mathf.Deg2Rad)) * lDistanceStep;
                    float   lNewSqrDistance     = (mRailPosition + lIterativePosOffset - lTurnPosition).sqrMagnitude;

                    bool    lShouldTurn         = lNewSqrDistance > lOriginSqrDistance;
                    if (lShouldTurn)
                    {
                        RoadBuilder.TileRequestResult lResult = GetNextTurnRail(lLeftTurnTakesPriority ? RoadBuilder.RailTurn.Left : RoadBuilder.RailTurn.Right, 0f);
                        mTurnIntension = RoadBuilder.RailTurn.None;
                        IncrementSpeed();
                        SoundSystem.PlayAudioClipGroup("CharacterFX_Turn", SlowStartSpeed);
                    }

                    // When a lane-matched branch exists, the frame ends here whether or not the
                    // turn fired, so the monster fallback below is skipped.
                    return;
                }
            }

            // In monster mode with no matching lane, the runner takes the left branch if there is
            // one, otherwise the right.
            if (mPathController.turnPending && isInMonsterMode)
            {
                Vector3 lTurnPosition;
                RoadBuilder.RailTurn lTurn;
                
                if (mPathController.leftTurnAvalible)
                {
                    lTurn = RoadBuilder.RailTurn.Left;
                    lTurnPosition = mPathController.leftTurnPosition;
                }
                else
                {
                    lTurn = RoadBuilder.RailTurn.Right;
                    lTurnPosition = mPathController.rightTurnPosition;
                }

                float   lOriginSqrDistance  = (mRailPosition - lTurnPosition).sqrMagnitude;

                Vector3 lIterativePosOffset = new Vector3(Mathf.Cos(lOutAngle * -Mathf.Deg2Rad), 0f, Mathf.Sin(lOutAngle * -Mathf.Deg2Rad)) * lDistanceStep;
                float   lNewSqrDistance     = (mRailPosition + lIterativePosOffset - lTurnPosition).sqrMagnitude;

                bool    lShouldTurn         = lNewSqrDistance > lOriginSqrDistance;
                if (lShouldTurn)
                {
                    RoadBuilder.TileRequestResult lResult = GetNextTurnRail(lTurn, 0f);
                    mTurnIntension = RoadBuilder.RailTurn.None;
                    IncrementSpeed();
                    SoundSystem.PlayAudioClipGroup("CharacterFX_Turn", SlowStartSpeed);
                }
            }
        }
    }


    //  -------------------------------------------------------------------------------------------
    private void IncrementSpeed()
    {
        // With the default flat curve the added amount is 0. A loaded config can make the bonus
        // depend on the current speed.
        speed += mSpeedIncreaseConfig.Evaluate(speed);
    }


    //  -------------------------------------------------------------------------------------------
    private void RailMovementStopped(float iDeltaTime)
    {
        // There is no tile in the menu, so the menu position stays. Otherwise the rail point is
        // sampled again at the unchanged distance.
        if (mActiveTile == null)
        {
            return;
        }

        MoveRail(mActiveTileLength, iDeltaTime);
    }


    //  -------------------------------------------------------------------------------------------
    private void RailMovementImpactInertia(float iDeltaTime)
    {
        // Inertia moves the distance forward or backward depending on the state, then decays
        // linearly: 2.5 per second while bouncing, 5 while positive, 8 once it is no longer
        // positive. For example, speed 5.5 with multiplier 1 gives 5.5 inertia, which falls below
        // 0.02 after about 1.1 s.
        float lPosShift = iDeltaTime * mImpactInertia;
        if (mRailMovementState == RailMovementState.ImpactInertiaFront)
        {
            mActiveTileLength += lPosShift;
        }
        else
        {
            mActiveTileLength -= lPosShift;
        }

        float lInertialSlowdown;
        if (mBouncing)
        {
            lInertialSlowdown = 2.5f;
        }
        else 
        {
            if (mImpactInertia > 0f)
            {
                lInertialSlowdown = 5.0f;
            }
            else
            {
                lInertialSlowdown = 8.0f;
            }
        }
        mImpactInertia      -= iDeltaTime * lInertialSlowdown;

        MoveRail(mActiveTileLength, iDeltaTime);

        //  Front
        if (mActiveTileLength > mActiveRail.mLength)
        {
            float lLeftover = mActiveTileLength - mActiveRail.mLength;
            RoadBuilder.TileRequestResult lRequestResult = GetNextRail(lLeftover);
            
            if (lRequestResult == RoadBuilder.TileRequestResult.TurnPendingBlock)
            {
                mRailMovementState  = RailMovementState.Stopped;
                return;
            }
        }
            
        //  Back
        if (mActiveTileLength < 0f)
        {
            float lLeftover = mActiveTileLength;
            RoadBuilder.TileRequestResult lRequestResult = GetLastRail(lLeftover);
                
            if (lRequestResult != RoadBuilder.TileRequestResult.Ok)
            {
                mRailMovementState  = RailMovementState.Stopped;
                return;
            }
        }

        if (mImpactInertia < 0.020f)
        {
            mRailMovementState      = RailMovementState.Stopped;
        }
    }


    //  -------------------------------------------------------------------------------------------
    private void MoveRail(float iTileLength, float iDeltaTime)
    {
        float lUniversalOutAngle;
        MoveRail(iTileLength, iDeltaTime, out lUniversalOutAngle);
    }


    //  -------------------------------------------------------------------------------------------
    private void MoveRail(float iTileLength, float iDeltaTime, out float outAngle)
    {
        // If the tile was released while still in use, the runner is moved to the oldest tile the
        // builder still holds before the rail is sampled.
        if (!mActiveTile.active)
        {
            Debug.LogError("RoadRunner: moving on inactive tile, probebly tile has been released. Jumping to the oldes available tile.");
            JumpToOldestAvalibleTile();
        }

        float lAngle;
        mRailPosition           = mActiveTile.TransformRail(mActiveRail, iTileLength, out lAngle);

        // Debug builds log sharp heading changes on non-turn tiles. C# % keeps the sign of the
        // dividend, so the wrapped difference can fall below -180 and is corrected: 10° against
        // 350° gives (-340+180)%360-180 = -340, plus 360 = 20°, which gets logged.
        if (Debug.isDebugBuild && mActiveTile.type != Tile.TileType.Turn)
        {
            float lEror         = ((mRailAngle - lAngle) + 180f) % 360f - 180f;
            float lAngleDif     = lEror < -180 ? lEror + 360f : lEror;

            if (lAngleDif > 5f)
            {
                Debug.LogError("Error: Recorder Sharp angle (" + lAngleDif + ") on time " + mActiveTile.name);
            }
        }

        mRailAngle              = SmoothRailAngle(mRailAngle, lAngle, iDeltaTime);
        // Callers get the raw rail angle, while mRailAngle keeps the smoothed one used for
        // rotation.
        outAngle                = lAngle;
    }


    //  -------------------------------------------------------------------------------------------
    private void JumpToOldestAvalibleTile()
    {
        Debug.LogError("RoadRunner: Jumping to the oldest tile.");

        // Restarts at distance 0 on the oldest tile. With no tile available it logs and calls
        // Debug.Break, which pauses the editor.
        mActiveTile         = mPathController.GetOldestAvalibeTile(out mActiveTileIndex, out mActiveRail);
        mActiveTileLength   = 0f;

        if (mActiveTile == null)
        {
            Debug.LogError("RoadRunner: Faild to get oldest tile. No tiles available!");
            Debug.Break();
        }
    }


    //  -------------------------------------------------------------------------------------------
    private void UpdateJumping(float iDeltaTime)
    {
        // Landing is checked before the rigidbody is placed, so the frame of a landing already
        // snaps the body to rail height.
        UpdateGravityState();
        UpdateRigidbodyPosition();
    }


    //  -------------------------------------------------------------------------------------------
    private void Jump()
    {
        if (mKnockedOut)
        {
            return;
        }

        if (mGravityState == GravityState.OnGround)
        {
            // A jump from the ground cancels any slide and queued action. It also sets
            // mSlideStartTime to 0 so the slide cooldown does not carry over.
            mQueuedMovementAction   = MovementAction.None;
            mSlideStartTime         = 0f;
            mSliding                = false;
            mGravityState           = GravityState.Jumping;
            mRigidbody.velocity 	= new Vector3(0, JumpVelocity, 0);
            mJumpStartTime          = Time.time;
            mAvatar.AnimateJump();

            if (!isInMonsterMode)
            {
                SoundSystem.PlayAudioCharacterGroup(mAvatar.mData.soundGroup, "Jump_Start", 1f);
            }

            if (!isInMonsterMode)
            {
                SoundSystem.PlayAudioClipGroup("CharacterFX_Jump_Start", 0.25f);
            }
            else
            {
                SoundSystem.PlayAudioClipGroup("MonsterFX_Jump_Start", 0.25f);
            }
        }
        else if (mGravityState == GravityState.Jumping)
        {
            // A jump pressed in the air is queued and replayed by OnLanding.
            mQueuedMovementAction   = MovementAction.Jump;
        }
    }


    //  -------------------------------------------------------------------------------------------
    private void UpdateGravityState()
    {
        if (mGravityState == GravityState.Jumping)
        {
            // Landing needs the rigidbody at or below the rail point and a vertical velocity under
            // 1, which excludes the take-off frame at 5.85.
            if (mRigidbody.position.y <= mRailPosition.y)     // Landing
            {
                if (mRigidbody.velocity.y < 1f)
                {
                    if (!mBouncing)
                    {
                        mGravityState = GravityState.OnGround;
                        OnLanding();
                    }
                    else if (Mathf.Abs(mRigidbody.velocity.y) < 1.5f)
                    {
                        mBouncing       = false;
                        mGravityState   = GravityState.OnGround;
                        OnLanding();
                    }
                    else
                    {
                        // A bounce reflects 70% of the vertical speed, so hitting at -4 sends the
                        // runner up at 2.8. Once the landing velocity is under 1.5 in size, the
                        // bounce ends.
                        mRigidbody.velocity = new Vector3(0, -mRigidbody.velocity.y * 0.7f, 0);

                        mAvatar.AnimateBounce();
                        mImpactInertia -= 1.2f;
                    }
                }
            }
        }

        if (mGravityState == GravityState.OnGround)
        {
            // On the ground the velocity is cleared every frame, and height is left to
            // UpdateRigidbodyPosition.
            mRigidbody.velocity      = Vector3.zero;
        }
    }


    //  -------------------------------------------------------------------------------------------
    private void OnLanding()
    {
        // The landing velocity and time are stored here, before UpdateGravityState clears the
        // velocity. Collision handling within 0.1 s of this landing uses them.
        mRigidbodyVelocityBeforeLanding = mRigidbody.velocity;
        mLastLandingTime                = Time.timeSinceLevelLoad;

        // A queued jump or slide replaces the run animation. Otherwise running resumes, with the
        // landing voice line for the character.
        if (!ExecuteQueuedAction())
        {
            if (!mKnockedOut)
            {
                mAvatar.AnimateRun();
                mAvatar.SetRunSpeed(speed);

                if (!isInMonsterMode)
                {
                    SoundSystem.PlayAudioCharacterGroup(mAvatar.mData.soundGroup, "Jump_End", 1f);
                }
            }
        }

        if (!mKnockedOut)
        {
            if (!isInMonsterMode)
            {
                SoundSystem.PlayAudioClipGroup("CharacterFX_Jump_End", 1f);
            }
            else
            {
                SoundSystem.PlayAudioClipGroup("MonsterFX_Jump_End", 1f);
            }
        }
    }


    //  -------------------------------------------------------------------------------------------
    private bool ExecuteQueuedAction()
    {
        // Returns true when an action was handled, so OnLanding skips the run animation. The queue
        // is cleared before the replay, so the replayed action can queue a new one.
        if (mQueuedMovementAction == MovementAction.None)
        {
            return false;
        }

        if (mQueuedMovementAction == MovementAction.TurnLeft || mQueuedMovementAction == MovementAction.TurnRight)
        {
            Debug.LogError("ExecuteQueuedAction: Queued action is set to " + mQueuedMovementAction + ". Only Jump and Slide are supported actions.");
            mQueuedMovementAction = MovementAction.None;
            return false;
        }

        if (mQueuedMovementAction == MovementAction.Jump)
        {
            mQueuedMovementAction = MovementAction.None;
            Jump();
            return true;
        }

        if (mQueuedMovementAction == MovementAction.Slide)
        {
            mQueuedMovementAction = MovementAction.None;
            Slide();
            return true;
        }

        mQueuedMovementAction = MovementAction.None;
        return true;
    }


    //  -------------------------------------------------------------------------------------------
    private void Slide()
    {
        if (mGravityState == GravityState.OnGround)
        {
            // A new slide needs more than 0.7 s since the last one started. Earlier requests are
            // queued, and UpdateSliding replays them.
            float lTimeSinceSlideStart  = Time.time - mSlideStartTime;
            if (lTimeSinceSlideStart > SlidingRepeatMinimumTime)
            {
                mSliding            = true;
                mSlideStartTime     = Time.time;

                SoundSystem.PlayAudioClipGroup("CharacterFX_Slide", 0.1f);
                mAvatar.AnimateSlide();
            }
            else
            {
                mQueuedMovementAction = MovementAction.Slide;
            }
            
        }
        else if (mGravityState == GravityState.Jumping)
        {
            // A slide pressed after the first 0.25 s of a jump forces a -5 drop and queues the
            // slide for landing. Before 0.25 s it is only queued.
            float lTimeSinceJumpStart   = Time.time - mJumpStartTime;
            if (lTimeSinceJumpStart > 0.25f)
            {
                mRigidbody.velocity = new Vector3(0, -5f, 0);
            }

            mQueuedMovementAction       = MovementAction.Slide;
        }
    }


    //  -------------------------------------------------------------------------------------------
    private void UpdateSliding()
    {
        if (!mSliding)
        {
            return;
        }

        float lTimeSinceSlideStart = Time.time - mSlideStartTime;
        
        // A slide ends after 0.8 s, but a queued slide can start again from 0.7 s, before that
        // end.
        if (lTimeSinceSlideStart >= SlidingTime)
        {
            mSliding = false;
        }

        if (mQueuedMovementAction == MovementAction.Slide && lTimeSinceSlideStart > SlidingRepeatMinimumTime)
        {
            mQueuedMovementAction = MovementAction.None;
            Slide();
        }
    }


    //  -------------------------------------------------------------------------------------------
    private float GetSlideSpeedMultiplyer()
    {
        // Returns 1 plus the boost curve while the time since the last slide start is within the
        // curve's last key time, and 1 otherwise. Without a curve there is no boost.
        if (mSlideSpeedIncreaseCurve == null)
        {
            return 1f;
        }

        float lTimeSinceSlideStart = Time.time - mSlideStartTime;
        if (lTimeSinceSlideStart > mSlideSpeedIncreaseCurveMaxTime)
        {
            return 1f;
        }

        return 1f + mSlideSpeedIncreaseCurve.Evaluate(lTimeSinceSlideStart);
    }


    //  -------------------------------------------------------------------------------------------
    private void RecordDistanceStep(float iStep)
    {
        // Distance is not counted while the tutorial controller is enabled. During a score boost
        // it is recorded as boosted.
        if (CommonObjects.tutorialController.enabled)
        {
            return;
        }

        SessionStats.RecordType lType = CommonObjects.pickupManager.scoreBoostEnabled ? SessionStats.RecordType.ScoreBoosted : SessionStats.RecordType.Normal;
        mActiveSessionStats.Record(SessionStats.RecordTarget.Distance, iStep, lType);
    }


    //  -------------------------------------------------------------------------------------------
    private void UpdateRigidbodyPosition()
    {
        // On the ground the body sits at rail height, and in the air physics keeps its height. Yaw
        // is set before the local z translation, so the side step is applied along the rotated
        // local z axis.
        float lHight                    = mGravityState == GravityState.OnGround ? mRailPosition.y : mRigidbody.position.y;
        mRigidbody.position             = new Vector3(mRailPosition.x, lHight, mRailPosition.z);
        mRigidbody.transform.eulerAngles= new Vector3(0, mRailAngle, 0);
        mRigidbody.transform.Translate(0, 0, mSideStepPosition);
    }


    //  -------------------------------------------------------------------------------------------
    private void UpdateAvatarMovement(float iDeltaTime)
    {
        if (mAvatar == null || mRigidbody == null)
        {
            return;
        }

        // Avatar height eases toward the rigidbody height with t = dt × 20, which is 40% per frame
        // at 50 fps. SetActiveAvatar passes 10, so t clamps to 1 and a new avatar jumps straight
        // into place.
        float targetHeight              = Mathf.Lerp(mAvatar.transform.position.y, mRigidbody.position.y, iDeltaTime * 20f);
        Vector3 lRigidbodyPosition      = new Vector3(mRailPosition.x, targetHeight, mRailPosition.z);

        Vector3 lPosition;
        if (!mBlendRailPositionWithMenuPosition)
        {
            lPosition                   = lRigidbodyPosition;
        }
        else
        {
           
            // The onboarding blend advances by 3 per second and finishes after about 0.33 s. The
            // blend curve maps that time to the weight between the menu spot and the rail.
            mBlendRailPositionWithMenuPositionTime += iDeltaTime * 3f;
            MenuSetData lMenuData       = CommonObjects.menuEnvironment.menuSetData;
            Vector3 lMenuPosition       = lMenuData.PlayerCharacterLocation + mAvatar.mData.menuPositionAdjustment;
            float lLerp                 = MenuRunPositionBlendAnimation.Evaluate(mBlendRailPositionWithMenuPositionTime);

            lPosition                   = Vector3.Lerp(lMenuPosition, lRigidbodyPosition, lLerp);

            if (mBlendRailPositionWithMenuPositionTime > 1f)
            {
                mBlendRailPositionWithMenuPosition = false;
            }
        }

        mAvatar.transform.position      = lPosition;
        mAvatar.transform.eulerAngles   = new Vector3(0, mRailAngle, 0);
        mAvatar.transform.Translate(0, 0, mSideStepPosition);

        // The camera follows the avatar's horizontal position at rail height, so jumps do not move
        // its target vertically.
        Vector3 lCameraPoint            = new Vector3(mAvatar.transform.position.x, mRailPosition.y, mAvatar.transform.position.z); 
        mSceneCamera.UpdateRunnerPosition(lCameraPoint, mRailAngle);
    }


    //  -------------------------------------------------------------------------------------------
    private void UpdateGroundShadow()
    {
        // The shadow sits 0.03 above the rail, or 0.005 when knocked out, when it follows the
        // torso bone instead of the avatar root.
        float lAbove        = knockedOut ? 0.005f : 0.030f;
        if (mAvatar == null)
        {
            return;
        }

        if (mBehaviourState == BehaviourState.MenuIdle)
        {
            mShadow.UpdateShadowAlpha(10f);
            return;
        }

        if (mGravityState == GravityState.KnockOutFalling)
        {
            mShadow.UpdateShadowAlpha(10f);
            return;
        }

        mShadow.monsterMode = isInMonsterMode;

        Vector3 lBonePosition;
        if (knockedOut)
        {
            lBonePosition = mAvatar.torsoBonePosition;
        }
        else
        {
            lBonePosition = mAvatar.transform.position;
        }

        mShadow.position    = new Vector3(lBonePosition.x, mRailPosition.y + lAbove, lBonePosition.z);

        // The alpha input grows with height and tile shade. At 0.5 units up with no tile shadow it
        // is 1.5, and standing fully in tile shadow gives 0.6. The menu and knock-out falling pass
        // 10 instead.
        float lOriginal     = (lBonePosition.y - mRailPosition.y) * 3f;
        float lApplyInTile  = lOriginal + (mInTileShadowValue * 0.6f);

        mShadow.UpdateShadowAlpha(lApplyInTile);
    }


    //  -------------------------------------------------------------------------------------------
    private void UpdateTileShadow(float iDeltaTime)
    {
        if (mInTileShadow)
        {
            // The avatar's shade eases toward 1 or 0 at dt × 13 per frame. The flag it follows is
            // computed at the end of this method, so the effect trails by one frame.
            mInTileShadowValue  = Mathf.Lerp(mInTileShadowValue, 1f, iDeltaTime * 13f);
        }
        else
        {
            mInTileShadowValue  = Mathf.Lerp(mInTileShadowValue, 0f, iDeltaTime * 13f);
        }

        if (mAvatar != null)
        {
            mAvatar.ApplyShadow(mInTileShadowValue);
        }

        if (mActiveTile == null)
        {
            mInTileShadow = false;
            return;
        }

        // Above 0.5 units of jump height the runner counts as out of tile shadow.
        if (jumpHeight > 0.5f)
        {
            mInTileShadow = false;
            return;
        }

        mInTileShadow = mActiveTile.PositionIsAffectedByShadow(mAvatar.transform.position);
    }


    //  -------------------------------------------------------------------------------------------
    private void Reset(bool iResurrection = false)
    {
        // Rail state is cleared and the rigidbody and avatar move to the origin. An index of -1
        // makes the next GetNextRail start at tile 0. Speed, stats and the shield boost are not
        // touched here.
        mActiveTile                 = null;
        mActiveRail                 = null;
        mActiveTileIndex            = -1;
        mQueuedMovementAction 		= MovementAction.None;
        mRailPosition          		= Vector3.zero;
        mRailAngle             		= 0f;
        mRigidbody.position    		= mRailPosition;
        mAvatar.transform.position 	= mRailPosition;
        mAvatar.transform.eulerAngles= new Vector3(0, mRailAngle, 0);
        mSwipeSideStepOverride      = SideStepOverride.None;
        mSideStepOverrideHold       = 0f;

        mMonsterComponent.Reset(iResurrection);

        mGravityState         		= GravityState.OnGround;
        mTurnIntension        		= RoadBuilder.RailTurn.None;
        mSliding              		= false;
        mKnockedOut           		= false;

        mAvatar.ResetAnimationStates();

        mObstacleProtectionCharge   = 0;
    }


    //  -------------------------------------------------------------------------------------------
    private void ProcessCollision(Collision iCollision)
    {
        // The request captures the runner's state at the moment of contact. A null result means
        // the collision is ignored.
        CollisionLogicComponent.ProcessCollisionRequest lRequest    = GenerateCollisionRequest();
        lRequest.collision                                          = iCollision;

        CollisionResult lResult = mCollisionLogicComponent.ProcessCollision(lRequest);

        if (lResult == null)
        {
            return;
        }
        
        // The obstacle reacts first, then the destroy event fires, and only then are the effects
        // on the runner applied.
        if (lResult.obstacle != null && lResult.obstacleResponse != Obstacle.CollisionRespounce.None)
        {
            lResult.obstacle.OnCollidedByRunner(lResult.obstacleResponse, iCollision);
            if (lResult.obstacleResponse == Obstacle.CollisionRespounce.DestroyedCollider && obstacleDestroyed != null)
            {
                obstacleDestroyed();
            }
        }

        ApplyCollisionResult(lResult);
    }


    //  -------------------------------------------------------------------------------------------
    private void ProcessEndOfTileCollision()
    {
        // Handles reaching a blocked junction end like a collision with no physical contact and no
        // obstacle.
        CollisionLogicComponent.ProcessCollisionRequest lRequest = GenerateCollisionRequest();
        CollisionResult lResult = mCollisionLogicComponent.ProcessEndOfTileCollision(lRequest);

        if (lResult == null)
        {
            return;
        }

        ApplyCollisionResult(lResult);
    }


    //  -------------------------------------------------------------------------------------------
    private void ProcessRailBump(Obstacle.ImpactType iImpact)
    {
        // Any impact other than LeftRailBump counts as a right bump. A bump sets the lane when
        // none is chosen and cancels an opposite lane back to None. A bump on the same side or
        // against Center changes nothing.
        SideStepOverride lRailSideStep    = iImpact == Obstacle.ImpactType.LeftRailBump ? SideStepOverride.Left : SideStepOverride.Right;

        if (mSwipeSideStepOverride == SideStepOverride.None)
        {
            mSwipeSideStepOverride = lRailSideStep;
        }
        else
        {
            if (mSwipeSideStepOverride == SideStepOverride.Right && lRailSideStep == SideStepOverride.Left)
            {
                mSwipeSideStepOverride = SideStepOverride.None;
            }
            else if (mSwipeSideStepOverride == SideStepOverride.Left && lRailSideStep == SideStepOverride.Right)
            {
                mSwipeSideStepOverride = SideStepOverride.None;
            }
        }
    }


    //  -------------------------------------------------------------------------------------------
    private void ProcessSwipe(SideStepOverride iSideStep)
    {
        // An opposite swipe from a side lane goes to Center instead of crossing over: Left then
        // Right gives Center, and another Right gives Right.
        if (mSwipeSideStepOverride == SideStepOverride.Right && iSideStep == SideStepOverride.Left)
        {
            mSwipeSideStepOverride = SideStepOverride.Center;
        }
        else if (mSwipeSideStepOverride == SideStepOverride.Left && iSideStep == SideStepOverride.Right)
        {
            mSwipeSideStepOverride = SideStepOverride.Center;
        }
        else
        {
            mSwipeSideStepOverride = iSideStep;
        }
    }


    //  -------------------------------------------------------------------------------------------
    private CollisionLogicComponent.ProcessCollisionRequest GenerateCollisionRequest()
    {
        // runnerHasBeenJumpingBeforeCollision is true when the last landing was less than 0.1 s
        // ago. mActiveSessionConfig must already be set by StartRun for the float ability lookup.
        CollisionLogicComponent.ProcessCollisionRequest lRequest    = new CollisionLogicComponent.ProcessCollisionRequest()
        {
            debugImmortality                                        = mDebugUnkillable,
            runnerHasShieldBoost                                    = isShieldBoostEnabled,
            runnerInMonsterMode                                     = isInMonsterMode,
            runnerIsKnockedOut                                      = mKnockedOut,
            runnerIsSliding                                         = isSliding,
            runnerIsJumping                                         = isJumping,
            runnerJumpHeight                                        = jumpHeight,
            runnerSidestep                                          = mSideStepPosition,
            runnerTileLength                                        = mActiveTileLength,
            runnerHasBeenJumpingBeforeCollision                     = Mathf.Abs(mLastLandingTime - Time.timeSinceLevelLoad) < 0.1f,
            runnerHasObstacleProtectionCharge                       = mObstacleProtectionCharge > 0,
            monsterCanFloatOverFallObstacles                        = mActiveSessionConfig.GetHasAbility(DefaultStats.Ability.FloatsOverFallObstacles),
        };

        return lRequest;
    }


    //  -------------------------------------------------------------------------------------------
    private void ApplyCollisionResult(CollisionResult iCollisionResult)
    {
        // Effects run in a fixed order: stats, monster reset, shield and protection charge,
        // inertia, animations and vertical impulses, lane overrides, knock-out and finally forced
        // death. Later velocity writes replace earlier ones.
        if (iCollisionResult.obstacleResponse == Obstacle.CollisionRespounce.DestroyedCollider)
        {
            mActiveSessionStats.Record(SessionStats.RecordTarget.DestroyedObstacles, 1, SessionStats.RecordType.Normal);
            if (iCollisionResult.obstacle.genericType == Obstacle.ObstacleType.CarObstacle)
            {
                mActiveSessionStats.Record(SessionStats.RecordTarget.DestroyedCars, 1, SessionStats.RecordType.Normal);
            }
        }

        if (iCollisionResult.resetMonster)
        {
            mMonsterComponent.Reset(true);
        }

        if (iCollisionResult.disableShieldBoost)
        {
            // Losing the shield plays its break animation, and an explosion wave is spawned if the
            // hit also destroyed the obstacle.
            mShieldBoostActive = false;
            if (mShieldActiveFx != null)
            {
                mShieldActiveFx.EndAnimation(FxShieldBoost.EndAnimationType.Break);
                mShieldActiveFx = null;
            }

            if (iCollisionResult.obstacleResponse == Obstacle.CollisionRespounce.DestroyedCollider)
            {
                CommonObjects.fxManager.Spawn(FxBase.FxType.ShieldExplosionWave);
            }
        }

        if (iCollisionResult.removeObstacleProtectionCharge)
        {
            // One protection charge is spent for each result that asks for it. The request only
            // reports a charge while the count is above 0.
            mObstacleProtectionCharge--;
            if (iCollisionResult.obstacleResponse == Obstacle.CollisionRespounce.DestroyedCollider)
            {
                CommonObjects.fxManager.Spawn(FxBase.FxType.ShieldExplosionWave);
            }
        }

        // Impact inertia scales with the current speed: at 5.5 with a multiplier of 0.5, the
        // runner slides back starting at 2.75 units per second.
        if (iCollisionResult.movementStateOverride == RailMovementState.ImpactInertiaBack)
        {
            mRailMovementState  = iCollisionResult.movementStateOverride;
            mImpactInertia      = speed * iCollisionResult.inertialMultiplier;
        }
        else if (iCollisionResult.movementStateOverride == RailMovementState.ImpactInertiaFront)
        {
            mRailMovementState  = iCollisionResult.movementStateOverride;

            if (iCollisionResult.animateAvatar == CharacterAvatar.DeadAnimationType.TripFallFront)
            {
                mImpactInertia  = speed * iCollisionResult.inertialMultiplier;
            }
            else
            {
                mImpactInertia  = speed * iCollisionResult.inertialMultiplier;
            }
        }
        else if (iCollisionResult.movementStateOverride == RailMovementState.Stopped)
        {
            mRailMovementState  = RailMovementState.ImpactInertiaFront;
            mImpactInertia      = 2.5f * iCollisionResult.inertialMultiplier;
        }

        if (iCollisionResult.animateAvatar != CharacterAvatar.DeadAnimationType.None)
        {
            mAvatar.AnimateDead(iCollisionResult.animateAvatar);
        }

        if (iCollisionResult.animateMonsterFallNegation)
        {
            // Monster fall negation relaunches the runner at 5 upward and barrier jumps at 3 to 4.
            // Both switch gravity to Jumping, so the normal landing checks run.
            mGravityState           = GravityState.Jumping;
            mRigidbody.velocity     = new Vector3(0, 5f, 0);
            CommonObjects.fxManager.Spawn(FxBase.FxType.ShieldExplosionWave);
        }

        if(iCollisionResult.animateBarrierJump)
        {
            mGravityState           = GravityState.Jumping;
            mRigidbody.velocity     = new Vector3(0, 3f + Random.Range(0f, 1f), 0);
        }

        if (iCollisionResult.sideStepOverride != SideStepOverride.None)
        {
            mSwipeSideStepOverride              = iCollisionResult.sideStepOverride;
            // The slip animation is stored as the finalization action of the forced lane change.
            mSideStepOverrideFinalizationAction = () =>
            {
                mAvatar.AnimateSlip();
            };
        }

        if (iCollisionResult.enableKnockOutFalling)
        {
            mGravityState = GravityState.KnockOutFalling;

            // A fall within 0.1 s of a landing takes 60% of the velocity stored at that landing.
            // Any upward velocity is then replaced by -1, so the fall starts downward.
            if (Mathf.Abs(mLastLandingTime - Time.timeSinceLevelLoad) < 0.1f)
            {
                mRigidbody.velocity = mRigidbodyVelocityBeforeLanding * 0.6f;
            }

            if (mRigidbody.velocity.y > 0)
            {
                mRigidbody.velocity = new Vector3(mRigidbody.velocity.x, -1f, mRigidbody.velocity.z);
            }
        }

        // An obstacle bounce only applies during a jump. It gives a small 1.5 upward hop and
        // counts bounces off cars.
        if (iCollisionResult.animateObstacleBounce && isJumping)
        {
            mRigidbody.velocity             = new Vector3(0, 1.5f, 0);
            
            SoundSystem.PlayAudioClipGroup("CharacterFX_Slide", 0.1f);
            mAvatar.AnimateJump();

            if (iCollisionResult.obstacle.genericType == Obstacle.ObstacleType.CarObstacle)
            {
                mActiveSessionStats.Record(SessionStats.RecordTarget.BounceOffCar, 1, SessionStats.RecordType.Normal);
            }
            
            SoundSystem.PlayAudioClipGroup("CharacterFX_Jump_End", 1f);
        }

        if (iCollisionResult.animateMonsterPunch && isInMonsterMode)
        {
            mAvatar.AnimateMonsterPunch();
        }

        if (iCollisionResult.centerRunnerSidestep)
        {
            mSwipeSideStepOverride  = SideStepOverride.Center;
        }

        // A knock-out shakes the camera, puts it in its knocked-out state and blocks further
        // input. Death follows later from UpdateBehaviourRunning unless forceInstantDeath is set.
        if (iCollisionResult.knockOutRunner)
        {
            mSceneCamera.AnimateCameraShake(0.1f);
            mSceneCamera.state = SceneCamera.State.KnockedOut;
            mKnockedOut = true;

            if (!isInMonsterMode)
            {
                if (iCollisionResult.animateAvatar == CharacterAvatar.DeadAnimationType.Fall)
                {
                    SoundSystem.PlayAudioCharacterGroup(mAvatar.mData.soundGroup, "Death_Fall", 1f);
                }
                else
                {
                    SoundSystem.PlayAudioCharacterGroup(mAvatar.mData.soundGroup, "Death", 1f);
                    SoundSystem.PlayAudioClipGroup("CharacterFX_Hit", 1f);
                }
            }
            else
            {
                SoundSystem.PlayAudioClipGroup("MonsterFX_Fall", 1f);
            }
        }

        if (iCollisionResult.forceInstantDeath)
        {
            behaviourState = BehaviourState.Dead;
        }
    }


    //  -------------------------------------------------------------------------------------------
    private void SetActiveAvatar(CharacterAvatar iAvatar)
    {
        // The outgoing avatar is disabled, and the incoming one takes over scale, run speed and
        // position for the current state, so a swap during a run continues the run animation.
        if (mAvatar != null)
        {
            mAvatar.enable = false;
        }
        mAvatar = iAvatar;
        mAvatar.enable = true;
        mAvatar.ResetAnimationStates();

        if (behaviourState == BehaviourState.Running)
        {
            mAvatar.AnimateRun(true);
            mAvatar.scale       = mAvatar.mData.runScale;
        }
        else if (behaviourState == BehaviourState.MenuIdle)
        {
            mAvatar.scale       = mAvatar.mData.menuScale;
        }
        
        mAvatar.SetRunSpeed(speed);
        UpdateAvatarMovement(10f);
    }


    //  -------------------------------------------------------------------------------------------
    private void LoadCurveConfigs()
    {
        // Missing sidestep or speed-increase configs fall back to built-in curves. A missing slide
        // curve only turns off the slide speed boost.
        mSideStepSmoothCurve = CurveConfig.LoadCurveConfig("Configs/RunnerSideStepMovementCurve");
        if (mSideStepSmoothCurve == null)
        {
            Debug.LogError("NewRoadRunner: Unable to load Sidestep config at Configs/RunnerSideStepMovementCurve. Creating default curve instead.");

            mSideStepSmoothCurve = new AnimationCurve(new []
            {
                new Keyframe(0f, 0f),
                new Keyframe(0.5f, 0.05f)
            });
        }


        mSlideSpeedIncreaseCurve = CurveConfig.LoadCurveConfig("Configs/RunnerSlideSpeedIncreaseCruve");
        if (mSlideSpeedIncreaseCurve != null)
        {
            // The last key's time limits how long after a slide start the boost curve is sampled.
            mSlideSpeedIncreaseCurveMaxTime = mSlideSpeedIncreaseCurve[mSlideSpeedIncreaseCurve.length - 1].time;
        }

        mSpeedIncreaseConfig = CurveConfig.LoadCurveConfig("Configs/RunnerSpeedIncreaseConfig");
        if (mSpeedIncreaseConfig == null)
        {
            Debug.LogError("NewRoadRunner: Unable to load Speed Increase config at Configs/RunnerSpeedIncreaseConfig. Creating default curve instead.");

            mSpeedIncreaseConfig = new AnimationCurve(new []
            {
                new Keyframe(0f, 0f),
                new Keyframe(5f, 0f)
            });
        }

        // These two curves have no fallback. The menu blend and the speed setter evaluate them
        // without null checks.
        MenuRunPositionBlendAnimation   = CurveConfig.LoadCurveConfig("Configs/RunnerMenuRunPositionBlend");
        mSpeedToFootStepsPitch          = CurveConfig.LoadCurveConfig("Configs/RunnerSpeedToFootstepsPitch");
    }


    //  -------------------------------------------------------------------------------------------
    private void OnChangeTile(Tile iTile)
    {
        // Camera dive is on only for transition tiles, and those tiles also switch the fog to the
        // next pending tileset.
        mSceneCamera.enableCameraDive = iTile.type == Tile.TileType.Transition;

        if (iTile.type == Tile.TileType.Transition)
        {
            mSceneCamera.SwitchFog(mPathController.nextPendingTileset, iTile.type == Tile.TileType.Transition);
        }

        if (iTile.instructions != null)
        {
            // Only the first BroadcastTrigger instruction on a tile is raised.
            Instruction lBroadcastTriggerInstruction = iTile.instructions.FirstOrDefault(_instruction => _instruction.type == Instruction.Type.BroadcastTrigger);
            if (lBroadcastTriggerInstruction != null && broadcastTrigger != null)
            {
                broadcastTrigger((lBroadcastTriggerInstruction as InstructionBroadcastTrigger).triggerId);
            }
        }
    }


    //  -------------------------------------------------------------------------------------------
    private void SetMonsterAvatar(bool iEnable)
    {
        // Called by the monster component: true shows the monster avatar and false the character,
        // and the rigidbody's monster mode follows.
        SetActiveAvatar(iEnable ? mMonsterAvatar : mCharacterAvatar);
        mRigidbody.monsterMode = iEnable;
    }


    //  -------------------------------------------------------------------------------------------
    private void DestroyObstaclesInProximity()
    {
        // Removes obstacles within 35 units of the rail point. It runs from the monster-mode
        // change handler when monster mode ends.
        Obstacle.DestroyObstaclesInProximity(railPosition, ObstacleDestroyDistanceOnMutation);
    }


    //  -------------------------------------------------------------------------------------------
    public void OnCoinPickup(int iValue)
    {
        // The coin value is passed only to the monster component.
        mMonsterComponent.OnCoinPickup(iValue);
    }
}
