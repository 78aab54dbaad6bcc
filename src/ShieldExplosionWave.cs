/*
 * Recolours the transformation wave spheres pale blue and runs the wave faster and smaller. The
 * constructor builds extra vertex color streams for each renderer that keep every vertex's
 * original alpha. Update drives the base animation at 1.75 times speed, and the overrides lower
 * the peak scale and alpha.
 */
using UnityEngine;

public class ShieldExplosionWave : FxMonsterTransformationWave
{
	public ShieldExplosionWave(GameObject iFxRoot) : base(iFxRoot)
	{
		Color lBoltColor = new Color(0.75f, 0.8f, 1.0f);

		Mesh  lMeshFront = mSphere.GetComponent<MeshFilter>().sharedMesh;
		Mesh  lMeshBack  = mBackfaceSphere.GetComponent<MeshFilter>().sharedMesh;
		Color[] lListFrontColors = lMeshFront.colors; 
		Color[] lListBackColors  = lMeshBack.colors;
		
		Color[] lListNewColorFront = new Color[lListFrontColors.Length];
		Color[] lListNewColorBack  = new Color[lListBackColors.Length];
		
		for(int i = 0; i < lListFrontColors.Length; i++)
		{
			Color lColor = lListFrontColors[i];
			lListNewColorFront[i] = new Color(lBoltColor.r, lBoltColor.g, lBoltColor.b, lColor.a);
		}
		
		for(int i = 0; i < lListBackColors.Length; i++)
		{
			Color lColor = lListBackColors[i];
			lListNewColorBack[i] = new Color(lBoltColor.r, lBoltColor.g, lBoltColor.b, lColor.a);
		}

		// New meshes carry the recoloured colors, so the shared mesh assets stay unchanged.
		// additionalVertexStreams applies those colors to this renderer only.
		Mesh lNewFrontMesh = new Mesh
		{
			vertices  = lMeshFront.vertices,
			triangles = lMeshFront.triangles,
			colors    = lListNewColorFront
		};
		
		Mesh lNewBackMesh = new Mesh
		{
			vertices  = lMeshBack.vertices,
			triangles = lMeshBack.triangles,
			colors    = lListNewColorBack
		};

		mSphereRenderer.additionalVertexStreams = lNewFrontMesh;
		mBackfaceSphereRenderer.additionalVertexStreams = lNewBackMesh;
	}

	public override FxType type
	{
		get { return FxType.ShieldExplosionWave; }
	}

	public override void Update(float iDeltaTime, FxManager.FxWorkParameters iWorkParameters)
	{
		// If liveTime accumulates the delta passed in, the 1.75 factor shortens the 0.4-second
		// wave to about 0.23 seconds.
		base.Update(iDeltaTime * 1.75f, iWorkParameters);
	}

	protected override float maxScale
	{
		get { return 0.9f; }
	}

	protected override float maxAlpha
	{
		get { return 0.7f; }
	}
}
