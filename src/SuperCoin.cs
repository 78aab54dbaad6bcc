/*
 * Enchanted coin built in code rather than from a prefab. It creates the shared vapor meshes if
 * they are still null and uses its own material, sound and larger random scale. Each instance
 * looks up the run camera by object name.
 */
using UnityEngine;

public class SuperCoin : Coin {
  private static Mesh[] mCoinMesh;

  private Transform mGlowTransform;
  private Transform mCameraTransform;
  private MeshRenderer mGlowRenderer;

  public override Type type { get { return Type.SuperCoin; } }

  public static SuperCoin Create(GameObject iRoot) {
    // The vapor meshes are generated once, by the first super coin created while they are null.
    if (mBaseVaporMeshes == null) {
      GenerateVaporMeshes(out mBaseVaporMeshes);
    }

    GameObject root = new GameObject("Coin Pick Up");
    root.transform.parent = iRoot.transform;
    SuperCoin coin = root.AddComponent<SuperCoin>();
    coin.mMeshFilter = root.AddComponent<MeshFilter>();
    coin.mRenderer = root.AddComponent<MeshRenderer>();
    coin.mRenderer.material = ResourceUtils.LoadMaterial("Materials/Enviroment/SuperCoin Material");

    coin.mBaseMesh = GetBaseMesh();
    coin.mMeshFilter.mesh = coin.mBaseMesh;

    // Requires an object named Run Camera in the scene when each coin is created.
    coin.mCameraTransform = GameObject.Find("Run Camera").transform;

    return coin;
  }

  protected override string pickUpSoundSample { get { return "Coin_Enchanted"; } }

  public void Update() {}

  public override void OnRelease() {
    base.OnRelease();
  }

  public override void OnSpawn(Vector3 iInitialPosition, Vector3 iSpawnPosition, float iSpinAngle, bool iAnimateToTargetPosition = false, bool iTryAnimateAsVapor = false) {
    base.OnSpawn(iInitialPosition, iSpawnPosition, iSpinAngle, iAnimateToTargetPosition, iTryAnimateAsVapor);
  }

  protected override float GetPickUpScale() {
    // Larger than the base range of 0.8 to 1.1.
    return UnityEngine.Random.Range(1f, 1.3f);
  }
}
