/*
 * Wraps one reusable debris particle system chosen by type. The constructor instantiates the
 * prefab under the given root and stops it at once. OnEnable moves and rotates it and replays it,
 * and Update marks it releasable as soon as the system stops emitting.
 */
using UnityEngine;

public class FxParticleWrapper
{
	public enum ParticleType
	{
		WoodDebris,
		StoneDebris,
		GlassDebris,

		/// <summary>
		/// TypeCount counts the real types and has no prefab; passing it logs a message and gives a
		/// null load path.
		/// </summary>
		TypeCount
	}

	public System.Action endCallback;
	
	private GameObject     mParticleSystemRoot;
	private ParticleSystem mParticleSystem;
	private float          mLiveTime;

	public FxParticleWrapper(ParticleType iParticleType, GameObject iRoot)
	{
		type                  = iParticleType;
		var lParticlePrefab   = Resources.Load(GetParticlePrefabLocation(iParticleType)) as GameObject;
		if(lParticlePrefab == null)
		{
			Debug.LogError("FxParticleWrapper: Unable to load particle prefab for " + iParticleType);
			return;
		}

		mParticleSystemRoot = GameObject.Instantiate(lParticlePrefab, iRoot.transform) as GameObject;
		mParticleSystem     = mParticleSystemRoot.GetComponent<ParticleSystem>();

		if(mParticleSystem == null)
		{
			Debug.LogError("FxParticleWrapper: Particle prefab for " + iParticleType + " root does not have particle system.");
		}
		
		// Stopping right after instantiation keeps the system idle until OnEnable plays it.
		OnDisable();
	}

	public ParticleType type
	{
		get; private set;
	}

	public bool isReadyForRelease
	{
		get; private set;
	}

	public void Update(float iDeltaTime)
	{
		mLiveTime         += iDeltaTime;
		// Readiness depends on emission alone, so particles already emitted can still be alive
		// when the wrapper is flagged as ready for release.
		isReadyForRelease  = !mParticleSystem.isEmitting;
	}

	public void OnEnable(Vector3 iPosition, Vector3 iRotation)
	{
		mParticleSystemRoot.transform.position = iPosition;
		mParticleSystemRoot.transform.eulerAngles = iRotation;
		mLiveTime                              = 0.0f;
		isReadyForRelease                      = false;
		
		// Passing true also plays child particle systems, and Stop(true) in OnDisable stops them
		// the same way.
		mParticleSystem.Play(true);
	}

	public void OnDisable()
	{
		mParticleSystem.Stop(true);
	}

	private static string GetParticlePrefabLocation(ParticleType iType)
	{
		switch(iType)
		{
			case ParticleType.WoodDebris:  return "Various/Fx Props/Particles/Particle Wood Debris";
			case ParticleType.StoneDebris: return "Various/Fx Props/Particles/Particle Stone Debris";
			case ParticleType.GlassDebris: return "Various/Fx Props/Particles/Particle Glass Debris";
			default:
				Debug.Log("Particle prefab location for " + iType + " is unspecified");
				return null;
		}
	}
}
