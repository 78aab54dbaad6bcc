/// <summary>
/// Instruction holding one lane (left, center or right), set at construction, that reports type
/// ForcePickups.
/// </summary>
public class ForcePickups : Instruction
{
    public enum Lane
    {
        Left, Center, Right
    }

    public readonly Lane lane;
    public ForcePickups(Lane iLane)
    {
        lane = iLane;
    }

    public override Type type
    {
        get { return Type.ForcePickups; }
    }
}
