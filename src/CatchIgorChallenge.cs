/// <summary>
/// Counts Igor catches across runs. CheckCompletion sets progress to the saved total plus this
/// session's igorCatch. Once that reaches targetValue, it marks the challenge completed and returns
/// true. The check type is unused.
/// </summary>
public class CatchIgorChallenge : Challenge
{
	public override ChallengeCategory category
	{
		get
		{
			return ChallengeCategory.CatchIgor;
		}
	}

	public override string descriptionKey
	{
		get
		{
			return "Challenge_CatchIgor";
		}
	}

	public override bool isShouldSaveAccumulatedValue
	{
		get
		{
			return true;
		}
	}

	public CatchIgorChallenge(int iTargetCatches)
	{
		base.targetValue = iTargetCatches;
	}

	public CatchIgorChallenge()
	{
	}

	public override bool CheckCompletion(SessionStats iSessionStats, ComplitionCheckType iCheckType)
	{
		base.sessionAccumulatedValue = base.savedAccumulatedValue + iSessionStats.igorCatch;
		if (base.sessionAccumulatedValue >= base.targetValue)
		{
			base.completed = true;
			return true;
		}
		return false;
	}
}
