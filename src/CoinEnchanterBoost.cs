/*
 * Boost pick-up built from a prefab, with a tinted glow that turns toward the camera. The glow
 * brightens while the pick-up is spawning or spawned and fades otherwise. Each update bobs the
 * pick-up vertically and drifts it sideways along its spin direction, and consuming it plays a
 * one-off clip.
 */
using UnityEngine;

public class CoinEnchanterBoost : Boost
{
    private const string PrefabLocation = "Coins/Boost PickUps/PickUp_Lightning";

    public CoinEnchanterBoost() { }

    public override PickUp.Type type
    {
        get
        {
            return PickUp.Type.CoinEnchanter;
        }
    }

    internal static CoinEnchanterBoost Create(GameObject iRoot)
    {
        GameObject lPrefab = (Resources.Load(PrefabLocation)) as GameObject;
        // A missing prefab is logged and yields null, so callers must check the result.
        if (lPrefab == null)
        {
            Debug.Log("CoinEnchanterBoost: Unable to load prefab at " + PrefabLocation);
            return null;
        }
        GameObject go = UnityEngine.Object.Instantiate(lPrefab);
        go.transform.parent = iRoot.transform;
        CoinEnchanterBoost boost = go.AddComponent<CoinEnchanterBoost>();
        boost.mRenderer = go.GetComponent<MeshRenderer>();
        boost.InitializeGlowObject((Color)(new Color32(151, 250, 255, 255)));
        return boost;        
    }

    public override void UpdatePickUp(float iDeltaTime)
    {
        base.UpdatePickUp(iDeltaTime);
        this.mRewardGlow.transform.LookAt(mCameraTransform);
        // LookAt aims the glow's forward axis at the camera, and taking 90 degrees off the x
        // rotation then tilts the plane.
        this.mRewardGlow.transform.eulerAngles = this.mRewardGlow.transform.eulerAngles - new Vector3(90, 0, 0);
        float num = Mathf.Sin(this.liveTime * 12f) * 0.03f + 0.01f;
        float f = Mathf.Sin((this.liveTime + 0.3f) * 12f) * 0.03f + 0.015f;
        // Drift runs along (cos, 0, sin) of the spin angle, taken as radians. Its size ranges from
        // -0.015 to 0.045 and is phased 0.3 s behind the vertical bob.
        Vector3 b = new Vector3(Mathf.Cos(this.spinAngle), 0.0f, Mathf.Sin(this.spinAngle)) * f;
        this.position = this.position + new Vector3(0.0f, num, 0.0f) + b;
        if (this.state == State.AnimateInSpawnPosition || this.state == State.Spawned)
        {
            // The glow changes by one unit per second, so with the setter's 0–1 clamp it fades
            // fully in or out in one second.
            this.rewardGlow += iDeltaTime;
        }
        else
        {
            this.rewardGlow -= iDeltaTime;
        }
    }

    protected override float GetPickUpScale()
    {
        return 1.2f;
    }

    protected override void OnConsumed()
    {
        base.OnConsumed();
        SoundSystem.PlayAudioClip("menu-unlock-character", 1f);
    }
}
