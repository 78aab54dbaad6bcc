/*
 * Shield pick-up built from a prefab with a blue glow. Each frame it bobs, traces a small wobble
 * around its base position and rocks its spin angle around the angle it spawned with.
 */
using UnityEngine;

public class ShieldBoost : Boost {
  private const string PrefabLocation = "Coins/Boost PickUps/PickUp_Shield";

  public override Type type { get { return Type.Shield; } }

  internal static ShieldBoost Create(GameObject iRoot) {
    GameObject prefab = Resources.Load(PrefabLocation) as GameObject;
    if (prefab == null) {
      Debug.Log("ShieldBoost: Unable to load prefab at " + PrefabLocation);
      return null;
    }

    GameObject root = GameObject.Instantiate(prefab);
    root.transform.parent = iRoot.transform;

    ShieldBoost shieldBoost = root.AddComponent<ShieldBoost>();
    shieldBoost.mRenderer = root.GetComponent<MeshRenderer>();
    shieldBoost.InitializeGlowObject(new Color32(20, 150, 255, 255));

    return shieldBoost;
  }

  public override void UpdatePickUp(float iDeltaTime) {
    base.UpdatePickUp(iDeltaTime);

    // Requires the glow created by InitializeGlowObject in Create.
    mRewardGlow.transform.LookAt(mCameraTransform);
    mRewardGlow.transform.eulerAngles -= new Vector3(90f, 0, 0);

    // Resets to the spawn angle first so the wobble direction below comes from a fixed angle, not
    // last frame's rocking.
    spinAngle = originalSpinAngle;

    const float timeDampener = 6f;
    // Vertical bob from -0.03 to 0.05 over the base position.
    float yDiff = Mathf.Sin(liveTime * timeDampener) * 0.04f + 0.01f;

    const float timeDampener2 = 6f;
    const float radius = 0.04f;
    // Horizontal offset length between -0.02 and 0.06 along the direction taken from spinAngle.
    float rotateXDif = Mathf.Cos(liveTime * timeDampener2) * radius + 0.02f;
    Vector3 rotateSpin = new Vector3(Mathf.Cos(spinAngle), 0, Mathf.Sin(spinAngle)) * rotateXDif;
    position += new Vector3(0, yDiff, 0) + rotateSpin;

    if (state == State.AnimateInSpawnPosition || state == State.Spawned) {
      rewardGlow += iDeltaTime;
    }
    else {
      rewardGlow -= iDeltaTime;
    }
    // Rocks up to 20 degrees either side of the spawn angle.
    float spinRate = Mathf.Sin(liveTime * 4f) * 20f;

    spinAngle = originalSpinAngle + spinRate;
  }

  protected override float GetPickUpScale() {
    return 1.1f;
  }
}
