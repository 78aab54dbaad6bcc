/// <summary>
/// Per-run obstacle goal. Progress is only this session's destroyedObstacles and the saved value is
/// ignored, so 7 per run never meets a target of 8. Reaching the target sets completed and returns
/// true.
/// </summary>
public class DestroyObstacelsInARun : Challenge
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
			return "Challenge_DestroyObstaclesInARun";
		}
	}

	public override bool isShouldSaveAccumulatedValue
	{
		get
		{
			return false;
		}
	}

	public DestroyObstacelsInARun(int iTargetObstaclesValue)
	{
		base.targetValue = iTargetObstaclesValue;
	}

	public DestroyObstacelsInARun()
	{
	}

	public override bool CheckCompletion(SessionStats iSessionStats, ComplitionCheckType iCheckType)
	{
		base.sessionAccumulatedValue = iSessionStats.destroyedObstacles;
		if (base.sessionAccumulatedValue >= base.targetValue)
		{
			base.completed = true;
			return true;
		}
		return false;
	}
}
