/*
 * Coin pick-up that swaps its mesh between a solid base and a sequence of six vapor meshes while
 * it sits inside a car's footprint. Create gives each coin one of five shared base-mesh variants,
 * and the vapor meshes are also built once and shared. PartialUpdate recomputes mVaporized from
 * the live cars. UpdatePickUp then eases vaporizedBland toward 1 or 0 at VaporizationSpeed, and
 * the vaporizedBland setter maps that blend to a mesh. Consuming a coin plays the sound group
 * named by an overridable property.
 */
using UnityEngine;

public class Coin : PickUp
{
    protected const float VaporizationSpeed = 3f;
    protected static Mesh[] mBaseVarietyMesh;
    protected static Mesh[] mBaseVaporMeshes;
    protected MeshFilter mMeshFilter;
    protected Mesh mBaseMesh;
    protected bool mVaporized;
    protected float mVaporizedBland;
    protected int mVaporMeshIndex;
    protected static int mLastMeshIndex = -1;

    public Coin() { }

    public override PickUp.Type type
    {
        get
        {
            return PickUp.Type.Coin;
        }
    }

    private float vaporizedBland
    {
        get
        {
            return this.mVaporizedBland;
        }
        set
        {
            // Changes smaller than 0.001 are ignored, and nothing is stored until the coin has a
            // mesh filter.
            if (this.mMeshFilter == null || System.Math.Abs(value - this.mVaporizedBland) < 0.001f)
                return;
            this.mVaporizedBland = value;
            // Example: with six vapor meshes, a blend of 0.5 gives index 3, which selects vapor
            // mesh [2]. Anything below 1/6 gives 0 and the base mesh, and 1 gives 6, the last
            // vapor mesh.
            int meshIndex = Mathf.FloorToInt(Coin.mBaseVaporMeshes.Length * Mathf.Clamp01(value));
            // The mesh is reassigned only when this bucket changes, not on every small blend step.
            if (this.mVaporMeshIndex == meshIndex)
                return;
            this.mVaporMeshIndex = meshIndex;
            if (this.mVaporMeshIndex == 0)
                this.mMeshFilter.mesh = this.mBaseMesh;
            else
                this.mMeshFilter.mesh = Coin.mBaseVaporMeshes[this.mVaporMeshIndex - 1];
        }
    }

    protected override bool animateMagnetDeformation
    {
        get
        {
            return true;
        }
    }

    public static Coin Create(GameObject iRoot)
    {
        // The six vapor meshes are built on the first Create and shared by every coin.
        if (Coin.mBaseVaporMeshes == null)
            Coin.GenerateVaporMeshes(out mBaseVaporMeshes);
        GameObject gameObject = new GameObject("Coin Pick Up");
        gameObject.transform.parent = iRoot.transform;
        Coin coin = gameObject.AddComponent<Coin>();
        coin.mMeshFilter = gameObject.AddComponent<MeshFilter>();
        coin.mRenderer = gameObject.AddComponent<MeshRenderer>();
        coin.mRenderer.material = ResourceUtils.LoadMaterial("Materials/Enviroment/Coin Material");
        // Random.Range excludes its upper bound, so each coin gets one of variants 0 to 4.
        coin.mBaseMesh = Coin.GetBaseMesh();
        coin.mMeshFilter.mesh = coin.mBaseMesh;
        return coin;
    }

    protected virtual string pickUpSoundSample
    {
        get
        {
            return "Coin_Default";
        }
    }

    public override void UpdatePickUp(float iDeltaTime)
    {
        base.UpdatePickUp(iDeltaTime);
        // While vaporizing at 3 per second, the blend goes from 0 to 1 in about a third of a
        // second and snaps to 1 once it passes 0.995.
        if (this.mVaporized && this.vaporizedBland < 0.999f)
        {
            this.vaporizedBland += iDeltaTime * VaporizationSpeed;
            // During a consumption animation the vapor flag is cleared, so the branch below starts
            // winding the blend back down in this same call.
            if (mAnimateConsumption)
                mVaporized = false;
            if ((double)this.vaporizedBland > 0.994999992847443)
                this.vaporizedBland = 1f;
        }
        if (!this.mVaporized && this.vaporizedBland > 0.001f)
        {
            // The return to solid runs four times faster while consumption animates, 12 per second
            // instead of 3. Below 0.005 the blend snaps to 0.
            this.vaporizedBland -= iDeltaTime * VaporizationSpeed * (this.mAnimateConsumption ? 4 : 1);
            if (this.vaporizedBland < 0.005f)
                this.vaporizedBland = 0;
        }
        if (!this.mVaporized)
            return;
        // While vaporized, up to 60 per second is added to the spin angle, scaled by the blend.
        this.spinAngle += 60f * iDeltaTime * this.vaporizedBland;
    }

    public override void PartialUpdate()
    {
        base.PartialUpdate();
        // Vapor state is recomputed here against the live cars, and UpdatePickUp then animates
        // toward it.
        this.UpdateVaporTrigger();
    }

    public override void OnSpawn(Vector3 iInitialPosition, Vector3 iSpawnPosition, float iSpinAngle, bool iAnimateToTargetPosition = false, bool iTryAnimateAsVapor = false)
    {
        base.OnSpawn(iInitialPosition, iSpawnPosition, iSpinAngle, iAnimateToTargetPosition, iTryAnimateAsVapor);
        // Spawning with iTryAnimateAsVapor starts the coin fully vaporized. Because mVaporized is
        // cleared, later updates wind it back to the solid mesh.
        this.vaporizedBland = iTryAnimateAsVapor ? 1 : 0;
        this.mVaporized = false;
    }

    protected static void GenerateVaporMeshes(out Mesh[] outBaseMeshes)
    {
        Mesh[] _sourceMeshes = new Mesh[6];
        _sourceMeshes[0] = ResourceUtils.LoadMesh("Coins/VaporMeshes/GueVapor_1");
        _sourceMeshes[1] = ResourceUtils.LoadMesh("Coins/VaporMeshes/GueVapor_2");
        _sourceMeshes[2] = ResourceUtils.LoadMesh("Coins/VaporMeshes/GueVapor_3");
        _sourceMeshes[3] = ResourceUtils.LoadMesh("Coins/VaporMeshes/GueVapor_4");
        _sourceMeshes[4] = ResourceUtils.LoadMesh("Coins/VaporMeshes/GueVapor_5");
        _sourceMeshes[5] = ResourceUtils.LoadMesh("Coins/VaporMeshes/GueVapor_6");
        // Copies each loaded vapor mesh into a new mesh. The first UV set holds vertex x and y,
        // and the second holds vertex z with a variation of 0.
        System.Func<Mesh[]> rebake = (() =>
                                 {
                                     Mesh[] result = new Mesh[_sourceMeshes.Length];
                                     for (int meshIndex = 0; meshIndex < _sourceMeshes.Length; ++meshIndex)
                                     {
                                         Mesh source = _sourceMeshes[meshIndex];
                                         Mesh mesh = new Mesh();
                                         mesh.vertices = source.vertices;
                                         mesh.triangles = source.triangles;
                                         mesh.normals = source.normals;
                                         Vector3[] vertices = source.vertices;
                                         Vector2[] uvs = new Vector2[vertices.Length];
                                         Vector2[] uvs2 = new Vector2[vertices.Length];
                                         float variation = 0.0f;
                                         for (int index = 0; index < vertices.Length; ++index)
                                         {
                                             uvs[index] = new Vector2(vertices[index].x, vertices[index].y);
                                             uvs2[index] = new Vector2(vertices[index].z, variation);
                                         }
                                         mesh.uv = uvs;
                                         mesh.uv2 = uvs2;
                                         mesh.name = "Re-baked Vapor Mesh " + meshIndex;
                                         result[meshIndex] = mesh;
                                     }
                                     return result;
                                 });
        outBaseMeshes = rebake();
    }

    protected static Mesh GetBaseMesh()
    {
        if (Coin.mBaseVarietyMesh == null)
            Coin.mBaseVarietyMesh = Coin.GenerateBaseMesh();
        return Coin.mBaseVarietyMesh[Random.Range(0, Coin.mBaseVarietyMesh.Length)];
    }

    /// <summary>
    /// Builds five copies of the coin base mesh that differ only in the second UV's y value: 0,
    /// 0.2, 0.4, 0.6 and 0.8 for variants 0 to 4. UV1 takes vertex x and y, UV2.x takes vertex z,
    /// and vertex colours keep only their red channel.
    /// </summary>
    protected static Mesh[] GenerateBaseMesh()
    {
        Mesh m_SourceMesh = ResourceUtils.LoadMesh("Coins/CoinBaseMesh");
        Mesh[] outMeshes = new Mesh[5];

        for (int i = 0; i < 5; ++i)
        {
            Mesh mesh = new Mesh();
            // Mesh.colors returns a copy, so each variant starts from the source colours rather
            // than from the previous pass.
            Color[] colors = m_SourceMesh.colors;
            mesh.vertices = m_SourceMesh.vertices;
            mesh.triangles = m_SourceMesh.triangles;
            mesh.normals = m_SourceMesh.normals;
            Vector3[] vertices = m_SourceMesh.vertices;
            Vector2[] uvs = new Vector2[vertices.Length];
            Vector2[] uvs2 = new Vector2[vertices.Length];
            float variation = 0.2f * i;
            for (int index = 0; index < vertices.Length; ++index)
            {
                uvs[index] = new Vector2(vertices[index].x, vertices[index].y);
                uvs2[index] = new Vector2(vertices[index].z, variation);
                colors[index] = new Color(colors[index].r, 0.0f, 0.0f, 0.0f);
            }
            mesh.uv = uvs;
            mesh.uv2 = uvs2;
            mesh.colors = colors;
            mesh.name = "Generated Base Coin Mesh Var " + i;
            outMeshes[i] = mesh;
        }

        return outMeshes;
    }

    protected void UpdateVaporTrigger()
    {
        // With no live cars the method returns without touching mVaporized, so the previous result
        // stands.
        if (CarObstacle.liveCars.Count <= 0)
            return;
        bool insideCar = false;
        foreach (CarObstacle car in CarObstacle.liveCars)
        {
            // The coin's position is taken into the car's local space so that the footprint test
            // lines up with the car's axes.
            Vector3 localPosition = car.carTransform.InverseTransformPoint(this.position);
            float halfLength = 0.0f;
            // Small cars and trucks use a half-length of 0.4 along local z, and combines use 1.
            // Any other type keeps 0, which passes only at exactly z = 0.
            switch (car.mType)
            {
                case CarObstacle.CarType.Small:
                    halfLength = 0.4f;
                    break;
                case CarObstacle.CarType.Truck:
                    halfLength = 0.4f;
                    break;
                case CarObstacle.CarType.Combine:
                    halfLength = 1f;
                    break;
            }
            if ((double)Mathf.Abs(localPosition.z) > (double)halfLength)
                continue;
            // The footprint spans local x from -2.3 to 1, and y is not tested. Example: local (-1,
            // 0, 0.3) next to a small car counts as inside.
            bool flag2 = localPosition.x > -2.3f;
            if (flag2 && localPosition.x < 1f)
            {
                insideCar = true;
                break;
            }
        }
        this.mVaporized = insideCar;
    }

    protected override void OnConsumed()
    {
        base.OnConsumed();
        SoundSystem.PlayAudioClipGroup(pickUpSoundSample, 1f);
    }
}
