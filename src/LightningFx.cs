/*
 * Builds a child GameObject under the given root with a mesh filter, a renderer and a loaded
 * material, and shows lightning by swapping between meshes taken from a MeshHolder prefab. Callers
 * drive it by setting animation to a 0-1 value, which maps to a mesh index; both setters skip work
 * when the value has not changed. localPosition and eulerAngles pass straight through to the
 * child's transform.
 */
using UnityEngine;

public class LightningFx {
	
	private const string MeshPackPrefabLocation = "Various/Fx Props/MenuLightning/Lightning Mesh";	
	private const string MaterialLocation = "Materials/Enviroment/Fx/Lightning Fx Material";
	
	private GameObject mGameObject;
	private MeshFilter mMeshFilter;
	private MeshRenderer mRenderer;
	private int mMeshCount;
	private Mesh[] mResources;
	
	private float mAnimation = -1f;
	private int mMeshIndex = -1;

	//--------------------------------------------------------------------------
	// CONSTRUCTOR
	
	public LightningFx(GameObject iRoot){
		mGameObject = new GameObject("Lightning Fx");
		mGameObject.transform.parent = iRoot.transform;
		mGameObject.transform.localPosition = Vector3.zero;
		mMeshFilter = mGameObject.AddComponent<MeshFilter>();
		mRenderer = mGameObject.AddComponent<MeshRenderer>();
		mResources = LoadResources();
		
		Material lMaterial = ResourceUtils.LoadMaterial(MaterialLocation);
		mRenderer.material = lMaterial;
	}
	
	public float animation {
		set {
			// The value is clamped, scaled by the last index and truncated: with 5 meshes, 0.6
			// gives 2.4 and index 2, and only exactly 1 reaches index 4. mAnimation starts at -1,
			// which no clamped value equals, so the first set always applies.
			float lClampValue = Mathf.Clamp01(value);
			if (mAnimation == lClampValue) {
				return;
			}
			mAnimation = lClampValue;
			meshIndex = (int)(lClampValue * (mResources.Length - 1));
		}
	}
	
	public Vector3 localPosition {
		get {
			return mGameObject.transform.localPosition;
		}
		set {
			mGameObject.transform.localPosition = value;
		}
	}
	
	public Vector3 eulerAngles {
		get {
			// Unlike localPosition, this is the rotation in world space, not relative to the
			// parent.
			return mGameObject.transform.eulerAngles;
		}
		set {
			mGameObject.transform.eulerAngles = value;
		}
	}

	//--------------------------------------------------------------------------
	// SETTERS / GETTERS
	
	private int meshIndex {
		set {
			if (mMeshIndex == value) {
				return;
			}
			// mMeshIndex starts at -1, so the first index set always assigns a mesh.
			mMeshIndex = value;
			Mesh lMesh = mResources[value];
			mMeshFilter.mesh = lMesh;
		}
	}	
	
	private Mesh[] LoadResources(){
		GameObject lMeshPack = Resources.Load(MeshPackPrefabLocation) as GameObject;
		MeshHolder lMeshHolder = lMeshPack.GetComponent<MeshHolder>();
		if (lMeshHolder == null) {
			Debug.LogError("LightningFx : Unable to load Mesh holder at " + MeshPackPrefabLocation);
			return null;
		}
		return lMeshHolder.Mesh;
	}
}
