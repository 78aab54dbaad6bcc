/*
 * Keeps a static pool of tile instances keyed by tile id so tiles can be reused instead of
 * rebuilt. Initialize must run first: it creates the root object that new instances are parented
 * under, then preloads two released instances of each non-transition tile outside the menu set.
 * GetTile hands out a pooled instance or builds a new one from the database template, and
 * ReturnTile puts an instance back under its Id.
 */
using System.Collections.Generic;
using UnityEngine;

public static class TilePool
{
    const int PoolListSize = 4; // 4 to facilitate the creatino of longer maps, more the merrier.

    static Dictionary<int,List<Tile>> mPoolDictionary = new Dictionary<int, List<Tile>>();
    static Tile[] mLoadedTiles;

    static GameObject mEnviromentRoot;

    public static void Initialize()
    {
        mEnviromentRoot = new GameObject("Enviroment Root");
        PreLoadTiles();
    }

    internal static Tile GetTile(int iTileId)
    {
        List<Tile> lPoolCollection;
        if( mPoolDictionary.ContainsKey( iTileId ))
        {
            lPoolCollection = mPoolDictionary[iTileId];
        } 
        else
        {
            lPoolCollection = new List<Tile>(PoolListSize);
            mPoolDictionary.Add(iTileId,lPoolCollection);
        }

        Tile lSpawnedTile;
        if ( lPoolCollection.Count > 0 )
        {
            lSpawnedTile = lPoolCollection[0];
            // Takes from the front of the list, so instances come back out in the order they were
            // returned.
            lPoolCollection.RemoveAt(0);
        } else
        {
            lSpawnedTile = InstantiateTile(iTileId);
        }

        return lSpawnedTile;
    }

    public static void ReturnTile(Tile iTile)
    {
        List<Tile> lPoolCollection;
        // ReturnTile does not release the tile itself; callers such as PreLoadTiles call onRelease
        // before returning it.
        if (mPoolDictionary.ContainsKey(iTile.Id))
        {
            lPoolCollection = mPoolDictionary[iTile.Id];
        }
        else
        {
            lPoolCollection = new List<Tile>(PoolListSize);
            mPoolDictionary.Add(iTile.Id, lPoolCollection);
        }

        lPoolCollection.Add(iTile);
    }

    private static Tile InstantiateTile(int iTileId)
    {
        // The copy receives the template's Id through Tile.Instantiate, which lets ReturnTile file
        // it under the same key GetTile was asked for.
        Tile lNewTile = Database.Tiles.GetTile(iTileId).Instantiate();  // instante per each.

        lNewTile.transform.parent = mEnviromentRoot.transform;

        lNewTile.ApplyMaterial(Database.Tiles.GetTileMaterial(lNewTile));

        return lNewTile;
    }

    static void PreLoadTiles()
    {
        var lSetCollections = Database.Tiles.catalog.sets.Values;

        foreach (var lSetCollection in lSetCollections)
        {
            if (lSetCollection.data.setName.Equals("Menu Enviroment")) continue; // ignore any menu enviors

            for (int i = 0; i < lSetCollection.length; ++i)
            {
                var lTileCollection = lSetCollection[i];
                if (lTileCollection == null || lTileCollection.Length == 0)
                    continue;

                for (int j = 0; j < lTileCollection.Length; ++j)
                {
                    var lTile = lTileCollection[j];
                    // ignore transition tiles
                    if (lTile.type == Tile.TileType.Transition)
                    {
                    }
                    else
                    {
                        // Each tile is built, released and returned twice, so the first two
                        // requests for an id are served from the pool.
                        Tile lNewTile = InstantiateTile(lTile.Id);
                        lNewTile.onRelease();
                        ReturnTile(lNewTile);

                        lNewTile = InstantiateTile(lTile.Id);
                        lNewTile.onRelease();
                        ReturnTile(lNewTile);
                    }
                }
            }
        }
    }

}
