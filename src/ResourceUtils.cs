using System.Linq;
using UnityEngine;

/// <summary>
/// Loads textures, meshes, materials and the resource manifest from Resources, and assembles the
/// plain textured objects the GUI is made of.
/// </summary>
public static class ResourceUtils
{
    public enum MaterialType
    {
        Gui,
        GuiAlpha,
        GuiColorAlpha,
        GuiGrayScale,
        GuiCircleAlpha,
        GuiBoostBlend,
        VertexColor,
        CharacterTransparent,
        AdditiveColor,
        ColorizedVertexGlow
    }

    /// <summary>
    /// Layer 5, Unity's built-in UI layer, given to every assembled object.
    /// </summary>
    public const int MaterialLayer = 5;

    private const string ManifestLocation = "ResourceManifest";
    private const string DefaultFontLocation = "Gui/Font/GOTHICB";

    private static ResourceManifest mManifest;

    /// <summary>
    /// Loaded on first use and kept.
    /// </summary>
    public static ResourceManifest manifest
    {
        get
        {
            if (mManifest == null)
            {
                mManifest = Resources.Load(ManifestLocation) as ResourceManifest;
            }
            return mManifest;
        }
    }

    public static Texture2D LoadTexture(string iLocation)
    {
        return Resources.Load(iLocation, typeof(Texture2D)) as Texture2D;
    }

    public static Mesh LoadMesh(string iLocation)
    {
        return Resources.Load(iLocation, typeof(Mesh)) as Mesh;
    }

    /// <summary>
    /// Returns the shared material asset; renderers take their own copy through .material.
    /// </summary>
    public static Material LoadMaterial(string iLocation)
    {
        return Resources.Load(iLocation, typeof(Material)) as Material;
    }

    public static Material LoadMaterial(MaterialType iMaterialType)
    {
        return LoadMaterial(GetMaterialLocation(iMaterialType));
    }

    public static string GetMaterialLocation(MaterialType iMaterialType)
    {
        switch (iMaterialType)
        {
            case MaterialType.Gui:
                return "Materials/Gui/Plane Gui Material";
            case MaterialType.GuiAlpha:
                return "Materials/Gui/Plane Gui Alpha Material";
            case MaterialType.GuiColorAlpha:
                return "Materials/Gui/Plane Gui Color Alpha Material";
            case MaterialType.GuiGrayScale:
                return "Materials/Gui/Plane Gui GrayScale Material";
            case MaterialType.GuiCircleAlpha:
                return "Materials/Gui/Plane Gui Circle Alpha Material";
            case MaterialType.GuiBoostBlend:
                return "Materials/Gui/Plane Gui Boost Blend Material";
            case MaterialType.VertexColor:
                return "Materials/Gui/Vertex Color Material";
            case MaterialType.CharacterTransparent:
                return "Materials/Characters/Character Transparent Material";
            case MaterialType.AdditiveColor:
                return "Materials/Gui/Additive Color Material";
            case MaterialType.ColorizedVertexGlow:
                return "Materials/Gui/Colorized Vertex Glow Material";
            default:
                throw new System.ArgumentOutOfRangeException("iMaterialType", iMaterialType, null);
        }
    }

    /// <summary>
    /// A new text mesh with a renderer drawing the font's material; a null or empty location
    /// uses Gui/Font/GOTHICB.
    /// </summary>
    public static TextMesh CreateTextMesh(string iFontLocation)
    {
        string lFontLocation = string.IsNullOrEmpty(iFontLocation) ? DefaultFontLocation : iFontLocation;
        Font lFont = Resources.Load(lFontLocation, typeof(Font)) as Font;
        if (lFont == null)
        {
            Debug.LogError("ResourceUtils: Unable to load Font at " + lFontLocation);
        }

        GameObject lGameObject = new GameObject("Text Mesh");
        MeshRenderer lRenderer = lGameObject.AddComponent<MeshRenderer>();
        TextMesh lTextMesh = lGameObject.AddComponent<TextMesh>();
        lTextMesh.font = lFont;
        if (lFont != null)
        {
            lRenderer.material = lFont.material;
        }
        return lTextMesh;
    }

    public static GameObject AssemblePlaneGOFromTexture(string iTextureLocation, MaterialType iMaterialType, string iName = null)
    {
        Texture2D lTexture = LoadTexture(iTextureLocation);
        if (lTexture == null)
        {
            Debug.LogError("ResourceUtils: Unable to load Texture at " + iTextureLocation);
        }
        return AssemblePlaneGOFromTexture(lTexture, iMaterialType, iName);
    }

    /// <summary>
    /// A unit plane in local XZ (normal +Y) with the material and texture, turned (90, 180, 0) to
    /// face a GUI camera, and scaled to the texture's aspect: a 256×128 texture gives scale
    /// (2, 1, 1). With no texture the plane stays square and untextured.
    /// </summary>
    public static GameObject AssemblePlaneGOFromTexture(Texture2D iTexture, MaterialType iMaterialType, string iName = null)
    {
        GameObject lGameObject = new GameObject(iName ?? "Assembled Plane");
        lGameObject.layer = MaterialLayer;
        lGameObject.AddComponent<MeshFilter>().mesh = CreatePlaneMesh();

        MeshRenderer lRenderer = lGameObject.AddComponent<MeshRenderer>();
        lRenderer.material = LoadMaterial(iMaterialType);
        if (iTexture != null)
        {
            lRenderer.material.SetTexture("_MainTex", iTexture);
            lGameObject.transform.localScale = new Vector3((float)iTexture.width / iTexture.height, 1f, 1f);
        }

        lGameObject.transform.eulerAngles = new Vector3(90, 180, 0);
        return lGameObject;
    }

    /// <summary>
    /// An object drawing the mesh at iMeshLocation with the material; the texture is set when a
    /// location is given. The mesh keeps its own orientation.
    /// </summary>
    public static GameObject AssableGameObject(string iTextureLocation, string iMeshLocation, MaterialType iMaterialType, string iName)
    {
        GameObject lGameObject = new GameObject(iName);
        lGameObject.layer = MaterialLayer;

        Mesh lMesh = LoadMesh(iMeshLocation);
        if (lMesh == null)
        {
            Debug.LogError("ResourceUtils: Unable to load Mesh at " + iMeshLocation);
        }
        lGameObject.AddComponent<MeshFilter>().mesh = lMesh;

        MeshRenderer lRenderer = lGameObject.AddComponent<MeshRenderer>();
        lRenderer.material = LoadMaterial(iMaterialType);
        if (iTextureLocation != null)
        {
            lRenderer.material.SetTexture("_MainTex", LoadTexture(iTextureLocation));
        }
        return lGameObject;
    }

    /// <summary>
    /// The geometry of the sprite at iSpriteLocation as a mesh in the XY plane, or null when no
    /// sprite is there.
    /// </summary>
    public static Mesh ExtractMeshFromSprite(string iSpriteLocation)
    {
        Sprite lSprite = Resources.Load(iSpriteLocation, typeof(Sprite)) as Sprite;
        if (lSprite == null)
        {
            Debug.LogError("ResourceUtils: Unable to load Sprite at " + iSpriteLocation);
            return null;
        }

        return new Mesh
        {
            name = lSprite.name + " Mesh",
            vertices = lSprite.vertices.Select(_vertex => (Vector3)_vertex).ToArray(),
            uv = lSprite.uv,
            triangles = lSprite.triangles.Select(_index => (int)_index).ToArray()
        };
    }

    /// <summary>
    /// The shop picture of a product: gem packs by size (up to 60, 150, 300 gems, then larger),
    /// the chest of a chest product, the starter pack picture, and the default avatar icon for
    /// characters.
    /// </summary>
    public static string GetInAppAssociatedTexturePath(InAppProduct iProduct)
    {
        switch (iProduct.inAppType)
        {
            case InAppProduct.InAppType.Gems:
                int lIconIndex = iProduct.inAppValue <= 60 ? 1 : iProduct.inAppValue <= 150 ? 2 : iProduct.inAppValue <= 300 ? 3 : 4;
                return "Gui/Prorotype/Shop Gui/InAppIcon/InAppIcon_" + lIconIndex;
            case InAppProduct.InAppType.Chest:
                if (iProduct.chestType == ChestType.Gold)
                    return "Gui/Prorotype/Shop Gui/Chest_Gold";
                if (iProduct.chestType == ChestType.Silver)
                    return "Gui/Prorotype/Shop Gui/Chest_Iron";
                return "Gui/Prorotype/Shop Gui/Chest_Wood";
            case InAppProduct.InAppType.Pack:
                return "Gui/Prorotype/Shop Gui/Starter Pack Chest Picture";
            default:
                return "Gui/Prorotype/Menu Gui/AvatarSelection_DefaultAvatarIcon";
        }
    }

    /// <summary>
    /// A 1×1 plane centred on the origin in XZ, facing +Y, with UVs that show the texture upright
    /// once the plane is turned (90, 180, 0).
    /// </summary>
    private static Mesh CreatePlaneMesh()
    {
        return new Mesh
        {
            name = "Assembled Plane Mesh",
            vertices = new[] { new Vector3(-0.5f, 0, -0.5f), new Vector3(0.5f, 0, -0.5f), new Vector3(-0.5f, 0, 0.5f), new Vector3(0.5f, 0, 0.5f) },
            uv = new[] { new Vector2(1, 1), new Vector2(0, 1), new Vector2(1, 0), new Vector2(0, 0) },
            triangles = new[] { 1, 0, 2, 1, 2, 3 }
        };
    }
}
