using System;
using System.Linq;

using UnityEngine;

[DisallowMultipleComponent]
[ExecuteInEditMode]
public class Tile : MonoBehaviour
{
    public enum RailType
    {
        Main,       // straight tite rail a runner
        TurnLeft,   // slight left leaned straight rail
        TurnRight,  // slight right leaned straight rail
    }

    public enum TileType
    {
        Clean = 0,
        Obsticle ,
        Turn,
        MenuEnviroment,

        Transition, // ignore this one.

        TypeCount
    }

    public enum ObstacleConfiguration
    {
        Free = 0,       // obstacle free path on Tile.
        RunBlocked,     // slide through or jump over.
        JumpBlocked,    // either side, doesnt' matter. (wall)
        Slide,          // you definitely need to slide through.
        Fall,           // you need to fall off path.
        Count,
    }


    Vector3 mRailStartPosition;
	float mRailStartAngle;
	Vector3 mRailEndPosition;
	float mRailEndAngle;

    #region Bake Members

    public Obstacle[] obstacles;
    public TileShadow[] shadows;
    public GameObject[] fxObjects; // particles etc.
    public ObstacleConfiguration[] obstacleConfiguration = new ObstacleConfiguration[3];
    public float obstacleStartPoint;
	public int lightmapIndex;
	public Vector2[] lightmapUV;

    public BezierCurve mainRail;
    public BezierCurve turnLeftRail;
    public BezierCurve turnRightRail;
    public float leftTurnIntersectionLength;
    public float rightTurnIntersectionLength;

    public string Set; // if its type is not regular (obstacle, turn, clean, transition, menuEnviroment)
    public bool isMenuEnviroment;
    public bool isSetTransition;
    public bool shouldNotSpawnWithTransition;

    int mId = -1;
    bool mIdAssigned;
    #endregion

    #region Properties

    public TileType type
    {
        get
        {
            if (isMenuEnviroment) return TileType.MenuEnviroment;
            else if (isSetTransition) return TileType.Transition;
            else if (obstacles != null && obstacles.Length > 0) return TileType.Obsticle;
            else if( turnLeftRail != null || turnRightRail != null)  return TileType.Turn;
            else return TileType.Clean;
        }
    }

    public int Id
    {
		get{return mId;}
		set
		{
            if( mIdAssigned == false )
            {
        		mId = value;
            }
		}
    }

    bool mRenderingEnabled = true;

    public Vector3 position
    {
        get { return gameObject.transform.position; }
        set { gameObject.transform.position = value; }
    }

    public Vector3 rotation
    {
        get { return gameObject.transform.eulerAngles; }
        set { gameObject.transform.eulerAngles = value; }
    }

    public float length
    {
        get
        {
            return mainRail.mLength;
        }
    }

    public bool renderingEnabled
    {
        get
        {
            return mRenderingEnabled;
        }
        set
        {
            if( value != mRenderingEnabled )
            {
                mRenderingEnabled = value;
                SetRendering( mRenderingEnabled );
            }
        }
    }

    public bool active
    {
        get;
        private set;
    }

    public int pathIndex
    {
        get;
        private set;
    }

    public bool isHasCarObsticles
    {
        get;
        private set;
    }

    public Instruction[] instructions
    {
        get;
        set;
    }

    public Vector3 tileStartPosition()
    {
        return mRailStartPosition;
    }

    public Vector3 tileEndPosition()
    {
        return mRailEndPosition;
    }

    public Vector3 tileStartPosition(out float outAngle)
    {
        outAngle = mRailStartAngle;
        return mRailStartPosition;
    }

    public Vector3 GetTileEndPosition(out float outAngle)
	{
		outAngle = mRailEndAngle;
		return mRailEndPosition;
	}

    // returns Rail Position in World Space
    public Vector3 GetRailPoint( RailType iRailType, float iDistance, out float outAngle)
    {
        Vector3 lPosition;

        switch (iRailType)
        {
            case RailType.Main:
                lPosition = mainRail.GetPointAtLength(iDistance, out outAngle);
                break;

            case RailType.TurnLeft:
                lPosition = turnLeftRail.GetPointAtLength(iDistance, out outAngle);
                break;

            case RailType.TurnRight:
                lPosition = turnRightRail.GetPointAtLength(iDistance, out outAngle);
                break;

            default:
                throw new ArgumentOutOfRangeException("iRailType", iRailType, null);
        }
        outAngle += rotation.y;
        return transform.TransformPoint(lPosition);
    }

    // returns Rail Position & Angle in World Space at given bake time.
    public Vector3 GetRailTimePoint(RailType iRailType, float iTime, out float outAngle)
    {
        Vector3 lPosition;
        Vector3 lPositionNext;

        switch (iRailType)
        {
            case RailType.Main:
                lPosition = mainRail.GetPointAt( iTime );
                lPositionNext = mainRail.GetPointAt( iTime + 0.001f );
                break;
            case RailType.TurnLeft:
                {
                lPosition = turnLeftRail.GetPointAt( iTime );
                lPositionNext = turnLeftRail.GetPointAt( iTime + 0.001f);
                }
                break;
            case RailType.TurnRight:
                lPosition = turnRightRail.GetPointAt( iTime );
                lPositionNext = turnRightRail.GetPointAt( iTime + 0.001f);
                break;
            default:
                throw new ArgumentOutOfRangeException("iRailType", iRailType, null);
        }


        float diffX = lPosition.x - lPositionNext.x;
        float diffZ = lPosition.z - lPositionNext.z;
        float distance = Mathf.Atan2(diffZ, diffX) * 180f / Mathf.PI;
        float yRotation = 180f - distance;
        if (mainRail.transform.parent != transform)
        {
            outAngle = yRotation + rotation.y;
            return transform.TransformPoint(lPosition);
        }
        else
        {
            outAngle = yRotation;

            return lPosition;
        };
    }

    // interpolates point on tile with tile transform
    public Vector3 TransformRail( BezierCurve iRail, float iDistance, out float outAngle)
    {
        Vector3 lPosition = iRail.GetPointAtLength( iDistance, out outAngle);
        outAngle += rotation.y;
        return transform.TransformPoint( lPosition );
    }

    public Vector3 TransformRail(BezierCurve iRail, float iDistance)
    {
        float lAngle;
        return TransformRail(iRail, iDistance, out lAngle );
    }

    public Obstacle GetObsticle( GameObject iObsticleGO ) // called on collision of explorer for hit detection calculations.
    {
        if (obstacles == null) return null;
        return obstacles.FirstOrDefault(_obstacle => _obstacle.gameObject == iObsticleGO);
    }

    // called per frame update for active tile via explorer.
    public void TileUpdate( float iDeltaTime )
    {
        if( obstacles != null )
        {
            foreach (Obstacle obstacle in obstacles)
            {
                if( obstacle != null)
                    obstacle.ObsticleUpdate( iDeltaTime );
            }
        }
    }

    public Material material
    {
        set
        {
            gameObject.GetComponent<MeshRenderer>().material = value;
        }
    }

    public void onRelease()
    {
        if( pathIndex == -1)
        {
            Debug.LogError("Tile onRelease: Tile has been released already. This should not happen.");
        }
        pathIndex = -1;
        position = Vector3.zero;
        rotation = Vector3.zero;
        renderingEnabled = false;
        if (obstacles != null)
        {
            foreach (Obstacle lObstacle in obstacles)
            {
                if( lObstacle != null)
                    lObstacle.onRelease();
            }
        }
        instructions = null;

        active = false;
    }

    public void BakeObstacleStartPoint()
    {
        if (obstacles == null || obstacles.Length == 0)
        {
            obstacleStartPoint = 0.0f;
            return;
        }
        if( mainRail == null )
        {
            Debug.LogError("Main Rail is requierd for obsticle baking.");
            return;
        }


        Obstacle.ImpactType lOutObstacleImpactType = Obstacle.ImpactType.None;

        // returns distance from the main rail start point where the obticle intersects rail. 

        Func<BezierCurve, float, float, float> GetRailObstacleIntersection = (BezierCurve iCurve, float iRailOffsetX, float iRailOffsetY) =>
        {
            float lCurvePointDistance = 0.5f;

            float lCurveLength = iCurve.mLength;

            Vector3 lLastCurvePoint = Vector3.zero;

            lOutObstacleImpactType = Obstacle.ImpactType.None;


            for (; lCurvePointDistance < lCurveLength; lCurvePointDistance += 0.5f)
            {
                float lCurvePointAngle;
                Vector3 lCurvePoint = iCurve.GetPointAtLength(lCurvePointDistance, out lCurvePointAngle);

                float diffX = lLastCurvePoint.x - lCurvePoint.x;
                float diffZ = lLastCurvePoint.z - lCurvePoint.z;
                float distance = Mathf.Atan2(diffZ, diffX) * 180f / Mathf.PI;
                float yRotation = 180f - distance;


                float lRailRotationInRad = (0.01745329f * (-yRotation + 90.0f));

                Vector3 lRailOffsetTransform = new Vector3(Mathf.Cos(lRailRotationInRad), 0.0f, Mathf.Sin(lRailRotationInRad)) * iRailOffsetX + Vector3.up * iRailOffsetY ;// top middle at player.

                Vector3 lRayStart = lLastCurvePoint + lRailOffsetTransform;
                Vector3 lRayEnd = lCurvePoint + lRailOffsetTransform;


                Debug.DrawLine(lRayStart, lRayEnd, Color.blue, 100000.0f);
                Debug.DrawRay(lRayStart, Vector3.up, Color.green, 100000.0f);

                float lDistanceFromRailStart = (lRayStart - lRayEnd).magnitude;

                Vector3 lRayDirection = -(lRayStart - lRayEnd).normalized;

                Ray lScanRay = new Ray(lRayStart, lRayDirection);



                foreach (Obstacle lObstacle in obstacles)
                {
                    if (lObstacle != null)
                    {
                        if (lObstacle.Raycast(lScanRay, lDistanceFromRailStart))
                        {
                            if( lObstacle is CarObstacle == false)
                            {
                                lOutObstacleImpactType = lObstacle.impact;
                                return lCurvePointDistance;
                            }
                        }
                    }
                }

                lLastCurvePoint = lCurvePoint;
            }

            return Mathf.Infinity;
        };

        // returns minimal distance from the main rail start point where the obticle intersects main rail.
        ObstacleConfiguration lOutObstacleConfig = ObstacleConfiguration.Free;

        Func<BezierCurve, float, float> GetObstacleStartPointOnRail = (BezierCurve iRail, float iRailOffsetX) =>
        {
            float lObstacleStart = GetRailObstacleIntersection(iRail, iRailOffsetX, 0.7f);
            Obstacle.ImpactType lImpactType = lOutObstacleImpactType;
            if (Mathf.Infinity != lObstacleStart)
            {
                if (lImpactType == Obstacle.ImpactType.Slide) lOutObstacleConfig = ObstacleConfiguration.Slide;
                else lOutObstacleConfig = ObstacleConfiguration.JumpBlocked;
                return lObstacleStart;
            }

            float lRunTopIntersection = GetRailObstacleIntersection(iRail, iRailOffsetX, -0.3f );
            Obstacle.ImpactType lImpactType_run = lOutObstacleImpactType;

            float lRunBotIntersection = GetRailObstacleIntersection(iRail, iRailOffsetX, 0.1f );
            Obstacle.ImpactType lImpactType_run1 = lOutObstacleImpactType;

            if (Mathf.Infinity != lRunTopIntersection || Mathf.Infinity != lRunBotIntersection)
            {
                Obstacle.ImpactType lImpactType2 = lImpactType_run != Obstacle.ImpactType.None ? lImpactType_run : lImpactType_run1;
                if (lImpactType2 == Obstacle.ImpactType.Slide) lOutObstacleConfig = ObstacleConfiguration.Slide;
                else if (lImpactType2 == Obstacle.ImpactType.None) lOutObstacleConfig = ObstacleConfiguration.Free;
                else if (lImpactType2 == Obstacle.ImpactType.Wall) lOutObstacleConfig = ObstacleConfiguration.JumpBlocked;
                else if (lImpactType2 == Obstacle.ImpactType.Fall) lOutObstacleConfig = ObstacleConfiguration.Fall;
                else if (lImpactType2 == Obstacle.ImpactType.Harmless) lOutObstacleConfig = ObstacleConfiguration.Free;
                else lOutObstacleConfig = ObstacleConfiguration.RunBlocked;
                return Mathf.Min(lRunTopIntersection, lRunBotIntersection);
            }
            lOutObstacleConfig = ObstacleConfiguration.Free;
            return Mathf.Infinity;
        };

        mainRail.BakeCurve();

        float lRightIntersection = GetObstacleStartPointOnRail(mainRail, 0.43f);
		obstacleConfiguration[0] = lOutObstacleConfig;
        float lMiddleIntersection = GetObstacleStartPointOnRail(mainRail, 0.0f);
		obstacleConfiguration[1] = lOutObstacleConfig;
        float lLeftIntersection = GetObstacleStartPointOnRail(mainRail, -0.43f);
		obstacleConfiguration[2] = lOutObstacleConfig;

        float lStartPoint = Math.Min(lRightIntersection, Math.Min(lMiddleIntersection, lLeftIntersection));

        obstacleStartPoint = (float.IsPositiveInfinity(lStartPoint) == false) ? lStartPoint : 0.0f;
    }

    #endregion

    #region Validation and Set Up


    public void Awake()
    {
        mTileName = name;
#if UNITY_EDITOR
        if( Application.isEditor && !Application.isPlaying)
        {
            ApplyPrefabLightmap();
            ApplyObstacleMaterial();
        }
#endif
    }

    public void InitializeTile()
    {
#if UNITY_EDITOR
        if (Application.isEditor)
        {
            ApplyPrefabLightmap();

            Action<BezierCurve> BakeCurve = (BezierCurve iCurve) =>
            {
                if( iCurve == null)
                {
                    Debug.LogError("Tile: "+gameObject.name+" trying to bake null rail.");
                    return;
                }

                iCurve.transform.position = Vector3.zero;
                iCurve.transform.eulerAngles = Vector3.zero;
                iCurve.BakeCurve();
            };


            if ( mainRail != null )
            {
                BakeCurve(mainRail);
            }


            if (turnLeftRail != null)
            {
                BakeCurve(turnLeftRail);
                leftTurnIntersectionLength = mainRail.GetClosestSegmentToPoint( turnLeftRail.GetPointAt(0.0f));
            }

            if (turnRightRail != null)
            {
                BakeCurve(turnRightRail);
                rightTurnIntersectionLength =  mainRail.GetClosestSegmentToPoint( turnRightRail.GetPointAt(0.0f));
            }

            if( shadows != null)
            {
                foreach (TileShadow shadow in shadows)
                {
                    shadow.RecalculateArea();
                }
            }

            isHasCarObsticles = obstacles != null && obstacles.FirstOrDefault(_obsticle => _obsticle is CarObstacle) != null;
        }
#endif
    }

    private void ApplyPrefabLightmap()
    {
        if (lightmapUV == null)
            return;

        MeshFilter lFilter = gameObject.GetComponent<MeshFilter>();
        Mesh lMesh = lFilter.sharedMesh;

        if (lightmapUV == null && lMesh.vertexCount != lightmapUV.Length)
            return;

        if (lMesh != null)
        {
            if (lMesh.vertexCount == lightmapUV.Length)
            {
                lMesh.uv3 = lightmapUV;
            } else
            {
                Debug.LogError("Tile "+ name + " has lightmap - vertexCount mismatch");
            }
        } else
        {
            Debug.LogError("Tile " + name + " missing mesh");
        }
    }

    public void ApplyMaterial( Material iMaterial)
    {
        material = iMaterial;

        ApplyObstacleMaterial();
    }

    public void ApplyObstacleMaterial()
    {
        MeshRenderer lMeshRenderer = gameObject.GetComponent<MeshRenderer>();
        if (lMeshRenderer == null || lMeshRenderer.sharedMaterial == null)
            return;

        Material lMaterial = lMeshRenderer.sharedMaterial;

        if (obstacles != null)
        {
            foreach (Obstacle lObstacle in obstacles)
            {
                if (lObstacle != null)
                    lObstacle.ApplyMaterial(lMaterial);
            }
        }
    }

    public Tile Instantiate()
    {
        GameObject go = new GameObject(name);

        Tile lTile = go.AddComponent<Tile>();

        // mesh renderer
        MeshRenderer lMeshRenderer = go.AddComponent<MeshRenderer>();
        lMeshRenderer.sharedMaterial = gameObject.GetComponent<MeshRenderer>().sharedMaterial;

        // mesh filter
        MeshFilter lMeshFilter = go.AddComponent<MeshFilter>();
        lMeshFilter.sharedMesh = gameObject.GetComponent<MeshFilter>().sharedMesh;

        lTile.isMenuEnviroment      = isMenuEnviroment;
        lTile.isSetTransition       = isSetTransition;

        lTile.Id                    = Id;
        lTile.Set                   = Set;

        lTile.leftTurnIntersectionLength    = leftTurnIntersectionLength;
        lTile.rightTurnIntersectionLength   = rightTurnIntersectionLength;

        lTile.mainRail              = mainRail;
        lTile.turnLeftRail          = turnLeftRail;
        lTile.turnRightRail         = turnRightRail;

        lTile.obstacleStartPoint    = obstacleStartPoint;
        for( int i = 0; i != obstacleConfiguration.Length; ++i)
        {
            lTile.obstacleConfiguration[i] = obstacleConfiguration[i];
        }

        if (obstacles != null && obstacles.Length > 0)
        {
            lTile.obstacles = new Obstacle[obstacles.Length];
            for (int i = 0; i < obstacles.Length; ++i)
            {
                if (obstacles[i] != null)
                {
                    lTile.obstacles[i] = Instantiate(obstacles[i]);
                    lTile.obstacles[i].transform.parent = lTile.transform;
                    lTile.obstacles[i].mTile = lTile;
                }
            }
        }

        if (shadows != null && shadows.Length > 0)
        {
            lTile.shadows = new TileShadow[shadows.Length];

            for (int i = 0; i < shadows.Length; ++i)
            {
                if (shadows[i] != null)
                {
                    lTile.shadows[i] = new TileShadow(lTile.transform, shadows[i]);
                }
            }
        }

        if (fxObjects != null && fxObjects.Length > 0)
        {
            lTile.fxObjects = new GameObject[fxObjects.Length];
            for (int i = 0; i < fxObjects.Length; ++i)
            {
                if (fxObjects[i] != null)
                {
                    GameObject lIstance = Instantiate( fxObjects[i] );
                    lIstance.transform.parent = lTile.transform;
                    lIstance.transform.localPosition = fxObjects[i].transform.localPosition;
                    lIstance.transform.localEulerAngles = fxObjects[i].transform.localEulerAngles;
                    lIstance.transform.localScale = fxObjects[i].transform.localScale;
                    lTile.fxObjects[i] = lIstance;
                }
            }
        }

        return lTile;
    }

    public bool CheckValid( out string outErrorMsg )
    {
        outErrorMsg = string.Empty;
        if (Set.Equals("Menu Enviroment")) return true;

        if (mainRail == null)
        {
            outErrorMsg = "Tile missing MainRail";
            return false;
        }

        if( obstacleConfiguration != null && obstacleConfiguration.Length == 3)
            if( obstacleConfiguration[0] == ObstacleConfiguration.JumpBlocked && 
                obstacleConfiguration[1] == ObstacleConfiguration.JumpBlocked && 
                obstacleConfiguration[2] == ObstacleConfiguration.JumpBlocked )
        {
            outErrorMsg = "Tile has unresolvable obstacle configuration: all paths are JumpBlocked"; // ignore dash
            return false;
        }

        if ( this.type == TileType.Obsticle && obstacleStartPoint == 0.0f)
        {
            if ( obstacles.FirstOrDefault(_obstacle => _obstacle is CarObstacle) == null)
                outErrorMsg += "Obstacle Tile " + name + " has obstacleStartPoint at 0.";
        }

        if (lightmapUV == null || lightmapUV.Length == 0)
        {
            outErrorMsg += "Tile " + name + " missing lightmap uv.";
        }

        return true;
    }

    #endregion


    #region Events

    public void onPathPlacement(int iPlacedIndex)
    {
        pathIndex = iPlacedIndex;

        renderingEnabled = GetComponent<MeshRenderer>().enabled;
        renderingEnabled = true;

        mRailStartPosition = GetRailPoint(RailType.Main, 0.0f, out mRailStartAngle);
        mRailEndPosition = GetRailPoint(RailType.Main, length, out mRailEndAngle);
#if UNITY_EDITOR
        if (Application.isEditor)
            name = mTileName+" ("+iPlacedIndex+")";
#endif

        if ( obstacles != null)
        {
            foreach (Obstacle lObstacle in obstacles)
            {
                if (lObstacle != null)
                    lObstacle.onPathPlacement();
            }
        }

        active = true;
    }
    #endregion

    #region Shadows
    public bool PositionIsAffectedByShadow(Vector3 iWorldSpacePosition)
    {
        if (shadows == null) return false;

        Vector3 lShadowSpacePosition = transform.InverseTransformPoint(iWorldSpacePosition);

        Vector2 lPoint = new Vector2(lShadowSpacePosition.x, lShadowSpacePosition.z);

        foreach (TileShadow shadow in shadows)
        {
            if (shadow.PositionIsInsideTriangle(lPoint))
                return true;
        }

        return false;
    }
    #endregion

    #region Editor Methods

    void OnDrawGizmos()
    {
        if (Application.isPlaying)
        {
            if(mRenderingEnabled == false)  return;
        }

        if (mainRail != null)
        {
            if (mainRail.transform.parent == transform)
            {
                mainRail.DrawGizmos(null );
                mainRail.DrawDetailGizmos();
            }
            else
            {
                mainRail.DrawGizmos(transform);
            }
        }

        if (turnLeftRail != null)
        {
            if (turnLeftRail.transform.parent == transform)
            {
                turnLeftRail.DrawGizmos( null );
                turnLeftRail.DrawDetailGizmos();
            }
            else
            {
                turnLeftRail.DrawGizmos(transform);
            }
        }

        if (turnRightRail != null)
        {
            if (turnRightRail.transform.parent == transform)
            {
                turnRightRail.DrawGizmos( null );
                turnRightRail.DrawDetailGizmos();
            }
            else
            {
                turnRightRail.DrawGizmos(transform);
            }
        }

        if (Application.isPlaying == false)
        {
            if (shadows != null)
                foreach (TileShadow shadow in shadows)
                {
                    shadow.OnDrawGizmos();
                }

        }
    }

    private void SetRendering(bool iEnabled)
    {
        gameObject.GetComponent<MeshRenderer>().enabled = iEnabled;

        if (fxObjects != null)
        {
            foreach (GameObject go in fxObjects)
            {
                if (go == null )
                    continue;

                MeshRenderer mr = go.GetComponent<MeshRenderer>();
                if( mr != null)
                {
                    mr.enabled = iEnabled;
                }
            }
        }
    }

    #endregion

    string mTileName;
}
