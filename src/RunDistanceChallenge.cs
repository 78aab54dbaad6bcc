/// <summary>
/// Distance goal counted across runs. Progress is the saved total plus this session's distance, so
/// 2000 saved plus 600 meets a 2500 target. That sets completed and returns true; the check type is
/// ignored.
/// </summary>
public class RunDistanceChallenge : Challenge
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
			return "Challenge_RunTotal";
		}
	}

	public override bool isShouldSaveAccumulatedValue
	{
		get
		{
			return true;
		}
	}

	public RunDistanceChallenge(float iTargetDistanceValue)
	{
		base.targetValue = iTargetDistanceValue;
	}

	public RunDistanceChallenge()
	{
	}

	public override bool CheckCompletion(SessionStats iSessionStats, ComplitionCheckType iCheckType)
	{
		base.sessionAccumulatedValue = base.savedAccumulatedValue + iSessionStats.distance;
		if (base.sessionAccumulatedValue >= base.targetValue)
		{
			base.completed = true;
			return true;
		}
		return false;
	}
}
