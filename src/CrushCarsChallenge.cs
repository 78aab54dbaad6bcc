/// <summary>
/// Car-crushing goal counted across runs, filed under the DestroyObstacles category. Each check
/// adds this session's destroyedCars to the saved total, so 4 saved plus 2 meets a target of 5.
/// That sets completed and returns true.
/// </summary>
public class CrushCarsChallenge : Challenge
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
			return "Challenge_CrushCars";
		}
	}

	public override bool isShouldSaveAccumulatedValue
	{
		get
		{
			return true;
		}
	}

	public CrushCarsChallenge(int iTargetCars)
	{
		base.targetValue = iTargetCars;
	}

	public CrushCarsChallenge()
	{
	}

	public override bool CheckCompletion(SessionStats iSessionStats, ComplitionCheckType iCheckType)
	{
		base.sessionAccumulatedValue = base.savedAccumulatedValue + iSessionStats.destroyedCars;
		if (base.sessionAccumulatedValue >= base.targetValue)
		{
			base.completed = true;
			return true;
		}
		return false;
	}
}
