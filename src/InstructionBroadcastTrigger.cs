/// <summary>
/// Instruction holding an integer trigger id, fixed at construction, that reports type
/// BroadcastTrigger.
/// </summary>
class InstructionBroadcastTrigger : Instruction
{
    public readonly int triggerId;

	public InstructionBroadcastTrigger(int iTriggerId)
	{
		triggerId = iTriggerId;
	}

    public override Type type
    {
        get { return Type.BroadcastTrigger; }
    }
}
