/*
 * Star-shaped score boost pick-up built from a prefab. It bobs and spins continuously, and its
 * glow rises while available and falls while being consumed, all layered on the base PickUp
 * movement.
 */
using UnityEngine;

public class ScoreBoost : Boost {
  private const string PrefabLocation = "Coins/Boost PickUps/PickUp_Star";

  public override Type type { get { return Type.ScoreBoost; } }

  /// <summary>
  /// Returns null and logs if the prefab cannot be loaded; PickUp.Create passes that null on.
  /// </summary>
  internal static ScoreBoost Create(GameObject iRoot) {
    GameObject prefab = Resources.Load(PrefabLocation) as GameObject;
    if (prefab == null) {
      Debug.Log("CoinEnchanterBoost: Unable to load prefab at " + PrefabLocation);
      return null;
    }

    GameObject root = GameObject.Instantiate(prefab);
    root.transform.parent = iRoot.transform;

    ScoreBoost scoreBoost = root.AddComponent<ScoreBoost>();
    scoreBoost.mRenderer = root.GetComponent<MeshRenderer>();

    return scoreBoost;
  }

  public override void UpdatePickUp(float iDeltaTime) {
    base.UpdatePickUp(iDeltaTime);

    if (mRewardGlow != null) {
      // Turns the glow toward the camera, then tips it back 90 degrees on x.
      mRewardGlow.transform.LookAt(mCameraTransform);
      mRewardGlow.transform.eulerAngles -= new Vector3(90f, 0, 0);
    }

    const float timeDampener = 6f;
    // Added to the base position that is re-set each frame, so the offset ranges from -0.03 to
    // 0.07 and never accumulates.
    float xDiff = Mathf.Sin(liveTime * timeDampener) * 0.05f + 0.02f;
    position += new Vector3(0f, xDiff, 0f);

    // The base update does not reset the spin, so it advances at 200 degrees per second.
    spinAngle += iDeltaTime * 200;

    if (state == State.AnimateInSpawnPosition || state == State.Spawned) {
      rewardGlow += iDeltaTime;
    }
    else {
      rewardGlow -= iDeltaTime;
    }
  }

  protected override float GetPickUpScale() {
    return 1.2f;
  }

  protected override void OnConsumed() {
    base.OnConsumed();
    // The sound plays after the consumption callback has run.
    SoundSystem.PlayAudioClipGroup("GUI_CollectReward", 1f);
  }
}
