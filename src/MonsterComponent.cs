/*
 * Drives the player's monster transformation: a charge meter filled by taps or holds, a timed
 * monster mode, and a tap-driven speed boost. The expected order is to construct it, call Start
 * with session stats and OnStartRun with the session config, then call Update every frame, feeding
 * input through IncrementCharge and ProcessTouchInput. A transformation spends either a full
 * potion charge built from coin pickups or one charge stored in the player profile. The state
 * setter switches monster mode on and off, which updates the avatar and raises
 * OnMonsterModeChange, and Update ends the mode once effectDuration has passed.
 */
using System;
using UnityEngine;

public class MonsterComponent
{
    public const int MaxCharges = 5;

    /// <summary>
    /// When set, each transform attempt first grants a profile charge.
    /// </summary>
    public bool mDebugFreeTransform = false;

    private const float MonsterTapMaxTime = 0.2f;
    private const float MonsterTapSeedIncrease = 0.22f;

    private const float MonsterMaxSeedMultiplier = 0.3f;
    private const float MinTapGrawlTime = 0.7f;
    private const float NotifyMonsterEffectEndingAfter = 7f;
    private const float ChargeTime = 1f;

    private const string SpeedIncreaseConfigLocation = "Configs/MonsterSpeedMultiplyerCurve";
    private const string ShaderAnimationConfigLocation = "Configs/MonsterShaderAnimation";

    public event Action<bool> OnMonsterModeChange;

    public event Action OnMonsterTap;

    public event Action<bool> TransformAttemptResult;

    private readonly RoadRunner mRoadRunner;
    /// <summary>
    /// Called with true when monster mode turns on and with false when it turns off.
    /// </summary>
    private readonly Action<bool> SetMonsterAvatar;

    private readonly AnimationCurve mSpeedIncreaseCurve;
    private readonly AnimationCurve mShaderAnimationCurve;

    private MonsterComponent.State mState;
    private float mActiveTime;
    private bool mMonsterModeEnabled = false;
    private System.Action<bool> setMonsterMode;
    private float mChargeTimer;
    private bool mChargeHoldIncrementOnUpdate;
    private bool mChargeTapIncrementOnUpdate;
    private bool mTouchBegan;
    private float mInitialTouchTime;
    private float mSpeedIncrease;
    private float mLastTapGrawlTime;
    private float mMonsterShaderTime;
    private bool mTransitionFxSpawned;
    private SessionStats mSessionStats;
    private SessionConfig mSessionConfig;

    /// <summary>
    /// Coin value collected toward a potion transformation, compared against a threshold in
    /// potionChargeProgression.
    /// </summary>
    private int mPotionCharge = 0;
    /// <summary>
    /// Time of the tap in NoCharges that opened a 0.5 s window for reporting a failed attempt.
    /// </summary>
    private float mFirstTapTime;
    private int mTaps;

    public MonsterComponent(RoadRunner iRoadRunner, System.Action<bool> iSetMonsterAvatar)
    {
        this.mRoadRunner = iRoadRunner;
        this.SetMonsterAvatar = iSetMonsterAvatar;
        this.mSpeedIncreaseCurve = CurveConfig.LoadCurveConfig(SpeedIncreaseConfigLocation);
        this.mShaderAnimationCurve = CurveConfig.LoadCurveConfig(ShaderAnimationConfigLocation);
    }

    public MonsterComponent.State state
    {
        get
        {
            return this.mState;
        }
        set
        {
            // The Ready and Active branches react to the new value. The later check reads mState
            // before it is overwritten, so leaving Active always switches monster mode off.
            // Setting the current state again does nothing.
            if (this.mState == value)
                return;
            if (value == MonsterComponent.State.Ready)
            {
                this.mChargeTimer = 0.0f;
                this.mChargeHoldIncrementOnUpdate = false;
            }
            if (value == MonsterComponent.State.Active)
            {
                this.mTransitionFxSpawned = false;
                this.monsterMode = true;
                this.mActiveTime = 0.0f;
                SoundSystem.PlayAudioClipGroup("MonsterGrawl", 1f);
                this.mChargeHoldIncrementOnUpdate = false;
            }
            if (this.mState == MonsterComponent.State.Active)
            {
                this.monsterMode = false;
                this.transformedFromPotionCharge = false;
                this.mChargeTapIncrementOnUpdate = false;
                this.mChargeHoldIncrementOnUpdate = false;
            }
            this.mState = value;
        }
    }

    public int charges
    {
        get
        {
            return ProfileManager.profile.monsterCharges;
        }
        private set
        {
            // Writes go to the player profile clamped to 0..MaxCharges, so decrementing at 0 stays
            // at 0.
            ProfileManager.profile.monsterCharges = Mathf.Clamp(value, 0, MaxCharges);
        }
    }

    public bool isInMonsterMode
    {
        get
        {
            return this.mState == MonsterComponent.State.Active;
        }
    }

    public float chargeProgress
    {
        get
        {
            // Update clamps the timer to 0..1 and a full charge is 1, so this already reads 0..1.
            return this.mChargeTimer / 1f;
        }
    }

    public float effectProgress
    {
        get
        {
            return this.mActiveTime / this.effectDuration;
        }
    }

    public float effectTimeLeft
    {
        get
        {
            return this.effectDuration - this.mActiveTime;
        }
    }

    public float speedMultiplier
    {
        get
        {
            if (!this.isInMonsterMode)
                return 1f;
            // Example: if the speed curve evaluates to 0.5 at the current boost, the multiplier is
            // 1 + 0.3 × 0.5 = 1.15. Outside monster mode it is always 1.
            return 1f + MonsterComponent.MonsterMaxSeedMultiplier * this.mSpeedIncreaseCurve.Evaluate(this.mSpeedIncrease);
        }
    }

    public float speedUpEffect
    {
        get
        {
            if (!this.isInMonsterMode)
                return 0.0f;
            return this.mSpeedIncrease;
        }
    }

    private float effectDuration
    {
        get
        {
            // Reads mSessionConfig, so OnStartRun must have run before anything asks for the
            // duration.
            return GameConfig.GetMonsterEffectDuration(mSessionConfig.monsterLifeTime);
        }
    }

    private bool monsterMode
    {
        get
        {
            return this.mMonsterModeEnabled;
        }
        set
        {
            if (value == this.mMonsterModeEnabled)
                return;
            this.mMonsterModeEnabled = value;
            // The avatar callback runs before the event, and both run only on a real change.
            this.SetMonsterAvatar.Invoke(value);
            if (this.OnMonsterModeChange == null)
                return;
            this.OnMonsterModeChange(value);
        }
    }

    public bool potionChargeReady
    {
        get
        {
            // The threshold is 0.99999 rather than 1 so that float division of an exactly full
            // charge still counts as ready.
            return (double)this.potionChargeProgression >= 0.999990010261536;
        }
    }

    public float potionChargeProgression
    {
        get
        {
            if (this.mSessionConfig == null)
            {
                return 0.0f;
            }
            // The threshold is the tutorial value while the transform tutorial runs, the ability
            // value when the session has EasyMonsterTransform, and the default otherwise. Without
            // a session config, progress reads 0.
            bool tutorialMonster = mSessionConfig.GetHasAbility(DefaultStats.Ability.EasyMonsterTransform);
            float curCharge;
            if (ProfileManager.tutorialState == TutorialController.TutorialState.MonsterTransform)
            {
                curCharge = GameConfig.monsterPotionChargeTutorial;
            }
            else if (tutorialMonster)
            {
                curCharge = GameConfig.monsterPotionChargeAbility;
            }
            else
            {
                curCharge = GameConfig.monsterPotionCharge;
            }

            return this.mPotionCharge / curCharge;
        }
    }

    public bool transformedFromPotionCharge { get; private set; }

    public void Start(SessionStats iSessionStats)
    {
        this.Reset(false);

        this.mSessionStats = iSessionStats;
        // Assigned directly, which bypasses the state setter's side effects, after Reset has
        // already cleared the timers.
        this.mState = MonsterComponent.State.Ready;
    }

    public void OnStartRun(SessionConfig iSessionConfig)
    {
        this.mSessionConfig = iSessionConfig;
    }

    public void Update(float iDeltaTime)
    {
        if (mState == MonsterComponent.State.Disabled)
        {
            return;
        }

        // A ready potion or an available charge brings the component out of NoCharges.
        if (potionChargeReady || charges > 0)
        {
            if (state == State.NoCharges)
            {
                state = State.Ready;
            }
        }

        // With nothing to spend and no active mode, the method drops to NoCharges and returns
        // before the speed and material updates.
        if (!potionChargeReady && charges <= 0 && mState != MonsterComponent.State.Active)
        {
            state = State.NoCharges;
            return;
        }

        if (this.mState == MonsterComponent.State.Ready)
        {
            // A tap adds 0.4 at once. A hold adds 1.2 per second and its flag is cleared here, so
            // IncrementCharge(Hold) must be repeated every frame and fills from empty in about
            // 0.83 s. With no input, the meter drains at 1.1 per second. Example: taps on three
            // consecutive updates give 0.4, 0.8, then 1.2, which transforms before the clamp runs.
            if (this.mChargeTapIncrementOnUpdate)
            {
                mChargeTapIncrementOnUpdate = false;
                mChargeTimer += 0.4f;
                TryTransformInToMonster();
            }
            else if (this.mChargeHoldIncrementOnUpdate)
            {
                mChargeTimer += iDeltaTime * 1.2f;
                mChargeHoldIncrementOnUpdate = false;
                TryTransformInToMonster();
            }
            else
            {
                mChargeTimer -= iDeltaTime * 1.1f;
            }

            mChargeTimer = Mathf.Clamp(mChargeTimer, 0, 1);
        }
        if (mState == MonsterComponent.State.Active)
        {
            if (!CommonObjects.tutorialController.unendingMonsterTimeOverride)
            {
                mActiveTime += iDeltaTime;
            }

            // Forcing the end adds a full duration, so the end check below fires this frame.
            if (CommonObjects.tutorialController.forceEndMonsterOverride)
            {
                mActiveTime += effectDuration;
            }

            if (mTransitionFxSpawned == false && this.effectTimeLeft < MonsterTapMaxTime)
            {
                mTransitionFxSpawned = true;
            }

            if (this.mActiveTime >= (double)this.effectDuration)
            {
                CommonObjects.fxManager.Spawn(FxBase.FxType.TransformationWave);
                SoundSystem.PlayAudioClipGroup("MonsterFX_MutationEnd", 1);
                // Only stored charges decide the next state here. A ready potion lifts NoCharges
                // back to Ready on the next Update.
                if (this.charges <= 0)
                    this.state = MonsterComponent.State.NoCharges;
                else
                    this.state = MonsterComponent.State.Ready;
            }

        }
        UpdateSpeedMultiplier(iDeltaTime);
        UpdateMaterial(iDeltaTime);
    }

    public void TryTransformInToMonster()
    {
        if (mDebugFreeTransform)
        {
            charges++;
        }

        // Transformation needs the Ready state and a full meter, meaning mChargeTimer is at least
        // 1.
        if (this.state != MonsterComponent.State.Ready || mChargeTimer < ChargeTime)
        {
            return;
        }

        // A ready potion is spent before any stored charge. It marks the transformation as
        // potion-driven until monster mode ends.
        if (potionChargeReady)
        {
            mPotionCharge = 0;
            transformedFromPotionCharge = true;
        }
        else if (this.charges > 0 || mDebugFreeTransform)
        {
            charges--;
        }
        else
        {
            if (TransformAttemptResult != null)
            {
                TransformAttemptResult(false);
            }

            return;
        }

        // Setting Active through the setter turns monster mode on. The meter is then zeroed and
        // the mutation is counted in session stats.
        this.state = MonsterComponent.State.Active;
        this.mChargeTimer = 0;
        CommonObjects.fxManager.Spawn(FxBase.FxType.TransformationWave);
        this.mSessionStats.Record(SessionStats.RecordTarget.Mutations, 1f);

        if (TransformAttemptResult != null)
        {
            TransformAttemptResult(true);
        }
    }

    public void Reset(bool iDoNotResetPotionCharge = false)
    {
        // Goes through the setter, so resetting from Active switches monster mode off.
        state = State.Ready;
        mChargeTimer = 0;
        mActiveTime = 0;
        mSpeedIncrease = 0;
        transformedFromPotionCharge = false;
        if (!iDoNotResetPotionCharge)
        {
            mPotionCharge = 0;
        }
    }

    public void IncrementCharge(ChargeIncrementType iType)
    {
        if (iType == ChargeIncrementType.Hold)
        {
            this.mChargeHoldIncrementOnUpdate = true;
        }
        // Only taps continue past here. In NoCharges, a second tap within 0.5 s of the recorded
        // one reports a failed attempt; otherwise the tap starts a new window.
        if (iType != ChargeIncrementType.Tap)
            return;
        this.mChargeTapIncrementOnUpdate = true;
        if (this.state == MonsterComponent.State.NoCharges)
        {
            if ((double)Time.realtimeSinceStartup - (double)this.mFirstTapTime <= 0.5)
            {
                if (TransformAttemptResult != null)
                {
                    TransformAttemptResult(false);
                }
            }
            else
            {
                this.mFirstTapTime = Time.realtimeSinceStartup;
            }
        }
    }

    public void ProcessTouchInput(Touch iTouch)
    {
        if (!this.isInMonsterMode)
            return;
        // A tap is a touch that ends within 0.2 s of beginning. Other phases are ignored, and a
        // repeated Began while a touch is tracked does not restart the timer.
        if (iTouch.phase == TouchPhase.Began && !this.mTouchBegan)
        {
            this.mInitialTouchTime = Time.realtimeSinceStartup;
            this.mTouchBegan = true;
        }
        else
        {
            if (iTouch.phase != TouchPhase.Ended)
                return;
            if ((double)Time.realtimeSinceStartup - (double)this.mInitialTouchTime <= 0.200000002980232)
                this.OnScreenTap();
            this.mTouchBegan = false;
        }
    }

    private void OnScreenTap()
    {
        if (!this.isInMonsterMode)
        {
            return;
        }
        // Each tap adds 0.22, clamped to 1, so from 0 five quick taps give 0.22, 0.44, 0.66, 0.88
        // and 1. Growls are at least 0.7 s apart, and the super growl plays from 0.95 upward.
        mSpeedIncrease = Mathf.Clamp01(mSpeedIncrease + MonsterTapSeedIncrease);
        if (Time.realtimeSinceStartup - mLastTapGrawlTime >= MinTapGrawlTime)
        {
            if (this.mSpeedIncrease < 0.95f)
                SoundSystem.PlayAudioClipGroup("MonsterTapGrawl", 0.5f);
            else
                SoundSystem.PlayAudioClipGroup("MonsterTapSuperGrawl", 0.5f);
            this.mLastTapGrawlTime = Time.realtimeSinceStartup;
        }
        if (this.OnMonsterTap == null)
            return;
        this.OnMonsterTap();
    }

    private void UpdateSpeedMultiplier(float iDeltaTime)
    {
        if (!this.isInMonsterMode)
        {
            this.mSpeedIncrease = 0.0f;
        }
        else
        {
            // The boost drains at 0.1 per second, so a full boost fades out in ten seconds.
            this.mSpeedIncrease -= iDeltaTime * 0.1f;
            this.mSpeedIncrease = Mathf.Clamp01(this.mSpeedIncrease);
        }
    }

    private void UpdateMaterial(float iDeltaTime)
    {
        if (!this.isInMonsterMode)
        {
            this.mRoadRunner.monster.lerp = 0.0f;
        }
        else
        {
            this.mMonsterShaderTime += iDeltaTime;
            // The flicker runs only in the last 7 seconds, during which a climbs from 0 to 1. The
            // lerp is the larger of a sine pulse scaled by a and the curve value at a. Example:
            // with 3.5 s left, a is 0.5, the pulse swings from 0 to 0.5, and the curve value sets
            // its floor.
            if (7f <= this.effectTimeLeft)
                return;
            float a = (7f - this.effectTimeLeft) / 7f;
            float num = ((0.5f + Mathf.Sin(this.mMonsterShaderTime * 10f) * 0.5f) * a);
            float b = this.mShaderAnimationCurve.Evaluate(a);
            this.mRoadRunner.monster.lerp = Mathf.Clamp(num, b, float.MaxValue);
        }
    }

    public void OnCoinPickup(int iValue)
    {
        // Coins don't count toward the potion while the monster is active, and the total is
        // clamped to the default threshold.
        if (isInMonsterMode)
        {
            return;
        }

        mPotionCharge += iValue;
        mPotionCharge = Mathf.Clamp(mPotionCharge, 0, GameConfig.monsterPotionCharge);
    }

    public void FullPotionRecharge()
    {
        // Fills to the default threshold, whichever threshold potionChargeProgression is currently
        // using.
        mPotionCharge = GameConfig.monsterPotionCharge;
    }

    public enum ChargeIncrementType
    {
        Tap,
        Hold,
    }

    /// <summary>
    /// In Disabled, Update does nothing. NoCharges means there is nothing to spend, Ready means the
    /// meter can fill, and Active is monster mode.
    /// </summary>
    public enum State
    {
        Disabled,
        NoCharges,
        Ready,
        Active,
    }

}
