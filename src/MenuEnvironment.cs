/*
 * Builds and drives the main-menu backdrop: a menu tile, sky dome, moon glow, castle and table
 * props, a ball that flies from an animated path into the catch character's hand, belts, lightning
 * FX and a directional light. Initialize must run before anything else. Enable shows the props and
 * can start a state machine that goes Warmup, Awake, TimeSuspended, while StartRunSequence jumps
 * to StartRun, which calls back and ends in None. Update, called each frame, clamps delta time,
 * runs the current state's step, then places the ball. The states share mAnimationStateTime, which
 * every state change resets, and they drive the avatars' animators, TimeScaleController and the
 * belt pose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MenuEnvironment
{
    /// <summary>
    /// Seconds of clamped update time each timed state lasts; progress is elapsed time divided by
    /// these.
    /// </summary>
    private const float StateDurationAwake = 10.0f;
    private const float StateDurationStartRun = 2.0f;

    /// <summary>
    /// Number of Update calls spent in Warmup before Awake: 60 when Enable asked for a slow warmup,
    /// else 4.
    /// </summary>
    private const int SlowWarmupStateUpdates = 60;
    private const int FastWarmupStateUpdates = 4;

    /// <summary>
    /// Curves loaded in Initialize and evaluated with a state's 0..1 progress.
    /// </summary>
    private AnimationCurve mTimeDilationIn;
    private AnimationCurve mTimeDilationOut;
    private AnimationCurve mIgorBallAnimationBland;
    private AnimationCurve mFxAnimationIn;
    private AnimationCurve mLightAnimation;

    /// <summary>
    /// Set as a side effect of LoadEnvironmentTile; stays null if the catalog has no matching set,
    /// yet the ball and belt loads read its locations.
    /// </summary>
    private MenuSetData mMenuSetData;

    private MeshRenderer mEnvironmentTileRenderer;
    private GameObject mEnvironmentTileGo;
    private Tile mEnvironmentTile;

    private GameObject[] mCastleSprites;
    private bool mEnabled;
    private GameObject mRoot;
    private GameObject mSkyDome;
    private MeshRenderer mSkyDomeRenderer;
    private GameObject mMoonGlow;
    private MeshRenderer mMoonGlowRenderer;
    private float mMoonGlowAlpha;
    private AnimationState mAnimationState;
    /// <summary>
    /// Seconds accumulated in the current state; OnAnimationStateChange sets it back to 0.
    /// </summary>
    private float mAnimationStateTime;
    private int mWarmupUpdatesCount;
    private GameObject mIgorBallAnimationGo;
    private Animation mIgorBallAnimation;
    private GameObject mIgorBallAnimationBone;
    private MeshRenderer mIgorBallRenderer;
    private GameObject mIgorBallGo;
    private GameObject mBallGlow;
    private MeshRenderer mBallGlowRenderer;
    private float mBallGlowAlpha;
    private bool mSlowWarmUp;
    private GameObject mBeltSmallGo;
    private SkinnedMeshRenderer mBeltSmallRenderer;
    private Animation mBeltSmallAnimation;
    private GameObject mBeltBigGo;
    private SkinnedMeshRenderer mBeltBigRenderer;
    private Animation mBeltBigAnimation;
    private readonly Vector3 SkyDomePosition = new Vector3(0, 0, 0);
    private readonly Vector3 SkyDomeRotation = new Vector3(0, 0, 0);
    /// <summary>
    /// Stored by StartRunSequence and invoked once StartRun finishes.
    /// </summary>
    private Action mRunSequenceFinishCallback;
    private GameObject[] mZombieTables;
    private float mBeltAnimationTime;
    private Light mLightSource;
    private TableFxAnimationController mLightningFxController;
    private bool mBlockAvatarAnimationUpdate;

    /// <summary>
    /// The setter ignores a repeated value, so the timer reset and per-state setup run only on a
    /// real change.
    /// </summary>
    private AnimationState animationState
    {
        get { return mAnimationState; }
        set
        {
            if (value == mAnimationState)
            {
                return;
            }

            mAnimationState = value;
            OnAnimationStateChange(value);
        }
    }

    public MenuSetData menuSetData
    {
        get { return mMenuSetData; }
    }

    public bool enabled
    {
        get
        {
            return mEnabled;
        }
        private set
        {
            mEnabled = value;
        }
    }

    /// <summary>
    /// Order matters: update steps advance with += 1, so Warmup leads to Awake, Awake to
    /// TimeSuspended, and StartRun to None. TimeSuspended has no timed exit; only StartRunSequence
    /// or Disable leave it.
    /// </summary>
    private enum AnimationState
    {
        Warmup,
        Awake,
        TimeSuspended,
        StartRun,
        None,
    }

    public Tile environmentTile
    {
        get { return mEnvironmentTile; }
    }

    /// <summary>
    /// Recomputed every Update by UpdateObjectsAnimations.
    /// </summary>
    public bool igorBallInTheAir { get; private set; }

    /// <summary>
    /// Speed 0 freezes both animators so the states can pose them by calling Play with an explicit
    /// normalized time each frame; false restores normal playback.
    /// </summary>
    private bool blockAvatarAnimationUpdate
    {
        get { return mBlockAvatarAnimationUpdate; }
        set
        {
            mBlockAvatarAnimationUpdate = value;
            if (value)
            {
                CommonObjects.runnerController.avatar.animator.speed = 0;
                CommonObjects.catchRunner.avatar.animator.speed = 0;
            }
            else
            {
                CommonObjects.runnerController.avatar.animator.speed = 1;
                CommonObjects.catchRunner.avatar.animator.speed = 1;
            }
        }
    }

    private bool tileRendererEnabled
    {
        get { return mEnvironmentTileRenderer.enabled; }
        set { mEnvironmentTileRenderer.enabled = value; }
    }

    private bool skyDomeRendererEnabled
    {
        get { return mSkyDomeRenderer.enabled; }
        set { mSkyDomeRenderer.enabled = value; }
    }

    private bool moonGlowRendererEnabled
    {
        get { return mMoonGlowRenderer.enabled; }
        set { mMoonGlowRenderer.enabled = value; }
    }

    private bool igorBallRendererEnabled
    {
        get { return mIgorBallRenderer.enabled; }
        set { mIgorBallRenderer.enabled = value; }
    }

    /// <summary>
    /// Clamps to 0..1 and writes the shader's _Alpha only when the clamped value changes; setting
    /// 1.3 stores and writes 1.
    /// </summary>
    private float moonGlowAlpha
    {
        get
        {
            return mMoonGlowAlpha;
        }
        set
        {
            float clampedValue = Mathf.Clamp01(value);
            if (mMoonGlowAlpha == clampedValue)
            {
                return;
            }

            mMoonGlowAlpha = clampedValue;
            mMoonGlowRenderer.material.SetFloat("_Alpha", clampedValue);
        }
    }

    private float ballGlowAlpha
    {
        get
        {
            return mBallGlowAlpha;
        }
        set
        {
            float clampedValue = Mathf.Clamp01(value);
            if (mBallGlowAlpha == clampedValue)
            {
                return;
            }

            mBallGlowAlpha = clampedValue;
            mBallGlowRenderer.material.SetFloat("_Alpha", clampedValue);
        }
    }

    /// <summary>
    /// Enable points these at the small or big belt to match the runner's belt size; null until the
    /// first Enable.
    /// </summary>
    private SkinnedMeshRenderer activeBeltRenderer { get; set; }
    private Animation activeBeltAnimation { get; set; }

    /// <summary>
    /// Poses the active belt without playing it: does nothing before Enable chooses a belt or when
    /// the value is unchanged, otherwise sets the take's normalized time and samples it.
    /// </summary>
    private float beltAnimationTime
    {
        get { return mBeltAnimationTime; }
        set
        {
            if (activeBeltAnimation == null)
            {
                return;
            }
            if (mBeltAnimationTime == value)
            {
                return;
            }
            mBeltAnimationTime = value;

            string takeName = "Take 001";
            UnityEngine.AnimationState animationStateLocal = activeBeltAnimation[takeName];
            animationStateLocal.enabled = true;
            animationStateLocal.weight = 1;
            animationStateLocal.normalizedTime = value;
            // Sample applies the enabled state's pose at that time immediately.
            activeBeltAnimation.Sample();
        }
    }

    private GameObject activeBeltGo { get; set; }

    /// <summary>
    /// Must run once before Enable or Update, since every other method uses the objects created
    /// here.
    /// </summary>
    public void Initialize()
    {
        // Load and initialize props
        mEnvironmentTile = LoadEnvironmentTile(out mEnvironmentTileGo, out mEnvironmentTileRenderer);
        // The call above has already filled mMenuSetData, which the ball and belt loads below need
        // for their placement.
        mRoot = new GameObject("Menu Environment Root");
        mCastleSprites = LoadCastleSprites(mRoot);
        mZombieTables = LoadZombieTables(mRoot);
        mSkyDome = LoadSkyDome(mRoot, out mSkyDomeRenderer);
        mMoonGlow = LoadMoonGlow(mRoot, out mMoonGlowRenderer);
        mIgorBallAnimationGo = LoadIgorBallAnimationGo(mRoot, mMenuSetData, out mIgorBallAnimationBone, out mIgorBallAnimation);
        mIgorBallGo = LoadIgorBallAsCoin(mRoot, out mIgorBallRenderer);
        mBeltSmallGo = LoadBelt(mRoot, mMenuSetData, "Various/Menu Props/Belt/Belt_Small_animation_01", out mBeltSmallRenderer, out mBeltSmallAnimation);
        mBeltBigGo = LoadBelt(mRoot, mMenuSetData, "Various/Menu Props/Belt/Belt_Big_animation_01", out mBeltBigRenderer, out mBeltBigAnimation);


        mLightningFxController = new TableFxAnimationController(mRoot);
        mLightningFxController.postion = new Vector3(0.3966f, 0.773f, -0.0575f);

        GameObject lightSourceGo = new GameObject("Light Source");
        lightSourceGo.transform.parent = mRoot.transform;
        mLightSource = lightSourceGo.AddComponent<Light>();
        mLightSource.type = LightType.Directional;
        // Starts dark; the Awake state raises intensity along mLightAnimation and None sets it
        // back to 0.
        mLightSource.color = new Color32(0, 171, 255, 255);
        mLightSource.intensity = 0;

        // Load IgorBall animation configs
        mTimeDilationIn = CurveConfig.LoadCurveConfig("Various/Menu Props/Animations/TimeDilationInNewTest");
        mTimeDilationOut = CurveConfig.LoadCurveConfig("Various/Menu Props/Animations/TimeDilationOut");
        mIgorBallAnimationBland = CurveConfig.LoadCurveConfig("Various/Menu Props/Animations/IgorBallAnimationBland");
        mFxAnimationIn = CurveConfig.LoadCurveConfig("Various/Menu Props/Animations/FxAnimation");
        mLightAnimation = CurveConfig.LoadCurveConfig("Various/Menu Props/Animations/LightAnimation");
    }

    /// <summary>
    /// Hides the ball only if it is not mid-flight, sets lightning to full and lets the avatars'
    /// animators run again.
    /// </summary>
    public void OnRunStart()
    {
        if (igorBallInTheAir == false)
        {
            igorBallRendererEnabled = false;
        }
        mLightningFxController.animation = 1;
        blockAvatarAnimationUpdate = false;
    }

    /// <summary>
    /// Places a belt prefab at the player character's location plus a fixed offset, facing the
    /// set's yaw. A missing prefab logs an error and returns null with both outputs null.
    /// </summary>
    private GameObject LoadBelt(GameObject iRoot, MenuSetData iSetData, string iPrefabLocation, out SkinnedMeshRenderer outBeltSmallRenderer, out Animation outBeltSmallAnimation)
    {
        GameObject prefab = (Resources.Load(iPrefabLocation) as GameObject);
        if (prefab == null)
        {
            Debug.LogError("Menu Environment: Unable to load belt prefab at " + iPrefabLocation);
            outBeltSmallRenderer = null;
            outBeltSmallAnimation = null;
            return null;
        }

        GameObject beltSmallGo = GameObject.Instantiate(prefab);
        beltSmallGo.transform.parent = iRoot.transform;
        beltSmallGo.transform.position = iSetData.PlayerCharacterLocation + new Vector3(0.057f, 0.120f, 0.018f);
        beltSmallGo.transform.eulerAngles = new Vector3(0, iSetData.PlayerCharacterRotation, 0);
        outBeltSmallRenderer = beltSmallGo.GetComponentInChildren<SkinnedMeshRenderer>();
        // Hidden and stopped here so only Enable shows it and only beltAnimationTime moves it.
        outBeltSmallRenderer.enabled = false;
        outBeltSmallAnimation = beltSmallGo.GetComponent<Animation>();
        outBeltSmallAnimation.Stop();
        return beltSmallGo;
    }

    /// <summary>
    /// Expected once per frame while enabled; Enable also calls it once with 0.
    /// </summary>
    public void Update(float iDeltaTime)
    {
        // A long frame counts as at most 0.02 s, so a 0.1 s frame advances states by only 0.02 and
        // Awake needs at least 500 updates.
        float deltaTime = Mathf.Clamp(iDeltaTime, 0, 0.02f);
        mAnimationStateTime += deltaTime;

        switch (animationState)
        {
            case AnimationState.Warmup:
                UpdateWarmupState(deltaTime);
                break;
            case AnimationState.Awake:
                UpdateAwakeState(deltaTime);
                break;
            case AnimationState.TimeSuspended:
                UpdateTimeSuspendedState(deltaTime);
                break;
            case AnimationState.StartRun:
                UpdateStartRunState(deltaTime);
                break;
            case AnimationState.None:
            default:
                break;
        }

        // Runs in every state, None included, so the ball keeps tracking the hand.
        UpdateObjectsAnimations(deltaTime);
    }

    /// <summary>
    /// Places the ball each frame, either along its animated arc into the catch character's hand or
    /// sitting in the hand.
    /// </summary>
    private void UpdateObjectsAnimations(float iDeltaTime)
    {
        // Swings between 0.4 and 0.8 with unscaled time, so time dilation does not affect it.
        moonGlowAlpha = Mathf.Sin(Time.unscaledTime) * 0.2f + 0.6f;
        const int IgorballHoldingStateHash = 1432961145;
        CatchAvatar catchAvatar = CommonObjects.catchRunner.avatar;
        // The catch avatar is holding the ball when its current state hash equals this constant.
        bool igorBallHeldByCatcher = catchAvatar.stateNameHush == IgorballHoldingStateHash;

        // Offset in the hand bone's local space, converted to world space.
        Vector3 igorBallHandPosition = catchAvatar.rightHandBone.TransformPoint(new Vector3(-0.0178f, 0.065f, 0));

        float igorBallAnimationNormalizedTime;
        if (igorBallHeldByCatcher)
        {
            // Starts the arc a quarter of the way into the holding state: normalized time 0.25
            // gives 0, 0.5 gives 0.425, and about 0.84 or later gives 1.
            float stateWeight = Mathf.Clamp01((catchAvatar.stateNormalizedTime - 0.25f) * 1.7f);
            igorBallAnimationNormalizedTime = stateWeight;
        }
        else
        {
            // Outside the holding state the ball animation sits at its start during Warmup and
            // Awake and at its end afterwards.
            if (animationState == AnimationState.Warmup || animationState == AnimationState.Awake)
            {
                igorBallAnimationNormalizedTime = 0;
            }
            else
            {
                igorBallAnimationNormalizedTime = 1;
            }
        }

        string takeName = "Take 001";
        UnityEngine.AnimationState animationStateLocal = mIgorBallAnimation[takeName];
        animationStateLocal.enabled = true;
        animationStateLocal.weight = 1;
        animationStateLocal.normalizedTime = igorBallAnimationNormalizedTime;
        mIgorBallAnimation.Sample();

        if (igorBallHeldByCatcher)
        {
            float stateTime = catchAvatar.stateNormalizedTime;
            // The arc's anchor drifts between two points near the catch character over the state;
            // stateTime × 0.9 keeps it from reaching the second point.
            Vector3 igorBallTop1 = mMenuSetData.CatchCharacterLocation + new Vector3(0.057f, 0.105f, 0.060f);
            Vector3 igorBallTop2 = mMenuSetData.CatchCharacterLocation + new Vector3(0.040f, 0.105f, 0.050f);
            Vector3 igorBallAnimationTopPosition = Vector3.Lerp(igorBallTop1, igorBallTop2, stateTime * 0.9f);
            mIgorBallAnimationGo.transform.position = igorBallAnimationTopPosition;
            Vector3 igorBallAnimationBottomBonePosition = mIgorBallAnimationBone.transform.position;
            float igorBallAnimationBlandValue = mIgorBallAnimationBland.Evaluate(stateTime);
            // Blends the visible ball from the animated bone toward the hand as the curve rises to
            // 1.
            mIgorBallGo.transform.position = Vector3.Lerp(igorBallAnimationBottomBonePosition, igorBallHandPosition, igorBallAnimationBlandValue);
            // Counts as airborne until the blend reaches 0.85.
            igorBallInTheAir = igorBallAnimationBlandValue < 0.85;
        }
        else
        {
            mIgorBallGo.transform.position = igorBallHandPosition;
            // Returns the arc anchor to the offset used when it was created.
            mIgorBallAnimationGo.transform.position = mMenuSetData.CatchCharacterLocation + new Vector3(0.057f, 0.120f, 0.018f);
            igorBallInTheAir = false;
        }
    }

    /// <summary>
    /// Resets the state timer and does each state's one-time setup.
    /// </summary>
    private void OnAnimationStateChange(AnimationState iValue)
    {
        mAnimationStateTime = 0;

        if (iValue == AnimationState.Warmup)
        {
            mWarmupUpdatesCount = 0;
        }
        else if (iValue == AnimationState.Awake)
        {
        }
        else if (iValue == AnimationState.TimeSuspended)
        {
            // Snaps both avatars to 95% through Idle and clears the Idle trigger, then crossfades
            // each over 0.5 s into its own looping state.
            CommonObjects.runnerController.avatar.animator.Play("Idle", 0, 0.95f);
            CommonObjects.catchRunner.avatar.animator.Play("Idle", 0, 0.95f);
            CommonObjects.runnerController.avatar.animator.ResetTrigger("Idle");
            CommonObjects.catchRunner.avatar.animator.ResetTrigger("Idle");
            CommonObjects.runnerController.avatar.animator.CrossFade("Idle_Loop", 0.5f);

            CommonObjects.catchRunner.avatar.animator.CrossFade("Idle Loop", 0.5f);
        }
        else if (iValue == AnimationState.StartRun)
        {
        }
        else if (iValue == AnimationState.None)
        {
            // Entering None turns off lightning and the light.
            mLightningFxController.animation = 0;
            mLightSource.intensity = 0;
        }
    }

    /// <summary>
    /// Holds both avatars at the first frame of Idle with their animators frozen and the belt at 0.
    /// With a fast warmup, Enable's Update(0) is update 1, so three more frames reach 4 and move to
    /// Awake.
    /// </summary>
    private void UpdateWarmupState(float iDeltaTime)
    {
        ++mWarmupUpdatesCount;
        TimeScaleController.manualControlTimeScale = 1;
        CommonObjects.runnerController.avatar.animator.Play("Idle", 0, 0f);
        CommonObjects.catchRunner.avatar.animator.Play("Idle", 0, 0f);
        blockAvatarAnimationUpdate = true;
        beltAnimationTime = 0;
        int statesRequirement = mSlowWarmUp ? SlowWarmupStateUpdates : FastWarmupStateUpdates;
        if (mWarmupUpdatesCount >= statesRequirement)
        {
            animationState += 1;
        }
    }

    /// <summary>
    /// Puts the belt at its end and lets the avatars animate freely; the state stays until
    /// StartRunSequence or Disable.
    /// </summary>
    private void UpdateTimeSuspendedState(float iDeltaTime)
    {
        TimeScaleController.manualControlTimeScale = 1;
        beltAnimationTime = 1f;
        blockAvatarAnimationUpdate = false;
    }

    /// <summary>
    /// Drives the Idle pose and belt from one dilated progress value, so avatars and belt move in
    /// step. At 5 s progress is 0.5; at 10 s the state moves to TimeSuspended.
    /// </summary>
    private void UpdateAwakeState(float iDeltaTime)
    {
        float stateProgress = mAnimationStateTime / StateDurationAwake;

        TimeScaleController.manualControlTimeScale = 1;

        float dilatedStateProgress = mTimeDilationIn.Evaluate(stateProgress);

        CommonObjects.runnerController.avatar.animator.Play("Idle", 0, dilatedStateProgress);
        CommonObjects.catchRunner.avatar.animator.Play("Idle", 0, dilatedStateProgress);
        blockAvatarAnimationUpdate = true;
        beltAnimationTime = dilatedStateProgress;

        mLightningFxController.animation = mFxAnimationIn.Evaluate(stateProgress);
        mLightSource.intensity = mLightAnimation.Evaluate(stateProgress);

        if (stateProgress >= 1f)
        {
            animationState += 1;
        }
    }

    /// <summary>
    /// Sets the time scale from TimeDilationOut for 2 s, then invokes the callback and moves to
    /// None.
    /// </summary>
    private void UpdateStartRunState(float iDeltaTime)
    {
        float stateProgress = mAnimationStateTime / StateDurationStartRun;

        mLightningFxController.animation = 1;
        TimeScaleController.manualControlTimeScale = mTimeDilationOut.Evaluate(stateProgress);
        blockAvatarAnimationUpdate = false;

        if (stateProgress >= 1f)
        {
            if (mRunSequenceFinishCallback != null)
            {
                // The callback runs before the state change, so it sees StartRun still active.
                mRunSequenceFinishCallback();
            }

            animationState += 1;
        }
    }

    /// <summary>
    /// Releases the stored environment tile, then hides the menu if it is showing.
    /// </summary>
    public void EnvironmentReleaseHandler(Tile itile)
    {
        mEnvironmentTile.onRelease();
        if (enabled)
            Disable();
    }

    /// <summary>
    /// Works from any state; if already in StartRun, the timer is not restarted but the callback is
    /// replaced.
    /// </summary>
    public void StartRunSequence(Action iFinishCallback)
    {
        mRunSequenceFinishCallback = iFinishCallback;
        animationState = AnimationState.StartRun;
    }

    /// <summary>
    /// Hides every prop, unfreezes the animators, optionally resets both avatars to their awake
    /// pose, and ends in None.
    /// </summary>
    public void Disable(bool iCharactersPropAwakePose = false)
    {
        tileRendererEnabled = false;
        skyDomeRendererEnabled = false;
        moonGlowRendererEnabled = false;
        igorBallRendererEnabled = false;
        blockAvatarAnimationUpdate = false;

        // Skipped before the first Enable, when no belt has been chosen yet.
        if (activeBeltRenderer != null)
        {
            beltAnimationTime = 0;
            activeBeltAnimation.Stop();
            activeBeltRenderer.enabled = false;
        }

        if (mCastleSprites != null)
        {
            foreach (var castleSprite in mCastleSprites)
            {
                castleSprite.SetActive(false);
            }
        }
        if (mZombieTables != null)
        {
            foreach (var zombieTable in mZombieTables)
            {
                zombieTable.SetActive(false);
            }
        }

        if (iCharactersPropAwakePose)
        {
            CommonObjects.catchRunner.avatar.ResetAnimationStates();
            CommonObjects.catchRunner.avatar.SetAwakePose();
            CommonObjects.runnerController.avatar.ResetAnimationStates();
            CommonObjects.runnerController.avatar.SetAwakePose();
        }
        mLightSource.intensity = 0;

        animationState = AnimationState.None;
        enabled = false;
    }

    /// <summary>
    /// Shows the props, picks the belt for the runner's belt size and shows one castle and one
    /// table. With iPlayAnimation it resets the avatars and starts Warmup; otherwise the state is
    /// left as it was.
    /// </summary>
    public void Enable(bool iWarmup, bool iPlayAnimation)
    {
        tileRendererEnabled = true;
        skyDomeRendererEnabled = true;
        moonGlowRendererEnabled = true;
        igorBallRendererEnabled = true;
        mLightSource.intensity = 0;

        CharacterData characterData = CommonObjects.runnerController.avatar.mData;
        if (characterData.beltSize == CharacterData.BeltSize.Small)
        {
            activeBeltGo = mBeltSmallGo;
            activeBeltAnimation = mBeltSmallAnimation;
            activeBeltRenderer = mBeltSmallRenderer;
        }
        else
        {
            activeBeltGo = mBeltBigGo;
            activeBeltAnimation = mBeltBigAnimation;
            activeBeltRenderer = mBeltBigRenderer;
        }

        // Keeps the belt from playing on its own so only beltAnimationTime moves it.
        activeBeltAnimation.playAutomatically = false;
        activeBeltAnimation.Stop();
        activeBeltRenderer.enabled = true;
        // After Disable, the stored time is 0, so a write of 0 would be skipped; writing 0.001
        // first makes Warmup's write of 0 actually sample the pose.
        beltAnimationTime = 0.001f;

        if (mCastleSprites != null)
        {
            foreach (var castleSprite in mCastleSprites)
            {
                castleSprite.SetActive(false);
            }
        }

        if (mZombieTables != null)
        {
            foreach (var zombieTable in mZombieTables)
            {
                zombieTable.SetActive(false);
            }
        }

        GameObject castleSpriteToAppear = SelectCastleSprite(mCastleSprites);
        castleSpriteToAppear.SetActive(true);
        GameObject zombieTableToAppear = SelectZombieTable(mZombieTables);
        zombieTableToAppear.SetActive(true);

        if (iPlayAnimation)
        {
            CommonObjects.catchRunner.avatar.ResetAnimationStates();
            CommonObjects.catchRunner.avatar.SetAwakePose();

            CommonObjects.runnerController.avatar.ResetAnimationStates();
            CommonObjects.runnerController.avatar.SetAwakePose();

            CommonObjects.runnerController.avatar.animator.Play("Idle", 0, 0f);
            CommonObjects.catchRunner.avatar.animator.Play("Idle", 0, 0f);

            mSlowWarmUp = iWarmup;
            // If already in Warmup, the setter ignores this, so the warmup count is not reset.
            animationState = AnimationState.Warmup;
        }

        enabled = true;
        // Applies the first frame right away instead of waiting for the next Update.
        Update(0f);
    }

    /// <summary>
    /// With index fixed at 0 this returns the first sprite; the bound check clamps a larger index
    /// to the last element.
    /// </summary>
    private GameObject SelectCastleSprite(GameObject[] iCastleSprites)
    {
        int index = 0;

        if (index >= iCastleSprites.Length)
        {
            return iCastleSprites[iCastleSprites.Length - 1];
        }

        return iCastleSprites[index];
    }

    private GameObject SelectZombieTable(GameObject[] iZombieTables)
    {
        int index = 0;

        if (index >= iZombieTables.Length)
        {
            return iZombieTables[iZombieTables.Length - 1];
        }

        return iZombieTables[index];
    }

    /// <summary>
    /// Builds a textured plane parented to the root at a fixed spot, scaled to 0.2 and tinted
    /// through _Color.
    /// </summary>
    private GameObject LoadBallGlow(GameObject iRoot, out MeshRenderer iIgorBallRenderer)
    {
        GameObject ballGlow = ResourceUtils.AssemblePlaneGOFromTexture("Gui/Prorotype/Popup Gui/RewardGlow_1", ResourceUtils.MaterialType.GuiColorAlpha, "Reward Glow");
        ballGlow.transform.parent = iRoot.transform;
        ballGlow.transform.position = new Vector3(0.03f, -0.02f, 0f);
        ballGlow.transform.localScale = Vector3.one * 0.2f;
        iIgorBallRenderer = ballGlow.GetComponent<MeshRenderer>();
        iIgorBallRenderer.material.SetColor("_Color", new Color32(174, 238, 255, 255));
        return ballGlow;
    }

    /// <summary>
    /// Fetches the menu tile from the pool and prepares it as placed at path position 0. First
    /// throws if no tile belongs to the set; a null pooled tile logs an error and returns null with
    /// null outputs.
    /// </summary>
    private Tile LoadEnvironmentTile(out GameObject outGameObject, out MeshRenderer outMeshRenderer)
    {
        int tilePrefabID = Database.Tiles.mTiles.First(_tile => _tile.Value.Set == "Menu Enviroment").Key;

        // FirstOrDefault on a dictionary gives a default pair with a null Value when nothing
        // matches, hence the check.
        KeyValuePair<string, TileCatalog.SetCollection> tileSetCollection = Database.Tiles.catalog.sets.FirstOrDefault(_tileSet => _tileSet.Value.data.setName.Equals("Menu Enviroment"));
        if (tileSetCollection.Value != null)
        {
            // The as cast leaves mMenuSetData null if the set data is not MenuSetData.
            mMenuSetData = tileSetCollection.Value.data as MenuSetData;
        }

        Tile tile = TilePool.GetTile(tilePrefabID);
        if (tile == null)
        {
            Debug.LogError("MenuEnvironment: Unable to get Tile Component of environment object in Menu Environment set.");
            outGameObject = null;
            outMeshRenderer = null;
            return null;
        }
        tile.isMenuEnviroment = true;
        tile.InitializeTile();
        tile.onPathPlacement(0);
        tile.renderingEnabled = true;
        outGameObject = tile.gameObject;
        outMeshRenderer = tile.gameObject.GetComponent<MeshRenderer>();
        return tile;
    }

    /// <summary>
    /// Creates all three castle variants up front, inactive, under the root; Enable activates one.
    /// </summary>
    private GameObject[] LoadCastleSprites(GameObject iRoot)
    {
        GameObject[] castlePrefabs = new GameObject[]
        {
            Resources.Load("Environment/Tile Sets/Menu Enviroment/Tiles Prefabs/main_menu_castle_v01") as GameObject,
            Resources.Load("Environment/Tile Sets/Menu Enviroment/Tiles Prefabs/main_menu_castle_v02") as GameObject,
            Resources.Load("Environment/Tile Sets/Menu Enviroment/Tiles Prefabs/main_menu_castle_v03") as GameObject,
        };
        GameObject[] castles = new GameObject[castlePrefabs.Length];
        for (int i = 0; i < castlePrefabs.Length; ++i)
        {
            castles[i] = GameObject.Instantiate(castlePrefabs[i]);
            castles[i].SetActive(false);
            castles[i].transform.parent = iRoot.transform;
        }
        return castles;
    }

    /// <summary>
    /// Creates all three table variants up front, inactive, under the root; Enable activates one.
    /// </summary>
    private GameObject[] LoadZombieTables(GameObject iRoot)
    {
        GameObject[] zombieTablesPrefabs = new GameObject[]
        {
            Resources.Load("Environment/Tile Sets/Menu Enviroment/Tiles Prefabs/main_menu_table_v01") as GameObject,
            Resources.Load("Environment/Tile Sets/Menu Enviroment/Tiles Prefabs/main_menu_table_v02") as GameObject,
            Resources.Load("Environment/Tile Sets/Menu Enviroment/Tiles Prefabs/main_menu_table_v03") as GameObject,
        };
        GameObject[] zombieTables = new GameObject[zombieTablesPrefabs.Length];
        for (int i = 0; i < zombieTablesPrefabs.Length; ++i)
        {
            zombieTables[i] = GameObject.Instantiate(zombieTablesPrefabs[i]);
            zombieTables[i].SetActive(false);
            zombieTables[i].transform.parent = iRoot.transform;
        }
        return zombieTables;
    }

    private GameObject LoadMoonGlow(GameObject iRoot, out MeshRenderer outMoonGlowRenderer)
    {
        // Plane built from a texture, scaled and positioned far up in the sky.
        GameObject moonGlow = ResourceUtils.AssemblePlaneGOFromTexture("Environment/FX/Textures/MoonGlow", ResourceUtils.MaterialType.GuiAlpha, "Reward Glow");
        moonGlow.transform.parent = iRoot.transform;
        moonGlow.transform.localScale = Vector3.one * 8.179114f;
        moonGlow.transform.localPosition = new Vector3(-18.94f, 16.35f, 21.53f);
        moonGlow.transform.localEulerAngles = new Vector3(73.97777f, 315.3438f, 180f);
        outMoonGlowRenderer = moonGlow.GetComponent<MeshRenderer>();
        return moonGlow;
    }

    /// <summary>
    /// Wraps the ball prefab in a parent so UpdateObjectsAnimations can move the parent while the
    /// Animation moves the child. Returns the parent and outputs the child as the bone it reads.
    /// </summary>
    private GameObject LoadIgorBallAnimationGo(GameObject iRoot, MenuSetData iSetData, out GameObject outAnimationBone, out Animation outIgorBallAnimation)
    {
        GameObject prefab = (Resources.Load("Various/Menu Props/IgorBall/IgorBall Prefab") as GameObject);
        if (prefab == null)
        {
            Debug.LogError("Menu Environment: Unable to load IgorBall prefab at Various/Menu Props/IgorBall/IgorBall Prefab");
            outAnimationBone = null;
            outIgorBallAnimation = null;
            return null;
        }

        GameObject parentGameObject = new GameObject("IgorBall Root");
        parentGameObject.transform.parent = iRoot.transform;

        GameObject igorBall = GameObject.Instantiate(prefab);
        igorBall.transform.parent = parentGameObject.transform;

        parentGameObject.transform.position = iSetData.CatchCharacterLocation + new Vector3(0.057f, 0.120f, 0.018f);
        parentGameObject.transform.eulerAngles = new Vector3(0, iSetData.CatchCharacterRotation, 0);
        MeshRenderer renderer = igorBall.GetComponentInChildren<MeshRenderer>();
        // Hidden because the coin created by LoadIgorBallAsCoin is the ball that is shown.
        renderer.enabled = false;

        outAnimationBone = igorBall;
        outIgorBallAnimation = igorBall.GetComponent<Animation>();

        return parentGameObject;
    }

    private GameObject LoadSkyDome(GameObject iRoot, out MeshRenderer outSkyDomeRenderer)
    {
        // Returns null with a null renderer if the prefab is missing.
        GameObject prefab = (Resources.Load("Various/Menu Props/Skydome/SkyDome Prefab") as GameObject);
        if (prefab == null)
        {
            Debug.LogError("Menu Environment: Unable to load skydome prefab at Various/Menu Props/Skydome/SkyDome Prefab");
            outSkyDomeRenderer = null;
            return null;
        }

        GameObject skyDome = GameObject.Instantiate(prefab);
        skyDome.transform.parent = iRoot.transform;
        skyDome.transform.position = SkyDomePosition;
        skyDome.transform.eulerAngles = SkyDomeRotation;
        outSkyDomeRenderer = skyDome.GetComponent<MeshRenderer>();
        return skyDome;
    }

    /// <summary>
    /// The visible ball is a Coin with its material's _Wind and _Shininess changed and scaled to
    /// 0.3; its renderer is the one igorBallRendererEnabled toggles.
    /// </summary>
    private GameObject LoadIgorBallAsCoin(GameObject iRoot, out MeshRenderer iIgorBallRenderer)
    {
        Coin coin = Coin.Create(iRoot);
        iIgorBallRenderer = coin.GetComponent<MeshRenderer>();
        iIgorBallRenderer.material.SetVector("_Wind", new Vector4(0.25f, -0.05f, 0f, 1f));
        iIgorBallRenderer.material.SetFloat("_Shininess", 0.0011f);
        coin.gameObject.transform.localScale = Vector3.one * 0.3f;

        return coin.gameObject;
    }
}
