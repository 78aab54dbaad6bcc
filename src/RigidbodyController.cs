/*
 * Gives the runner a physics body that moves only vertically. Create builds a new GameObject,
 * Awake adds a Rigidbody and a capsule collider, monsterMode swaps the collider size, and each
 * collision is passed to the subscribed handler.
 */
using UnityEngine;

public class RigidbodyController : MonoBehaviour
{
	public delegate void CollisionHandler(Collision iCollision);

	private Rigidbody mRigidbody;

	private CapsuleCollider mCollider;

	private bool mMonsterMode;

	/// <summary>
	/// Each pair is the collider's radius, then its height.
	/// </summary>
	private readonly Vector2 NormalRigidbodyProportions = new Vector2(0.09f, 0.44f);

	private readonly Vector2 MutantRigidbodyProportions = new Vector2(0.18f, 0.6f);

	public Vector3 position
	{
		get
		{
			return base.transform.position;
		}
		set
		{
			base.transform.position = value;
		}
	}

	public Vector3 velocity
	{
		get
		{
			return this.mRigidbody.velocity;
		}
		set
		{
			this.mRigidbody.velocity = value;
		}
	}

	public bool monsterMode
	{
		set
		{
			if (value == this.mMonsterMode)
			{
				return;
			}
			this.mMonsterMode = value;
			// false gives 0.09 by 0.44 and true gives 0.18 by 0.6. mMonsterMode starts false,
			// which matches the normal size set in Awake.
			Vector2 vector = ((!value) ? this.NormalRigidbodyProportions : this.MutantRigidbodyProportions);
			this.mCollider.radius = vector.x;
			this.mCollider.height = vector.y;
		}
	}

	public event CollisionHandler OnCollision;

	public static RigidbodyController Create(CollisionHandler iCollisionHandler)
	{
		GameObject gameObject = new GameObject("Runner Rigidbody");
		// AddComponent runs Awake at once on this new active object, so the body exists before the
		// handler is attached.
		RigidbodyController rigidbodyController = gameObject.AddComponent<RigidbodyController>();
		rigidbodyController.OnCollision += iCollisionHandler;
		return rigidbodyController;
	}

	private void Awake()
	{
		if (this.mRigidbody == null)
		{
			this.mRigidbody = base.gameObject.AddComponent<Rigidbody>();
			this.mRigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
			// Freezing X and Z position and all rotation leaves physics only vertical movement.
			this.mRigidbody.constraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotation;
			this.mCollider = base.gameObject.AddComponent<CapsuleCollider>();
			this.mCollider.center = new Vector3(0f, 0.28f, 0f);
			this.mCollider.radius = this.NormalRigidbodyProportions.x;
			this.mCollider.height = this.NormalRigidbodyProportions.y;
		}
	}

	private void OnCollisionEnter(Collision iCollision)
	{
		foreach (ContactPoint contactPoint in iCollision.contacts)
		{
			// Draws each contact normal as a magenta debug line for ten seconds, then forwards the
			// collision.
			Debug.DrawRay(contactPoint.point, contactPoint.normal, new Color(1f, 0.0f, 1f), 10f);
		}
		if (this.OnCollision != null)
		{
			this.OnCollision(iCollision);
		}
	}
}
