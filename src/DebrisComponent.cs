/*
 * Turns the child objects of an obstacle instance whose names contain "DynamicDebris" into loose
 * physics debris. LoadDebris fills three parallel arrays (object, starting local pose, Rigidbody),
 * so it must run before ProcessObstacleBreaking or Reset. ProcessObstacleBreaking shows the parts,
 * pushes them with an explosion impulse centred near the runner and sets a flag. While that flag
 * is set, Update keeps each body from sinking below the parent tile's height. Reset clears the
 * flag, puts every part back in its recorded pose, puts its body to sleep and hides it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class DebrisComponent
{
    /// <summary>
    /// Records local, not world, position and Euler rotation, so Apply puts a part back relative to
    /// its parent wherever the obstacle now stands.
    /// </summary>
    [Serializable]
    public struct OriginalPosition
    {
        public Vector3 position;

        public Vector3 rotation;

        public OriginalPosition(Transform iTransform)
        {
            position = iTransform.localPosition;
            rotation = iTransform.localEulerAngles;
        }

        public void Apply(Transform iTransform)
        {
            iTransform.localPosition = position;
            iTransform.localEulerAngles = rotation;
        }
    }

    [Serializable]
    public class SerializableArray
    {
        public Vector2[] array;

        public Vector2 this[int i]
        {
            get
            {
                return array[i];
            }
            set
            {
                array[i] = value;
            }
        }
    }

    [SerializeField]
    public Obstacle mParentObstacle;

    /// <summary>
    /// These three arrays are parallel: index i in each refers to the same debris child, in the
    /// order LoadDebris found it.
    /// </summary>
    [SerializeField]
    public GameObject[] mDynamicDebrisParts;

    [SerializeField]
    public OriginalPosition[] mDynamicDebrisOriginalPositions;

    [SerializeField]
    public Rigidbody[] mDynamicDebrisRigidbody;

    /// <summary>
    /// Set by ProcessObstacleBreaking and cleared by Reset; Update runs the floor clamp only while
    /// it is true.
    /// </summary>
    private bool mUpdateRigidbodyBounce;

    public DebrisComponent(Obstacle iStaticObstacle)
    {
        mParentObstacle = iStaticObstacle;
    }

    public void LoadDebris(GameObject iObstacle)
    {
        List<GameObject> parts = new List<GameObject>();
        List<OriginalPosition> originalPositions = new List<OriginalPosition>();
        List<Rigidbody> rigidbodies = new List<Rigidbody>();
        // On a null obstacle the method returns before assigning, so arrays from an earlier load
        // stay as they were.
        if (iObstacle == null)
        {
            return;
        }
        // Iterating a Transform visits only direct children, so debris nested deeper is not
        // collected.
        foreach (Transform item in iObstacle.transform)
        {
            if (item.name.Contains("DynamicDebris"))
            {
                parts.Add(item.gameObject);
                originalPositions.Add(new OriginalPosition(item));
                // GetComponent returns null when the child has no Rigidbody; Reset skips such
                // entries.
                rigidbodies.Add(item.GetComponent<Rigidbody>());
            }
        }
        mDynamicDebrisParts = parts.ToArray();
        mDynamicDebrisOriginalPositions = originalPositions.ToArray();
        mDynamicDebrisRigidbody = rigidbodies.ToArray();
    }

    public void Update()
    {
        if (mUpdateRigidbodyBounce)
        {
            UpdateRigidbodyBounce();
        }
    }

    /// <summary>
    /// The floor is the tile's y plus 0.2. For a tile at y 5, a body at 4.9 is lifted to 5.21 and
    /// given a vertical impulse of minus its y angular velocity. Its spin is cut to 30% and its
    /// speed to half, and its Y position is frozen so it rests there until Reset clears the
    /// constraints.
    /// </summary>
    private void UpdateRigidbodyBounce()
    {
        // Needs mParentObstacle and its mTile to be set; only a missing rigidbody array is
        // tolerated.
        if (mDynamicDebrisRigidbody == null)
        {
            return;
        }
        foreach (Rigidbody rigidbody in mDynamicDebrisRigidbody)
        {
            if (rigidbody.transform.position.y < mParentObstacle.mTile.position.y + 0.2f)
            {
                rigidbody.transform.position = new Vector3(rigidbody.transform.position.x, mParentObstacle.mTile.position.y + 0.2f + 0.01f, rigidbody.transform.position.z);
                rigidbody.AddForce(new Vector3(0f, (0f - rigidbody.angularVelocity.y) * 1f, 0f), ForceMode.Impulse);
                rigidbody.angularVelocity *= 0.3f;
                rigidbody.velocity *= 0.5f;
                rigidbody.constraints = RigidbodyConstraints.FreezePositionY;
            }
        }
    }

    /// <summary>
    /// The explosion centre is the runner position in the obstacle's local space, with x clamped to
    /// [-4, -1.5] and z jittered by up to ±0.3, then mapped back to world space. A runner at local
    /// x 0 gives x -1.5. The integer Random.Range excludes its upper bound, so the force is 60 to
    /// 89 within a radius of 12.
    /// </summary>
    public void ProcessObstacleBreaking(float iExplosionUpwardsModifier)
    {
        if (mDynamicDebrisParts == null || mDynamicDebrisParts.Length == 0)
        {
            return;
        }
        mUpdateRigidbodyBounce = true;
        Vector3 runnerLocalPoint = mParentObstacle.transform.InverseTransformPoint(CommonObjects.runnerController.avatarPosition);
        float zOffset = UnityEngine.Random.Range(-0.3f, 0.3f);
        Vector3 position = mParentObstacle.transform.TransformPoint(new Vector3(Mathf.Clamp(runnerLocalPoint.x, -4f, -1.5f), runnerLocalPoint.y, runnerLocalPoint.z + zOffset));
        int forceBonus = UnityEngine.Random.Range(0, 30);
        if (mDynamicDebrisParts != null)
        {
            for (int i = 0; i < mDynamicDebrisParts.Length; i++)
            {
                mDynamicDebrisParts[i].SetActive(true);
                mDynamicDebrisRigidbody[i].AddExplosionForce(60 + forceBonus, position, 12f, iExplosionUpwardsModifier, ForceMode.Impulse);
            }
        }
    }

    /// <summary>
    /// Clearing the constraints removes any FreezePositionY left by the bounce clamp, and Sleep
    /// plus zeroed velocities stop the parts from moving once they are shown again.
    /// </summary>
    public void Reset()
    {
        mUpdateRigidbodyBounce = false;
        if (mDynamicDebrisParts == null)
        {
            return;
        }
        for (int i = 0; i < mDynamicDebrisParts.Length; i++)
        {
            if (!(mDynamicDebrisParts[i] == null) && !(mDynamicDebrisRigidbody[i] == null))
            {
                GameObject gameObject = mDynamicDebrisParts[i];
                mDynamicDebrisOriginalPositions[i].Apply(gameObject.transform);
                mDynamicDebrisRigidbody[i].detectCollisions = false;
                mDynamicDebrisRigidbody[i].angularVelocity = Vector3.zero;
                mDynamicDebrisRigidbody[i].velocity = Vector3.zero;
                mDynamicDebrisRigidbody[i].Sleep();
                mDynamicDebrisRigidbody[i].constraints = RigidbodyConstraints.None;
                gameObject.SetActive(false);
            }
        }
    }
}
