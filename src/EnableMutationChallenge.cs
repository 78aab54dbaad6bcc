/// <summary>
/// Mutation goal counted across runs. Each check sets progress to the saved total plus this
/// session's mutations, so 2 saved plus 1 meets a target of 3. That marks it completed and returns
/// true; iCheckType is unused.
/// </summary>
public class EnableMutationChallenge : Challenge
{
	public override ChallengeCategory category
	{
		get
		{
			return ChallengeCategory.Mutate;
		}
	}

	public override string descriptionKey
	{
		get
		{
			return "Challenge_EnableMutation";
		}
	}

	public override bool isShouldSaveAccumulatedValue
	{
		get
		{
			return true;
		}
	}

	public EnableMutationChallenge(int iTargetMutations)
	{
		base.targetValue = iTargetMutations;
	}

	public EnableMutationChallenge()
	{
	}

	public override bool CheckCompletion(SessionStats iSessionStats, ComplitionCheckType iCheckType)
	{
		base.sessionAccumulatedValue = base.savedAccumulatedValue + iSessionStats.mutations;
		if (base.sessionAccumulatedValue >= base.targetValue)
		{
			base.completed = true;
			return true;
		}
		return false;
	}
}
