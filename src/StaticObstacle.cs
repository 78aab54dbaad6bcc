/*
 * Static obstacle built from a prefab chosen by its type, instantiated as a child whose "Main" and
 * "StaticDebris" children become the intact and broken visuals. A DebrisComponent takes the
 * "DynamicDebris" children. Breaking hides the main part, shows the debris, launches the dynamic
 * pieces, and spawns particles and a sound picked by type. Placement and release toggle the
 * enabled flag and restore the intact look. BakeLightmaps stores transformed lightmap UVs per
 * part, and ApplyLightMap later writes them into the meshes, at most once per type.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public class StaticObstacle : Obstacle
{
    /// <summary>
    /// Hides Obstacle.ObstacleType within this class; TypeCount (14) also sizes the
    /// mLightMapApplied array.
    /// </summary>
    public enum ObstacleType
    {
        SideBox = 0,
        WideBox = 1,
        MineUnderpass = 2,
        FallenLog = 3,
        SideLog = 4,
        SidePipes = 5,
        SideRocks = 6,
        FallenLog_Gray = 7,
        Rock = 8,
        WoodenWall = 9,
        FaceRock1 = 10,
        FaceRock2 = 11,
        SandMound = 12,
        SlideBoomBarrier = 13,
        TypeCount = 14
    }

    /// <summary>
    /// Returned as is by impact, so each instance sets its own impact.
    /// </summary>
    public ImpactType impactOverride;

    public GameObject mObstacleGO;

    [SerializeField]
    public Vector2[] mMainPartLightmapUv;

    [SerializeField]
    public DebrisComponent mDebrisComponent;

    [SerializeField]
    public GameObject mDebrisPart;

    [SerializeField]
    [HideInInspector]
    public Vector2[] mDebrisPartLightmapUv;

    public ObstacleType mType;

    public GameObject mMainPart;

    /// <summary>
    /// Indexed by (int)type. Because prefab instances share mesh assets, writing the UVs once per
    /// type covers later instances of that type.
    /// </summary>
    private static bool[] mLightMapApplied;

    private MeshRenderer mRenderer;

    private MeshFilter mMeshFilter;

    private static Action<GameObject, Vector2[]> mLightMapUvSetter;

    private bool mEnabled = true;

    /// <summary>
    /// Acts only on a change of value. The flag starts true, so the first real change is to false,
    /// and mCollider and mObstacleGO must already be assigned by then.
    /// </summary>
    public override bool enabled
    {
        get
        {
            return mEnabled;
        }
        set
        {
            if (mEnabled != value)
            {
                mCollider.enabled = value;
                mObstacleGO.SetActive(value);
                mEnabled = value;
            }
        }
    }

    public override Obstacle.ObstacleType genericType
    {
        get
        {
            return Obstacle.ObstacleType.Static;
        }
    }

    public override ImpactType impact
    {
        get
        {
            return impactOverride;
        }
    }

    public override Mesh mesh
    {
        get
        {
            if (mMeshFilter == null)
            {
                return null;
            }
            return mMeshFilter.sharedMesh;
        }
    }

    public override Renderer obstacleRenderer
    {
        get
        {
            return mRenderer;
        }
    }

    /// <summary>
    /// FallenLog_Gray and WoodenWall have no case of their own and fall to the default, Wood.
    /// </summary>
    public override CrushSoundGroup crushSoundGroup
    {
        get
        {
            switch (type)
            {
                case ObstacleType.SideBox:
                case ObstacleType.WideBox:
                case ObstacleType.MineUnderpass:
                case ObstacleType.FallenLog:
                case ObstacleType.SideLog:
                case ObstacleType.SidePipes:
                case ObstacleType.SlideBoomBarrier:
                default:
                    return CrushSoundGroup.Wood;
                case ObstacleType.SideRocks:
                case ObstacleType.Rock:
                case ObstacleType.FaceRock1:
                case ObstacleType.FaceRock2:
                case ObstacleType.SandMound:
                    return CrushSoundGroup.Stone;
            }
        }
    }

    /// <summary>
    /// Setting the same type does nothing. A new type destroys the current instance, deferred
    /// during play and at once in edit mode, then loads the new prefab.
    /// </summary>
    public ObstacleType type
    {
        get
        {
            return mType;
        }
        set
        {
            if (value != mType)
            {
                mType = value;
                if (mObstacleGO != null)
                {
                    if (Application.isPlaying)
                    {
                        Debug.Log("Changing active obstacle types while in play. This should not happen.");
                        UnityEngine.Object.Destroy(mObstacleGO);
                    }
                    else
                    {
                        UnityEngine.Object.DestroyImmediate(mObstacleGO);
                    }
                }
                mObstacleGO = LoadObstacle(value);
            }
        }
    }

    /// <summary>
    /// Upwards modifier passed to AddExplosionForce: 0 for MineUnderpass, 0.1 for SideRocks and
    /// Rock, otherwise 1.
    /// </summary>
    private float explosionUpwardsModifier
    {
        get
        {
            switch (type)
            {
                case ObstacleType.MineUnderpass:
                    return 0f;
                case ObstacleType.SideRocks:
                case ObstacleType.Rock:
                    return 0.1f;
                default:
                    return 1f;
            }
        }
    }

    /// <summary>
    /// FaceRock1 and FaceRock2 fall to the default WoodDebris, although their crush sound group is
    /// Stone.
    /// </summary>
    private FxParticleWrapper.ParticleType particleType
    {
        get
        {
            switch (type)
            {
                case ObstacleType.SideBox:
                case ObstacleType.WideBox:
                case ObstacleType.MineUnderpass:
                case ObstacleType.FallenLog:
                case ObstacleType.SideLog:
                case ObstacleType.SidePipes:
                case ObstacleType.SlideBoomBarrier:
                    return FxParticleWrapper.ParticleType.WoodDebris;
                case ObstacleType.SideRocks:
                case ObstacleType.Rock:
                case ObstacleType.SandMound:
                    return FxParticleWrapper.ParticleType.StoneDebris;
                default:
                    return FxParticleWrapper.ParticleType.WoodDebris;
            }
        }
    }

    /// <summary>
    /// The debris component must exist before LoadObstacle runs, because LoadObstacle writes into
    /// it. The prefab is reloaded if either the instance or its main part is missing.
    /// </summary>
    public void Awake()
    {
        if (mDebrisComponent == null)
        {
            mDebrisComponent = new DebrisComponent(this);
        }
        if (mCollider == null)
        {
            mCollider = GetComponent<BoxCollider>();
            if (mCollider == null)
            {
                mCollider = base.gameObject.AddComponent<BoxCollider>();
            }
        }
        if (mObstacleGO == null || mMainPart == null)
        {
            mObstacleGO = LoadObstacle(type);
        }
        if (mRenderer == null)
        {
            // Takes the first MeshRenderer found in the instance's hierarchy.
            mRenderer = mObstacleGO.GetComponentInChildren<MeshRenderer>();
        }
        if (mMeshFilter == null)
        {
            mMeshFilter = mObstacleGO.GetComponentInChildren<MeshFilter>();
        }
        UpdateObsticlePosition();
        ObsticleUpdate(0f);
    }

    /// <summary>
    /// The helper returns null unless the part has a MeshFilter with a mesh and a Renderer.
    /// Otherwise it hands the part's uv2 and lightmapScaleOffset to the caller's transform and
    /// stores the result for ApplyLightMap.
    /// </summary>
    public override void BakeLightmaps(Func<Vector2[], Vector4, Vector2[]> iTransformUvFunc)
    {
        base.BakeLightmaps(iTransformUvFunc);
        Func<GameObject, Vector2[]> func = delegate (GameObject iPartGO)
        {
            if (iPartGO == null)
            {
                return null;
            }
            MeshFilter meshFilter = iPartGO.GetComponent<MeshFilter>();
            if (meshFilter == null)
            {
                return null;
            }
            Mesh sharedMesh = meshFilter.sharedMesh;
            if (sharedMesh == null)
            {
                return null;
            }
            Renderer renderer = iPartGO.GetComponent<Renderer>();
            if (renderer == null)
            {
                return null;
            }
            return iTransformUvFunc(sharedMesh.uv2, renderer.lightmapScaleOffset);
        };
        mMainPartLightmapUv = func(mMainPart);
        mDebrisPartLightmapUv = func(mDebrisPart);
    }

    public override void ObsticleUpdate(float iDeltaTime)
    {
        mDebrisComponent.Update();
    }

    /// <summary>
    /// The collider is switched off for every response, but the obstacle breaks only on
    /// DestroyedCollider.
    /// </summary>
    public override void OnCollidedByRunner(CollisionRespounce iResponse, Collision iCollision)
    {
        if (iResponse == CollisionRespounce.DestroyedCollider)
        {
            AnimateObstacleBreaking();
        }
        mCollider.enabled = false;
    }

    public override void onPathPlacement()
    {
        enabled = true;
        // Reset after enabling brings back the main part, hides both debris sets and stops the
        // debris bounce.
        Reset();
    }

    public override void onRelease()
    {
        enabled = false;
        Reset();
    }

    /// <summary>
    /// Assigning .material gives each part's renderer its own copy of the tile material. The
    /// lightmap UVs are then applied, at most once per type.
    /// </summary>
    public override void ApplyMaterial(Material iTileMat)
    {
        if (mRenderer == null)
        {
            mRenderer = mObstacleGO.GetComponentInChildren<MeshRenderer>();
        }
        if (mDebrisPart != null)
        {
            mDebrisPart.GetComponent<MeshRenderer>().material = iTileMat;
        }
        if (mMainPart != null)
        {
            mMainPart.GetComponent<MeshRenderer>().material = iTileMat;
        }
        ApplyLightMap();
    }

    /// <summary>
    /// The effect is placed 1 unit along the obstacle's local x from the runner's position in local
    /// space, rotated by the obstacle's Euler angles plus (-40, 90, 0). The sound variant is the
    /// enum name of crushSoundGroup, for example "Stone".
    /// </summary>
    public override void AnimateObstacleBreaking()
    {
        mCollider.enabled = false;
        mMainPart.SetActive(false);
        if (mDebrisPart != null)
        {
            mDebrisPart.SetActive(true);
        }
        mDebrisComponent.ProcessObstacleBreaking(explosionUpwardsModifier);
        Vector3 vfx_rotation = base.transform.eulerAngles + new Vector3(-40f, 90f, 0f);
        Vector3 vector = base.transform.InverseTransformPoint(CommonObjects.runnerController.avatarPosition);
        Vector3 vfx_position = base.transform.TransformPoint(vector + new Vector3(1f, 0f, 0f));
        CommonObjects.fxManager.SpawnParticle(particleType, vfx_position, vfx_rotation);
        SoundSystem.PlayAudioClipGroup("Enviroment_ObstacleBreak", crushSoundGroup.ToString());
    }

    /// <summary>
    /// Created lazily with one slot per type, matching TypeCount.
    /// </summary>
    private void ApplyLightMap()
    {
        if (mLightMapApplied == null)
        {
            mLightMapApplied = new bool[14];
        }
        if (!mLightMapApplied[(int)type])
        {
            mLightMapApplied[(int)type] = true;
            Action<GameObject, Vector2[]> action = delegate (GameObject iPartGO, Vector2[] iLightMapUv)
            {
                if (!(iPartGO == null) && iLightMapUv != null && iLightMapUv.Length != 0)
                {
                    MeshFilter component = iPartGO.GetComponent<MeshFilter>();
                    if (!(component == null))
                    {
                        Mesh sharedMesh = component.sharedMesh;
                        // The UVs are written to uv3 only when their count equals the mesh's
                        // vertex count; otherwise that part is left as it is.
                        if (!(sharedMesh == null) && sharedMesh.vertexCount == iLightMapUv.Length)
                        {
                            sharedMesh.uv3 = iLightMapUv;
                        }
                    }
                }
            };
            action(mMainPart, mMainPartLightmapUv);
            action(mDebrisPart, mDebrisPartLightmapUv);
        }
    }

    /// <summary>
    /// TypeCount or any undefined value throws ArgumentOutOfRangeException. Only direct children
    /// are scanned, and the last child whose name matches "Main" or "StaticDebris" wins. The debris
    /// component is rebound to this obstacle before it collects its parts.
    /// </summary>
    private GameObject LoadObstacle(ObstacleType iType)
    {
        string path;
        switch (iType)
        {
            case ObstacleType.SideBox:
                path = "Environment/Obstacles/Static/Obstacle_Static_SideBoxes";
                break;
            case ObstacleType.WideBox:
                path = "Environment/Obstacles/Static/Obstacle_Static_WideBoxes";
                break;
            case ObstacleType.MineUnderpass:
                path = "Environment/Obstacles/Static/Obstacle_Static_MineUnderpass";
                break;
            case ObstacleType.FallenLog:
                path = "Environment/Obstacles/Static/Obstacle_Static_FallenLog";
                break;
            case ObstacleType.SideLog:
                path = "Environment/Obstacles/Static/Obstacle_Static_SideLog";
                break;
            case ObstacleType.SideRocks:
                path = "Environment/Obstacles/Static/Obstacle_Static_SideRocks";
                break;
            case ObstacleType.SidePipes:
                path = "Environment/Obstacles/Static/Obstacle_Static_SidePipes";
                break;
            case ObstacleType.FallenLog_Gray:
                path = "Environment/Obstacles/Static/Obstacle_Static_FallenLog_Gray";
                break;
            case ObstacleType.Rock:
                path = "Environment/Obstacles/Static/Obstacle_Static_Rock";
                break;
            case ObstacleType.FaceRock1:
                path = "Environment/Obstacles/Static/Obstacle_Static_FaceRock_1";
                break;
            case ObstacleType.FaceRock2:
                path = "Environment/Obstacles/Static/Obstacle_Static_FaceRock_2";
                break;
            case ObstacleType.SandMound:
                path = "Environment/Obstacles/Static/Obstacle_Static_SandMound";
                break;
            case ObstacleType.WoodenWall:
                path = "Environment/Obstacles/Static/Obstacle_Static_WoodenWall";
                break;
            case ObstacleType.SlideBoomBarrier:
                path = "Environment/Obstacles/Static/Obstacle_Static_SlideBoomBarrier";
                break;
            default:
                throw new ArgumentOutOfRangeException("iType", iType, null);
        }
        GameObject prefab = Resources.Load(path) as GameObject;
        GameObject obstacle = UnityEngine.Object.Instantiate(prefab);
        obstacle.transform.parent = base.transform;
        obstacle.transform.localPosition = Vector3.zero;
        foreach (Transform item in obstacle.transform)
        {
            if (item.name.Contains("Main"))
            {
                mMainPart = item.gameObject;
            }
            else if (item.name.Contains("StaticDebris"))
            {
                mDebrisPart = item.gameObject;
            }
        }
        mDebrisComponent.mParentObstacle = this;
        mDebrisComponent.LoadDebris(obstacle);
        return obstacle;
    }

    /// <summary>
    /// Restores the intact look: static debris hidden, main part shown and dynamic debris reset to
    /// its recorded poses.
    /// </summary>
    private void Reset()
    {
        if (mDebrisPart != null)
        {
            mDebrisPart.SetActive(false);
        }
        if (mMainPart != null)
        {
            mMainPart.SetActive(true);
        }
        mDebrisComponent.Reset();
    }

    /// <summary>
    /// Copies this object's world position and Euler rotation onto the instance, so it matches this
    /// object's world pose.
    /// </summary>
    private void UpdateObsticlePosition()
    {
        if (!(mObstacleGO == null))
        {
            mObstacleGO.transform.position = base.transform.position;
            mObstacleGO.transform.eulerAngles = base.transform.eulerAngles;
        }
    }
}
