/*
 * Milestone bag pick-up built from a prefab, with a white glow that can reach full alpha because
 * glowMaxAlpha is 1 here. Its update faces the glow at the camera, bobs and drifts the bag, fades
 * the glow, and sways the spin angle.
 */
using UnityEngine;

public class MileStoneBag : Boost
{
    private MeshRenderer mRewardGlowRenderer;
    private float mRewardGlowTransparency;
    private const string PrefabLocation = "Coins/Boost PickUps/PickUp_MilestoneBag";

    public MileStoneBag() { }

    public override PickUp.Type type
    {
        get
        {
            return PickUp.Type.MilestoneBag;
        }
    }

    internal static MileStoneBag Create(GameObject iRoot)
    {
        GameObject lPrefab = (Resources.Load(PrefabLocation)) as GameObject;
        if (lPrefab == null)
        {
            Debug.Log("ShieldBoost: Unable to load prefab at " + PrefabLocation);
            return null;
        }
        GameObject go = UnityEngine.Object.Instantiate(lPrefab);
        go.transform.parent = iRoot.transform;
        MileStoneBag boost = go.AddComponent<MileStoneBag>();
        boost.mRenderer = go.GetComponent<MeshRenderer>();
        boost.InitializeGlowObject((Color)(new Color32(255, 255, 255, 255)));
        // Set after InitializeGlowObject, because that method's reset of rewardGlow to zero writes
        // its own glow scale.
        boost.mRewardGlow.transform.localScale = Vector3.one * 1.3f;

        return boost;
    }

    protected override float glowMaxAlpha
    {
        get { return 1f; }
    }

    public override void UpdatePickUp(float iDeltaTime)
    {
        base.UpdatePickUp(iDeltaTime);

        mRewardGlow.transform.LookAt(mCameraTransform);
        mRewardGlow.transform.eulerAngles -= new Vector3(90, 0, 0);
        // The spin angle is reset to its spawn value first, so the drift direction below ignores
        // the sway applied at the end of the previous update.
        spinAngle = originalSpinAngle;
        float num = Mathf.Sin(this.liveTime * 6f) * 0.03f + 0.01f;
        float f = Mathf.Cos(this.liveTime * 6f) * 0.02f + 0.01f;
        Vector3 b = new Vector3(Mathf.Cos(this.spinAngle), 0.0f, Mathf.Sin(this.spinAngle)) * f;
        this.position = this.position + new Vector3(0.0f, num, 0.0f) + b;
        if (state == PickUp.State.AnimateInSpawnPosition || state == PickUp.State.Spawned)
        {
            // The glow rises 1.5 times as fast as it falls: about 0.67 s to full and 1 s to empty.
            rewardGlow += iDeltaTime * 1.5f;
        }
        else
        {
            rewardGlow -= iDeltaTime;
        }

        float angle = Mathf.Sin(liveTime * 4f) * 20f;
        // The sway is ±20 around the spawn angle, with a period of about 1.57 s (2π/4).
        spinAngle = originalSpinAngle + angle;
    }

    protected override float GetPickUpScale()
    {
        return 1.1f;
    }
}
