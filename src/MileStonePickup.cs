/// <summary>
/// Data-free instruction whose only member reports type MileStonePickup.
/// </summary>
public class MileStonePickup : Instruction
{
    public override Type type 
    { 
        get { return Type.MileStonePickup; } 
    }
}
