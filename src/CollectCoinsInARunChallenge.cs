/// <summary>
/// Per-run coin goal. Progress is only this session's coins and any saved value is ignored, so 250
/// coins in each run never meets a 300 target. Reaching the target sets completed and returns true.
/// </summary>
public class CollectCoinsInARunChallenge : Challenge
{
	public override ChallengeCategory category
	{
		get
		{
			return ChallengeCategory.Coins;
		}
	}

	public override string descriptionKey
	{
		get
		{
			return "Challenge_CollectCoinsInARun";
		}
	}

	public override bool isShouldSaveAccumulatedValue
	{
		get
		{
			return false;
		}
	}

	public CollectCoinsInARunChallenge(int iTargetCoinValue)
	{
		base.targetValue = iTargetCoinValue;
	}

	public CollectCoinsInARunChallenge()
	{
	}

	public override bool CheckCompletion(SessionStats iSessionStats, ComplitionCheckType iCheckType)
	{
		base.sessionAccumulatedValue = iSessionStats.coins;
		if (base.sessionAccumulatedValue >= base.targetValue)
		{
			base.completed = true;
			return true;
		}
		return false;
	}
}
