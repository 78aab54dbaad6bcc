using System.Linq;
using UnityEngine;

/// <summary>
/// Debug-build check of the paths the game objects are loaded from: every tile set named in the
/// resource manifest needs a tile container holding its tiles, and every character a model in
/// its source folder. Each problem is logged as an error; nothing is changed.
/// </summary>
public static class DebugXmlPathValidator
{
    public static void ValidateGameObjects()
    {
        ResourceManifest lManifest = ResourceUtils.manifest;

        foreach (SetData lSetData in lManifest.setDatas)
        {
            SetContainer tContainer = lManifest.setTiles.FirstOrDefault(_container => _container.setName == lSetData.setName);
            if (tContainer == null || tContainer.tiles == null || tContainer.tiles.Length == 0)
            {
                Debug.LogError("DebugXmlPathValidator: No tiles for set " + lSetData.setName + " in the resource manifest.");
            }
            else if (tContainer.tiles.Any(_tile => _tile == null))
            {
                Debug.LogError("DebugXmlPathValidator: Set " + lSetData.setName + " has a missing tile.");
            }
        }

        foreach (CharacterData lCharacterData in lManifest.characterDatas)
        {
            // The model is the first GameObject in the source folder whose name has no "@".
            bool tHasModel = Resources.LoadAll(lCharacterData.sourceLocation)
                .Any(_resource => _resource is GameObject && !_resource.name.Contains("@"));
            if (!tHasModel)
            {
                Debug.LogError("DebugXmlPathValidator: No model for character " + lCharacterData.name + " at " + lCharacterData.sourceLocation);
            }
        }
    }
}
