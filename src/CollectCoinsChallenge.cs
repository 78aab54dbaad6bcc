/// <summary>
/// Counts coins across runs. Progress is the saved total plus this session's coins, so 1200 saved
/// plus 400 meets a 1500 target, setting completed and returning true. It shares the Coins category
/// with the per-run coin goal.
/// </summary>
public class CollectCoinsChallenge : Challenge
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
			return "Challenge_CollectCoinsTotal";
		}
	}

	public override bool isShouldSaveAccumulatedValue
	{
		get
		{
			return true;
		}
	}

	public CollectCoinsChallenge(int iTargetCoinValue)
	{
		base.targetValue = iTargetCoinValue;
	}

	public CollectCoinsChallenge()
	{
	}

	public override bool CheckCompletion(SessionStats iSessionStats, ComplitionCheckType iCheckType)
	{
		base.sessionAccumulatedValue = base.savedAccumulatedValue + iSessionStats.coins;
		if (base.sessionAccumulatedValue >= base.targetValue)
		{
			base.completed = true;
			return true;
		}
		return false;
	}
}
