/*
 * Builds the runtime tile data from the resource manifest. It collects each set's tiles, numbers
 * them, creates one regular and one transition material per set, and groups the tiles into a
 * TileCatalog of per-set, per-type collections. Initialize must run before GetTile or
 * GetTileMaterial, and its steps depend on order, because LoadTiles assigns the Id and Set that
 * CreateCatalog groups by. Validation failures are logged, and failing tiles or sets are dropped
 * unless validity is ignored by argument or by designer options.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class TileDatabase
{
    public const string TileSetsPath = "Environment/Tile Sets";
    const string TileMaterialPath = "Materials/Enviroment/Tile Material";
    const string TransitionTextureLocation = "Various/Textures/Transition_Atlas";

    readonly Dictionary<string, Material> mSetMaterials = new Dictionary<string, Material>();
    readonly Dictionary<string, Material> mSetTransitionMaterials = new Dictionary<string, Material>();
    public Dictionary<int, Tile> mTiles;
    /// <summary>
    /// Loaded lazily by the transitionAtlas getter and shared by every transition material.
    /// </summary>
    Texture2D mTransitionAtlas;
    public TileCatalog catalog { get; private set; }
    Texture2D transitionAtlas
    {
        get
        {
            if (mTransitionAtlas == null)
            {
                mTransitionAtlas = Resources.Load(TransitionTextureLocation) as Texture2D;
            }

            return mTransitionAtlas;
        }
    }

    public void Initialize(bool iIgnoreValidity = false)
    {
        if (!iIgnoreValidity)
        {
            PathDesignerOptions loadedOptions = PathDesignerOptions.Load();
            // Options can only turn validation off; when the caller already ignores validity they
            // are not loaded at all.
            if (loadedOptions.ignoreTilsetsValidationErrors)
            {
                iIgnoreValidity = true;
            }
        }

        // Each phase gets its own stopwatch so the debug log can report the phases separately and
        // their sum.
        var tilesSw = new Stopwatch();
        var bakeSw = new Stopwatch();
        var catalogSw = new Stopwatch();
        tilesSw.Start();
        SetData[] setDatas;
        mTiles = LoadTiles(out setDatas, iIgnoreValidity);
        tilesSw.Stop();
        bakeSw.Start();
        BakeTiles(mTiles);
        bakeSw.Stop();
        catalogSw.Start();
        catalog = CreateCatalog(mTiles, setDatas, iIgnoreValidity);
        catalogSw.Stop();
        if (Debug.isDebugBuild)
        {
            TimeSpan total = tilesSw.Elapsed + bakeSw.Elapsed + catalogSw.Elapsed;
            Debug.Log("Tile Database Initialization Time" +
                      "\nTotal : " + total.TotalSeconds +" of a second." +
                      "\nTiles : " + tilesSw.Elapsed.TotalSeconds +
                      "\nBake : " + bakeSw.Elapsed.TotalSeconds +
                      "\nCatalog : " + catalogSw.Elapsed.TotalSeconds);
        }
    }

    void BakeTiles(Dictionary<int, Tile> iTiles)
    {
        foreach (Tile tile in iTiles.Values)
        {
            tile.InitializeTile();
        }
    }

    public Tile GetTile(int Id)
    {
        // Unknown ids return null instead of throwing.
        return mTiles.ContainsKey(Id) ? mTiles[Id] : null;
    }

    public Material GetTileMaterial(Tile iTile)
    {
        // Transition tiles use the set's transition material. Null comes back when the set has no
        // material entry or its creation failed.
        if (!iTile.isSetTransition)
        {
            if (mSetMaterials.ContainsKey(iTile.Set))
                return mSetMaterials[iTile.Set];
        }
        else
        {
            if (mSetTransitionMaterials.ContainsKey(iTile.Set))
                return mSetTransitionMaterials[iTile.Set];
        }

        return null;
    }

    Dictionary<int, Tile> LoadTiles(out SetData[] outSetDatas, bool iIgnoreValidity = false)
    {
        SetData[] setDatas = ResourceUtils.manifest.setDatas;

        var result = new Dictionary<int, Tile>();

        foreach (SetData _setData in setDatas)
        {
            // First throws if the manifest has no container with this set name.
            SetContainer setContainer = ResourceUtils.manifest.setTiles.First(_container => _container.setName.Equals(_setData.setName));

            var validTiles = new List<Tile>(setContainer.tiles.Length);
            foreach (Tile tile in setContainer.tiles)
            {
                string log;
                bool valid = tile.CheckValid(out log);
                if (valid)
                {
                    if (!string.IsNullOrEmpty(log))
                        Debug.Log("TileDatabase: tile " + tile.name + " in set " + _setData.setName + " has validation problems: " + log);
                }
                else
                {
                    Debug.LogError("TileDatabase: Unable to load tile " + tile.name +
                                   " in set " + _setData.setName + ". Validation message: " + log);
                }

                // A tile that fails validation is still kept when validity is ignored, while a
                // valid tile with a log message only produces a plain log.
                if (valid || iIgnoreValidity)
                {
                    validTiles.Add(tile);
                }
            }

            // An empty set is reported but still gets its materials, and it contributes no tiles.
            if (validTiles.Count == 0)
            {
                Debug.LogError("TileDatabase: Unable to load set + " + _setData.setName + ". Set has no valid tiles.");
            }

            GenerateMaterials(setContainer);

            foreach (Tile tile in validTiles)
            {
                // Ids run on across sets in manifest order. With 3 tiles kept in the first set and
                // 2 in the second, the ids are 0–2 and then 3–4, and each id equals its dictionary
                // key.
                tile.Id = result.Count;
                tile.Set = _setData.setName;
                result.Add(result.Count, tile);
            }
        }

        outSetDatas = setDatas;

        return result;
    }

    void GenerateMaterials(SetContainer iSetContainer)
    {
        Texture2D atlas = iSetContainer.atlas;
        Texture2D lightMap = iSetContainer.lightMap;
        // The first container with a given set name wins, and later duplicates reuse its
        // materials.
        if (!mSetMaterials.ContainsKey(iSetContainer.setName))
        {
            mSetMaterials.Add(iSetContainer.setName, CreateMaterial(atlas, lightMap, iSetContainer.setName));
        }
        if (!mSetTransitionMaterials.ContainsKey(iSetContainer.setName))
        {
            mSetTransitionMaterials.Add(iSetContainer.setName, CreateTransitionMaterial(lightMap, iSetContainer.setName));
        }
    }

    Material CreateTransitionMaterial(Texture2D iLightMap, string iName)
    {
        var tileMaterial = Resources.Load(TileMaterialPath) as Material;
        if (tileMaterial == null)
        {
            Debug.LogError("TileDatabase: Unable to load base TileMaterial at " + TileMaterialPath);
            return null;
        }
        // The base material is copied so each set can assign its own textures without altering the
        // shared asset. A missing base yields null, which GenerateMaterials stores as is.
        var result = new Material(tileMaterial) {name = iName + " Transition Set Material"};
        result.SetTexture("_MainTex", transitionAtlas);
        result.SetTexture("_LightMap", iLightMap);

        return result;
    }

    Material CreateMaterial(Texture2D iAtlas, Texture2D iLightMap, string iName)
    {
        var tileMaterial = Resources.Load(TileMaterialPath) as Material;
        if (tileMaterial == null)
        {
            Debug.LogError("TileDatabase: Unable to load base TileMaterial at " + TileMaterialPath);
            return null;
        }
        var result = new Material(tileMaterial) {name = iName + " Set Material"};
        result.SetTexture("_MainTex", iAtlas);
        result.SetTexture("_LightMap", iLightMap);

        return result;
    }

    TileCatalog CreateCatalog(Dictionary<int, Tile> iTiles, SetData[] iSetDatas, bool iIgnoreValidity)
    {
        //grouping tiles by set and type
        var sourceData = new Dictionary<string, List<Tile>[]>();
        // Each set gets a five-slot array indexed by tile type, so type values must fall in 0–4;
        // slots for types with no tiles stay null.
        foreach (Tile tile in iTiles.Values)
        {
            if (!sourceData.ContainsKey(tile.Set))
            {
                sourceData.Add(tile.Set, new List<Tile>[5]);
            }

            if (sourceData[tile.Set][(int) tile.type] == null)
            {
                sourceData[tile.Set][(int) tile.type] = new List<Tile>();
            }

            sourceData[tile.Set][(int) tile.type].Add(tile);
        }

        //initializing catalog
        var result = new TileCatalog {sets = new Dictionary<string, TileCatalog.SetCollection>(), TilesDictionary = iTiles};
        foreach (string _setKey in sourceData.Keys)
        {
            // FirstOrDefault yields null if no set data matches the key.
            SetData setData = iSetDatas.FirstOrDefault(_set => _set.setName.Equals(_setKey));
            var newCatalog = new TileCatalog.SetCollection(sourceData[_setKey], setData);
            string log;
            bool valid = newCatalog.ValidateTileset(out log);
            // Any validation message is logged as an error, even when the set is judged valid.
            if (!string.IsNullOrEmpty(log))
            {
                Debug.LogError("TileDatabase: Unable to validate tileset " + newCatalog.data.setName + ". Validation message: " + log);
            }

            // A rejected set is left out of sets, but its tiles stay reachable through
            // TilesDictionary, which holds every loaded tile.
            if (valid || iIgnoreValidity)
            {
                result.sets.Add(_setKey, newCatalog);
            }
        }

        return result;
    }
}
