/*
 * Draws an electric arc by swapping the mesh of one MeshFilter among meshes loaded once from
 * Resources into a static cache shared by every instance. Every 0.05 to 0.07 seconds of
 * ObsticleUpdate time it shows a random mesh, or nothing on about one tick in three, which makes
 * the arc flicker. Placement and release switch the renderer and collider on or off together.
 * Breaking switches off only the collider and the flag, so the arc stays visible.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(BoxCollider), typeof(MeshRenderer), typeof(MeshFilter))]
[ExecuteInEditMode]
public class ElectricArcObstacle : Obstacle
{
	/// <summary>
	/// Filled lazily on the first call to GetLightningMesh and kept for the rest of the run.
	/// </summary>
	private static Mesh[] mLightningMeshSequence;

	private MeshRenderer mRenderer;

	private MeshFilter mMeshFilter;

	private float mTimer;

	private float mTimerTarget;

	/// <summary>
	/// Plain stored flag that hides Behaviour.enabled; it does not switch the component itself, but
	/// DestroyObstaclesInProximity reads it.
	/// </summary>
	public override bool enabled { get; set; }

	public override ObstacleType genericType
	{
		get
		{
			return ObstacleType.ElectricArc;
		}
	}

	public override ImpactType impact
	{
		get
		{
			return ImpactType.Slide;
		}
	}

	public override Mesh mesh
	{
		get
		{
			return null;
		}
	}

	public override Renderer obstacleRenderer
	{
		get
		{
			return null;
		}
	}

	public void Awake()
	{
		if (mCollider == null)
		{
			mCollider = GetComponent<BoxCollider>();
			if (mCollider == null)
			{
				mCollider = base.gameObject.AddComponent<BoxCollider>();
			}
		}
		if (mRenderer == null)
		{
			mRenderer = GetComponent<MeshRenderer>();
			if (mRenderer == null)
			{
				mRenderer = base.gameObject.AddComponent<MeshRenderer>();
			}
			// The material is loaded only when the renderer is first looked up, so a renderer that
			// is already cached keeps its current material.
			mRenderer.material = Resources.Load("Materials/Enviroment/Fx/ElectricArc Material") as Material;
		}
		if (mMeshFilter == null)
		{
			mMeshFilter = GetComponent<MeshFilter>();
			if (mMeshFilter == null)
			{
				mMeshFilter = base.gameObject.AddComponent<MeshFilter>();
			}
		}
		mMeshFilter.sharedMesh = GetLightningMesh();
		// mTimer and mTimerTarget both start at 0, so this zero-delta call passes the check and
		// picks the first frame and interval at once.
		ObsticleUpdate(0f);
	}

	public override void ObsticleUpdate(float iDeltaTime)
	{
		mTimer += iDeltaTime;
		if (mTimer >= mTimerTarget)
		{
			// The integer overload returns 0, 1 or 2, so a third of ticks blank the arc.
			if (Random.Range(0, 3) == 0)
			{
				mMeshFilter.sharedMesh = null;
			}
			else
			{
				mMeshFilter.sharedMesh = GetLightningMesh();
			}
			mTimerTarget = Random.Range(0.05f, 0.07f);
			// Resetting to 0 rather than subtracting the target drops any overshoot from a long
			// frame.
			mTimer = 0f;
		}
	}

	public override void OnCollidedByRunner(CollisionRespounce iResponse, Collision iCollision)
	{
	}

	public override void onPathPlacement()
	{
		enabled = true;
		mRenderer.enabled = true;
		mCollider.enabled = true;
	}

	public override void onRelease()
	{
		enabled = false;
		mRenderer.enabled = false;
		mCollider.enabled = false;
	}

	public override void AnimateObstacleBreaking()
	{
		enabled = false;
		mCollider.enabled = false;
	}

	private static Mesh GetLightningMesh()
	{
		if (mLightningMeshSequence == null)
		{
			mLightningMeshSequence = LoadMeshSequence();
		}
		// The integer Random.Range excludes the upper bound, so the index stays within [0,
		// Length).
		return mLightningMeshSequence[Random.Range(0, mLightningMeshSequence.Length)];
	}

	/// <summary>
	/// Keeps only the GameObject assets that carry a MeshFilter, and collects their sharedMesh.
	/// </summary>
	private static Mesh[] LoadMeshSequence()
	{
		Object[] assets = Resources.LoadAll("Environment/FX/ElectricArc/Source/");
		if (assets == null)
		{
			Debug.LogError("ElectricArcObstacle: Unable to load mesh sequence at Environment/FX/ElectricArc/Source/");
		}
		List<Mesh> meshes = new List<Mesh>();
		for (int i = 0; i < assets.Length; i++)
		{
			Object asset = assets[i];
			if (!(asset is GameObject))
			{
				continue;
			}
			GameObject gameObject = (GameObject)asset;
			MeshFilter meshFilter = gameObject.GetComponent<MeshFilter>();
			if (!(meshFilter == null))
			{
				meshes.Add(meshFilter.sharedMesh);
			}
		}
		return meshes.ToArray();
	}
}
