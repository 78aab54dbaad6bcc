/*
 * Groups tiles by set name and, within each set, by tile type. A SetCollection is built once from
 * per-type lists, freezing them into arrays indexed by the integer value of Tile.TileType and
 * counting the total. Callers then read a type's array through either indexer, pick a random tile
 * of a type, or check that the set holds the types a run needs. The catalog maps set names to
 * these collections, and ToString walks every set and type slot to list tile ids and object names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class TileCatalog
{
    #region Nested class
    public class SetCollection
    {
        /// <summary>
        /// iTypeCollection is indexed by (int)Tile.TileType and must have at least TypeCount
        /// entries. A null entry leaves that type slot null rather than an empty array, which is
        /// why the readers below test for both null and zero length.
        /// </summary>
        public SetCollection(List<Tile>[] iTypeCollection, SetData iSetData)
        {
            data                = iSetData;
            mIdCollections      = new Tile[(int)Tile.TileType.TypeCount][];

            for (int i = 0; i < (int)Tile.TileType.TypeCount; ++i)
            {
                if (iTypeCollection[i] != null)
                {
                    mIdCollections[i] = iTypeCollection[i].ToArray();
                    // Sums only the non-null lists, e.g. 3 Clean and 2 Turn tiles with every other
                    // slot null give a tileCount of 5.
                    tileCount += mIdCollections[i].Length;
                }
            }
        }

        public readonly int tileCount;
        public readonly SetData data;
        public readonly bool isSetValid;

        // ReSharper disable once InconsistentNaming
        private readonly Tile[][] mIdCollections;

        public int length
        {
            // Always TypeCount, the number of type slots, not the number of tiles; ToString uses
            // it as its loop bound.
            get { return mIdCollections.Length; }
        }

        public Tile Random(Tile.TileType iType)
        {
            // so much guards
            if (mIdCollections[(int)iType] == null || mIdCollections[(int)iType].Length == 0) return null;

            // The int overload of Range excludes its upper bound, so the index stays between 0 and
            // Length - 1.
            return mIdCollections[(int)iType][UnityEngine.Random.Range(0, mIdCollections[(int)iType].Length)];
        }

        public Tile[] this[Tile.TileType iType]
        {
            get
            {
                return mIdCollections[(int)iType];
            }
        }

        public Tile[] this[int iIndex]
        {
            get
            {
                return mIdCollections[iIndex];
            }
        }

        public bool ValidateTileset( out string outValidMsg)
        {
            outValidMsg = string.Empty;

            if( tileCount == 0)
            {
                outValidMsg = "Set is empty.";
                return false;
            }            

            // The menu set only needs MenuEnviroment tiles and returns before the other type
            // checks. Every other set must have Transition, Obsticle, Clean and Turn tiles,
            // checked in that order, so the message names the first missing type.
            if( data.setName.Equals("Menu Enviroment"))
            {
                if (this[Tile.TileType.MenuEnviroment] == null || this[Tile.TileType.MenuEnviroment].Length == 0)
                {
                    outValidMsg = "Menu Set doesn't have MenuEnvironment tiles.";
                    return false;
                }

                return true;
            }

            if (this[Tile.TileType.Transition] == null || this[Tile.TileType.Transition].Length == 0)
            {
                outValidMsg = "Set doesn't have Transitional tiles.";
                return false;
            }

            if (this[Tile.TileType.Obsticle] == null || this[Tile.TileType.Obsticle].Length == 0)
            {
                outValidMsg = "Set doesn't have Obsticle tiles.";
                return false;
            }

            if (this[Tile.TileType.Clean] == null || this[Tile.TileType.Clean].Length == 0)
            {
                outValidMsg = "Set doesn't have Clean tiles.";
                return false;
            }

            if (this[Tile.TileType.Turn] == null || this[Tile.TileType.Turn].Length == 0)
            {
                outValidMsg = "Set doesn't have Turn tiles.";
                return false;
            }

            return true;
        }

     }
    #endregion

    public Dictionary<int, Tile> TilesDictionary;
    public Dictionary<String, SetCollection> sets = new Dictionary<String, SetCollection>();

    // to be deprecated: migh be good for test purpuses, other wise is too time consuming.
    public int tilesCount { get { return sets.Values.Sum(_typeCollection => _typeCollection.tileCount); } }

    #region Editor Cruely


    public override string ToString()
    {
        StringBuilder outPut = new StringBuilder();

        outPut.AppendLine("**Tile Catalog**");
        outPut.AppendLine(string.Empty);

        outPut.AppendLine("Total Sets: " + sets.Keys.Count);
        outPut.AppendLine("Total Tiles: " + tilesCount);
        outPut.AppendLine(string.Empty);
        
        foreach (var setPair in sets)
        {
            outPut.AppendLine("Set (" + setPair.Key + ")");

            for (var i = 0; i < setPair.Value.length; i++)
            {
                // Casting the slot index back to the enum prints the type name, which holds
                // because slots are laid out by (int)Tile.TileType.
                outPut.AppendLine(" Type " + (Tile.TileType)i);
                if (setPair.Value[i] == null)
                {
                    outPut.AppendLine("  Empty.");
                    continue;
                }

                foreach (var tile in setPair.Value[i])
                {
                    outPut.AppendLine("  " + tile.Id + " " + tile.gameObject.name );
                }
            }
        }

        return outPut.ToString();
    }
    #endregion
}
