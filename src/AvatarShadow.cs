/*
 * Draws a blob shadow by swapping among pre-built copies of one circle mesh whose vertex colors
 * are scaled to different strengths. Start loads the material and prototype mesh from Resources
 * and builds the copies. UpdateShadowAlpha then picks one copy per call, and monsterMode only
 * rescales the object.
 */
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class AvatarShadow : MonoBehaviour
{
    const float MonstewrScaleMultyplier = 1.7f;

    const float ShadowMaxAlpha = 0.3f;
    const int ShadowAlphaDetail = 20;
    const string MeshPrototypeLocation = "Various/Character Shadow Mesh/CircleShadowMesh";
    const string ShadowMaterialLocation = "Materials/Characters/Avatar Shadow Material";

    Mesh[] mShadowMeshes;

    MeshRenderer mMeshRenderer;
    MeshFilter mMeshFilter;

    bool mMonsterMode;

    public bool monsterMode
    {
        get
        {
            return mMonsterMode;
        }
        set
        {
            // An unchanged value skips the transform write; true scales the object uniformly by
            // 1.7, and false restores unit scale.
            if (value == mMonsterMode) return;
            mMonsterMode = value;
            if (value)
            {
                gameObject.transform.localScale = Vector3.one * MonstewrScaleMultyplier;
            }
            else
            {
                gameObject.transform.localScale = Vector3.one;
            }
        }
    }

    public static AvatarShadow Create()
    {
        var go = new GameObject("AvatarShadow");
        return go.AddComponent<AvatarShadow>();
    }

    public Vector3 position
    {
        set
        {
            transform.position = value;
        }
    }

    int activeMeshIndex
    {
        set
        {
            // Out-of-range indices clamp to the first or last mesh, but the raw value is what gets
            // stored for the next comparison. Because the field starts at -1, a first request of
            // -1 assigns no mesh at all.
            if (value == mActiveMeshIndex) return;
            mActiveMeshIndex = value;
            if (value < 0)
            {
                mMeshFilter.sharedMesh = mShadowMeshes[0];
                return;
            }
            if (value >= mShadowMeshes.Length)
            {
                mMeshFilter.sharedMesh = mShadowMeshes[mShadowMeshes.Length - 1];
                return;
            }
            mMeshFilter.sharedMesh = mShadowMeshes[value];
        }
    }

    int mActiveMeshIndex = -1;

    void Start()
    {
        mMeshRenderer = GetComponent<MeshRenderer>();
        mMeshFilter = GetComponent<MeshFilter>();

        mMeshRenderer.material = LoadMaterial();
        Mesh prototypeMesh = LoadShadowMesh();
        if (prototypeMesh != null)
        {
            // If the prototype fails to load, mShadowMeshes stays null and UpdateShadowAlpha
            // ignores every call.
            mShadowMeshes = CreateShadowMesh(prototypeMesh);
        }
    }

    public void UpdateShadowAlpha(float iValue)
    {
        if (mShadowMeshes == null) return;
        // Higher input gives a fainter shadow: 1 gives index 0, 0.5 gives 20 - 10 = 10, and 0
        // gives 20, which the setter clamps to the last mesh, 19.
        activeMeshIndex = ShadowAlphaDetail - Mathf.FloorToInt(iValue * ShadowAlphaDetail);
    }

    Mesh[] CreateShadowMesh(Mesh iPrototypeMesh)
    {
        var vertices = iPrototypeMesh.vertices;
        var triangles = iPrototypeMesh.triangles;
        var color = iPrototypeMesh.colors;
        // 0.3 / 20 = 0.015, so mesh i scales every color channel, alpha included, by 0.015 * i,
        // from 0 for mesh 0 up to 0.285 for mesh 19.
        float alphaStep = ShadowMaxAlpha / ShadowAlphaDetail;

        var meshes = new Mesh[ShadowAlphaDetail];
        for (int i = 0; i < meshes.Length; i++)
        {
            var newColors = new Color[color.Length];
            for (int j = 0; j < newColors.Length; j++)
            {
                newColors[j] = color[j] * (alphaStep * i);
            }

            // All copies share the prototype's vertices and triangles and differ only in their
            // colors; a prototype without vertex colors gives empty color arrays.
            var meshData = new Mesh
            {
                name = "Generated Shadow Mesh " + i,
                vertices = vertices,
                triangles = triangles,
                colors = newColors
            };
            meshes[i] = meshData;
        }
        return meshes;
    }

    Mesh LoadShadowMesh()
    {
        var prototypeMeshPrefab = Resources.Load(MeshPrototypeLocation, typeof(GameObject)) as GameObject;
        if (prototypeMeshPrefab == null)
        {
            Debug.LogError("AvatarShadow: Unable to load shadow mesh at " + MeshPrototypeLocation);
            return null;
        }
        var prototypeMesh = prototypeMeshPrefab.GetComponent<MeshFilter>().sharedMesh;

        return prototypeMesh;
    }

    Material LoadMaterial()
    {
        var material = Resources.Load(ShadowMaterialLocation, typeof(Material)) as Material;
        if (material == null)
        {
            Debug.LogError("AvatarShadow: Unable to load material at " + ShadowMaterialLocation);
        }
        return material;
    }
}
