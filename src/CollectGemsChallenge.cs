/// <summary>
/// Gem goal counted across runs. Each check adds this session's gems to the saved total, so 1 saved
/// plus 2 collected meets a target of 3. That marks it completed and returns true.
/// </summary>
public class CollectGemsChallenge : Challenge
{
	public override ChallengeCategory category
	{
		get
		{
			return ChallengeCategory.Gems;
		}
	}

	public override string descriptionKey
	{
		get
		{
			return "Challenge_CollectGems";
		}
	}

	public override bool isShouldSaveAccumulatedValue
	{
		get
		{
			return true;
		}
	}

	public CollectGemsChallenge(int iTargetGems)
	{
		base.targetValue = iTargetGems;
	}

	public CollectGemsChallenge()
	{
	}

	public override bool CheckCompletion(SessionStats iSessionStats, ComplitionCheckType iCheckType)
	{
		base.sessionAccumulatedValue = base.savedAccumulatedValue + iSessionStats.gems;
		if (base.sessionAccumulatedValue >= base.targetValue)
		{
			base.completed = true;
			return true;
		}
		return false;
	}
}
