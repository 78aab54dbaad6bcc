/*
 * Base component for collectible items that runs a small state machine. A pooled item sits in
 * Disabled. OnSpawn moves it into an eased fly-in from an initial to a spawn position, or straight
 * into Spawned. AnimateConsume then pulls it toward the runner until it is close or time runs out,
 * fires the stored consumption callback and returns it to Disabled. The owner must call
 * UpdatePickUp each frame for movement and transitions to advance, and OnRelease to hide and reset
 * it; the static Create factory picks the subclass for a Type and loads the shared curve and
 * camera on first use.
 */
using UnityEngine;

public abstract class PickUp : MonoBehaviour {
  /// <summary>
  /// Seconds for the fly-in; at stateTime 0.15 the movement curve is evaluated at 0.5.
  /// </summary>
  private const float SpawnStateDuration = 0.3f;
  /// <summary>
  /// Seconds for the pull toward the runner; the item can finish earlier if it gets within reach.
  /// </summary>
  private const float ConsumeStateDuration = 0.2f;

  public enum Type {
    Coin = 0,
    SuperCoin,
    Gem,
    CoinEnchanter,
    Magnet,
    Shield,
    ScoreBoost,
    MilestoneBag,
    /// <summary>
    /// Count sentinel used to size per-type arrays; it is not a spawnable type.
    /// </summary>
    TypeCount
  }

  protected enum State {
    Disabled = 0,
    AnimateInSpawnPosition,
    Spawned,
    AnimateConsume,
  }

  /// <summary>
  /// Raised target so a consumed item flies slightly above the avatar's reference point.
  /// </summary>
  private static readonly Vector3 RunnerPointOffset = new Vector3(0, 0.1f, 0);
  private static AnimationCurve mMovementInAnimation;

  /// <summary>
  /// Guards the one-time load in LoadAnimations; shared by all subclasses.
  /// </summary>
  private static bool mAnimationCurvesLoaded;

  protected static Transform mCameraTransform;

  protected MeshRenderer mRenderer;

  protected bool mAnimateConsumption;

  private System.Action<PickUp> mConsumptionCallback;

  private RoadRunner mRunner;

  private State mState = State.Disabled;

  public abstract Type type { get; }

  protected State state {
    get { return mState; }
    private set {
      // Assigning the current state again keeps stateTime running, so repeated AnimateConsume
      // calls do not restart the pull.
      if (value == mState) return;

      mState = value;
      stateTime = 0f;
    }
  }

  protected float stateTime { get; private set; }

  /// <summary>
  /// Seconds since the last OnSpawn; reset to zero by OnSpawn and OnRelease.
  /// </summary>
  public float liveTime { get; private set; }
  
  public Vector3 position {
    get { return transform.position; }
    protected set { transform.position = value; }
  }

  protected Vector3 initialPosition { get; private set; }

  protected Vector3 spawnPosition { get; private set; }

  protected float originalSpinAngle { get; private set; }

  protected float originalSpawnedScale { get; private set; }

  protected float spinAngle {
    get { return transform.eulerAngles.y; }
    set { transform.eulerAngles = new Vector3(0f, value, 0f); }
  }

  public bool isSpawning {
    get { return state == State.AnimateInSpawnPosition; }
  }

  protected float scale {
    get { return transform.localScale.x; }
    set { transform.localScale = new Vector3(value, value, value); }
  }

  protected float spawnedScale { get; private set; }

  protected virtual bool animateMagnetDeformation { get { return false; } }

  protected bool consumedWithMagnet { get; private set; }

  /// <summary>
  /// Maps a Type to its subclass's own Create and throws for TypeCount or any unlisted value. A
  /// subclass Create can return null if its prefab is missing.
  /// </summary>
  public static PickUp Create(GameObject iRoot, Type iSpawnType) {
    if (!mAnimationCurvesLoaded) {
      LoadAnimations();
    }

    PickUp pickUp;
    switch (iSpawnType) {
      case Type.Coin:
        pickUp = Coin.Create(iRoot);
        break;
      case Type.SuperCoin:
        pickUp = SuperCoin.Create(iRoot);
        break;
      case Type.CoinEnchanter:
        pickUp = CoinEnchanterBoost.Create(iRoot);
        break;
      case Type.Shield:
        pickUp = ShieldBoost.Create(iRoot);
        break;
      case Type.Magnet:
        pickUp = MagnetBoost.Create(iRoot);
        break;
      case Type.Gem:
        pickUp = Gem.Create(iRoot);
        break;
      case Type.ScoreBoost:
        pickUp = ScoreBoost.Create(iRoot);
        break;
      case Type.MilestoneBag:
        pickUp = MileStoneBag.Create(iRoot);
        break;
      default:
        throw new System.ArgumentOutOfRangeException("iSpawnType", iSpawnType, null);
    }

    return pickUp;
  }

  private static void LoadAnimations() {
    mMovementInAnimation = CurveConfig.LoadCurveConfig("Coins/Animation/PickUp_MovementIn");
    mCameraTransform = CommonObjects.sceneCamera.cameraTransform;

    mAnimationCurvesLoaded = true;
  }

  public virtual void UpdatePickUp(float iDeltaTime) {
    if (state == State.Disabled) return;
    // Without a runner the consume branch has no target, so the item falls back to sitting in
    // place.
    if (state == State.AnimateConsume && mRunner == null) {
      Debug.LogError("PickUp: Active consume state while mRunner is null");
      state = State.Spawned;
    }

    liveTime += iDeltaTime;
    stateTime += iDeltaTime;

    if (state == State.AnimateInSpawnPosition) {
      float t = stateTime / SpawnStateDuration;
      float curveValue = mMovementInAnimation.Evaluate(t);

      // The curve value, not t, drives both position and scale, growing the item from 0.1 to
      // spawnedScale.
      position = Vector3.Lerp(initialPosition, spawnPosition, curveValue);
      scale = Mathf.Lerp(0.1f, spawnedScale, curveValue);
    }
    else if (state == State.AnimateConsume) {
      float t = stateTime / ConsumeStateDuration;
      // Vector3.Lerp clamps t, so after 0.2 s the item sits on the runner point even as the runner
      // moves.
      position = Vector3.Lerp(spawnPosition, mRunner.avatarPosition + RunnerPointOffset, t);

      if (consumedWithMagnet && animateMagnetDeformation) {
        transform.LookAt(mRunner.avatarPosition + RunnerPointOffset);
        // Stretches toward 0.4 x 0.4 x 2 along the look direction; t * 3 completes this in the
        // first third of the consume time, about 0.067 s.
        Vector3 scaleFactor = Vector3.Lerp(Vector3.one * scale, new Vector3(0.4f, 0.4f, 2f), t * 3f);
        transform.localScale = scaleFactor;
      }
    }
    else { // Spawned in place - not animating.
      // Re-applied every frame so subclasses can add offsets to a fixed base position without
      // drift.
      position = spawnPosition;
      scale = spawnedScale;
    }

    // State transition
    if (state == State.AnimateInSpawnPosition) {
      if (stateTime >= SpawnStateDuration) {
        state = State.Spawned;
      }
    }
    else if (state == State.AnimateConsume) {
      float sqrDistToRunner = (position - mRunner.avatarPosition).sqrMagnitude;
      // Squared distance, so this triggers within about 0.32 units of the avatar position.
      bool closeEnough = sqrDistToRunner < 0.1f;
      
      if (stateTime >= ConsumeStateDuration || closeEnough) {
        // The callback may release this item before the state change below, which is then a no-op.
        OnConsumed();
        state = State.Disabled;
      }
    }
  }

  public virtual void PartialUpdate() {}

  /// <summary>
  /// Safe to call every frame while in range: only the first call changes state, and later calls
  /// refresh the runner, callback and magnet flag.
  /// </summary>
  public virtual void AnimateConsume(RoadRunner iRunner, System.Action<PickUp> iConsumptionCallback, bool iConsumedWithMagnet) {
    mRunner = iRunner;
    mConsumptionCallback = iConsumptionCallback;
    consumedWithMagnet = iConsumedWithMagnet;
    state = State.AnimateConsume;
  }

  public virtual void OnSpawn(Vector3 iInitialPosition, Vector3 iSpawnPosition, float iSpinAngle, bool iAnimateToTargetPosition = false, bool iTryAnimateAsVapor = false) {
    initialPosition = iInitialPosition;
    spawnPosition = iSpawnPosition;
    spinAngle = iSpinAngle;
    originalSpinAngle = iSpinAngle;
    liveTime = 0f;

    if (iAnimateToTargetPosition) {
      state = State.AnimateInSpawnPosition;
    }
    else {
      state = State.Spawned;
    }

    // Chosen before the UpdatePickUp call below so the first update already uses it.
    spawnedScale = GetPickUpScale();
    originalSpawnedScale = spawnedScale;

    mRenderer.enabled = true;

    // Applies position and scale at once, so the first rendered frame is already correct.
    UpdatePickUp(0f);
  }

  protected virtual float GetPickUpScale() {
    // Random per spawn so neighbouring items differ slightly in size.
    return Random.Range(0.8f, 1.1f);
  }

  /// <summary>
  /// Hides the item and drops its runner and callback references so a pooled item keeps no link to
  /// its last consumer.
  /// </summary>
  public virtual void OnRelease() {
    state = State.Disabled;
    mRenderer.enabled = false;

    mRunner = null;
    mConsumptionCallback = null;
    liveTime = 0f;
  }

  protected virtual void OnConsumed() {
    if (mConsumptionCallback != null) mConsumptionCallback(this);
  }
}
