/// <summary>
/// Base for every goal the controller tracks. Each one holds a target, a progress value rebuilt on
/// every CheckCompletion, a saved value carried between runs, a run counter and a completed flag.
/// The subclasses set progress from the saved value and the session stats rather than adding to it,
/// so repeated checks in one session don't double-count; SaveSessionValues commits progress.
/// valueText clamps and truncates, so 450 of a 300 target shows "300/300". Copy is memberwise, and
/// every field here is a value type.
/// </summary>
public abstract class Challenge
{
	public enum ChallengeCategory
	{
		Distance = 0,
		Coins = 1,
		DestroyObstacles = 2,
		CatchIgor = 3,
		PickUp = 4,
		Gems = 5,
		Mutate = 6,
		Resources = 7,
		Jump = 8
	}

	public enum ComplitionCheckType
	{
		OnSessionEnd = 0,
		DuringSession = 1,
		OnCastleUpgrade = 2
	}

	/// <summary>
	/// Run count after which an unfinished challenge may be skipped (see isCanBeSkipped).
	/// </summary>
	public const int SkipableInRunSessions = 3;

	public float targetValue;

	public float sessionAccumulatedValue;

	public float savedAccumulatedValue;

	public int runSessions;

	public bool completed;

	public string valueText
	{
		get
		{
			return ((int)UnityEngine.Mathf.Clamp(sessionAccumulatedValue, 0f, targetValue)) + "/" + targetValue;
		}
	}

	public float completion
	{
		get
		{
			return sessionAccumulatedValue / targetValue;
		}
	}

	public bool isCanBeSkipped
	{
		get
		{
			return !completed && runSessions >= SkipableInRunSessions;
		}
	}

	public abstract ChallengeCategory category { get; }

	public abstract string descriptionKey { get; }

	public abstract bool isShouldSaveAccumulatedValue { get; }

    protected Challenge()
    {
    }

    public Challenge Copy()
	{
		return MemberwiseClone() as Challenge;
	}

	public abstract bool CheckCompletion(SessionStats iSessionStats, ComplitionCheckType iCheckType);

	public void SaveSessionValues()
	{
		savedAccumulatedValue = sessionAccumulatedValue;
	}
}
