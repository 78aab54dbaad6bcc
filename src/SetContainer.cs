using System;
using UnityEngine;

/// <summary>
/// The tiles of one tile set with the textures its tile material is built from. Matched to its
/// SetData by setName.
/// </summary>
[Serializable]
public class SetContainer
{
    public string setName;
    public Tile[] tiles;
    public Texture2D atlas;
    public Texture2D lightMap;
}
