/*
 * Magnet boost pick-up built from a prefab, with a yellow glow. Each update sways its spin around
 * the spawn angle, turns the glow toward the camera and bobs the pick-up. It also fades the glow
 * in while spawning or spawned and out otherwise.
 */
using UnityEngine;

public class MagnetBoost : Boost
{
    private const string PrefabLocation = "Coins/Boost PickUps/PickUp_Magnet";

    public MagnetBoost() { }

    public override PickUp.Type type
    {
        get
        {
            return PickUp.Type.Magnet;
        }
    }

    internal static MagnetBoost Create(GameObject iRoot)
    {
        GameObject lPrefab = (Resources.Load(PrefabLocation)) as GameObject;
        if (lPrefab == null)
        {
            Debug.Log("MagnetBoost: Unable to load prefab at " + PrefabLocation);
            return null;
        }
        GameObject go = UnityEngine.Object.Instantiate(lPrefab);
        go.transform.parent = iRoot.transform;
        MagnetBoost boost = go.AddComponent<MagnetBoost>();
        boost.mRenderer = go.GetComponent<MeshRenderer>();
        boost.InitializeGlowObject((Color)(new Color32(255, 255, 0, 255)));
        return boost;
    }

    public override void UpdatePickUp(float iDeltaTime)
    {
        base.UpdatePickUp(iDeltaTime);
        float angle = Mathf.Sin(liveTime * 6f) * 30f;
        // The sway is ±30 around originalSpinAngle, with a period of about 1.05 s (2π/6).
        // Assigning rather than adding keeps the sway from accumulating.
        spinAngle = originalSpinAngle + angle;

        mRewardGlow.transform.LookAt(mCameraTransform);
        mRewardGlow.transform.eulerAngles -= new Vector3(90, 0, 0);
        float y = Mathf.Sin(this.liveTime * 5f) * 0.03f + 0.01f;
        position += new Vector3(0, y, 0);
        if (state == State.AnimateInSpawnPosition || state == State.Spawned)
        {
            // At one unit per second, the glow takes a second to go fully in or out.
            rewardGlow += iDeltaTime;
        }
        else
        {
            rewardGlow -= iDeltaTime;
        }
    }

    protected override float GetPickUpScale()
    {
        return 1.1f;
    }
}
