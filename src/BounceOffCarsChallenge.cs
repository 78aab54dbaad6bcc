/// <summary>
/// Jump challenge counted across runs. Each check sets progress to the saved total plus this
/// session's car bounces, so 2 saved plus 1 bounce meets a target of 3. That sets completed and
/// returns true; the check type is ignored.
/// </summary>
public class BounceOffCarsChallenge : Challenge
{
	public override ChallengeCategory category
	{
		get
		{
			return ChallengeCategory.Jump;
		}
	}

	public override string descriptionKey
	{
		get
		{
			return "Challenge_BounceOffCars";
		}
	}

	public override bool isShouldSaveAccumulatedValue
	{
		get
		{
			return true;
		}
	}

	public BounceOffCarsChallenge(int iTargetCars)
	{
		base.targetValue = iTargetCars;
	}

	public BounceOffCarsChallenge()
	{
	}

	public override bool CheckCompletion(SessionStats iSessionStats, ComplitionCheckType iCheckType)
	{
		base.sessionAccumulatedValue = base.savedAccumulatedValue + iSessionStats.bounceOffCar;
		if (base.sessionAccumulatedValue >= base.targetValue)
		{
			base.completed = true;
			return true;
		}
		return false;
	}
}
