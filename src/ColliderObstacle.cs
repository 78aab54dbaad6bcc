/*
 * Wraps a fixed BoxCollider as an obstacle whose impact type is chosen in the inspector, with
 * enabled mapped straight to the collider. For Fall obstacles, ObsticleUpdate narrows the collider
 * while the runner is in monster mode, and a runner hit disables it; other impact types are
 * disabled only when broken.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class ColliderObstacle : Obstacle
{
    /// <summary>
    /// Subtracted from the collider's local z size, so a collider 2.0 wide becomes 1.5.
    /// </summary>
    private const float MonsterModeColliderWidthDecrease = 0.5f;

    public ImpactType impactOverride;

    private Vector3 mOriginalColliderSize;
    private bool mMonsterModeAdaptation;

    public float maxTileLengthAllowedInertia;

    public override bool enabled
    {
        get { return mCollider.enabled; }
        set { mCollider.enabled = value; }
    }

    public override ObstacleType genericType
    {
        get
        {
            return ObstacleType.ColliderObstacle;
        }
    }

    public override ImpactType impact
    {
        get { return impactOverride; }
    }

    public override Mesh mesh
    {
        get { return null; }
    }

    public override Renderer obstacleRenderer
    {
        get { return null; }
    }

    private bool monsterModeAdaptation
    {
        get
        {
            return mMonsterModeAdaptation;
        }
        set
        {
            if (mMonsterModeAdaptation == value)
            {
                return;
            }

            mMonsterModeAdaptation = value;

            if (value)
            {
                // Always derived from the size captured in Awake, so repeated toggles never
                // accumulate.
                mCollider.size = mOriginalColliderSize - new Vector3(0f, 0f, MonsterModeColliderWidthDecrease);
            }
            else
            {
                mCollider.size = mOriginalColliderSize;
            }
        }
    }

    public void Awake()
    {
        mCollider = gameObject.GetComponent<BoxCollider>();
        mOriginalColliderSize = mCollider.size;
    }

    public override void ObsticleUpdate(float iDeltaTime)
    {
        if (!enabled)
        {
            return;
        }


        if (impact == ImpactType.Fall)
        {
            monsterModeAdaptation = CommonObjects.runnerController.isInMonsterMode;
        }
    }

    public override void OnCollidedByRunner(CollisionRespounce iResponse, Collision iCollision)
    {
        // Fall obstacles switch off on contact, while every other impact type switches off only
        // through AnimateObstacleBreaking.
        if (impact == ImpactType.Fall)
        {
            enabled = false;
        }
    }

    public override void AnimateObstacleBreaking()
    {
        if (impact != ImpactType.Fall)
            enabled = false;
    }

    public override void onPathPlacement()
    {
        enabled = true;
    }

    public override void onRelease()
    {
        enabled = false;
    }
}
