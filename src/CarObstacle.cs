/*
 * Drives a car obstacle that sits on a path tile. The BoxCollider on its own object is the hit
 * area, while a child "Car Root" carries the visible models. In edit mode, Start and Update pin
 * the collider and the car to railTimePosition on the tile's main rail; in play, the owner calls
 * ObsticleUpdate each frame, which drives the car along the path relative to the runner, checks
 * the catch runner and updates debris. onPathPlacement and onRelease bracket each use through
 * Reset and the enabled setter, which also keeps the static liveCars list in step. A runner hit
 * freezes the car, and AnimateObstacleBreaking swaps in broken models, effects and sound.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
[ExecuteInEditMode]
public class CarObstacle : Obstacle
{
    /// <summary>
    /// Each value selects a prefab set in LoadCarPrefab and a box in SetBounds; TypeCount has no
    /// case there, nor in impact or catchRunnerTriggerDistance, so using it throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public enum CarType
    {
        Small,
        Truck,
        Combine,
        TypeCount,
    }

    /// <summary>
    /// Left and Right shift the car sideways through sideStepOffset and pick which slot of a tile's
    /// obstacleConfiguration blocks it; Both keeps it centred and is forced for every Combine
    /// through the lane property.
    /// </summary>
    public enum Lane
    {
        Left,
        Right,
        Both,
    }

    /// <summary>
    /// Ignored for the Combine, whose lane is always Both.
    /// </summary>
    public Lane laneOverride;
    /// <summary>
    /// Rail time handed to Tile.GetRailTimePoint in edit mode to place the collider on the parent
    /// tile's main rail.
    /// </summary>
    public float railTimePosition;
    /// <summary>
    /// Added to 1 to scale how far ahead of the runner the car samples the path: 0 keeps the base
    /// factor of 1.7, and 0.5 raises it to 2.55.
    /// </summary>
    public float speedModification;

    public CarType mType;

    /// <summary>
    /// Child created by LoadCarPrefab that holds every model instance; position and carTransform
    /// read it, and UpdateCarPosition moves it while the collider object stays put.
    /// </summary>
    public GameObject mCarRootGO;
    public GameObject mAnimatedCarGO;
    public GameObject mBrokenAnimatedCarGO;
    /// <summary>
    /// Shown instead of the broken animated model when the runner breaks the car while jumping
    /// higher than 0.3.
    /// </summary>
    public GameObject mBrokenPancakeCarGO;
    public GameObject mDebrisRootGO;

    [SerializeField]
    public DebrisComponent mDebrisComponent;

    /// <summary>
    /// Holds each car whose enabled setter last ran with true; entries are added on enable and
    /// removed on disable, so placement and release must go through that setter to keep the list
    /// balanced.
    /// </summary>
    public static readonly List<CarObstacle> liveCars = new List<CarObstacle>();

    private SkinnedMeshRenderer mAnimatedRenderer;
    private MeshRenderer mBrokenRenderer;
    /// <summary>
    /// Set on a runner hit and cleared by Reset; while it is set, UpdateCarPosition leaves the car
    /// where it is.
    /// </summary>
    private bool isCollidedWithRunner;
    /// <summary>
    /// Makes the catch-runner check fire at most once per placement.
    /// </summary>
    private bool isCollidedWithCatchRunner;

    /// <summary>
    /// Rail position from the last unbounded move; last-tile mode keeps decreasing it to roll the
    /// car back along that tile.
    /// </summary>
    private float mLastRailPosition;
    private Tile mLastTile;
    private int mLastTileIndex;
    private float mRailAngle;
    private float mLastSampleDistance;
    private float mLastRunnerActiveRailLength;
    private bool mRigidBodyMode;
    private Rigidbody mRigidBody;
    private BoxCollider mCarCollider;
    private bool mDrivingAnimationEnabled;
    private Animation mAnimator;
    /// <summary>
    /// Starts true so that the enabled = false in Start gets past the equality guard and actually
    /// hides the car.
    /// </summary>
    private bool mEnabled = true;
    private bool mRenderingEnabled = true;
    private Vector3 mLastCarPosition;
    /// <summary>
    /// Smoothed roll angle derived from the car's change in height between frames.
    /// </summary>
    private float mTestAngle;
    /// <summary>
    /// Decays from 1 toward 0 while the car coasts, shrinking each coasting step; Reset puts it
    /// back to 1.
    /// </summary>
    private float mMovementInerthia = 1f;
    private BezierCurve mLastRunnerActiveRail;
    private int mLastRunnerActiveTile;
    private bool mBrokenMode;
    private SoundLooperSource mSoundLooperSource;

    private bool rigidbodyMode
    {
        get
        {
            return mRigidBodyMode;
        }
        set
        {
            if (value == mRigidBodyMode)
            {
                return;
            }

            mRigidBodyMode = value;
            if (value)
            {
                OnRigidbodyActivate();
            }
            else
            {
                if (mRigidBody != null)
                {
                    Destroy(mRigidBody);
                    Destroy(mCarCollider);
                }
            }
        }
    }

    /// <summary>
    /// Throws away every instantiated model, reloads the prefab set for the new type and resizes
    /// the collider; edit mode needs DestroyImmediate because the deferred Destroy cannot be used
    /// outside play mode.
    /// </summary>
    public CarType type
    {
        get
        {
            return mType;
        }
        set
        {

            if (value == mType)
            {
                return;
            }

            mType = value;

            if (mCarRootGO != null)
            {
                if (Application.isPlaying)
                {
                    Debug.Log("Changing active car types while in play. This should not happen.");
                    Destroy(mCarRootGO);
                }
                else
                {
                    DestroyImmediate(mCarRootGO);
                }
            }

            if (mBrokenAnimatedCarGO != null)
            {
                Destroy(mBrokenAnimatedCarGO);
            }

            if (mBrokenPancakeCarGO != null)
            {
                Destroy(mBrokenPancakeCarGO);
            }

            if (mDebrisRootGO != null)
            {
                Destroy(mDebrisRootGO);
            }

            LoadCarPrefab(value);
            SetBounds(value);
        }
    }

    public Vector3 position
    {
        get { return mCarRootGO.transform.position; }
    }

    public Transform carTransform
    {
        get {
            return mCarRootGO.transform;
        }
    }

    /// <summary>
    /// The getter reports the collider state, but the setter guards on mEnabled.
    /// AnimateObstacleBreaking turns the collider off directly, so after a break the getter can
    /// read false while the car still counts as enabled, keeps updating and stays in liveCars.
    /// </summary>
    public override bool enabled
    {
        get { return mCollider.enabled; }
        set
        {
            if (mEnabled == value)
            {
                return;
            }

            // Setting false hides the whole car root and mutes the motor loop along with the
            // collider.
            mCollider.enabled = value;
            mCarRootGO.SetActive(value);
            mEnabled = value;

            if (mSoundLooperSource != null)
            {
                mSoundLooperSource.enabled = value;
            }

            if (value)
            {
                liveCars.Add(this);
            }
            else
            {
                liveCars.Remove(this);
            }
        }
    }

    public override ObstacleType genericType
    {
        get {
            return ObstacleType.CarObstacle;
        }
    }

    /// <summary>
    /// Small cars and trucks act as walls, while the Combine is a Slide obstacle.
    /// </summary>
    public override ImpactType impact
    {
        get
        {
            switch (mType)
            {
                case CarType.Small:
                    return ImpactType.Wall;
                case CarType.Truck:
                    return ImpactType.Wall;
                case CarType.Combine:
                    return ImpactType.Slide;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }

    public override Mesh mesh
    {
        get { return null; }
    }

    public override Renderer obstacleRenderer
    {
        get { return mAnimatedRenderer; }
    }

    private Lane lane
    {
        get { return type == CarType.Combine ? Lane.Both : laneOverride; }
    }

    private bool renderingEnabled
    {
        get
        {
            return mRenderingEnabled;
        }
        set
        {
            if (mAnimatedRenderer == null)
            {
                return;
            }

            if (value == mRenderingEnabled)
            {
                return;
            }

            mRenderingEnabled = value;
            mAnimatedRenderer.enabled = value;
            
            if (mBrokenRenderer != null)
            {
                mBrokenRenderer.enabled = true;
            }
        }
    }

    /// <summary>
    /// Applied along local z after the rail rotation: +0.35 for Left, -0.35 for Right and 0 for
    /// Both.
    /// </summary>
    private float sideStepOffset
    {
        get
        {
            switch (lane)
            {
                case Lane.Left:
                    return 0.35f;
                case Lane.Right:
                    return -0.35f;
                case Lane.Both:
                    return 0f;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }

    /// <summary>
    /// Threshold on the catch runner's x in the car's local space; UpdateIgorCollision triggers
    /// once that x exceeds it, so the Combine reacts from 5 units on the negative side and the
    /// small car only from 2.
    /// </summary>
    private float catchRunnerTriggerDistance
    {
        get
        {
            switch (type)
            {
                case CarType.Small:
                    return -2;
                case CarType.Truck:
                    return -3;
                case CarType.Combine:
                    return -5f;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }

    /// <summary>
    /// Plays or stops the car's Animation only on a change, and does nothing before Start has found
    /// one.
    /// </summary>
    private bool animateDriving
    {
        get { return mDrivingAnimationEnabled; }
        set
        {
            if (mAnimator == null)
            {
                return;
            }

            if (mDrivingAnimationEnabled == value)
            {
                return;
            }

            mDrivingAnimationEnabled = value;
            if (value)
            {
                mAnimator.Play();
            }
            else
            {
                mAnimator.Stop();
            }
        }
    }

    public void Awake()
    {
        // The debris component may arrive serialized; it is only built here when absent.
        if (mDebrisComponent == null)
            mDebrisComponent = new DebrisComponent(this);

        // Guarantees a BoxCollider before LoadCarPrefab or SetBounds writes its center and size.
        if (mCollider == null)
        {
            mCollider = GetComponent<BoxCollider>();

            if (mCollider == null)
            {
                mCollider = gameObject.AddComponent<BoxCollider>();
            }
        }
    }

    private void OnRigidbodyActivate()
    {
        mRigidBody = mCarRootGO.AddComponent<Rigidbody>();
        mRigidBody.mass = 7f;
        mRigidBody.angularDrag = 0.7f;
        mRigidBody.detectCollisions = false;

        mCarCollider = mCarRootGO.AddComponent<BoxCollider>();
        mCarCollider.center = new Vector3(0f, 0.3f, 0f);
        mCarCollider.size = new Vector3(0f, 0.5f, 0.6f);
    }

    private void ProcessRigidbodyCollision(Collision iCollision)
    {
        Vector3 runnerOffset = transform.InverseTransformPoint(CommonObjects.runnerController.avatarPosition);

        float minimalOffset = 0.2f;
        if (Mathf.Abs(runnerOffset.z) < minimalOffset)
        {
            float side = lane == Lane.Left ? -minimalOffset : minimalOffset;

            runnerOffset = new Vector3(runnerOffset.x, runnerOffset.z, side);
        }

        float zMultiplier = 3f;
        runnerOffset = new Vector3(runnerOffset.x, runnerOffset.y, runnerOffset.z * zMultiplier);

        Vector3 hitPosition = transform.TransformPoint(new Vector3(Mathf.Clamp(runnerOffset.x, -4f, -2f), runnerOffset.y, runnerOffset.z));

        mRigidBody.AddExplosionForce(60f, hitPosition, 30f, 1f, ForceMode.VelocityChange);
    }

    public void Start()
    {
        if (transform.parent != null)
        {
            mTile = transform.parent.GetComponent<Tile>();
        }

        // Every positioning step needs the parent Tile; without one this only logs, and
        // UpdateColliderPosition and UpdateCarPosition then return early.
        if (mTile == null)
        {
            Debug.LogError("CarObstacle: Unable to get parent tile which is required to function properly.");
        }

        // A car root already serialized from the editor is reused; otherwise the models are
        // instantiated now.
        if (mCarRootGO == null)
        {
            LoadCarPrefab(type);
        }

        // A root made by LoadCarPrefab is an empty object, so the animation is usually found on a
        // child.
        if (mAnimator == null)
        {
            mAnimator = mCarRootGO.GetComponent<Animation>();

            if (mAnimator == null)
            {
                mAnimator = mCarRootGO.transform.GetComponentInChildren<Animation>();
            }
        }

        SetBounds(mType);

        if (Application.isEditor && !Application.isPlaying)
        {
            UpdateColliderPosition();
            UpdateCarPosition(0f);
        }

        // Every car starts disabled, hidden and out of liveCars until onPathPlacement enables it.
        enabled = false;
    }

    public void Update()
    {
        // Only runs in the editor outside play mode, so cars follow rail and lane edits live; in
        // play, ObsticleUpdate does the moving.
        if (!Application.isEditor || Application.isPlaying)
        {
            return;
        }

        UpdateColliderPosition();
        UpdateCarPosition(0f);
    }

    public override void ObsticleUpdate(float iDeltaTime)
    {
        if (!mEnabled)
        {
            return;
        }

        // The car is moved first so that the catch-runner check reads this frame's car transform.
        UpdateCarPosition(iDeltaTime);

        UpdateIgorCollision();

        mDebrisComponent.Update();
    }

    public override void OnCollidedByRunner(CollisionRespounce iResponse, Collision iCollision)
    {
        // Any runner hit stops the car moving; only a DestroyedCollider response also breaks it.
        isCollidedWithRunner = true;

        if (iResponse == CollisionRespounce.DestroyedCollider)
        {
            AnimateObstacleBreaking();
        }
    }

    public override void onPathPlacement()
    {
        // Reset runs before enabling so the car reappears intact; the motor loop is created once,
        // on the first placement in play mode, and reused afterwards.
        Reset();
        enabled = true;

        if (mSoundLooperSource == null && Application.isPlaying)
        {
            mSoundLooperSource = SoundSystem.CreateSoundLoop("Enviroment_CarMotor", SoundLooperSource.Type.Sfx);
        }

        if (mSoundLooperSource != null)
            mSoundLooperSource.enabled = true;
    }

    public override void onRelease()
    {
        // Disabling first removes the car from liveCars before its state is cleared.
        enabled = false;
        Reset();
    }

    /// <summary>
    /// Returns the car to its intact, moving state. Movement memory and collision flags are
    /// cleared, the motor loop is silenced until UpdateCarPosition sets its volume, the whole model
    /// is shown with broken variants hidden, and debris and the collider box are restored.
    /// </summary>
    private void Reset()
    {
        mLastRailPosition = 0f;
        isCollidedWithRunner = false;
        isCollidedWithCatchRunner = false;
        mRailAngle = 0f;
        mLastTile = null;
        mLastSampleDistance = 0f;
        mLastRunnerActiveRailLength = 0f;
        mMovementInerthia = 1f;

        if (mSoundLooperSource != null)
            mSoundLooperSource.volume = 0;

        mAnimatedCarGO.SetActive(true);
        if (mBrokenAnimatedCarGO != null)
        {
            mBrokenAnimatedCarGO.SetActive(false);
        }
        if (mBrokenPancakeCarGO != null)
        {
            mBrokenPancakeCarGO.SetActive(false);
        }

        mBrokenMode = false;
        mDebrisComponent.Reset();
        SetBounds(mType);
    }

    public override void AnimateObstacleBreaking()
    {
        // The collider goes off at once so the runner passes through; the Combine has no broken
        // models, so for it only the glass particles and the break sound play.
        mCollider.enabled = false;
        mAnimatedCarGO.SetActive(false);

        Vector3 particleRotation = transform.eulerAngles + new Vector3(-90f, -90f, 0f);
        Vector3 particlePosition = transform.TransformPoint(0.3f, 0f, 0f);
        CommonObjects.fxManager.SpawnParticle(FxParticleWrapper.ParticleType.GlassDebris, particlePosition, particleRotation);

        SoundSystem.PlayAudioClipGroup("Enviroment_ObstacleBreak", CrushSoundGroup.Car.ToString());

        if (mSoundLooperSource != null)
            mSoundLooperSource.enabled = false;

        if (type == CarType.Small || type == CarType.Truck)
        {
            // A pancake model is used when the runner is jumping above 0.3 height and the type has
            // one; otherwise a side-specific crush animation plays.
            if (mBrokenPancakeCarGO != null && CommonObjects.runnerController.isJumping && CommonObjects.runnerController.jumpHeight > 0.3f)
            {
                mBrokenPancakeCarGO.SetActive(true);
            }
            else if (mBrokenAnimatedCarGO != null)
            {
                mBrokenAnimatedCarGO.SetActive(true);
                Animation animation = mBrokenAnimatedCarGO.GetComponent<Animation>();

                string animationName = null;
                // Integer Random.Range excludes its upper bound, so one of the three clips per
                // side is chosen; Right and Both share the right-side clips.
                if (lane == Lane.Left)
                {
                    int rand = UnityEngine.Random.Range(0, 3);

                    switch (rand)
                    {
                        case 0: animationName = "Crush_LeftSide_1"; break;
                        case 1: animationName = "Crush_LeftSide_2"; break;
                        case 2: animationName = "Crush_LeftSide_3"; break;
                    }
                }
                else
                {
                    int rand = UnityEngine.Random.Range(0, 3);

                    switch (rand)
                    {
                        case 0: animationName = "Crush_RightSide_1"; break;
                        case 1: animationName = "Crush_RightSide_2"; break;
                        case 2: animationName = "Crush_RightSide_3"; break;
                    }
                }

                // Runner speed above 5.5 speeds up the crush clip by up to 30%: at speed 6.5 the
                // clamp gives 1 and the lerp gives 0.15, so the clip runs at 1.15; at 5.5 or below
                // it stays at 1, and at 7.5 or above it reaches 1.3.
                float runnerSpeedMagnitude = Mathf.Clamp(CommonObjects.runnerController.speed - 5.5f, 0f, 2f);
                float animationSpeedMagnitude = Mathf.Lerp(0, 0.3f, runnerSpeedMagnitude / 2f);

                animation[animationName].speed = 1 + animationSpeedMagnitude;
                animation.Play(animationName);

                mDebrisComponent.ProcessObstacleBreaking(0.3f);
            }
        }
    }

    /// <summary>
    /// Places the collider object on the tile's main rail at railTimePosition, turns it about y by
    /// the value GetRailTimePoint returns through its out parameter, and shifts it into its lane.
    /// </summary>
    private void UpdateColliderPosition()
    {
        if (mTile == null)
        {
            return;
        }

        float railPosition;
        transform.position = mTile.GetRailTimePoint(Tile.RailType.Main, railTimePosition, out railPosition);
        transform.eulerAngles = new Vector3(0f, railPosition, 0f);
        transform.Translate(new Vector3(0f, 0f, sideStepOffset));
    }

    /// <summary>
    /// Measures how far the runner is behind the car, then either samples the path ahead of the
    /// runner or coasts on the last tile. It then smooths yaw and roll, places the car root and
    /// sets the motor volume by distance.
    /// </summary>
    private void UpdateCarPosition(float iDeltaTime)
    {
        if (rigidbodyMode)
        {
            return;
        }

        if (mTile == null)
        {
            return;
        }

        if (Application.isEditor && !Application.isPlaying)
        {
            // In edit mode the car simply sits on the collider with no rotation of its own.
            mCarRootGO.transform.position = transform.position;
            mCarRootGO.transform.localEulerAngles = Vector3.zero;
            return;
        }

        RoadRunner runner = CommonObjects.runnerController;

        // Distance is measured along the collider's local x: a runner at local x -3 gives 2.75,
        // and with speedModification 0 the path is sampled 2.75 × 1.7 = 4.675 ahead of the runner.
        float carDistanceToRunner = -transform.InverseTransformPoint(runner.railPosition).x - 0.25f;

        float carMovementDistance = carDistanceToRunner * 1.7f * (1f + speedModification);

        // Once the runner reaches local x -0.25 or beyond, the value goes negative and the car
        // switches to coasting on its last tile.
        bool lastTile = carDistanceToRunner < -0f;

        // A car that has been hit keeps its last pose, and its motor volume stops updating.
        if (isCollidedWithRunner)
        {
            return;
        }
        float angle;
        Vector3 pos;
        if (!lastTile)
        {
            pos = ProcessCarMovemenUnbounded(runner, carMovementDistance, iDeltaTime, out angle);
        }
        else
        {
            pos = ProcessCarMovemenOnLastTile(iDeltaTime, out angle);
        }

        mRailAngle = SmoothRailAngle(mRailAngle, angle, iDeltaTime);

        float deltaY = mLastCarPosition.y - pos.y;

        // Height change drives the roll: a drop of 0.01 between frames targets 9 degrees, eased at
        // half the yaw rate.
        mTestAngle = SmoothRailAngle(mTestAngle, deltaY * 180 * 5, iDeltaTime * 0.5f);

        mCarRootGO.transform.position = pos;
        mCarRootGO.transform.eulerAngles = new Vector3(0f, mRailAngle, mTestAngle);
        // The lane shift is applied after rotation so it is sideways to the car's heading.
        mCarRootGO.transform.Translate(new Vector3(0f, 0f, sideStepOffset));

        mLastCarPosition = pos;

        // Volume falls linearly with distance and is then scaled by 1.2: at distance 2 it is 0.7 ×
        // 1.2 = 0.84, and from about 6.67 onward it is 0.
        if (mSoundLooperSource != null)
            mSoundLooperSource.volume = Mathf.Clamp01(1f - Mathf.Abs(carDistanceToRunner * 0.15f)) * 1.2f;
    }

    /// <summary>
    /// Finds the car's path point by sampling iCarDistanceToRunner ahead of the runner's tile and
    /// rail, but keeps the car from driving into a blocked tile between its own tile and that
    /// point.
    /// </summary>
    private Vector3 ProcessCarMovemenUnbounded(RoadRunner iRunner, float iCarDistanceToRunner, float iDeltaTime, out float outAngle)
    {
        float sampleDistance;
        float railLength;
        int tileIndex;
        BezierCurve activeRail;

        RoadRunner runner = CommonObjects.runnerController;

        if (!runner.knockedOut)
        {
            // While the runner is up, the runner's tile, rail and the sample distance are stored
            // so coasting can continue from them after a knock-out.
            sampleDistance = iCarDistanceToRunner;
            mLastSampleDistance = iCarDistanceToRunner;
            railLength = runner.tileLength;
            tileIndex = runner.tileIndex;
            activeRail = runner.activeRail;

            mLastRunnerActiveRailLength = railLength;
            mLastRunnerActiveTile = runner.tileIndex;
            mLastRunnerActiveRail = runner.activeRail;
        }
        else
        {
            // After a knock-out the car coasts. Inertia eases toward 0 at rate 2·dt, and each step
            // is 5·dt·inertia; for example, dt 0.02 from inertia 1 gives 0.96 and a step of 0.096.
            // The sampled distance is one such step short of the stored one and is clamped to
            // 0–100.
            mMovementInerthia = Mathf.Lerp(mMovementInerthia, 0f, iDeltaTime * 2f);
            float sampleStep = iDeltaTime * 5f * mMovementInerthia;
            mLastSampleDistance -= sampleStep;
            sampleDistance = Mathf.Clamp(mLastSampleDistance - sampleStep, 0f, 100f);
            railLength = mLastRunnerActiveRailLength;
            tileIndex = mLastRunnerActiveTile;
            activeRail = mLastRunnerActiveRail;

        }

        Tile selectedTile;
        BezierCurve selectedTileRail;
        float railPosition;
        int selectedTileIndex;
        bool endReached;
        CommonObjects.pathController.GetTileAtDistanceFrom(tileIndex, activeRail, railLength, sampleDistance, out selectedTile, out selectedTileRail,
            out railPosition, out selectedTileIndex, out endReached);

        // Rendering first follows whether the path search ran past its end; a blocking tile found
        // in the loop below overrides that.
        renderingEnabled = !endReached;

        bool drivingAnimationEnabled = true;

        int lastSearchTileIndex = selectedTileIndex;
        // Walks from the car's own tile to the sampled tile, skipping tiles that fail to load, are
        // Clean, have no configuration, or are Free in the car's lane.
        for (int i = mTile.pathIndex; i <= lastSearchTileIndex; i++)
        {
            Tile obstacelTargetTile;
            BezierCurve obstacleTargetTileRail;
            RoadBuilder.TileRequestResult tileResult = CommonObjects.pathController.GetTile(i, out obstacleTargetTileRail, out obstacelTargetTile);

            if (tileResult != RoadBuilder.TileRequestResult.Ok)
            {
                continue;
            }

            if (obstacelTargetTile.type == Tile.TileType.Clean)    
            {
                continue;
            }

            if (obstacelTargetTile.obstacleConfiguration == null || obstacelTargetTile.obstacleConfiguration.Length == 0)
            {
                continue;
            }

            // Configuration index 0 is checked for the left lane and index 2 for the right. A
            // Both-lane car only skips a tile when both are Free.
            if (lane == Lane.Both && obstacelTargetTile.obstacleConfiguration[0] == Tile.ObstacleConfiguration.Free && obstacelTargetTile.obstacleConfiguration[2] == Tile.ObstacleConfiguration.Free
                || lane == Lane.Left && obstacelTargetTile.obstacleConfiguration[0] == Tile.ObstacleConfiguration.Free || lane == Lane.Right && obstacelTargetTile.obstacleConfiguration[2] == Tile.ObstacleConfiguration.Free)
            {
                continue;
            }

            // The last blocking tile in the walk wins. The car is held on it 1 unit short of its
            // obstacleStartPoint and animates only while the sampled position is still before that
            // stop; for example, with a start point of 10, a sample of 12 is clamped to 9 and the
            // animation stops.
            selectedTile = obstacelTargetTile;
            selectedTileRail = obstacleTargetTileRail;
            selectedTileIndex = i;
            renderingEnabled = true;

            drivingAnimationEnabled = railPosition < obstacelTargetTile.obstacleStartPoint - 1f;
            railPosition = Mathf.Clamp(railPosition, 0, obstacelTargetTile.obstacleStartPoint - 1f);
        }

        animateDriving = drivingAnimationEnabled;

        float railAngle;
        Vector3 railPositionVector = selectedTile.TransformRail(selectedTileRail, railPosition, out railAngle);
        // Stored for last-tile coasting, which reverses from this tile and position.
        mLastRailPosition = railPosition;
        mLastTileIndex = selectedTileIndex;
        outAngle = railAngle;
        return railPositionVector;
    }

    /// <summary>
    /// Used once the runner has passed the car. It decays inertia as in the knock-out case and
    /// moves mLastRailPosition back by each step, clamped to 0–100, on the tile stored by the last
    /// unbounded move; if that tile can no longer be fetched, the car holds its current pose and
    /// angle.
    /// </summary>
    private Vector3 ProcessCarMovemenOnLastTile(float iDeltaTime, out float outAngle)
    {
        Tile tile;
        BezierCurve activeRail;
        RoadBuilder.TileRequestResult result = CommonObjects.pathController.GetTile(mLastTileIndex, out activeRail, out tile);
        if (result != RoadBuilder.TileRequestResult.Ok)
        {
            outAngle = mRailAngle;
            return mCarRootGO.transform.position;
        }

        mMovementInerthia = Mathf.Lerp(mMovementInerthia, 0f, iDeltaTime * 2f);
        float sampleStep = iDeltaTime * 5f * mMovementInerthia;
        mLastRailPosition -= sampleStep;
        float railPosition = Mathf.Clamp(mLastRailPosition, 0f, 100f);
        float railAngle;
        Vector3 pos = tile.TransformRail(activeRail, railPosition, out railAngle);

        renderingEnabled = true;
        outAngle = railAngle;

        return pos;
    }

    /// <summary>
    /// Checks the catch runner against the car root's transform: the runner must be within 0.8
    /// sideways (local z) and beyond catchRunnerTriggerDistance on local x.
    /// </summary>
    private void UpdateIgorCollision()
    {
        if (isCollidedWithCatchRunner)
        {
            return;
        }

        CatchRunner catchRunner = CommonObjects.catchRunner;

        Vector3 runnerInCarCoordSpace = mCarRootGO.transform.InverseTransformPoint(catchRunner.railPosition);

        if (Mathf.Abs(runnerInCarCoordSpace.z) > 0.8f)
        {
            return;
        }

        bool colloisionDetected = runnerInCarCoordSpace.x > catchRunnerTriggerDistance;

        if (colloisionDetected)
        {
            if (runnerInCarCoordSpace.x < 1)
            {
                catchRunner.ProcessCarCollision(type, lane);
            }

            // The flag is set even when x is 1 or more, so a catch runner already past the car's
            // front never gets the collision call later in this placement.
            isCollidedWithCatchRunner = true;
        }
    }

    /// <summary>
    /// Eases toward the target with LerpAngle, taking the shortest way round, at a rate of 12·dt,
    /// so at dt 0.02 about 24% of the gap closes per frame.
    /// </summary>
    private float SmoothRailAngle(float iOriginalAngle, float iTargetAngle, float iDeltaTime)
    {
        float angleResult = Mathf.LerpAngle(iOriginalAngle, iTargetAngle, iDeltaTime * 12f);
        return angleResult;
    }

    /// <summary>
    /// Builds a fresh Car Root under this object and fills it with the animated model plus any
    /// broken, pancake and debris models for the type; the Combine lists only an animated model.
    /// </summary>
    private void LoadCarPrefab(CarType iCarType)
    {
        GameObject emptyGameObject = new GameObject("Car Root");
        emptyGameObject.transform.parent = transform;
        mCarRootGO = emptyGameObject;

        string animatedPath;

        string brokenPath = null;
        string pancakePath = null;
        string debrisPath = null;

        switch (iCarType)
        {
            case CarType.Small:
                animatedPath = "Environment/Obstacles/Cars/Obstacle_SmallCar";
                brokenPath = "Environment/Obstacles/Cars/Obstacle_SmallCar_broken";
                pancakePath = "Environment/Obstacles/Cars/Obstacle_SmallCar_broken_Pancake";
                debrisPath = "Environment/Obstacles/Cars/Obstacle_SmallCar_Debris";
                break;
            case CarType.Truck:
                animatedPath = "Environment/Obstacles/Cars/Obstacle_Truck";

                brokenPath = "Environment/Obstacles/Cars/Obstacle_Truck_broken";
                pancakePath = "Environment/Obstacles/Cars/Obstacle_Truck_broken_pancake";
                debrisPath = "Environment/Obstacles/Cars/Obstacle_Truck_Debris";
                break;
            case CarType.Combine:
                animatedPath = "Environment/Obstacles/Cars/Obstacle_Tractor";
                break;
            default:
                throw new ArgumentOutOfRangeException("iCarType", iCarType, null);
        }

        GameObject animatedPrefab = Resources.Load(animatedPath) as GameObject;

        if (animatedPrefab == null)
        {
            Debug.LogError("Car Obstacle: Unable to load animated prefab. Obstacle must have animated prefab to function.");
        }

        GameObject animatedObstacle = Instantiate(animatedPrefab);
        animatedObstacle.transform.parent = mCarRootGO.transform;
        animatedObstacle.transform.localPosition = Vector3.zero;
        animatedObstacle.transform.localEulerAngles = Vector3.zero;
        mAnimatedCarGO = animatedObstacle;

        // Optional parts are parented under the new root, zeroed locally and left inactive; a
        // missing path or prefab yields null, which Reset and AnimateObstacleBreaking check for.
        Func<string, GameObject> loadOptionalPart = (string iPath) =>
        {
            if (string.IsNullOrEmpty(iPath))
            {
                return null;
            }

            GameObject brokenPrefab = Resources.Load(iPath) as GameObject;
            if (brokenPrefab == null)
            {
                return null;
            }

            GameObject brokenInstance = Instantiate(brokenPrefab);
            brokenInstance.transform.parent = emptyGameObject.transform;
            brokenInstance.transform.localPosition = Vector3.zero;
            brokenInstance.transform.localEulerAngles = Vector3.zero;
            brokenInstance.SetActive(false);

            return brokenInstance;
        };

        mBrokenAnimatedCarGO = loadOptionalPart(brokenPath);
        mBrokenPancakeCarGO = loadOptionalPart(pancakePath);
        mDebrisRootGO = loadOptionalPart(debrisPath);

        // Debris is the one optional part activated here; DebrisComponent receives it, or null for
        // the Combine.
        if (mDebrisRootGO != null)
            mDebrisRootGO.SetActive(true);

        mDebrisComponent.mParentObstacle = this;
        mDebrisComponent.LoadDebris(mDebrisRootGO);
    }

    /// <summary>
    /// Sizes the obstacle's BoxCollider per type; z is the sideways width (0.5, 0.6 and 0.966), and
    /// the centre sits on negative local x.
    /// </summary>
    private void SetBounds(CarType iCarType)
    {
        Bounds bounds;
        switch (iCarType)
        {
            case CarType.Small:
                bounds = new Bounds(new Vector3(-0.36f, 0.3027179f, 0), new Vector3(0.476f, 0.5809358f, 0.5f));
                break;
            case CarType.Truck:
                bounds = new Bounds(new Vector3(-0.2916222f, 0.5037716f, 0), new Vector3(0.466965f, 1.035843f, 0.6f));
                break;
            case CarType.Combine:
                bounds = new Bounds(new Vector3(-0.3596f, 0.4576f, 0), new Vector3(0.5595f, 0.9987f, 0.966f));
                break;
            default:
                throw new ArgumentOutOfRangeException("iCarType", iCarType, null);
        }

        mCollider.center = bounds.center;
        mCollider.size = bounds.size;
    }
}
