/// <summary>
/// Resource goal counted across runs. Progress is the saved total plus this session's
/// totalResources, so 15 saved plus 5 meets a target of 20. Meeting the target sets completed and
/// returns true; iCheckType plays no part.
/// </summary>
public class CollectResourcesChallenge : Challenge
{
	public override ChallengeCategory category
	{
		get
		{
			return ChallengeCategory.Resources;
		}
	}

	public override string descriptionKey
	{
		get
		{
			return "Challenge_CollectResources";
		}
	}

	public override bool isShouldSaveAccumulatedValue
	{
		get
		{
			return true;
		}
	}

	public CollectResourcesChallenge(int iTargetResourcesSum)
	{
		base.targetValue = iTargetResourcesSum;
	}

	public CollectResourcesChallenge()
	{
	}

	public override bool CheckCompletion(SessionStats iSessionStats, ComplitionCheckType iCheckType)
	{
		base.sessionAccumulatedValue = base.savedAccumulatedValue + iSessionStats.totalResources;
		if (base.sessionAccumulatedValue >= base.targetValue)
		{
			base.completed = true;
			return true;
		}
		return false;
	}
}
