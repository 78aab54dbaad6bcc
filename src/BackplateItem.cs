/*
 * Builds the resizable textured backplate shared by slider items; each subclass names the texture
 * and picks one of two mesh templates. The constructor only creates the backplate object with an
 * empty MeshFilter. No mesh exists until ResetSize is called with a width. ResetSize then loads a
 * template mesh from resources, reshapes a copy to that width and the item height, and writes it
 * into the filter.
 */
using UnityEngine;

public abstract class BackplateItem : SliderItem
{
	//
	// Constructors:
	//
	public BackplateItem(GameObject iRoot)
		: base(iRoot)
	{

		// The filter is kept so that ResetSize can swap in a new mesh on every resize without
		// looking the component up again.
		mBackplate = CreateBackplate(mRoot, backplateTextureLocation, out mMeshFilter);
	}

	public override void ResetSize(float iWidth)
	{
		Mesh lMesh;
		if (backplateMeshIsPlane)
		{
			lMesh = GenerateBackplatePlaneMesh(new Vector2(iWidth, height));
		}
		else
		{
			lMesh = GenerateBackplateMesh(new Vector2(iWidth, height));
		}
		// If the template fails to load, the generator returns null and the filter is left with no
		// mesh.
		mMeshFilter.mesh = lMesh;
	}

	//
	// Protected Members:
	// 
	protected abstract string backplateTextureLocation
	{
		get;
	}

	protected abstract bool backplateMeshIsPlane
	{
		get;
	}

	public override float height
	{
		get
		{
			return 0.4f;
		}
	}

	//
	// Private Members:
	// 
	private Mesh GenerateBackplateMesh(Vector2 iSize)
	{
		const string MeshLocation = "Gui/Prorotype/Popup Gui/Mesh/Popup Backplate Mesh";
		//
		// Loading initital mesh:
		//
		Mesh lMesh = ResourceUtils.LoadMesh(MeshLocation);

		if (lMesh == null)
		{
			Debug.LogError("Gui Popup Screen: Unable to load Mesh at " + MeshLocation);
			return null;
		}

		Bounds lBounds = lMesh.bounds;
		// Offset is how far the target size exceeds the template size; for example, a 1 x 0.4
		// template resized to 3 x 0.4 gives (2, 0).
		Vector2 lOffset = iSize - new Vector2(lBounds.size.x, lBounds.size.y);

		Vector3[] lVertices = lMesh.vertices;
		Color[] lColors = lMesh.colors;

		for (int i = 0; i < lVertices.Length; i++)
		{
			//
			// Initial resizement:
			// 
			lVertices[i] *= mScale;
			lVertices[i] -= new Vector3(lBounds.size.x, lBounds.size.y) * 0.5f;

			// Vertex colors mark which vertices stretch. Red-marked vertices end at their centred
			// position plus the template width, and all others at their centred position plus the
			// target width. So the span between them grows by offset.x (2 in the example) while
			// the marked side keeps its shape. The template needs one color per vertex.
			if (lColors[i].r > 0.99f)
			{
				lVertices[i] = lVertices[i] - new Vector3(lOffset.x, 0, 0);
			}

			// Green-marked vertices are pushed down by offset.y, so any extra height is added
			// below the template.
			if (lColors[i].g > 0.99f)
			{
				lVertices[i] = lVertices[i] - new Vector3(0, lOffset.y, 0);
			}

			lVertices[i] += new Vector3(iSize.x, 0, 0);
			
		}

		// Only vertices, triangles and UVs are copied; the vertex colors that served as stretch
		// markers are not carried into the new mesh.
		Mesh lTarget = new Mesh()
		{
			name = "Shop Item Backpalte Mesh",
			vertices = lVertices,
			triangles = lMesh.triangles,
			uv = lMesh.uv
		};

		return lTarget;
	}

	private Mesh GenerateBackplatePlaneMesh(Vector2 iSize)
	{
		const string MeshLocation = "Gui/Prorotype/Popup Gui/Mesh/Popup Backplate Plane Mesh";

		Mesh lMesh = ResourceUtils.LoadMesh(MeshLocation);

		if (lMesh == null)
		{
			Debug.LogError("Gui Popup Screen: Unable to load Mesh at " + MeshLocation);
			return null;
		}

		Vector3[] lVertices = lMesh.vertices;

		for (int i = 0; i < lVertices.Length; i++)
		{
			// The plane template is scaled by the target size on x and y and flattened onto z = 0.
			lVertices[i] = new Vector3(lVertices[i].x * iSize.x, lVertices[i].y * iSize.y, 0);
		}

		Mesh lTarget = new Mesh()
		{
			name = "Shop Item Backpalte Plane Mesh",
			vertices = lVertices,
			triangles = lMesh.triangles,
			uv = lMesh.uv
		};

		return lTarget;
	}

	private GameObject CreateBackplate(GameObject iRoot, string iTextureLocation, out MeshFilter outMeshFilter)
	{
		GameObject lBackplate = new GameObject("Item Backplate");
		lBackplate.transform.parent = iRoot.transform;
		lBackplate.layer = Layer;

		Texture2D lTexture = ResourceUtils.LoadTexture(iTextureLocation);
		Material lMaterial = ResourceUtils.LoadMaterial(ResourceUtils.MaterialType.Gui);

		MeshRenderer lRenderer = lBackplate.AddComponent<MeshRenderer>();
		lRenderer.material = lMaterial;
		// Reading renderer.material gives this renderer its own material instance, so setting the
		// texture here leaves the shared Gui material unchanged.
		lRenderer.material.SetTexture("_MainTex", lTexture);

		MeshFilter lMeshFilter = lBackplate.AddComponent<MeshFilter>();
		outMeshFilter = lMeshFilter;

		return lBackplate;
	}

	private MeshFilter mMeshFilter;
}
