/// <summary>
/// Data-free instruction whose only member reports type NoPickups.
/// </summary>
public class NoPickups : Instruction
{
    public override Type type 
    { 
        get { return Type.NoPickups; } 
    }
}
