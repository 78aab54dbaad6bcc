/// <summary>
/// Per-run distance goal. Progress is only this session's distance and any saved value is ignored,
/// so 900 per run never meets a 1000 target. Reaching the target sets completed and returns true.
/// </summary>
public class RunDistanceInARunChallenge : Challenge
{
	public override ChallengeCategory category
	{
		get
		{
			return ChallengeCategory.Distance;
		}
	}

	public override string descriptionKey
	{
		get
		{
			return "Challenge_RunTotalInARun";
		}
	}

	public override bool isShouldSaveAccumulatedValue
	{
		get
		{
			return false;
		}
	}

	public RunDistanceInARunChallenge(float iTargetDistanceValue)
	{
		base.targetValue = iTargetDistanceValue;
	}

	public RunDistanceInARunChallenge()
	{
	}

	public override bool CheckCompletion(SessionStats iSessionStats, ComplitionCheckType iCheckType)
	{
		base.sessionAccumulatedValue = iSessionStats.distance;
		if (base.sessionAccumulatedValue >= base.targetValue)
		{
			base.completed = true;
			return true;
		}
		return false;
	}
}
