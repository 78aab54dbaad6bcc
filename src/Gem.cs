/*
 * Gem pick-up instantiated from a prefab. Its update spins it at 200 per second and bobs it
 * vertically, and consuming it plays a one-off clip. Unlike the boosts, it has no glow.
 */
using UnityEngine;

public class Gem : PickUp
{
    private const string PrefabLocation = "Coins/Boost PickUps/PickUp_Gems";

    public Gem() { }

    public override PickUp.Type type
    {
        get
        {
            return PickUp.Type.Gem;
        }
    }

    internal static Gem Create(GameObject iRoot)
    {
        // A missing prefab is logged and returns null.
        GameObject lPrefab = (Resources.Load(PrefabLocation)) as GameObject;
        if (lPrefab == null)
        {
            Debug.Log("Gem: Unable to load prefab at " + PrefabLocation);
            return null;
        }
        GameObject go = UnityEngine.Object.Instantiate(lPrefab);
        go.transform.parent = iRoot.transform;
        Gem gem = go.AddComponent<Gem>();
        gem.mRenderer = go.GetComponent<MeshRenderer>();
        return gem;
    }

    public override void UpdatePickUp(float iDeltaTime)
    {
        base.UpdatePickUp(iDeltaTime);
        this.spinAngle += iDeltaTime * 200f;
        // The vertical offset swings between -0.02 and 0.04, with a period of about 1.26 s (2π/5).
        float num = Mathf.Sin(this.liveTime * 5f) * 0.03f + 0.01f;
        this.position = this.position + new Vector3(0.0f, num, 0.0f);
    }

    protected override float GetPickUpScale()
    {
        return 0.9f;
    }

    protected override void OnConsumed()
    {
        base.OnConsumed();
        SoundSystem.PlayAudioClip("menu-unlock-character", 1f);
    }
}
