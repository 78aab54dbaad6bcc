/*
 * Owns every live pick-up for a run: spawns items from per-type pools, updates each one per frame,
 * decides when the runner is close enough to consume them, and returns consumed or passed items to
 * their pool. Consumption goes through a callback handed to PickUp.AnimateConsume, so stats,
 * rewards and boosts apply only once the fly-to-runner animation ends. Three timed boosts (coin
 * enchanter, magnet, score) share one pattern: picking one sets a flag and zeroes its timer,
 * Update advances the timer, and the boost ends when timer over configured duration reaches 1.
 * InitializeSession must run first so session config and stats are set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PickUpManager {
  /// <summary>
  /// The consume ranges below are compared against squared horizontal distance, so 2 allows about
  /// 1.41 units, 0.14 about 0.37 and 0.25 about 0.5.
  /// </summary>
  private const float PickUpConsumeRangeMagnet = 2f;
  private const float PickUpConsumeRangeRegular = 0.14f;
  /// <summary>
  /// Allowed vertical gap between a pick-up and a point 0.3 above the avatar.
  /// </summary>
  private const float PickUpConsumeRangeY = 0.4f;
  private const float PickUpConsumeRangeMutant = 0.25f;
  /// <summary>
  /// A runner-local x below this counts as behind the runner.
  /// </summary>
  private const float PickUpOcclusionDistance = -1.5f;
  /// <summary>
  /// Items younger than this many seconds are never released for being behind.
  /// </summary>
  private const float PickUpTimeProtectedFromRelease = 3f;
  /// <summary>
  /// Degrees added per coin so consecutive coins start at staggered spin angles.
  /// </summary>
  private const float PickUpSpinAngleDifference = 15f;

  private readonly RoadRunner mRunnerController;
  private readonly List<PickUp> mActivePickUps = new List<PickUp>(30);
  /// <summary>
  /// One free list per PickUp.Type, indexed by the enum's integer value.
  /// </summary>
  private readonly List<PickUp>[] mPooledPickUpsTypes;

  /// <summary>
  /// Round-robin cursor for PartialUpdate that persists between frames.
  /// </summary>
  private int mPartialUpdateIndex;

  private GameObject mPickUpRoot;

  /// <summary>
  /// Running spin angle that grows by 15 per coin spawned and is not wrapped here.
  /// </summary>
  private float mLastAngle;
  private bool mCoinEnchanterEnabled;
  private float mCoinEnchanterTimer;
  private bool mMagnetBoostEnabled;
  private float mMagnetBoostTimer;
  private FxMagnetBoost mMagnetBoostFx;
  private SessionConfig mSessionConfig;
  private SessionStats mSessionStats;
  private bool mScoreBoostEnabled;
  private float mScoreBoostTimer;

  public PickUpManager(RoadRunner iRunnerController) {
    mRunnerController = iRunnerController;
    mPickUpRoot = CreateRoot();

    // Sized by TypeCount so every real type value is a valid index.
    mPooledPickUpsTypes = new List<PickUp>[(int)PickUp.Type.TypeCount];

    for (int i = 0; i < mPooledPickUpsTypes.Length; i++) {
      mPooledPickUpsTypes[i] = new List<PickUp>();
    }

    // Fills the pools before play so early spawns reuse instances instead of instantiating.
    PreLoadPickups();
  }

  public int totalCoinsSpawned { get; private set; }

  public bool scoreBoostEnabled { get { return mScoreBoostEnabled; } }

  /// <summary>
  /// Fraction of the score boost used up, from 0 to 1, and 0 when inactive; the other progression
  /// properties follow the same scheme.
  /// </summary>
  public float scoreBoostProgression {
    get {
      if (!scoreBoostEnabled) return 0f;

      float maxTime = GameConfig.GetBoostDuration(mSessionConfig.scoreBoost);
      return mScoreBoostTimer / maxTime;
    }
  }

  public bool coinEnchanterEnabled {
    get { return mCoinEnchanterEnabled; }
  }

  public float coinEnchanterProgression {
    get {
      if (!coinEnchanterEnabled) return 0f;

      float maxTime = GameConfig.GetBoostDuration(mSessionConfig.enchanterBoostLevel);
      return mCoinEnchanterTimer / maxTime;
    }
  }

  public bool magnetBoostEnabled {
    get { return mMagnetBoostEnabled; }
  }

  public float magnetBoostProgression {
    get {
      if (!magnetBoostEnabled) return 0f;

      float maxTime = GameConfig.GetBoostDuration(mSessionConfig.magnetBoostLevel);
      return mMagnetBoostTimer / maxTime;
    }
  } 

  private SessionStats sessionStats {
    get { return mSessionStats; }
  }

  public void InitializeSession(SessionConfig iSessionConfig, SessionStats iSessionStats) {
    mSessionStats = iSessionStats;
    mSessionConfig = iSessionConfig;
    totalCoinsSpawned = 0;
    // Returns all active pick-ups to their pools before boost state is reset.
    Clean();
    mCoinEnchanterEnabled = false;
    mCoinEnchanterTimer = 0f;
    mMagnetBoostEnabled = false;
    mMagnetBoostTimer = 0f;
    mScoreBoostEnabled = false;
    mScoreBoostTimer = 0f;
    if (mMagnetBoostFx != null) {
      mMagnetBoostFx.EndAnimation();
      mMagnetBoostFx = null;
    }
  }

  public void Update(float iDeltaTime) {
    // Runs backwards because consuming or releasing removes the current entry from mActivePickUps.
    for (int i = mActivePickUps.Count - 1; i >= 0; i--) {
      PickUp pickUp = mActivePickUps[i];
      if (PickUpInConsumeRange(pickUp)) {
        // Called every frame while in range; only the first call starts the animation, and the
        // magnet flag decides whether the item deforms.
        pickUp.AnimateConsume(mRunnerController, ConsumePickUp, mMagnetBoostEnabled);
      }

      // A finished consume animation calls ConsumePickUp from inside this call, which releases the
      // item.
      pickUp.UpdatePickUp(iDeltaTime);

      // Release pick ups that are too behind us to become relevant again.
      if (pickUp.liveTime > PickUpTimeProtectedFromRelease && PickUpIsBehindRunner(pickUp)) {
        Release(pickUp);
      }
    }

    // Boost timers advance after the item loop, so a boost that expires this frame still applied
    // to this frame's range checks.
    UpdateCoinEnchanter(iDeltaTime);
    UpdateMagnetBoost(iDeltaTime);
    UpdateScoreBoost(iDeltaTime);

    PartialUpdate();
  }

  /// <summary>
  /// Spreads per-item work at three PartialUpdate calls per frame, wrapping around. With two items
  /// and the cursor at 0, it updates item 0, then 1, then 0 again.
  /// </summary>
  private void PartialUpdate() {
    if (mActivePickUps.Count == 0) return;

    const int maxUpdateIterations = 3;
    for (int i = 0; i < maxUpdateIterations; i++) {
      if (mPartialUpdateIndex >= mActivePickUps.Count) {
        mPartialUpdateIndex = 0;
      }
      mActivePickUps[mPartialUpdateIndex].PartialUpdate();
      mPartialUpdateIndex++;
    }
  }

  public void Spawn(PickupSpawn iSpawn, Vector3 iSpawnPosition) {
    PickUp.Type type;
    // While the enchanter is active, plain coins spawn as super coins.
    if (coinEnchanterEnabled && iSpawn.type == PickUp.Type.Coin) {
      type = PickUp.Type.SuperCoin;
    }
    else {
      type = iSpawn.type;
    }

    PickUp pickUp = GetPooled(type);
    mActivePickUps.Add(pickUp);

    float spawnAngle;
    // Coins get the running stagger angle; other types use the angle from the spawn data.
    if (type == PickUp.Type.Coin || type == PickUp.Type.SuperCoin) {
      spawnAngle = GetSpinAngle();
    }
    else {
      spawnAngle = iSpawn.railAngle;
    }

    // Initial and target positions are the same, so the item appears in place without a fly-in.
    pickUp.OnSpawn(iSpawnPosition, iSpawnPosition, spawnAngle);
    
    if (type == PickUp.Type.Coin) {
      totalCoinsSpawned++;
    }
    else if (type == PickUp.Type.SuperCoin) {
      // A super coin counts as ten coins in the spawn total.
      totalCoinsSpawned += 10;
    }
  }

  public void SpawnWithAnimation(PickupSpawn iSpawn, Vector3 iSpawnPosition, Vector3 iInitialPosition, bool iTryAnimateAsVapor = false) {
    PickUp.Type type;
    if (coinEnchanterEnabled && iSpawn.type == PickUp.Type.Coin) {
      type = PickUp.Type.SuperCoin;
    }
    else {
      type = iSpawn.type;
    }

    PickUp pickUp = GetPooled(type);
    mActivePickUps.Add(pickUp);

    float spawnAngle;
    if (type == PickUp.Type.Coin || type == PickUp.Type.SuperCoin) {
      spawnAngle = GetSpinAngle();
    }
    else {
      spawnAngle = iSpawn.railAngle;
    }

    // Requests the fly-in from iInitialPosition to iSpawnPosition.
    pickUp.OnSpawn(iInitialPosition, iSpawnPosition, spawnAngle, true, iTryAnimateAsVapor);
    
    if (type == PickUp.Type.Coin) {
      totalCoinsSpawned++;
    }
    else if (type == PickUp.Type.SuperCoin) {
      totalCoinsSpawned += GameConfig.SuperCoinValue;
    }
  }

  public void Clean() {
    for (int i = mActivePickUps.Count - 1; i >= 0; i--) {
      Release(mActivePickUps[i]);
    }
    mActivePickUps.Clear();
  }

  private GameObject CreateRoot() {
    GameObject root = new GameObject("PickUps Root");
    return root;
  }

  private void Release(PickUp iPickUp) {
    mActivePickUps.Remove(iPickUp);
    iPickUp.OnRelease();

    // The item goes back to its own type's list, where GetPooled can reuse it.
    List<PickUp> pooled = mPooledPickUpsTypes[(int)iPickUp.type];
    pooled.Add(iPickUp);
  }

  private PickUp GetPooled(PickUp.Type iType) {
    PickUp result;

    List<PickUp> pooled = mPooledPickUpsTypes[(int)iType];
    if (pooled.Count > 0) {
      // Takes from the front of the list; when the list is empty, a new instance is created under
      // the shared root.
      result = pooled[0];
      pooled.RemoveAt(0);
    }
    else {
      result = PickUp.Create(mPickUpRoot, iType);
    }

    return result;
  }

  private bool PickUpIsBehindRunner(PickUp iPickUp) {
    // Uses the item's x in the runner's space from InverseTransformPoint; for example -2 is
    // behind, -1 is not.
    float dist = mRunnerController.InverseTransformPoint(iPickUp.position).x;
    if (dist < PickUpOcclusionDistance) {
      return true;
    }
    return false;
  }

  private bool PickUpInConsumeRange(PickUp iPickUp) {
    // Milestone bags use a box in the bag's own space with no height test: the avatar's local x
    // must be above -0.75 and its local z within ±1.
    if (iPickUp.type == PickUp.Type.MilestoneBag) {
      Vector3 localPos = iPickUp.transform.InverseTransformPoint(mRunnerController.avatarPosition);
      if (localPos.x > -0.75f && Mathf.Abs(localPos.z) < 1f) {
        return true;
      }
      return false;
    }

    // Auto-consume while monster transforming for the tutorial
    if (ProfileManager.tutorialState == TutorialController.TutorialState.MonsterTransform) {
      // During this tutorial step, any item with runner-local x below 0.05 is taken regardless of
      // distance or height.
      if (mRunnerController.InverseTransformPoint(iPickUp.position).x < 0.05f) {
        return true;
      }
    }

    // Measured on the ground plane only; height is checked separately below.
    Vector2 runnerPos = new Vector2(mRunnerController.avatarPosition.x, mRunnerController.avatarPosition.z);
    Vector2 pickupPos = new Vector2(iPickUp.position.x, iPickUp.position.z);
    float sqrDist = (runnerPos-pickupPos).sqrMagnitude;

    float distThreshold;
    if (mMagnetBoostEnabled) {
      distThreshold = PickUpConsumeRangeMagnet;
    }
    else {
      if (!mRunnerController.isInMonsterMode) {
        distThreshold = PickUpConsumeRangeRegular;
      }
      else {
        distThreshold = PickUpConsumeRangeMutant;
      }
    }

    if (sqrDist > distThreshold) {
      return false;
    }

    // With the magnet active, height is ignored, so items above or below the runner are pulled in
    // too.
    if (mMagnetBoostEnabled) return true;

    // Example: avatar y 0 gives a reference of 0.3, so a pick-up at y 0.8 differs by 0.5, exceeds
    // 0.4 and is not taken.
    float yPos = mRunnerController.avatarPosition.y + 0.3f;
    float pickupYPos = iPickUp.position.y;
    float diffY = Mathf.Abs(yPos - pickupYPos);
    if (diffY > PickUpConsumeRangeY ) {
      return false;
    }

    return true;
  }

  private void ConsumePickUp(PickUp iPickUp) {
    // Every stat recorded for this pick-up is tagged as score-boosted while the score boost runs.
    SessionStats.RecordType recordType = mScoreBoostEnabled ? SessionStats.RecordType.ScoreBoosted : SessionStats.RecordType.Normal;

    switch (iPickUp.type) {
      case PickUp.Type.Coin: {
        mSessionStats.Record(SessionStats.RecordTarget.Coins, 1f, recordType);
        mRunnerController.OnCoinPickup(1);
        break;
      }

      case PickUp.Type.SuperCoin: {
        mSessionStats.Record(SessionStats.RecordTarget.Coins, GameConfig.SuperCoinValue, recordType);
        // Records a separate super coin pickup count in addition to the coin value.
        mSessionStats.Record(SessionStats.RecordTarget.PickUpSuperCoin, 1f, recordType);
        mRunnerController.OnCoinPickup(10);
        break;
      }

      case PickUp.Type.CoinEnchanter: {
        ProcessCoinEnchanterPicked();
        mSessionStats.Record(SessionStats.RecordTarget.PickUpCoinEnchanter, 1f, recordType);
        break;
      }

      case PickUp.Type.Magnet: {
        ProcessMagnetBoost();
        mSessionStats.Record(SessionStats.RecordTarget.PickUpCoinMagnet, 1f, recordType);
        break;
      }

      case PickUp.Type.Shield: {
        ProcessShieldBoost();
        mSessionStats.Record(SessionStats.RecordTarget.PickUpShield, 1f, recordType);
        break;
      }

      case PickUp.Type.Gem: {
        // Gems go straight to the profile as well as into session stats.
        ProfileManager.profile.gems++;
        mSessionStats.Record(SessionStats.RecordTarget.Gems, 1f, recordType);
        break;
      }

      case PickUp.Type.ScoreBoost: {
        ProcessScoreBoost();
        mSessionStats.Record(SessionStats.RecordTarget.PickUpScoreBoost, 1f, recordType);
        break;
      }
      case PickUp.Type.MilestoneBag: {
        // Milestone bags record nothing in session stats beyond the bag counter.
        ProcessMilestonePickup(iPickUp);
        break;
      }

      default: {
        // Reached for TypeCount or any unlisted value; the item is then not released.
        throw new ArgumentOutOfRangeException();
      }
    }

    // Runs last, so the item stays active while its reward is applied.
    Release(iPickUp);
  }

  private void ProcessMilestonePickup(PickUp iPickUp) {
    // The reward runs when the effect invokes the callback; the lambda reads the bag counter at
    // that moment.
    CommonObjects.fxManager.Spawn(FxBase.FxType.IgorBag, () => ShopManager.RewardMilestone(sessionStats.milestoneBag),
      iPickUp.position);
    // Counts bags collected this session and feeds the milestone index used by the reward.
    sessionStats.milestoneBag++;
  }
  private float GetSpinAngle() {
    mLastAngle += PickUpSpinAngleDifference;
    return mLastAngle;
  }

  private void PreLoadPickups() {
    for (int i = 0; i < (int)PickUp.Type.TypeCount; i++) {
      int createCount;
      // Coins are pre-made 40 at a time; every other type gets one.
      if (i == (int)PickUp.Type.Coin) {
        createCount = 40;
      }
      else {
        createCount = 1;
      }

      for (int j = 0; j < createCount; j++) {
        PickUp pooled = PickUp.Create(mPickUpRoot, (PickUp.Type)i);
        // Hides the new instance and puts it in Disabled before it enters the pool.
        pooled.OnRelease();
        mPooledPickUpsTypes[i].Add(pooled);
      }
    }
  }

  private void ProcessCoinEnchanterPicked() {
    mCoinEnchanterEnabled = true;
    // Picking another enchanter while one is active restarts the full duration.
    mCoinEnchanterTimer = 0f;

    // Converts coins already on the road, not just future spawns.
    EnchantCoins();
  }

  private void UpdateCoinEnchanter(float iDeltaTime) {
    if (!mCoinEnchanterEnabled) return;

    mCoinEnchanterTimer += iDeltaTime;
    if (coinEnchanterProgression >= 1f) {
      // Cleared before DisEnchantCoins so its Coin spawns are not turned back into super coins by
      // Spawn.
      mCoinEnchanterEnabled = false;
      DisEnchantCoins();
    }
  }

  private void DisEnchantCoins() {
    for (int i = mActivePickUps.Count - 1; i >= 0; i--) {
      PickUp pickUp = mActivePickUps[i];
      // Items still flying in or already behind the runner are left unchanged.
      if (pickUp.isSpawning || pickUp.type != PickUp.Type.SuperCoin || PickUpIsBehindRunner(pickUp)) continue;

      Vector3 pickUpPos = pickUp.position;
      Release(pickUp);
      // Swaps the item in place. New entries are appended at the end, so this backwards loop never
      // visits them. Each swap adds to totalCoinsSpawned and gives the new coin a fresh spin angle
      // and liveTime.
      Spawn(new PickupSpawn(PickUp.Type.Coin, PickupSpawn.Lane.Middle, 0f, 0f, 0f), pickUpPos);
    }
  }

  private void EnchantCoins() {
    for (int i = mActivePickUps.Count - 1; i >= 0; i--) {
      PickUp pickUp = mActivePickUps[i];
      if (pickUp.isSpawning || pickUp.type != PickUp.Type.Coin || PickUpIsBehindRunner(pickUp)) continue;

      Vector3 pickUpPos = pickUp.position;
      Release(pickUp);
      // Same in-place swap in the other direction.
      Spawn(new PickupSpawn(PickUp.Type.SuperCoin, PickupSpawn.Lane.Middle, 0f, 0f, 0f), pickUpPos);
    }
  }

  private void ProcessMagnetBoost() {
    mMagnetBoostEnabled = true;
    // Picking another magnet while active restarts its duration.
    mMagnetBoostTimer = 0f;

    // One effect instance is kept while the magnet lasts, and a repeat pickup reuses it.
    if (mMagnetBoostFx == null) {
      mMagnetBoostFx = CommonObjects.fxManager.Spawn(FxBase.FxType.MagnetBoost, null) as FxMagnetBoost;
    }
  }

  private void UpdateMagnetBoost(float iDeltaTime) {
    if (!mMagnetBoostEnabled) return;

    mMagnetBoostTimer += iDeltaTime;
    if (magnetBoostProgression >= 1f) {
      mMagnetBoostEnabled = false;
      // Ends the effect and drops the reference so the next magnet creates a new one.
      if (mMagnetBoostFx != null) {
        mMagnetBoostFx.EndAnimation();
        mMagnetBoostFx = null;
      }
    }
  }

  private void UpdateScoreBoost(float iDeltaTime) {
    if (!mScoreBoostEnabled) return;

    mScoreBoostTimer += iDeltaTime;
    if (scoreBoostProgression >= 1f) {
      mScoreBoostEnabled = false;
    }
  }

  private void ProcessShieldBoost() {
    // The shield has no timer here; its handling is delegated to the runner.
    mRunnerController.InitializeShieldBoost();
  }

  private void ProcessScoreBoost() {
    mScoreBoostEnabled = true;
    mScoreBoostTimer = 0f;
  }
}
