/// <summary>
/// Instruction carrying a tileset name, fixed at construction, that reports type
/// ChangeTilesetInstruction.
/// </summary>
public class ChangeTilesetInstruction : Instruction
{
    public readonly string TilesetName;

    public ChangeTilesetInstruction(string iTileset)
    {
        TilesetName = iTileset;
    }

    public override Type type
    {
        get { return Type.ChangeTilesetInstruction; }
    }
}
