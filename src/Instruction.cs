/// <summary>
/// Abstract base for instructions, where each subclass reports its kind through the abstract type
/// property.
/// </summary>
public abstract class Instruction
{
    public enum Type
    {
        ChangeTilesetInstruction = 0 ,
        NoPickups ,
        MileStonePickup ,
        BroadcastTrigger,
        ForcePickups ,
    }

    protected Instruction()
    {}

    public abstract Type type { get; }
}
