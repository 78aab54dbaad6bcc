/// <summary>
/// Counts pick-ups across runs. Progress is the saved total plus this session's pickUps, so 6 saved
/// plus 3 meets a target of 9. Reaching the target sets completed and returns true; the check type
/// is unused.
/// </summary>
public class CollectPickUpsChallenge : Challenge
{
	public override ChallengeCategory category
	{
		get
		{
			return ChallengeCategory.PickUp;
		}
	}

	public override string descriptionKey
	{
		get
		{
			return "Challenge_CollectPickUps";
		}
	}

	public override bool isShouldSaveAccumulatedValue
	{
		get
		{
			return true;
		}
	}

	public CollectPickUpsChallenge(int iTargetPickUpValue)
	{
		base.targetValue = iTargetPickUpValue;
	}

	public CollectPickUpsChallenge()
	{
	}

	public override bool CheckCompletion(SessionStats iSessionStats, ComplitionCheckType iCheckType)
	{
		base.sessionAccumulatedValue = base.savedAccumulatedValue + iSessionStats.pickUps;
		if (base.sessionAccumulatedValue >= base.targetValue)
		{
			base.completed = true;
			return true;
		}
		return false;
	}
}
