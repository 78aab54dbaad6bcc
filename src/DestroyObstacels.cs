/// <summary>
/// Obstacle goal counted across runs. Progress is the saved total plus this session's
/// destroyedObstacles, so 25 saved plus 10 meets a target of 35. Reaching the target sets completed
/// and returns true; the check type is ignored.
/// </summary>
public class DestroyObstacels : Challenge
{
	public override ChallengeCategory category
	{
		get
		{
			return ChallengeCategory.DestroyObstacles;
		}
	}

	public override string descriptionKey
	{
		get
		{
			return "Challenge_DestroyObstacles";
		}
	}

	public override bool isShouldSaveAccumulatedValue
	{
		get
		{
			return true;
		}
	}

	public DestroyObstacels(int iTargetObstaclesValue)
	{
		base.targetValue = iTargetObstaclesValue;
	}

	public DestroyObstacels()
	{
	}

	public override bool CheckCompletion(SessionStats iSessionStats, ComplitionCheckType iCheckType)
	{
		base.sessionAccumulatedValue = base.savedAccumulatedValue + iSessionStats.destroyedObstacles;
		if (base.sessionAccumulatedValue >= base.targetValue)
		{
			base.completed = true;
			return true;
		}
		return false;
	}
}
