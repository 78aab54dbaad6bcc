/*
 * Base for every runner obstacle: shared enums, an abstract API for state, looks and lifecycle,
 * and a static registry of live instances. OnEnable and OnDisable add and remove each component in
 * that registry, and DestroyObstaclesInProximity breaks every registered obstacle whose own
 * enabled flag is set and which lies within a squared radius. Raycast and ClosestPointOnBounds
 * work against the BoxCollider held in mCollider. ApplyMaterial and BakeLightmaps do nothing
 * unless a subclass overrides them.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public abstract class Obstacle : MonoBehaviour
{
	public enum ObstacleType
	{
		Static = 0,
		Synchronized = 1,
		CarObstacle = 2,
		ColliderObstacle = 3,
		ElectricArc = 4,
		TriggeredObstacle = 5
	}

	public enum ImpactType
	{
		Barrier = 0,
		Wall = 1,
		Fall = 2,
		Slip = 3,
		Slide = 4,
		Harmless = 5,
		LeftRailBump = 6,
		RightRailBump = 7,
		RoadEnd = 8,
		TypeCount = 9,
		None = 10
	}

	public enum CollisionRespounce
	{
		None = 0,
		KnockedOut = 1,
		Sliped = 2,
		DestroyedCollider = 3,
		DisableCollisions = 4
	}

	public enum CrushSoundGroup
	{
		None = 0,
		Wood = 1,
		Stone = 2,
		Car = 3,
		Door = 4
	}

	internal BoxCollider mCollider;

	internal Tile mTile;

    /// <summary>
    /// Follows Unity's enable state of the component, not the abstract enabled property below.
    /// </summary>
    private static List<Obstacle> mActiveObstacles = new List<Obstacle>(8);

	/// <summary>
	/// Hides Behaviour.enabled; what setting it does is left to each subclass.
	/// </summary>
	public abstract bool enabled { get; set; }

	public abstract ObstacleType genericType { get; }

	public abstract ImpactType impact { get; }

	public abstract Mesh mesh { get; }

	public abstract Renderer obstacleRenderer { get; }

	public virtual CrushSoundGroup crushSoundGroup
	{
		get
		{
			return CrushSoundGroup.Wood;
		}
	}

	/// <summary>
	/// iSqrDistance is compared with squared distance, so a radius of 3 is passed as 9. Any
	/// exception is logged with its stack trace and then rethrown.
	/// </summary>
	public static void DestroyObstaclesInProximity(Vector3 iProximityPosition, float iSqrDistance)
	{
		try
		{
            Predicate<Obstacle> ObstaclePredicate = new Predicate<Obstacle>((iObstacle) =>
            {
                if (!iObstacle.enabled)
                {
                    return false;
                }
                float sqrMagnitude = (iObstacle.transform.position - iProximityPosition).sqrMagnitude;
                return sqrMagnitude <= iSqrDistance;
            });
            IEnumerable<Obstacle> enumerable = from _obstacle in mActiveObstacles where ObstaclePredicate(_obstacle) select _obstacle;
            foreach (Obstacle obstacle in enumerable)
            {
                obstacle.AnimateObstacleBreaking();
            }
		}
		catch (Exception ex)
		{
			Debug.LogError("Obstacle:" + ex.Message + ex.StackTrace);
			throw;
		}
	}

	public abstract void ObsticleUpdate(float iDeltaTime);

	public abstract void OnCollidedByRunner(CollisionRespounce iResponse, Collision iCollision);

	public abstract void onPathPlacement();

	public abstract void onRelease();

	public abstract void AnimateObstacleBreaking();

	public void OnDrawGizmos()
	{
	}

	public void OnEnable()
	{
		mActiveObstacles.Add(this);
	}

	public void OnDisable()
	{
		mActiveObstacles.Remove(this);
	}

	public bool Raycast(Ray iRay, float iDistance = 1000f)
	{
		if (mCollider == null)
		{
			return false;
		}
		RaycastHit hitInfo;
		if (mCollider.Raycast(iRay, out hitInfo, iDistance))
		{
			return true;
		}
		return false;
	}

	public Vector3 ClosestPointOnBounds(Vector3 iPosition)
	{
		if (mCollider == null)
		{
			// With no collider, the returned point lies at +infinity on every axis, so its
			// distance from any finite point is infinite.
			return Vector3.one * float.PositiveInfinity;
		}
		return mCollider.ClosestPointOnBounds(iPosition);
	}

	public virtual void ApplyMaterial(Material iTileMat)
	{
	}

	public virtual void BakeLightmaps(Func<Vector2[], Vector4, Vector2[]> iTransformUvFunc)
	{
	}
}
