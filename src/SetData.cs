/*
 * Tile-set settings kept as a ScriptableObject asset: fog values, a distance threshold and
 * resource paths derived from the set name, plus a menu variant that adds placement for the player
 * and catch characters.
 */
using System;
using UnityEngine;

public class MenuSetData : SetData
{
    public Vector3 PlayerCharacterLocation;
    public float PlayerCharacterRotation;
    public Vector3 CatchCharacterLocation;
    public float CatchCharacterRotation;
    public float CatchCharacterScale = 1;
}


public class SetData : ScriptableObject
{
    //ui
    public string setName;
    //exploration visual parameters
    public Color fogColor;
    public float fogStart;
    public float fogEnd;
    public int generationAvailableAfterDistance;


    /// <summary>
    /// For setName Forest, this gives Environment/Tile Sets/Forest, and tilesLocation gives
    /// Environment/Tile Sets/Forest/Tiles Prefabs.
    /// </summary>
    public string setLocation
    {
        get
        {
            return "Environment/Tile Sets/" + setName;
        }
    }

    public string tilesLocation
    {
        get
        {
            return setLocation + "/Tiles Prefabs";
        }
    }

    public string textureLocation
    {
        get
        {
            return setLocation + "/Textures";
        }
    }
}
