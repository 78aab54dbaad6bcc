using UnityEngine;

/// <summary>
/// Settings of the path designer for testing tiles and tilesets. Load reads the asset at
/// Resources/PathDesignerOptions when there is one; without it every setting keeps the default
/// for normal play (Release mode, generated path, tileset transitions on, validation enforced).
/// </summary>
public class PathDesignerOptions : ScriptableObject
{
    public enum Mode
    {
        Release,    // normal play: the designed path and the tutorial
        Debug       // test settings below apply and a warning is shown
    }

    public enum InitialTilesetType
    {
        Default,    // initialTileset
        Random,     // any set but the first (the menu set)
        Overriden   // mInitialTilesetOverride
    }

    private const string OptionsLocation = "PathDesignerOptions";

    public Mode mMode = Mode.Release;
    public bool mEnableSequenceGenerator;
    /// <summary>
    /// Tile names, "Random" and "tileset:" entries the sequence generator enqueues.
    /// </summary>
    public string[] mPredefinedSequence;
    public bool disableTilesetTransitions;
    public string initialTileset = "ZR Castle";
    public InitialTilesetType mInitialTileset = InitialTilesetType.Default;
    public string mInitialTilesetOverride = "";
    public bool ignoreTilsetsValidationErrors;

    public static PathDesignerOptions Load()
    {
        PathDesignerOptions lOptions = Resources.Load(OptionsLocation, typeof(PathDesignerOptions)) as PathDesignerOptions;
        if (lOptions == null)
        {
            lOptions = CreateInstance<PathDesignerOptions>();
        }
        return lOptions;
    }
}
